/*
 * Hands out a ConsoleLogger per requested type, all sharing one settings object. The parameterless
 * constructor resolves settings from TinyIoC's current container, so that registration must exist
 * first.
 */
using System;

namespace JalvaLix.Core.Logging
{
	public class ConsoleLogFactory : ILogFactory
	{
		private readonly IApplicationSettings _applicationSettings;

		public ConsoleLogFactory()
		{
			_applicationSettings = TinyIoC.TinyIoCContainer.Current.Resolve<IApplicationSettings>();
		}

		public ConsoleLogFactory(IApplicationSettings applicationSettings)
		{
			_applicationSettings = applicationSettings;
		}

		public ILog GetLogger(Type type)
		{
			return new ConsoleLogger(type, _applicationSettings);
		}
	}
}
