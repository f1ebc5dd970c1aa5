using System;
using JalvaLix.Core;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using TinyMessenger;

namespace JalvaLix.Droid.Fragments
{
    /// <summary>
    /// One lane of a task board; its grid shows only the cards of that lane's progress.
    /// </summary>
    public class TaskCardsFragment : CardsFragmentBase
    {
        private readonly CardProgress _cardProgress;
        private readonly string _title;

        /// <summary>
        /// The shared view model publishes one loaded message for all lanes; it is received under
        /// this key, because the base class subscribes the fragment itself to show all cards.
        /// </summary>
        private readonly object _laneSubscriber = new object();

        public TaskCardsFragment(TaskCardsViewModel viewModel, Lane lane)
            : base(viewModel)
        {
            _cardProgress = lane.Type.AsCardProgress();
            _title = lane.Title;
        }

        public override string Title { get { return _title; } }
        protected override int LayoutId { get { return Resource.Layout.cardsfragmentbase; } }
        protected override PageTrackingEvent PageTrackingEvent { get { return (PageTrackingEvent)_cardProgress.ToPageName(); } }

        /// <summary>
        /// The lanes share one view model, whose loading messages reach every lane page, so a page
        /// back from a stop gets its grid's adapter again at once, not only when next shown.
        /// </summary>
        public override void OnResume()
        {
            _cardsGrid.InitializeListView();
            base.OnResume();
        }

        protected override bool IsRelevantMessage(TinyMessageBase message)
        {
            return message.Sender == ViewModel && !(message is CardsLoadedMessage);
        }

        protected override void Subscribe()
        {
            _messageService.Subscribe<CardsLoadedMessage>(_laneSubscriber, OnCardsLoaded);
            _messageService.Subscribe<TaskCardsLoadErrorMessage>(_laneSubscriber, OnTaskCardsLoadError);
            Refresher.Refresh += OnRefresh;
        }

        protected override void Unsubscribe()
        {
            _messageService.Unsubscribe(_laneSubscriber);
            Refresher.Refresh -= OnRefresh;
        }

        private void OnCardsLoaded(CardsLoadedMessage message)
        {
            if (message.Sender != ViewModel || Activity == null)
                return;

            TaskUtility.RunAsync(async () =>
            {
                var cards = await ViewModel.GetAllCards(JalvaLixApp.UserContext, _cardProgress);
                _cardsGrid.DisplayCards(cards);
                _cardsGrid.HideFooter();
                ViewModel.SendStopLoadingMessages();
            });
        }

        private void OnTaskCardsLoadError(TaskCardsLoadErrorMessage message)
        {
            if (message.Sender == ViewModel && Activity != null)
                _cardsGrid.DisplayError(message.Text);
        }

        private void OnRefresh(object sender, EventArgs e)
        {
            TrackingHelper.Track(TrackingEvents.RefreshTaskCards, JalvaLixApp.UserContext);
        }
    }
}
