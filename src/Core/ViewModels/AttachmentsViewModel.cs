/*
 * View model for the attachment list of one card on one board. The constructor resolves its
 * services from TinyIoC, sets CanSave, and subscribes to connection changes; Dispose removes that
 * subscription. Initialize loads the attachments in the background and wraps each one in an
 * AttachmentViewModel. Download, Delete and HandleIsValid report their outcomes through published
 * messages or callbacks rather than return values.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using TinyIoC;

namespace JalvaLix.Core.ViewModels
{
	public class AttachmentsViewModel : ObservableBase
	{
		static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly Card _card;
		private readonly Board _board;
		private readonly UserContext _userContext;
		private bool _canSave;
		private List<AttachmentViewModel> _attachments;
		private readonly IAttachmentValidationService _attachmentValidationService;
		private readonly ISecurityService _securityService;
		private readonly IAttachmentService _attachmentService;
		private readonly IMessageService _messageService;
		private readonly IReachabilityManager _reachabilityManager;

		public AttachmentsViewModel(Card card, Board board, UserContext userContext)
		{
			_userContext = userContext;
			_board = board;
			_card = card;
			Attachments = new List<AttachmentViewModel>();
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_securityService = TinyIoCContainer.Current.Resolve<ISecurityService>();
			_attachmentService = TinyIoCContainer.Current.Resolve<IAttachmentService>();
			_attachmentValidationService = TinyIoCContainer.Current.Resolve<IAttachmentValidationService>();
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();

			// CanSave needs both the user's SaveAttachment permission on the board and the board's
			// AllowAttachments flag. It is computed only here.
			CanSave = _securityService.HasPermission(_userContext.User, BoardAction.SaveAttachment, Board) && Board.AllowAttachments;
			_reachabilityManager.ConnectionChanged += HandleConnectionChanged;
		}

		private AttachmentViewModel CreateAttachment(Attachment a)
		{
			// Each child gets the CanSave value current at the time it is created.
			return new AttachmentViewModel(a, _card, _board, CanSave, _reachabilityManager);
		}

		public Card Card
		{
			get { return _card; }
		}

		public Board Board
		{
			get { return _board; }
		}

		public List<AttachmentViewModel> Attachments
		{
			get { return _attachments; }
			set { SetField(ref _attachments, value, "Attachments"); }
		}

		public string NoAttachmentsMessage
		{
			get
			{
				return CanSave ? "Tap  +  to add an attachment" : "No attachments available.";
			}
		}

		public bool CanSave 
		{
			get { return _canSave; }
			private set { SetField(ref _canSave, value, "CanSave"); }
		}

		public void Initialize()
		{
			// Publishes the loading overlay Start, treats a null result as an empty list, replaces
			// Attachments, and publishes a loaded message with true. Any exception goes to
			// HandleAttachmentsLoadedException, which publishes false instead.
			TaskUtility.RunAsync(async () =>
			{
				log.Debug("Publishing LoadingOverlayMessage<LoadingIconState> Start.");
			    _messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));
                var attachments = await _attachmentService.Get(_card, new ActionContext(_userContext)) ?? new List<Attachment>();
               
				this.Attachments = attachments.Select(a => CreateAttachment(a)).ToList();
				_messageService.Publish(new CardAttachmentsLoadedMessage(this, true));
			}, HandleAttachmentsLoadedException);
		}

		public bool CanStore()
		{
			return _attachmentService.CanStore();
		}

		public string GetPath(Attachment attachment)
		{
			return _attachmentService.GetFilePath(attachment.Id);
		}

		public async Task Download(Attachment attachment, IProgress<ProgressReporterBytes> progressReporter, UserContext userContext)
		{
			// The service returns whether the download succeeded. Success publishes a completed
			// message with the attachment; failure publishes a failed message with no details.
			if (await _attachmentService.Download(_card, attachment.Id, progressReporter, userContext.ToActionContext()))
			{
				log.Debug("Publishing FetchAttachmentCompletedMessage.");
				_messageService.Publish(new FetchAttachmentCompletedMessage(this, attachment));
			}
			else
			{
				log.Debug("Publishing FetchAttachmentFailedMessage.");
				_messageService.Publish(new FetchAttachmentFailedMessage(this));
			}
		}

		public async Task Delete(Attachment attachment, UserContext userContext)
		{
			try
			{
				var response = await _attachmentService.Delete(_card, attachment.Id, userContext.ToActionContext());
				_messageService.Publish(new DeleteAttachmentMessage(this, _card.Id, response.ResponseType, response.Message));
			}
			catch (Exception)
			{
				// Any exception, from the service call or from reading its response, is reported
				// as a Failed delete with an empty message. This path uses the attachment's CardId
				// rather than _card.Id.
				_messageService.Publish(new DeleteAttachmentMessage(this, attachment.CardId, SaveResponseType.Failed, string.Empty));
			}
		}

		public void HandleIsValid(string filePath, string fileName, Action validAction, Action<string> notValidAction, UserContext userContext)
		{
			// Checks run in order and stop at the first failure, calling notValidAction once with
			// its message. validAction runs only when every check passes. For example, a board
			// without attachments is reported before the file itself is checked.
			if (!Board.AllowAttachments)
				notValidAction("Attachments cannot be added to this board.");
			else if (!_attachmentService.IsValidFile(filePath))
				notValidAction("The attachment you chose is not a valid file on your device.");
            else if (!_attachmentService.AllowsFileSize(Board, filePath, userContext.ToActionContext()))
                notValidAction("This card's board does not allow attachments of this file size.");
		    else if (!_attachmentService.AllowsFileExtension(Board, filePath, userContext.ToActionContext()))
                {
                    // The extension is upper-cased as returned by FileUtility.GetFileExtension.
                    var message = string.Format("This card's board does not allow attachments with the {0} file extension.", FileUtility.GetFileExtension(filePath).ToUpperInvariant());
                    notValidAction(message);
                }
            else if (!_attachmentValidationService.FileNameValidator().IsValid(fileName))
				notValidAction("The attachment you choose does not have a valid file name.");
			else
				validAction();
		}

		public bool IsLoaded(long attachmentId)
		{
			return _attachmentService.IsLoaded(attachmentId);
		}

		private void HandleAttachmentsLoadedException(Exception exception)
		{
			_messageService.Publish(new CardAttachmentsLoadedMessage(this, false));
		}

		void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
		{
			// Raises CanSave again without recomputing it, so bound views re-read the same value
			// after a connection change.
			OnPropertyChanged("CanSave");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Removing the handler stops the reachability manager's event from keeping a
				// reference to this view model.
				_reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
			}
			base.Dispose(disposing);
		}
	}
}
