/*
 * Connectivity and Wi-Fi state broadcasts are handed by the receiver to an intent service. The
 * service calls the shared reachability manager so it rechecks the active network and raises its
 * change event. The receiver does no work itself, and the service resolves the manager from the
 * container on first use.
 */
using Android.App;
using Android.Content;
using JalvaLix.Core.Interfaces;

namespace JalvaLix.Droid.Application
{
    [BroadcastReceiver]
    [IntentFilter(new[] { "android.net.conn.CONNECTIVITY_CHANGE" })]
    [IntentFilter(new[] { "android.net.wifi.WIFI_STATE_CHANGED" })]
    public class ConnectionBroadcastReciever : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            ConnectionIntentService.RunIntentInService(context, intent);
        }
    }

    [Service]
    public class ConnectionIntentService : IntentService
    {
        ReachabilityManager _reachabilityManager;

        public static void RunIntentInService(Context context, Intent intent)
        {
            // Points the received broadcast intent at this service, so StartService delivers the
            // same intent to OnHandleIntent.
            intent.SetClass(context, typeof(ConnectionIntentService));
            context.StartService(intent);
        }

        protected override void OnHandleIntent(Intent intent)
        {           
            if (_reachabilityManager == null)
                _reachabilityManager = TinyIoC.TinyIoCContainer.Current.Resolve<IReachabilityManager>() as ReachabilityManager;

            _reachabilityManager.TryUpdateHasConnection();
        }
    }
}
