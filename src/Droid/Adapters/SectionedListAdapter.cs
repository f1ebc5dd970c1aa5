using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using JalvaLix.Core;
using Object = Java.Lang.Object;

namespace JalvaLix.Droid.Adapters
{
    /// <summary>
    /// A list of sections, each a header row followed by its item rows. Adding or resetting
    /// sections shows every row again; the filter keeps the items whose text (HeaderTitle)
    /// contains the constraint, ignoring case, and drops the headers of sections left empty.
    /// </summary>
    public class SectionedListAdapter<T> : BaseAdapter<T>, IFilterable where T : class, ISectionedListItem
    {
        private readonly Func<View, ViewGroup, T, View> _getView;
        private readonly List<List<T>> _sections = new List<List<T>>();
        private List<T> _rows = new List<T>();

        public SectionedListAdapter(Activity activity, Func<View, ViewGroup, T, View> getView)
        {
            _getView = getView;
            Filter = new SectionFilter(this);
        }

        public Filter Filter { get; private set; }

        public override T this[int position]
        {
            get { return _rows[position]; }
        }

        public override int Count
        {
            get { return _rows.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override Object GetItem(int position)
        {
            return _rows[position].ToJavaObject();
        }

        /// <summary>
        /// Headers, and items that are not available, cannot be selected.
        /// </summary>
        public override bool IsEnabled(int position)
        {
            return _rows[position].IsEnabled;
        }

        /// <summary>
        /// Headers and items are two view types, so a recycled row is always of the item's kind.
        /// </summary>
        public override int ViewTypeCount
        {
            get { return 2; }
        }

        public override int GetItemViewType(int position)
        {
            return _rows[position].IsHeader ? 0 : 1;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return _getView(convertView, parent, _rows[position]);
        }

        public void ResetSections()
        {
            _sections.Clear();
            ShowRows(Rows(string.Empty));
        }

        public void AddSection(GroupHeaderItem header, List<T> items)
        {
            _sections.Add(new List<T> { header as T }.Concat(items).ToList());
            ShowRows(Rows(string.Empty));
        }

        private List<T> Rows(string constraint)
        {
            if (constraint.Length == 0)
                return _sections.SelectMany(s => s).ToList();

            constraint = constraint.ToLowerInvariant();
            var rows = new List<T>();
            foreach (var section in _sections)
            {
                var items = section.Skip(1).Where(i => i.HeaderTitle.ToLowerInvariant().Contains(constraint)).ToList();
                if (items.Any())
                    rows.AddRange(new[] { section[0] }.Concat(items));
            }
            return rows;
        }

        private void ShowRows(List<T> rows)
        {
            _rows = rows;
            NotifyDataSetChanged();
        }

        private class SectionFilter : Filter
        {
            private readonly SectionedListAdapter<T> _adapter;

            public SectionFilter(SectionedListAdapter<T> adapter)
            {
                _adapter = adapter;
            }

            /// <summary>
            /// A null constraint leaves Values unset, so the rows shown do not change.
            /// </summary>
            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                var results = new FilterResults();
                if (constraint == null)
                    return results;

                var rows = _adapter.Rows(constraint.ToString());
                results.Values = Object.FromArray(rows.Select(r => r.ToJavaObject()).ToArray());
                results.Count = rows.Count;
                return results;
            }

            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                if (results.Values != null)
                    _adapter.ShowRows(results.Values.ToArray<Object>().Select(r => r.ToNetObject<T>()).ToList());
            }
        }
    }
}
