/*
 * Kind of card graphic: a color, a remote icon or a local icon.
 */
namespace JalvaLix.Core.Domain
{
    public enum GraphicCardPropertyType
    {
        Color,
        
        RemoteIcon,
        
        LocalIcon
    }
}
