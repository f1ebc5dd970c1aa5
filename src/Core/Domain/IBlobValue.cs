/*
 * Exposes a value as a raw byte array.
 */
namespace JalvaLix.Core.Domain
{
	public interface IBlobValue
	{
		byte[] Value { get; }
	}
}
