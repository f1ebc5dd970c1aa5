namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// A file attached to a card. CreatedOn and LastModified are display strings from the server;
	/// an attachment queued offline has "Added offline" in CreatedOn.
	/// </summary>
	public class Attachment : IId<long>
	{
		public Attachment()
		{
		}

		public long Id { get; set; }

		public long CardId { get; set; }

		public string FileName { get; set; }

		public string Description { get; set; }

		public string CreatedOn { get; set; }

		public string LastModified { get; set; }

		public long CreatedById { get; set; }

		public string CreatedByFullName { get; set; }

		public string LastModifiedByFullName { get; set; }

		public string GravatarLink { get; set; }
	}
}
