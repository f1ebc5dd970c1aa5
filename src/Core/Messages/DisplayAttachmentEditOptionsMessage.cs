/*
 * Asks listeners to show edit options for one attachment and carries its view model, which stays
 * settable afterwards.
 */
namespace JalvaLix.Core.Messages
{
	using ViewModels;
	using TinyMessenger;

	public class DisplayAttachmentEditOptionsMessage : TinyMessageBase
	{
		public DisplayAttachmentEditOptionsMessage(object sender, AttachmentViewModel viewModel) : base(sender)
		{
			this.Attachment = viewModel;
		}

		public AttachmentViewModel Attachment { get; set; }
	}
}
