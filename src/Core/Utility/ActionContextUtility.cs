/*
 * Builds the credentials object for the account in an ActionContext, choosing basic or token
 * authorization by the account's AuthorizationType. The protocol comes from IApplicationSettings,
 * resolved from TinyIoC's current container on every call.
 */
using JalvaLix.Core.API;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using TinyIoC;

namespace JalvaLix.Core.Utility
{
	public static class ActionContextUtility
	{
		public static AccountAuthorization ToAccountAuthorization(this ActionContext actionContext)
		{
			var applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
			var account = actionContext.UserContext.JalvaLixAccount;
			switch (account.AuthorizationType)
			{
				case AuthorizationType.Basic:
					// Basic sends the account's user name, with its secret as the password.
					return new BasicAccountAuthorization
					{
						Username = account.UserName,
						Password = account.Secret,
						Hostname = account.Organization.HostName,
						Domain = account.Organization.Domain,
						Protocol = applicationSettings.Protocol
					};
				case AuthorizationType.Token:
					// Token sends the secret itself as the token, with no user name.
					return new TokenAccountAuthorization
					{
						Token = account.Secret,
						Hostname = account.Organization.HostName,
						Domain = account.Organization.Domain,
						Protocol = applicationSettings.Protocol
					};
				// Any other type throws ApplicationException naming the value.
				default:
					throw new System.ApplicationException(StringUtility.FormatSafely("AuthorizationType {0} is not supported.", account.AuthorizationType));
			}
		}
	}
}
