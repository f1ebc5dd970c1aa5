/*
 * Hosts the editor for one card property while a new card is being created. The CardPropertyMap
 * builds the editor view, and its values are saved into the AddCardViewModel. While the fragment
 * is resumed, EditCardPropertyMenuMessage toggles a single Done action. Pausing unsubscribes and
 * lets the map detach its editor. Tapping Done shows the loading overlay, hides the keyboard and
 * saves into the view model. It then pops this fragment off the back stack and publishes a
 * CardSaveMessage asynchronously.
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
using JalvaLix.Core.Utility;
using JalvaLix.Droid.Application;
using JalvaLix.Droid.Utility;
using TinyIoC;
using JalvaLix.Core.ApplicationServices;

namespace JalvaLix.Droid.Fragments
{
	public class AddCardEditCardPropertyFragment : EditCardPropertyFragmentBase
	{
		public AddCardEditCardPropertyFragment(CardPropertyMap map, AddCardViewModel addCardViewModel) : base(map)
		{
			_addCardViewModel = addCardViewModel;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Required so the host activity calls OnCreateOptionsMenu and OnPrepareOptionsMenu for
			// this fragment.
			HasOptionsMenu = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Activity.Title = "Back";
			// The map is mandatory here; failing early with a descriptive message is clearer than
			// a null dereference at InflateEditor.
			if (_map == null)
			{
				throw new NullReferenceException(StringUtility.FormatSafely("{0} cannot be null when adding a card.", typeof(CardPropertyMap).ToString()));
			}

			// The inflater must be set on the map before InflateEditor builds the
			// property-specific editor view.
			_map.LayoutInflater = inflater;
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

			// Clears the NotTouchable window flag in case it is set, so the screen accepts touches
			// while this editor is shown.
			Activity.Window.ClearFlags(WindowManagerFlags.NotTouchable);
			// Subscribed without a proxy, so the handler posts to the UI thread itself; the
			// subscription lasts until OnPause.
			_messageService.Subscribe<EditCardPropertyMenuMessage>(this, EditCardPropertyMenuChanged);

			// Only single-text editors get the keyboard raised automatically.
			if (_map is SingleTextCardPropertyMap)
			{
				var map = _map as SingleTextCardPropertyMap;
				map.ShowKeyboard();
			}
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			_menu = menu;
			// Clearing first leaves Done as the only item in the menu passed in.
			_menu.Clear();
			_menu.Add(0, Resource.Id.saveCancelMenuDone, 0, Resource.String.saveCancelMenuDone).SetShowAsAction(ShowAsAction.Always);
		}

		public override void OnPrepareOptionsMenu(IMenu menu)
		{
			base.OnPrepareOptionsMenu(menu);

			// Reads the menu stored in OnCreateOptionsMenu; Done starts hidden because
			// _enableDoneButton is false until a Done message arrives.
			var doneMenuItem = _menu.FindItem(Resource.Id.saveCancelMenuDone);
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
					_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));

					KeyboardUtility.HideKeyboard(View);

					// The save is a direct call, so the spinner started above covers only its
					// duration before the stop message.
					_map.SaveCardProperty(_view, _addCardViewModel);

					// stop the spinner
					_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));

					var fragmentManager = Activity.SupportFragmentManager;
					// pop the current fragment off the navigation stack
					if (fragmentManager.BackStackEntryCount > 0)
					{
						var transaction = fragmentManager.BeginTransaction();
						fragmentManager.PopBackStack();
						transaction.Commit();
					}
						
					// Published after the back stack pop, so listeners learn that the card's
					// properties were saved.
					_messageService.PublishAsync(new CardSaveMessage(this, CardSaveType.Properties));
					break;
				default:
					return base.OnOptionsItemSelected (item);
			}

			return true;        
		}


		private void EditCardPropertyMenuChanged(EditCardPropertyMenuMessage message)
		{
			// Messages can arrive after the fragment is detached, when Activity is null; they are
			// then dropped.
			if (Activity == null)
				return;

			Activity.RunOnUiThread(() =>
			{
				// Done becomes visible only for MenuOption.Done; any other option hides it when
				// the menu is prepared again.
				_enableDoneButton = message.MenuOption == MenuOption.Done;
				Activity.SupportInvalidateOptionsMenu();
			});
		}

		readonly AddCardViewModel _addCardViewModel;
		IMenu _menu;
		View _view;
		/// <summary>
		/// Starts false, so Done stays hidden until an EditCardPropertyMenuMessage enables it.
		/// </summary>
		bool _enableDoneButton;
	}
}
