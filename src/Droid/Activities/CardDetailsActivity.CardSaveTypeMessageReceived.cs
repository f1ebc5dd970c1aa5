using Android.Widget;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Fragments;

namespace JalvaLix.Droid.Activities {
	public partial class CardDetailsActivity
	{
		/// <summary>
		/// A delete closes the screen, starting the caller's screen first after a deep link. An
		/// update stops the overlay, then closes an open WIP comment page on success, asks for a
		/// WIP comment when the server needs one, or shows why the save failed.
		/// </summary>
		private void CardSaveTypeMessageReceived (CardSaveMessage message)
		{
			switch (message.CardSaveType) {
			case CardSaveType.Delete:
				RunOnUiThread (() => {
					StopLoadingIcon ();
					if (_isDeepLink)
						StartPreviousActivity ();
					Finish ();
				});
				break;
			case CardSaveType.Update:
				RunOnUiThread (() => {
					StopLoadingIcon ();
					var fm = SupportFragmentManager;
					var wipTag = typeof(WipOverrideCommentFragment).ToString ();
					var wipIsOnTop = fm.BackStackEntryCount > 0 && fm.GetBackStackEntryAt (fm.BackStackEntryCount - 1).Name == wipTag;
					switch (message.Response.ResponseType) {
					case SaveResponseType.Succeeded:
					case SaveResponseType.OfflineSucceeded:
						if (wipIsOnTop) {
							var transaction = fm.BeginTransaction ();
							fm.PopBackStack ();
							transaction.Commit ();
						}
						break;
					case SaveResponseType.WipOverrideCommentRequired:
						if (!wipIsOnTop) {
							var transaction = fm.BeginTransaction ();
							transaction.Replace (Resource.Id.card_details, new WipOverrideCommentFragment (message.Sender as ICardPropertyViewModel, CardSaveType.Details), wipTag);
							transaction.AddToBackStack (wipTag);
							transaction.Commit ();
						}
						break;
					default:
						Toast.MakeText (this, StringUtility.FormatSafely ("An error occurred while updating the Card. {0}", message.Response.SaveMessage), ToastLength.Long).Show ();
						break;
					}
				});
				break;
			}
		}
	}
}
