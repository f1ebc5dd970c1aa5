/*
 * Builds a horizontal board of lane views inside a RelativeLayout. The backlog lane, full or
 * collapsed, sits on the left, each top-level lane is chained to the right of the previous one,
 * and the archive lane comes last. Lane views are tracked in three dictionaries keyed by lane id,
 * and the update and remove paths walk these recursively through each lane's child view models.
 * RespondToCardMove pushes refreshed view models into the existing views, while ToggleLaneCollapse
 * tears down and rebuilds the backlog or archive subtree and re-anchors its neighbours. Card and
 * lane messages are handled only between Subscribe and Unsubscribe.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Activities;
using JalvaLix.Droid.Utility;
using TinyIoC;
using Strings = JalvaLix.Core.Strings;

namespace JalvaLix.Droid.Views
{
	public sealed partial class BoardView : RelativeLayout, IMessageHandler
	{
		/// <summary>
		/// Anchors for the RightOf chain. The first and last top-level lanes are remembered so that
		/// a rebuilt backlog or archive view can be reattached to them by view id.
		/// </summary>
		private ViewGroup _backlogLaneView;
	    private ViewGroup _firstReadyLaneView;
	    private ViewGroup _lastReadyLaneView;
		private ViewGroup _archiveLaneView;
		/// <summary>
		/// _lanes is filled with Dictionary.Add, which throws on a duplicate key, so a lane's views
		/// must be removed before the same lane id is added again.
		/// </summary>
		private readonly Dictionary<long, ViewGroup> _lanes = new Dictionary<long, ViewGroup>();
		private readonly Dictionary<long, ViewGroup> _laneHeaders = new Dictionary<long, ViewGroup>();
		private readonly Dictionary<long, ViewGroup> _laneBodies = new Dictionary<long, ViewGroup>();
		private readonly IMessageService _messageService;
		private readonly BoardViewModel _viewModel;
		private readonly IReachabilityManager _reachabilityManager;

	    public BoardView(Activity activity, BoardViewModel viewModel) : base(activity)
		{
		    _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();

		    _viewModel = viewModel;

			Id = ViewIdGenerator.Next();
            
			// 8 is converted to device pixels and used as padding on every side of the board.
			var marginVertical = ViewUtility.ConvertToDIPs(this, 8);
			var marginHorizontal = ViewUtility.ConvertToDIPs(this, 8);

			LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			SetPadding(marginHorizontal, marginVertical, marginHorizontal, marginVertical);

			SetBackgroundColor(ColorUtility.GetColor(activity, Resource.Color.L2));
			
			ViewUtility.AddEventHandlers(this);

			if (viewModel.IsBackLogOpen)
			{
				_backlogLaneView = AddLaneView(activity, viewModel.BackLogViewModel);
			}
			else
			{
				_backlogLaneView = AddCollapsedLaneView(activity, viewModel.BackLogViewModel);
			}

			var leftLane = _backlogLaneView;

			foreach (var vm in viewModel.TopLevelLaneViewModels)
			{
			    var laneView = AddLaneView(activity, vm);

                // This is true only on the first pass, because leftLane is replaced by each new
                // lane. With no top-level lanes, _firstReadyLaneView stays null.
                if (leftLane == _backlogLaneView)
                {
                    _firstReadyLaneView = laneView;
                }
			    ViewUtility.AddRelativeLayoutRule(laneView, LayoutRules.RightOf, leftLane.Id);
				leftLane = laneView;
			}

            // With no top-level lanes this is the backlog view itself, so the archive is placed
            // directly right of the backlog.
            _lastReadyLaneView = leftLane;

			if (viewModel.IsArchiveOpen)
			{
				_archiveLaneView = AddLaneView(activity, viewModel.ArchiveViewModel);
			}
			else
			{
				_archiveLaneView = AddCollapsedLaneView(activity, viewModel.ArchiveViewModel);
			}
            
			ViewUtility.AddRelativeLayoutRule(_archiveLaneView, LayoutRules.RightOf, leftLane.Id);
		}

		/// <summary>
		/// Handlers stay registered until Unsubscribe, which drops every subscription held by this
		/// instance.
		/// </summary>
		public void Subscribe()
		{
			_messageService.Subscribe<CardSelectedMessage>(this, OnCardSelected);
			_messageService.Subscribe<LaneActionMessage>(this, OnLaneAction);
			_messageService.Subscribe<CardActionMessage>(this, OnCardAction);
		}

		public void Unsubscribe()
		{
			_messageService.Unsubscribe(this);
		}

		/// <summary>
		/// Fails fast if any part of the board is missing, then refreshes every lane with the move
		/// state.
		/// </summary>
		public void RespondToCardMove(MoveCardState moveCardState)
		{
			Throw.IfAnyNull(
					() => moveCardState,
					() => _viewModel,
					() => _viewModel.BackLogViewModel,
					() => _backlogLaneView,
					() => _viewModel.TopLevelLaneViewModels,
                    () => _viewModel.ArchiveViewModel,
					() => _archiveLaneView
				);

			UpdateAllLanes(moveCardState);
		}

		/// <summary>
		/// Open lanes get the full recursive refresh, while a collapsed backlog or archive only has
		/// its collapsed view updated. The as-casts with ?. make that step do nothing when the
		/// stored view is not a collapsed view of that type.
		/// </summary>
		private void UpdateAllLanes(MoveCardState moveCardState)
		{
			if (_viewModel.IsBackLogOpen)
			{
				UpdateLaneViewWithNewViewModels(_viewModel.BackLogViewModel, moveCardState);
			}
			else
			{
				var collapsedView = _backlogLaneView as CollapsedLaneView<BackLogLaneViewModel>;
				collapsedView?.Update(_viewModel.BackLogViewModel);
			}

            _viewModel.TopLevelLaneViewModels.ForEach(vm => UpdateLaneViewWithNewViewModels(vm, moveCardState));
			
            if (_viewModel.IsArchiveOpen)
            {
                UpdateLaneViewWithNewViewModels(_viewModel.ArchiveViewModel, moveCardState);
            }
            else
            {
                var collapsedView = _archiveLaneView as CollapsedLaneView<ArchiveLaneViewModel>;
                collapsedView?.Update(_viewModel.ArchiveViewModel);
            }
        }

	    /// <summary>
	    /// Pushes a lane's new view model into whichever of its lane, header and body views exist,
	    /// then recurses into the child lanes. Children are cast to T, so the whole subtree must
	    /// share the parent's view-model type. Only the body view receives moveCardState.
	    /// </summary>
	    private void UpdateLaneViewWithNewViewModels<T>(T viewModel, MoveCardState moveCardState) where T : LaneViewModelBase<T>, ILaneViewModel
	    {
            Throw.IfAnyNull(() => viewModel, () => moveCardState, () => _lanes, () => _laneHeaders, () => _laneBodies, () => viewModel.ChildLaneViewModels);
	        var viewModelId = viewModel.LaneId;

            if (_lanes.ContainsKey(viewModelId))
            {
                var laneView = _lanes[viewModelId] as LaneView<T>;
                laneView.Update(viewModel);
            }

            if (_laneHeaders.ContainsKey(viewModelId))
            {
                var laneHeaderView = _laneHeaders[viewModelId] as LaneHeaderView<T>;
                laneHeaderView.Update(viewModel);
            }

            if (_laneBodies.ContainsKey(viewModelId))
            {
                var laneBodyView = _laneBodies[viewModelId] as LaneBodyView<T>;
                laneBodyView.Update(viewModel, moveCardState);
            }

	        foreach (ILaneViewModel child in viewModel.ChildLaneViewModels)
	        {
                UpdateLaneViewWithNewViewModels((T)child, moveCardState);
	        }
	    }

		/// <summary>
		/// Rebuilds the backlog (Ready) or archive (Completed) lane as either collapsed or full.
		/// Rebuilt views get new ids, so each RightOf rule that pointed at the old view is added
		/// again against the new id. Other lane types are ignored.
		/// </summary>
		public void ToggleLaneCollapse(Activity activity, LaneType laneType, BoardViewModel viewModel, bool collapse)
		{
			switch (laneType)
			{
				case LaneType.Ready:
					TrackingHelper.Track(
					    (collapse ? TrackingEvents.CollapsedLane : TrackingEvents.ExpandedLane).WithParameter(TrackingParameters.Lane, Strings.Backlog),
						JalvaLixApp.UserContext
					);

					// The old views are removed first; otherwise _lanes.Add would throw for the
					// lane id that is still present.
					RemoveLaneViews(viewModel.BackLogViewModel);

					_backlogLaneView = AddLane(activity, collapse, viewModel.BackLogViewModel);
					ViewUtility.AddRelativeLayoutRule(_backlogLaneView, LayoutRules.AlignParentLeft);
					ViewUtility.AddRelativeLayoutRule(_backlogLaneView, LayoutRules.AlignParentTop);
					// The first top-level lane is reattached to the right of the rebuilt backlog.
					if (_firstReadyLaneView != null)
					{
						ViewUtility.AddRelativeLayoutRule(_firstReadyLaneView, LayoutRules.RightOf, _backlogLaneView.Id);
					}
					else
					{
						// With no top-level lanes the archive sits directly right of the backlog.
						_lastReadyLaneView = _backlogLaneView;
						ViewUtility.AddRelativeLayoutRule(_archiveLaneView, LayoutRules.RightOf, _backlogLaneView.Id);
					}
					break;

				case LaneType.Completed:
					TrackingHelper.Track(
					    (collapse ? TrackingEvents.CollapsedLane : TrackingEvents.ExpandedLane).WithParameter(TrackingParameters.Lane, Strings.Archive),
						JalvaLixApp.UserContext
					);

                    RemoveLaneViews(viewModel.ArchiveViewModel);

					// The archive is placed right of the last top-level lane, or right of the
					// backlog when there are no top-level lanes.
					_archiveLaneView = AddLane(activity, collapse, viewModel.ArchiveViewModel);
					ViewUtility.AddRelativeLayoutRule(_archiveLaneView, LayoutRules.RightOf, _lastReadyLaneView.Id);
					
					// Refreshes every lane, including the newly built archive, with no move in
					// progress.
					UpdateAllLanes(MoveCardState.NotSet);
					break;
			}
		}

		/// <summary>
		/// Only _lanes records a collapsed lane; it has no header or body entry.
		/// </summary>
		private CollapsedLaneView<T> AddCollapsedLaneView<T>(Activity activity, T viewModel) where T : LaneViewModelBase<T>
		{
			var collapsedView = new CollapsedLaneView<T>(activity, viewModel);
			AddView(collapsedView);
			ViewUtility.AddEventHandlers(collapsedView);
			_lanes.Add(viewModel.LaneId, collapsedView);
			return collapsedView;
		}

        /// <summary>
        /// Removes the views of a lane. When the lane itself is in _lanes, its children are removed
        /// first, depth first. Event handlers are detached before RemoveView, and each dictionary
        /// entry is dropped so the id can be added again.
        /// </summary>
        private void RemoveLaneViews<T>(T viewModel) where T : LaneViewModelBase<T>, ILaneViewModel
	    {
            if (_lanes.ContainsKey(viewModel.LaneId))
            {
                foreach (ILaneViewModel child in viewModel.ChildLaneViewModels)
                {
                    RemoveLaneViews((T)child);
                }

                var lane = _lanes[viewModel.LaneId];
                ViewUtility.RemoveEventHandlers(lane, true);
                RemoveView(lane);
                _lanes.Remove(viewModel.LaneId);
            }

            if (_laneHeaders.ContainsKey(viewModel.LaneId))
            {
                var laneHeader = _laneHeaders[viewModel.LaneId];
                ViewUtility.RemoveEventHandlers(laneHeader, true);
                RemoveView(laneHeader);
                _laneHeaders.Remove(viewModel.LaneId);
            }

            if (_laneBodies.ContainsKey(viewModel.LaneId))
            {
                var laneBody = _laneBodies[viewModel.LaneId];
                ViewUtility.RemoveEventHandlers(laneBody, true);
                RemoveView(laneBody);
                _laneBodies.Remove(viewModel.LaneId);
            }
        }

        private ViewGroup AddLane<T>(Activity activity, bool collapse, T viewModel) where T : LaneViewModelBase<T>
	    {
			if (collapse)
			{
				return AddCollapsedLaneView(activity, viewModel);
			}

			return AddLaneView(activity, viewModel);
		}

		/// <summary>
		/// Only long presses are handled. Example: long-pressing card 5 while card 3 was selected,
		/// with a successful result carrying both ids, publishes card 5 toggled on and card 3
		/// toggled off. A failed selection publishes card 5 toggled off.
		/// </summary>
		private void OnCardSelected(CardSelectedMessage message)
		{
			Throw.IfNull(() => message);

			switch (message.SelectionType)
			{
				case SelectionType.LongPress:
					Throw.IfAnyNull(() => message.Card, () => _viewModel);

					var result = _viewModel.CardLongPressed(
						message.Card.Id,
						message.LaneViewModel,
						message.Card.Index
					);

					Throw.IfNull(() => result);

					//If the selection was successful, toggle it on or off
					if (result.SelectionSuccessful)
					{
						//If a new card was selected, mark it as selected
						if (result.SelectedCardId.HasValue)
						{
							_messageService.Publish(new CardToggledMessage(this, message.Card.Id, true));
						}
						//If a new card wasn't selected and a card was previously selected, it was unselected
						if (result.PreviouslySelectedCardId.HasValue)
						{
							_messageService.Publish(new CardToggledMessage(this, result.PreviouslySelectedCardId.Value, false));
						}
					}
					else
					{
						_messageService.Publish(new CardToggledMessage(this, message.Card.Id, false));
					}
					break;
			}
		}

		/// <summary>
		/// Does nothing without a connection. While a move is in progress, a lane tap drops the
		/// card at message.Position. Otherwise, an add-or-drop tap with no card selected opens the
		/// add-card screen for that lane.
		/// </summary>
		private void OnLaneAction(LaneActionMessage message)
		{
			if (!_reachabilityManager.HasConnection)
				return;

			var activity = Context as Activity;

			if (_viewModel.MoveCardInProgress)
			{
				TrackingHelper.Track(message.LaneActionType.AsTrackingEvent(), JalvaLixApp.UserContext);

                // The move runs asynchronously. On failure, the toast is posted through
                // RunOnUiThread because Android widgets must be touched from the UI thread.
                TaskUtility.RunAsync(
                    async () => await _viewModel.MoveCard(message.LaneViewModel, message.Position),
                    exc => activity.RunOnUiThread(() => Toast.MakeText(activity, Strings.MoveCardFailedMessage, ToastLength.Long).Show())
                );
                return;
			}

			if (message.LaneActionType == LaneActionType.AddOrDropCard && !_viewModel.HasCardSelectedForMove)
			{
				TrackingHelper.Track(TrackingEvents.AddBoardCard, JalvaLixApp.UserContext);

				// The window stops receiving touches before the new activity starts.
				activity.Window.AddFlags(WindowManagerFlags.NotTouchable);
				var intent = new Intent(activity, typeof(AddCardActivity));

				// The board travels through the shared user context, and the lane id travels
				// through the intent.
				JalvaLixApp.UserContext.Board = _viewModel.Board;
				intent.PutExtra(Intents.LaneId, message.LaneViewModel.LaneId);
				activity.StartActivity(intent);
				activity.OverridePendingTransition(Resource.Animation.slide_up, Resource.Animation.hold);
			}
		}

		/// <summary>
		/// Unlike lane actions, the connection is checked only for moves. A card tap with no move
		/// in progress and no card selected opens card details even when HasConnection is false.
		/// </summary>
		private void OnCardAction(CardActionMessage message)
		{
			var activity = Context as Activity;

			if (_viewModel.MoveCardInProgress)
			{
				if (!_reachabilityManager.HasConnection)
					return;

				TrackingHelper.Track(TrackingEvents.MoveCardWithinLane, JalvaLixApp.UserContext);

			    // The target position is the tapped card's index within its lane.
			    TaskUtility.RunAsync(
			        async () => await _viewModel.MoveCard(message.LaneViewModel, message.Card.Index),
			        exc => activity.RunOnUiThread(() => Toast.MakeText(activity, Strings.MoveCardFailedMessage, ToastLength.Long).Show())
			    );
			    return;
			}

			if (!_viewModel.HasCardSelectedForMove)
			{
                activity.Window.AddFlags(WindowManagerFlags.NotTouchable);

			    ActivityUtility.GoToCard(activity, CardDetailsCaller.Board, message.Card.BoardId, message.Card.Id, false);
			}
		}
	}
}
