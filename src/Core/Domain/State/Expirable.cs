/*
 * Stamps a UTC creation time and reports expiry once the time to live has elapsed; the generic
 * subclass also carries content fixed at construction.
 */
using System;

namespace JalvaLix.Core.Domain.State
{
    public class Expirable
    {
        public static readonly Expirable Default = new Expirable();
        private readonly TimeSpan _timeToLive;
        private readonly DateTime _bornOnDate;

        public Expirable(TimeSpan timeToLive = default(TimeSpan))
        {
            _timeToLive = timeToLive;
            _bornOnDate = DateTime.UtcNow;
        }

        /// <summary>
        /// The comparison is &lt;=, so a zero time to live, as in both Default instances, counts as
        /// expired at once.
        /// </summary>
        public bool Expired => _bornOnDate.Add(_timeToLive) <= DateTime.UtcNow;
    }

    public class Expirable<T> : Expirable
    {
        public new readonly static Expirable<T> Default = new Expirable<T>();
        private readonly T _content;

        public Expirable(T content = default(T), TimeSpan timeToLive = default(TimeSpan)) : base(timeToLive)
        {
            _content = content;
        }

        public T Content => _content;
    }
}
