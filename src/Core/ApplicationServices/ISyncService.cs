/*
 * Starts a sync after a delay of 3000 unless told otherwise, and raises SyncCompleted.
 */
using System;
using System.Threading.Tasks;

namespace JalvaLix.Core.ApplicationServices
{
	public interface ISyncService 
	{
		event EventHandler<EventArgs> SyncCompleted;

		void Unsubscribe ();
		void ClearEventHandlers ();
        Task TryBeginSync(int delay = 3000);
	}
}
