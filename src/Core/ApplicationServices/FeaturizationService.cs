/*
 * Decides whether a Feature is enabled for a request and lets device-level features be switched on
 * or off. HasFeature checks the user-beta list first, then the device-beta list, and treats any
 * feature in neither list as enabled. Both lists and the settings service are set once in the
 * static constructor, which resolves the settings service from the TinyIoC container, so the
 * container needs it registered before the class is first used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;
using TinyIoC;

namespace JalvaLix.Core.ApplicationServices
{
    public static class FeaturizationService
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof (FeaturizationService));
        private static readonly ISettingsService _settingsService;

        static FeaturizationService()
        {
            // The user-beta list starts empty, so IsBetaUser is never reached until a feature is
            // added to it.
            BetaUserFeatures = new List<Feature>();
            // Notifications starts as the only device-beta feature, so its state comes from the
            // stored device setting.
            BetaDeviceFeatures = new List<Feature> { Feature.Notifications };
            _settingsService = TinyIoCContainer.Current.Resolve<ISettingsService>();
        }

        public static List<Feature> BetaUserFeatures { get; private set; }

        public static List<Feature> BetaDeviceFeatures { get; private set; }

        /// <summary>
        /// Order matters: a feature in both lists is decided only by the user check. For example,
        /// Notifications is only in the device list, so its result is whatever the settings service
        /// reports.
        /// </summary>
        public static bool HasFeature(Feature feature, ActionContext actionContext)
        {
            if (IsBetaUserFeature(feature))
            {
                return IsBetaUser(actionContext);
            }
            
            if (IsBetaDeviceFeature(feature))
            {
                return HasBetaDeviceFeature(feature);
            }

            return true;
        }

        public static void ToggleDeviceFeature(string featureString, bool enabled)
        {
            Feature feature;
            // Parsing ignores case, so "notifications" matches Feature.Notifications; a name that
            // does not parse is logged and nothing is stored.
            if (Enum.TryParse(featureString, true, out feature))
            {
                Throw.IfNull(() => _settingsService);
                _settingsService.SetDeviceFeature(feature, enabled);
            }
            else
            {
                _log.Error(string.Format("Could not parse {0} as a known Feature", featureString));
            }
        }

        static bool IsBetaUserFeature(Feature feature)
        {
            return BetaUserFeatures.Contains(feature);
        }

        static bool IsBetaDeviceFeature(Feature feature)
        {
            return BetaDeviceFeatures.Contains(feature);
        }

        static bool IsBetaUser(ActionContext actionContext)
        {
            var userName = actionContext.UserContext.JalvaLixAccount.UserName;
            var blacklist = new List<string>
            {
                "review@vendor.example",
                "mobile+screenshots@vendor.example"
            };

            // A beta user is any account whose name ends with the fixed domain suffix, ignoring
            // case, except the two listed accounts, which are excluded by a case-insensitive exact
            // match.
            return userName.EndsWith("@vendor.example", StringComparison.InvariantCultureIgnoreCase) &&
                   !blacklist.Any(a => string.Equals(userName, a, StringComparison.InvariantCultureIgnoreCase));
        }

        static bool HasBetaDeviceFeature(Feature feature)
        {
            Throw.IfNull(() => _settingsService);
            return _settingsService.HasDeviceFeature(feature);
        }
    }
}
