/*
 * A generic message that carries content of type T for a loading overlay; ToString shows that
 * content, for example "[LoadingOverlayMessage: Content=True]" for a bool.
 */
namespace JalvaLix.Core.Messages
{
	using TinyMessenger;

	public class LoadingOverlayMessage<T> : TinyMessageBase
	{
		public LoadingOverlayMessage(object sender, T content) : base(sender)
		{
			this.Content = content;
		}

		public T Content { get; private set; }

		public override string ToString()
		{
			return string.Format("[LoadingOverlayMessage: Content={0}]", Content);
		}
	}
}
