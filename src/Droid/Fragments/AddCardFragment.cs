/*
 * Three public constructors build an AddCardViewModel for a card under a task board parent, for a
 * lane of a full board, or for a lite board, and all of them pass through the private constructor,
 * which also resolves the message service. Messages are handled only between OnResume and OnPause.
 * The first resume starts the view model, whose AddCardDetailsLoadedMessage leads to ShowRows;
 * later resumes call ShowRows directly. Row taps and the WIP violation replace this fragment in
 * the same container with another fragment that shares the view model, so its edits land on the
 * same card. The Add item runs AddCard in the background under the loading overlay.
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
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Application;
using JalvaLix.Droid.Utility;
using TinyIoC;
using Fragment = Android.Support.V4.App.Fragment;

namespace JalvaLix.Droid.Fragments
{
	/// <summary>
	/// New card form: one row per card property, each opening its editor; the Add menu item adds
	/// the card, and a reason is asked for when the add breaks a WIP limit.
	/// </summary>
	public class AddCardFragment : Fragment
	{
		/// <summary>
		/// One view model for the fragment's lifetime; the editors and the WIP comment fragment
		/// receive this same instance.
		/// </summary>
		readonly AddCardViewModel _viewModel;
		readonly IMessageService _messageService;
		ListView _listView;
		CardDetailsAdapter _adapter;
		/// <summary>
		/// Starts empty, so the first ShowRows has no old rows to release.
		/// </summary>
		List<CardPropertyMap> _maps = new List<CardPropertyMap>();
		int _containerId;

		public AddCardFragment(BoardLite boardLite, Card taskBoardParentCard, TaskBoard taskBoard, Lane lane)
			: this(new AddCardViewModel(boardLite, taskBoardParentCard, taskBoard, lane, JalvaLixApp.UserContext))
		{
		}

		public AddCardFragment(Board board, Lane lane)
			: this(new AddCardViewModel(board, lane, JalvaLixApp.UserContext))
		{
		}

		public AddCardFragment(BoardLite boardLite)
			: this(new AddCardViewModel(boardLite, JalvaLixApp.UserContext))
		{
		}

		AddCardFragment(AddCardViewModel viewModel)
		{
			_viewModel = viewModel;
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Without this flag the framework never calls OnCreateOptionsMenu or
			// OnPrepareOptionsMenu for this fragment.
			HasOptionsMenu = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Editors replace this fragment in the same container.
			_containerId = container.Id;

			var view = inflater.Inflate(Resource.Layout.CardPropertiesList, container, false);
			_adapter = new CardDetailsAdapter(Activity);
			_listView = view.FindViewById<ListView>(Resource.Id.CardProperties_List);
			_listView.Adapter = _adapter;
			return view;
		}

		/// <summary>
		/// The card is loaded once; coming back from an editor only redraws its rows.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();
			// Clearing NotTouchable lets the window take touches again if that flag was left on
			// when this screen opened.
			Activity.Window.ClearFlags(WindowManagerFlags.NotTouchable);
			_messageService.Subscribe<AddCardDetailsLoadedMessage>(this, OnDetailsLoaded);
			_messageService.Subscribe<CardAddedMessage<Card>>(this, OnCardAdded);
			_messageService.Subscribe<CardOperationFailedMessage<Card, CardValidationMessage>>(this, OnCardOperationFailed);
			_messageService.Subscribe<CardAddWipViolationMessage>(this, OnWipViolation);
			// The click handler is attached here and detached in OnPause, so it is attached
			// exactly once per resume.
			_listView.ItemClick += OnRowClicked;

			if (_viewModel.IsCardLoaded)
				ShowRows();
			else
				_viewModel.Initialize();
		}

		public override void OnPause()
		{
			base.OnPause();
			_messageService.Unsubscribe(this);
			_listView.ItemClick -= OnRowClicked;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			// Clearing first drops items already in the menu, so only the AddCardOptions items
			// appear.
			menu.Clear();
			inflater.Inflate(Resource.Menu.AddCardOptions, menu);
		}

		public override void OnPrepareOptionsMenu(IMenu menu)
		{
			var addMenuItem = menu.FindItem(Resource.Id.menu_addcard);
			// Add stays disabled until the card is loaded; ShowRows calls
			// SupportInvalidateOptionsMenu so this runs again with the new state.
			if (addMenuItem != null)
				addMenuItem.SetEnabled(_viewModel.IsCardLoaded);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId != Resource.Id.menu_addcard)
				return base.OnOptionsItemSelected(item);

			// When validation fails, the title hint is shown and true is returned, so the tap
			// counts as handled and nothing is added.
			if (!_viewModel.AddCardValidated)
			{
				Toast.MakeText(Activity, Strings.CardTitleHint, ToastLength.Long).Show();
				return true;
			}

			KeyboardUtility.HideKeyboard(View);
			_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));
			// An exception from AddCard is wrapped as an error validation carrying its message, so
			// it goes through the same handler that stops the overlay and shows the text.
			TaskUtility.RunAsync(_viewModel.AddCard, exc => OnCardOperationFailed(new CardOperationFailedMessage<Card, CardValidationMessage>(this, _viewModel.Card, new CardValidationMessage(exc.Message, true))));
			return true;
		}

		/// <summary>
		/// With unsaved changes the user is asked first; close then runs on the UI thread.
		/// </summary>
		public void HandleDirtyOnClose(Action close)
		{
			// Holding the activity in a local keeps the value read at this call for both
			// callbacks.
			var activity = Activity;
			_viewModel.ShowCardDirtyMessage(
				() => AlertUtility.ShowUnsavedChangesAlert(new WeakReference<Activity>(activity), close, () => { }),
				() => activity.RunOnUiThread(close));
		}

		void OnDetailsLoaded(AddCardDetailsLoadedMessage message)
		{
			// Activity may be null once the fragment is detached, and the UI work is then skipped.
			Activity?.RunOnUiThread(() =>
			{
				_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
				if (message.Success)
					ShowRows();
				else
					Toast.MakeText(Activity, "An error occurred while loading the Card Details.", ToastLength.Long).Show();
			});
		}

		void ShowRows()
		{
			// Rows subscribe while shown, so the old rows are released before new ones are built.
			_maps.ForEach(m => m.UnSubscribeDetail?.Invoke());
			_maps = new CardPropertyMapService(Activity, _viewModel.Card, _viewModel.Board, _viewModel.ParentTaskBoard, JalvaLixApp.UserContext).Map(BoardAction.View);
			_adapter.UpdateDataSet(_maps);
			Activity.SupportInvalidateOptionsMenu();
		}

		void OnCardAdded(CardAddedMessage<Card> message)
		{
			// Clearing the dirty flag means HandleDirtyOnClose closes without the unsaved changes
			// alert.
			_viewModel.IsDirty = false;
		}

		/// <summary>
		/// AddCard reports every outcome here; only a non-empty text is an error to show.
		/// </summary>
		void OnCardOperationFailed(CardOperationFailedMessage<Card, CardValidationMessage> message)
		{
			// For example, IsError true with text "Title required" stops the overlay and shows the
			// toast, while IsError false, or text that is only spaces, returns at once.
			if (!message.Validation.IsError || string.IsNullOrWhiteSpace(message.Validation.Text))
				return;

			_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
			Activity?.RunOnUiThread(() => Toast.MakeText(Activity, message.Validation.Text, ToastLength.Long).Show());
		}

		void OnWipViolation(CardAddWipViolationMessage message)
		{
			Activity?.RunOnUiThread(() =>
			{
				_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
				ShowOnTop(new WipOverrideCommentFragment(_viewModel, CardSaveType.Add));
			});
		}

		void OnRowClicked(object sender, AdapterView.ItemClickEventArgs e)
		{
			var map = _adapter[e.Position];
			if (map.IsTappable)
				ShowOnTop(new AddCardEditCardPropertyFragment(map, _viewModel));
		}

		void ShowOnTop(Fragment fragment)
		{
			// The full type name serves as both the fragment tag and the back stack name.
			var tag = fragment.GetType().ToString();
			var transaction = Activity.SupportFragmentManager.BeginTransaction();
			// The four animations are enter, exit, pop enter and pop exit, so Back slides the
			// other way.
			transaction.SetCustomAnimations(Resource.Animation.slide_right_in,
											Resource.Animation.slide_left_out,
											Resource.Animation.slide_left_in,
											Resource.Animation.slide_right_out);
			// Replace pauses this fragment, which ends its subscriptions; popping the back stack
			// brings it back through OnResume, which redraws the rows.
			transaction.Replace(_containerId, fragment, tag);
			transaction.AddToBackStack(tag);
			transaction.Commit();
		}
	}
}
