/*
 * Keeps the current user's assigned-cards list in step with card changes, fetching pages from the
 * API and recording loaded pages in session state. Task-board cards are filtered by that board's
 * Completed lane: a card already in it stays out, while others pass to the base add or an
 * assignment check.
 */
namespace JalvaLix.Core.ApplicationServices {
  using System.Linq;
  using System.Threading.Tasks;
  using API;
  using Domain;
  using Domain.State;
  using Interfaces;

  public class AssignedCardsService : MyCardsService, IAssignedCardService {

    public AssignedCardsService(
      IApplicationSettings applicationSettings,
      ICardService cardService,
      IBoardService boardService,
      ITaskBoardService taskBoardService,
      IJalvaLixApi api,
      ISessionStateManager sessionStateManager,
      IReachabilityManager reachabilityManager,
      IAssignedCardsStateService assignedCardsStateService)
      : base(applicationSettings, cardService, boardService, taskBoardService, assignedCardsStateService, sessionStateManager, reachabilityManager, api) { }

    protected override bool IncludeOfflineCards => true;

    /// <summary>
    /// Adds a task-board card only when its task board's single Completed lane has a card list
    /// lacking this card's Id; otherwise nothing happens.
    /// </summary>
    public override async Task Add(Card card, ActionContext actionContext) {
      if (card.ParentTaskboardId.HasValue) {
        Lane completeLane = await TryGetDoneLane(card, actionContext);
        if (completeLane != null && completeLane.Cards != null && completeLane.Cards.All(c => c.Id != card.Id)) {
          await base.Add(card, actionContext);
        }
      } else {
        await base.Add(card, actionContext);
      }
    }

    /// <summary>
    /// Unlike Add, a task-board card failing the Completed-lane check is removed rather than left
    /// alone.
    /// </summary>
    public override async Task TryAddOrRemove(Card card, ActionContext actionContext) {
      if (card.ParentTaskboardId.HasValue) {
        Lane doneLane = await TryGetDoneLane(card, actionContext);
        if (doneLane != null && doneLane.Cards != null && doneLane.Cards.All(c => c.Id != card.Id)) {
          await TryAddOrRemoveImpl(card, actionContext);
        } else {
          await TryRemove(card, actionContext);
        }
      } else {
        await TryAddOrRemoveImpl(card, actionContext);
      }
    }

    public override bool HasCardsPage(SessionState sessionState, int page) {
      return sessionStateManager.HasAssignedCardsPage(sessionState, page);
    }

    public override void UpdateSessionState(SessionState sessionState, int page) {
      sessionStateManager.SetAssignedCardsPage(sessionState, page);
    }

    /// <summary>
    /// The page size comes from MyCardsPageSize in application settings.
    /// </summary>
    protected override async Task<PaginationResult<Card>> GetCardsFromApi(int page, ActionContext actionContext) {
      return await api.GetMyAssignedCards(page, applicationSettings.MyCardsPageSize, null, null, actionContext);
    }

    /// <summary>
    /// Returns null when the task board has no Completed lane and throws if it has several; callers
    /// check ParentTaskboardId.HasValue first because the value is read directly.
    /// </summary>
    async Task<Lane> TryGetDoneLane(Card card, ActionContext actionContext) {
      Board board = await boardService.Get(card.BoardId, actionContext);
      TaskBoard taskBoard = await taskBoardService.Get(board, card.ParentTaskboardId.Value, actionContext);

      return taskBoard.Lanes.SingleOrDefault(l => l.Type == LaneType.Completed);
    }

    async Task TryAddOrRemoveImpl(Card card, ActionContext actionContext) {
      // A card reassigned away from the acting user is removed.
      if (card.AssignedUsers.Any(u => u.Id == actionContext.UserContext.User.Id)) {
        await base.Add(card, actionContext);
      } else {
        await TryRemove(card, actionContext);
      }
    }
  }
}
