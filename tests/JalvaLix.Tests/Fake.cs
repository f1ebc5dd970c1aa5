using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Logging;
using TinyIoC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalvaLix.Tests
{
	/// <summary>
	/// An interface whose properties answer from a dictionary (others give their type's default),
	/// for the settings and platform services Core needs outside the app.
	/// </summary>
	public class Fake : DispatchProxy
	{
		Dictionary<string, object> _values;

		public static T Of<T>(params (string Name, object Value)[] values) where T : class
		{
			var fake = Create<T, Fake>();
			var proxy = (Fake)(object)fake;
			proxy._values = new Dictionary<string, object>();
			foreach (var (name, value) in values)
				proxy._values[name] = value;
			return fake;
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			var name = method.Name.StartsWith("get_") ? method.Name.Substring(4) : method.Name;
			// A delegate given for a member that returns no delegate stands for its body.
			if (_values.TryGetValue(name, out var value))
				return value is Delegate body && !typeof(Delegate).IsAssignableFrom(method.ReturnType) ? body.DynamicInvoke(args) : value;
			return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
		}

		/// <summary>
		/// Core's logging, messages and settings as the application registers them, with a
		/// personal folder of its own for the SQLite files.
		/// </summary>
		public static IApplicationSettings CoreServices(int invalidateCacheInDays = 10)
		{
			Directory.CreateDirectory(App.FilesDir);
			Environment.SetEnvironmentVariable("HOME", App.FilesDir);
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", App.FilesDir);
			var settings = Of<IApplicationSettings>(("InvalidateCacheInDays", invalidateCacheInDays), ("LogLevel", "Error"));
			TinyIoCContainer.Current.Register<IApplicationSettings>(settings);
			TinyIoCContainer.Current.Register<IMessageService, MessageService>();
			LogManager.LogFactory = new ConsoleLogFactory(settings);
			// Fresh connections, as in a new process: a test that deletes its database gets a new file.
			SQLite.SQLiteAsyncConnection.ResetPool();
			return settings;
		}
	}
}
