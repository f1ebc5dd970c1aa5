using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	/// <summary>
	/// Published once a board's archive lanes have loaded.
	/// </summary>
	public class ArchiveLoadedMessage : TinyMessageBase
	{
		public ArchiveLoadedMessage(object sender) : base(sender) { }
	}
}
