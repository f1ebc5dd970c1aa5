using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Interfaces;
using TinyIoC;

namespace JalvaLix.Droid.Fragments
{
	/// <summary>
	/// Base of the card details tab pages: each page gives its title, tab icon and badge count,
	/// and the pages share the services resolved here.
	/// </summary>
	public abstract class CardDetailsFragmentBase : PagerFragment
	{
		protected readonly IMessageService _messageService;
		protected readonly IReachabilityManager _reachabilityManager;
		protected readonly IApplicationSettings _applicationSettings;

		protected CardDetailsFragmentBase()
		{
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
			_applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
		}

		public abstract string Title { get; }

		public abstract int TabIconResourceId { get; }

		public abstract int BadgeCount { get; }
	}
}
