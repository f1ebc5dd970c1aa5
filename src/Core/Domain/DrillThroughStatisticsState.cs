/*
 * Statistics states; None is 0 and the others follow from 1.
 */
namespace JalvaLix.Core.Domain
{
	public enum DrillThroughStatisticsState
	{
		None = 0,
		Unavailable,
		Normal, 
		Warning,
		Error,
		Complete
	}
}
