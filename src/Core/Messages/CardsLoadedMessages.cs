/*
 * TinyMessenger error messages for card loading, where a shared base keeps the sender and each
 * subclass supplies its own fixed text.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public abstract class CardsLoadErrorMessageBase : TinyMessageBase
	{
		protected CardsLoadErrorMessageBase(object sender, string text)
			:base(sender)
		{
			Text = text;
		}

		/// <summary>
		/// Set once by the constructor and read-only to subscribers.
		/// </summary>
		public string Text { get; private set; }
	}

	public class CardsLoadErrorMessage : CardsLoadErrorMessageBase
	{
		public CardsLoadErrorMessage(object sender)
			: base(sender, "An error occurred while loading cards.")
		{
		}
	}

	public class TaskCardsLoadErrorMessage : CardsLoadErrorMessageBase
	{
		public TaskCardsLoadErrorMessage(object sender)
			: base(sender, "An error occurred while loading task cards.")
		{
		}
	}
}
