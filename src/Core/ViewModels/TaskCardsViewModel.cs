/*
 * Supplies the lanes of the task board attached to a parent card, for a view that lists cards by
 * lane. All services come from the TinyIoC container when the view model is built.
 * RefreshTaskBoard reloads the parent card and then its current task board, from the service when
 * online or from local storage when offline. Lane lookups fall back to a default board while none
 * is loaded, and load results and errors go out as messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ViewModels
{
	public partial class TaskCardsViewModel : ITaskCardsViewModel, ICardsViewModel
	{
		private readonly IMessageService _messageService;
		private readonly ITaskBoardService _taskBoardService;
		private readonly ISecurityService _securityService;
		private readonly ILog log;
		private readonly IBoardsLiteService _boardsLiteService;
	    private readonly IBoardService _boardService;
	    private readonly IReachabilityManager _reachabilityManager;
		private readonly IOfflineService _offlineService;
		private readonly ICardService _cardService;
		private Board _board;

		public TaskCardsViewModel(Card taskBoardParentCard)
		{
            // The parent card is required because each refresh reads its Id and
            // CurrentTaskBoardId.
            if (taskBoardParentCard == null) { throw new ApplicationException("TaskBoardParentCard cannot be null."); }
			TaskBoardParentCard = taskBoardParentCard;

			// Each service is resolved from the current TinyIoC container, so all of them must be
			// registered before any instance is built.
			_messageService = TinyIoC.TinyIoCContainer.Current.Resolve<IMessageService>();
			_taskBoardService = TinyIoC.TinyIoCContainer.Current.Resolve<ITaskBoardService>();
            _boardsLiteService = TinyIoC.TinyIoCContainer.Current.Resolve<IBoardsLiteService>();
            _boardService = TinyIoC.TinyIoCContainer.Current.Resolve<IBoardService>();
            _reachabilityManager = TinyIoC.TinyIoCContainer.Current.Resolve<IReachabilityManager>();
			_securityService = TinyIoC.TinyIoCContainer.Current.Resolve<ISecurityService>();
			_offlineService = TinyIoC.TinyIoCContainer.Current.Resolve<IOfflineService>();
			_cardService = TinyIoC.TinyIoCContainer.Current.Resolve<ICardService>();

			log = LogManager.GetLogger(GetType());
		}

		public Card TaskBoardParentCard { get; private set; }

		public TaskBoard TaskBoard { get; private set; }

		public BoardLite BoardLite { get; private set; }

		public bool IsLoadingCards { get; set; }

		public bool CanAddTaskCard { get; private set; }

		public bool CanShowAddTask
		{
			get
			{
				return CanAddTaskCard;
			}
		}

		public async void ConnectionChanged(bool hasConnection, UserContext userContext)
		{
			// Reloads only when there is a connection, the parent card points at a positive task
			// board id, and no task board is loaded yet. For example, a card with
			// CurrentTaskBoardId 0 never triggers a refresh.
			if (hasConnection && TaskBoardParentCard.CurrentTaskBoardId.HasValue && TaskBoardParentCard.CurrentTaskBoardId.Value > 0 && TaskBoard == null)
			{
				await RefreshCards(userContext);
			}
		}

		/// <summary>
		/// Task boards come in one piece with nothing further to page in, which is also why
		/// AllPagesLoaded reports true.
		/// </summary>
		public Task LoadMoreCards(UserContext userContext)
		{
			return Task.FromResult(false);
		}

		public async Task RefreshCards(UserContext userContext)
		{
			// Clears the service's state before LoadCards runs, and publishes the loaded message
			// only after LoadCards completes.
			_taskBoardService.Clear(userContext.ToActionContext());
			await LoadCards(userContext);
			_messageService.PublishAsync(new CardsLoadedMessage(this));
		}

		public async Task RefreshTaskBoard(UserContext userContext)
		{
		    var actionContext = userContext.ToActionContext();

			try
			{
	            // The parent card is fetched again so that the task board id used below comes from
	            // its latest copy.
	            var taskBoardParentCard = await _cardService.Get(TaskBoardParentCard.Id, actionContext);
	            TaskBoardParentCard = taskBoardParentCard;

	            // With no task board id, TaskBoard keeps whatever value it already had.
	            if (TaskBoardParentCard.CurrentTaskBoardId.HasValue == false) return;

	            // Reads from the service when online and from the locally stored copy when
	            // offline.
	            if (_reachabilityManager.HasConnection)
				{
					TaskBoard = await _taskBoardService.Get(_board, TaskBoardParentCard.CurrentTaskBoardId.Value, actionContext);
				}
	            else
	            {
	                TaskBoard = await _taskBoardService.GetLocal(_board, TaskBoardParentCard.CurrentTaskBoardId.Value, actionContext);    
	            }
			}
			catch (Exception ex)
			{
				// Failures are logged and reported as a TaskCardsLoadErrorMessage rather than
				// rethrown, so the returned task still completes normally.
				log.Error(ex);
				_messageService.PublishAsync(new TaskCardsLoadErrorMessage(this));
			}
		}

		public Task<bool> AllPagesLoaded(UserContext userContext)
		{
			return Task.FromResult(true);
		}

		public void SendStopLoadingMessages()
		{
			// Publish is synchronous in TinyMessenger, so subscribers handle the stop before this
			// method returns.
			_messageService.Publish(new LoadingIconMessage<LoadingIconState>(this, LoadingIconState.Stop));
		}

		public async Task<bool> IsAvailableOffline(Card card, UserContext userContext)
		{
			return await _offlineService.IsAvailable(card, userContext.ToActionContext());
		}

		public List<Lane> GetLanes()
		{
			// Before a task board is loaded, the lanes come from TaskBoard.Default().
			return TaskBoard == null 
				? TaskBoard.Default().Lanes 
				: TaskBoard.Lanes;
		}

		public Lane GetLane(int laneIndex)
		{
			// ElementAtOrDefault returns null for any index outside the list, negative ones
			// included. For example, index 3 on a three-lane board throws below.
			var currentLane = GetLanes().ElementAtOrDefault(laneIndex);
			if (currentLane == null) { throw new ApplicationException("Could not locate lane for index {0}.".FormatSafely(laneIndex)); }
			return currentLane;
		}

	}
}
