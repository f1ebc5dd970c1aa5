/*
 * Abstract base for messenger payloads that carry one menu option. Its ToString names the concrete
 * subclass.
 */
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public abstract class MenuMessage : TinyMessageBase
    {
        protected MenuMessage(object sender, MenuOption menuOption) : base(sender)
        {
            MenuOption = menuOption;
        }

        public MenuOption MenuOption { get; private set; }

        public override string ToString()
        {
            return string.Format("[{0}: MenuOption={1}]", GetType().Name, MenuOption);
        }
    }
}
