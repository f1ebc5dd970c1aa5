/*
 * Describes a device for registration: its name, the app name, the device and the OS, all
 * settable.
 */
namespace JalvaLix.Core.Domain
{
	using System;

	[Serializable]
	public class UserDevice
	{
		/// <summary>
		/// The protected parameterless constructor lets serializers and subclasses create an empty
		/// instance.
		/// </summary>
		protected UserDevice() { }

		public UserDevice(string name, string appName, string device, string os)
		{
			Name = name;
			AppName = appName;
			Device = device;
			OS = os;
		}

		public string Name { get; set; }

		public string AppName { get; set; }

		public string Device { get; set; }

		public string OS { get; set; }
	}
}
