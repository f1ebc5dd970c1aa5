/*
 * Renders the body of one board lane as a RelativeLayout. Its card views are laid out in rows,
 * followed by an optional add-card view. Size and margins come from the lane view model, and the
 * background colour and blinking drawable follow the lane's inherited WIP state. Update swaps in a
 * new view model but rebuilds the cards only for the source or destination lane of a card move.
 * Clicks on the empty body publish a LaneActionMessage through the message service.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Interfaces;
using JalvaLix.Droid.Utility;
using Point = Android.Graphics.Point;
using TinyIoC;

namespace JalvaLix.Droid.Views
{
    public sealed class LaneBodyView<T> : RelativeLayout, IBoardClickHandler where T : LaneViewModelBase<T>
    {
        #region Fields

        /// <summary>
        /// Not readonly, because Update replaces it; AddCards, SetBackground and Clicked always
        /// read the current one.
        /// </summary>
        private T _viewModel;
        private readonly BoardViewModel _boardViewModel;
        private readonly IMessageService _messageService;

        #endregion

        #region Constructors

        public LaneBodyView(Activity activity, T viewModel, BoardViewModel boardViewModel) : base(activity)
        {
            _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();

            Id = ViewIdGenerator.Next();
            _viewModel = viewModel;
            _boardViewModel = boardViewModel;

            // The margin is taken off both sides before conversion: for a measured width of 200
            // and a margin of 5, 190 is converted.
            var width = ViewUtility.ConvertToDIPs(this, viewModel.MeasuredSize.Width - (viewModel.Margin*2));
            var layoutParams = new RelativeLayout.LayoutParams(width, ViewUtility.ConvertToDIPs(this, viewModel.MeasuredContentHeight));
            var marginLayout = ViewUtility.ConvertToDIPs(this, viewModel.Margin);
            layoutParams.SetMargins(marginLayout, marginLayout, marginLayout, marginLayout);
            LayoutParameters = layoutParams;

            var bodyVerticalMargin = ViewUtility.ConvertToDIPs(this, BoardMeasures.LaneSpacing);
            // Vertical padding only: LaneSpacing above and below the cards.
            SetPadding(0, bodyVerticalMargin, 0, bodyVerticalMargin);
            SetBackground();
        }

        #endregion

        #region Methods

        public void Update(T viewModel, MoveCardState moveCardState)
        {
            _viewModel = viewModel;

            // Height is reset on every update, even when the cards are not rebuilt.
            LayoutParameters.Height = ViewUtility.ConvertToDIPs(this, viewModel.MeasuredContentHeight);
            SetBackground();

            // Only the lanes a card move touches rebuild their children; other lanes just resize
            // and repaint.
            if (viewModel.LaneId == moveCardState.DestinationLaneId || viewModel.LaneId == moveCardState.SourceLaneId)
            {
                // Handlers come off before RemoveAllViews and go back on for this view before
                // AddCards. AddCards attaches handlers to each new child itself.
                ViewUtility.RemoveEventHandlers(this, true);
                RemoveAllViews();
                ViewUtility.AddEventHandlers(this);

                AddCards();
            }
        }

        public void AddCards()
        {
            var currentActivity = Context as Activity;
            var cardsProvider = new BoardCardsViewProvider(currentActivity);

            BoardCardView previousCardView = null;
            var cardIndex = 0;
            foreach (var card in _viewModel.Cards)
            {
                // The previous card and the running index decide each card's grid position in
                // AddCardLayout.
                var cardView = cardsProvider.GetView(this, card, _viewModel);
                AddCardLayout(previousCardView, cardIndex, _viewModel.Width, cardView);
                AddView(cardView);
                ViewUtility.AddEventHandlers(cardView);

                previousCardView = cardView;
                cardIndex++;

                // During a move, each new card view is marked from the board's move state, so a
                // rebuilt lane shows the current selection.
                if (_boardViewModel.MoveCardInProgress)
                    cardView.ToggleSelected(_boardViewModel.MoveCardState);
            }

            if (_viewModel.ShowAddCard)
            {
                // Inflating with attachToRoot true adds the view as the last child, which is why
                // it is then read back with GetChildAt(ChildCount - 1).
                currentActivity.LayoutInflater.Inflate(Resource.Layout.BoardAddCardView, this, true);
                var boardAddCardView = GetChildAt(ChildCount - 1) as BoardAddCardView;
                ViewUtility.AddEventHandlers(boardAddCardView);
                boardAddCardView.LaneViewModel = _viewModel;
                // With no cards, previousCardView is null and the add view goes top-left;
                // otherwise it takes the next grid slot after the last card.
                AddCardLayout(previousCardView, cardIndex, _viewModel.Width, boardAddCardView);

                if (_boardViewModel.MoveCardInProgress)
                    boardAddCardView.CardSelectedForMove();
            }
        }

        public void AddClick()
        {
            // Each call adds another subscription, so AddClick and RemoveClick must be paired.
            Click += Clicked;
        }

        public void RemoveClick()
        {
            Click -= Clicked;
        }

        public void Clicked(object sender, EventArgs e)
        {
            _messageService.Publish(new LaneActionMessage(this, _viewModel, LaneActionType.Lane, int.MaxValue));
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Places cards in rows of laneWidth. With laneWidth 3, index 0 is top-left, and 1 and 2
        /// sit right of their predecessor. Index 3 (3 % 3 == 0) starts a new row at the left edge,
        /// below card 2. laneWidth must be positive once a second card is placed.
        /// </summary>
        private static void AddCardLayout(BoardCardView previousCardView, int cardIndex, int laneWidth, CardViewBase childCardView)
        {
            if (previousCardView == null)
            {
                childCardView.RelativeLayout.AddRule(LayoutRules.AlignParentLeft);
                childCardView.RelativeLayout.AddRule(LayoutRules.AlignParentTop);
                return;
            }

            if (cardIndex % laneWidth == 0)
            {
                childCardView.RelativeLayout.AddRule(LayoutRules.AlignParentLeft);
                childCardView.RelativeLayout.AddRule(LayoutRules.Below, previousCardView.Id);
                return;
            }

            childCardView.RelativeLayout.AddRule(LayoutRules.AlignTop, previousCardView.Id);
            childCardView.RelativeLayout.AddRule(LayoutRules.RightOf, previousCardView.Id);
        }

        private void SetBackground()
        {
            switch (_viewModel.InheritedWipState)
            {
                case WipState.AtLimit:
                    SetBackgroundColor(ColorUtility.GetColor(Context, Resource.Color.LaneYellow));
                    SetBackgroundResource(Resource.Drawable.blinking);
                    break;
                case WipState.Over:
                    SetBackgroundColor(ColorUtility.GetColor(Context, Resource.Color.LaneYellow));
                    SetBackgroundResource(Resource.Drawable.blinking_over);
                    break;
                default:
                    // Clearing the resource first removes any blinking drawable left from an
                    // earlier state before the plain colour is applied.
                    SetBackgroundResource(0);
                    SetBackgroundColor(ColorUtility.GetColor(Context, Resource.Color.LaneYellow));
                    break;
            }
        }

        #endregion
    }
}
