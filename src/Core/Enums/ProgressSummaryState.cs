/*
 * Summary state for tasks and connections, with error, warning and unavailable cases for
 * connections.
 */
namespace JalvaLix.Core.Enums
{
	public enum ProgressSummaryState
	{
		None, 
		TasksNotComplete,
		TasksComplete, 
		ConnectionsNotComplete, 
		ConnectionsComplete, 
		ConnectionsError, 
		ConnectionsWarning,
		ConnectionsUnavailable
	}
}
