/*
 * Filters a ListAdapter's original data with a caller-supplied predicate on the constraint text,
 * working as an Android Filter. PerformFiltering builds the matching list on a worker thread, and
 * PublishResults hands it to the adapter on the UI thread. Items cross between the two as Java
 * objects because FilterResults holds only Java values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Java.Lang;

using Math = System.Math;
using Object = Java.Lang.Object;

using JalvaLix.Core.Logging;
using JalvaLix.Core.Domain;
using JalvaLix.Droid.Adapters;

namespace JalvaLix.Droid.Filters
{
    public class AdapterFilter<T> : Filter
    {
        private readonly ListAdapter<T> _adapter;
        /// <summary>
        /// Called with each item and the constraint's string; returning true keeps the item.
        /// </summary>
        private readonly Func<T, string, bool> _filterExpression;
        private readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public AdapterFilter(ListAdapter<T> adapter, Func<T, string, bool> filterExpression)
        {
            _adapter = adapter;
            _filterExpression = filterExpression;
        }

        protected override FilterResults PerformFiltering(ICharSequence constraint)
        {
            _log.Debug("Performing Filtering.");

            var results = new FilterResults();
            var filteredSpaces = new List<T>();

            // A null constraint returns results with no Values and Count 0, so PublishResults
            // leaves the adapter unchanged.
            if (constraint == null)
                return results;

            // Filtering always starts from OriginalData, not the current filtered set, so a new
            // constraint can bring back items an earlier one removed.
            IList<T> deviceSpaces = _adapter.OriginalData;
            if (deviceSpaces.Any())
                filteredSpaces.AddRange(deviceSpaces.Where(space => _filterExpression(space, constraint.ToString())));

            // Each match is converted with ToJavaObject and packed into one Java array.
            results.Values = Object.FromArray(filteredSpaces.Select(s=>s.ToJavaObject()).ToArray());

            results.Count = filteredSpaces.Count;
            constraint.Dispose();

            return results;
        }

        protected override void PublishResults(ICharSequence constraint, FilterResults results)
        {
            _log.Debug("Publishing results.");

            if (results == null)
                return;
            
            using (var values = results.Values)
            {
                if (values != null)
                {
                    // Reverses the packing done in PerformFiltering, converting each Java object
                    // back to T.
                    var filteredSpaces = values.ToArray<Object>().Select(r => r.ToNetObject<T>()).ToList();
                    _adapter.FilterDataSet(filteredSpaces);
                }
            }
            if (constraint != null)
                constraint.Dispose();
            results.Dispose();
        }
    }
}
