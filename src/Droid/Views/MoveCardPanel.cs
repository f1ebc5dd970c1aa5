/*
 * A panel shown while a card is being moved. It shows help text ending in a close icon, a bitmap
 * preview of the card chosen by a long press, and a cancel area that stops the move. The
 * constructors do nothing, so Initialize must run first to set the view model, message service and
 * child views. AddEventHandlers then subscribes to card selections. Show may be called once a long
 * press has recorded a card.
 */
using System;
using System.Linq.Expressions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Utility;
using TinyIoC;

namespace JalvaLix.Droid.Views
{
    public class MoveCardPanel : RelativeLayout
    {
        #region Fields

        private RelativeLayout _cancelLayout;
        private ImageView _cardPreview;
        
        private BoardViewModel _viewModel;

        /// <summary>
        /// Set only by OnCardSelected for a long-press selection; Show needs it to be non-null.
        /// </summary>
        private Core.Domain.Card _card;
        private BoardCardsViewProvider _boardCardsViewProvider;
        private IMessageService _messageService;

        #endregion

        #region Constructors

        public MoveCardPanel(Context context) : base(context)
        {
        }

        public MoveCardPanel(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MoveCardPanel(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Looks up child views by id, so the panel's layout must already be inflated when this
        /// runs.
        /// </summary>
        public void Initialize(BoardViewModel boardViewModel)
        {
            _viewModel = boardViewModel;
            _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
            _boardCardsViewProvider = new BoardCardsViewProvider(Context as Activity);

            _cancelLayout = FindViewById<RelativeLayout>(Resource.Id.moveCard_cancelPanel);
            _cardPreview = FindViewById<ImageView>(Resource.Id.moveCard_cardPreview);

            var textWithImage = new SpannableStringBuilder();
            textWithImage.Append(Strings.MoveCardHelpText);
            // The second space is the character the image span replaces below.
            textWithImage.Append("  ");
            var image = BitmapUtility.DecodeSampledBitmapFromResource(Resources, Resource.Drawable.close, ViewUtility.ConvertToDIPs(this, 4.5f), ViewUtility.ConvertToDIPs(this, 4.5f));
            // The span covers only the last character. For help text of length n, the builder has
            // length n + 2 and the image replaces index n + 1.
            textWithImage.SetSpan(new ImageSpan(Context as Activity, image, SpanAlign.Baseline), textWithImage.Length() - 1, textWithImage.Length(), 0); 
            var text = FindViewById<TextView>(Resource.Id.moveCard_moveText);
            text.TextFormatted = textWithImage;
        }

        public void AddEventHandlers()
        {
            _messageService.Subscribe<CardSelectedMessage>(this, OnCardSelected);
            _cancelLayout.Click += CancelMoveCardClick;
        }

        public void RemoveEventHandlers()
        {
            // Unsubscribe(this) drops every subscription this panel registered, not only
            // CardSelectedMessage.
            _messageService.Unsubscribe(this);
            _cancelLayout.Click -= CancelMoveCardClick;
        }

        public void Show()
        {
            // Show fails before building the bitmap when no long-press card has been received or
            // Initialize has not found the preview.
            Throw.IfAnyNull(() => _card, () => _cardPreview);

            var bitmap = _boardCardsViewProvider.MakeBitmap(this, _card);
            _cardPreview.SetImageBitmap(bitmap);
            Visibility = ViewStates.Visible;
        }

        public void Hide()
        {
            // Gone, not Invisible, so the hidden panel takes no layout space.
            Visibility = ViewStates.Gone;
        }

        #endregion

        #region eventhandlers
        
        private void OnCardSelected(CardSelectedMessage message)
        {
            // Other selection types leave the recorded card unchanged.
            if (message.SelectionType == SelectionType.LongPress)
                _card = message.Card;
        }

        private void CancelMoveCardClick(object sender, EventArgs e)
        {
            // A tap on the cancel area when no move is in progress does nothing.
            if (_viewModel.MoveCardInProgress)
                _viewModel.CancelMove();
        }

        #endregion
    }
}
