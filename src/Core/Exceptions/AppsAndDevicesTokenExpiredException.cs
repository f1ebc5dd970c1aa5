/*
 * Raised when an add-device token is rejected as unauthorized; the API exception is kept as the
 * inner exception.
 */
namespace JalvaLix.Core.Exceptions
{
	using System;

	public class AppsAndDevicesTokenExpiredException : Exception
	{
		public AppsAndDevicesTokenExpiredException(Exception exc) : base("Apps and Devices token is expired or invalid.", exc) { }
	}
}
