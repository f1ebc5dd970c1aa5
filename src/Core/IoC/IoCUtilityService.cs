using TinyIoC;

namespace JalvaLix.Core.IoC
{
	/// <summary>
	/// Resolves services from the application's container.
	/// </summary>
	public static class IoCUtilityService
	{
		public static T Get<T>() where T : class
		{
			return TinyIoCContainer.Current.Resolve<T>();
		}
	}
}
