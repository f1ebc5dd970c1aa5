/*
 * Shows a list of card properties where each CardPropertyMap builds its own row view: GetView
 * ignores recycling and calls that entry's InflateRow delegate every time. UpdateDataSet replaces
 * the list and triggers a rebind.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.Extensions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Application;

namespace JalvaLix.Droid.Adapters
{
    public class CardDetailsAdapter : BaseAdapter<CardPropertyMap>
    {
        private static readonly ILog log = LogManager.GetLogger( typeof( CardDetailsAdapter ) );

        /// <summary>
        /// Holds the caller's list object once UpdateDataSet has run; it starts empty.
        /// </summary>
        private List<CardPropertyMap> cardProperties;

        public CardDetailsAdapter( Activity activity )
        {
            cardProperties = new List<CardPropertyMap>();
        }

        public void UpdateDataSet( List<CardPropertyMap> properties )
        {
            log.Info( "UpdateDataSet called. Previous property count = {0}, incoming property count = {1}.", cardProperties.Count, properties.Count );

            cardProperties = properties;
            NotifyDataSetChanged();

            log.Info( "UpdateDataSet completed." );
        }

        public override int Count
        {
            get
            {
                return cardProperties.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // ElementAtOrDefault yields null for an index outside the list, so an out-of-range
            // position or a null entry returns null here instead of throwing, unlike the indexer.
            if (cardProperties != null && cardProperties.ElementAtOrDefault(position) != null && cardProperties[position] != null)
            {
                return cardProperties[position].ToJavaObject();
            }

            return null;
        }

        public override long GetItemId( int position )
        {
            return position;
        }

        public override CardPropertyMap this[ int position ]
        {
            get
            {
                return cardProperties[ position ];
            }
        }

        public override View GetView( int position, View convertView, ViewGroup parent )
        {
            var row = cardProperties[ position ];
            // The recycled convertView is not passed on, so a new view is produced on every call.
            var result = row.InflateRow.Invoke();

            return result;
        }
    }
}
