/*
 * Reports current connectivity and raises ConnectionChanged with details.
 */
using System;
using JalvaLix.Core.Messages;

namespace JalvaLix.Core.Interfaces
{
	public interface IReachabilityManager
	{
		bool HasConnection { get; }

		event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
	}
}
