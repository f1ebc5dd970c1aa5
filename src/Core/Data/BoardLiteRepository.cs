using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;

#if __DROID__
using SQLite;
#else
#endif

namespace JalvaLix.Core.Data 
{
	public class BoardLiteRepository : Repository<BoardLite, BoardLiteBlob>, IBoardLiteRepository 
    {
        public async Task<List<BoardLite>> GetAsync(List<long> ids, ActionContext actionContext) 
        {
			log.Debug("GetAsync (by Ids) called");
            var connection = await GetConnectionAsync(actionContext);
			var boardLites = new List<BoardLite>();
            try
            {
                string qry = string.Format("SELECT * FROM {0} WHERE Id IN ({1})", typeof(BoardLiteBlob).Name, ids.AsCommaSeparatedList());
				var boardLiteBlobs = await connection.QueryAsync<BoardLiteBlob>(qry);
				boardLiteBlobs.ForEach(cb => boardLites.Add(cb.DeserializeObject<BoardLite>()));
				return boardLites;
            }
            catch (System.InvalidOperationException)
            {
				log.Debug("No board lites found when calling GetAsync");
                return boardLites;
            }
        }
		
		public async Task<List<BoardLite>> GetAllRecentBoardsAsync(ActionContext actionContext)
		{
			log.Debug("GetAllRecentBoardsAsync called");
            var connection = await GetConnectionAsync(actionContext);
			var boardLites = new List<BoardLite>();
			var lastViewedDateString = DateTime.MinValue.ToString(Strings.SqlDateFormat, System.Globalization.CultureInfo.InvariantCulture);
            try {
                var qry = string.Format("SELECT * FROM {0} WHERE LastViewedUtc > '{1}'", typeof(BoardLiteBlob).Name, lastViewedDateString);
				var boardLiteBlobs = await connection.QueryAsync<BoardLiteBlob>(qry);
				boardLiteBlobs.ForEach(cb => boardLites.Add(cb.DeserializeObject<BoardLite>()));
				return boardLites;
			}
			catch (System.InvalidOperationException)
			{
				log.Debug("No board lites found when calling GetAllRecentBoardsAsync");
				return boardLites;
            }
		}
    }
}
