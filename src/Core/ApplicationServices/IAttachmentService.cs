/*
 * Declares attachment handling for cards: checks on file size, extension and validity, local files
 * looked up by attachment id, and upload, download and delete calls that return save responses.
 * Attachments saved offline are kept as OfflineAttachment entries, which can be listed, resent and
 * settled. It also inherits the local cache and file system storage contracts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
	public interface IAttachmentService : ILocalCacheStorage, ILocalFileSystemStorage
	{
		/// <summary>
		/// The size and extension checks take the Board, so the limits can differ per board, while
		/// IsValidFile takes only a path.
		/// </summary>
		bool AllowsFileSize (Board board, string filePath, ActionContext actionContext);
		bool AllowsFileExtension (Board board, string filename, ActionContext actionContext);
		bool IsValidFile (string filePath);

		bool IsLoaded (long attachmentId);
		bool CanStore();
		Task<List<Attachment>> Get (Card card, ActionContext actionContext);
		/// <summary>
		/// Returns only a bool rather than the file; GetFilePath gives the local path by attachment
		/// id.
		/// </summary>
		Task<bool> Download (Card card, long attachmentId, IProgress<ProgressReporterBytes> progressReporter, ActionContext actionContext);
		string GetFilePath (long attachmentId);
		Task<CardSaveResponse> Save (Card card, Board board, Attachment attachment, string filePath, ActionContext actionContext, bool cancellable, IProgress<ProgressReporterBytes> progressReporter = null);
		Task<CardSaveResponse> Delete (Card card, long attachmentId, ActionContext actionContext);

		Task<List<OfflineAttachment>> GetOfflineAttachments(ActionContext actionContext);
		Task DeleteOfflineAttachment(long id, ActionContext actionContext);
		/// <summary>
		/// Uploads an attachment saved offline; while still offline it stays queued.
		/// </summary>
		Task<CardSaveResponse> SaveAttachmentAsync(OfflineAttachment offlineAttachment, ActionContext actionContext);
		/// <summary>
		/// Settles a queued attachment with the server's final answer; it leaves the queue.
		/// </summary>
		Task UpdateOfflineAttachmentAsync(long id, SaveResponseType responseType, string message, ActionContext actionContext);

		void Purge (ActionContext actionContext);
	}
}
