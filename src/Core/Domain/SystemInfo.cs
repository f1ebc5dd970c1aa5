/*
 * Holds descriptive strings about a device and its software, with no logic of its own.
 */
namespace JalvaLix.Core.Domain
{
	public class SystemInfo
	{
		public SystemInfo() { }

		public string Name { get; set; }

		public string OS { get; set; }

		public string Version { get; set; }

		public string ApplicationVersion { get; set; }

		public string Device { get; set; }

		public string Brand { get; set; }

		public string Manufacturer { get; set; }
	}
}
