using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace JalvaLix.Core.Extensions
{
	public static class StreamExtensions
	{
		/// <summary>
		/// Copies the stream while reporting to the optional reporter: a start report, one per
		/// chunk copied, and a finished report. totalBytes is 0 when the size is unknown.
		/// </summary>
		public static async Task CopyToAsync(this Stream source, Stream destination, CancellationToken cancellationToken, IProgress<ProgressReporterBytes> progressReporter, long totalBytes)
		{
			var buffer = new byte[81920];
			long bytesReceived = 0;
			int read;

			progressReporter?.Report(new ProgressReporterBytes(null, 0, totalBytes) { IsStart = true });

			while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
			{
				await destination.WriteAsync(buffer, 0, read, cancellationToken);
				bytesReceived += read;
				progressReporter?.Report(new ProgressReporterBytes(null, bytesReceived, totalBytes));
			}

			progressReporter?.Report(new ProgressReporterBytes(null, bytesReceived, totalBytes) { IsFinished = true });
		}
	}
}
