/*
 * Shows a card's properties as a list of rows and saves, reloads or deletes the card through a
 * CardDetailsViewModel, reaching the rest of the app through the message service. OnCreateView
 * builds the view model and list, OnResume subscribes to loaded, reload and save messages and
 * starts loading, and OnPause drops those subscriptions. A loaded message rebuilds the rows and
 * refreshes the menu, whose delete item depends on the view model. A row tap swaps in an
 * EditCardPropertyFragment that shares the view model. The card, board and task board survive
 * recreation through the user context.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Application;

namespace JalvaLix.Droid.Fragments
{
	/// <summary>
	/// Details tab: one row per card property. A row tap opens its editor, Done in an editor saves
	/// the card, and the menu deletes the card when the user may.
	/// </summary>
	public class CardDetailsFragment : CardDetailsFragmentBase
	{
		Card _card;
		Board _board;
		TaskBoard _taskBoard;
		CardDetailsViewModel _viewModel;
		ListView _listView;
		CardDetailsAdapter _adapter;
		/// <summary>
		/// Starts empty so the first load's release pass has nothing to release; each successful
		/// load replaces it with a new list.
		/// </summary>
		List<CardPropertyMap> _maps = new List<CardPropertyMap>();

		/// <summary>
		/// The system calls this constructor when it recreates the fragment, so the fields stay
		/// null until OnCreateView reads them back from the user context.
		/// </summary>
		public CardDetailsFragment()
		{ }

		public CardDetailsFragment(Card card, Board board, TaskBoard taskBoard)
			: this()
		{
			_card = card;
			_board = board;
			_taskBoard = taskBoard;
		}

		public override string Title
		{
			get { return "Details"; }
		}

		public override int TabIconResourceId
		{
			get { return Resource.Drawable.tab_details; }
		}

		public override int BadgeCount
		{
			get { return 0; }
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// After recreation the card, board and task board come from the user context, where
			// OnSaveInstanceState put them.
			if (savedInstanceState != null)
			{
				_card = JalvaLixApp.UserContext.Card;
				_board = JalvaLixApp.UserContext.Board;
				_taskBoard = JalvaLixApp.UserContext.Taskboard;
			}
			// A new view model is built on every view creation; it must exist before OnResume
			// calls Initialize and before the menu reads CanDelete.
			_viewModel = new CardDetailsViewModel(_card, _board, _taskBoard, JalvaLixApp.UserContext);

			HasOptionsMenu = true;

			var view = inflater.Inflate(Resource.Layout.CardPropertiesList, container, false);
			_adapter = new CardDetailsAdapter(Activity);
			_listView = view.FindViewById<ListView>(Resource.Id.CardProperties_List);
			_listView.Adapter = _adapter;
			return view;
		}

		public override void OnResume()
		{
			base.OnResume();
			_messageService.Subscribe<CardDetailsLoadedMessage>(this, OnCardDetailsLoaded);
			// All three subscriptions use this fragment as their key, so the single Unsubscribe in
			// OnPause removes them together.
			_messageService.Subscribe<ReloadCardDetailsMessage>(this, message => _viewModel.Initialize());
			_messageService.Subscribe<CardSaveMessage>(this, OnCardSave);
			// Attached here and detached in OnPause, so taps act only while the fragment is
			// resumed and the handler is never attached twice.
			_listView.ItemClick += OnRowClicked;

			_viewModel.Initialize();
		}

		public override void OnPause()
		{
			base.OnPause();
			_messageService.Unsubscribe(this);
			_listView.ItemClick -= OnRowClicked;
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			// The view model's objects are saved rather than the constructor's, because a
			// successful update can replace the card.
			JalvaLixApp.UserContext.Card = _viewModel.Card;
			JalvaLixApp.UserContext.Board = _viewModel.Board;
			JalvaLixApp.UserContext.Taskboard = _viewModel.ParentTaskBoard;

			base.OnSaveInstanceState(outState);
		}

		protected override void OnUserVisible()
		{
			TrackingHelper.Track(TrackingEvents.CardDetails, JalvaLixApp.UserContext);
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);

			// Clearing first keeps repeated calls from adding the delete item twice; with
			// CanDelete false the menu stays empty.
			menu.Clear();
			if (_viewModel.CanDelete)
			{
				Activity.MenuInflater.Inflate(Resource.Menu.CardDetailsDelete, menu);
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId != Resource.Id.menu_deletecard)
			{
				return base.OnOptionsItemSelected(item);
			}

			// Deletion runs only when the user confirms; the cancel action does nothing.
			AlertUtility.ShowConfirmDeleteAlert(new WeakReference<Activity>(Activity), _viewModel.Card.Title, DeleteCard, () => { });
			return true;
		}

		/// <summary>
		/// With unsaved changes the user is asked first; close then runs on the UI thread.
		/// </summary>
		public void HandleDirtyOnClose(Action close)
		{
			// Activity is read now because the callbacks may run after the fragment is detached,
			// when Activity would be null.
			var activity = Activity;
			_viewModel.ShowCardDirtyMessage(
				() => AlertUtility.ShowUnsavedChangesAlert(new WeakReference<Activity>(activity), close, () => { }),
				() => activity.RunOnUiThread(close));
		}

		void DeleteCard()
		{
			TrackingHelper.Track(TrackingEvents.DeleteCard, JalvaLixApp.UserContext);
			// On failure, ShowError stops this overlay again.
			_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));

			// Success arrives as CardSaveMessage(Delete), which the activity handles.
			TaskUtility.RunAsync(_viewModel.Delete, exc => ShowError("An error occurred while deleting the Card. {0}", exc.Message));
		}

		void OnCardDetailsLoaded(CardDetailsLoadedMessage message)
		{
			// A message that arrives after the fragment is detached is ignored.
			if (Activity == null)
			{
				return;
			}

			Activity.RunOnUiThread(() =>
			{
				_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
				if (!message.Success)
				{
					Toast.MakeText(Activity, "An error occurred while loading the Card Details.", ToastLength.Long).Show();
					return;
				}

				// Rows subscribe while shown, so the old rows are released before new ones are built.
				_maps.ForEach(m => m.UnSubscribeDetail?.Invoke());
				// Rows are built for the edit-card action from the view model's objects, which
				// after an update hold the returned card.
				_maps = new CardPropertyMapService(Activity, _viewModel.Card, _viewModel.Board, _viewModel.ParentTaskBoard, JalvaLixApp.UserContext).Map(BoardAction.EditCard);
				_adapter.UpdateDataSet(_maps);
				// This makes OnCreateOptionsMenu run again, so the delete item follows the newly
				// loaded CanDelete.
				Activity.SupportInvalidateOptionsMenu();
			});
		}

		/// <summary>
		/// Done in a property editor saves the card; a successful update shows the saved card.
		/// </summary>
		void OnCardSave(CardSaveMessage message)
		{
			switch (message.CardSaveType)
			{
				case CardSaveType.Properties:
					_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));
					TaskUtility.RunAsync(_viewModel.Save, exc => ShowError("An error occurred while updating the Card. {0}", exc.Message));
					break;
				case CardSaveType.Update:
					// Online and offline success both clear the dirty flag; any other response
					// leaves the rows as they are. A null returned card keeps the current one, and
					// Initialize then reloads the rows.
					if (message.Response.ResponseType == SaveResponseType.Succeeded || message.Response.ResponseType == SaveResponseType.OfflineSucceeded)
					{
						_viewModel.IsDirty = false;
						_viewModel.Card = message.Response.Card ?? _viewModel.Card;
						_viewModel.Initialize();
					}
					break;
			}
		}

		void ShowError(string format, string text)
		{
			_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
			// When the work fails after the fragment is detached, Activity is null and only the
			// overlay is stopped.
			Activity?.RunOnUiThread(() => Toast.MakeText(Activity, StringUtility.FormatSafely(format, text), ToastLength.Long).Show());
		}

		void OnRowClicked(object sender, AdapterView.ItemClickEventArgs e)
		{
			var map = _adapter[e.Position];
			if (!map.IsTappable)
			{
				return;
			}

			var tag = typeof(EditCardPropertyFragment).ToString();
			var transaction = Activity.SupportFragmentManager.BeginTransaction();
			transaction.SetCustomAnimations(Resource.Animation.slide_right_in,
											Resource.Animation.slide_left_out,
											Resource.Animation.slide_left_in,
											Resource.Animation.slide_right_out);
			// The editor gets this fragment's view model, so its edits are what Save and
			// HandleDirtyOnClose later act on.
			transaction.Replace(Resource.Id.card_details, new EditCardPropertyFragment(map, _viewModel), tag);
			// The back stack entry lets Back return to this list, using the last two animations
			// for the reverse slide.
			transaction.AddToBackStack(tag);
			transaction.Commit();
		}
	}
}
