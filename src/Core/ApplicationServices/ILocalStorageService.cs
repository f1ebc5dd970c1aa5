using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Local data cleanup.
	/// </summary>
	public interface ILocalStorageService
	{
        /// <summary>
        /// Related data is kept unless removeRelatedData is true.
        /// </summary>
        Task RemoveCards(ActionContext actionContext, bool removeRelatedData = false);
        void RemoveBoardsLite (ActionContext actionContext);
		/// <summary>
		/// Removes all data for one user id.
		/// </summary>
		Task RemoveAllData (long userId);
		void PurgeExpiredData (ActionContext actionContext);
		/// <summary>
		/// Deletes the user's local settings; false when external storage fails.
		/// </summary>
		bool DeleteSettings (long userId);
	}
}
