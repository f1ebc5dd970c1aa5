/*
 * Publish/subscribe wrapper over TinyMessenger: a subscriber registers a delivery action per
 * message type, and Unsubscribe takes no message type.
 */
using System;
using TinyMessenger;

namespace JalvaLix.Core.ApplicationServices
{
    public interface IMessageService
    {
        /// <summary>
        /// Message types must derive from TinyMessageBase; the message proxy is optional.
        /// </summary>
        void Subscribe<T>(object subscriber, Action<T> deliveryAction, ITinyMessageProxy messageProxy = null) where T : TinyMessageBase;

        void Unsubscribe(object subscriber);

        bool IsSubscribed<T>(object subscriber);

        void Publish<TMessage>(TMessage message)
            where TMessage : class, ITinyMessage;

        /// <summary>
        /// Takes an optional AsyncCallback, the standard .NET asynchronous completion callback.
        /// </summary>
        void PublishAsync<TMessage>(TMessage message, AsyncCallback callback = null)
            where TMessage : class, ITinyMessage;
    }
}
