/*
 * Generic TinyMessenger message carrying a content value of any type T, plus a Success flag that
 * is true unless the sender passes false.
 */
using System;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
	public class BoardLoadingMessage <T> : TinyMessageBase
	{
		public BoardLoadingMessage (Object sender, T content, bool success = true) : base (sender)
		{
			Content = content;
			Success = success;
		}

		public T Content { get; private set; }

		public bool Success { get; private set; }

		/// <summary>
		/// Only Content appears in the text, so two messages that differ only in Success print the
		/// same.
		/// </summary>
		public override string ToString ()
		{
			return string.Format ("[BoardLoadingMessage: Content={0}]", Content);
		}
	}
}
