/*
 * File-system helpers behind ILocalFileUtility, with platform-specific parts such as MIME types
 * and external storage left abstract. Store writes a download's stream to disk and creates the
 * target folder if it is missing. While the copy runs, it listens on the messenger hub so a
 * CancelFileTransferMessage can stop it. Store reports cancellation or failure by returning false
 * rather than throwing. PurgeDirectory deletes files older than a given number of days.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Extensions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Logging;
using TinyMessenger;

namespace JalvaLix.Core.Utility
{
	public abstract class LocalFileUtilityBase : ILocalFileUtility
	{
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly ITinyMessengerHub _messengerHub;

		protected LocalFileUtilityBase(ITinyMessengerHub messengerHub)
		{
			_messengerHub = messengerHub;
		}

		/// <summary>
		/// Supplied by each platform subclass.
		/// </summary>
		public abstract string GetMimeType(string url);
		public abstract string GetFileName(string filePath);
		public abstract string ExternalStorageDir { get; }
		public abstract bool IsExternalStorageAvailable { get; }
		public string GetFileExtension(string fileName)
		{
            return FileUtility.GetFileExtension(fileName);
		}
	    public long GetFileSize(string filePath)
	    {
	        // FileInfo.Length throws FileNotFoundException when the file does not exist.
	        return new FileInfo(filePath).Length;
	    }
		public bool IsValidFile(string filePath)
		{
			if (filePath == null)
				return false;
			var file = new FileInfo(filePath);
			// A zero-length file counts as invalid, the same as a missing one.
			return file.Exists && file.Length > 0;
		}

		public void Delete(string filePath)
		{
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
		}

		public void DeleteDirectory(string path)
		{
			var dir = new DirectoryInfo(path);

			if (dir.Exists)
			{
				// true deletes the contents recursively; without it a non-empty directory throws.
				dir.Delete(true);
			}
		}

		public async Task<bool> Store(string filePath, DownloadResult result, IProgress<ProgressReporterBytes> progressReporter = null)
		{
			// The download stream is disposed when Store returns, on every path.
			using (var stream = result.Stream)
			{
				var file = new FileInfo(filePath);

				var folder = file.Directory;

				if (folder != null && !folder.Exists)
				{
					folder.Create();
				}

				using (var cancellationTokenSource = new CancellationTokenSource())
				{
					// The handler does not check which transfer the message is for, so any
					// CancelFileTransferMessage cancels every Store running at that time.
					Action<CancelFileTransferMessage> cancelAction = delegate (CancelFileTransferMessage message)
					{
						log.Debug("CancelFileTransferMessage received.");

						if (cancellationTokenSource == null)
						{
							log.Debug("Token source was null");
							return;
						}

						cancellationTokenSource.Cancel();
					};

					// The subscription is made before copying starts and is removed in finally, so
					// the handler never fires after the token source is disposed.
					var token = _messengerHub.Subscribe(cancelAction);

					try
					{
						// FileMode.Create truncates any existing file at filePath before writing.
						using (var fileStream =
							new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
						{
							// The token, the progress reporter and ContentLength all go to the
							// CopyToAsync extension, so cancellation and progress depend on it.
							await
								stream.CopyToAsync(fileStream, cancellationTokenSource.Token, progressReporter,
									result.ContentLength);
						}
					}
					catch (OperationCanceledException)
					{
						log.Debug("Copying, Download cancelled.");

						// A cancelled copy returns false, and the partly written file is left in
						// place.
						return false;
					}
					catch (Exception exception)
					{
						log.Error("Copying", exception);
						return false;
					}
					finally
					{
						_messengerHub.Unsubscribe<CancelFileTransferMessage>(token);
					}
				}
			}

			return true;
		}

		public Stream CreateFileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, bool useAsync)
		{
			return new FileStream(path, mode, access, share, bufferSize, useAsync);
		}

		public void PurgeDirectory(string path, int cacheDurationInDays)
		{
			var dir = new DirectoryInfo(path);

			if(dir.Exists)
			{
				// For example, with 7 the cutoff is seven days before now in UTC; with 0, every
				// file created before now is removed.
				var purgeDateUtc = DateTime.UtcNow.AddDays(-cacheDurationInDays);

				// GetFiles reads only the top level, so files in subdirectories are never purged.
				var files = from f in dir.GetFiles()
					where f.CreationTimeUtc < purgeDateUtc
							select f;      

				foreach (var file in files)
				{
					file.Delete();
				}
			}
		}
    }
}
