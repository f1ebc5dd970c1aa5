/*
 * Carries the outcome of saving a card: the card's Id, a response type, an optional message and,
 * when set, the saved card.
 */
using System.Collections.Generic;

namespace JalvaLix.Core.Domain
{
    public class CardSaveResponse
    {
        public CardSaveResponse(long cardId, SaveResponseType responseType, string message = "")
        {
            CardId = cardId;
            ResponseType = responseType;
            Message = message;
        }

        public long CardId { get; private set; }
        public SaveResponseType ResponseType { get; private set; }
        public string Message { get; private set; }

        /// <summary>
        /// The card as saved, when the service has it.
        /// </summary>
        public Card Card { get; set; }

        /// <summary>
        /// Offline saves count as success, so only response types other than Succeeded and
        /// OfflineSucceeded are errors.
        /// </summary>
        public bool IsError { get { return ResponseType != SaveResponseType.Succeeded && ResponseType != SaveResponseType.OfflineSucceeded; } }

        /// <summary>
        /// A null or empty Message gives an empty sequence; any other message gives a one-item
        /// sequence.
        /// </summary>
        public IEnumerable<string> ServiceErrors { get { return string.IsNullOrEmpty(Message) ? new string[0] : new[] { Message }; } }
    }
}
