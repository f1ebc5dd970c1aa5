/*
 * Builds absolute avatar and icon URLs from an organization's host name and domain, using the
 * protocol from IApplicationSettings resolved from the TinyIoC container. The ActionContext
 * overloads return an empty string when the context has no organization.
 */
using System;
using JalvaLix.Core.Domain;
using TinyIoC;

namespace JalvaLix.Core.Utility
{
	public static class ImageUrlUtility
	{
		public static string AsAvatarUrl(this long userId, ActionContext actionContext)
		{
			if (actionContext?.UserContext?.JalvaLixAccount?.Organization == null) return string.Empty;
			return userId.AsAvatarUrl(actionContext.UserContext.JalvaLixAccount.Organization.HostName, actionContext.UserContext.JalvaLixAccount.Organization.Domain);
		}

		public static string AsAvatarUrl(this long userId, string hostname, string domain)
		{
			var applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
			// Only a null domain falls back to the settings domain; an empty string is used as it
			// is.
			var domainToUse = domain ?? applicationSettings.Domain;
			var baseUrl = string.Format("{0}://{1}.{2}", applicationSettings.Protocol, hostname, domainToUse);
			var url = string.Format(string.Format("{0}/avatar/Show/{1}?s=100", baseUrl, userId));
			return url;
		}

		public static string AsIconUrl(this string url, ActionContext actionContext)
		{
			if (actionContext?.UserContext?.JalvaLixAccount?.Organization == null)
				return string.Empty;

			var applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
			// Strips every leading "../", so "../../Content/x.png" becomes "Content/x.png".
			while (url.StartsWith("../", StringComparison.Ordinal))
			{
				url = url.Remove(0, 3);
			}
			var baseUrl = string.Format("{0}://{1}.{2}", applicationSettings.Protocol, actionContext.UserContext.JalvaLixAccount.Organization.HostName, actionContext.UserContext.JalvaLixAccount.Organization.Domain);
			// A URL that already starts with this base, ignoring case, is returned unchanged.
			if (url.StartsWith(baseUrl, StringComparison.OrdinalIgnoreCase))
				return url;
			return string.Format("{0}/{1}", baseUrl, url);
		}

		public static bool IsBlankGif(this string url)
		{
			// Exact ordinal match against this one relative placeholder path.
			return url == "../../Content/Images/Icons/Library/blank.gif";
		}

		public static bool IsDrawable(this string url)
		{
			return !string.IsNullOrEmpty(url) && !IsBlankGif(url);
		}
	}
}
