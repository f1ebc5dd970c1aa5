/*
 * Hands managed exceptions, or bare messages, to HockeyApp as Java Throwables, tagged with the
 * current Java thread and the application's shared crash listener.
 */
using System;
using HockeyApp.Android;
using Java.Lang;
using JalvaLix.Core.Interfaces;

namespace JalvaLix.Droid.Providers
{
	public class HockeyAppProvider : IHockeyAppProvider
	{
		public void SaveManagedException(System.Exception exception)
		{
			ExceptionHandler.SaveManagedException(Throwable.FromException(exception), Thread.CurrentThread(), JalvaLixDroidApplication.CrashManagerListener);
		}

		public void SaveManagedException(string message)
		{
			ExceptionHandler.SaveManagedException(new Throwable(message), Thread.CurrentThread(), JalvaLixDroidApplication.CrashManagerListener);
		}
	}
}
