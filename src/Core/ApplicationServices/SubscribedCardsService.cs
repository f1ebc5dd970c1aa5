/*
 * Narrows the base card-list service to the cards the current user is subscribed to. Pages come
 * from the API's subscribed-cards call, page tracking goes through the session state manager's
 * subscribed-cards methods, and offline cards are left out.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Domain.State;
using JalvaLix.Core.Interfaces;
namespace JalvaLix.Core.ApplicationServices
{
    public class SubscribedCardsService : MyCardsService, ISubscribedCardService
    {
        public SubscribedCardsService(
            IApplicationSettings applicationSettings, 
            ICardService cardService, 
            IBoardService boardService, 
            ITaskBoardService taskBoardService, 
            IJalvaLixApi api, 
            ISessionStateManager sessionStateManager, 
            IReachabilityManager reachabilityManager, 
            ISubscribedCardsStateService subscribedCardsStateService) : 
                base(
                    applicationSettings, 
                    cardService, 
                    boardService, 
                    taskBoardService,
                    subscribedCardsStateService, 
                    sessionStateManager, 
                    reachabilityManager, 
                    api)
        {
        }

        protected override Boolean IncludeOfflineCards => false;

        /// <summary>
        /// HasCardsPage and UpdateSessionState are overridden as a pair so that reading and
        /// recording a page both use the subscribed-cards entries.
        /// </summary>
        public override Boolean HasCardsPage(SessionState sessionState, Int32 page)
        {
            return this.sessionStateManager.HasSubscribedCardsPage(sessionState, page);
        }
        
        public override void UpdateSessionState(SessionState sessionState, Int32 page)
        {
            this.sessionStateManager.SetSubscribedCardsPage(sessionState, page);
        }

        /// <summary>
        /// The server subscribes users to the cards assigned to them, so an assigned card is added.
        /// Unassigning does not end a subscription, so no card is removed here.
        /// </summary>
        public override async Task TryAddOrRemove(Card card, ActionContext actionContext)
        {
            // A null AssignedUsers list means no card is added. The current user is matched by Id,
            // so a different User instance with the same Id still counts.
            if (card.AssignedUsers != null && card.AssignedUsers.Any(u => u.Id == actionContext.UserContext.User.Id))
            {
                await Add(card, actionContext);
            }
        }

        protected override async Task<PaginationResult<Card>> GetCardsFromApi(
            Int32 page, 
            ActionContext actionContext)
        {
            // The page size comes from the MyCardsPageSize setting. The two null arguments are
            // passed to the API unchanged.
            return
                await this.api.GetMySubscribedCards(
                    page, 
                    this.applicationSettings.MyCardsPageSize, 
                    null, 
                    null,
                    actionContext);
        }
    }
}
