using System;
using JalvaLix.Core.Logging;
using TinyMessenger;

namespace JalvaLix.Droid
{
    /// <summary>
    /// A subscriber's exception is logged instead of reaching the publisher.
    /// </summary>
    public class MessageSubscriberErrorHandler : ISubscriberErrorHandler
    {
        static readonly ILog _log = LogManager.GetLogger(typeof(MessageSubscriberErrorHandler));

        public void Handle(ITinyMessage message, Exception exception)
        {
            _log.Error(exception, "A subscriber to {0} failed.", message.GetType().Name);
        }
    }
}
