/*
 * Replays work queued while offline (card updates and moves, comments and attachments) against the
 * services and reports when any of it got through. A connection change reported by the
 * reachability manager starts TryBeginSync. TryBeginSync keeps at least thirty seconds between
 * runs, waits, and then runs the card, comment and attachment passes in that order. Each pass
 * returns true if at least one item succeeded, and SyncCompleted is raised after each such pass.
 * Every call shares one ActionContext built at construction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;

using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
    public class SyncService : ISyncService
    {
        private static readonly SemaphoreSlim slimShadySemaphore = new SemaphoreSlim(1, 1);

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ICardService cardService;
        private readonly IReachabilityManager reachabilityManager;
        private readonly IAssignedCardService assignedCardsService;
        private readonly IBoardService boardService;
        private readonly ICommentService commentService;
        private readonly IAttachmentService attachmentService;
        private readonly ActionContext _actionContext;
        
        /// <summary>
        /// Minimum number of seconds between two sync runs; a call made inside this window returns
        /// at once without syncing.
        /// </summary>
        private const int SYNC_DURATION_IN_SECONDS = 30;
        /// <summary>
        /// Starts at MinValue so the first call always passes the gap check. It is stamped before
        /// the delay, so calls that arrive during the wait or the passes are also turned away.
        /// </summary>
        private DateTime lastSyncTime = DateTime.MinValue;

        public SyncService(
            ICardService cardService,
            IReachabilityManager reachabilityManager,
            IAssignedCardService assignedCardsService,
            IBoardService boardService,
            ICommentService commentService,
            IAttachmentService attachmentService,
            UserContext userContext)
        {
            this.attachmentService = attachmentService;
            this.commentService = commentService;
            this.boardService = boardService;
            // The context is built once here and keeps the UserContext reference, so later changes
            // to that object, such as its SessionState, are seen by every pass.
            this._actionContext = userContext.ToActionContext();

            this.assignedCardsService = assignedCardsService;

            this.reachabilityManager = reachabilityManager;
            this.cardService = cardService;

            // The subscribed handler keeps a reference to this instance; Unsubscribe and the
            // finalizer detach it again.
            reachabilityManager.ConnectionChanged += HandleConnectionChanged;
        }

        /// <summary>
        /// Example: with a last run at 10:00:00, a call at 10:00:20 sees 20 seconds and returns. A
        /// call at 10:00:31 stamps the time, waits delay milliseconds (3000 by default) and then
        /// syncs.
        /// </summary>
        public async Task TryBeginSync(int delay = 3000)
        {
            var now = DateTime.UtcNow;
            var secondsDifference = (now - lastSyncTime).TotalSeconds;
            if (secondsDifference < SYNC_DURATION_IN_SECONDS)
            {
                return;
            }

            lastSyncTime = now;

            await Task.Delay(delay).ConfigureAwait(false);

            // SyncCompleted can fire up to three times in one run, once for each pass that synced
            // something. The passes run one after another, so cards always go before comments and
            // attachments.
            if (await SyncOfflineCards()) { SyncCompleted?.Invoke(this, EventArgs.Empty); }
            if (await SyncOfflineComments()) { SyncCompleted?.Invoke(this, EventArgs.Empty); }
            if (await SyncOfflineAttachments()) { SyncCompleted?.Invoke(this, EventArgs.Empty); }
        }

        /// <summary>
        /// Only detaches from connection changes; SyncCompleted subscribers stay until
        /// ClearEventHandlers is called.
        /// </summary>
        public void Unsubscribe()
        {
            reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
        }

        public void ClearEventHandlers()
        {
            if (SyncCompleted != null)
			{
				// GetInvocationList returns an array copy, so removing handlers while looping over
				// it is allowed. Afterwards the event has no subscribers.
				foreach (var d in SyncCompleted.GetInvocationList())
				{
					SyncCompleted -= (EventHandler<EventArgs>)d;
				}
			}
        }

        public event EventHandler<EventArgs> SyncCompleted;

        /// <summary>
        /// The connection state in e is not read, so any change starts a sync attempt. The throttle
        /// in TryBeginSync decides whether the attempt runs.
        /// </summary>
        private void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            TaskUtility.RunAsync(async () =>
            {
                await TryBeginSync(); // explicit async/await TO SHOW WHAT'S GOING ON and make any future changes easier
            });
        }

        private async Task<bool> Sync(int delay)
        {
            await Task.Delay(delay);

            var offlineCardsSyncSuccess = await SyncOfflineCards();
            var offlineCommentsSyncSuccess = await SyncOfflineComments();
            var offlineAttachmentsyncSuccess = await SyncOfflineAttachments();

            return offlineCardsSyncSuccess || offlineCommentsSyncSuccess || offlineAttachmentsyncSuccess;
        }

        /// <summary>
        /// A successful save and a client-side error are both recorded against the queued
        /// attachment through UpdateOfflineAttachmentAsync, with the response type and message. Any
        /// other response leaves it untouched, and only successes set the return value.
        /// </summary>
        private async Task<bool> SyncOfflineAttachments()
        {
            bool result = false;

            var listOfflineAttachments = await attachmentService.GetOfflineAttachments(_actionContext);
            foreach (var offlineAttachment in listOfflineAttachments)
            {
                var response = await attachmentService.SaveAttachmentAsync(offlineAttachment, _actionContext);
                if (response.ResponseType == SaveResponseType.Succeeded)
                {
					// A synced attachment is settled with its response, which takes it off the queue.
					await attachmentService.UpdateOfflineAttachmentAsync(offlineAttachment.Id, response.ResponseType, response.Message, _actionContext);
                    result = true;
				}
                else if (response.ResponseType.IsErrorClientSide())
                {
					// something is wrong on our end condition updates there 
					await attachmentService.UpdateOfflineAttachmentAsync(offlineAttachment.Id, response.ResponseType, response.Message, _actionContext);
                }
            }

            return result;
        }

        /// <summary>
        /// Saved comments are deleted from the offline store, and client-side errors are written
        /// back onto the stored comment. Other responses leave it as it is. Returns true if at
        /// least one comment saved.
        /// </summary>
        private async Task<bool> SyncOfflineComments()
        {
            bool result = false;

            var listOfflineComments = await commentService.GetOfflineComments(_actionContext);
            foreach (var offlineComment in listOfflineComments)
            {
                var response = await commentService.SaveCommentAsync(offlineComment, _actionContext);
				if (response.ResponseType == SaveResponseType.Succeeded)
                {
					await commentService.DeleteOfflineComment(offlineComment.Id, _actionContext);
                    result = true;
                }
                else if (response.ResponseType.IsErrorClientSide())
                {
					// something is wrong on our end condition updates there 
					await commentService.UpdateOfflineCommentAsync(offlineComment.Id, response.ResponseType, response.Message, _actionContext);
                }
            }

            return result;
        }

        /// <summary>
        /// Each stored card carries an update or a move. The update is checked first, so a record
        /// holding both sends only the update, and a record holding neither is skipped. On success
        /// the record is deleted, client-side errors are recorded on it, and other responses leave
        /// it unchanged.
        /// </summary>
        private async Task<bool> SyncOfflineCards()
        {
			bool loaded = false;

			var listOfflineCards = await cardService.GetOfflineCards(_actionContext);
			foreach (var offlineCard in listOfflineCards)
			{
				if (offlineCard.CardUpdate != null)
				{
					var update = offlineCard.CardUpdate.Reconstitute();
					// The board is fetched by the card's BoardId for every update before saving,
					// because SaveCardAsync takes the board alongside the update.
					var response = await cardService.SaveCardAsync(update, await boardService.Get(update.Card.BoardId, _actionContext), _actionContext);
					if (response.ResponseType == SaveResponseType.Succeeded)
					{
						await cardService.DeleteOfflineCard(offlineCard.Id, _actionContext);
                        loaded = true;
					}
					else if (response.ResponseType.IsErrorClientSide())
					{
						// something is wrong on our end condition updates there 
						await cardService.UpdateOfflineAsync(offlineCard.Id, response.ResponseType, response.Message, _actionContext);
					}
				}
				else if (offlineCard.CardMove != null)
				{
					var move = offlineCard.CardMove.Reconstitute();
                    var response = await cardService.MoveCardAsync(move, _actionContext);
					if (response.ResponseType == SaveResponseType.Succeeded)
					{
						await cardService.DeleteOfflineCard(offlineCard.Id, _actionContext);
                        loaded = true;
                    }
					else if (response.ResponseType.IsErrorClientSide())
					{
						// something is wrong on our end condition updates there 
						await cardService.UpdateOfflineAsync(offlineCard.Id, response.ResponseType, response.Message, _actionContext);
                    }
                }
            }

            return loaded;
        }

		/// <summary>
		/// Detaches the connection handler when the object is finalized, covering the case where
		/// Unsubscribe was never called.
		/// </summary>
		~SyncService()
		{
			reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
		}
	}
}
