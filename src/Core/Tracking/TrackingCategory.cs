/*
 * Tracking category: none, pages or actions.
 */
namespace JalvaLix.Core.Tracking
{
    public enum TrackingCategory
    {
        None,
        Pages,
        Actions
    }
}
