/*
 * Hosts the editor for one property of an existing card, with the CardPropertyMap building the
 * editor and saving into the CardDetailsViewModel. On resume, the Done action's visibility is
 * seeded from the map's IsDirty flag. EditCardPropertyMenuMessage then updates it, delivered
 * through an AndroidMessageProxy and unsubscribed on pause. Done tracks the edit, saves, clears
 * the dirty flag and requests a card details reload, then pops back and publishes a
 * CardSaveMessage. Back also clears the flag and requests the reload but does not save.
 */
using System;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Content;
using JalvaLix.Core;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Domain;
using JalvaLix.Core.ViewModels;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Utility;
using JalvaLix.Core.Tracking;
using JalvaLix.Droid.Application;
using TinyIoC;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Droid.Utility;


namespace JalvaLix.Droid.Fragments
{
	public class EditCardPropertyFragment : EditCardPropertyFragmentBase, IOnBackPressedHandler
	{
		public EditCardPropertyFragment(CardPropertyMap map, CardDetailsViewModel cardDetailsViewModel) : base(map) 
		{
			_cardDetailsViewModel = cardDetailsViewModel;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			HasOptionsMenu = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Activity.Title = "Back";
			if (_map == null)
			{
				// The map is mandatory; failing here with the type name gives a clearer error than
				// a null dereference in InflateEditor.
				throw new NullReferenceException(StringUtility.FormatSafely("{0} cannot be null when editing a card.", typeof(CardPropertyMap).ToString()));
			}

			_map.LayoutInflater = inflater;
			// Records which property editor was opened, keyed by the map's Title.
			TrackingHelper.Track(TrackingEvents.CardProperty.WithParameter(TrackingParameters.Property, _map.Title), JalvaLixApp.UserContext);

			_view = _map.InflateEditor(container, savedInstanceState);
			return _view;
		}

		public override void OnPause()
		{
			base.OnPause();
			_messageService.Unsubscribe(this);

			if (_map.UnSubscribeEditor != null)
			{
				_map.UnSubscribeEditor();
			}
		}

		public override void OnResume()
		{
			base.OnResume();

			// Clears the NotTouchable window flag in case it is set, so the editor accepts
			// touches.
			Activity.Window.ClearFlags(WindowManagerFlags.NotTouchable);
			// The proxy is built from the activity, and the handler also posts its work to the UI
			// thread.
			_messageService.Subscribe<EditCardPropertyMenuMessage>(this, EditCardPropertyMenuChanged, new AndroidMessageProxy(Activity));

			// Seeding from IsDirty keeps Done visible when returning to an editor that already
			// holds changes; the invalidate makes OnPrepareOptionsMenu run again.
			_enableDoneButton = _map.IsDirty;
			Activity.SupportInvalidateOptionsMenu();

			if (_map is SingleTextCardPropertyMap)
			{
				var map = _map as SingleTextCardPropertyMap;
				map.ShowKeyboard();
			}
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			if (menu != null)
			{
				// Clearing first leaves only the items inflated from SaveCancelOptions.
				menu.Clear();
			}
			inflater.Inflate(Resource.Menu.SaveCancelOptions, menu);
		}

		public override void OnPrepareOptionsMenu(IMenu menu)
		{
			// Done is updated only if the inflated menu contains saveCancelMenuDone; otherwise the
			// menu is left unchanged.
			var doneMenuItem = menu.FindItem(Resource.Id.saveCancelMenuDone);
			if (doneMenuItem != null)
			{
				doneMenuItem.SetVisible(_enableDoneButton);
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			base.OnOptionsItemSelected(item);

			switch (item.ItemId)
			{
				case Resource.Id.saveCancelMenuDone:
					TrackingHelper.Track(TrackingEvents.EditCardProperty.WithParameter(TrackingParameters.Property, _map.Title), JalvaLixApp.UserContext);
					_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));

					// hide the keyboard
					KeyboardUtility.HideKeyboard(View);

					// Saves before PrepareReturnToCardDetails, so the reload request is published
					// after the new values are written into the view model.
					_map.SaveCardProperty(_view, _cardDetailsViewModel);

					PrepareReturnToCardDetails();

					// stop the spinner
					_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));

					var fragmentManager = Activity.SupportFragmentManager;
					// pop the current fragment, card details is exposed
					if (fragmentManager.BackStackEntryCount > 0)
					{
						var transaction = fragmentManager.BeginTransaction();
						fragmentManager.PopBackStack();
						transaction.Commit();
						// Invalidating after the pop lets the exposed card details screen rebuild
						// its own options menu.
						Activity.SupportInvalidateOptionsMenu();
					}
						
					_messageService.PublishAsync(new CardSaveMessage(this, CardSaveType.Properties));
					break;
				// The left_nav item is consumed and does nothing here.
				case Resource.Id.left_nav:
					break;
				default:
					return base.OnOptionsItemSelected (item);
			}

			return true;        
		}

		private void EditCardPropertyMenuChanged(EditCardPropertyMenuMessage message)
		{
			// Messages can arrive after detachment, when Activity is null; they are then ignored.
			if (Activity == null)
				return;

			Activity.RunOnUiThread(() =>
			{
				_enableDoneButton = message.MenuOption == MenuOption.Done;
				Activity.SupportInvalidateOptionsMenu();
			});
		}

		public bool OnBackPressed ()
		{
			// Back does not call SaveCardProperty; it only resets the dirty flag and asks card
			// details to reload.
			PrepareReturnToCardDetails ();
			return true;
		}

		private void PrepareReturnToCardDetails()
		{
			// Resetting IsDirty means the next OnResume with this map starts with Done hidden.
			_map.IsDirty = false;
			// Both exits, Done and back, share this step, so they publish the same reload request.
			_messageService.PublishAsync(new ReloadCardDetailsMessage(this));
		}

		readonly CardDetailsViewModel _cardDetailsViewModel;
		View _view;
		bool _enableDoneButton;
	}
}
