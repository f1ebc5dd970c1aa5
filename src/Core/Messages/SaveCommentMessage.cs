/*
 * A separate message type for comment save results; every argument passes unchanged to
 * CardResponseMessage, and the text defaults to empty.
 */
using System;
using TinyMessenger;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Messages
{
    public class SaveCommentMessage : CardResponseMessage
    {
		public SaveCommentMessage(Object sender, long cardId, SaveResponseType responseType, string responseText = "")
			: base (sender, cardId, responseType, responseText)
		{
		}
	}
}
