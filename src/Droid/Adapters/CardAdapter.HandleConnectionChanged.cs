using JalvaLix.Core.Interfaces;

namespace JalvaLix.Droid.Adapters
{
    public partial class CardAdapter
    {
        /// <summary>
        /// Keeps the connection state and redraws the rows on the UI thread, because the event may
        /// come from another thread.
        /// </summary>
        private void HandleConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            _isOnline = e.HasConnection;
            _activity.RunOnUiThread(NotifyDataSetChanged);
        }
    }
}
