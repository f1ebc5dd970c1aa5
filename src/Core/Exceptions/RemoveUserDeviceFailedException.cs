/*
 * Wraps a failure to remove an apps-and-devices user and keeps the original error as the inner
 * exception.
 */
namespace JalvaLix.Core.Exceptions
{
	using System;

	public class RemoveUserDeviceFailedException : Exception
	{
		public RemoveUserDeviceFailedException(Exception exc) : base("Removing apps and devices user failed.", exc) { }
	}
}
