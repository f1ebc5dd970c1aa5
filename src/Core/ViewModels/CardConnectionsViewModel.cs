/*
 * Backs a card's connections screen with connected-board statistics, progress graph fractions,
 * planned and actual dates, and an overall state. Most figures come from the statistic for the
 * selected connection's board once SetConnection has matched one, and otherwise from the card's
 * own drill-through totals. Initialize loads statistics and connections in the background and then
 * publishes CardConnectionsLoadedMessage with true, or with false if loading fails. Services are
 * resolved from the TinyIoC container when the object is built. GoToBoardTapped records tracking
 * and may add a board to the session's connected-board history before the view navigates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using TinyIoC;

namespace JalvaLix.Core.ViewModels
{
    public class CardConnectionsViewModel
    {
        private readonly ActionContext _actionContext;
        private readonly List<BoardLite> _connectedBoards;
        private readonly DrillThroughStatisticsState _drillThroughStatisticsState;
        private BoardStatistic _selectedCardStat;
        private BoardConnectionViewModel _selectedConnection;
        private readonly IApplicationSettings _applicationSettings;
        private readonly IConnectionsService _connectionsService;
        private readonly IMessageService _messageService;
        private readonly ISessionStateManager _sessionStateManager;
        private readonly ISettingsService _settingsService;
        private readonly IBoardsLiteService _boardLiteService;

        /// <summary>
        /// View model to maintain view state
        /// </summary>
        /// <param name="card">Parent card</param>
        /// <param name="board">Parent board</param>
        /// <param name="connectedBoards">Boards that the connections are on</param>
        /// <param name="userContext">User context describing the current user context</param>
        public CardConnectionsViewModel(Card card, Board board, List<BoardLite> connectedBoards, UserContext userContext)
        {
            Card = card;
            Board = board;
            Connections = new List<BoardConnectionViewModel>();
            Statistics = new List<BoardStatistic>();
            // The drill-through state is read once here, so HasConnections, NoConnectionsText and
            // ShowWarningTabIcon do not follow later changes to the card.
            _drillThroughStatisticsState = card.GetDrillThroughStatisticsState();
            _actionContext = userContext.ToActionContext();
            _connectedBoards = connectedBoards;
            // Every service comes from the current container when the object is built, so all six
            // must be registered before a view model is constructed.
            _applicationSettings = TinyIoCContainer.Current.Resolve<IApplicationSettings>();
            _connectionsService = TinyIoCContainer.Current.Resolve<IConnectionsService>();
            _messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
            _sessionStateManager = TinyIoCContainer.Current.Resolve<ISessionStateManager>();
            _settingsService = TinyIoCContainer.Current.Resolve<ISettingsService>();
            _boardLiteService = TinyIoCContainer.Current.Resolve<IBoardsLiteService>();
            // Starts true so the first display animates; SetConnection can only turn it back on,
            // and the view is left to clear it.
            ShouldAnimateGraph = true;
        }

        public static string Title => Strings.Connections;

        public bool Initialized{ get; private set; }
        public bool ShouldAnimateGraph { get; set; }
        public Card Card { get; private set; }
        public Board Board { get; private set; }
        public List<BoardStatistic> Statistics { get; private set; }
        public List<BoardConnectionViewModel> Connections { get; private set; }
        /// <summary>
        /// Each count and size uses the selected board's CardStats when a statistic is matched, and
        /// the card-wide totals otherwise. That fallback reads Card.DrillThroughStatistics
        /// directly, so it must be set whenever no board is selected.
        /// </summary>
        public string Cards => _selectedCardStat != null ? _selectedCardStat.CardStats.Count.ToString() : Card.DrillThroughStatistics.TotalNumberOfCards.ToString();
        public int TotalSize => _selectedCardStat != null ? _selectedCardStat.CardStats.Size : Card.DrillThroughStatistics.TotalSizeOfCards;
        public string BlockedCards => _selectedCardStat != null ? _selectedCardStat.CardStats.BlockedCount.ToString() : Card.DrillThroughStatistics.BlockedCards.ToString();
        public string LateCards => _selectedCardStat != null ? _selectedCardStat.CardStats.PastDueCount.ToString() : Card.DrillThroughStatistics.NumberOfCardsPastDue.ToString();
        public int NotStarted => _selectedCardStat != null ? _selectedCardStat.CardStats.NotStartedSize : Card.DrillThroughStatistics.TotalSizeOfCardsNotStarted;
        public string NotStartedLabel => $"Not Started ({NotStarted})";
        public int Started => _selectedCardStat != null ? _selectedCardStat.CardStats.StartedSize : Card.DrillThroughStatistics.TotalSizeOfCardsStarted;
        public string StartedLabel => $"Started ({Started})";
        public int Finished => _selectedCardStat != null ? _selectedCardStat.CardStats.CompletedSize : Card.DrillThroughStatistics.TotalSizeOfCardsCompleted;
        public string FinishedLabel => $"Finished ({Finished})";
        public string NoConnectionsText => _drillThroughStatisticsState != DrillThroughStatisticsState.Unavailable ? Strings.NoConnectionsText.FormatSafely(_applicationSettings.AppName) : Strings.ConnectionsUnavailableText;
        /// <summary>
        /// The fractions divide by TotalSize, for example NotStarted 3, Started 5, Finished 2 and
        /// TotalSize 10 give 0.3, 0.5 and 0.2. With a total of zero the graph shows as entirely not
        /// started (1, 0, 0) and never divides by zero.
        /// </summary>
        public float NotStartedGraphValue => TotalSize != 0 ? (float)NotStarted/TotalSize : 1;
        public float StartedGraphValue => TotalSize != 0 ? (float)Started/ TotalSize : 0;
        public float FinishedGraphValue => TotalSize != 0 ? (float)Finished/ TotalSize : 0;
        /// <summary>
        /// Warning and Error still count as having connections; only None and Unavailable do not.
        /// </summary>
        public bool HasConnections => _drillThroughStatisticsState != DrillThroughStatisticsState.None && _drillThroughStatisticsState != DrillThroughStatisticsState.Unavailable;
        public bool ShowWarningTabIcon => _drillThroughStatisticsState == DrillThroughStatisticsState.Warning || _drillThroughStatisticsState == DrillThroughStatisticsState.Error;
        /// <summary>
        /// A missing progress total counts as zero, which makes CardConnectionDataTooltip empty.
        /// </summary>
        public int NumberOfConnections => Card.DrillThroughProgressTotal.HasValue ? Card.DrillThroughProgressTotal.Value : 0;

        /// <summary>
        /// Dates arrive as strings and a null or empty value falls back: planned dates to "--",
        /// actual start to NotStarted and actual finish to NotCompleted. The ThisCard values always
        /// come from the parent card and ignore the selected board.
        /// </summary>
        public string ConnectedCardsEarliestPlannedStart => GetDateOrDefault(_selectedCardStat != null ? _selectedCardStat.CardStats.PlannedStart : Card.DrillThroughStatistics?.ProjectedStartDate, "--");
        public string ThisCardPlannedStart => GetDateOrDefault(Card.DrillThroughStatistics?.ParentCard?.PlannedStartDate, "--");
        public string ConnectedCardsLatestPlannedFinish => GetDateOrDefault(_selectedCardStat != null ? _selectedCardStat.CardStats.PlannedFinish : Card.DrillThroughStatistics?.ProjectedFinishDate, "--");
        public string ThisCardPlannedFinish => GetDateOrDefault(Card.DrillThroughStatistics?.ParentCard?.PlannedFinishDate, "--");
        public string ConnectedCardsActualStart => GetDateOrDefault(_selectedCardStat != null ? _selectedCardStat.CardStats.ActualStart : Card.DrillThroughStatistics?.ActualStartDate, Strings.NotStarted);
        public string ThisCardActualStart => GetDateOrDefault(Card.DrillThroughStatistics?.ParentCard?.ActualStartDate, Strings.NotStarted);
        public string ThisCardActualFinish => GetDateOrDefault(Card.DrillThroughStatistics?.ParentCard?.ActualFinishDate, Strings.NotCompleted);
        public string ConnectedCardsActualFinish => GetDateOrDefault(_selectedCardStat != null ? _selectedCardStat.CardStats.ActualFinish : Card.DrillThroughStatistics?.ActualFinishDate, Strings.NotCompleted);
        /// <summary>
        /// Unlike the counts above, this card-level branch checks for missing statistics and then
        /// shows nothing.
        /// </summary>
        public bool ShowBlockedCards => _selectedCardStat != null ? _selectedCardStat.CardStats.BlockedCount > 0 : Card.DrillThroughStatistics != null && Card.DrillThroughStatistics.BlockedCards > 0;
        public bool ShowLateCards => _selectedCardStat != null ? _selectedCardStat.CardStats.PastDueCount > 0 : Card.DrillThroughStatistics != null && Card.DrillThroughStatistics.NumberOfCardsPastDue > 0;
        /// <summary>
        /// True only when there is exactly one connection and that connection is followable and is
        /// not the all-boards entry.
        /// </summary>
        public bool HasSingleFollowableConnection => Connections != null && Connections.Count == 1 && Connections.SingleOrDefault(c => c.IsFollowable && !c.IsAllBoardsConnection) != null;
        public bool SelectedConnectionIsFollowable => _selectedConnection != null && _selectedConnection.IsFollowable && !_selectedConnection.IsAllBoardsConnection;
        public bool CanTapGoToBoardLink => HasSingleFollowableConnection || SelectedConnectionIsFollowable;
        /// <summary>
        /// Falls back to the first connection when nothing is selected, and is null when there are
        /// no connections.
        /// </summary>
        public BoardConnectionViewModel GoToBoardConnection => _selectedConnection ?? Connections.FirstOrDefault();
        public string ConnectedBoardsText
        {
            get
            {
                // The checks run in order. With no statistics or drill-through board the result is
                // NA. A selection wins next, then a lone board found by the card's first
                // drill-through board id. Multiple boards or a lookup miss give AllBoards, and
                // duplicate ids in the board list make SingleOrDefault throw.
                if (Card.DrillThroughStatistics == null || !Card.HasDrillThroughBoard)
                {
                    return Strings.NA;
                }

                if (_selectedConnection != null)
                {
                    return _selectedConnection.BoardTitle;
                }

                if (!Card.HasMultipleDrillThroughBoards && _connectedBoards != null)
                {
                    BoardLite connectedBoard = _connectedBoards.SingleOrDefault(b => b.Id == Card.CardDrillThroughBoardIds.First());
                    if (connectedBoard != null)
                    {
                        return connectedBoard.Title;
                    }
                }

                return Strings.AllBoards;
            }
        }

        public string CardConnectionDataTooltip
        {
            get
            {
                // Both states pick singular or plural text from NumberOfConnections, so one
                // connection in Error gives ConnectedCardHasErrors. Zero connections, or the
                // Normal state, break out to an empty string.
                switch (ConnectedCardsLatestPlannedFinishState)
                {
                    case CardConnectionDataState.Error:
                        if (NumberOfConnections == 1)
                        {
                            return Strings.ConnectedCardHasErrors;
                        }
                        else if (NumberOfConnections > 1)
                        {
                            return Strings.ConnectedCardsHaveErrors;
                        }
                        break;
                    case CardConnectionDataState.Warn:
                        if (NumberOfConnections == 1)
                        {
                            return Strings.ConnectedCardIsLate;
                        }
                        else if (NumberOfConnections > 1)
                        {
                            return Strings.ConnectedCardsAreLate;
                        }
                        break;
                }
                return string.Empty;
            }
        }

        public CardConnectionDataState ConnectedCardsLatestPlannedFinishState
        {
            get
            {
                // A selected board is judged only on its own CardStats. A projected-late card
                // gives Error, which outranks past-due cards giving Warn. Without a selection,
                // card-wide statistics follow the same precedence, and missing statistics give
                // Normal.
                if (_selectedCardStat != null)
                {
                    if (_selectedCardStat.CardStats.HasCardProjectedLate)
                    {
                        return CardConnectionDataState.Error;
                    }
                    else if (_selectedCardStat.CardStats.PastDueCount > 0)
                    {
                        return CardConnectionDataState.Warn;
                    }
                }
                else if (Card.DrillThroughStatistics != null)
                {
                    if (Card.DrillThroughStatistics.IsAnyCardProjectedFinishDatePastParentCardProjectedFinishedDate)
                    {
                        return CardConnectionDataState.Error;
                    }
                    else if (Card.DrillThroughStatistics.NumberOfCardsPastDue > 0)
                    {
                        return CardConnectionDataState.Warn;
                    }
                }
                return CardConnectionDataState.Normal;
            }
        }

        /// <summary>
        /// One connection needs no dropdown, because it is already the only choice.
        /// </summary>
        public bool ShowConnectedBoardsDropdown => Connections.Count > 1;

        public void Initialize()
        {
            // Without connections nothing loads, Initialized stays false and no message is
            // published.
            if (HasConnections)
            {
                TaskUtility.RunAsync(async () =>
                {
                    // Statistics load before connections, and Initialized and the message come
                    // only after both lists are assigned, so listeners see them filled. Any
                    // exception goes to HandleConnectionsLoadedException, which is passed in
                    // alongside the work.
                    Statistics = await _connectionsService.GetStatistics(Card, _actionContext);
                    List<BoardConnection> connections = await _connectionsService.GetConnections(Card, _actionContext);
                    Connections = connections.Select(c => new BoardConnectionViewModel(c)).ToList();
                    Initialized = true;
                    _messageService.Publish(new CardConnectionsLoadedMessage(this, true));
                }, HandleConnectionsLoadedException);
            }
        }

        public void SetConnection(BoardConnectionViewModel selectedConnection)
        {
            // Compares by reference, so re-selecting the same connection leaves the flag
            // unchanged, while a different one sets it. The flag is never cleared here.
            ShouldAnimateGraph |= _selectedConnection != selectedConnection;
            _selectedConnection = selectedConnection;
            // If no statistic matches the board id, the figures fall back to the card-wide totals.
            // A null selection throws, and duplicate BoardIds make SingleOrDefault throw.
            _selectedCardStat = Statistics.SingleOrDefault(s => s.BoardId == selectedConnection.BoardId);
        }

        public bool CanRespondToConnectedBoardsTap()
        {
            // The dropdown rule is read once, so the tracked IsTappable value and the returned
            // answer always agree.
            bool showDropdown = ShowConnectedBoardsDropdown;
            TrackingHelper.Track(TrackingEvents.BoardConnectionsTapped.WithParameter(TrackingParameters.IsTappable, showDropdown.ToString()), _actionContext.UserContext);
            return showDropdown;
        }

        public async Task GoToBoardTapped()
        {
            // Guards the user-context chain that the settings lookup and session history
            // dereference below.
            Throw.IfAnyNull(() => _actionContext, () => _actionContext.UserContext, () => _actionContext.UserContext.User);
            TrackingHelper.Track(TrackingEvents.GoToBoardConnectionTapped, _actionContext.UserContext);
            var settings = _settingsService.GetUserSetting(_actionContext.UserContext.User.Id);
            // GoToBoardConnection must be non-null here, so there must be a selection or at least
            // one connection.
            if (settings.PreferredPage == NavigationItem.MyBoards && GoToBoardConnection.BoardId != settings.LastBoardSelected)
            {
                //We have to add the last board selected in my boards to the change session when going to a divergent board
                //even though it's not technically in the history
                var lastBoardSelected = await _boardLiteService.Get(settings.LastBoardSelected, _actionContext);
                _sessionStateManager.AddConnectedBoardHistory(_actionContext.UserContext.SessionState, lastBoardSelected);
            }
        }

        /// <summary>
        /// Only reports failure; the exception itself is not used, and Initialized stays false.
        /// </summary>
        private void HandleConnectionsLoadedException(Exception obj)
        {
            _messageService.Publish(new CardConnectionsLoadedMessage(this, false));
        }

        /// <summary>
        /// For example, null or "" with default "--" returns "--", while any non-empty date string
        /// is returned unchanged.
        /// </summary>
        private static string GetDateOrDefault(string date, string defaultValue)
        {
            return !string.IsNullOrEmpty(date) ? date : defaultValue;
        }
    }
}
