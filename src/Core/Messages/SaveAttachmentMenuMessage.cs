/*
 * A MenuMessage subtype with no added members, so only its type distinguishes it.
 */
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Core.Messages {
	public class SaveAttachmentMenuMessage : MenuMessage {
		public SaveAttachmentMenuMessage (object sender, MenuOption menuOption) : base (sender, menuOption) {}
	}
}
