using JalvaLix.Core.Enums;

namespace JalvaLix.Core.Models
{
	/// <summary>
	/// The page to open after sign-in; LastBoardSelectedId is 0 when no board is preselected.
	/// </summary>
	public class StartPageResult
	{
		public StartPageResult ()
		{
		}

		public Destination Destination { get; set; }

		public long LastBoardSelectedId { get; set; }
	}
}
