/*
 * Serves lightweight board summaries, keeping a local repository cache in step with the remote
 * API. The private GetAll reads the cache when the session state is flagged or there is no
 * connection. Otherwise it pages through the API, copies last-viewed times from the old cache onto
 * the fetched boards, replaces the cache and sets the session flag. The public GetAll then keeps
 * only boards the security service permits for the requested action, sorted by title. Recent-board
 * tracking sets or resets LastViewedUtc on cached entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
    public class BoardsLiteService : IBoardsLiteService, ILocalCacheStorage
    {
        private static readonly ILog log = LogManager.GetLogger (typeof (BoardsLiteService));

        private readonly IBoardLiteRepository boardLiteRepository;
        private readonly ISecurityService securityService;
        private readonly ISessionStateManager sessionStateManager;
        private readonly IReachabilityManager reachabilityManager;
        private readonly IApplicationSettings applicationSettings;
        private readonly IJalvaLixApi api;

		public BoardsLiteService (IJalvaLixApi api, IBoardLiteRepository boardLiteRepository, ISecurityService securityService, ISessionStateManager sessionStateManager, IReachabilityManager reachabilityManager, IApplicationSettings applicationSettings)
        {
            this.securityService = securityService;
            this.boardLiteRepository = boardLiteRepository;
            this.sessionStateManager = sessionStateManager;
            this.reachabilityManager = reachabilityManager;
            this.api = api;
			this.applicationSettings = applicationSettings;
        }

        #region IBoardsLiteService

        public async Task<List<BoardLite>> GetAll(BoardAction action, ActionContext actionContext)
        {
			// Checks the whole chain up front, because the filter step dereferences
			// actionContext.UserContext.User.
			Throw.IfAnyNull (() => actionContext, () => actionContext.UserContext, () => actionContext.UserContext.User);
            log.Debug("GetAll called");
            var boardLites = await GetAll(actionContext);
            boardLites = FilterBoardsForAction(actionContext.UserContext.User, action, boardLites);
            return boardLites.OrderBy(b => b.Title).ToList();
        }

		public async Task<BoardLite> Get (long id, ActionContext actionContext)
        {
            log.Debug("Get called");
			return await boardLiteRepository.GetAsync (id, actionContext);
        }

		public void Clear (ActionContext actionContext)
        {
            log.Debug("Clear called.");
			// Counterpart of the SetBoardLites flag that the private GetAll checks, so the next
			// GetAll goes back to the API while a connection exists.
			sessionStateManager.RemoveBoardLites (actionContext.SessionState);
        }

        public async Task<List<BoardLite>> Get(List<long> ids, ActionContext actionContext)
        {
            log.Debug("Get (by ids) called.");
			return await boardLiteRepository.GetAsync (ids, actionContext);
        }

        public async Task ClearRecentBoards(UserContext userContext)
        {
			var boardlites = await boardLiteRepository.GetAllRecentBoardsAsync (userContext.ToActionContext());
            foreach(var bl in boardlites)
                bl.LastViewedUtc = DateTime.MinValue;
			await boardLiteRepository.SaveAsync (boardlites, userContext.ToActionContext());
        }

        public async Task UpdateRecentBoards (ActionContext actionContext, Board board)
        {
			Throw.IfAnyNull (() => actionContext, () => actionContext.UserContext, () => board);
			var boardLite = await boardLiteRepository.GetAsync (board.Id, actionContext);
			// Fails when the board has no cached entry, so a board missing from the local cache
			// cannot be marked as recently viewed.
			Throw.IfNull (() => boardLite);
			boardLite.LastViewedUtc = DateTime.UtcNow;
			await boardLiteRepository.SaveAsync (boardLite, actionContext);
        }

        #endregion

        #region Private Methods

		async Task<List<BoardLite>> GetAll (ActionContext actionContext)
        {
			log.Debug("GetAll called");

			List<BoardLite> tmpBoards;

			// When offline, the cache is used even if it was never filled this session, so the
			// result may be stale or empty.
			if (sessionStateManager.HasBoardLites (actionContext.SessionState)//Session state has boards
				|| !reachabilityManager.HasConnection) { //no internet connection

				tmpBoards = await boardLiteRepository.GetAllAsync (actionContext);

			} else { //session state is empty, go get the latest from the service

				log.Debug("GetAll local cache empty, calling API");

				tmpBoards = new List<BoardLite>();

				// Fetches pages of BoardsListPageSize rows, starting at row 0.
				int batchSize = applicationSettings.BoardsListPageSize;
				int startRow = 0;

				BoardLiteReponse boardLiteResponse;
				do {

					boardLiteResponse = await api.GetAllBoardsLite(batchSize, startRow , actionContext);

					tmpBoards.AddRange(boardLiteResponse.Boards);

					// Advances by one page per call; with a page size of 50 the start rows are 0,
					// 50, 100.
					startRow = startRow + applicationSettings.BoardsListPageSize;

				} while(boardLiteResponse.PageMeta.EndRow != boardLiteResponse.PageMeta.TotalRecords);


				//carry the last viewed times of the cached boards over to the fetched boards,
				//then overwrite the cache, dropping boards that are no longer there
				var newBoardsLite = await boardLiteRepository.GetAllAsync(actionContext);
				if(newBoardsLite != null){
					foreach(var ebl in newBoardsLite.Where(b=>b.LastViewedUtc != DateTime.MinValue)){
						// SingleOrDefault throws if the fetched boards contain the same Id twice;
						// cached boards whose Id was not fetched are skipped.
						var bl = tmpBoards.SingleOrDefault(bl1 => bl1.Id == ebl.Id);
						if(bl != null){
							bl.LastViewedUtc = ebl.LastViewedUtc;
						}
					}
				}

				//save boards into local cache
				await boardLiteRepository.DeleteAllAsync(actionContext);
				await boardLiteRepository.SaveAsync (tmpBoards, actionContext);

				//save a flag in session state noting that we have synced the cache with the service
				sessionStateManager.SetBoardLites (actionContext.SessionState);

			}

			log.Debug("GetAll completed returning {0} boards.", tmpBoards.Count);
			// Both the cached and the freshly fetched paths return their boards sorted by title.
			return tmpBoards.OrderBy(b=>b.Title).ToList();
        }

		private List<BoardLite> FilterBoardsForAction(User user, BoardAction action,  IEnumerable<BoardLite> boards )
		{
			// Keeps each board for which HasPermission returns true, in the incoming order; an
			// empty input gives an empty list.
			return (from b in boards where securityService.HasPermission (user, action, b) select b).ToList ();
		}

        #endregion
    }
}
