/*
 * Shows a two-item list dialog, titled with the app name, for an attachment that already exists.
 * Edit Description publishes an EditAttachmentMessage, and Delete publishes a
 * DeleteAttachmentTappedMessage. Each message carries the attachment given to the constructor, and
 * the editing or deletion is left to the subscribers.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.ApplicationServices;
using TinyIoC;
using Android.Support.V7.App;
using Android.Content;
using JalvaLix.Core;

namespace JalvaLix.Droid.Fragments.Dialog
{
	public class EditAttachmentDialogFragment : Android.Support.V4.App.DialogFragment
	{
		public EditAttachmentDialogFragment(Attachment attachment)
		{
			// The attachment is kept as given and passed unchanged in either message.
			_attachment = attachment;
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
		}

		public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var builder = new Android.Support.V7.App.AlertDialog.Builder (Activity);
			builder.SetTitle (_applicationSettings.AppName)
				.SetItems(new string[]{ "Edit Description", "Delete"}, (sender, e) =>
				{
					// Indices follow the label array order: 0 means edit and 1 means delete; any
					// other value is ignored.
					switch(e.Which)
					{
						case 0:
							_messageService.Publish(new EditAttachmentMessage(this, _attachment));
							break;
						case 1:
							_messageService.Publish(new DeleteAttachmentTappedMessage(this, _attachment));
							break;
						default:
							break;
					}
				});
			return builder.Create ();
		}

		readonly IMessageService _messageService;
		readonly Attachment _attachment;
		readonly IApplicationSettings _applicationSettings;
	}
}
