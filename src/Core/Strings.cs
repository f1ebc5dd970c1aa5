/*
 * Holds the app's user-facing text as public static string fields in one static class, along with
 * a SQL date format and a few one-word tokens. View models read them by name, as the board view
 * models do for their titles. Entries containing {0} are composite format masks. A caller must
 * fill the {0} slot with String.Format before display, and calling it with no argument throws
 * FormatException.
 */
namespace JalvaLix.Core 
{
    public static class Strings
    {    
       /// <summary>
       /// "HH" is the 24-hour clock, so morning and afternoon times with the same clock reading
       /// format distinctly.
       /// </summary>
       public static string SqlDateFormat = "yyyy-MM-dd HH:mm:ss"; 
       /// <summary>
       /// These are static fields, not const or readonly, so any code can assign new text at
       /// runtime and every later read sees the new value.
       /// </summary>
       public static string CardTitleHint = "Card title is a required field."; 
       public static string CardTagsHint = "Enter Tags"; 
       public static string AddCard = "Add Card"; 
       public static string BoardsTitle = "Select Board"; 
       public static string AccountsTitle = "Accounts"; 
       public static string NoBoardsAvailableText = "No boards available."; 
       /// <summary>
       /// This and the next message form a pair: the first asks the user to pick any number of
       /// matching organizations, and the second asks them to narrow that to exactly one.
       /// </summary>
       public static string MultipleOrganizationsFoundMessage = "We found several organizations that match your credentials. Tap the ones you would like to use on this device and then tap Next."; 
       public static string SelectSingleOrganizationMessage = "Next, choose the one organization you would like to use right now."; 
       public static string RemoveUserDeviceTokenErrorMessage = "An error occurred while removing this account from our servers. Please log in to your account settings using a desktop browser to complete the removal of this device."; 
       /// <summary>
       /// Mask whose {0} is a name inserted before the word browser.
       /// </summary>
       public static string TokenAccountRemoveMessageMask = "This is an Apps & Devices login. If you choose to reuse this login from this device in future, you will need to reenable the device from the {0} browser application. Are you sure you wish to proceed?"; 
       /// <summary>
       /// The basic-account and token-account removal prompts differ: only the token one is a mask,
       /// and only it ends in a question.
       /// </summary>
       public static string BasicAccountRemoveMessage = "Removing this account will delete all of its related account avatars and other account data from this device."; 
       public static string DeleteUserFailedMessage = "An error occurred removing the account"; 
       public static string ExternalStorageNotAvailableMessage = "An error occurred accessing external storage while removing the account."; 
       public static string NoCards = "No cards to show."; 
       public static string OfflineTaskCardsMessage = "Cannot retrieve task cards while offline."; 
       /// <summary>
       /// {0} is the name of whatever is being deleted, and the question mark follows it directly.
       /// </summary>
       public static string ConfirmDeleteFileMessageMask = "Are you sure you want to delete {0}?"; 
       /// <summary>
       /// Paired labels for a two-choice prompt; the positive one is Yes and the negative one is
       /// No.
       /// </summary>
       public static string PositiveButtonText = "Yes"; 
       public static string NegativeButtonText = "No"; 
       /// <summary>
       /// All capitals, unlike the sentence-case messages around it.
       /// </summary>
       public static string AppOfflineMessage = "OFFLINE"; 
       public static string MyBoardsFeatureName = "My Boards"; 
       public static string NoArchiveOffline = "Cannot load Archive while offline."; 
       /// <summary>
       /// Unlike the display text around them, these three values are single tokens with no spaces
       /// or punctuation.
       /// </summary>
       public static string AssignedUserCellCheckmark = "checkmark"; 
       public static string AssignedUserCellNone = "none"; 
       public static string AssignedUsersCellIdentifier = "AssignedUsersCell"; 
       public static string MoveCardFailedMessage = "An error occurred moving the card. Please refresh the board."; 
       public static string MoveCardHelpText = "To move this card, tap a card, lane, lane header, or the drop card icon"; 
       /// <summary>
       /// {0} takes a lane name; the user variant on the next line takes a user name instead, and
       /// both require a reason for the override.
       /// </summary>
       public static string MoveCardWipOverrideAlertText = "Performing this action will cause the {0} lane to exceed its WIP (Work In Process) limit. You must specify a reason for performing this override."; 
       public static string AssignUserWipOverrideAlertText = "Performing this action will cause the WIP (Work in Process) limit to be exceeded for user: {0}. You must specify a reason for performing this override."; 
       /// <summary>
       /// The \n\n leaves a blank line between the description of the feature and the statement
       /// that this card has no connection; {0} is inserted at the very start.
       /// </summary>
       public static string NoConnectionsText = "{0}'s connections functionality allows you to create connections between a card and other cards.\n\nThis card does not have a connection."; 
       public static string ConnectionsUnavailableText = "Connection stats are currently unavailable."; 
       public static string NA = "N/A"; 
       public static string AllBoards = "All Boards"; 
       public static string RecentBoards = "Recent Boards"; 
       public static string GoToBoard = "Go to Board"; 
       public static string NotStarted = "Not Started"; 
       public static string NotCompleted = "Not Completed"; 
       /// <summary>
       /// Singular and plural forms come in pairs, here and in the two Latest Planned Finish
       /// messages, so the caller chooses one by the number of connected cards.
       /// </summary>
       public static string ConnectedCardsAreLate = "The connected cards are late."; 
       public static string ConnectedCardIsLate = "The connected card is late."; 
       public static string ConnectedCardsHaveErrors = "The connected cards' Latest Planned Finish date are set later than this card's Latest Planned Finish date."; 
       public static string ConnectedCardHasErrors = "The connected card's Latest Planned Finish date is set later than this card's Latest Planned Finish date."; 
       public static string StatsUnavailable = "Stats Unavailable"; 
       public static string ContactSupportText = "Contact Support"; 
       public static string GetConnectionsError = "An error occurred retrieving card connections."; 
       public static string InvalidCredentials = "Invalid Credentials."; 
       public static string LoginError = "An error occurred during log in."; 
       public static string PermissionDenied = "You do not have the necessary permission to perform this action."; 
       public static string AccountLinkExpired = "The account link is invalid or has expired."; 
       public static string AddDeviceError = "An error occurred while adding your device."; 
       public static string AccountLinkRemoved = "The account link has been removed."; 
       public static string Connections = "Connections"; 
       /// <summary>
       /// {0} receives the response code: formatting with 404 gives a message ending "Response code
       /// received was 404."
       /// </summary>
       public static string ApiErrorMessage = "A problem occurred while communicating with API. Response code received was {0}."; 
       public static string Backlog = "Backlog"; 
       public static string Archive = "Archive"; 
       public static string ClearRecentBoards = "Clear"; 
       /// <summary>
       /// A single multiplication-style cross character, not the letter x.
       /// </summary>
       public static string MultiplicationX = "✕"; 
       public static string Continue = "Continue"; 
       /// <summary>
       /// Lowercase and without punctuation, unlike the sentence-style messages.
       /// </summary>
       public static string Organization = "organization"; 
       public static string OrganizationsUrl = "Organization's URL"; 
       public static string ForgotOganizationsUrl = "Forgot your organization's URL?"; 
       public static string SendReminderEmail = "Send a reminder email."; 
       public static string EmailAddress = "Email Address"; 
       public static string Password = "Password"; 
       public static string LogIn = "Log In"; 
       /// <summary>
       /// {0} is inserted just before the closing period.
       /// </summary>
       public static string LoginUnauthorized = "We couldn't find a match for that username and password in {0}."; 
       public static string SendEmailHelpText = "Enter your email address to receive a reminder of the URLs associated with your account."; 
       public static string SendEmailButtonText = "Send Email"; 
       public static string SendEmailErrorText = "Something went wrong and we were unable to send you an email. Please try again."; 
       /// <summary>
       /// {0} is the address the reminder was sent to.
       /// </summary>
       public static string SendEmailSuccessText = "A reminder email has been sent to {0}."; 
       public static string CardStartDateText = "Planned Start"; 
       public static string CardFinishDateText = "Planned Finish"; 
       public static string UnauthorizedAccess = "You do not have the necessary permission to perform this action. Contact your administrator."; 
       public static string AttachmentPermissions = "Camera and Storage permissions are needed to add an attachment."; 
    }
}
