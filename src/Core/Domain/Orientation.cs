/*
 * Layout direction; Vertical is the default value 0.
 */
namespace JalvaLix.Core.Domain
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }
}
