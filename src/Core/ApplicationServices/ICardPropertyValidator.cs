/*
 * Describes a per-property check: an optional length limit, a value transform and a validity test.
 */
using System;

namespace JalvaLix.Core.ApplicationServices
{
    public interface ICardPropertyValidator<T>
    {
        int? MaxLength { get; }

        Func<T, T> TransformedValue { get; }

        Func<T, bool> IsValid { get; }
    }
}
