using System.Threading;

namespace JalvaLix.Droid.Views
{
	/// <summary>
	/// Ids for views built in code; they stay below 0x01000000, clear of the ids aapt gives the
	/// app's resources.
	/// </summary>
	public static class ViewIdGenerator
	{
		private static int _nextId = 1;

		public static int Next()
		{
			int result, next;
			do
			{
				result = _nextId;
				next = result + 1 > 0x00FFFFFF ? 1 : result + 1;
			}
			while (Interlocked.CompareExchange(ref _nextId, next, result) != result);
			return result;
		}
	}
}
