using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Comment service with a local cache. Comments written offline are held as OfflineComment
	/// until they are sent or deleted.
	/// </summary>
	public interface ICommentService : ILocalCacheStorage
	{
		Task<List<Comment>> Get (Card card, ActionContext actionContext);
		Task<CardSaveResponse> Save (Comment comment, ActionContext actionContext);

		Task<List<OfflineComment>> GetOfflineComments (ActionContext actionContext);
		Task DeleteOfflineComment (long id, ActionContext actionContext);
		/// <summary>
		/// Sends a comment written offline to the server.
		/// </summary>
		Task<CardSaveResponse> SaveCommentAsync (OfflineComment offlineComment, ActionContext actionContext);
		/// <summary>
		/// Settles a queued comment with the server's final answer; it leaves the queue.
		/// </summary>
		Task UpdateOfflineCommentAsync (long id, SaveResponseType responseType, string message, ActionContext actionContext);

		void Purge(ActionContext actionContext);
	}
}
