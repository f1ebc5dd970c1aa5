/*
 * Defines the messenger payloads that report when a card's data has finished loading or updating.
 * All but the last class share one base class that carries the sender, a success flag and an
 * optional text. The payloads carry the same fields, so subscribers tell the events apart by
 * concrete type alone.
 */
namespace JalvaLix.Core.Messages
{
    public abstract class CardLoadedBaseMessage : TinyMessenger.TinyMessageBase 
    {
        private readonly bool _success;
        private readonly string _messageText;

        /// <summary>
        /// Success and failure use this same constructor, and the text defaults to empty. On
        /// failure the card master view model passes a user-facing error text here.
        /// </summary>
        protected CardLoadedBaseMessage(object sender, bool success, string messageText = "")
            : base(sender)
        {
            _success = success;
            _messageText = messageText;
        }

        public bool Success
        {
            get { return _success; }
        }

        public string MessageText
        {
            get { return _messageText; }
        }

        /// <summary>
        /// Only the type name and the success flag appear, never MessageText. For example, a
        /// successful load formats as "[CardMasterLoadedMessage: Success=True]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}: Success={1}]", GetType().Name, Success);
        }
    }

    public class CardMasterLoadedMessage : CardLoadedBaseMessage
    {
        public CardMasterLoadedMessage(object sender, bool success, string messageText = "")
            : base(sender, success, messageText)
        {
        }
    }

    public class CardMasterUpdatedMessage : CardLoadedBaseMessage
    {
        public CardMasterUpdatedMessage(object sender, bool success, string messageText = "")
            : base(sender, success, messageText)
        {
        }
    }

    public class CardDetailsLoadedMessage : CardLoadedBaseMessage
    {
        public CardDetailsLoadedMessage(object sender, bool success, string messageText = "")
            : base(sender, success, messageText)
        {
        }
    }

    public class CardCommentsLoadedMessage : CardLoadedBaseMessage
    {
        /// <summary>
        /// The comments, attachments and connections messages always carry empty text, even on
        /// failure, so a subscriber has no reason to show.
        /// </summary>
        public CardCommentsLoadedMessage(object sender, bool success)
            : base(sender, success, string.Empty)
        {
        }
    }

    public class AddCardDetailsLoadedMessage : CardLoadedBaseMessage
    {
        public AddCardDetailsLoadedMessage(object sender, bool success, string messageText = "")
            : base(sender, success, messageText)
        {
        }
    }
    public class CardAttachmentsLoadedMessage : CardLoadedBaseMessage
    {
        public CardAttachmentsLoadedMessage(object sender, bool success)
            : base(sender, success, string.Empty)
        {
        }
    }

    public class CardConnectionsLoadedMessage : CardLoadedBaseMessage
    {
        public CardConnectionsLoadedMessage(object sender, bool success)
            : base(sender, success, string.Empty)
        {
        }
    }

    /// <summary>
    /// Derives straight from the messenger base, so it carries only the sender, with no success
    /// flag or text.
    /// </summary>
    public class CardDetailTabsReadyMessage : TinyMessenger.TinyMessageBase
    {
        public CardDetailTabsReadyMessage(object sender) : base(sender)
        {
        }
    }
}
