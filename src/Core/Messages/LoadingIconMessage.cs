/*
 * Generic TinyMessenger message carrying one read-only value of type T; ToString shows that value
 * and leaves the slot empty when it is null.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class LoadingIconMessage<T> : TinyMessageBase
    {
        public LoadingIconMessage(object sender, T content) : base(sender)
        {
            Content = content;
        }

        public T Content { get; private set; }

        public override string ToString()
        {
            return string.Format("[LoadingIconMessage: Content={0}]", Content);
        }
    }
}
