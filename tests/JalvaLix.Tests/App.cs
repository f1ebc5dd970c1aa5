using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Host;
using JalvaLix.Core;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Tracking;
using JalvaLix.Droid;
using JalvaLix.Droid.Activities;
using JalvaLix.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SQLite;
using TinyIoC;
using TinyMessenger;

namespace JalvaLix.Tests
{
	/// <summary>
	/// The app as a user runs it: the stand-in server on 127.0.0.1:80 (fresh from its seed) and the
	/// application on the Android stand-in, with the http protocol set on the settings the application
	/// registered, started with a link or from its launcher icon.
	/// </summary>
	public sealed class App : IDisposable
	{
		public const string OverrideLink = "https://login.service.example/overrideenvironment/http";
		public static readonly string FilesDir = Path.Combine(AppContext.BaseDirectory, "appdata");

		public readonly AndroidHost Host = new AndroidHost(FilesDir);
		/// <summary>The lines the stand-in server logged.</summary>
		public readonly List<string> ServerLog = new List<string>();
		readonly WebApplication _server;
		readonly long _timers;

		/// <param name="keepData">Start again on the device's data of the last run, as a user reopens the app.</param>
		public App(string link = null, bool keepData = false, bool online = true)
		{
			SQLiteAsyncConnection.ResetPool();
			// Work the last run left pending (its delayed sync) may still be writing there.
			while (!keepData && Directory.Exists(FilesDir))
				try { Directory.Delete(FilesDir, true); } catch (IOException) { Thread.Sleep(50); }
			// A new hub, as in a new process: no subscribers of an earlier run, built after the app registers its error handler.
			TinyIoCContainer.Current.Register<ITinyMessengerHub, TinyMessengerHub>();
			_server = BoardServer.StartAsync().Result;
			_server.Services.GetRequiredService<ILoggerFactory>().AddProvider(new LogLines(ServerLog));
			_timers = Timer.ActiveCount;
			Host.Start(typeof(JalvaLixDroidApplication), link == null ? null : new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(link)), online,
				() => {
					// The last run's pending work may have reopened a database the start deleted.
					SQLiteAsyncConnection.ResetPool();
					JalvaLixApp.Clear();
					JalvaLixApp.DeepLink = null;
					// Tracking tells online from offline by the reachability of this run's app.
					typeof(TrackingHelper).GetField("_reachabilityManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, TinyIoCContainer.Current.Resolve<IReachabilityManager>());
					TinyIoCContainer.Current.Resolve<IApplicationSettings>().Protocol = "http";
				});
			Host.Idle();
		}

		public string Screen => Host.Screen();

		/// <summary>Hostname, email and password typed as a user does, up to the start page.</summary>
		public void SignIn(string organization = "acme", string email = "ann@acme.example", string password = "pass")
		{
			Host.Type("hostname_et", organization);
			Host.Tap("continue_btn");
			Host.Type("login_email_input", email);
			Host.Type("password_input", password);
			Host.Tap("login_button");
			Host.WaitUntil(() => Host.CurrentActivity is MyCardsActivity);
			Host.Idle();
		}

		sealed class LogLines : ILoggerProvider, ILogger
		{
			readonly List<string> _lines;

			public LogLines(List<string> lines) => _lines = lines;

			public ILogger CreateLogger(string categoryName) => this;

			public IDisposable BeginScope<TState>(TState state) => null;

			public bool IsEnabled(LogLevel logLevel) => true;

			public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
			{
				lock (_lines)
					_lines.Add(formatter(state, exception));
			}

			public void Dispose() { }
		}

		/// <summary>Waits until what the app put off (a sync 3 s after My Cards shows) has run.</summary>
		public void RunPutOffWork()
		{
			for (var end = DateTime.UtcNow.AddSeconds(5); Timer.ActiveCount > _timers && DateTime.UtcNow < end;)
				Thread.Sleep(50);
			Host.Idle();
		}

		/// <summary>Lets the app finish its work (its files are the next start's), then stops it and the server.</summary>
		public void Dispose()
		{
			try
			{
				// It runs now, not into the next start's fresh data.
				RunPutOffWork();
			}
			finally
			{
				Host.Dispose();
				_server.StopAsync().Wait();
				_server.DisposeAsync().AsTask().Wait();
			}
		}
	}
}
