/*
 * Account record that ties a user id, login name, secret and its authorization type to one
 * organization link and an avatar URL; every property stays settable after construction.
 */
namespace JalvaLix.Core.Domain
{
	using Enums;

	public class JalvaLixAccount : IJalvaLixAccount
	{
		public JalvaLixAccount(long userId, string userName, string secret, AuthorizationType authorizationType, OrganizationLink organizationLink, string avatarUrl)
		{
			this.UserId            = userId;
			this.UserName          = userName;
			this.Secret            = secret;
			this.AuthorizationType = authorizationType;
			this.Organization      = organizationLink;
			this.AvatarUrl         = avatarUrl;
		}

		public OrganizationLink Organization { get; set; }
		public long UserId { get; set; }
		public string UserName { get; set; }
		public string Secret { get; set; }
		public string AvatarUrl { get; set; }
		public AuthorizationType AuthorizationType { get; set; }

		/// <summary>
		/// "user name (host name)", for logs.
		/// </summary>
		public string Description { get { return string.Format("{0} ({1})", UserName, Organization?.HostName); } }
	}
}
