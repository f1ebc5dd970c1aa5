namespace JalvaLix.Core.Messages
{
	/// <summary>
	/// Validation text of a card operation; IsError marks it as an error to show.
	/// </summary>
	public class CardValidationMessage
	{
		public CardValidationMessage(string text, bool isError)
		{
			Text = text;
			IsError = isError;
		}

		public string Text { get; private set; }

		public bool IsError { get; private set; }
	}
}
