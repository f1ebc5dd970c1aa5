/*
 * Carries a message from the caller saying that external storage is not available.
 */
namespace JalvaLix.Core.Exceptions
{
		using System;

	public class ExternalStorageNotAvailableException : Exception
	{
		public ExternalStorageNotAvailableException(string message)
			: base(message){}
	}
}
