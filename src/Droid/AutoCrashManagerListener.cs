/*
 * Crash listener that has HockeyApp upload crash reports automatically.
 */
using HockeyApp.Android;

namespace JalvaLix.Droid
{
	public class AutoCrashManagerListener: CrashManagerListener
	{
		public override bool ShouldAutoUploadCrashes()
		{
			return true;
		}
	}
}
