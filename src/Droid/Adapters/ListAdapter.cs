/*
 * Generic adapter that hands row creation to a caller-supplied callback and keeps two lists: the
 * one currently shown and OriginalData, the unfiltered set. UpdateDataSet replaces both, while
 * FilterDataSet replaces only the shown list, so a filter can narrow the rows and still reach the
 * full data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.Logging;
using JalvaLix.Droid.Adapters.ViewHolders;
using Object = Java.Lang.Object;

namespace JalvaLix.Droid.Adapters
{
    public class ListAdapter<T> : BaseAdapter<T>, IFilterable
    {
        private IList<T> _list;
        /// <summary>
        /// Receives the position, the recycled view, the parent and the list currently shown, and
        /// must return the row view.
        /// </summary>
        private readonly Func<int, View, ViewGroup, IList<T>, View> _callback;
        private readonly ILog log = LogManager.GetLogger( MethodInfo.GetCurrentMethod().DeclaringType );

        public ListAdapter( IList<T> list, Func<int, View, ViewGroup, IList<T>, View> callback )
        {
            _list = list;
            _callback = callback;
            OriginalData = list;
        }

        /// <summary>
        /// Stays at the last list given to the constructor or UpdateDataSet; FilterDataSet leaves
        /// it unchanged.
        /// </summary>
        public IList<T> OriginalData { get; private set; }

        #region IFilterable Members

        /// <summary>
        /// Set from outside; the adapter never assigns it itself.
        /// </summary>
        public Filter Filter { get; set; }

        #endregion

        public override T this[ int position ]
        {
            get
            {
                return _list[ position ];
            }
        }

        public override int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public override long GetItemId( int position )
        {
            return position;
        }

        public override Object GetItem( int position )
        {
            return _list[ position ].ToJavaObject();
        }

        public void UpdateDataSet( List<T> list )
        {
            log.Info( "UpdateDataSet called. Previous list count = {0}, incoming list count = {1}.", _list.Count, list.Count );

            OriginalData = list;
            _list = list;
            NotifyDataSetChanged();

            log.Info( "UpdateDataSet completed." );
        }

        /// <summary>
        /// With 10 original items, filtering to 3 makes Count 3 while OriginalData still holds 10;
        /// a later UpdateDataSet with 12 items sets both to 12.
        /// </summary>
        public void FilterDataSet( List<T> list )
        {
            log.Info( "FilterDataSet called. Previous list count = {0}, incoming list count = {1}.", _list.Count, list.Count );

            _list = list;
            NotifyDataSetChanged();

            log.Info( "FilterDataSet completed." );
        }

        public override View GetView( int position, View convertView, ViewGroup parent )
        {
            return _callback( position, convertView, parent, _list );
        }
    }
}
