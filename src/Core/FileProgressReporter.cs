/*
 * Turns byte-progress reports into overlay messages, published through the message service that is
 * resolved from TinyIoC. The constructor hooks SendProgressMessages to the ProgressChanged event
 * that Progress raises for each Report call. Each report is then handled on a task started through
 * TaskUtility.Run.
 */
using System;
using JalvaLix.Core.Messages;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Utility;
using TinyIoC;

namespace JalvaLix.Core
{
    public class FileProgressReporter : Progress<ProgressReporterBytes>
    {
        private readonly IMessageService _messageService;

        private bool _stopLoading;

        private readonly string _fileName;

        public FileProgressReporter(bool stopLoading = false, string fileName = null)
        {
            _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();

            _stopLoading = stopLoading;
            _fileName = fileName;

            ProgressChanged += SendProgressMessages;
        }

        private void SendProgressMessages(object s, ProgressReporterBytes args)
        {
            TaskUtility.Run(() =>
            {
                // When the reporter is built with stopLoading, the first report also stops the
                // loading icon. The flag is then cleared, so this happens once.
                if (_stopLoading)
                {
                    _stopLoading = false;
                    _messageService.PublishAsync(new LoadingOverlayMessage<LoadingIconState>(this, LoadingIconState.Stop));
                }
                if (args.IsStart) _messageService.PublishAsync(new ProgressOverlayMessage<ProgressOverlayState>(this, ProgressOverlayState.Start, args));

                // A finished report publishes only Stop. Any other report publishes Progress, and
                // a start report publishes Start before it.
                if (args.IsFinished) _messageService.PublishAsync(new ProgressOverlayMessage<ProgressOverlayState>(this, ProgressOverlayState.Stop, args));
                else
                {
                    // A file name given to the constructor replaces the one carried in the report.
                    args.Filename = _fileName ?? args.Filename;
                    _messageService.PublishAsync(new ProgressOverlayMessage<ProgressOverlayState>(this, ProgressOverlayState.Progress, args));
                }
            });
        }
    }
}
