/*
 * Runs work on the thread pool without waiting for it, logging any exception and passing it to an
 * optional callback instead of letting it escape. RunAsync ties a new cancellation source to the
 * messenger hub from the container: while the awaited action runs, each
 * CancelBackgroundTaskMessage calls Cancel on that source, and when the action ends the
 * subscription is dropped and the source disposed. Run gives a synchronous action the same error
 * handling, with no cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using TinyIoC;
using TinyMessenger;

namespace JalvaLix.Core.Utility
{
    public static class TaskUtility
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (TaskUtility));

        public static void RunAsync(Func<Task> action, Action<Exception> onExceptionAction = null)
        {
            // This source is disposed by the task once the action has finished and the cancel
            // handler has been unsubscribed, or here if the task could not be queued.
            var backgroundTaskCancellationToken = new CancellationTokenSource();
            try
            {
                var _messengerHub = TinyIoCContainer.Current.Resolve<ITinyMessengerHub>();
                Action<CancelBackgroundTaskMessage> OnCancelBackgroundTask = (message) =>
                {

                    log.Debug("CancelBackgroundTaskMessage received.");
                    if (backgroundTaskCancellationToken == null)
                    {
                        log.Debug("Cancellation Token source was null");
                        return;
                    }
                    backgroundTaskCancellationToken.Cancel();
                };

                Task.Run(async () =>
                {
                    // Subscribed inside the task, so cancel messages are heard only while this
                    // action is running.
                    var messageToken = _messengerHub.Subscribe<CancelBackgroundTaskMessage>(OnCancelBackgroundTask);
                    try
                    {
                        log.Debug("RunAsync Task Action Started");
                        await action();
                        log.Debug("RunAsync Task Action Completed");
                    }
                    catch (Exception exc)
                    {
                        // The exception is logged and handed to the callback, never rethrown,
                        // since the caller gets no task to observe.
                        log.Error(exc);
                        if (onExceptionAction != null)
                        {
                            onExceptionAction(exc);
                        }
                    }
                    finally
                    {
                        // Unsubscribing before disposing means a later cancel message no longer
                        // reaches the disposed source.
                        _messengerHub.Unsubscribe<CancelBackgroundTaskMessage>(messageToken);
                        backgroundTaskCancellationToken.Dispose();
                    }
                }, backgroundTaskCancellationToken.Token);
            }
            catch
            {
                // Reached when resolving the hub or queuing the task throws; no task owns the
                // source then, so it is disposed here before rethrowing.
                if (backgroundTaskCancellationToken != null)
                    backgroundTaskCancellationToken.Dispose();
                throw;
            }
        }

        public static void Run(Action action, Action<Exception> onExceptionAction = null)
        {
            // Returns at once; failures go only to the log and the callback.
            Task.Run(() =>
            {
                try
                {
                    action.Invoke();
                }
                catch(Exception exc)
                {
                    log.Error(exc);
                    if (onExceptionAction != null)
                    {
                        onExceptionAction.Invoke(exc);
                    }
                }
            });
        }
    }
}
