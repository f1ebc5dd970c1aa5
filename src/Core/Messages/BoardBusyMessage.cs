/*
 * Messenger message that carries a single busy flag from a sender, with a readable ToString.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages {

	public class BoardBusyMessage : TinyMessageBase {

		public BoardBusyMessage (object sender, bool isBusy) : base(sender)
		{
			this.IsBusy = isBusy;
		}

  		public bool IsBusy { get; set; }

		public override string ToString() {
			return string.Format("[BoardBusyMessage: IsBusy={0}]", this.IsBusy);
		}
	}
}
