/*
 * Event arguments carrying a single hostname string, fixed at construction because the setter is
 * private.
 */
using System;
using JalvaLix.Core.API;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Exceptions;

namespace JalvaLix.Core.Interfaces
{
	public class HostnameContinueEventArgs : EventArgs
	{
		public HostnameContinueEventArgs (string hostname)
		{
			Hostname = hostname;
		}

		public string Hostname {
			get;
			private set;
		}
	}
}
