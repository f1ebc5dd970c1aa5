/*
 * Shows a card's comments in a list on a card-details tab, with a menu action to add a comment and
 * edit icons that open a comment for editing. OnCreateView builds a CommentsViewModel and binds
 * its comments to the adapter. OnResume subscribes to load, reload and count messages and to
 * connection and sync events, then either starts loading (when the tab is visible) or redraws the
 * current state. A successful CardCommentsLoadedMessage sets commentsLoaded, redraws, and
 * publishes the badge count for the tab title. Adding or editing swaps SaveCommentFragment into
 * the card_details container and blocks window touches; a successful load or a reload clears that
 * block again.
 */
using System;
using System.Linq;

using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Text.Method;

using JalvaLix.Core;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Models;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;

using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Application;
using JalvaLix.Droid.Utility;

using ServiceStack.Text;

using Android.Graphics;
using Android.Text;
using Fragment = Android.Support.V4.App.Fragment;

namespace JalvaLix.Droid.Fragments
{
	/// <summary>
	/// Also acts as the adapter's click listener: OnClick expects each edit icon to carry its
	/// comment id as a tag. The scroll listener methods do nothing.
	/// </summary>
	public class CardCommentsFragment
		: CardDetailsFragmentBase, AbsListView.IOnScrollListener,
		View.IOnClickListener
	{
		View view;
		ListView listView;
		CardCommentsAdapter adapter;
		TextView _noCommentsTextView;
		LinearLayout _commentsLayout;
		/// <summary>
		/// Set false on every resume and reload, and true only when a load message reports success.
		/// DisplayCardComments uses it to choose between the full display and a placeholder state
		/// in which the add action and the empty-list text are hidden.
		/// </summary>
		bool commentsLoaded;

		IMenuItem _newCommentAction;
		/// <summary>
		/// Badge value, seeded from the card's CommentsCount in OnCreateView and replaced by
		/// CommentsCountMessage values for the same card id.
		/// </summary>
		int commentCount = 0;

		/// <summary>
		/// Set by the two-argument constructor. After recreation with saved state they are read
		/// back from JalvaLixApp.UserContext, where OnSaveInstanceState stores them.
		/// </summary>
		Card _card;
		Board _board;
		CommentsViewModel _viewModel;

		static readonly ILog log = LogManager.GetLogger(typeof(CardCommentsFragment));

		/// <summary>
		/// Leaves _card and _board null; InitializeViewModel fills them from UserContext when a
		/// saved bundle is present.
		/// </summary>
		public CardCommentsFragment()
		{ }

		public CardCommentsFragment(Card card, Board board)
			: this()
		{
			_card = card;
			_board = board;
		}

		public override string Title
		{
			get { return "Comments"; }
		}

		public override int TabIconResourceId
		{
			get { return Resource.Drawable.tab_comment; }
		}

		public override int BadgeCount
		{
			get { return commentCount; }
		}

		static int NoCommentsTextViewId
		{
			get { return Resource.Id.NoCommentsText; }
		}

		bool CanAddComment
		{
			get { return _viewModel.CanAdd; }
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Must run first, because every later step here reads _viewModel.
			InitializeViewModel (savedInstanceState);

			HasOptionsMenu = true;

			view = inflater.Inflate (Resource.Layout.CardComments, container, false);

			_commentsLayout = view.FindViewById<LinearLayout> (Resource.Id.comments_layout);
			_noCommentsTextView = view.FindViewById<TextView> (NoCommentsTextViewId);
			_noCommentsTextView.Text = _viewModel.NoCommentsMessage;

			adapter = new CardCommentsAdapter (Activity, this);
			listView = view.FindViewById<ListView> (Resource.Id.comment_list);
			listView.Adapter = adapter;
			listView.SetOnScrollListener (this);

			((CardCommentsAdapter)listView.Adapter).UpdateDataSet (_viewModel.Comments);
			_noCommentsTextView.Text = _viewModel.NoCommentsMessage;
			
			// Initial badge value, used until a CommentsCountMessage for this card arrives.
			commentCount = _viewModel.Card.CommentsCount;

			return view;
		}

		void InitializeViewModel (Bundle bundle)
		{
			// A non-null bundle means the fragment is being recreated, so card and board come from
			// the shared UserContext rather than from constructor fields.
			if (bundle != null)
			{
				_card = JalvaLixApp.UserContext.Card;
				_board = JalvaLixApp.UserContext.Board;
			}

			_viewModel = new CommentsViewModel (_card, _board, JalvaLixApp.UserContext);
		}

		void HandleNoCommentsClicked (object sender, EventArgs e)
		{
			AddNewComment ();
		}

		void HandleConnectionChanged (object sender, ConnectionChangedEventArgs e)
		{
			if (Activity == null)
			{
				return;
			}

			// The view model is reinitialized on the UI thread, and the menu is invalidated so
			// OnPrepareOptionsMenu re-reads CanAdd for the new connection state.
			Activity.RunOnUiThread (() =>
			{
				_viewModel.Initialize ();
				Activity.SupportInvalidateOptionsMenu ();
			});
		}

		/// <summary>
		/// When the fragment is paused, the events are unregistered.
		/// When an activity is recreated or the fragment starts when not activly
		/// displayed, the events need to be registered again.
		/// </summary>
		public override void OnResume ()
		{
			base.OnResume ();
			log.Debug ("CardCommentsFragment OnResume");

			// These subscriptions are keyed to this instance, so the single Unsubscribe(this) in
			// OnPause removes all three.
			_messageService.Subscribe<CardCommentsLoadedMessage> (this, LoadCardCommentsComplete);
			_messageService.Subscribe<ReloadCardCommentsMessage> (this, ReloadCardComments);
			_messageService.Subscribe<CommentsCountMessage> (this, OnCommentsCountChanged);

			_reachabilityManager.ConnectionChanged += HandleConnectionChanged;

			// Resetting here makes OnUserVisible reload. On the hidden-tab path,
			// DisplayCardComments then draws the not-loaded placeholder state.
			commentsLoaded = false;
			RegisterEvents ();
			if (UserVisibleHint)
			{
				OnUserVisible ();
			}
			else
			{
				DisplayCardComments ();
			}
		}

		/// <summary>
		/// When the fragment is paused, the events are unregistered.
		/// When an activity is recreated or the fragment starts when not activly
		/// displayed, the events need to be registered again.
		/// </summary>
		public override void OnPause ()
		{
			base.OnPause ();
			_messageService.Unsubscribe (this);
			_reachabilityManager.ConnectionChanged -= HandleConnectionChanged;

			UnregisterEvents ();
		}

		public override void OnSaveInstanceState (Bundle outState)
		{
			outState.PutBoolean ("bundleSaved", true);
			// Card and board live in UserContext, not in the bundle. InitializeViewModel reads
			// them back when OnCreateView receives a non-null bundle.
			JalvaLixApp.UserContext.Card = _card;
			JalvaLixApp.UserContext.Board = _board;

			base.OnSaveInstanceState (outState);
		}

		public override void OnCreateOptionsMenu (IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu (menu, inflater);
			
			// Clearing first means the menu ends up holding only CardCommentsMenu's items.
			menu.Clear ();
			Activity.MenuInflater.Inflate(Resource.Menu.CardCommentsMenu, menu);
		}

		public override void OnPrepareOptionsMenu (IMenu menu)
		{
			base.OnPrepareOptionsMenu (menu);

			// Cached so DisplayCardComments can update the item after a load. It stays null until
			// the menu has been prepared, hence the null checks there.
			_newCommentAction = menu.FindItem (Resource.Id.menu_newcomment);

			if (_newCommentAction != null)
			{
				_newCommentAction.SetEnabled (CanAddComment).SetVisible (CanAddComment);
			}
			// Tapping the empty-list text adds a comment only when adding is allowed.
			ToggleNoCommentsTappable (CanAddComment);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			bool result = base.OnOptionsItemSelected (item);

			switch (item.ItemId)
			{
				case Resource.Id.menu_newcomment:
					AddNewComment ();
					break;
			}

			return result;
		}

		protected override void OnUserVisible ()
		{
			TrackingHelper.Track (TrackingEvents.CardComments, JalvaLixApp.UserContext);

			// After a successful load, returning to the tab only records tracking and does not
			// fetch again.
			if (commentsLoaded == false)
			{
				_viewModel.Initialize ();
			}
		}

		/// <summary>
		/// Runs on the UI thread. On success it clears the NotTouchable flag set by AddNewComment
		/// or OnClick, marks comments loaded, redraws, and sends the badge count to the tab title.
		/// On failure it stops the loading overlay and shows a toast, and commentsLoaded stays
		/// false.
		/// </summary>
		void LoadCardCommentsComplete (CardLoadedBaseMessage message)
		{
			log.Debug ("CardCommentsLoadedMessage recieved.");
			
			if (Activity == null)
			{
				return;
			}

			Activity.RunOnUiThread (() =>
			{
				if (message.Success)
				{
					Activity.Window.ClearFlags (WindowManagerFlags.NotTouchable);
				
					commentsLoaded = true;

					DisplayCardComments ();

					_messageService.PublishAsync (new UpdateTabTitleMessage (this,
						CardDetailsTab.Comments, BadgeCount, _viewModel.Card.Id)
					);
				}
				else
				{
					_messageService.PublishAsync (
						new LoadingOverlayMessage<LoadingIconState> (this,
						LoadingIconState.Stop));
					
					Toast.MakeText(Activity, "An error occurred while loading Comments.", ToastLength.Long).Show();
				}
			});
		}

		void OnCommentsCountChanged(CountMessage message)
		{
			// Count messages for other cards are ignored.
			if (message.CardId != _viewModel.Card.Id)
			{
				return;
			}

			commentCount = message.Count;
		}

		void ReloadCardComments (ReloadCardCommentsMessage message)
		{
			if (Activity == null)
			{
				return;
			}

			log.Debug ("ReloadCardCommentsMessage recieved.");

			// Until the next successful CardCommentsLoadedMessage, redraws show the not-loaded
			// state. Initialize runs on the calling thread; only the flag clear is posted to the
			// UI thread.
			commentsLoaded = false;

			Activity.RunOnUiThread (() =>
			{
				Activity.Window.ClearFlags (WindowManagerFlags.NotTouchable);
			});
			_viewModel.Initialize ();
		}

		void RegisterEvents ()
		{
			if (Activity == null)
			{
				return;
			}

			Activity.RunOnUiThread (() =>
			{
				log.Debug ("Registering events.");

				((CardCommentsAdapter)listView.Adapter).RegisterClickListeners ();
			});

			_noCommentsTextView.Click += HandleNoCommentsClicked;

			if (JalvaLixApp.SyncService != null)
			{
				JalvaLixApp.SyncService.SyncCompleted += HandleSyncCompleted;
				// Starts a sync attempt in the background without awaiting it here; when sync
				// completes, HandleSyncCompleted triggers a reload.
				TaskUtility.RunAsync (async () =>
				{
					await JalvaLixApp.SyncService.TryBeginSync (3000);
				});
			}
		}

		void UnregisterEvents ()
		{
			if (Activity == null)
			{
				return;
			}

			Activity.RunOnUiThread (() =>
			{
				log.Debug ("Unregistering events.");
				
				((CardCommentsAdapter)listView.Adapter).UnregisterClickListeners ();
			});

			_noCommentsTextView.Click -= HandleNoCommentsClicked;

			if (JalvaLixApp.SyncService != null)
			{
				JalvaLixApp.SyncService.SyncCompleted -= HandleSyncCompleted;
			}
		}

		/// <summary>
		/// Tracking runs before the null checks, so it is recorded even when nothing opens. Touches
		/// are blocked until a load or reload clears the flag. The transaction is added to the back
		/// stack under the SaveCommentFragment type name, so Back returns to this fragment.
		/// </summary>
		void AddNewComment ()
		{
			TrackingHelper.Track (TrackingEvents.AddComment, JalvaLixApp.UserContext);
			
			if (Activity == null)
			{
				return;
			}

			if (_viewModel == null || _viewModel.Card == null)
			{
				return;
			}

			Activity.RunOnUiThread (() =>
			{
				Activity.Window.AddFlags (WindowManagerFlags.NotTouchable);
			});

			var tag = typeof(SaveCommentFragment).ToString ();
			var fragmentManager = Activity.SupportFragmentManager;
			var transaction = fragmentManager.BeginTransaction ();
			transaction.SetCustomAnimations (Resource.Animation.slide_right_in,
											Resource.Animation.slide_left_out,
											Resource.Animation.slide_left_in,
											Resource.Animation.slide_right_out);

			transaction.Replace (Resource.Id.card_details, new SaveCommentFragment (_viewModel.Board.Id, _viewModel.Card.Id), tag);
			transaction.AddToBackStack (tag);
			transaction.Commit ();
		}

		void ToggleNoCommentsTappable (bool enabled)
		{
			if (enabled)
			{
				// Removing before adding keeps a single subscription whether or not the handler
				// was already attached, because removing an absent handler has no effect.
				_noCommentsTextView.Click -= HandleNoCommentsClicked;
				_noCommentsTextView.Click += HandleNoCommentsClicked;
			}
			else
			{
				_noCommentsTextView.Click -= HandleNoCommentsClicked;
			}
		}

		void DisplayCardComments ()
		{
			log.Debug ("Displaying card comments.");

			if (Activity == null)
			{
				return;
			}

			// The adapter always receives the current comments. The rest depends on
			// commentsLoaded: loaded shows either the empty message or the list and stops the
			// loading overlay; not loaded hides the add action and the empty text.
			Activity.RunOnUiThread (() =>
			{
				((CardCommentsAdapter)listView.Adapter).UpdateDataSet (_viewModel.Comments);
				
				if (commentsLoaded)
				{
                    if (_newCommentAction != null)
					{
						_newCommentAction.SetEnabled (CanAddComment).SetVisible (CanAddComment);
					}
					ToggleNoCommentsTappable (CanAddComment);

					// With no comments, the layout takes the header background and the empty
					// message becomes visible; otherwise the message is hidden.
					if (_viewModel.Comments.IsNullOrEmpty ())
					{
						_commentsLayout.SetBackgroundColor (ColorUtility.GetColor (Activity, Resource.Color.jalvalix_backheaderground));
						_noCommentsTextView.Text = _viewModel.NoCommentsMessage;
						_noCommentsTextView.Visibility = ViewStates.Visible;
					}
					else
					{
						_commentsLayout.SetBackgroundColor (ColorUtility.GetColor (Activity, Resource.Color.jalvalix_bgcolor));
						_noCommentsTextView.Visibility = ViewStates.Gone;
					}
					
					_messageService.PublishAsync(
						new LoadingOverlayMessage<LoadingIconState> (this, 
						LoadingIconState.Stop));
				}
				else
				{
                    if (_newCommentAction != null)
					{
						// Hidden even when adding is allowed, so no comment can be started before
						// comments have loaded.
						_newCommentAction.SetEnabled (CanAddComment).SetVisible (false);
					}
					ToggleNoCommentsTappable (false);

					_noCommentsTextView.Visibility = ViewStates.Gone;
					_commentsLayout.SetBackgroundColor (ColorUtility.GetColor (Activity, Resource.Color.jalvalix_bgcolor));
				}
			});
		}

		#region IOnScrollListener implementation
		public void OnScroll (AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
		{
		}

		public void OnScrollStateChanged (AbsListView view, [GeneratedEnum] ScrollState scrollState)
		{
		}
		#endregion

		#region IOnClickListener implementation
		public void OnClick (View v)
		{
			if (Activity == null)
			{
				return;
			}

			if (_viewModel == null)
			{
				return;
			}

			// The tag is unboxed as a long comment id. Single throws if no comment, or more than
			// one, has that id.
			var commentId = (long)v.GetTag (Resource.Id.cardCommentEditIcon);
			var commentViewModel = _viewModel.Comments.Single (c => c.Comment.Id == commentId);
			
			Activity.RunOnUiThread (() =>
			{
				Activity.Window.AddFlags (WindowManagerFlags.NotTouchable);
			});
			
			var tag = typeof(SaveCommentFragment).ToString();
			var fragmentManager = Activity.SupportFragmentManager;
			var transaction = fragmentManager.BeginTransaction ();

			transaction.SetCustomAnimations (Resource.Animation.slide_right_in, 
											Resource.Animation.slide_left_out, 
											Resource.Animation.slide_left_in, 
											Resource.Animation.slide_right_out);

			// Editing uses the same container, animations, tag and back-stack entry as
			// AddNewComment, but passes the existing comment instead of board and card ids.
			transaction.Replace (Resource.Id.card_details, new SaveCommentFragment (commentViewModel.Comment), tag );
			transaction.AddToBackStack(tag);
			transaction.Commit();
		}
		#endregion

		void HandleSyncCompleted (object sender, EventArgs e)
		{
			// A finished sync reuses the reload path, which resets commentsLoaded and
			// reinitializes the view model.
			ReloadCardComments (new ReloadCardCommentsMessage (this));
		}
	}
}
