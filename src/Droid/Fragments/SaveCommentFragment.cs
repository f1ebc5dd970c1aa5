/*
 * Edits or creates a card comment and saves it in the background, then reacts to the save result
 * sent over the message bus. Each text change publishes a SaveCommentMenuMessage. While resumed,
 * the fragment subscribes to that message itself and shows or hides the Done menu item. Tapping
 * Done blocks window touches, hides Done and runs the view model's Save. A SaveCommentMessage for
 * this card then either pops the back stack and requests a comment reload, or shows a toast and
 * re-enables Done for a retry.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Text;

using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using TinyIoC;
using JalvaLix.Droid.Utility;
using StringUtility = JalvaLix.Core.Utility.StringUtility;

namespace JalvaLix.Droid.Fragments
{
	public class SaveCommentFragment : Android.Support.V4.App.Fragment
	{
		View view;
		readonly SaveCommentViewModel viewModel;
		bool _enableDoneButton;
		readonly IMessageService _messageService;
		EditText editText;

		public SaveCommentFragment(long boardId, long cardId)
			:this()
		{
			viewModel = new SaveCommentViewModel(boardId, cardId);
		}

		public SaveCommentFragment(Core.Domain.Comment comment)
			:this()
		{
			viewModel = new SaveCommentViewModel(comment);
		}

		/// <summary>
		/// Both public constructors chain here, so the message service is resolved from the TinyIoC
		/// container before the view model is assigned.
		/// </summary>
		SaveCommentFragment()
		{
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
		}

		static int LayoutId
		{
			get { return Resource.Layout.Edit_Comment_Layout; }
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			HasOptionsMenu = true;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			view = inflater.Inflate (LayoutId, container, false);

			var title = view.FindViewById<TextView>(Resource.Id.editHeaderTitle);
			title.Text = viewModel.SaveTitle;

			editText = view.FindViewById<EditText> (Resource.Id.editText);

			editText.Text = viewModel.Text;

			IInputFilter[] filters = new IInputFilter[1];
			// Caps the typed length at the view model's MaxLength; Math.Min against Int32.MaxValue
			// leaves that value unchanged.
			filters [0] = new InputFilterLengthFilter(Math.Min(viewModel.MaxLength, Int32.MaxValue));

			editText.Hint = SaveCommentViewModel.PlaceholderHint;
			editText.ClearComposingText();
			editText.SetFilters(filters);
            editText.AddTextChangedListener(new TextWatcher(newText =>
            {
			// Done is offered only when the text differs from the view model's text and also
			// passes IsValid. The message reaches MenuStateChanged only while subscribed, between
			// OnResume and OnPause.
			_messageService.PublishAsync(viewModel.HasTextChanged(newText.ToString()) && viewModel.IsValid(newText.ToString())
                    ? new SaveCommentMenuMessage(this, MenuOption.Done)
                    : new SaveCommentMenuMessage(this, MenuOption.None));
            }));									

			return view;
		}

		public override void OnResume()
		{
			base.OnResume();
			// Clears the NotTouchable flag that the save action sets, so the screen accepts
			// touches again on resume.
			Activity.Window.ClearFlags(WindowManagerFlags.NotTouchable);
			_messageService.Subscribe<SaveCommentMenuMessage>(this, MenuStateChanged);
			_messageService.Subscribe<SaveCommentMessage>(this, CommentSaveComplete);
            KeyboardUtility.ShowKeyboard(editText);
		}

		public override void OnPause()
		{
			base.OnPause ();
			// One Unsubscribe call drops both subscriptions made in OnResume, so menu and save
			// messages published while paused are not handled.
			_messageService.Unsubscribe (this);
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			menu.Clear();
			inflater.Inflate(Resource.Menu.actionbar_save_comment, menu);			
		}

		public override void OnPrepareOptionsMenu(IMenu menu)
		{
			var menuItem = menu.FindItem(Resource.Id.editMenuSaveComment);

            // The item is looked up by id and may be absent from the menu, so visibility is set
            // only when it is found.
            if (menuItem != null)
                menuItem.SetVisible(_enableDoneButton);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			base.OnOptionsItemSelected(item);

			var id = item.ItemId;

			switch (id)
			{
				case Android.Resource.Id.Home:
					break;
				case Resource.Id.editMenuSaveComment:
                    // Blocks touches on the whole window while the save runs. The text is read
                    // before the keyboard is hidden and Done is withdrawn.
                    Activity.Window.AddFlags(WindowManagerFlags.NotTouchable);
					var commentText = editText.Text;
					KeyboardUtility.HideKeyboard(editText);
					_messageService.PublishAsync(new SaveCommentMenuMessage(this, MenuOption.None));

					// The closure captures the text read on the UI thread, so the background save
					// does not touch the EditText. TaskUtility.RunAsync is given no error handler.
					Func<Task> save = async () => await viewModel.Save(commentText, JalvaLixApp.UserContext);

					TaskUtility.RunAsync(save, null);
					
					break;

				default:
					return base.OnOptionsItemSelected(item);
			}
			return true;
		}

		void CommentSaveComplete(SaveCommentMessage message)
		{
			if (Activity == null)
				return;

			// Save results for other cards are ignored, so only a message whose CardId matches the
			// view model's card closes this screen.
			if (message.CardId != viewModel.CardId)
				return;

			Activity.RunOnUiThread(() =>
				{									
					_messageService.PublishAsync(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
					switch (message.ResponseType)
					{
						case Core.Domain.SaveResponseType.Succeeded:
                        case Core.Domain.SaveResponseType.OfflineSucceeded:
							var manager = Activity.SupportFragmentManager;
							// Pops only when the back stack has entries; otherwise it still
							// publishes the reload.
							if (manager.BackStackEntryCount > 0)
							{
								var fragmentTransaction = manager.BeginTransaction();
								manager.PopBackStack();
								fragmentTransaction.Commit();
							}

							_messageService.PublishAsync(new ReloadCardCommentsMessage(this));
							break;
						case Core.Domain.SaveResponseType.Failed:
						case Core.Domain.SaveResponseType.CardNotFound:
							Toast.MakeText (Activity, StringUtility.FormatSafely ("An error occurred while saving comment. {0}", message.ResponseText), ToastLength.Long).Show ();
							// Re-enables Done so the user can retry after a failed or
							// card-not-found save.
							_messageService.PublishAsync(new SaveCommentMenuMessage(this, MenuOption.Done));
							break;
					}				
				});
		}

		void MenuStateChanged(SaveCommentMenuMessage message)
		{
			if(Activity == null) return;
			Activity.RunOnUiThread(() =>
				{
					_enableDoneButton = message.MenuOption == MenuOption.Done;
					Activity.SupportInvalidateOptionsMenu ();
				});
		}		
	
		/// <summary>
		/// With no view created yet, it reloads comments and closes at once. Modified, valid text
		/// brings up the unsaved-changes alert, which runs the reload-and-close action on one
		/// choice and nothing on the other. Otherwise it only closes, without a reload.
		/// </summary>
		public void HandleDirtyOnClose(Action closeAction = null)
		{
			if (Activity == null) return;

			Action handleUnsavedChanges = () =>
				{	
					_messageService.PublishAsync(new ReloadCardCommentsMessage(this));

					if (closeAction != null)
						closeAction();
				};

			if (editText == null)
			{
				handleUnsavedChanges();
				return;
			}

			if (viewModel.IsModifiedAndValid(editText.Text))
			{				
				AlertUtility.ShowUnsavedChangesAlert(new System.WeakReference<Activity>(Activity), handleUnsavedChanges, () => { });				
			}
			else if (closeAction != null)
			{
				closeAction();
			}
		}
	}
}
