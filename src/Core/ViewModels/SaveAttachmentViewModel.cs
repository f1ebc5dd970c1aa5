/*
 * Backs the attachment edit screen. Services are resolved from TinyIoC when the object is built.
 * Save publishes a menu message with no options, loads the card's board, saves through the
 * attachment service and then publishes the outcome. Text-change handlers compare the new text
 * with the stored description and check it with the description validator, then publish a menu
 * option or call dirty and clean callbacks.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using TinyIoC;


namespace JalvaLix.Core.ViewModels
{
	public class SaveAttachmentViewModel
	{
		private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private readonly Attachment _attachment;
		private readonly IAttachmentValidationService _attachmentValidationService;
		private readonly IAttachmentService _attachmentService;
		private readonly IBoardService _boardService;
		private readonly IMessageService _messageService;

		public SaveAttachmentViewModel(Attachment attachment)
		{
			_attachment = attachment;
			_attachmentValidationService = TinyIoCContainer.Current.Resolve<IAttachmentValidationService>();
			_attachmentService = TinyIoCContainer.Current.Resolve<IAttachmentService>();
			_boardService = TinyIoCContainer.Current.Resolve<IBoardService>();
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
		}

		public Attachment Attachment
		{
			get { return _attachment; }
		}

		public int DescriptionMaxLength
		{
			get
			{
				var validator = _attachmentValidationService.DescriptionValidator();
				// With no validator or no maximum, int.MaxValue is returned, so the length is
				// effectively unlimited.
				return validator != null && validator.MaxLength.HasValue ? validator.MaxLength.Value :  int.MaxValue;
			}
		}

		public string GetTitle()
		{
			return string.IsNullOrWhiteSpace(_attachment.FileName) ? "EDIT ATTACHMENT" : "EDIT ATTACHMENT | " + _attachment.FileName;
		}

		public string GetDescription(Attachment attachment)
		{
			// An attachment with Id 0 or less is treated as having an empty description, so its
			// text is compared against "".
			return attachment.Id > 0 ? attachment.Description : string.Empty;
		}

		private bool HasTextChanged(Attachment attachment, string newText)
		{
			return GetDescription(attachment) != newText;
		}

		public async Task Save(Attachment attachment, Card card, string filePath, UserContext userContext, IProgress<ProgressReporterBytes> progressReporter = null)
		{
			var actionContext = userContext.ToActionContext();
			// Sets the menu to None before the save starts.
			_messageService.Publish(new SaveAttachmentMenuMessage(this, MenuOption.None));
		
			try
			{
				var board = await _boardService.Get(card.BoardId, actionContext, false, false);
				var response = await _attachmentService.Save(card, board, attachment, filePath, actionContext, true, progressReporter);

				_messageService.Publish(new SaveAttachmentMessage(this, response.CardId, response.ResponseType, response.Message));
			}
			catch (CancelApiRequestException ex)
			{
				log.Debug(ex);
			}
			catch (Exception ex)
			{
				log.Error(ex);
				// Any other failure is reported for card.Id with an empty message.
				_messageService.Publish(new SaveAttachmentMessage(this, card.Id, SaveResponseType.Failed, string.Empty));
			}
		}

		public void ShowCardDirtyMessage(Attachment attachment, string text, Action dirtyAction, Action cleanAction)
		{
			TaskUtility.Run(() =>
			{
				// A new attachment (Id 0) counts as dirty even when the text is unchanged, but in
				// every case the text must pass validation.
				if ((HasTextChanged(attachment, text) || attachment.Id == 0) && DescriptionIsValid(text))
				{
					dirtyAction();
					return;
				}
				cleanAction();
			});
		}

		public void HandleTextChanged(Attachment attachment, string newText)
		{
			// && binds tighter than ||, so Id == 0 gives Done even for invalid text. For example,
			// a new attachment with invalid text gets Done here, while ShowCardDirtyMessage calls
			// cleanAction.
			var menuOption = attachment.Id == 0 || HasTextChanged(attachment, newText) && DescriptionIsValid(newText)
										? MenuOption.Done
										: MenuOption.None;
			_messageService.Publish(new SaveAttachmentMenuMessage(this, menuOption));
		}

		private bool DescriptionIsValid(string newText)
		{
			return _attachmentValidationService.DescriptionValidator().IsValid(newText);
		}
	}
}
