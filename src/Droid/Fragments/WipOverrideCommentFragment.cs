/*
 * Collects a WIP override comment and then continues the pending card save in one of three ways,
 * chosen by CardSaveType. Text changes enable Done only for non-blank text, through a
 * WipOverrideMenuMessage that the fragment handles while resumed. Done stores the comment on the
 * card view model. Depending on the save type, it then adds the card, saves card details, or
 * returns the comment to the calling activity as a result. Add and update failures show a toast
 * and re-enable Done. Only the save type survives recreation, through the saved instance state.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using ServiceStack;
using ServiceStack.Text;
using TinyIoC;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Utility;
using StringUtility = JalvaLix.Core.Utility.StringUtility;

namespace JalvaLix.Droid.Fragments
{
    public class WipOverrideCommentFragment : Android.Support.V4.App.Fragment, IOnBackPressedHandler
    {
        IMessageService _messageService;
        readonly ICardPropertyViewModel _viewModel;

        private IMenu _menu;
        private bool _enableDoneButton;
        private EditText _wipOverrideEditText;
        private TextView _wipOverrideTextView;
        /// <summary>
        /// The only field written to the instance-state bundle (as JSON in OnSaveInstanceState) and
        /// read back in Initialize.
        /// </summary>
        private CardSaveType _cardSaveType;

        /// <summary>
        /// A fragment built with this constructor has a null view model and the default save type
        /// until Initialize restores the type from saved state.
        /// </summary>
        public WipOverrideCommentFragment()
        {
            _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
        }

        public WipOverrideCommentFragment(CardSaveType cardSaveType) : this()
        {
            _cardSaveType = cardSaveType;
        }

        public WipOverrideCommentFragment(ICardPropertyViewModel viewModel, CardSaveType cardSaveType) : this(cardSaveType)
        {            
            _viewModel = viewModel;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Runs before the views are built, so a save type restored from a recreated fragment
            // replaces the constructor's value.
            Initialize(savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.Edit_Comment_Layout, container, false);

            _wipOverrideTextView = view.FindViewById<TextView>(Resource.Id.editHeaderTitle);
            _wipOverrideTextView.Text = "WIP REASON";
            var textWatcher = new TextWatcher(newText =>
            {
                // Whitespace-only text counts as empty, so it never enables Done.
                _enableDoneButton = !string.IsNullOrWhiteSpace(newText.ToString());
                // Sets the flag directly and also publishes it. MenuStateChanged sets the same
                // flag and then invalidates the menu so the change shows.
                _messageService.Publish(new WipOverrideMenuMessage(this, _enableDoneButton ? MenuOption.Done : MenuOption.None));
            });

            // Comments are limited to 255 characters; the Math.Min call always yields 255.
            var filters = new List<IInputFilter> { new InputFilterLengthFilter(Math.Min(255, int.MaxValue)) };

            _wipOverrideEditText = view.FindViewById<EditText>(Resource.Id.editText);
            _wipOverrideEditText.Hint = "Enter a WIP override comment to continue";
            _wipOverrideEditText.SetFilters(filters.ToArray());
            _wipOverrideEditText.AddTextChangedListener(textWatcher);

            return view;
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Stored as a JSON string under "cardSaveType", the same key Initialize reads with
            // FromJson.
            outState.PutString("cardSaveType", ObjectSerializer.ToJsonOrEmptyString(_cardSaveType));

            base.OnSaveInstanceState(outState);
        }

        public override void OnResume()
        {
            // All three subscriptions use this fragment as the subscriber, so the single
            // Unsubscribe in OnPause removes them together.
            _messageService.Subscribe<WipOverrideMenuMessage>(this, MenuStateChanged);
            _messageService.Subscribe<CardAddErrorMessage>(this, OnCardAddError);
            _messageService.Subscribe<CardUpdateErrorMessage>(this, OnCardUpdateError);

            base.OnResume();
            KeyboardUtility.ShowKeyboard(_wipOverrideEditText);
            TrackingHelper.Track(TrackingEvents.WipOverrideComment, JalvaLixApp.UserContext);            
        }

        public override void OnPause()
        {
            _messageService.Unsubscribe(this);
            base.OnPause();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            _menu = menu;
            _menu.Clear();

            // A string resource id serves as both the item id and its title. OnPrepareOptionsMenu
            // and OnOptionsItemSelected therefore match on Resource.String.editMenuSaveComment.
            _menu.Add(0, Resource.String.editMenuSaveComment, 0, Resource.String.editMenuSaveComment).SetShowAsAction(ShowAsAction.Always);
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            // Looks the item up in the menu kept from OnCreateOptionsMenu rather than in the
            // parameter.
            var selectMenuItem = _menu.FindItem(Resource.String.editMenuSaveComment);

            if (selectMenuItem != null)
                selectMenuItem.SetVisible(_enableDoneButton);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            base.OnOptionsItemSelected(item);

            switch (item.ItemId)
            {
                case Resource.String.editMenuSaveComment:
					TrackingHelper.Track(TrackingEvents.WipOverrideCommentAdded, JalvaLixApp.UserContext);
                    KeyboardUtility.HideKeyboard(View);
                    // The comment is copied onto the card only when a view model was supplied. The
                    // Board path instead passes the text back through the intent.
                    if (_viewModel != null)
                    {
                        _viewModel.Card.UserWipOverrideComment = _wipOverrideEditText.Text;
                    }

                    switch (_cardSaveType)
                    {
                        // AddCard and UpdateCard cast the view model to AddCardViewModel and
                        // CardDetailsViewModel respectively, so the type passed in must match the
                        // save type.
                        case CardSaveType.Add:
                            AddCard();
                            break;
                        case CardSaveType.Details:
                            UpdateCard();
                            break;
                        // Hands the comment back to the calling activity as the "wipComment" extra
                        // with Result.Ok, then finishes that activity.
                        case CardSaveType.Board:
                            {
                                var intent = new Intent();
                                    intent.PutExtra("wipComment", _wipOverrideEditText.Text);
                                    Activity.SetResult(Result.Ok, intent);
                                Activity.Finish();
                            }                            
                            break;
                        default:
                            // Any save type other than Add, Details or Board throws here.
                            throw new NotSupportedException(StringUtility.Format("Card save type {0} not supported for WIP override comment.", _cardSaveType));
                    }                    

                    break;
                // Home only records the cancel event and reports the item as handled.
                case Android.Resource.Id.Home:
					TrackingHelper.Track(TrackingEvents.WipOverrideCommentCanceled, JalvaLixApp.UserContext);                    
                    break;
                default:
                    return base.OnOptionsItemSelected(item);
            }
            return true;
        }

		/// <summary>
		/// Records the cancel event and returns true to the caller of the back-press handler.
		/// </summary>
		public bool OnBackPressed()
		{			
			TrackingHelper.Track(TrackingEvents.WipOverrideCommentCanceled, JalvaLixApp.UserContext);
			return true;
		}

		private void Initialize(Bundle savedInstanceState)
        {
            // With no saved state (a first creation), the constructor's save type is kept.
            if (savedInstanceState != null)
                _cardSaveType = savedInstanceState.GetString("cardSaveType").FromJson<CardSaveType>();
        }

        private void MenuStateChanged(WipOverrideMenuMessage message)
        {
            if (Activity == null)
                return;

            Activity.RunOnUiThread(() =>
            {
                _enableDoneButton = message.MenuOption == MenuOption.Done;
                Activity.SupportInvalidateOptionsMenu();
            });
        }

        private void AddCard()
        {
            Func<System.Threading.Tasks.Task> action = async () => await ((AddCardViewModel)_viewModel).AddCard();
            // Failures are routed straight to the same handler that CardAddErrorMessage
            // subscribers use, without going through the message bus.
            Action<Exception> onError = ex =>
            {
                var message = new CardAddErrorMessage(this, ex.Message);
                OnCardAddError(message);
            };
            TaskUtility.RunAsync(action, onError);
        }

        private void UpdateCard()
        {
            Func<System.Threading.Tasks.Task> action = async () => await ((CardDetailsViewModel) _viewModel).Save();
            Action<Exception> onError = ex =>
            {
                var message = new CardUpdateErrorMessage(this, ex.Message);
                OnCardUpdateError(message);
            };
            TaskUtility.RunAsync(action, onError);
        }

        private void OnCardAddError(CardAddErrorMessage message)
        {
            if (Activity == null)
                return;

            Activity.RunOnUiThread(() =>
            {                
				_messageService.PublishAsync(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
                Android.Widget.Toast.MakeText(Activity, StringUtility.FormatSafely("An error occurred while adding a Card. {0}", message.MessageText), Android.Widget.ToastLength.Long).Show();
				// Re-enables Done so the comment can be submitted again.
				_messageService.PublishAsync(new WipOverrideMenuMessage(this, MenuOption.Done));
            });
        }

        private void OnCardUpdateError(CardUpdateErrorMessage message)
        {
            if (Activity == null)
                return;

            Activity.RunOnUiThread(() =>
            {
                // The update-error path also clears the window's NotTouchable flag; the add-error
                // path does not.
                Activity.Window.ClearFlags(WindowManagerFlags.NotTouchable);
				_messageService.PublishAsync(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
				Android.Widget.Toast.MakeText(Activity, StringUtility.FormatSafely("An error occurred while updating the Card. {0}", message.MessageText), Android.Widget.ToastLength.Long).Show();
				_messageService.PublishAsync(new WipOverrideMenuMessage(this, MenuOption.Done));
            });
        }
    }
}
