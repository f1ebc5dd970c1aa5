/*
 * Event data holding whether a connection is present; the flag is set once, in the constructor.
 */
using System;

namespace JalvaLix.Core.Interfaces
{
	public class ConnectionChangedEventArgs : EventArgs
	{
		public ConnectionChangedEventArgs (bool hasConnection)
		{
			HasConnection = hasConnection;
		}

		public bool HasConnection {
			get;
			private set;
		}
	}
}
