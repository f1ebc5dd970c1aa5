/*
 * Shows a card's attachments as a list tab and drives adding, editing, deleting and opening them.
 * OnCreateView builds the view model and adapter. OnResume subscribes to the message service,
 * connectivity and sync events, and OnPause drops them again. Loading runs from the view model's
 * Initialize through the loaded message into DisplayCardAttachments, with _attachmentsLoaded
 * choosing between the loading state and the loaded state. Adding a file checks permissions, shows
 * a dialog, starts a picker or the camera, then resolves, validates and hands the file to
 * SaveAttachmentFragment. Opening a file downloads it first and launches a viewer when the
 * fetch-complete message arrives, while the window's NotTouchable flag and the overlays are reset
 * by ClearTouchableAndOverlays.
 */
using JalvaLix.Core;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Fragments.Dialog;
using JalvaLix.Droid.Utility;
using ServiceStack.Text;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using JalvaLix.Droid.Application;
using System.Threading.Tasks;
using Android.Support.V7.App;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using System;
using System.Linq;
using Android.Support.V4.Content;
using JalvaLix.Droid.Activities.Mocks;
using JalvaLix.Core.Models;
using AlertDialog = Android.App.AlertDialog;
using Android.Database;
using Xamarin.Media;
using Provider = Android.Provider;
using Android.Support.V13.App;
using File = Java.IO.File;
using Uri = Android.Net.Uri;
using Android.Content.PM;
using TinyIoC;

namespace JalvaLix.Droid.Fragments
{
	/// <summary>
	/// Acts as a card details tab and also as the click, scroll, back-press and permission-result
	/// listener for its own list and dialogs.
	/// </summary>
	public class CardAttachmentsFragment
		: CardDetailsFragmentBase,
		AbsListView.IOnScrollListener,
		Android.Views.View.IOnClickListener,
		Core.Interfaces.IOnBackPressedHandler,
		FragmentCompat.IOnRequestPermissionsResultCallback
	{
		/// <summary>
		/// Request code for the file picker. OnActivityResult uses it to tell this result apart
		/// from the camera result.
		/// </summary>
		private const int SelectFileRequestCode = 0;
		/// <summary>
		/// Request code for the camera and for the mock image activity. Both results go through
		/// ImageCaptureResult.
		/// </summary>
		private const int CameraRequestCode = 1;
		/// <summary>
		/// Only OnRequestPermissionsResult checks this code, so sharing the value 0 with
		/// SelectFileRequestCode cannot mix up the two callbacks.
		/// </summary>
		private const int AttachmentPermissionsRequestCode = 0;

		private Android.Views.View _view;
		private LinearLayout _attachmentsLayout;
		private TextView _noAttachmentsTextView;
		private CardAttachmentsAdapter _adapter;
		private ListView _listView;
		private AttachmentsViewModel _viewModel;
		private readonly ILocalFileUtility _localFileUtility;
		/// <summary>
		/// Set to false on resume and on reload, and set to true only after a successful loaded
		/// message. OnUserVisible calls Initialize only while it is false, and
		/// DisplayCardAttachments picks its layout from it.
		/// </summary>
		private bool _attachmentsLoaded;
		/// <summary>
		/// Set to true when a row tap starts a download. It is cleared on completion, failure,
		/// exception or back press, and OnBackPressed reads it to decide whether to cancel the
		/// transfer.
		/// </summary>
		private bool _openingAttachmentInProgress;
		/// <summary>
		/// Captured in OnPrepareOptionsMenu. It stays null until the menu is prepared, or when the
		/// menu has no such item, so every use checks it first.
		/// </summary>
		private IMenuItem _newAttachmentAction;
		/// <summary>
		/// Backs BadgeCount. It is seeded from the card in OnCreateView and replaced by matching
		/// count messages.
		/// </summary>
		private int attachmentCount;
		/// <summary>
		/// Supplied by the constructor. After the fragment is recreated, InitializeViewModel
		/// reloads this and _board from UserContext.
		/// </summary>
		private Card _card;
		private Board _board;
		private static readonly ILog log = LogManager.GetLogger(typeof( CardAttachmentsFragment ));

		/// <summary>
		/// The parameterless constructor is the one the platform can use when it recreates the
		/// fragment. In that case the card and board are read back from UserContext instead.
		/// </summary>
		public CardAttachmentsFragment()
		{
			this._localFileUtility = TinyIoCContainer.Current.Resolve<ILocalFileUtility>();
			this._openingAttachmentInProgress = false;
		}

		public CardAttachmentsFragment( Card card, Board board )
			: this()
		{
			this._card = card;
			this._board = board;
		}

		public override string Title
		{
			get { return "Attachments"; }
		}

		public override int TabIconResourceId
		{
			get { return Resource.Drawable.icon_attachment; }
		}

		public override int BadgeCount
		{
			get { return this.attachmentCount; }
		}

		/// <summary>
		/// Mirrors the view model's CanSave. It shows or hides the new-attachment action and
		/// controls whether the empty-state text can be tapped.
		/// </summary>
		bool CanSaveAttachment
		{
			get { return this._viewModel.CanSave; }
		}

		/// <summary>
		/// Builds the view model before inflating, because the empty-state text and the first
		/// adapter fill both read from it.
		/// </summary>
		public override Android.Views.View OnCreateView( LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState )
		{
			this.InitializeViewModel( savedInstanceState );
			this.HasOptionsMenu = true;

			this._view = inflater.Inflate( Resource.Layout.CardAttachments, container, false );
			this._attachmentsLayout = this._view.FindViewById<LinearLayout>( Resource.Id.CardAttachments_Layout );
			this._noAttachmentsTextView = this._view.FindViewById<TextView>( Resource.Id.CardAttachments_NoAttachments );
			this._noAttachmentsTextView.Text = this._viewModel.NoAttachmentsMessage;

			this._attachmentsLayout.SetBackgroundColor( ColorUtility.GetColor( Activity, Resource.Color.attachmentBackground ) );
			// The empty-state text starts visible. DisplayCardAttachments hides or shows it once a
			// load result is known.
			this._noAttachmentsTextView.Visibility = ViewStates.Visible;

			// The adapter is given this fragment, so row and edit-icon clicks come back to
			// OnClick.
			this._adapter = new CardAttachmentsAdapter( this.Activity, this );
			this._listView = this._view.FindViewById<ListView>( Resource.Id.CardAttachments_List );
			this._listView.Adapter = this._adapter;
			this._listView.SetOnScrollListener( this );

			( ( CardAttachmentsAdapter )this._listView.Adapter ).UpdateDataSet( this._viewModel.Attachments ?? new List<AttachmentViewModel>(), this._viewModel.CanSave );

			// The badge starts from the card's stored count, before any count message arrives.
			this.attachmentCount = this._viewModel.Card.AttachmentsCount;

			return this._view;
		}

		/// <summary>
		/// Subscriptions are renewed on every resume and removed in OnPause, so messages are only
		/// handled while the fragment is resumed.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();

			//MessageService Subscriptions
			this._messageService.Subscribe<CardAttachmentsLoadedMessage>( this, LoadCardAttachmentsComplete );
			this._messageService.Subscribe<EditAttachmentMessage>( this, EditAttachmentTapped );
			this._messageService.Subscribe<DeleteAttachmentTappedMessage>( this, DeleteAttachmentTapped );
			this._messageService.Subscribe<AddFileAttachmentMessage>( this, AddFileAttachmentTapped );
			this._messageService.Subscribe<AddCameraAttachmentMessage>( this, AddCameraAttachmentTapped );
			this._messageService.Subscribe<DeleteAttachmentMessage>( this, DeleteAttachmentComplete );
			this._messageService.Subscribe<ReloadCardAttachmentsMessage>( this, ReloadCardAttachments );
			this._messageService.Subscribe<FetchAttachmentCompletedMessage>( this, OnFetchAttachmentComplete );
			this._messageService.Subscribe<FetchAttachmentFailedMessage>( this, OnFetchAttachmentFailed );
			this._messageService.Subscribe<AttachmentsCountMessage>( this, OnAttachmentsCountChanged );

			// Resetting the flag makes the next visible resume load again. A visible tab calls
			// Initialize right away, and a hidden tab only shows the not-loaded layout.
			this._attachmentsLoaded = false;
			this._reachabilityManager.ConnectionChanged += HandleConnectionChanged;
			this.RegisterEvents();

			if ( this.UserVisibleHint )
			{
				this.OnUserVisible();
			}
			else
			{
				this.DisplayCardAttachments();
			}
		}

		public override void OnPause()
		{
			base.OnPause();

			// Removes every subscription this fragment registered in OnResume in one call.
			this._messageService.Unsubscribe( this );
			this._reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
			this.UnRegisterEvents();
		}

		/// <summary>
		/// The card and board go into the shared UserContext, not the bundle. InitializeViewModel
		/// reads them back whenever it gets a non-null bundle.
		/// </summary>
		public override void OnSaveInstanceState( Bundle outState )
		{
			outState.PutBoolean( "bundleSaved", true );

			JalvaLixApp.UserContext.Card = this._card;
			JalvaLixApp.UserContext.Board = this._board;

			base.OnSaveInstanceState( outState );
		}

		public override void OnCreateOptionsMenu( IMenu menu, MenuInflater inflater )
		{
			base.OnCreateOptionsMenu( menu, inflater );

			// Clearing first leaves only the CardDetailsOptions items, whatever the base call
			// added before.
			menu.Clear();
			this.Activity.MenuInflater.Inflate( Resource.Menu.CardDetailsOptions, menu );
		}

		public override void OnPrepareOptionsMenu( IMenu menu )
		{
			base.OnPrepareOptionsMenu( menu );

			// The action and the empty-state tap both follow CanSave. When saving is not allowed,
			// the action is disabled and hidden.
			this._newAttachmentAction = menu.FindItem( Resource.Id.Menu_Action_NewAttachment );

			if ( this._newAttachmentAction != null )
			{
				this._newAttachmentAction.SetEnabled( this.CanSaveAttachment ).SetVisible( this.CanSaveAttachment );
			}

			this.ToggleNoAttachmentsTappable( CanSaveAttachment );
		}

		public override bool OnOptionsItemSelected( IMenuItem item )
		{
			// The base result is returned unchanged, even when the new-attachment item was handled
			// here.
			var baseOptions = base.OnOptionsItemSelected( item );

			switch ( item.ItemId )
			{
				case Resource.Id.Menu_Action_NewAttachment:
					this.AddNewAttachment();
					break;
			}

			return baseOptions;
		}

		/// <summary>
		/// A cancelled picker or camera returns before the code reads data, which may be null then.
		/// </summary>
		public override void OnActivityResult( int requestCode, int resultCode, Intent data )
		{
			if ( resultCode == ( int )Android.App.Result.Canceled )
				return;

			switch ( requestCode )
			{
				case SelectFileRequestCode:
					this.AddAttachmentResult( data );
					break;
				case CameraRequestCode:
					this.ImageCaptureResult( data );
					break;
			}
		}

		/// <summary>
		/// Empty scroll callbacks. They exist only because the interface requires them.
		/// </summary>
		public void OnScroll( AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount ) { }

		public void OnScrollStateChanged( AbsListView view, ScrollState scrollState ) { }

		/// <summary>
		/// Edit-icon views carry the attachment id under the cardAttachmentEditIcon tag key. Row
		/// views carry it under cardAttachmentCardId.
		/// </summary>
		public void OnClick( Android.Views.View v )
		{
			switch ( v.Id )
			{
				case Resource.Id.cardAttachmentEditIcon:
					if ( this._viewModel == null )
						return;
					else
					{
						// The row's edit icon carries the attachment id as a boxed long under
						// its own id key. Unboxing fails if that tag is missing or has a different
						// type.
						var attachmentId = ( long )v.GetTag( Resource.Id.cardAttachmentEditIcon );
						// SingleOrDefault gives null when no attachment has the id. It throws if
						// two attachments share the id.
						var viewModel = this._viewModel.Attachments.SingleOrDefault( c => c.Attachment.Id == attachmentId );
						if ( viewModel != null && viewModel.Attachment != null && this.Activity != null )
						{
							var editFragment = new EditAttachmentDialogFragment( viewModel.Attachment );
							editFragment.Show( this.Activity.SupportFragmentManager, "EditAttachmentDialogFragment" );
						}
					}
					break;

				// Any view other than the edit icon is treated as a row tap, and its id is
				// read from the row's tag.
				default:
					// The open event is tracked before any check, so it also counts taps that then
					// fail.
					TrackingHelper.Track( TrackingEvents.OpenAttachment, JalvaLixApp.UserContext );
					if ( this._viewModel == null )
						return;

					// Opening needs local storage, because the file is downloaded before it is
					// shown.
					if ( !this._viewModel.CanStore() )
					{
						this.DisplayErrorMessage( "Error occurred while trying to open the attachment. Storage is unavailable." );
						break;
					}

					var attachmentId2 = ( long )v.GetTag( Resource.Id.cardAttachmentCardId );
					var viewModel2 = this._viewModel.Attachments.SingleOrDefault( c => c.Attachment.Id == attachmentId2 );
					// Rows that are unknown, have no attachment, or cannot be opened are ignored
					// without any message.
					if ( viewModel2 == null || viewModel2.Attachment == null || !viewModel2.CanOpen )
						break;

					// The flag is set and the loading overlay started before the download, so a
					// back press during the transfer can cancel it.
					this._openingAttachmentInProgress = true;
					this._messageService.Publish( new LoadingOverlayMessage<LoadingIconState>( this, LoadingIconState.Start ) );
					FileProgressReporter progressReporter;
					progressReporter = new FileProgressReporter( true, viewModel2.Attachment.FileName );

					// This call only downloads the file and does not open it. Any exception goes
					// to OnAttachmentException, which clears the flag and the overlays.
					TaskUtility.RunAsync( async () =>
					{
						//Ensure that we have this file downloaded before we try to open it
						await this._viewModel.Download( viewModel2.Attachment, progressReporter, JalvaLixApp.UserContext );
					}, exc => this.OnAttachmentException( exc, "An error occurred while retrieving the attachment." ) );
					break;
			}
		}

		/// <summary>
		/// While an attachment is being opened, a back press cancels the transfer, removes the
		/// overlays and returns false. Otherwise it returns true and does nothing else.
		/// </summary>
		public bool OnBackPressed()
		{
			if ( this._openingAttachmentInProgress )
			{
				this._openingAttachmentInProgress = false;
				this._messageService.Publish( new CancelFileTransferMessage( this ) );
				ClearTouchableAndOverlays();

				log.Debug( "OnBackPressed returning false." );
				return false;
			}

			log.Debug( "OnBackPressed returning true." );
			return true;
		}

		/// <summary>
		/// The add dialog is shown only when the result list is non-empty and every permission was
		/// granted. An empty result, which can happen when the request is interrupted, is ignored.
		/// </summary>
		public void OnRequestPermissionsResult( int requestCode, string[] permissions, int[] grantResults )
		{
			if ( grantResults != null )
			{
				List<int> obj = Enumerable.ToList( grantResults );
				if ( requestCode == AttachmentPermissionsRequestCode )
				{
					if ( obj.Any() )
					{
						if ( obj.All( p => p == ( int )Permission.Granted ) )
						{
							this.ShowAddAttachmentFragment();
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads attachments only once per resume or reload, because a successful load sets
		/// _attachmentsLoaded.
		/// </summary>
		protected override void OnUserVisible()
		{
			TrackingHelper.Track( TrackingEvents.CardAttachments, JalvaLixApp.UserContext );

			if ( !this._attachmentsLoaded )
			{
				this._viewModel.Initialize();
			}
		}

		/// <summary>
		/// The event can arrive off the UI thread, so all work is posted to it. The empty-state
		/// text is read again, the menu is rebuilt and the attachments reload whether or not they
		/// were loaded before.
		/// </summary>
		private void HandleConnectionChanged( object sender, ConnectionChangedEventArgs e )
		{
			if ( this.Activity == null ) return;

			this.Activity.RunOnUiThread( () =>
			{
				this._noAttachmentsTextView.Text = this._viewModel.NoAttachmentsMessage;
				this.Activity.SupportInvalidateOptionsMenu();
				this._viewModel.Initialize();
			} );
		}

		/// <summary>
		/// A non-null bundle means the fragment is being recreated. The card and board saved in
		/// OnSaveInstanceState are taken from UserContext then.
		/// </summary>
		private void InitializeViewModel( Bundle bundle )
		{
			if ( bundle != null )
			{
				this._card = JalvaLixApp.UserContext.Card;
				this._board = JalvaLixApp.UserContext.Board;
			}

			this._viewModel = new AttachmentsViewModel( this._card, this._board, JalvaLixApp.UserContext );
		}

		/// <summary>
		/// Count messages for other cards are ignored. The badge only picks up the new count the
		/// next time BadgeCount is read, for example when a tab title update is published.
		/// </summary>
		private void OnAttachmentsCountChanged( CountMessage message )
		{
			if ( message.CardId != this._viewModel.Card.Id ) return;
			this.attachmentCount = message.Count;
		}

		/// <summary>
		/// Posted to the UI thread because the message can come from a background load.
		/// </summary>
		private void LoadCardAttachmentsComplete( CardAttachmentsLoadedMessage message )
		{
			if ( this.Activity == null ) return;

			this.Activity.RunOnUiThread( () =>
			{
				if ( message.Success )
				{
					// Clears the NotTouchable flag that the add flows set while they validate a
					// file.
					this.Activity.Window.ClearFlags( WindowManagerFlags.NotTouchable );
					this._attachmentsLoaded = true;
					this.DisplayCardAttachments();
					// Sends the new badge count with the card id, so the tab title shows how many
					// attachments there are.
					this._messageService.Publish( new UpdateTabTitleMessage( this, CardDetailsTab.Attachments, this.BadgeCount, this._viewModel.Card.Id ) );
				}
				else
				{
					// On failure the window is made touchable again and the overlays removed
					// before the toast, so the screen does not stay blocked.
					this.ClearTouchableAndOverlays();
					this.DisplayErrorMessage( "An error occurred while loading attachments." );
				}
			} );
		}

		/// <summary>
		/// Click listeners are registered on the UI thread. A sync completion later reloads the
		/// list through HandleSyncCompleted.
		/// </summary>
		private void RegisterEvents()
		{
			if ( this.Activity == null ) return;

			this.Activity.RunOnUiThread( () =>
			{
				//Register Tapped Events
				( ( CardAttachmentsAdapter )this._listView.Adapter ).RegisterClickListeners();
			} );

			// Sync is skipped when no sync service exists. Otherwise a background sync is
			// attempted without waiting for it.
			if ( JalvaLixApp.SyncService != null )
			{
				JalvaLixApp.SyncService.SyncCompleted += HandleSyncCompleted;
				//Sync attachments in the background
				TaskUtility.RunAsync( async () =>
				{
					await JalvaLixApp.SyncService.TryBeginSync( 3000 );
				} );
			}
		}

		/// <summary>
		/// Undoes RegisterEvents, so list clicks and sync completions no longer reach a paused
		/// fragment.
		/// </summary>
		private void UnRegisterEvents()
		{
			if ( this.Activity == null ) return;

			this.Activity.RunOnUiThread( () =>
			{
				//Unregister Tapped Events
				( ( CardAttachmentsAdapter )this._listView.Adapter ).UnregisterClickListeners();
			} );

			if ( JalvaLixApp.SyncService != null )
			{
				JalvaLixApp.SyncService.SyncCompleted -= HandleSyncCompleted;
			}
		}

		/// <summary>
		/// Before a load succeeds, it shows a neutral list with no empty-state text and a hidden
		/// action. After a load, it shows either the empty state or the rows and stops the loading
		/// overlay.
		/// </summary>
		private void DisplayCardAttachments()
		{
			log.Debug( "Displaying card attachments." );
			if ( this.Activity == null ) return;

			this.Activity.RunOnUiThread( () =>
			{
				//Update the Adapter
				((CardAttachmentsAdapter)this._listView.Adapter).UpdateDataSet( this._viewModel.Attachments, this._viewModel.CanSave );

				if ( this._attachmentsLoaded )
				{
					if ( this._newAttachmentAction != null )
					{
						this._newAttachmentAction.SetEnabled( this.CanSaveAttachment ).SetVisible( this.CanSaveAttachment );
					}

					this.ToggleNoAttachmentsTappable( CanSaveAttachment );

					// An empty list gets the overlay background and visible text. When the text is
					// tappable, it starts adding an attachment.
					if ( this._viewModel.Attachments.IsNullOrEmpty() )
					{
						this._attachmentsLayout.SetBackgroundColor( ColorUtility.GetColor( this.Activity, Resource.Color.attachmentBackgroundOverlay ) );
						this._noAttachmentsTextView.Visibility = ViewStates.Visible;
					}
					else
					{
						this._attachmentsLayout.SetBackgroundColor( ColorUtility.GetColor( this.Activity, Resource.Color.attachmentBackground ) );
						this._noAttachmentsTextView.Visibility = ViewStates.Gone;
					}

					this._messageService.Publish(new LoadingOverlayMessage<LoadingIconState>( this, LoadingIconState.Stop ) );
				}
				else
				{
					// The action is hidden until loading finishes, even when saving is allowed.
					if ( this._newAttachmentAction != null )
					{
						this._newAttachmentAction.SetEnabled( this._viewModel.CanSave ).SetVisible( false );
					}

					this.ToggleNoAttachmentsTappable( false );
					this._noAttachmentsTextView.Visibility = ViewStates.Gone;
					this._attachmentsLayout.SetBackgroundColor( ColorUtility.GetColor( this.Activity, Resource.Color.attachmentBackground ) );
				}
			} );
		}

		/// <summary>
		/// All three permissions, read storage, write storage and camera, must be granted before
		/// the add dialog opens, because that dialog offers both file and camera sources.
		/// </summary>
		private void AddNewAttachment()
		{
			if ( this.Activity == null ) return;

			string[] PermissionsLocation = {
				Android.Manifest.Permission.ReadExternalStorage,
				Android.Manifest.Permission.WriteExternalStorage,
				Android.Manifest.Permission.Camera
			};
			var permission = Android.Manifest.Permission.ReadExternalStorage;
			var permission2 = Android.Manifest.Permission.WriteExternalStorage;
			var permission3 = Android.Manifest.Permission.Camera;

			if ( ContextCompat.CheckSelfPermission( this.Activity, permission ) == Permission.Granted
			     && ContextCompat.CheckSelfPermission( this.Activity, permission2 ) == Permission.Granted
			     && ContextCompat.CheckSelfPermission( this.Activity, permission3 ) == Permission.Granted )
			{
				this.ShowAddAttachmentFragment();
			}
			else
			{
				//If user declined previously..show a rationale for why we need this permission
				if ( this.ShouldShowRequestPermissionRationale( permission ) || this.ShouldShowRequestPermissionRationale( permission2 )
				                                                             || this.ShouldShowRequestPermissionRationale( permission3 ) )
				{
					var view = this.Activity.FindViewById( Android.Resource.Id.Content );
					// LengthIndefinite keeps the snackbar on screen until the user acts on it.
					Android.Support.Design.Widget.Snackbar.Make( view, Core.Strings.AttachmentPermissions, Android.Support.Design.Widget.Snackbar.LengthIndefinite ).SetAction( "OK", v =>
					{
						//Show the prompt for required permissions onoce again
						this.RequestPermissions( PermissionsLocation, AttachmentPermissionsRequestCode );
					} ).Show();
				}
				else
				{
					//We don't need to show the rationale, let's just ask directly
					this.RequestPermissions( PermissionsLocation, AttachmentPermissionsRequestCode );
				}
			}
		}

		/// <summary>
		/// Posting to the main looper runs the dialog on the UI thread, even when it is called from
		/// the permission callback. Activity is read when the post runs, not when it is queued.
		/// </summary>
		private void ShowAddAttachmentFragment()
		{
			var handler = new Handler( Looper.MainLooper );
			handler.Post( () =>
				{
					var fragment = new AddAttachmentDialogFragment();
					fragment.Show( this.Activity.SupportFragmentManager, "AddAttachmentDialogFragment" );
				}
			);
		}

		/// <summary>
		/// Removing before adding keeps at most one handler attached, though OnPrepareOptionsMenu
		/// and DisplayCardAttachments both call this repeatedly.
		/// </summary>
		private void ToggleNoAttachmentsTappable( bool enabled )
		{
			if ( enabled )
			{
				this._noAttachmentsTextView.Click -= HandleNoAttachmentsClicked;
				this._noAttachmentsTextView.Click += HandleNoAttachmentsClicked;
			}
			else
			{
				this._noAttachmentsTextView.Click -= HandleNoAttachmentsClicked;
			}
		}

		private void HandleNoAttachmentsClicked( object sender, EventArgs e )
		{
			this.AddNewAttachment();
		}

		/// <summary>
		/// The window stops taking touches while the chosen file is resolved and validated. The
		/// flag is cleared later by a load result, a reload or ClearTouchableAndOverlays.
		/// </summary>
		private void AddAttachmentResult( Intent data )
		{
			if ( this.Activity == null ) return;
			this.Activity.RunOnUiThread( () => { this.Activity.Window.AddFlags( WindowManagerFlags.NotTouchable ); } );

			// The path is null when no rule in GetAttachmentFilePath matches. The file name is
			// then passed as null too.
			string filePath = GetAttachmentFilePath( Activity, data.Data );

			// If validation passes, a new, unsaved Attachment opens in SaveAttachmentFragment with
			// the path. If it fails, an alert shows the validation message.
			_viewModel.HandleIsValid( filePath, filePath == null ? null : _localFileUtility.GetFileName( filePath ), () =>
			{
				this.OpenSaveAttachmentFragment( new Attachment(), filePath );
			}, message =>
			{
				AlertUtility.ShowAttachmentValidationAlert( new WeakReference<Android.App.Activity>( this.Activity ), message );
			}, JalvaLixApp.UserContext );
		}

		/// <summary>
		/// Turns a picker URI into a local path where it can. For example, an external storage
		/// document id "primary:Download/a.pdf" gives the external storage directory +
		/// "/Download/a.pdf". Ids for other volumes, and any unmatched case, return null.
		/// </summary>
		private string GetAttachmentFilePath( Context context, Uri uri )
		{
			// DocumentProvider
			bool isKitKat = Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat;
			if ( isKitKat && DocumentsContract.IsDocumentUri( Activity, uri ) )
			{
				// ExternalStorageProvider
				if ( "com.android.externalstorage.documents".Equals( uri.Authority ) )
				{
					string docId = DocumentsContract.GetDocumentId( uri );
					string[] split = docId.Split( ':' );
					string type = split[0];

					if ( type.Equals( "primary", StringComparison.InvariantCultureIgnoreCase ) )
					{
						return Android.OS.Environment.ExternalStorageDirectory + "/" + split[1];
					}
				}
				// DownloadsProvider
				else if ( "com.android.providers.downloads.documents".Equals( uri.Authority ) )
				{
					string id = DocumentsContract.GetDocumentId( uri );
					// Downloads document ids are expected to be numeric. Any other id is not
					// resolved here and yields null.
					long numericId;
					if ( !long.TryParse( id, out numericId ) )
						return null;
					Uri contentUri = ContentUris.WithAppendedId( Uri.Parse( "content://downloads/public_downloads" ), numericId );
					return this.GetDataColumn( context, contentUri, null, null );
				}
				// MediaProvider
				else if ( "com.android.providers.media.documents".Equals( uri.Authority ) )
				{
					string docId = DocumentsContract.GetDocumentId( uri );
					string[] split = docId.Split( ':' );
					string type = split[0];

					// For "image:42", the images content URI is queried with _id=? and the
					// argument "42".
					Uri contentUri = null;

					if ( "image".Equals( type ) )
					{
						contentUri = MediaStore.Images.Media.ExternalContentUri;
					}
					else if ( "video".Equals( type ) )
					{
						contentUri = MediaStore.Video.Media.ExternalContentUri;
					}
					else if ( "audio".Equals( type ) )
					{
						contentUri = MediaStore.Audio.Media.ExternalContentUri;
					}

					// Media document ids look like "image:42". The part after ':' becomes the _id
					// in the selection. If the type is not image, video or audio, no path is
					// resolved.
					if ( contentUri == null )
						return null;
					string selection = "_id=?";
					string[] selectionArgs = new string[] { split[1] };

					return this.GetDataColumn( context, contentUri, selection, selectionArgs );
				}
			}
			else if ( uri.Scheme.Equals( "content", StringComparison.InvariantCultureIgnoreCase ) )
			{
				// Return the remote address
				if ( "com.google.android.apps.photos.content".Equals( uri.Authority ) )
					return uri.LastPathSegment;

				// Any other content URI is asked directly for its _data column.
				return this.GetDataColumn( context, uri, null, null );
			}
			else if ( uri.Scheme.Equals( "file", StringComparison.CurrentCultureIgnoreCase ) )
			{
				// A file URI already holds a local path.
				return uri.Path;
			}
			return null;
		}

		/// <summary>
		/// Returns the _data value of the first row, or null when the query gives no cursor or no
		/// rows. GetColumnIndexOrThrow throws if the column is missing, and the finally block still
		/// closes the cursor.
		/// </summary>
		private string GetDataColumn( Context context, Uri uri, string selection, string[] selectionArgs )
		{
			ICursor cursor = null;
			string column = "_data";
			var projection = new [] { column };

			try
			{
				cursor = context.ContentResolver.Query( uri, projection, selection, selectionArgs, null );
				if ( cursor != null && cursor.MoveToFirst() )
				{
					var columnIndex = cursor.GetColumnIndexOrThrow( column );
					return cursor.GetString( columnIndex );
				}
			}
			finally
			{
				if ( cursor != null )
				{
					cursor.Close();
				}
			}

			return null;
		}

		/// <summary>
		/// The continuation runs on the caller's synchronization context, which is the UI thread
		/// here. Awaiting t rethrows a failed media lookup into the catch block.
		/// </summary>
		private void ImageCaptureResult( Intent data )
		{
			if ( this.Activity == null ) return;

			data.GetMediaFileExtraAsync( Activity ).ContinueWith( async t =>
			{
				try
				{
					var mediaFile = await t;

					// The new photo is announced to the media scanner, and its orientation is
					// fixed before validation, so the saved file is already upright.
					this.Activity.RunOnUiThread( () => this.Activity.Window.AddFlags( WindowManagerFlags.NotTouchable ) );
					var mediaScannerIntent = new Intent( "android.intent.action.MEDIA_SCANNER_SCAN_FILE" );
					var contentUri = Uri.Parse( mediaFile.Path );
					mediaScannerIntent.SetData( contentUri );
					this.Activity.SendBroadcast( mediaScannerIntent );
					JalvaLix.Droid.Utility.BitmapUtility.EnsureImageOrientation( mediaFile.Path );

					_viewModel.HandleIsValid( mediaFile.Path, _localFileUtility.GetFileName( mediaFile.Path ), () =>
					{
						this.OpenSaveAttachmentFragment( new Attachment(), mediaFile.Path );
					}, message =>
					{
						AlertUtility.ShowAttachmentValidationAlert( new WeakReference<Android.App.Activity>( this.Activity ), message );
					}, JalvaLixApp.UserContext );
				}
				catch ( Exception exc )
				{
					log.Error( exc );
					this.ClearTouchableAndOverlays();
					this.DisplayErrorMessage( "An error occurred while adding the photo." );
				}

			}, TaskScheduler.FromCurrentSynchronizationContext() );
		}

		/// <summary>
		/// Replaces the card details content with the save screen and puts it on the back stack, so
		/// Back returns to this tab. New attachments arrive with a file path, and edits arrive with
		/// a path only when the file is stored locally.
		/// </summary>
		private void OpenSaveAttachmentFragment( Attachment attachment, string filePath = null )
		{
			if ( this.Activity == null ) return;

			var tag = typeof( SaveAttachmentFragment ).ToString();
			var fragmentManager = this.Activity.SupportFragmentManager;
			var transact = fragmentManager.BeginTransaction();

			transact.SetCustomAnimations( Resource.Animation.ActiveTabAnimIn, Resource.Animation.ActiveTabAnimOut,
				Resource.Animation.DepartingTabAnimIn, Resource.Animation.DepartingTabAnimOut );

			transact.Replace( Resource.Id.CardDetails_ContentView, new SaveAttachmentFragment( attachment, this._viewModel.Card, filePath ), tag ).AddToBackStack( tag );
			transact.Commit();
		}

		/// <summary>
		/// Handles the file choice from the add dialog. The event is tracked before the picker
		/// starts.
		/// </summary>
		private void AddFileAttachmentTapped( AddFileAttachmentMessage message )
		{
			TrackingHelper.Track( TrackingEvents.AddFileAttachment, JalvaLixApp.UserContext );
			this.HandleAddFileAttachmentTapped();
		}

		private void AddCameraAttachmentTapped( AddCameraAttachmentMessage message )
		{
			if ( this.Activity == null ) return;
			TrackingHelper.Track( TrackingEvents.AddCameraAttachment, JalvaLixApp.UserContext );
			this.HandleAddCameraAttachmentTapped();
		}
		
		/// <summary>
		/// All accepted MIME types go in one comma-joined type string. The result comes back under
		/// SelectFileRequestCode.
		/// </summary>
		private void HandleAddFileAttachmentTapped()
		{
			Intent intent = new Intent();
            intent.SetType(
				"image/*,video/*,text/*,application/pdf,application/zip,application/x-rar-compressed,application/octet-stream,application/ms*,application/vnd*" );
			intent.SetAction( Android.Content.Intent.ActionGetContent );

			this.StartActivityForResult( Android.Content.Intent.CreateChooser( intent, "Select attachment" ),
				SelectFileRequestCode );
		}

		/// <summary>
		/// Nothing happens when no camera is available. The photo is named after the app, and its
		/// directory is the name of the external storage directory.
		/// </summary>
		private void HandleAddCameraAttachmentTapped()
		{
			var mediaPicker = new MediaPicker( this.Activity );

			if ( mediaPicker.IsCameraAvailable )
			{
				var options = new StoreCameraMediaOptions
				{
					Name = string.Format( "{0}Photo.jpg", this._applicationSettings.AppName ),
					Directory = Android.OS.Environment.ExternalStorageDirectory.Name
				};

				var intent = mediaPicker.GetTakePhotoUI( options );
				StartActivityForResult( intent, CameraRequestCode );
			}
		}

		/// <summary>
		/// Starts AttachImageMockActivity under CameraRequestCode, so its result goes through
		/// ImageCaptureResult like a real camera capture.
		/// </summary>
		private void HandleAddImageAttachmentTappedMock()
		{
			var options = new StoreCameraMediaOptions
			{
				Name = string.Format( "{0}Photo.jpg", this._applicationSettings.AppName ),
				Directory = Android.OS.Environment.ExternalStorageDirectory.Name
			};

			var videoIntent = new Intent( this.Activity, typeof( AttachImageMockActivity ) );
			videoIntent.PutExtra( "type", "image/*" );
			videoIntent.PutExtra( "action", MediaStore.ActionImageCapture );
			videoIntent.PutExtra( "tasked", false );
			if ( options != null )
			{
				videoIntent.PutExtra( "path", options.Directory );
				videoIntent.PutExtra( "title", options.Name );
			}
			StartActivityForResult( videoIntent, CameraRequestCode );
		}

		/// <summary>
		/// The local path is passed only when the view model reports the attachment as already
		/// downloaded. Otherwise the save screen gets a null path.
		/// </summary>
		private void EditAttachmentTapped( EditAttachmentMessage message )
		{
			if ( this.Activity == null ) return;

			string filePath = null;
			if ( this._viewModel.IsLoaded( message.Attachment.Id ) )
			{
				Java.IO.File file = this.GetAttachmentFile( message.Attachment );
				filePath = file.AbsolutePath;
			}

			this.Activity.RunOnUiThread( () => this.OpenSaveAttachmentFragment( message.Attachment, filePath ) );
		}

		/// <summary>
		/// Asks for confirmation first. Confirming starts the loading overlay and deletes the
		/// attachment, and cancelling does nothing.
		/// </summary>
		private void DeleteAttachmentTapped( DeleteAttachmentTappedMessage message )
		{
			if ( this.Activity == null ) return;

			this.Activity.RunOnUiThread( () =>
			{
				AlertUtility.ShowConfirmDeleteAlert( 
					new WeakReference<Android.App.Activity>( this.Activity ), 
					message.Attachment.FileName,
					async () =>
					{
						this._messageService.Publish( new LoadingOverlayMessage<LoadingIconState>( this, LoadingIconState.Start ) );
						try
						{
							await this._viewModel.Delete( message.Attachment, JalvaLixApp.UserContext );
						}
						catch ( Exception exc )
						{
							log.Error( exc );
							// A failed delete clears the overlays and shows a delete-specific
							// error.
							OnAttachmentException( exc, "An error occurred while deleting the attachment." );
						}
					}, 
					() => { } );
			} );
		}

		/// <summary>
		/// Results for other cards are ignored. Success publishes a reload, which this fragment
		/// also handles. Failed and CardNotFound show the response text, and any other type only
		/// stops the overlay.
		/// </summary>
		private void DeleteAttachmentComplete( DeleteAttachmentMessage message )
		{
			if ( this.Activity == null ) return;
			if ( message.CardId != this._viewModel.Card.Id ) return;

			this.Activity.RunOnUiThread( () =>
			{
				this._messageService.Publish( new LoadingOverlayMessage<LoadingIconState>( this, LoadingIconState.Stop ) );

				switch ( message.ResponseType )
				{
					case SaveResponseType.Succeeded:
						this._messageService.Publish( new ReloadCardAttachmentsMessage( this ) );
						break;
					case SaveResponseType.Failed:
					case SaveResponseType.CardNotFound:
						this.DisplayErrorMessage( StringUtility.FormatSafely( "An error occurred while deleting the attachment. {0}", message.ResponseText ) );
						break;
				}
			} );
		}

		/// <summary>
		/// Clears the loaded flag and the touch block, then reloads whether or not the tab is
		/// visible.
		/// </summary>
		private void ReloadCardAttachments( ReloadCardAttachmentsMessage message )
		{
			if ( this.Activity == null ) return;

			this._attachmentsLoaded = false;

			this.Activity.RunOnUiThread( () => this.Activity.Window.ClearFlags( WindowManagerFlags.NotTouchable ) );

			this._viewModel.Initialize();
		}

		/// <summary>
		/// async void, so every exception has to be caught here. It logs, clears the overlays and
		/// the flag, and shows a toast.
		/// </summary>
		private async void OnFetchAttachmentComplete( FetchAttachmentCompletedMessage message )
		{
			if ( this.Activity == null ) return;

			try
			{
				File file = this.GetAttachmentFile( message.Attachment );

				log.Debug( "Download complete for attachment {0} at path [{1}]", message.Attachment.Id, file.AbsolutePath );
				// The scan broadcast is built on a background task. Its errors are only logged, so
				// a failed scan does not stop the attachment from opening.
				await Task.Run( () =>
				{
					try
					{
						// Notify other apps about the attachment.
						var mediaScannerIntent = new Intent( "android.intent.action.MEDIA_SCANNER_SCAN_FILE" );
						Uri contentUri;
						// From Android N on, a FileProvider content URI with the authority
						// "<package>.provider" and a read grant is used. Earlier versions pass a
						// plain file URI.
						if ( Build.VERSION.SdkInt >= BuildVersionCodes.N ) //Android.OS.Build.VERSION_CODES.N
						{
							mediaScannerIntent.SetFlags( ActivityFlags.GrantReadUriPermission );
							contentUri = FileProvider.GetUriForFile( this.Activity, $"{Activity.ApplicationContext.PackageName}.provider", file );
						}
						else
						{
							contentUri = Uri.FromFile( file );
						}
						mediaScannerIntent.SetData( contentUri );
						this.Activity.RunOnUiThread( () =>
						{
							this.Activity.SendBroadcast( mediaScannerIntent );
						} );
					}
					catch ( Exception e )
					{
						log.Error( e );
					}
				} );

				log.Debug( "Opening attachment {0} at location [{1}].", message.Attachment.Id, file.AbsolutePath );
				var intent = new Intent();
				intent.SetAction( Android.Content.Intent.ActionView );

				Uri uri;
				if ( Build.VERSION.SdkInt >= BuildVersionCodes.N ) //Android.OS.Build.VERSION_CODES.N
				{
					intent.SetFlags( ActivityFlags.GrantReadUriPermission );
					uri = FileProvider.GetUriForFile( this.Activity, $"{Activity.ApplicationContext.PackageName}.provider", file );
				}
				else
				{
					uri = Uri.FromFile( file );
				}

				// The MIME type comes from the file name, so an installed viewer for that type can
				// be picked.
				intent.SetDataAndType( uri, this._localFileUtility.GetMimeType( message.Attachment.FileName ) );
				// The flag and overlays are cleared before the viewer starts, so coming back from
				// the viewer does not leave the screen blocked.
				this._openingAttachmentInProgress = false;
				this.ClearTouchableAndOverlays();

				this.Activity.RunOnUiThread( () =>
				{
					try
					{
						Activity.StartActivity( intent );
					}
					catch ( Android.Content.ActivityNotFoundException e )
					{
						try
						{
							intent.SetDataAndType( uri, "*/*" );
							Activity.StartActivity( intent );
						}
						catch ( Exception exc )
						{
							log.Error( exc );
							this.DisplayErrorMessage( "An error occurred while trying to open the attachment." );
						}
					}
				} );
			}
			catch ( Exception exc )
			{
				log.Error( exc );
				this.ClearTouchableAndOverlays();
				this._openingAttachmentInProgress = false;
				this.DisplayErrorMessage( "An error occurred while trying to open the attachment." );
			}
		}

		/// <summary>
		/// A failed fetch only clears the open flag and the overlays. No message is shown here.
		/// </summary>
		private void OnFetchAttachmentFailed( FetchAttachmentFailedMessage message )
		{
			this._openingAttachmentInProgress = false;
			this.ClearTouchableAndOverlays();
		}

		/// <summary>
		/// The local path comes from the view model. The file may not exist yet when the attachment
		/// has not been downloaded.
		/// </summary>
		private Java.IO.File GetAttachmentFile( Attachment attachment )
		{
			string path = this._viewModel.GetPath( attachment );
			return new Java.IO.File( path );
		}

		/// <summary>
		/// The exception itself is not logged here. When no message is given, a generic loading
		/// error is shown.
		/// </summary>
		private void OnAttachmentException( Exception exc, string message = null )
		{
			this._openingAttachmentInProgress = false;
			this.ClearTouchableAndOverlays();
			this.DisplayErrorMessage( message ?? "An error occurred while loading attachments." );
		}

		/// <summary>
		/// Posted to the UI thread, so callers on background threads can use it. It does nothing
		/// when the fragment is detached.
		/// </summary>
		private void DisplayErrorMessage( string message )
		{
			if ( this.Activity == null ) return;

			this.Activity.RunOnUiThread( () =>
			{
				Toast.MakeText( this.Activity, message, ToastLength.Long ).Show();
			} );
		}

		/// <summary>
		/// Undoes the blocking state. The window takes touches again, and both the loading overlay
		/// and the progress overlay are stopped.
		/// </summary>
		private void ClearTouchableAndOverlays()
		{
			if ( this.Activity == null )
			{
				log.Error( "ClearTouchableAndOverlays Activity is null." );
				return;
			}

			this.Activity.RunOnUiThread( () => 
				this.Activity.Window.ClearFlags( WindowManagerFlags.NotTouchable ) );

			this._messageService.Publish( 
				new LoadingOverlayMessage<LoadingIconState>( 
					this, LoadingIconState.Stop ) );

			this._messageService.Publish( 
				new ProgressOverlayMessage<ProgressOverlayState>( 
					this, ProgressOverlayState.Stop ) );
		}

		/// <summary>
		/// A finished sync reuses the reload path, so new or removed attachments appear.
		/// </summary>
		private void HandleSyncCompleted( object sender, EventArgs e ) 
		{
			this.ReloadCardAttachments( new ReloadCardAttachmentsMessage( this ) );
		}
	}
}
