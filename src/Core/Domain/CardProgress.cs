/*
 * Card progress stages numbered from 1, so the default value 0 names no member.
 */
namespace JalvaLix.Core.Domain
{
	public enum CardProgress
	{
		Todo = 0x01,
		Doing = 0x02,
		Done = 0x03
	}
}
