/*
 * A separate message type for attachment save results; every argument passes unchanged to
 * CardResponseMessage, and the text defaults to empty.
 */
using System;
using TinyMessenger;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Messages
{
    public class SaveAttachmentMessage : CardResponseMessage
    {
		public SaveAttachmentMessage(Object sender, long cardId, SaveResponseType responseType, string responseText = "")
			: base (sender, cardId, responseType, responseText)
		{
		}
	}
}
