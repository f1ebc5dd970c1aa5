/*
 * Reads, posts and queues card comments, switching between a remote API, a local comment cache and
 * an offline queue depending on connectivity. Get fetches from the API only when the session state
 * has no comments marked for the card and a connection exists, otherwise it reads the cache, and
 * then it puts queued offline comments on top. GetCommentsFromApi refills the cache and sets the
 * session marker that later Get calls test. Clear removes that marker, which forces the next
 * connected Get to refetch. Save posts directly when online and otherwise appends to the offline
 * queue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
    public class CommentService : ICommentService, ILocalCacheStorage
    {
        private readonly IOfflineCommentRepository offlineCommentRepository;
        private readonly ICommentRepository commentRepository;
        private readonly ICardService cardService;
        private readonly IReachabilityManager reachabilityManager;
        private readonly IJalvaLixApi api;
        private readonly ISessionStateManager sessionStateManager;

        private static readonly ILog log = LogManager.GetLogger(typeof( CommentService ));

        public CommentService( 
            ICardService cardService,
            IJalvaLixApi api, 
            ICommentRepository commentRepository,
            IOfflineCommentRepository offlineCommentRepository,
            IReachabilityManager reachabilityManager,
            ISessionStateManager sessionStateManager )
        {
            this.commentRepository = commentRepository;
            this.offlineCommentRepository = offlineCommentRepository;
            this.cardService = cardService;
            this.reachabilityManager = reachabilityManager;
            this.api = api;
            this.sessionStateManager = sessionStateManager;
        }

        public async Task<List<Comment>> Get( Card card, ActionContext actionContext )
        {
            // DateFormat is required because the sort comparer below parses PostDate with it.
            Throw.IfNull( () => card );
            Throw.IfNullOrEmpty( () => card.DateFormat );
            log.Debug( "Get for card {0}.", card.Id );

            List<Comment> comments;
            // The API is used only when both conditions hold, so a fetched card is read from the
            // cache until Clear runs or a post refreshes it.
            if( !sessionStateManager.HasComments( actionContext.SessionState, card ) && reachabilityManager.HasConnection )
                comments = await GetCommentsFromApi( card.BoardId, card.Id, actionContext );
            else
            {
                comments = await commentRepository.GetByCardIdAsync( card.Id, actionContext ) ?? new List<Comment>();
            }

            var offlineComments = await GetOfflineComments( actionContext );

            log.Debug( "Get completed for card {0} with {1} comments.", card.Id, comments.Count );
            
            // sort and combine with offline comments
            var sorted = comments.OrderByDescending( c => c.PostDate, new PostedOnDateComparer( card.DateFormat ) ).ToList();
            // GetOfflineComments returns queued comments for every card, so they are filtered by
            // CardId here. They are then inserted at index 0 in queue order and never sorted,
            // because their PostDate holds placeholder text rather than a date.
            sorted.InsertRange( 0, offlineComments.Where( o => o.Comment.CardId == card.Id).Select( o => o.Comment ) );
            return sorted;
        }

        public async Task<CardSaveResponse> Save( Comment comment, ActionContext actionContext )
        {
            if ( reachabilityManager.HasConnection )
                return await PostCommentToAPi( comment, actionContext );

            #region save offline comment

            // An offline comment cannot get author details from the server, so they are copied
            // from the current user for display.
            comment.PostedById = actionContext.UserContext.User.Id;
            comment.PostedByFullName = actionContext.UserContext.User.FullName;
            comment.PostedByGravatarLink = actionContext.UserContext.User.GravatarLink;
            comment.PostDate = "Added offline";

            await offlineCommentRepository.AddAsync( new OfflineComment { Comment = comment }, actionContext );

            // The card id in the response is 0 for an offline save, unlike the online path, which
            // returns comment.CardId.
            return new CardSaveResponse( 0, SaveResponseType.OfflineSucceeded, string.Empty );

            #endregion
        }

        public void Clear( ActionContext actionContext )
        {
            log.Debug( "Clear called." );
            // Only the session marker is removed; the cached comments stay in the repository.
            sessionStateManager.RemoveComments( actionContext.SessionState );
        }

        private async Task<CardSaveResponse> PostCommentToAPi( Comment comment, ActionContext actionContext )
        {
            CardSaveResponse result;
            try
            {
                // Only the copy's text is converted to HTML, so the caller's comment keeps its
                // plain text.
                var copy = comment.Copy();
                copy.Text = HtmlUtility.AsHtml( copy.Text );

                await api.SaveComment( copy.BoardId, copy.CardId, copy, actionContext );
                // Refetching after the save refreshes the cache and the session marker, so the
                // posted comment appears on the next Get.
                await GetCommentsFromApi( copy.BoardId, copy.CardId, actionContext );
                // An Id of 0 marks a new comment, and only new comments notify the card service.
                // Edits to existing comments do not.
                if( comment.Id == 0 )
                    await cardService.CommentAdded( comment.CardId, actionContext );

                log.Debug( "Comment posted to API for card with Id {0}.", copy.CardId );
                result = new CardSaveResponse( comment.CardId, SaveResponseType.Succeeded, string.Empty );
            }
            catch( JalvaLixAPIException ex )
            {
                // A missing card is logged at debug level, and every other API failure at error
                // level. Both return the friendly message.
                if( JalvaLix.Core.Utility.ExceptionMessageHelper.IsCardNotFoundException( ex ) )
                {
                    log.Debug( ex );
                    result = new CardSaveResponse( comment.CardId, SaveResponseType.CardNotFound, ExceptionMessageHelper.GetFriendlyOrDefaultMessage( ex ) );
                }
                else
                {
                    log.Error( ex );
                    result = new CardSaveResponse( comment.CardId, SaveResponseType.Failed, ExceptionMessageHelper.GetFriendlyOrDefaultMessage( ex ) );
                }
            }
            return result;
        }

        private async Task<List<Comment>> GetCommentsFromApi( long boardId, long cardId, ActionContext actionContext )
        {
            log.Debug( "GetCommentsFromApi called." );
            
            // The card's cached comments are deleted before fetching, so the cache then holds only
            // the latest server list for that card.
            await commentRepository.DeleteByCardIdAsync( cardId, actionContext );

            var comments = await api.GetCardComments( boardId, cardId, actionContext ) ?? new List<Comment>();
            foreach( var comment in comments )
            {
                // Each returned comment is stamped with the requested ids so the saved rows match
                // the card they were fetched for.
                comment.CardId = cardId;
                comment.BoardId = boardId;
                // The cache stores plain text; PostCommentToAPi converts back to HTML when
                // sending.
                comment.Text = HtmlUtility.AsPlainText( comment.Text );
            }

            await commentRepository.SaveAsync( comments, actionContext );
            
            var card = await cardService.Get( cardId, actionContext );
            // The card is reloaded so the session marker can be set for it, which makes later Get
            // calls use the cache.
            sessionStateManager.SetComments( actionContext.SessionState, card );

            log.Debug( "GetCommentsFromApi complete." );
            return comments;
        }

        public async Task<List<OfflineComment>> GetOfflineComments( ActionContext actionContext )
        {
            return await offlineCommentRepository.GetAllAsync( actionContext );
        }

        public async Task DeleteOfflineComment( long id, ActionContext actionContext )
        {
            await offlineCommentRepository.DeleteAsync( id, actionContext );
        }

        public async Task<CardSaveResponse> SaveCommentAsync( OfflineComment offlineComment, ActionContext actionContext )
        {
            // This posts the queued comment but leaves it in the queue; it is removed only through
            // DeleteOfflineComment or UpdateOfflineCommentAsync.
            return await PostCommentToAPi( offlineComment.Comment, actionContext );
        }

        /// <summary>
        /// The offline queue is append-only, so a comment the server refused for good is logged
        /// and dropped instead of being sent again on every sync.
        /// </summary>
        public async Task UpdateOfflineCommentAsync( long id, SaveResponseType responseType, string message, ActionContext actionContext )
        {
            // The entry is logged with whatever response type is passed and then deleted, whatever
            // that type is.
            log.Warn( "Offline comment {0} ended with {1}: {2}", id, responseType, message );
            await offlineCommentRepository.DeleteAsync( id, actionContext );
        }


        public void Purge( ActionContext actionContext )
        {
            // Only the comment cache is purged; the offline queue and the session marker are left
            // as they are.
            commentRepository.Purge( actionContext );
        }
    }
}
