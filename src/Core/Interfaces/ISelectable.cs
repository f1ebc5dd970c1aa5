/*
 * Item exposing a read-only selected flag.
 */
namespace JalvaLix.Core.Interfaces
{
    public interface ISelectable
    {
        bool IsSelected { get; }
    }
}
