/*
 * A serializable, observable card comment. The display fields keep private backing fields and set
 * them through the base class's SetField, passing the property name as a string. Id, TaggedUsers,
 * BoardId and CardId are plain auto-properties that do not go through it.
 */
using System;

namespace JalvaLix.Core.Domain
{
    [Serializable]
	public class Comment : ObservableBase, IId<long>
	{
		private string text;
		private string postDate;
		private string postedByGravatarLink;
		private long postedById;
		private string postedByFullName;
		private bool editable;

		public Comment()
		{
		}

		public long Id { get; set; }
		public string Text
		{
			get { return this.text; }
			// The name passed must match the property exactly; renaming a property without
			// changing this string leaves SetField with the old name.
			set { this.SetField(ref this.text, value, "Text"); }
		}

		public long[] TaggedUsers { get; set; }

		public string PostDate
		{
			get { return this.postDate; }
			set { this.SetField(ref this.postDate, value, "PostDate"); }
		}

		public string PostedByGravatarLink
		{
			get { return this.postedByGravatarLink; }
			set { this.SetField(ref this.postedByGravatarLink, value, "PostedByGravatarLink"); }
		}

		public long PostedById
		{
			get { return this.postedById; }
			set { this.SetField(ref this.postedById, value, "PostedById"); }
		}

		public string PostedByFullName
		{
			get { return this.postedByFullName; }
			set { this.SetField(ref this.postedByFullName, value, "PostedByFullName"); }
		}

		public bool Editable
		{
			get { return this.editable; }
			set { this.SetField(ref this.editable, value, "Editable"); }
		}

		public long BoardId { get; set; }
		public long CardId { get; set; }
	}
}
