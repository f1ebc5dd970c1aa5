/*
 * Object that subscribes and unsubscribes itself to messages, without arguments.
 */
namespace JalvaLix.Core.Interfaces
{
    public interface IMessageHandler
    {
        void Subscribe ();
        void Unsubscribe ();
    }
}
