/*
 * A separate message type for attachment deletion results; the card Id, response type and text
 * pass unchanged to CardResponseMessage.
 */
using System;
using TinyMessenger;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Messages
{
    public class DeleteAttachmentMessage : CardResponseMessage
    {
		public DeleteAttachmentMessage(Object sender, long cardId, SaveResponseType responseType, string responseText = "")
			: base (sender, cardId, responseType, responseText)
		{
		}
	}
}
