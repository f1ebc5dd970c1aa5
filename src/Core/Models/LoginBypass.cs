/*
 * Holds a user's stored login details and host organization info, defaults AuthorizationType to
 * Basic, and converts them to an OrganizationLink.
 */
using JalvaLix.Core.Enums;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Models
{
	public class LoginBypass
	{
		public LoginBypass()
		{
			this.AuthorizationType = AuthorizationType.Basic;
		}

		public long UserId { get; set; }

		public string Hostname { get; set; }

		public string Username { get; set; }

		public string Secret { get; set; }

		public AuthorizationType AuthorizationType { get; set; }

		public string OrganizationText { get; set; }

		public string OrganizationLink { get; set; }

		public string OrganizationTitle { get; set; }

		/// <summary>
		/// The resulting link is always marked IsPasswordVerified, and Hostname maps to HostName.
		/// </summary>
		public OrganizationLink ToOrganizationLink ()
		{
			return new OrganizationLink {
				Link = OrganizationLink,
				Text = OrganizationText,
				HostName = Hostname,
				Title = OrganizationTitle,
				IsPasswordVerified = true,
				UserId = UserId,
			};
		}

		/// <summary>
		/// Secret is printed as *** when set and left blank when null, so logging this object does
		/// not expose it.
		/// </summary>
		public override string ToString ()
		{
			return string.Format ("[LoginBypass: UserId={0}, Hostname={1}, Username={2}, Secret={3}, AuthorizationType={4}, OrganizationText={5}, OrganizationLink={6}, OrganizationTitle={7}]", UserId, Hostname, Username, Secret == null ? null : "***", AuthorizationType, OrganizationText, OrganizationLink, OrganizationTitle);
		}
	}
}
