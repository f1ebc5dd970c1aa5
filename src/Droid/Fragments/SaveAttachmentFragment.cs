/*
 * Lets the user enter or edit an attachment's description before it is saved, using a
 * SaveAttachmentViewModel. The screen shows the file name, a 91 dp preview and a length-limited
 * text field. The constructor reuses a given attachment only when its Id is nonzero; otherwise it
 * creates one named after the file path. Either way the attachment is linked to the card. Done
 * copies the text into the attachment and runs the view model's Save in the background. The result
 * arrives as a SaveAttachmentMessage: success pops the fragment and requests an attachments
 * reload, and failure shows a toast. While a save runs, back publishes a cancel message and resets
 * the overlays.
 */
using System;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V4.App;
using JalvaLix.Core;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.ViewModels;
using JalvaLix.Core.Utility;
using TinyIoC;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Interfaces;
using JalvaLix.Droid.Utility;

namespace JalvaLix.Droid.Fragments
{
	public class SaveAttachmentFragment : Android.Support.V4.App.Fragment, ViewTreeObserver.IOnGlobalLayoutListener, IOnBackPressedHandler
	{
		public SaveAttachmentFragment(Attachment attachment, Card card, string filePath)
		{
			_card = card;
			_filePath = filePath;
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			var localFileUtility = TinyIoCContainer.Current.Resolve<ILocalFileUtility>();
			// An attachment with Id 0 is treated as new and replaced; for example, a null
			// attachment and a path ending in photo.jpg give a fresh attachment named photo.jpg
			// with an empty description.
			_attachment = attachment != null && attachment.Id != 0
				 ? attachment
				 : new Attachment
				 {
					Description = string.Empty,
					FileName = localFileUtility.GetFileName(_filePath)
				 };
			// The card is dereferenced here, so a null card fails construction.
			_attachment.CardId = _card.Id;
			// New attachments start with Done visible; existing ones keep it hidden until a
			// SaveAttachmentMenuMessage enables it.
			_enableDoneButton = _attachment.Id == 0;
			savingAttachmentInProgress = false;

			// The view model wraps the resolved attachment, whose CardId AttachmentSaveComplete
			// later uses to filter result messages.
			_viewModel = new SaveAttachmentViewModel(_attachment);
		}


		static int LayoutId { get { return Resource.Layout.EditAttachmentDescription; } }

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			HasOptionsMenu = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			_view = inflater.Inflate(LayoutId, container, false);

			var title = _view.FindViewById<TextView>(Resource.Id.Title);
			title.Text = _viewModel.GetTitle();

			_fileNameTextView = _view.FindViewById<TextView>(Resource.Id.FileName);
			if (!string.IsNullOrWhiteSpace(_attachment.FileName)) {
				_fileNameTextView.Text = _attachment.FileName;
				// The listener is added only when there is a name to show; OnGlobalLayout then
				// ellipsizes it once the view has a measured width.
				_fileNameTextView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
			}

			_editText = _view.FindViewById<EditText>(Resource.Id.AttachmentDescriptionEdit);
			_editText.Text = _viewModel.GetDescription(_attachment);

			_attachmentPreview = _view.FindViewById<ImageView>(Resource.Id.AttachmentPreviewImage);
			// 91 dp converted to pixels for the current density; at a density factor of 2 this
			// becomes 182 px, the target size for the sampled bitmaps.
			var imageWidth = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 91f, Activity.Resources.DisplayMetrics);
			var imageHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 91f, Activity.Resources.DisplayMetrics);

			// Image files get a decoded preview of the file itself, falling back to the generic
			// file icon when decoding returns null; other types show the web file icon.
			if(FileUtility.IsImageFileName(_attachment.FileName)) {
				var decodedImage = BitmapUtility.DecodeSampledBitmapFromFilePath(_filePath, imageWidth, imageHeight);
				var bitmapDrawable = new BitmapDrawable(decodedImage ?? BitmapUtility.DecodeSampledBitmapFromResource (Activity.Resources, Resource.Drawable.attachment_file_icon_64x64, imageWidth, imageHeight));
				_attachmentPreview.SetImageDrawable(bitmapDrawable);
			} 
			else {
				var bitmapDrawable = new BitmapDrawable (BitmapUtility.DecodeSampledBitmapFromResource (Activity.Resources, Resource.Drawable.attachment_file_icon_web_64x64, imageWidth, imageHeight));
				_attachmentPreview.SetImageDrawable (bitmapDrawable);
			}

			// Caps the description at the view model's DescriptionMaxLength.
			var inputFilters = new IInputFilter[] { new InputFilterLengthFilter(_viewModel.DescriptionMaxLength) };
			_editText.Hint = "Enter attachment description";
			_editText.ClearComposingText();
			_editText.SetFilters(inputFilters);
			// Each edit is passed to the view model along with the attachment; the text is not
			// copied into the attachment until SaveAttachment.
			_editText.AddTextChangedListener(new TextWatcher((newText) => _viewModel.HandleTextChanged(_attachment, newText.ToString())));

			return _view;
		}

		public void OnGlobalLayout()
		{
			EllipsizeFileName();
		}

		private void EllipsizeFileName() {
			var textPaint = new TextPaint();
			textPaint.TextSize = (float)_fileNameTextView.TextSize;
			textPaint.SetTypeface(_fileNameTextView.Typeface);
			// Available width excludes padding; for example, 600 px measured with 16 px on each
			// side leaves 568 px for the text.
			var displayWidth = _fileNameTextView.MeasuredWidth - _fileNameTextView.PaddingLeft - _fileNameTextView.PaddingRight;
			// Middle truncation keeps both the start of the name and its extension visible; a
			// blank result falls back to the full name.
			var ellipsizedFileName = TextUtils.Ellipsize(_attachment.FileName, textPaint, displayWidth, TextUtils.TruncateAt.Middle);
			_fileNameTextView.Text = string.IsNullOrWhiteSpace(ellipsizedFileName) ? _attachment.FileName : ellipsizedFileName;
		}

		public override void OnResume()
		{
			base.OnResume();
			Activity.Window.ClearFlags(WindowManagerFlags.NotTouchable);

			// Both subscriptions exist only between OnResume and OnPause, so a save result
			// published while paused has no handler here.
			_messageService.Subscribe<SaveAttachmentMenuMessage>(this, MenuStateChanged);
			_messageService.Subscribe<SaveAttachmentMessage>(this, AttachmentSaveComplete);
			KeyboardUtility.ShowKeyboard(_editText);
		}

		public override void OnPause()
		{
			base.OnPause();
			_messageService.Unsubscribe(this);
		}

		public override void OnCreateOptionsMenu (IMenu menu, MenuInflater inflater)
		{
			menu.Clear();
			inflater.Inflate(Resource.Menu.SaveCancelOptions, menu);
		}
        
		public override void OnPrepareOptionsMenu(IMenu menu)
		{
			var doneMenuItem = menu.FindItem(Resource.Id.saveCancelMenuDone);

			// FindItem's result is used directly, so the inflated SaveCancelOptions menu must
			// contain saveCancelMenuDone.
			doneMenuItem.SetVisible(_enableDoneButton);
		}
        
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			base.OnOptionsItemSelected(item);

			switch (item.ItemId) {
			// Home is consumed without any action here.
			case Android.Resource.Id.Home:
				break;
			case Resource.Id.saveCancelMenuDone:
				SaveAttachment();
				break;
			default:
				return base.OnOptionsItemSelected(item);
			}

			return true;        
		}
        
		private void MenuStateChanged(SaveAttachmentMenuMessage message)
		{
			if (Activity == null)
				return;

			Activity.RunOnUiThread(() => {
				// Done is visible only for MenuOption.Done; any other option hides it when the
				// menu is prepared again.
				_enableDoneButton = message.MenuOption == MenuOption.Done;
				Activity.SupportInvalidateOptionsMenu();
			});
		}

		void SaveAttachment() {
			_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Start));

			KeyboardUtility.HideKeyboard(_editText);

			// The typed description reaches the attachment only at save time.
			_attachment.Description = _editText.Text;

			// Set before the background save starts, so a back press during the save cancels the
			// transfer.
			savingAttachmentInProgress = true;
			var progressReporter = new FileProgressReporter (true);
			// The save runs in the background; its outcome reaches this fragment only through a
			// SaveAttachmentMessage.
			TaskUtility.RunAsync(async () => {
				await _viewModel.Save(_attachment, _card, _filePath, JalvaLixApp.UserContext, progressReporter);
			});
		}

		private void AttachmentSaveComplete (SaveAttachmentMessage message)
		{
			if (Activity == null)
				return;
			
			// Results for a different card are ignored.
			if (message.CardId != _viewModel.Attachment.CardId)
				return;

			savingAttachmentInProgress = false;
			Activity.RunOnUiThread(() => {
				switch (message.ResponseType) 
				{
				case SaveResponseType.Succeeded:
				case SaveResponseType.OfflineSucceeded:
					// Passing false keeps Done from being re-enabled because the screen is
					// leaving.
					ClearTouchableAndOverlays(false);

					var fragmentManager = Activity.SupportFragmentManager;
					if (fragmentManager.BackStackEntryCount > 0) {
						var transaction = fragmentManager.BeginTransaction ();
						fragmentManager.PopBackStack();
						transaction.Commit();
					}

					_messageService.Publish(new ReloadCardAttachmentsMessage(this));
					break;
				case SaveResponseType.Failed:
					// The default argument re-enables Done, so the user can retry after the toast.
					ClearTouchableAndOverlays();
					Toast.MakeText(Activity, StringUtility.FormatSafely("An error occurred while saving attachment. {0}", message.ResponseText), ToastLength.Long).Show();
					break;
				}
			});
		}

		public void HandleDirtyOnClose(Action positiveAction = null)
		{
			if (Activity == null)
				return;

			// Every confirmed close publishes an attachments reload first and then runs the
			// caller's action if one was given.
			var positiveActionComposite = new Action(() =>
			{
				_messageService.Publish(new ReloadCardAttachmentsMessage(this));
				if(positiveAction != null)
					positiveAction();
			});

			if(_editText == null)
				positiveActionComposite();

			// The view model receives the current text (empty if the view was never created), an
			// action that shows the unsaved-changes alert, and the composite; the alert's cancel
			// callback does nothing.
			_viewModel.ShowCardDirtyMessage (_attachment, _editText != null ? _editText.Text : string.Empty, new Action (delegate {
				AlertUtility.ShowUnsavedChangesAlert (new WeakReference<Android.App.Activity> (Activity), positiveActionComposite, () => {
				});
			}), positiveActionComposite);
		}

		public bool OnBackPressed ()
		{
			// During a save, back cancels the transfer and restores the screen, then returns
			// false; otherwise it returns true.
			if (savingAttachmentInProgress) {
				savingAttachmentInProgress = false;
				_messageService.Publish(new CancelFileTransferMessage(this));
				ClearTouchableAndOverlays();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clearing the window flag is posted to the UI thread, while the overlay stop messages are
		/// published from the calling thread.
		/// </summary>
		private void ClearTouchableAndOverlays(bool enableSaveButton = true) {
			if (Activity == null)
				return;
			
			Activity.RunOnUiThread (() => {
				Activity.Window.ClearFlags(WindowManagerFlags.NotTouchable);
			});
			_messageService.Publish(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
			_messageService.Publish(new ProgressOverlayMessage<ProgressOverlayState>(this, ProgressOverlayState.Stop));
			if (enableSaveButton)
			{
				// Re-enables Done through the same message that MenuStateChanged handles.
				_messageService.Publish(new SaveAttachmentMenuMessage(this, MenuOption.Done));
			}
		}

		readonly SaveAttachmentViewModel _viewModel;
		readonly string _filePath;
		readonly Card _card;
		readonly Attachment _attachment;

		View _view;
		EditText _editText;
		TextView _fileNameTextView;
		bool _enableDoneButton;
		ImageView _attachmentPreview;

		readonly IMessageService _messageService;
		/// <summary>
		/// True from SaveAttachment until a matching result arrives or back cancels; OnBackPressed
		/// reads it.
		/// </summary>
		bool savingAttachmentInProgress;
	}
}
