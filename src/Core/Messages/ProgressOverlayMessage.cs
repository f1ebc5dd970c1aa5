/*
 * Generic TinyMessenger message carrying a read-only value of type T and an optional
 * ProgressReporterBytes. The two-argument constructor leaves Progress null, and ToString shows
 * only Content.
 */
using System;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class ProgressOverlayMessage<T> : TinyMessageBase
	{
		public ProgressOverlayMessage(object sender, T content) : this(sender, content, null) { }

		public ProgressOverlayMessage(object sender, T content, ProgressReporterBytes progress) : base(sender)
		{
			Content = content;
			Progress = progress;
		}

		public T Content { get; private set; }

		public ProgressReporterBytes Progress { get; private set; }

		public override string ToString()
		{
			return string.Format("[ProgressOverlayMessage: Content={0}]", Content);
		}
	}
}
