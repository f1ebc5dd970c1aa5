/*
 * Defines a TinyMessenger message that carries a typed payload from its sender; ToString embeds
 * the payload's own string form.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class ShowReloadButtonMessage<T> : TinyMessageBase
    {
        public ShowReloadButtonMessage(object sender, T content) : base(sender)
        {
            Content = content;
        }

        public T Content { get; private set; }
        public override string ToString()
        {
            return string.Format("[ShowReloadButtonMessage: Content={0}]", Content);
        }
    }
}
