namespace JalvaLix.Core.Domain
{
	public class CardUpdateResponse
	{
		/// <summary>
		/// Copies the response type and message from the save response and pairs them with the
		/// card.
		/// </summary>
		public CardUpdateResponse(Card card, CardSaveResponse response)
		{
			Card = card;
			ResponseType = response.ResponseType;
			Message = response.Message;
		}

		public Card Card { get; private set; }
		public SaveResponseType ResponseType { get; private set; }
		public string Message { get; private set; }
	}
}
