namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// The signed-in user, or a member of a board with its role there. DateFormat is a .NET date
	/// format such as MM/dd/yyyy.
	/// </summary>
	public class User : IId<long>
	{
		public User()
		{
		}

		public long Id { get; set; }

		public string Username { get; set; }

		public string FullName { get; set; }

		public string EmailAddress { get; set; }

		public string GravatarLink { get; set; }

		public string DateFormat { get; set; }

		public bool Administrator { get; set; }

		public RoleType Role { get; set; }
	}
}
