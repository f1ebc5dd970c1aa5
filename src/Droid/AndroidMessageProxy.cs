/*
 * Hands TinyMessenger deliveries to an activity's UI thread, so subscribers can update views
 * safely.
 */
using Android.App;
using System;

namespace JalvaLix.Droid
{
    public class AndroidMessageProxy : TinyMessenger.ITinyMessageProxy
    {
        /// <summary>
        /// Weak, so the proxy does not keep a finished activity alive.
        /// </summary>
        readonly WeakReference<Activity> _activity;

        public AndroidMessageProxy(Activity activity)
        {
            _activity = new WeakReference<Activity>( activity );
        }

        /// <summary>
        /// Deliver a message
        /// </summary>
        public void Deliver( TinyMessenger.ITinyMessage message, TinyMessenger.ITinyMessageSubscription subscription )
        {
            Activity act;

            // If the activity has been collected, the message is dropped and the subscription is
            // not called.
            if ( _activity.TryGetTarget( out act ) )
            {
                act.RunOnUiThread( () =>
                {
                    subscription.Deliver( message );
                } );
            }
        }
    }
}
