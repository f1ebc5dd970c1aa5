/*
 * Works out a progress summary for showing a card. Connected cards take precedence over task
 * boards, and a card that has neither gets the state None. The state and the completed, total and
 * percent values are computed once in the constructor, so any later change to Card is not
 * reflected in them. ShowProgressSummary and ProgressUnavailable are derived from that stored
 * state.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ViewModels
{
    public class CardViewModel
    {
        public CardViewModel(Card card)
        {
            Card = card;
            // Initialize has to run after Card is assigned, because every check it makes reads
            // Card.
            Initialize();
        }

        
        private bool ShowTasksSummary =>
            Card.EnableTaskBoards && CardHelper.HasTaskboard(Card);

        
        private bool ShowConnectionsSummary =>
            Card.EnableConnections && CardHelper.HasConnectedCards(Card);

        public Card Card { get; private set; }
        public bool ShowProgressSummary => ProgressSummaryState != ProgressSummaryState.None;
        public ProgressSummaryState ProgressSummaryState { get; private set; }
        public string ProgressComplete { get; private set; }
        public string ProgressTotal { get; private set; }
        public float PercentComplete { get; private set; }
        public bool ProgressUnavailable => ProgressSummaryState == ProgressSummaryState.ConnectionsUnavailable;

        
        /// <summary>
        /// Only one branch runs. If a card shows both connections and task boards, it gets the
        /// connection summary, and the task board fields are then ignored.
        /// </summary>
        private void Initialize()
        {
            if (ShowConnectionsSummary)
            {
                var summaryState = CardHelper.GetDrillThroughStatisticsState(Card);
                // Maps each drill-through state to the connection summary state with the same
                // meaning. An unlisted value throws NotSupportedException, so any new enum member
                // needs a case added here.
                switch (summaryState)
                {
                    case DrillThroughStatisticsState.Complete:
                        ProgressSummaryState = ProgressSummaryState.ConnectionsComplete;
                        break;
                    case DrillThroughStatisticsState.Error:
                        ProgressSummaryState = ProgressSummaryState.ConnectionsError;
                        break;
                    case DrillThroughStatisticsState.Normal:
                        ProgressSummaryState = ProgressSummaryState.ConnectionsNotComplete;
                        break;
                    case DrillThroughStatisticsState.Unavailable:
                        ProgressSummaryState = ProgressSummaryState.ConnectionsUnavailable;
                        break;
                    case DrillThroughStatisticsState.Warning:
                        ProgressSummaryState = ProgressSummaryState.ConnectionsWarning;
                        break;
                    default:
                        throw new System.NotSupportedException($"Unknown DrillThroughStatisticsState: {summaryState}.");
                }

                // When DrillThroughStatistics is null, the state is still set, but
                // ProgressComplete and ProgressTotal stay null and PercentComplete stays 0.
                if (Card.DrillThroughStatistics != null)
                {
                    ProgressComplete = Card.DrillThroughStatistics.TotalSizeOfCardsCompleted.ToString();
                    ProgressTotal = Card.DrillThroughStatistics.TotalSizeOfCards.ToString();
                    // The percent is taken from TotalProgressPercentage and not computed here. It
                    // is forced to 0 when the total size is 0; for example, a total of 0 gives 0
                    // whatever percentage is stored.
                    PercentComplete = Card.DrillThroughStatistics.TotalSizeOfCards == 0
                        ? 0
                        : (float) Card.DrillThroughStatistics.TotalProgressPercentage;
                }
            }
            else if (ShowTasksSummary)
            {
                // Only a percent of exactly 100 counts as complete. A value such as 99.5, or a
                // null, gives TasksNotComplete.
                ProgressSummaryState = Card.TaskBoardCompletionPercent == 100 ? ProgressSummaryState.TasksComplete : ProgressSummaryState.TasksNotComplete;
                ProgressComplete = Card.TaskBoardCompletedCardSize.ToString();
                ProgressTotal = Card.TaskBoardTotalSize.Value.ToString();
                PercentComplete = Card.TaskBoardCompletionPercent.Value;
            }
            else
            {
                ProgressSummaryState = ProgressSummaryState.None;
            }
        }
    }
}
