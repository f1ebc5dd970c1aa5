/*
 * Message published through TinyMessenger when a board has loaded, carrying the sender's newBoard
 * flag.
 */
using System;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class BoardLoadedMessage : TinyMessageBase
	{
		public BoardLoadedMessage (Object sender, bool newBoard) : base (sender)
		{
			NewBoardSelected = newBoard;
		}

		public bool NewBoardSelected { get; private set; }
	}
}
