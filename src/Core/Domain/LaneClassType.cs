/*
 * Lane class, numbered 0 to 2: active, backlog or archive.
 */
namespace JalvaLix.Core.Domain
{
	public enum LaneClassType
	{
		Active, 
		Backlog, 
		Archive
	}
}
