/*
 * Log factory and logger that report each entry to Xamarin Insights with host name, user id and
 * message properties. Settings come from the TinyIoC container or from the constructor argument.
 */
using System;
using JalvaLix.Core.Logging;
using JalvaLix.Core;

namespace JalvaLix.UI.Logging
{
	public class XamarinInsightsLogFactory : ILogFactory
	{
        readonly IApplicationSettings _applicationSettings;

		public XamarinInsightsLogFactory()
		{
            _applicationSettings = TinyIoC.TinyIoCContainer.Current.Resolve<IApplicationSettings>();
		}

		public XamarinInsightsLogFactory(IApplicationSettings applicationSettings)
		{
            _applicationSettings = applicationSettings;
		}

		public ILog GetLogger (Type type)
		{
            return new XamarinInsightsLogger(type, _applicationSettings);
		}
	}

    public class XamarinInsightsLogger : Logger
    {
        public XamarinInsightsLogger(Type type, IApplicationSettings applicationSettings)
            : base(type, applicationSettings)
        {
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
        /// Every entry is reported at Warning severity, whatever the level. A missing context,
        /// account, organization, user id or value falls back to an empty string, and exc may be
        /// null.
        /// </summary>
        public override void Log (LogLevel level, Exception exc, object value)
        {
            Xamarin.Insights.Report(exc, 
                new System.Collections.Generic.Dictionary<string, string>{
                    { "HostName", JalvaLixApp.UserContext?.JalvaLixAccount?.Organization?.HostName ?? string.Empty },
                    { "UserId", JalvaLixApp.UserContext?.JalvaLixAccount?.Organization?.UserId?.ToString() ?? string.Empty },
                    { "Message", value?.ToString() ?? string.Empty }
                }, Xamarin.Insights.Severity.Warning);
        }
    }
}
