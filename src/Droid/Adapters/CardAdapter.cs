/*
 * Backs a list view with an in-memory list of cards and builds each row through
 * MyCardsViewProvider. UpdateDataSet replaces the whole list and tells the view to refresh. The
 * owner calls Subscribe and Unsubscribe in pairs to attach and detach the connection-change
 * handler.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Views;
using TinyIoC;
using Java.Lang;

namespace JalvaLix.Droid.Adapters
{
    public partial class CardAdapter : BaseAdapter<Card>
    {
        private readonly Activity _activity;
        private readonly List<Card> _cards;
        private readonly IReachabilityManager _reachabilityManager;   
        /// <summary>
        /// Starts as the connection state at construction time.
        /// </summary>
        private bool _isOnline;
        private static readonly ILog log = LogManager.GetLogger(typeof(CardAdapter));
        private readonly ICardsViewModel _viewModel;
        private readonly MyCardsViewProvider _myCardsViewProvider;

        public CardAdapter(Activity activity, ICardsViewModel viewModel)
        {
            _viewModel = viewModel;
            _activity = activity;
            _cards = new List<Card>();
            _reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
            _isOnline = _reachabilityManager.HasConnection;
            _myCardsViewProvider = new MyCardsViewProvider(activity, _reachabilityManager, _viewModel);
        }

        public void Subscribe()
        {
            _reachabilityManager.ConnectionChanged += HandleConnectionChanged;
        }

        public void Unsubscribe()
        {
            _reachabilityManager.ConnectionChanged -= HandleConnectionChanged;
        }

        /// <summary>
        /// Copies the incoming cards into the adapter's own list, so later changes to the caller's
        /// list do not show until the next call. A null argument throws at the log call.
        /// </summary>
        public void UpdateDataSet(List<Card> cards)
        {
            log.Info("UpdateDataSet called. Previous card count = {0}, incoming card count = {1}.",
                _cards.Count, cards.Count);
            _cards.Clear();

            _cards.AddRange(cards);
            NotifyDataSetChanged();
            log.Info("UpdateDataSet completed.");
        }

        public override int Count
        {
            get { return _cards.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return _cards[position].ToJavaObject<Card>();
        }

        public override long GetItemId(int position)
        {
            // The card's own Id serves as the row id, so ids stay tied to cards across updates.
            return _cards[position].Id;
        }

        public override Card this[int index]
        {
            get { return _cards[index]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var card = _cards[position];

            // convertView is passed on so the provider can reuse a recycled row view.
            return _myCardsViewProvider.GetView(parent, card, convertView);
        }
    }
}
