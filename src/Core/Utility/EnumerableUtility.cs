using System;
using System.Collections.Generic;
using System.Linq;

namespace JalvaLix.Core.Utility
{
    public static class EnumerableUtility
    {
        /// <summary>
        /// Checks if a list is null or empty.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
        {
            // Stops at the first element via Any, so a lazy sequence is only started, not fully
            // enumerated.
            return list == null || !list.Any();
        }

        /// <summary>
        /// Value preserving Left Outer Join implementation.  Value preserving meaning all values from source are checked, but some values returned may be null.
        /// </summary>
        /// <typeparam name="TSource">Source Type</typeparam>
        /// <typeparam name="TInner">Inner Type</typeparam>
        /// <typeparam name="TKey">Joining key</typeparam>
        /// <typeparam name="TResult">Result of where clause.</typeparam>
        /// <param name="source">Source</param>
        /// <param name="other">Inner source</param>
        /// <param name="func">Joining key</param>
        /// <param name="innerkey">Inner Joining key</param>
        /// <param name="res">Selector predicass</param>
        /// <returns></returns>
        public static IEnumerable<TResult> LeftOuterJoin<TSource, TInner, TKey, TResult>(
                   this IEnumerable<TSource> source, IEnumerable<TInner> other,
                   Func<TSource, TKey> func, Func<TInner, TKey> innerkey,
                   Func<TSource, TInner, TResult> res)
        {
            // GroupJoin collects the inner matches per source item and DefaultIfEmpty yields one
            // default when there are none, so every source item appears at least once and res
            // receives null (or default) for the inner side when unmatched.
            return
                source.GroupJoin(other, f => func(f), b => innerkey(b), (f, g) => new { f, g })
                   .SelectMany(a => a.g.DefaultIfEmpty(), (a, result) => res(a.f, result));
        }
        
        /// <summary>
        /// Set comparison: duplicates and order are ignored, so [1,1,2] and [2,1] count as equal.
        /// Both sequences are enumerated twice.
        /// </summary>
        public static bool DiffersFrom<T>(this IEnumerable<T> list, IEnumerable<T> compareList)
        {
            // Except also throws if either argument is null.
            var leftHalf = list.Except(compareList).Any();
            var rightHalf = compareList.Except(list).Any();
            //if either Except call returns a list, we found an item in one that is missing in the other, so they are different
            return leftHalf || rightHalf;
        }
    }
}
