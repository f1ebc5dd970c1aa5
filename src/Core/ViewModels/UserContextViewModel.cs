/*
 * Read-only display view of a UserContext. The context must not be null, and each property reads
 * through the user or account on every access rather than copying values.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ViewModels
{
	public class UserContextViewModel
	{
		private readonly UserContext context;

		public UserContextViewModel ( UserContext context )
		{
			Throw.IfNull ( () => context );
			this.context = context;
		}

		public string FullName { get { return context.User.FullName; } }

		public string UserName { get { return context.JalvaLixAccount.UserName; } }

		public string Organization { get { return context.JalvaLixAccount.Organization.Title; } }

		public string AvatarUrl { get { return context.JalvaLixAccount.AvatarUrl; } }
	}
}
