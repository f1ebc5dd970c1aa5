/*
 * Records a managed exception, given either as an Exception or as message text.
 */
using System;

namespace JalvaLix.Core.Interfaces
{
	public interface IHockeyAppProvider
	{
		void SaveManagedException (Exception exception);
		void SaveManagedException (string message);
	}
}
