/*
 * Shows a board card that publishes messages when it is tapped or long-pressed, and that shows a
 * selected state while a card move runs. Tap and long-press handling is wired only through
 * AddClick and AddLongClick. A long press, or ToggleSelected with this card's id, subscribes the
 * view to toggle and move-progress messages. Their handlers dim the children and overlay a
 * translucent mask with a check image, then call Unsubscribe when the card is deselected or the
 * move ends.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Util;

using System;

using JalvaLix.Droid.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Domain;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Utility;


namespace JalvaLix.Droid.Views {
	
	public class BoardCardView : CardViewBase, IBoardClickHandler, IBoardLongClickHandler {

		#region member variables

		/// <summary>
		/// Static, so one decoded check bitmap is shared by every card view.
		/// </summary>
		private static BitmapDrawable _selectedCheckDrawable;
		private ViewGroup _selectedMask;

		#endregion

		#region constructors and destructors

		public BoardCardView( Activity activity ) : base( activity ) { }

		public BoardCardView( Context context, IAttributeSet attrs ) : base( context, attrs ) { }

		public BoardCardView( Context context, IAttributeSet attrs, int defStyle ) : base( context, attrs, defStyle ) { }

		#endregion

		#region properties

		public ILaneViewModel LaneViewModel { get; set; }

		/// <summary>
		/// Created on first access from the application context, decoded at the check's width and
		/// height converted to DIPs, and then reused by all instances.
		/// </summary>
		private static BitmapDrawable SelectedCheckDrawable {
			get {
				if ( _selectedCheckDrawable == null )
					_selectedCheckDrawable = new BitmapDrawable( BitmapUtility.DecodeSampledBitmapFromResource( 
							Android.App.Application.Context.Resources, Resource.Drawable.dropdown_check, ViewUtility.ConvertToDIPs( Android.App.Application.Context, BoardConstants.SelectedCheckWidth ),
							ViewUtility.ConvertToDIPs( Android.App.Application.Context, BoardConstants.SelectedCheckHeight ) ) );
				return _selectedCheckDrawable;
			}
		}

		/// <summary>
		/// Built on first use as a card-sized white layout with the check centered in it. The same
		/// instance is added and removed afterwards, so each view builds it at most once.
		/// </summary>
		private ViewGroup SelectedMask {
			get {
				if ( _selectedMask == null ) {
					var imageView = new ImageView( Context );
					var layoutParams = new RelativeLayout.LayoutParams( ViewUtility.ConvertToDIPs( this, BoardConstants.SelectedCheckWidth ),
													ViewUtility.ConvertToDIPs( this, BoardConstants.SelectedCheckHeight ) );
					layoutParams.AddRule( Android.Widget.LayoutRules.CenterInParent );
					imageView.SetImageDrawable( SelectedCheckDrawable );
					imageView.LayoutParameters = layoutParams;
					_selectedMask = new RelativeLayout( Context );
					_selectedMask.LayoutParameters = new RelativeLayout.LayoutParams( ViewUtility.ConvertToDIPs( this, BoardConstants.CardLayoutWidth ), 
												ViewUtility.ConvertToDIPs( this, BoardConstants.CardLayoutHeight ) );
					_selectedMask.SetBackgroundColor( Color.White );
					// An alpha of 128 out of 255 leaves the white roughly half transparent, so the
					// dimmed card shows through.
					_selectedMask.Background.SetAlpha( 128 );
					_selectedMask.AddView( imageView );
				}
				return _selectedMask;
			}
		}

		#endregion

		#region methods

		protected virtual void Clicked( object sender, EventArgs e ) {
			_messageService.Publish( new CardActionMessage( this, LaneViewModel, Card ) );
		}

		protected virtual void LongClicked( object sender, EventArgs e ) {
			// Subscribes before publishing, so a toggle sent in response can reach this view.
			SubscribeToCardMoveMessages();
			_messageService.Publish( new CardSelectedMessage( this, Card, LaneViewModel, SelectionType.LongPress ) );
		}

		#endregion

		#region IBoardClickHandler implementation

		public void AddClick() {
			Click += Clicked;
		}

		public void RemoveClick() {
			Click -= Clicked;
		}

		#endregion

		#region IBoardLongClickHandler implementation

		public void AddLongClick() {
			LongClick += LongClicked;
		}

		public void RemoveLongClick() {
			LongClick -= LongClicked;
		}

		#endregion

		/// <summary>
		/// The IsSubscribed checks stop repeated long presses or ToggleSelected calls from
		/// registering the same handler twice.
		/// </summary>
		private void SubscribeToCardMoveMessages() {
			if ( !_messageService.IsSubscribed<CardToggledMessage>( this ) )
				_messageService.Subscribe<CardToggledMessage>( this, OnToggle, null );

			if ( !_messageService.IsSubscribed<MoveCardInProgressMessage>( this ) )
				_messageService.Subscribe<MoveCardInProgressMessage>( this, OnMoveCardInProgressMessage, null );
		}

		public void ToggleSelected( MoveCardState moveCardState ) {
			// A null Card never matches, so only the view holding the moving card is marked.
			if ( Card != null && moveCardState.CardId == Card.Id ) {
				UpdateCardSelectedState( true );
				SubscribeToCardMoveMessages();
			}
		}

		private void OnToggle( CardToggledMessage message ) {
			if ( Card != null && message.CardId == Card.Id ) {
				UpdateCardSelectedState( message.Selected );
				// Only a deselect calls Unsubscribe; a select keeps the view listening.
				if ( !message.Selected ) Unsubscribe();

				ViewUtility.NotifyParentViewInvalidator( this );
			}
		}

		private void OnMoveCardInProgressMessage( MoveCardInProgressMessage message ) {
			// Any finished move clears the selection, whatever card it concerns.
			if ( !message.IsInProgress ) {
				UpdateCardSelectedState( false );
				Unsubscribe();
				ViewUtility.NotifyParentViewInvalidator( this );
			}
		}

		private void UpdateCardSelectedState( bool isSelected ) {
			// Children drop to 30% opacity while selected. The loop runs before the mask is added,
			// so the mask itself stays undimmed.
			var alpha = isSelected ? 0.3f : 1.0f;
			for ( var i = 0; i < this.ChildCount; i++ ) {
				var child = this.GetChildAt( i );
				child.Alpha = alpha;
			}

			if ( isSelected ) AddView( SelectedMask );
			else RemoveView( SelectedMask );
		}

	}

}
