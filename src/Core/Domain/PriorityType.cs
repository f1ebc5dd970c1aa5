/*
 * Priority levels in ascending order, Low as 0 up to Critical as 3.
 */
using System;

namespace JalvaLix.Core.Domain
{
    [Serializable]
    public enum PriorityType
    {
        Low,
        Normal,
        High,
        Critical
    }
}
