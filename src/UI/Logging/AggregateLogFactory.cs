/*
 * Log factory whose loggers forward every entry to both the Xamarin Insights and HockeyApp
 * loggers. The factory resolves application settings and the HockeyApp provider from the TinyIoC
 * container once, at construction, and passes them to each logger it creates.
 */
using System;
using JalvaLix.Core;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;

namespace JalvaLix.UI.Logging
{
	public class AggregateLogFactory : ILogFactory
	{
        readonly IApplicationSettings _applicationSettings;
        readonly IHockeyAppProvider _hockeyAppProvider;            

		public AggregateLogFactory()
		{
            _applicationSettings = TinyIoC.TinyIoCContainer.Current.Resolve<IApplicationSettings>();
            _hockeyAppProvider = TinyIoC.TinyIoCContainer.Current.Resolve<IHockeyAppProvider>();
		}

		public ILog GetLogger (Type type)
		{
            return new AggregateLogger(type, _applicationSettings, _hockeyAppProvider);
		}
	}

    public class AggregateLogger : Logger
    {
        HockeyAppLogger _hockeyAppLogger;
        XamarinInsightsLogger _xamarinInsightsLogger;

        /// <summary>
        /// Each instance builds its own pair of child loggers for the same type.
        /// </summary>
        public AggregateLogger(Type type, IApplicationSettings applicationSettings, IHockeyAppProvider hockeyAppProvider)
            : base(type, applicationSettings)
        {
            _xamarinInsightsLogger = new XamarinInsightsLogger(type, applicationSettings);
            _hockeyAppLogger = new HockeyAppLogger(type, applicationSettings, hockeyAppProvider);
        }

        /// <summary>
        /// Routes an exception value into the exception argument and any other value into the value
        /// argument, so both sinks receive the same split.
        /// </summary>
        protected override void Log (LogLevel level, object value)
        {
            var ex = value as Exception;
            if(ex != null)
            {
                Log(level, ex, null);
            }
            else
            {
                Log(level, null, value);
            }
        }

        /// <summary>
        /// Insights is called before HockeyApp. An exception thrown by the first sink stops the
        /// second from receiving the entry.
        /// </summary>
        public override void Log (LogLevel level, Exception exc, object value)
        {
            _xamarinInsightsLogger.Log(level, exc, value);
            _hockeyAppLogger.Log(level, exc, value);
        }
    }
}
