/*
 * Pairs a card with the result of saving it.
 */
namespace JalvaLix.Core.Domain
{
	public class CardUpdateResponse
	{
		public CardUpdateResponse()
		{
		}

		/// <summary>
		/// Only the type and message are copied from the save response. Its CardId and Card are not
		/// taken, and the card comes from the first argument.
		/// </summary>
		public CardUpdateResponse(Card card, CardSaveResponse response)
		{
			Card = card;
			ResponseType = response.ResponseType;
			Message = response.Message;
		}

		public Card Card { get; set; }
		public SaveResponseType ResponseType { get; set; }
		public string Message { get; private set; }

		/// <summary>
		/// The same text as Message.
		/// </summary>
		public string SaveMessage { get { return Message; } set { Message = value; } }
	}
}
