/*
 * A TinyMessenger message that announces a card save with its save type. Only the second
 * constructor sets the update response; with the first, Response stays null.
 */
using System;
using JalvaLix.Core.Domain;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class CardSaveMessage : TinyMessageBase
	{
		public CardSaveMessage(Object sender, CardSaveType cardSaveType)
			: base(sender)
		{
			CardSaveType = cardSaveType;
		}

		public CardSaveMessage(Object sender, CardSaveType cardSaveType, CardUpdateResponse response)
			: this(sender, cardSaveType)
		{
			Response = response;
		}

		public CardSaveType CardSaveType { get; private set; }

		public CardUpdateResponse Response { get; private set; }

		/// <summary>
		/// Prints only the type name and the save type, not the response.
		/// </summary>
		public override string ToString()
		{
			return String.Format("[{0}: CardSaveType={1}]", GetType().Name, CardSaveType);
		}
	}
}
