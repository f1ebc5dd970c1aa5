/*
 * Defines TinyMessenger messages that carry a count for one card. The four subclasses add no data;
 * they differ only by type, so a subscriber chooses between comment, attachment, task and
 * connection counts by the message type it subscribes to.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public abstract class CountMessage : TinyMessageBase
	{
		/// <summary>
		/// Both values are set once in the constructor and only exposed through getters.
		/// </summary>
		private readonly int _count;
		private readonly long _cardId;

		protected CountMessage(object sender, int count, long cardId) : base(sender)
		{
			_count = count;
			_cardId = cardId;
		}

		public int Count
		{
			get { return _count; }
		}

		public long CardId
		{
			get { return _cardId; }
		}
	}

	public class CommentsCountMessage : CountMessage
	{
		public CommentsCountMessage(object sender, int count, long cardId) : base(sender, count, cardId)
		{
		}
	}

	public class AttachmentsCountMessage : CountMessage
	{
		public AttachmentsCountMessage(object sender, int count, long cardId) : base(sender, count, cardId)
		{
		}
	}

	public class TasksCountMessage : CountMessage
	{
		public TasksCountMessage(object sender, int count, long cardId) : base(sender, count, cardId)
		{
		}
	}

	public class ConnectionsCountMessage : CountMessage
	{
		public ConnectionsCountMessage(object sender, int count, long cardId) : base(sender, count, cardId)
		{
		}
	}
}
