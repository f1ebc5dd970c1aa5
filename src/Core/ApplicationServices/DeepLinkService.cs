/*
 * Turns incoming URLs into typed deep-link objects and applies them to app settings and global app
 * state. TryGetDeepLink lowercases the URL and reduces it to host plus path and query. It then
 * tries each parser in deepLinkParserFactory in order, and the first match wins; GetDeepLink wraps
 * this and returns null on failure. ProcessDeepLink dispatches on the link's runtime type. Card
 * and board links record a tracking event and set host name and domain, while add-device and
 * environment-override links first clear JalvaLixApp and account state, and each handled link is
 * stored in JalvaLixApp.DeepLink. Parsers are built fluently with MatchesPattern then WithParser,
 * and organization parsers put a host capture in front of the pattern.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JalvaLix.Core.Domain;
using JalvaLix.Core.IoC;
using JalvaLix.Core.Logging;
using System;
using JalvaLix.Core.Tracking;

namespace JalvaLix.Core.ApplicationServices
{
    /// <summary>
    /// Uses the settings object to receive host name, domain and protocol from a link, and the
    /// account service to clear account state before add-device and environment-override links are
    /// applied.
    /// </summary>
    public class DeepLinkService : IDeepLinkService
    {
        private readonly IApplicationSettings _applicationSettings;
        private readonly IAccountService _accountService;

        #region Patterns

        /// <summary>
        /// Order matters here. TryGetDeepLink stops at the first parser that matches, and these
        /// patterns are not anchored at the end, so the three-number board path must come before
        /// the two- and one-number ones; otherwise /boards/view/10/20/30 would be taken by a
        /// shorter pattern. In organization parsers Groups[1] and Groups[2] come from the host
        /// prefix added by OrganizationDeepLinkParser, so the path captures start at Groups[3].
        /// </summary>
        private readonly List<DeepLinkParser> deepLinkParserFactory = new List<DeepLinkParser>
            {
                new OrganizationDeepLinkParser().MatchesPattern(@"/boards/view/([0-9]+)/([0-9]+)/([0-9]+)").WithParser(
                    m => new CardDeepLink
                        {
                            Action = CardDeepLinkAction.ViewTaskboardCard,
                            Organization = m.Groups[1].Value,
                            Domain = m.Groups[2].Value,
                            BoardId = Int64.Parse(m.Groups[3].Value),
                            TaskBoardId = Int64.Parse(m.Groups[4].Value),
                            CardId = Int64.Parse(m.Groups[5].Value)
                        }),
                new OrganizationDeepLinkParser().MatchesPattern(@"/boards/view/([0-9]+)/([0-9]+)").WithParser(
                    m => new CardDeepLink
                        {
                            Action = CardDeepLinkAction.ViewCard,
                            Organization = m.Groups[1].Value,
                            Domain = m.Groups[2].Value,
                            BoardId = Int64.Parse(m.Groups[3].Value),
                            CardId = Int64.Parse(m.Groups[4].Value)
                        }),
                new OrganizationDeepLinkParser().MatchesPattern(@"/boards/view/([0-9]+)").WithParser(
                    m => new BoardDeepLink
                        {
                            Organization = m.Groups[1].Value,
                            Domain = m.Groups[2].Value,
                            BoardId = Int64.Parse(m.Groups[3].Value),
                        }),
                new OrganizationDeepLinkParser().MatchesPattern(@"/adduserdevice/([a-fA-F0-9]+)").WithParser(
                    m => new AddDeviceDeepLink
                        {
                            Organization = m.Groups[1].Value,
                            Domain = m.Groups[2].Value,
                            Token = m.Groups[3].Value,
                        }),
                new OrganizationDeepLinkParser().MatchesPattern(@"/overrideenvironment/([A-Za-z]+)").WithParser(
                    m => new OverrideEnvironmentDeepLink
                        {
                            Organization = m.Groups[1].Value,
                            Domain = m.Groups[2].Value,
                            Protocol = m.Groups[3].Value,
                        }),
                new FeaturizationDeepLinkParser().MatchesPattern(@"feature/([0-9A-Za-z]+)/enabled/(true|false)$").WithParser(
                    m => new FeaturizationDeepLink
                        {
                            Feature = m.Groups[1].Value,
                            Enabled = Boolean.Parse(m.Groups[2].Value),
                        }),
            };

        #endregion        

        private static readonly ILog log = LogManager.GetLogger(typeof(DeepLinkService));
        
        public DeepLinkService(IApplicationSettings applicationSettings, IAccountService accountService)
        {
            _applicationSettings = applicationSettings;
            _accountService = accountService;
        }
               
        #region IDeepLinkService Members

        /// <summary>
        /// Returns null for an empty URL, a malformed one or one that matches no pattern, and
        /// callers cannot tell these cases apart.
        /// </summary>
        public DeepLink GetDeepLink(string url)
        {
            DeepLink deepLink;
            if (TryGetDeepLink(url, out deepLink)) return deepLink;
            return null;
        }

        public bool TryGetDeepLink(string url, out DeepLink deepLink)
        {
            deepLink = null;
            if (string.IsNullOrEmpty(url)) return false;

            // Lowercasing happens before parsing, so Organization, Domain, Token and Protocol
            // values always come out lowercase.
            url = url.ToLowerInvariant();

            try
            {
                var uri = new Uri(url);
                url = uri.Host + uri.PathAndQuery;

                foreach (var parser in deepLinkParserFactory)
                {
                    if (parser.TryParse(url, out deepLink))
                    {
                        // The http and https schemes mark the link as universal, and
                        // ProcessDeepLink uses this flag to pick the Universal tracking event.
                        deepLink.IsUniversal = Regex.IsMatch(uri.Scheme, "https?", RegexOptions.IgnoreCase);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // Malformed URIs and Int64.Parse overflow on very long digit runs end up here, so
                // they are logged and reported as no match rather than thrown to the caller.
                log.Error(e);
            }

            return false;
        }

        /// <summary>
        /// Returns true only for card, board, add-device and environment-override links. A
        /// FeaturizationDeepLink, or a URL that fails to parse, returns false and changes no state.
        /// </summary>
        public bool ProcessDeepLink(string url)
        {
            var deepLink = GetDeepLink(url);
            // CardDeepLink derives from BoardDeepLink, so the card check must come before the
            // board check or card links would be tracked as board links.
            var cardLink = deepLink as CardDeepLink;
            
            if (cardLink != null)
            {
                TrackingHelper.Track(cardLink.IsUniversal ? TrackingEvents.UniversalCardDeepLink : TrackingEvents.CardDeepLink, JalvaLixApp.UserContext);
                _applicationSettings.Hostname = cardLink.Organization;
                _applicationSettings.Domain = cardLink.Domain;
                JalvaLixApp.DeepLink = cardLink;
                return true;
            }

            var boardLink = deepLink as BoardDeepLink;
            if (boardLink != null)
            {
                TrackingHelper.Track(boardLink.IsUniversal ? TrackingEvents.UniversalBoardDeepLink : TrackingEvents.BoardDeepLink, JalvaLixApp.UserContext);
                _applicationSettings.Hostname = boardLink.Organization;
                _applicationSettings.Domain = boardLink.Domain;
                JalvaLixApp.DeepLink = boardLink;
                return true;
            }

            var addDeviceDeepLink = deepLink as AddDeviceDeepLink;
            if (addDeviceDeepLink != null)
            {
                ProcessAddDeviceDeepLink(addDeviceDeepLink);
                return true;
            }

            var environmentOverrideDeepLink = deepLink as OverrideEnvironmentDeepLink;
            if (environmentOverrideDeepLink != null)
            {
                JalvaLixApp.Clear();
                ProcessEnvironmentOverrride(environmentOverrideDeepLink);
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Clears app and account state before applying the new host name, domain and protocol, so
        /// the settings from the previous environment are replaced as a set.
        /// </summary>
        private void ProcessEnvironmentOverrride(OverrideEnvironmentDeepLink environmentOverride)
        {
            JalvaLixApp.Clear();
            _accountService.Clear();

            TrackingHelper.Track(TrackingEvents.OverrideEnvironmentDeepLink, JalvaLixApp.UserContext);
            _applicationSettings.Hostname = environmentOverride.Organization;
            _applicationSettings.Domain = environmentOverride.Domain;
            _applicationSettings.Protocol = environmentOverride.Protocol;
            JalvaLixApp.DeepLink = environmentOverride;
        }

        /// <summary>
        /// Follows the same sequence as the environment override but leaves Protocol unchanged; the
        /// Token reaches later code only through JalvaLixApp.DeepLink.
        /// </summary>
        private void ProcessAddDeviceDeepLink(AddDeviceDeepLink addDeviceDeepLink)
        {
            JalvaLixApp.Clear();
            _accountService.Clear();

            TrackingHelper.Track(TrackingEvents.AddDeviceDeepLink, JalvaLixApp.UserContext);
            _applicationSettings.Hostname = addDeviceDeepLink.Organization;
            _applicationSettings.Domain = addDeviceDeepLink.Domain;
            JalvaLixApp.DeepLink = addDeviceDeepLink;
        }

        #region Deep Link Parser Helper Classes

        /// <summary>
        /// Pattern and Parser must both be set before TryParse runs. TryParse builds a new
        /// case-insensitive Regex on every call and reports success only when the match succeeds
        /// and the parser returns a non-null link.
        /// </summary>
        internal abstract class DeepLinkParser
        {
            protected DeepLinkParser()
            {
            }

            protected string Pattern { get; set; }

            protected Func<Match, DeepLink> Parser { get; set; }

            #region IDeepLinkParser Members

            /// <summary>
            /// Virtual so a subclass can rewrite the pattern; returns this so WithParser can be
            /// chained.
            /// </summary>
            public virtual DeepLinkParser MatchesPattern(string pattern)
            {
                Pattern = pattern;
                return this;
            }

            public DeepLinkParser WithParser(Func<Match, DeepLink> parser)
            {
                Parser = parser;
                return this;
            }

            public bool TryParse(string data, out DeepLink deepLink)
            {
                deepLink = null;
                var regex = new Regex(Pattern, RegexOptions.IgnoreCase);
                var match = regex.Match(data);
                if (match.Success)
                    deepLink = Parser(match);
                return (null != deepLink);
            }

            #endregion
        }

        internal class OrganizationDeepLinkParser : DeepLinkParser
        {
            public override DeepLinkParser MatchesPattern(string pattern)
            {
                // Anchors at the start of the host-plus-path string. Groups[1] is the first host
                // label and Groups[2] is the next two labels joined by a dot.
                Pattern = @"^([0-9A-Za-z\-]+)\.([0-9A-Za-z\-]+\.[0-9A-Za-z\-]+)" + pattern;
                return this;
            }
        }

        internal class FeaturizationDeepLinkParser : DeepLinkParser
        {
        }

        #endregion
    }
    
    public abstract class DeepLink
    {
        protected DeepLink()
        {
        }

        public bool IsUniversal { get; set; }
    }

    public abstract class OrganizationDeepLink : DeepLink
    {
        protected OrganizationDeepLink()
            : base()
        {
        }

        public string Organization { get; set; }
        public string Domain { get; set; }
    }

    /// <summary>
    /// TaskBoardId is filled only for ViewTaskboardCard card links; board links and plain card
    /// links leave it at 0.
    /// </summary>
    public class BoardDeepLink : OrganizationDeepLink
    {
        public BoardDeepLink()
            : base()
        {
        }

        public long BoardId { get; set; }        
        public long TaskBoardId { get; set; }
    }

    public class CardDeepLink : BoardDeepLink
    {
        public CardDeepLink()
            : base()
        {
        }

        public CardDeepLinkAction Action { get; set; }
        public long CardId { get; set; }
    }

    public class AddDeviceDeepLink : OrganizationDeepLink
    {
        public AddDeviceDeepLink()
            : base()
        {
        }
        
        public string Token { get; set; }
    }

    public class OverrideEnvironmentDeepLink : OrganizationDeepLink
    {
        public OverrideEnvironmentDeepLink()
            : base()
        {
        }
        
        public string Protocol { get; set; }
    }

    public class FeaturizationDeepLink : DeepLink
    {
        public FeaturizationDeepLink()
            : base()
        {
        }

        public string Feature { get; set; }
        public bool Enabled { get; set; }
    }

}
