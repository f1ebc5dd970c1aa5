/*
 * Kind of card save: details, properties, add, delete, board or update.
 */
namespace JalvaLix.Core.Messages
{
	public enum CardSaveType
	{
		Details,
		Properties,
		Add,
		Delete,
		Board,
		Update
	}
}
