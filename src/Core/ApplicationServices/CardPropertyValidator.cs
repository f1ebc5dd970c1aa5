/*
 * Bundles an optional maximum length, a value transform and a validity predicate for values of
 * type T.
 */
using System;

namespace JalvaLix.Core.ApplicationServices{
    public class CardPropertyValidator<T> : ICardPropertyValidator<T>
    {
        /// <summary>
        /// Sets nothing, so all three properties stay null until a caller assigns them.
        /// </summary>
        public CardPropertyValidator ()
        {
        }

        public int? MaxLength { get; set; }

        public Func<T, T> TransformedValue { get; set; }

        public Func<T, bool> IsValid { get; set; }
    }
}
