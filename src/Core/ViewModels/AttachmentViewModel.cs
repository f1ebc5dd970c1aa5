/*
 * Wraps one attachment of a card for display and exposes whether it may be saved or opened, along
 * with delete, download and local-path calls that go to the attachment service. The save and open
 * flags read the reachability manager's live connection state. The constructor subscribes to its
 * ConnectionChanged event so bound views are told to re-read them. Dispose with disposing true
 * removes that handler; until then the manager keeps a reference to this instance. Delete reports
 * its outcome as a published message rather than a return value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using TinyIoC;
using ImageUtility = JalvaLix.Core.Utility.FileUtility;

namespace JalvaLix.Core.ViewModels
{
    public class AttachmentViewModel : ObservableBase
    {
        private readonly bool _canSave;
        private Attachment _attachment;
        private readonly IMessageService _messageService;
        private readonly IAttachmentService _attachmentService;
        private readonly IReachabilityManager _reachabilityManager;
        private readonly Card _card;

        public AttachmentViewModel(Attachment attachment, Card card, Board board, bool canSave, IReachabilityManager reachabilityManager)
        {
            // Throws on any null argument before fields are set or the event is subscribed, so a
            // failed construction leaves no handler attached.
            Throw.IfAnyNull(() => attachment, () => card, () => board, () => reachabilityManager);

            Attachment = attachment;
            BoardId = board.Id;
            _card = card;
            _reachabilityManager = reachabilityManager;
            _canSave = canSave;
            // Services come from the TinyIoC container rather than the arguments, so they must be
            // registered before construction.
            _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
            _attachmentService = TinyIoCContainer.Current.Resolve<IAttachmentService>();

            _reachabilityManager.ConnectionChanged += HandleConnectionChanged;
        }

        public Attachment Attachment
        {
            get { return _attachment; }
            set
            {
                // ModifiedBy derives from the attachment, so its change is announced after the
                // field is set.
                SetField(ref _attachment, value);
                OnPropertyChanged("IconImage");
                OnPropertyChanged("ModifiedBy");
            }
        }

        /// <summary>
        /// An id of 0 marks an attachment not yet stored, and such an attachment can be neither
        /// saved nor opened.
        /// </summary>
        public bool IsNew { get { return Attachment.Id == 0; } }

        public string IconImagePath { get { return IsImage ? "att_img" : "att_file"; } }

        public string ModifiedBy
        {
            get
            {
                // Falls back to the creator's name when the last modifier's name is null, empty or
                // whitespace.
                return String.IsNullOrWhiteSpace(Attachment.LastModifiedByFullName) ? Attachment.CreatedByFullName : Attachment.LastModifiedByFullName;
            }
        }
        public bool IsImage { get { return ImageUtility.IsImageFileName(Attachment.FileName); } }
        public bool CanSave { get { return !IsNew && _canSave && _reachabilityManager.HasConnection; } }
        public bool CanOpen
        {
            get
            {
                // Opening needs a stored attachment and either a connection or, when offline, a
                // copy the service reports as loaded for this id.
                return !IsNew && (_reachabilityManager.HasConnection || !_reachabilityManager.HasConnection && _attachmentService.IsLoaded(Attachment.Id));
            }
        }

        public long BoardId { get; set; }

        public async Task Delete(UserContext userContext)
        {
            if (_attachment == null)
            {
                throw new ApplicationException("Cannot delete an attachment that does not exist.");
            }

            // The overlay start is published before the service call; the outcome is published
            // afterwards as a DeleteAttachmentMessage.
            _messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));
            try
            {
                var response = await _attachmentService.Delete(_card, _attachment.Id, userContext.ToActionContext());
                _messageService.Publish(new DeleteAttachmentMessage(this, _card.Id, response.ResponseType, response.Message));
            }
            catch (Exception)
            {
                // Any exception from the service is caught and becomes a Failed message with empty
                // text, so past the null check Delete does not throw to its caller.
                _messageService.Publish(new DeleteAttachmentMessage(this, _card.Id, SaveResponseType.Failed, String.Empty));
            }
        }

        public async Task<bool> Download(IProgress<ProgressReporterBytes> progressReporter, UserContext userContext)
        {
            return await _attachmentService.Download(_card, _attachment.Id, progressReporter, userContext.ToActionContext());
        }

        public string GetLocalPath()
        {
            return _attachmentService.GetFilePath(_attachment.Id);
        }

        /// <summary>
        /// CanSave and CanOpen are raised on a connection change, since both read the
        /// connection state.
        /// </summary>
        void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            OnPropertyChanged("CanSave");
            OnPropertyChanged("CanOpen");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
            }
            base.Dispose(disposing);
        }
    }
}
