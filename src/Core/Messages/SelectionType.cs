/*
 * How an item was selected: press or long press.
 */
namespace JalvaLix.Core.Messages
{
	public enum SelectionType
	{
		Press, 
		LongPress
	}
}
