/*
 * Abstract base for messenger messages that report a card save result: a card id, a response type
 * and optional text, all fixed at construction.
 */
using JalvaLix.Core.Domain;
using TinyMessenger;

namespace JalvaLix.Core.Messages {
	public abstract class CardResponseMessage : TinyMessageBase {

		protected CardResponseMessage(object sender, long cardId, SaveResponseType responseType, string responseText = "")
			: base(sender) {

			this.CardId = cardId;
			this.ResponseType = responseType;
			this.ResponseText = responseText;
		}

		public long CardId { get; private set; }
		public SaveResponseType ResponseType { get; private set; }
		public string ResponseText { get; private set; }

		public override string ToString() {
			// GetType().Name puts the concrete subclass name first, so a subclass Foo prints as
			// [Foo: CardId=5, ...].
			return string.Format("[{0}: CardId={1}, ResponseType={2}, ResponseText={3}]", this.GetType().Name, this.CardId,
				this.ResponseType, this.ResponseText);
		}
	}
}
