/*
 * Backs a comment editor that wraps either a new comment for a board and card or an existing
 * Comment, validates edited text and saves it through the comment service. Both public
 * constructors chain to the private one, which resolves the services from TinyIoC before the
 * comment is set. A positive Id marks an existing comment and decides both the title and the
 * initial text.
 */
using System;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using TinyIoC;

namespace JalvaLix.Core.ViewModels
{
	public class SaveCommentViewModel
	{
		private readonly Comment comment;
		private readonly ICommentService commentService;
		private readonly ICardPropertyValidator<string> cardPropertyValidator;
		private readonly IMessageService _messageService;

		public SaveCommentViewModel(long boardId, long cardId) : this()
		{
			comment = new Comment
			{
				BoardId = boardId,
				CardId = cardId
			};
		}

		public SaveCommentViewModel(Comment comment) : this()
		{
			this.comment = comment;
		}

		private SaveCommentViewModel()
		{
			commentService = TinyIoCContainer.Current.Resolve<ICommentService>();
			cardPropertyValidator = TinyIoCContainer.Current.Resolve<ICardValidationService>().CommentValidator();
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
		}

		public long CardId
		{
			get { return comment.CardId; }
		}

		public string SaveTitle
		{
			get
			{
				return (comment.Id > 0L) ? "EDIT COMMENT" : "ADD COMMENT";
			}
		}

		public static string PlaceholderHint
		{
			get
			{
				return "Enter a comment";
			}
		}

		public string Text
		{
			// A comment without a positive Id always starts empty, even when the passed Comment
			// has text, so HasTextChanged compares against an empty string.
			get { return (comment.Id > 0L) ? comment.Text : string.Empty; }
		}

		public int MaxLength
		{
			get { return cardPropertyValidator.MaxLength.Value; }
		}

		public bool HasTextChanged(string newText)
		{
			return Text != newText;
		}

		public bool IsValid(string newText)
		{
			return cardPropertyValidator.IsValid(newText);
		}

		public bool IsModifiedAndValid(string newText)
		{
			return HasTextChanged(newText) && IsValid(newText);
		}

		public async Task Save(string commentText, UserContext userContext)
		{
			_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));
			// The text is assigned before saving, so the comment keeps the new text even if the
			// save throws.
			comment.Text = commentText;
			try
			{
				var response = await commentService.Save(comment, userContext.ToActionContext());
				_messageService.Publish(new SaveCommentMessage(this, comment.CardId, response.ResponseType, response.Message));
			}
			catch (Exception)
			{
				// Any exception becomes a Failed result with empty message text, so listeners get
				// a SaveCommentMessage on every outcome.
				_messageService.Publish(new SaveCommentMessage(this, comment.CardId, SaveResponseType.Failed, string.Empty));
			}
		}
	}
}
