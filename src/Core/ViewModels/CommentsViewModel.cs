/*
 * Loads the comments of one card and wraps each one in a CommentViewModel. Add and edit
 * permissions are computed once, in the constructor, through the security service. Initialize
 * fetches the comments in the background, replaces Comments through SetField, and publishes
 * CardCommentsLoadedMessage to report success or failure.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ViewModels
{
    public class CommentsViewModel : ObservableBase
    {
        readonly Card _card;
        readonly Board _board;
        readonly UserContext _userContext;

        List<CommentViewModel> _comments;

        readonly ICommentService _commentService;
        readonly IMessageService _messageService;
        readonly ISecurityService _securityService;
        readonly IReachabilityManager _reachabilityManager;
        
        public CommentsViewModel(Card card, Board board, UserContext userContext)
        {
            _userContext = userContext;
            _board = board;
            _card = card;

            _messageService = TinyIoC.TinyIoCContainer.Current.Resolve<IMessageService>();
            _commentService = TinyIoC.TinyIoCContainer.Current.Resolve<ICommentService>();
            _securityService = TinyIoC.TinyIoCContainer.Current.Resolve<ISecurityService>();
            _reachabilityManager = TinyIoC.TinyIoCContainer.Current.Resolve<IReachabilityManager>();

            // Starts with an empty list, so Comments is not null before Initialize finishes.
            Comments = new List<CommentViewModel>();
            
            // The Board property reads _board, so that field must be assigned above first. These
            // permissions are fixed here and never checked again.
            CanAdd = _securityService.HasPermission(_userContext.User, BoardAction.AddComment, Board);
            CanEdit = _securityService.HasPermission(_userContext.User, BoardAction.EditComment, Board);
        }

        public string NoCommentsMessage
        {
            // Picks the empty-state text. A user who may add comments gets the prompt, and
            // everyone else gets the plain notice.
            get { return CanAdd ? "Tap  +  to comment" : "No comments available."; }
        }

        public bool CanAdd { get; private set; }
        public bool CanEdit { get; private set; }
        public Card Card { get { return _card; } }
        public Board Board { get { return _board; } }

        public List<CommentViewModel> Comments
        {
            get { return _comments; }
            set { SetField(ref _comments, value); }
        }

        public void Initialize()
        {
            TaskUtility.RunAsync(async () =>
            {
                _messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));
                
                var comments = await _commentService.Get(Card, new ActionContext(_userContext));

                // A comment is editable only when its own Editable flag and the board's
                // EditComment permission are both true. For example, Editable true with CanEdit
                // false gives false, and CommentViewModel further requires a connection.
                Comments = comments.Select(c => new CommentViewModel(c, c.Editable && CanEdit, _reachabilityManager)).ToList();

                _messageService.Publish(new CardCommentsLoadedMessage(this, true));
            }, HandleCommentsLoadedException);
        }
        
        void HandleCommentsLoadedException(System.Exception exception)
        {
            // Reports failure with empty text, so the exception's details do not reach
            // subscribers.
            _messageService.Publish(new CardCommentsLoadedMessage(this, false));
        }
    }
}
