/*
 * Tracks whether the device has a connected active network, reading it once at construction and
 * again on each TryUpdateHasConnection call. ConnectionChanged fires only when a recheck flips
 * HasConnection, and it carries the new value.
 */
using System;
using Android.Content;
using Android.Net;
using JalvaLix.Core.Interfaces;

namespace JalvaLix.Droid.Application
{
	public class ReachabilityManager : IReachabilityManager
	{
		private readonly ConnectivityManager _connectivityManager;

		public ReachabilityManager(Context context)
		{
			_connectivityManager = (ConnectivityManager) context.GetSystemService(Context.ConnectivityService);
			UpdateNetworkStatus();
		}

		public void TryUpdateHasConnection()
		{
			bool hasConnectionBefore = HasConnection;
	
			UpdateNetworkStatus();

			if (hasConnectionBefore != HasConnection && ConnectionChanged != null)
				ConnectionChanged(this, new ConnectionChangedEventArgs(HasConnection));
		}


		private void UpdateNetworkStatus()
		{
			NetworkInfo activeConnection = _connectivityManager.ActiveNetworkInfo;
			// A null ActiveNetworkInfo means there is no default network, so it counts as
			// disconnected.
			HasConnection = activeConnection != null && activeConnection.IsConnected;
		}

		public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

		public bool HasConnection { get; set; }

	}
}
