/*
 * Asks for navigation into the given lane, which subscribers can read but not replace.
 */
namespace JalvaLix.Core.Messages
{
	using Domain;
	using TinyMessenger;

	public class NavigateDownMessage : TinyMessageBase
	{
		private readonly Lane lane;

		public NavigateDownMessage(object sender, Lane lane)
			: base(sender)
		{
			this.lane = lane;
		}

		public Lane Lane
		{
			get { return lane; }
		}
	}
}
