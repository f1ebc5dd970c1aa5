/*
 * Exposes a read-only flag for edit permission.
 */
namespace JalvaLix.Core.Interfaces
{
	public interface IUserPermission
	{
		bool HasEditPermission { get; }
	}
}
