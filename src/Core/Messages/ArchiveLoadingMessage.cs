using System;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	/// <summary>
	/// Reports archive loading progress, like BoardLoadingMessage does for the board.
	/// </summary>
	public class ArchiveLoadingMessage <T> : TinyMessageBase
	{
		public ArchiveLoadingMessage (Object sender, T content, bool success = true) : base (sender)
		{
			Content = content;
			Success = success;
		}

		public T Content { get; private set; }

		public bool Success { get; private set; }
	}
}
