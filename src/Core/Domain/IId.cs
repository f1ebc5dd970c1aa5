/*
 * Read-only identifier whose key type is T.
 */
namespace JalvaLix.Core.Domain
{
	public interface IId<T>
	{
		T Id { get; }
	}
}
