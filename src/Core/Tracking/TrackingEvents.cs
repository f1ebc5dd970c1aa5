/*
 * Catalog of named analytics events for the app's user actions and page views. Each static
 * property builds a new ActionTrackingEvent or PageTrackingEvent on every read, so no instance is
 * shared between callers and changing one cannot affect another. Action events take a label, a
 * SegmentCategory and two more strings. Page events take a label, a category and three more
 * strings. Some labels contain a {0} placeholder and are returned unformatted.
 */
namespace JalvaLix.Core.Tracking {

	/// <summary>
	/// Holds no state; every member is a get-only static property.
	/// </summary>
	public static class TrackingEvents {

		/// <summary>
		/// Shares its label with LoginContactSupport; the category and the third argument tell the
		/// menu and login variants apart.
		/// </summary>
		public static ActionTrackingEvent ContactSupport {
			get {
				return new ActionTrackingEvent("Tapped Contact Support", SegmentCategory.Menu, "Menu Tapped", "Contact Support");
			}
		}

		/// <summary>
		/// Pairs with WipOverrideCommentCanceled: they share the category and the third argument,
		/// and only the label and the last argument differ.
		/// </summary>
		public static ActionTrackingEvent WipOverrideCommentAdded {
			get {
				return new ActionTrackingEvent("Added WIP Override Comment", SegmentCategory.Card, "Card Updated", "Added WIP Override Comment");
			}
		}

		/// <summary>
		/// One of three Card Users Filtered events; the last argument names the kind of filter,
		/// here the assigned toggle.
		/// </summary>
		public static ActionTrackingEvent UsersToggledByAssigned {
			get {
				return new ActionTrackingEvent("Applied Assigned Toggle to User List", SegmentCategory.Card, "Card Users Filtered", "With Assigned Toggle");
			}
		}

		/// <summary>
		/// Shares Board List Filtered with BoardsFiltered; the last argument adds With Connections
		/// to mark the connections list.
		/// </summary>
		public static ActionTrackingEvent BoardConnectionsFiltered {
			get {
				return new ActionTrackingEvent("Applied Filter to Board Connections List", SegmentCategory.BoardList, "Board List Filtered", "With Text With Connections");
			}
		}

		/// <summary>
		/// Plain text filter of the boards list; compare BoardConnectionsFiltered, which differs
		/// only in label and last argument.
		/// </summary>
		public static ActionTrackingEvent BoardsFiltered {
			get {
				return new ActionTrackingEvent("Applied Filter to Boards List", SegmentCategory.BoardList, "Board List Filtered", "With Text");
			}
		}

		/// <summary>
		/// Text-filter counterpart of the two toggle events under Card Users Filtered.
		/// </summary>
		public static ActionTrackingEvent UsersFiltered {
			get {
				return new ActionTrackingEvent("Applied Filter to User List", SegmentCategory.Card, "Card Users Filtered", "With Text");
			}
		}

		public static ActionTrackingEvent UsersToggledByUnassigned {
			get {
				return new ActionTrackingEvent("Applied Unassigned Toggle to User List", SegmentCategory.Card, "Card Users Filtered", "With Unassigned Toggle");
			}
		}

		public static ActionTrackingEvent WipOverrideCommentCanceled {
			get {
				return new ActionTrackingEvent("Canceled WIP Override Comment", SegmentCategory.Card, "Card Updated", "Canceled WIP Override Comment");
			}
		}

		/// <summary>
		/// The label holds a {0} placeholder that is returned unformatted, as do ExpandedLane,
		/// EditCardProperty, CardProperty and BoardConnectionsTapped.
		/// </summary>
		public static ActionTrackingEvent CollapsedLane {
			get {
				return new ActionTrackingEvent("Collapsed {0} lane", SegmentCategory.Lane, "Lane Tapped", "Collapsed");
			}
		}

		/// <summary>
		/// Completes the pair begun by ClearRecentBoardsInitiated; both use Board List Tapped with
		/// matching label and last argument.
		/// </summary>
		public static ActionTrackingEvent ClearRecentBoardsCommitted {
			get {
				return new ActionTrackingEvent("Committed Clearing Recent Boards", SegmentCategory.BoardList, "Board List Tapped", "Committed Clearing Recent Boards");
			}
		}

		/// <summary>
		/// The only action event here whose last argument is string.Empty.
		/// </summary>
		public static ActionTrackingEvent DeleteAccount {
			get {
				return new ActionTrackingEvent("Deleted Account", SegmentCategory.User, "User Removed", string.Empty);
			}
		}

		/// <summary>
		/// Follows the CardProperty pattern with a bracketed placeholder, but its third argument is
		/// Card Edited rather than Card Tapped.
		/// </summary>
		public static ActionTrackingEvent EditCardProperty {
			get {
				return new ActionTrackingEvent("Edited Card [{0}] Property", SegmentCategory.Card, "Card Edited", "Property");
			}
		}

		public static ActionTrackingEvent EnteredUnknownHostname {
			get {
				return new ActionTrackingEvent("Entered Unknown Hostname", SegmentCategory.User, "User Tapped", "Entered Unknown Hostname");
			}
		}

		/// <summary>
		/// Mirror of CollapsedLane, with the same category and third argument and Expanded as the
		/// last argument.
		/// </summary>
		public static ActionTrackingEvent ExpandedLane {
			get {
				return new ActionTrackingEvent("Expanded {0} lane", SegmentCategory.Lane, "Lane Tapped", "Expanded");
			}
		}

		public static ActionTrackingEvent ClearRecentBoardsInitiated {
			get {
				return new ActionTrackingEvent("Initiated Clearing Recent Boards", SegmentCategory.BoardList, "Board List Tapped", "Initiated Clearing Recent Boards");
			}
		}

		/// <summary>
		/// Four Card Moved events follow; the last argument records the route, for example Via
		/// Board Within Lane or Via Board with Lane Header.
		/// </summary>
		public static ActionTrackingEvent MoveCardEndOfLaneWithDropCard {
			get {
				return new ActionTrackingEvent("Moved Card to End of Lane on Board with Drop Card", SegmentCategory.Card, "Card Moved", "Via Board To End of Lane");
			}
		}

		public static ActionTrackingEvent MoveCardWithinLane {
			get {
				return new ActionTrackingEvent("Moved Card Within Lane on Board", SegmentCategory.Card, "Card Moved", "Via Board Within Lane");
			}
		}

		public static ActionTrackingEvent MoveCardEndOfLaneWithLaneBody {
			get {
				return new ActionTrackingEvent("Moved Card to End of Lane on Board with Lane Body", SegmentCategory.Card, "Card Moved", "Via Board with Lane Body");
			}
		}

		public static ActionTrackingEvent MoveCardEndOfLaneWithLaneHeader {
			get {
				return new ActionTrackingEvent("Moved Card to End of Lane on Board with Lane Header", SegmentCategory.Card, "Card Moved", "Via Board with Lane Header");
			}
		}

		/// <summary>
		/// Add Device and Override Environment both use User Deep Link Opened and are separated
		/// only by the last argument.
		/// </summary>
		public static ActionTrackingEvent AddDeviceDeepLink {
			get {
				return new ActionTrackingEvent("Opened Add Device Deep Link", SegmentCategory.User, "User Deep Link Opened", "Add Device");
			}
		}

		/// <summary>
		/// Opening an attachment is grouped under Card Tapped together with the add-attachment
		/// taps.
		/// </summary>
		public static ActionTrackingEvent OpenAttachment {
			get {
				return new ActionTrackingEvent("Opened Attachment", SegmentCategory.Card, "Card Tapped", "Opened Attachment");
			}
		}

		/// <summary>
		/// Card and board deep links each come in two forms, split by the last argument: Via Mobile
		/// Links or Via Universal Links.
		/// </summary>
		public static ActionTrackingEvent CardDeepLink {
			get {
				return new ActionTrackingEvent("Opened Card Deep Link", SegmentCategory.Card, "Card Deep Link Opened", "Via Mobile Links");
			}
		}

		public static ActionTrackingEvent UniversalCardDeepLink {
			get {
				return new ActionTrackingEvent("Opened Universal Card Deep Link", SegmentCategory.Card, "Card Deep Link Opened", "Via Universal Links");
			}
		}

		/// <summary>
		/// Same split as the card deep links, but under SegmentCategory.Board with Board Deep Link
		/// Opened.
		/// </summary>
		public static ActionTrackingEvent BoardDeepLink {
			get {
				return new ActionTrackingEvent("Opened Board Deep Link", SegmentCategory.Board, "Board Deep Link Opened", "Via Mobile Links");
			}
		}

		public static ActionTrackingEvent UniversalBoardDeepLink {
			get {
				return new ActionTrackingEvent("Opened Universal Board Deep Link", SegmentCategory.Board, "Board Deep Link Opened", "Via Universal Links");
			}
		}

		public static ActionTrackingEvent MenuOpened {
			get {
				return new ActionTrackingEvent("Opened Menu", SegmentCategory.Menu, "Menu Tapped", "Opened");
			}
		}

		public static ActionTrackingEvent OverrideEnvironmentDeepLink {
			get {
				return new ActionTrackingEvent("Opened Override Environment Deep Link", SegmentCategory.User, "User Deep Link Opened", "Override Environment");
			}
		}

		/// <summary>
		/// RefreshMyCards and RefreshTaskCards share the label Refreshed Cards; the category and
		/// the third argument keep them apart.
		/// </summary>
		public static ActionTrackingEvent RefreshMyCards {
			get {
				return new ActionTrackingEvent("Refreshed Cards", SegmentCategory.MyCards, "My Cards Refreshed", "Via Pull to Refresh");
			}
		}

		public static ActionTrackingEvent RefreshTaskCards {
			get {
				return new ActionTrackingEvent("Refreshed Cards", SegmentCategory.Card, "Card Refreshed", "Taskboard");
			}
		}

		/// <summary>
		/// Label and third argument are both Card Updated, which the WIP override comment events
		/// also use as their third argument.
		/// </summary>
		public static ActionTrackingEvent SaveCard {
			get {
				return new ActionTrackingEvent("Card Updated", SegmentCategory.Card, "Card Updated", "Via Card Details");
			}
		}

		public static ActionTrackingEvent BoardSelected {
			get {
				return new ActionTrackingEvent("Selected a Board", SegmentCategory.BoardList, "Board List Tapped", "Board Selected");
			}
		}

		/// <summary>
		/// Sibling of BoardSelected under Board List Tapped, differing in label and last argument.
		/// </summary>
		public static ActionTrackingEvent RecentBoardTapped {
			get {
				return new ActionTrackingEvent("Selected a Recent Board", SegmentCategory.BoardList, "Board List Tapped", "Selected Recent Board");
			}
		}

		/// <summary>
		/// Submitting a login and a successful login are separate events; see SuccessfulBasicLogin
		/// and SuccessfulTokenLogin.
		/// </summary>
		public static ActionTrackingEvent Login {
			get {
				return new ActionTrackingEvent("Submitted Login", SegmentCategory.User, "User Tapped", "Submitted Login");
			}
		}

		/// <summary>
		/// The last argument Use Existing pairs with Add New on AddNewLogin, both under User
		/// Tapped.
		/// </summary>
		public static ActionTrackingEvent Account {
			get {
				return new ActionTrackingEvent("Tapped Account", SegmentCategory.User, "User Tapped", "Use Existing");
			}
		}

		public static ActionTrackingEvent AddCameraAttachment {
			get {
				return new ActionTrackingEvent("Tapped Add Camera Attachment", SegmentCategory.Card, "Card Tapped", "Add Camera Attachment");
			}
		}

		/// <summary>
		/// Add-card actions differ by category: Board for board cards, Card for task cards, MyCards
		/// for my cards.
		/// </summary>
		public static ActionTrackingEvent AddBoardCard {
			get {
				return new ActionTrackingEvent("Tapped Add Board Card", SegmentCategory.Board, "Board Tapped", "Add Card");
			}
		}

		public static ActionTrackingEvent AddTaskCard {
			get {
				return new ActionTrackingEvent("Tapped Add Task Card", SegmentCategory.Card, "Card Tapped", "Add Taskcard");
			}
		}

		public static ActionTrackingEvent AddMyCard {
			get {
				return new ActionTrackingEvent("Tapped Add My Card", SegmentCategory.MyCards, "My Cards Tapped", "Add Card");
			}
		}
		public static ActionTrackingEvent AddComment {
			get {
				return new ActionTrackingEvent("Tapped Add Comment", SegmentCategory.Card, "Card Tapped", "Add Comment");
			}
		}

		/// <summary>
		/// Camera and file attachments share category and third argument; only the label and the
		/// last argument differ.
		/// </summary>
		public static ActionTrackingEvent AddFileAttachment {
			get {
				return new ActionTrackingEvent("Tapped Add File Attachment", SegmentCategory.Card, "Card Tapped", "Add File Attachment");
			}
		}

		public static ActionTrackingEvent AddNewLogin {
			get {
				return new ActionTrackingEvent("Tapped Add New Login", SegmentCategory.User, "User Tapped", "Add New");
			}
		}

		/// <summary>
		/// BoardConnectionTapped and BoardConnectionsTapped differ by one letter in name but use
		/// different categories and third arguments.
		/// </summary>
		public static ActionTrackingEvent BoardConnectionTapped {
			get {
				return new ActionTrackingEvent("Tapped Board Connection From List", SegmentCategory.BoardList, "Board List Tapped", "With Connections");
			}
		}

		/// <summary>
		/// The {0} slot sits inside brackets after Is tappable.
		/// </summary>
		public static ActionTrackingEvent BoardConnectionsTapped {
			get {
				return new ActionTrackingEvent("Tapped Board Connections [Is tappable: {0}]", SegmentCategory.Card, "Card Tapped", "Opened Connected Board List");
			}
		}

		/// <summary>
		/// Cancel counterpart of ReturnToBoardTapped; both use Board Tapped.
		/// </summary>
		public static ActionTrackingEvent ReturnToBoardCanceled {
			get {
				return new ActionTrackingEvent("Tapped Cancel Return to Board", SegmentCategory.Board, "Board Tapped", "Cancel Return to Board");
			}
		}

		public static ActionTrackingEvent CardProperty {
			get {
				return new ActionTrackingEvent("Tapped Card [{0}] Property", SegmentCategory.Card, "Card Tapped", "Property");
			}
		}

		/// <summary>
		/// Closes the connections list; CloseBoardsList is the plain list's counterpart, with
		/// Closed as its last argument.
		/// </summary>
		public static ActionTrackingEvent CloseBoardConnectionsList {
			get {
				return new ActionTrackingEvent("Tapped Close Board Connections List", SegmentCategory.BoardList, "Board List Tapped", "Closed With Connections");
			}
		}

		public static ActionTrackingEvent ConnectionsTooltip {
			get {
				return new ActionTrackingEvent("Tapped Connections Tooltip", SegmentCategory.Card, "Card Tapped", "Connections Tooltip");
			}
		}

		/// <summary>
		/// Login-side twin of ContactSupport, with the same label but SegmentCategory.User and User
		/// Tapped.
		/// </summary>
		public static ActionTrackingEvent LoginContactSupport {
			get {
				return new ActionTrackingEvent("Tapped Contact Support", SegmentCategory.User, "User Tapped", "Contact Support");
			}
		}

		/// <summary>
		/// A separate event from EnteredUnknownHostname, though both use User Tapped.
		/// </summary>
		public static ActionTrackingEvent HostnameContinueTapped {
			get {
				return new ActionTrackingEvent("Tapped Continue on Hostname Page", SegmentCategory.User, "User Tapped", "Organization Continue");
			}
		}

		/// <summary>
		/// Uses Card Deleted as its third argument, unlike the other Card-category labels starting
		/// with Tapped, which use Card Tapped.
		/// </summary>
		public static ActionTrackingEvent DeleteCard {
			get {
				return new ActionTrackingEvent("Tapped Delete Card", SegmentCategory.Card, "Card Deleted", "Via Card Details");
			}
		}

		public static ActionTrackingEvent GoToBoardConnectionTapped {
			get {
				return new ActionTrackingEvent("Tapped Go To Board Connection", SegmentCategory.Card, "Card Tapped", "Go To Connected Board");
			}
		}

		/// <summary>
		/// Menu events share SegmentCategory.Menu and Menu Tapped and are told apart by the last
		/// argument.
		/// </summary>
		public static ActionTrackingEvent MyBoardsMenuItem {
			get {
				return new ActionTrackingEvent("Tapped My Boards Menu Item", SegmentCategory.Menu, "Menu Tapped", "My Boards");
			}
		}

		public static ActionTrackingEvent MyCardsMenuItem {
			get {
				return new ActionTrackingEvent("Tapped My Cards Menu Item", SegmentCategory.Menu, "Menu Tapped", "My Cards");
			}
		}

		/// <summary>
		/// Refreshing and reloading a board are separate events with matching label and last
		/// argument.
		/// </summary>
		public static ActionTrackingEvent RefreshBoard {
			get {
				return new ActionTrackingEvent("Tapped Refresh Board", SegmentCategory.Board, "Board Tapped", "Refresh Board");
			}
		}

		public static ActionTrackingEvent ReloadBoard {
			get {
				return new ActionTrackingEvent("Tapped Reload Board", SegmentCategory.Board, "Board Tapped", "Reload Board");
			}
		}

		public static ActionTrackingEvent ReturnToBoardTapped {
			get {
				return new ActionTrackingEvent("Tapped Return to Board", SegmentCategory.Board, "Board Tapped", "Return to Board");
			}
		}

		/// <summary>
		/// The help link and the button for the reminder email are separate events; their last
		/// arguments differ by the word Link.
		/// </summary>
		public static ActionTrackingEvent SendReminderEmailHelpLinkTapped {
			get {
				return new ActionTrackingEvent("Tapped Send Reminder Email Help Link", SegmentCategory.User, "User Tapped", "Send Reminder Email Link");
			}
		}

		public static ActionTrackingEvent SendReminderEmailButtonTapped {
			get {
				return new ActionTrackingEvent("Tapped Send Reminder Email Button", SegmentCategory.User, "User Tapped", "Send Reminder Email");
			}
		}

		public static ActionTrackingEvent SwitchAccountMenuItem {
			get {
				return new ActionTrackingEvent("Tapped Switch Account Menu Item", SegmentCategory.Menu, "Menu Tapped", "Switch Account");
			}
		}

		/// <summary>
		/// Opening and closing the boards list share Board List Tapped, with Opened or Closed as
		/// the last argument.
		/// </summary>
		public static ActionTrackingEvent CloseBoardsList {
			get {
				return new ActionTrackingEvent("Tapped to Close Boards List", SegmentCategory.BoardList, "Board List Tapped", "Closed");
			}
		}

		public static ActionTrackingEvent OpenBoardsList {
			get {
				return new ActionTrackingEvent("Tapped to Open Boards List", SegmentCategory.BoardList, "Board List Tapped", "Opened");
			}
		}

		/// <summary>
		/// Both successful-login events share label, category and third argument; only the last
		/// argument, Via Basic Auth or Via Apps &amp; Devices, separates them.
		/// </summary>
		public static ActionTrackingEvent SuccessfulBasicLogin {
			get {
				return new ActionTrackingEvent("User Login Successful", SegmentCategory.User, "User Logged In", "Via Basic Auth");
			}
		}

		public static ActionTrackingEvent SuccessfulTokenLogin {
			get {
				return new ActionTrackingEvent("User Login Successful", SegmentCategory.User, "User Logged In", "Via Apps & Devices");
			}
		}

		public static ActionTrackingEvent EmailReminderMessageDismissed {
			get {
				return new ActionTrackingEvent("Dismissed Email Reminder Message", SegmentCategory.User, "User Tapped", "Dismiss Email Reminder");
			}
		}

		/// <summary>
		/// The allowed and denied permission events mirror each other and differ only in the verb
		/// in the label and last argument.
		/// </summary>
		public static ActionTrackingEvent UserAllowedNotificationPermissions {
			get {
				return new ActionTrackingEvent("User Allowed Notification Permissions", SegmentCategory.User, "User Tapped", "Allowed Notification Permissions");
			}
		}

		public static ActionTrackingEvent UserDeniedNotificationPermissions {
			get {
				return new ActionTrackingEvent("User Denied Notification Permissions", SegmentCategory.User, "User Tapped", "Denied Notification Permissions");
			}
		}

		#region Page Events
		/// <summary>
		/// The last argument is string.Empty here, as on most page events; only AssignedCards,
		/// SubscribedCards, the three Tasks pages and BoardConnections set it.
		/// </summary>
		public static PageTrackingEvent AccountPage {
			get {
				return new PageTrackingEvent("Account Page", SegmentCategory.User, "Account", "User List Viewed", string.Empty);
			}
		}

		/// <summary>
		/// The Assigned and Subscribed pages share SegmentCategory.MyCards and the string My Cards
		/// Viewed.
		/// </summary>
		public static PageTrackingEvent AssignedCards {
			get {
				return new PageTrackingEvent("Assigned Cards Page", SegmentCategory.MyCards, "Assigned Cards", "Assigned", "My Cards Viewed");
			}
		}

		public static PageTrackingEvent SubscribedCards {
			get {
				return new PageTrackingEvent("Subscribed Cards Page", SegmentCategory.MyCards, "Subscribed Cards", "Subscribed", "My Cards Viewed");
			}
		}

		public static PageTrackingEvent CardDetails {
			get {
				return new PageTrackingEvent("Details Page", SegmentCategory.Card, "Details", "Card Details Viewed", string.Empty);
			}
		}

		public static PageTrackingEvent CardComments {
			get {
				return new PageTrackingEvent("Comments Page", SegmentCategory.Card, "Comments", "Card Comments Viewed", string.Empty);
			}
		}

		public static PageTrackingEvent CardAttachments {
			get {
				return new PageTrackingEvent("Attachments Page", SegmentCategory.Card, "Attachments", "Card Attachments Viewed", string.Empty);
			}
		}

		public static PageTrackingEvent TasksToDo {
			get {
				return new PageTrackingEvent("Tasks Page - Todo", SegmentCategory.Card, "Tasks", "Card Tasks Viewed", "Todo");
			}
		}

		public static PageTrackingEvent TasksDoing {
			get {
				return new PageTrackingEvent("Tasks Page - Doing", SegmentCategory.Card, "Tasks", "Card Tasks Viewed", "Doing");
			}
		}

		public static PageTrackingEvent TasksDone {
			get {
				return new PageTrackingEvent("Tasks Page - Done", SegmentCategory.Card, "Tasks", "Card Tasks Viewed", "Done");
			}
		}

		/// <summary>
		/// BoardPage uses SegmentCategory.Board, while BoardsPage uses SegmentCategory.BoardList.
		/// </summary>
		public static PageTrackingEvent BoardPage {
			get {
				return new PageTrackingEvent("Board Page", SegmentCategory.Board, "Board", "Board Viewed", string.Empty);
			}
		}

		public static PageTrackingEvent LoginPage {
			get {
				return new PageTrackingEvent("Login Page", SegmentCategory.User, "Login", "Login Viewed", string.Empty);
			}
		}

		public static PageTrackingEvent BoardsPage {
			get {
				return new PageTrackingEvent("Boards Page", SegmentCategory.BoardList, "Board List", "Board List Viewed", string.Empty);
			}
		}

		/// <summary>
		/// Shares SegmentCategory.Card with the WIP override comment action events.
		/// </summary>
		public static PageTrackingEvent WipOverrideComment {
			get {
				return new PageTrackingEvent("WIP Override Comment Page", SegmentCategory.Card, "WIP Override Comment", "WIP Override Comment Viewed", string.Empty);
			}
		}

		public static PageTrackingEvent CardConnections {
			get {
				return new PageTrackingEvent("Connections Page", SegmentCategory.Card, "Connections", "Card Connections Viewed", string.Empty);
			}
		}

		/// <summary>
		/// Shares Board List and Board List Viewed with BoardsPage; the last argument With
		/// Connections marks the connections list.
		/// </summary>
		public static PageTrackingEvent BoardConnections {
			get {
				return new PageTrackingEvent("Board Connections List Page", SegmentCategory.BoardList, "Board List", "Board List Viewed", "With Connections");
			}
		}

		/// <summary>
		/// Same category as LoginPage, AccountPage and EmailReminderPage.
		/// </summary>
		public static PageTrackingEvent Hostname {
			get {
				return new PageTrackingEvent("Hostname Page", SegmentCategory.User, "Hostname", "User Hostname Viewed", string.Empty);
			}
		}

		public static PageTrackingEvent EmailReminderPage {
			get {
				return new PageTrackingEvent("Email Reminder Page", SegmentCategory.User, "Email Reminder", "Email Reminder Viewed", string.Empty);
			}
		}
		#endregion
	}
}
