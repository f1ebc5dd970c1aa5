/*
 * Adds nothing to MenuMessage; its own type is what sets it apart.
 */
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Core.Messages {
	public class WipOverrideMenuMessage : MenuMessage {
		public WipOverrideMenuMessage (object sender, MenuOption menuOption) : base (sender, menuOption) {}
	}
}
