/*
 * Shows a two-item list dialog, titled with the app name, for choosing between picking a file and
 * capturing a camera image. The choice is not acted on here. It becomes an
 * AddFileAttachmentMessage or an AddCameraAttachmentMessage, published through the resolved
 * message service for subscribers to handle.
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
using JalvaLix.Droid.Activities;
using Android.Support.V7.App;
using Android.Content;
using JalvaLix.Core;

namespace JalvaLix.Droid.Fragments.Dialog
{
	public class AddAttachmentDialogFragment : Android.Support.V4.App.DialogFragment
	{
		public AddAttachmentDialogFragment()
		{
			// Both services come from the global TinyIoC container at construction, so they must
			// be registered before this dialog is created.
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
		}

		public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var builder = new Android.Support.V7.App.AlertDialog.Builder (Activity);
			builder.SetTitle (_applicationSettings.AppName)
				.SetItems(new string[]{ "Choose A File", "Capture Image With Camera"}, (sender, e) =>
				{
					// e.Which is the index of the tapped label in the array above, so reordering
					// the labels changes which message each one sends.
					switch(e.Which)
					{
						case 0:
							_messageService.Publish(new AddFileAttachmentMessage(this));
							break;
						case 1:
							_messageService.Publish(new AddCameraAttachmentMessage(this));
							break;
						default:
							break;
					}
				});
			return builder.Create ();
		}

		readonly IMessageService _messageService;
		readonly IApplicationSettings _applicationSettings;
	}
}
