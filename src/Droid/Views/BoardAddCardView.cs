/*
 * A board cell that offers "add card" and switches its background between an add icon and a drop
 * image. While subscribed, MoveCardInProgressMessage notifications toggle that background and ask
 * the parent to redraw. A click or long click publishes an AddOrDropCard lane action with
 * Int32.MaxValue as its last argument. Both images are decoded once into static fields that every
 * instance shares, and disposing any instance clears them.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Widget;
using JalvaLix.Core.Messages;
using JalvaLix.Droid.Utility;

using Boolean = System.Boolean;

namespace JalvaLix.Droid.Views
{
    public sealed class BoardAddCardView : BoardCardView
    {
        /// <summary>
        /// Shared by all instances and created lazily by AddCardDrawable; Dispose nulls it, so the
        /// next access decodes it again.
        /// </summary>
        private static BitmapDrawable _addCardDrawable;
        private static BitmapDrawable _dropCardDrawable;

        public BoardAddCardView(Activity activity) : base(activity)
        {
        }

        public BoardAddCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public BoardAddCardView(Context context, IAttributeSet attrs, Int32 defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// On first use, decodes the add-card icon sampled to the card width and height-with-margin
        /// (via ConvertToDIPs), then returns the cached drawable.
        /// </summary>
        private static BitmapDrawable AddCardDrawable
        {
            get
            {
                if (_addCardDrawable == null)
                {
                    var resource = Resource.Drawable.icon_add_card;
                    _addCardDrawable =
                        new BitmapDrawable(BitmapUtility.DecodeSampledBitmapFromResource(Android.App.Application.Context.Resources,
                            resource, ViewUtility.ConvertToDIPs(Android.App.Application.Context, BoardConstants.CardLayoutWidth),
                            ViewUtility.ConvertToDIPs(Android.App.Application.Context, BoardConstants.CardLayoutHeightWithMargin)));
                }
                return _addCardDrawable;
            }
        }

        /// <summary>
        /// The same lazy decode as AddCardDrawable, but for the hover image shown while a move is
        /// in progress.
        /// </summary>
        private static BitmapDrawable DropCardDrawable
        {
            get
            {
                if (_dropCardDrawable == null)
                {
                    var resource = Resource.Drawable.hover;
                    _dropCardDrawable =
                        new BitmapDrawable(BitmapUtility.DecodeSampledBitmapFromResource(Android.App.Application.Context.Resources,
                            resource, ViewUtility.ConvertToDIPs(Android.App.Application.Context, BoardConstants.CardLayoutWidth),
                            ViewUtility.ConvertToDIPs(Android.App.Application.Context, BoardConstants.CardLayoutHeightWithMargin)));
                }
                return _dropCardDrawable;
            }
        }

        public override void Subscribe()
        {
            // Unsubscribe removes every subscription this view holds.
            _messageService.Subscribe<MoveCardInProgressMessage>(this, OnMoveCardInProgress);
        }

        public override void Unsubscribe()
        {
            _messageService.Unsubscribe(this);
        }

        public void CardSelectedForMove()
        {
            // Shows the drop image at once, without waiting for a MoveCardInProgressMessage.
            SetBackground(true);
        }

        protected override void Init()
        {
            base.Init();
            var activity = Context as Activity;
            // The inflation must come before SetBackground, which takes the last child attached
            // here.
            activity.LayoutInflater.Inflate(Resource.Layout.board_card_add, this, true);
            SetBackground(false);
        }

        protected override void Clicked(Object sender, EventArgs e)
        {
            _messageService.Publish(new LaneActionMessage(this, LaneViewModel, LaneActionType.AddOrDropCard, Int32.MaxValue));
        }

        protected override void LongClicked(Object sender, EventArgs e)
        {
            // Publishes the same message as a plain click.
            _messageService.Publish(new LaneActionMessage(this, LaneViewModel, LaneActionType.AddOrDropCard, Int32.MaxValue));
        }

        protected override void Dispose(Boolean disposing)
        {
            // Views that already hold a drawable keep it; only later lookups decode fresh bitmaps.
            base.Dispose(disposing);
            if (disposing)
            {
                _addCardDrawable = null;
                _dropCardDrawable = null;
            }
        }
        
		private void OnMoveCardInProgress(MoveCardInProgressMessage message)
        {
            SetBackground(message.IsInProgress);
            // Asks the parent to redraw after the background swap.
            ViewUtility.NotifyParentViewInvalidator(this);
        }

        private void SetBackground (Boolean cardMoveInProgress)
        {
            // This relies on the inflated RelativeLayout being the last child; any other child
            // makes the cast null and the next line throws.
            var addCardLayout = GetChildAt(ChildCount - 1) as RelativeLayout;
            addCardLayout.Background = cardMoveInProgress ? DropCardDrawable : AddCardDrawable;
        }
    }
}
