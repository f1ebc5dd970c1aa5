/*
 * Gives repositories a per-user SQLite database and helpers for reading and removing rows of one
 * blob type. The ActionContext's user id picks the database file, each connection call ensures the
 * TBlob table exists, and rows are deserialized from each blob's bytes. Removals go through
 * RemoveWithExceptionHandlingAsync, which logs failures and publishes an error message rather than
 * throwing.
 */
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using JalvaLix.Core.Messages;
using TinyIoC;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Data {
	
	public abstract class RepositoryBase {

		protected static readonly string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		protected readonly IMessageService messageService;
		protected readonly ILog log;

		protected RepositoryBase () {
			log = LogManager.GetLogger(GetType());
			messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
		}

		/// <summary>
		/// For user 42 this yields data-42.db inside the personal folder, so each user has a
		/// separate database file.
		/// </summary>
		public static string GetUserDbPath(long userId) {
			var result = Path.Combine(folder,string.Format("data-{0}.db", userId));
			return result;
		}

	}

	public abstract class RepositoryBase<TValue,TBlob> : RepositoryBase where TValue : new() where TBlob : class, IBlobValue, new() {

		protected RepositoryBase() {

		}

		protected SQLiteConnectionWithLock GetConnection (ActionContext actionContext) {
			Throw.IfAnyNull(() => actionContext, () => actionContext.UserContext, () => actionContext.UserContext.User);
			string dbPath = GetUserDbPath(actionContext.UserContext.User.Id);
			var connectionString = new SQLiteConnectionString(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, storeDateTimeAsTicks: false);
			var conn = new SQLiteConnectionWithLock(connectionString) {
				BusyTimeout = TimeSpan.FromMilliseconds(1500)
			};
			// Ensures the TBlob table exists, so callers can query it straight away.
			conn.CreateTable<TBlob>();
			return conn;
		}

		protected async Task<SQLiteAsyncConnection> GetConnectionAsync (ActionContext actionContext) {
			Throw.IfAnyNull(() => actionContext, () => actionContext.UserContext, () => actionContext.UserContext.User);
			string dbPath = GetUserDbPath(actionContext.UserContext.User.Id);
			var conn = new SQLiteAsyncConnection(dbPath,storeDateTimeAsTicks: false);
			// A pooled connection opened with FullMutex skips Lock(); the repositories hold it around their transactions.
			conn.GetConnection().SkipLock = false;
			// This runs on every call, so the table exists before any query the callers make.
			await conn.CreateTableAsync<TBlob>();
			return conn;
		}

		public async Task<List<TValue>> GetAllAsync(ActionContext actionContext) 
		{
			log.Debug("GetAllAsync called for {0}.", typeof(TValue).Name);
			var connection = await GetConnectionAsync(actionContext);
			var blobs = await connection.Table<TBlob>().ToListAsync();
			var objects = new List<TValue>();
			// A row whose Value is empty becomes default(TValue) in the list rather than being
			// skipped.
			blobs.ForEach(ob => objects.Add(ob.DeserializeObject<TValue>()));
			return objects;
		}

		public async Task DeleteAllAsync(ActionContext actionContext) {
			log.Debug("DeleteAllAsync called for {0}.",typeof(TValue).Name);
			await RemoveWithExceptionHandlingAsync(async () => {
				var connection = await GetConnectionAsync(actionContext);
				// DeleteAll runs on a worker thread while holding the connection lock, so it
				// cannot interleave with other locked work on that connection.
				await Task.Factory.StartNew(() => {
					var conn = connection.GetConnection();
					using (conn.Lock()) {
						return conn.DeleteAll<TBlob>();
					}
				});
			});
		}

		/// <summary>
		/// Exceptions are logged and reported through messageService but not rethrown, so the
		/// awaiting caller completes normally even when removal fails.
		/// </summary>
		protected async Task RemoveWithExceptionHandlingAsync(Func<Task> func) {
			try {
				await func();
			} 
			catch (Exception exc) {
				log.Error(exc);
				messageService.Publish(new RepositoryRemoveObjectsErrorMessage(this, 
					string.Format("An error occurred while removing objects from the {0} Repository.",typeof(TValue).Name)));
			}
		}
	}
}
