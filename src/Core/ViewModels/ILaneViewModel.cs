using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ViewModels
{
	/// <summary>
	/// A lane shown on the board.
	/// </summary>
	public interface ILaneViewModel
	{
		long LaneId { get; }

		Lane Lane { get; }
	}
}
