/*
 * Shared state and logic for the board-selection screens. Every service is resolved from the
 * TinyIoC container at construction. Subclasses call LoadBoardsImpl, which fills both the full
 * board list and a recent-boards list from one service call. UpdateOfflineStatus can then mark
 * offline availability on both lists. Tapping a board and clearing recents send tracking events
 * through the app-wide user context, and GetBoardsFilter builds a case-insensitive title predicate
 * for searching. Both lists start empty, so they can be read before any load.
 */
namespace JalvaLix.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using ApplicationServices;

    using Domain;

    using Interfaces;

    using TinyIoC;

    using JalvaLix.Core.Tracking;

    public abstract class BoardsViewModelBase
    {
        protected readonly IBoardsLiteService _boardsLiteService;
        protected readonly IBoardService _boardService;
        protected readonly IReachabilityManager _reachabilityManager;
        protected readonly UserContext _userContext;
        protected readonly ISessionStateManager _sessionStateManager;
        protected readonly IApplicationSettings _appSettings;

        public abstract string Title { get; }

        /// <summary>
        /// Each service is resolved from TinyIoCContainer.Current, so the container must already
        /// hold these registrations before any subclass is constructed.
        /// </summary>
        protected BoardsViewModelBase(UserContext userContext)
        {
            _boardsLiteService = TinyIoCContainer.Current.Resolve<IBoardsLiteService> ();
            _boardService = TinyIoCContainer.Current.Resolve<IBoardService>();
            _reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager> ();
            _userContext = userContext;
            _sessionStateManager = TinyIoCContainer.Current.Resolve<ISessionStateManager>();
            _appSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings> ();
            BoardLiteViewModels = new List<BoardLiteViewModel> ();
            RecentBoards = new List<RecentBoardLiteViewModel> ();
        }

        /// <summary>
        /// LoadBoardsImpl replaces this list with a new one, so a held reference goes stale after
        /// the next load.
        /// </summary>
        public List<BoardLiteViewModel> BoardLiteViewModels { get; protected set; }
        public List<RecentBoardLiteViewModel> RecentBoards { get; protected set; }

        public Func<BoardLiteViewModel, bool> GetBoardsFilter(string filter)
        {
            // The filter is lowered once here and each title is lowered inside the predicate,
            // which makes matching case-insensitive. For example, "Dev" matches "Web Development".
            // A null filter throws here, and an empty filter matches every board.
            filter = filter.ToLowerInvariant();
            return b => b.Title.ToLowerInvariant().Contains(filter);
        }

        public async Task<BoardLite> GetBoardLite(long boardLiteId)
        {
            return await _boardsLiteService.Get(boardLiteId, new ActionContext(_userContext));
        }

        public abstract Task LoadBoards();

        /// <summary>
        /// Online, every board counts as available offline; without a connection, only boards whose
        /// ids are in the cached set do. The cached ids are read with the app-wide
        /// JalvaLixApp.UserContext rather than the context this view model was built with.
        /// </summary>
        public async Task UpdateOfflineStatus()
        {
            var boardIds = await _boardService.GetAllCachedIds(new ActionContext(JalvaLixApp.UserContext));

            for (int i = 0; i < BoardLiteViewModels.Count; i++)
            {
                var blvm = BoardLiteViewModels[i];
                blvm.IsAvailableOffline = _reachabilityManager.HasConnection || boardIds.Contains(blvm.Id);
            }

            // Recent boards are separate view-model instances built from copies, so they need
            // their own pass and are not updated by the loop above.
            RecentBoards.ForEach(blvm => blvm.IsAvailableOffline = _reachabilityManager.HasConnection || boardIds.Contains(blvm.Id));
        }

        public virtual void BoardTapped(BoardLiteViewModel viewModel)
        {
            TrackingHelper.Track(viewModel.TappedTrackingEvent, JalvaLixApp.UserContext);
        }

        protected async Task LoadBoardsImpl(BoardAction action)
        {
            // One fetch feeds both lists, so the recent boards are always drawn from the boards
            // just loaded for this action.
            var boardLites = await _boardsLiteService.GetAll(action, new ActionContext(_userContext));
            BoardLiteViewModels = boardLites.Select(b => new BoardLiteViewModel(b)).ToList();
            // Boards whose LastViewedUtc is DateTime.MinValue are left out, and the rest are
            // sorted newest first and cut to RecentBoardSize. With a size of 3 and five viewed
            // boards, only the three latest remain.
            RecentBoards = boardLites
                .Where(b => b.LastViewedUtc != DateTime.MinValue)
                .OrderByDescending(b => b.LastViewedUtc)
                .Take(_appSettings.RecentBoardSize)
                .Select(b => new RecentBoardLiteViewModel(new BoardLite() { Id = b.Id, Title = b.Title }))
                .ToList();
        }

        public async Task ClearRecentBoards()
        {
            TrackingHelper.Track(TrackingEvents.ClearRecentBoardsCommitted, JalvaLixApp.UserContext);
            // The server-side clear is awaited before the local list is emptied, so if it throws,
            // the recent boards stay in the list.
            await _boardsLiteService.ClearRecentBoards(_userContext);
            RecentBoards.Clear();
        }
    }
}
