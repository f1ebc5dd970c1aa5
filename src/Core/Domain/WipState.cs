/*
 * WIP state: None, or Under, AtLimit or Over a limit.
 */
namespace JalvaLix.Core.Domain
{
    public enum WipState
    {
        None,
        Under,
        AtLimit,
        Over
    }
}
