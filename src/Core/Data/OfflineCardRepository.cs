/*
 * Stores queued offline cards as OfflineCardBlob rows, giving each new record the number after the
 * highest Id already stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using JalvaLix.Core.Domain;
using SQLite;

using JalvaLix.Core.Interfaces;

namespace JalvaLix.Core.Data
{
    public class OfflineCardRepository : Repository<OfflineCard, OfflineCardBlob>, IOfflineCardRepository
    {
        public OfflineCardRepository() : base() 
        {
        }

        /// <summary>
        /// Plain saves are refused, so every record goes through AddAsync and gets its Id there.
        /// </summary>
        public override Task SaveAsync(OfflineCard obj, ActionContext actionContext)
        {
            throw new System.NotSupportedException($"SaveAsync is not supported for {typeof(OfflineCardRepository).Name}");
        }

		public async Task AddAsync(OfflineCard offlineCard, ActionContext actionContext)
		{
			var connection = await GetConnectionAsync(actionContext);
			List<OfflineCard> loadedOfflineCards = await GetAllAsync(actionContext);

			// Example: stored Ids 1, 2 and 5 give 6, and an empty store gives 1. The whole set is
			// loaded to find the maximum.
			int index = loadedOfflineCards.Any() ? (int)loadedOfflineCards.Max(card => card.Id) + 1 : 1;
			offlineCard.Id = index;

			var blob = new OfflineCardBlob();
			blob.Initialize(offlineCard);

			log.Debug("InsertAsync called for {0}.", typeof(OfflineCard).Name);
			await connection.InsertAsync(blob);
		}
    }
}
