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

		void Purge(ActionContext actionContext);
	}
}
