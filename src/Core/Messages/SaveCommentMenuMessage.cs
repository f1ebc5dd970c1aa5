/*
 * Carries a sender and a MenuOption, both passed straight to MenuMessage.
 */
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Core.Messages {
	public class SaveCommentMenuMessage : MenuMessage {
		public SaveCommentMenuMessage (object sender, MenuOption menuOption) : base (sender, menuOption) {}
	}
}
