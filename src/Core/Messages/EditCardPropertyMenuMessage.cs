/*
 * Pairs a sender with a MenuOption as a distinct MenuMessage type.
 */
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Core.Messages {
	public class EditCardPropertyMenuMessage : MenuMessage {
		public EditCardPropertyMenuMessage (object sender, MenuOption menuOption) : base (sender, menuOption) {}
	}
}
