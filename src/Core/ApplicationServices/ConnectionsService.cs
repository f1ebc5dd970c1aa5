/*
 * Returns a card's board connections and per-board statistics, calling the API when the session
 * state manager has no record of that card and the reachability manager reports a connection, and
 * otherwise reading the locally stored copy. Each API result is saved to its repository and only
 * then marked in session state, so later calls in the session read from the repository instead.
 * Clear removes those session marks so the next call can go back to the API, while Purge deletes
 * the stored copies. Statistics have their date strings put into the user's date format before
 * they are stored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
    public class ConnectionsService : IConnectionsService, ILocalCacheStorage
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ConnectionsService));

        private readonly IJalvaLixApi _api;
        private readonly ICardConnectionsRepository _cardConnectionsRepository;
        private readonly ICardStatisticsRepository _cardStatisticsRepository;
        private readonly ISessionStateManager _sessionStateManager;
        private readonly IReachabilityManager _reachabilityManager;

        public ConnectionsService(
            IJalvaLixApi api,
            ICardConnectionsRepository cardConnectionsRepository,
            ICardStatisticsRepository cardStatisticsRepository,
            ISessionStateManager sessionStateManager,
            IReachabilityManager reachabilityManager
            )
        {
            _api = api;
            _cardConnectionsRepository = cardConnectionsRepository;
            _cardStatisticsRepository = cardStatisticsRepository;
            _sessionStateManager = sessionStateManager;
            _reachabilityManager = reachabilityManager;
        }

        /// <summary>
        /// Checks actionContext, its user context, the user and the card for null before doing any
        /// work. If the card has no session mark and the network is reachable, the result comes
        /// from the API. Otherwise it comes from the repository. For example, a first call made
        /// offline falls back to the repository, and if the repository returns null, an empty
        /// CardConnections is used, so the caller gets that object's Connections rather than a
        /// null.
        /// </summary>
        public async Task<List<BoardConnection>> GetConnections(Card card, ActionContext actionContext)
        {
            Throw.IfAnyNull(
                () => actionContext,
                () => actionContext.UserContext,
                () => actionContext.UserContext.User,
                () => card);
            _log.Debug("GetConnections called.");

            CardConnections connections;
            // Both conditions must hold before the API is called, so a card already marked in this
            // session never triggers a network call again until Clear is run.
            if (!_sessionStateManager.HasConnections(actionContext.SessionState, card) && _reachabilityManager.HasConnection)
            {
                connections = await GetConnectionsFromApi(card, actionContext);
            }
            else
            {
                connections = await _cardConnectionsRepository.GetAsync(card.Id, actionContext) ?? new CardConnections();
            }

            Throw.IfNull(() => connections);
            return connections.Connections;
        }

        /// <summary>
        /// Follows the same order of checks and the same fallback as GetConnections, but returns
        /// the Boards of a CardStatistics.
        /// </summary>
        public async Task<List<BoardStatistic>> GetStatistics(Card card, ActionContext actionContext)
        {
            Throw.IfAnyNull(
                () => actionContext,
                () => actionContext.UserContext,
                () => actionContext.UserContext.User,
                () => card);
            _log.Debug("GetStatistics called.");

            CardStatistics statistics;
            if (!_sessionStateManager.HasStatistics(actionContext.SessionState, card) && _reachabilityManager.HasConnection)
            {
                statistics = await GetStatisticsFromApi(card, actionContext);
            }
            else
            {
                statistics = await _cardStatisticsRepository.GetAsync(card.Id, actionContext) ?? new CardStatistics();
            }

            Throw.IfNull(() => statistics);
            return statistics.Boards;
        }

        /// <summary>
        /// Deletes only the stored copies of connections and statistics and leaves the session
        /// marks in place; Clear is what removes the marks.
        /// </summary>
        public void Purge(ActionContext actionContext)
        {
            _cardConnectionsRepository.Purge(actionContext);
            _cardStatisticsRepository.Purge(actionContext);
        }

        /// <summary>
        /// Removes the connection and statistics marks from the session state, so the next Get call
        /// on a reachable network goes to the API again; the stored copies stay until Purge is
        /// called.
        /// </summary>
        public void Clear(ActionContext actionContext)
        {
            _log.Debug("Clear called.");
            _sessionStateManager.RemoveConnections(actionContext.SessionState);
            _sessionStateManager.RemoveStatistics(actionContext.SessionState);
        }

        private async Task<CardConnections> GetConnectionsFromApi(Card card, ActionContext actionContext)
        {
            _log.Debug("GetConnectionsFromApi called.");

            var connections = (await _api.GetConnections(card.Id, actionContext)) ?? new CardConnections();
            // The Id is set to the card's Id so that GetAsync(card.Id) can find this record when
            // it is later read from the repository.
            connections.Id = card.Id;

            // The record is saved before the card is marked in the session. If the save throws,
            // the card stays unmarked and the next call tries the API again.
            await _cardConnectionsRepository.SaveAsync(connections, actionContext);
            _sessionStateManager.SetConnections(actionContext.SessionState, card);

            _log.Debug("GetConnectionsFromApi complete.");

            return connections;
        }

        /// <summary>
        /// Does the same as GetConnectionsFromApi, but also rewrites each board's four date strings
        /// with the user's DateFormat before saving. Because of this, repository reads later return
        /// dates that are already formatted.
        /// </summary>
        private async Task<CardStatistics> GetStatisticsFromApi(Card card, ActionContext actionContext)
        {
            _log.Debug("GetStatisticsFromApi called.");

            var statistics = (await _api.GetStatistics(card.Id, actionContext)) ?? new CardStatistics();
            statistics.Id = card.Id;

            foreach (var statistic in statistics.Boards)
            {
                // Boards that have no CardStats are skipped, and their dates are left as they
                // were.
                if (statistic.CardStats != null)
                {
                    statistic.CardStats.ActualStart = StringUtility.FormatDate(statistic.CardStats.ActualStart, actionContext.UserContext.User.DateFormat);
                    statistic.CardStats.ActualFinish = StringUtility.FormatDate(statistic.CardStats.ActualFinish, actionContext.UserContext.User.DateFormat) ;
                    statistic.CardStats.PlannedStart = StringUtility.FormatDate(statistic.CardStats.PlannedStart, actionContext.UserContext.User.DateFormat);
                    statistic.CardStats.PlannedFinish = StringUtility.FormatDate(statistic.CardStats.PlannedFinish, actionContext.UserContext.User.DateFormat);
                }
            }

            await _cardStatisticsRepository.SaveAsync(statistics, actionContext);
            _sessionStateManager.SetStatistics(actionContext.SessionState, card);

            _log.Debug("GetConnectionsFromApi complete.");

            return statistics;
        }
    }
}
