/*
 * Copies a User's id, name, email and gravatar link into a new AssignedUserInfo, filling both
 * gravatar link fields from the same value.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Utility
{
	public static class DomainUtility
	{
		public static AssignedUserInfo AsAssignedUserInfo(this User user)
		{
			return new AssignedUserInfo(user.Id)
			{
				FullName = user.FullName,
				EmailAddress = user.EmailAddress,
				GravatarLink = user.GravatarLink,
                SmallGravatarLink = user.GravatarLink
			};
		}
	}
}
