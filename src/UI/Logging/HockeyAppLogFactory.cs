/*
 * Log factory and logger that save entries to HockeyApp as managed exceptions through a provider
 * resolved from the TinyIoC container. The object overload separates exceptions from other values
 * before the main overload decides what to save. The log level is not used.
 */
using System;
using JalvaLix.Core;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;

namespace JalvaLix.UI.Logging {
    public class HockeyAppLogFactory : ILogFactory {
        readonly IApplicationSettings _applicationSettings;
        readonly IHockeyAppProvider _hockeyAppProvider;

        public HockeyAppLogFactory()
        {
            _applicationSettings = TinyIoC.TinyIoCContainer.Current.Resolve<IApplicationSettings>();
            _hockeyAppProvider = TinyIoC.TinyIoCContainer.Current.Resolve<IHockeyAppProvider>();
        }

        public ILog GetLogger (Type type)
        {
            return new HockeyAppLogger(type, _applicationSettings, _hockeyAppProvider);
        }
    }

    public class HockeyAppLogger : Logger
    {
        IHockeyAppProvider _hockeyAppProvider;

        public HockeyAppLogger(Type type, IApplicationSettings applicationSettings, IHockeyAppProvider hockeyAppProvider)
            : base(type, applicationSettings)
        {
            _hockeyAppProvider = hockeyAppProvider;
        }

        /// <summary>
        /// An Exception value becomes the exception argument; anything else is passed as the value
        /// with no exception.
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
        /// When an exception is given, it is saved and any string value alongside it is dropped.
        /// With no exception, a non-blank string is saved as text. With no exception and a blank or
        /// non-string value, nothing is saved.
        /// </summary>
        public override void Log (LogLevel level, Exception exc, object value)
        {
            var exceptionAsString = value as string;

            // check incoming values
            // we really want an exception object to track
            if(exc == null && !string.IsNullOrWhiteSpace(exceptionAsString))
            {
                _hockeyAppProvider.SaveManagedException(exceptionAsString);                
            }

            // but save off what we do have
            if(exc != null)
            {
                _hockeyAppProvider.SaveManagedException(exc);
            }            
        }
    }
}
