/*
 * Distinct message type that passes its sender and menu option straight to MenuMessage.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class SelectOrganizationsMenuMessage : MenuMessage
	{
		public SelectOrganizationsMenuMessage (object sender, MenuOption menuOption)
			: base (sender, menuOption)
		{
		}
	}
}
