/*
 * Stores TValue objects as TBlob rows in a SQLite file named data.db under folder, and turns each
 * row back into a TValue with ObjectSerializer when reading. Both connection helpers open that
 * file and create the TBlob table before returning, so reads and deletes always meet an existing
 * table. Deletes go through RemoveWithExceptionHandlingAsync, which logs a failure and publishes a
 * message instead of throwing.
 */
using System;
using System.IO;
using JalvaLix.Core.Utility;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using JalvaLix.Core.Domain;
using SQLite;
using Task = System.Threading.Tasks.Task;
using JalvaLix.Core.Messages;

namespace JalvaLix.Core.Data
{
	/// <summary>
	/// TBlob needs a parameterless constructor so SQLite can create instances when it materialises
	/// rows.
	/// </summary>
	public abstract class AppRepositoryBase<TValue,TBlob> : RepositoryBase 
		where TValue : new()
		where TBlob : class,IBlobValue, new()
	{
		protected AppRepositoryBase()	
		{
		}

		protected SQLiteConnectionWithLock GetConnection()
		{
			var dbFile = Path.Combine(folder, "data.db");
			var connectionString = new SQLiteConnectionString(dbFile, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);
			// A locked database is retried for up to 1.5 seconds before the call fails.
			var retVal = new SQLiteConnectionWithLock(connectionString) { BusyTimeout = TimeSpan.FromMilliseconds(1500) };
			// Creates the table on first use, so a new database file works without a separate
			// setup step.
			retVal.CreateTable<TBlob>();

			return retVal;
		}

		protected async Task<SQLiteAsyncConnection> GetConnectionAsync()
		{
			var dbFile = Path.Combine(folder, "data.db");
			// storeDateTimeAsTicks false stores DateTime values as text rather than ticks.
			var retVal = new SQLiteAsyncConnection(dbFile, storeDateTimeAsTicks: false);
			await retVal.CreateTableAsync<TBlob>();

			return retVal;
		}

		/// <summary>
		/// Gets all.
		/// </summary>
		/// <returns>The all.</returns>
		public List<TValue> GetAll()
		{
			this.log.Debug("GetAll called for {0}.", typeof(TValue).Name);
			// All rows are read into a list before the using block disposes the connection.
			using (var conn = GetConnection())
			{
				var objList = conn.Table<TBlob>().ToList();
				var objects = new List<TValue>();
				objList.ForEach(ob =>
					objects.Add(ObjectSerializer.DeserializeObject<TValue>(ob)));
				return objects;
			}
		}

		/// <summary>
		/// Gets all async.
		/// </summary>
		/// <returns>The all async.</returns>
		public async Task<List<TValue>> GetAllAsync()
		{
			this.log.Debug("GetAllAsync called for {0}.", typeof(TValue).Name);
			var conn = await GetConnectionAsync();
			var objList = await conn.Table<TBlob>().ToListAsync();
			var objects = new List<TValue>();
			objList.ForEach(ob =>
				objects.Add(ObjectSerializer.DeserializeObject<TValue>(ob)));
			return objects;
		}

		/// <summary>
		/// Removes all async.
		/// </summary>
		/// <returns>The all async.</returns>
		public async Task DeleteAllAsync()
		{
			this.log.Debug("DeleteAllAsync called for {0}.", typeof(TValue).Name);
			await RemoveWithExceptionHandlingAsync(async () =>
			{
				var connection = await GetConnectionAsync();
				// Runs the delete on a background task while holding the connection lock, so no
				// other call uses the connection at the same time.
				await Task.Factory.StartNew(() =>
				{
					var syncConnection = connection.GetConnection();
					using (syncConnection.Lock())
					{
						return syncConnection.DeleteAll<TBlob>();
					}
				});
			});
		}

		/// <summary>
		/// Removes the with exception handling async.
		/// </summary>
		/// <returns>The with exception handling async.</returns>
		/// <param name="func">Func.</param>
		protected async Task RemoveWithExceptionHandlingAsync(Func<Task> func)
		{
			// Exceptions are not rethrown, so callers see normal completion even when the delete
			// fails.
			try
			{
				await func();
			}
			catch (Exception ex)
			{
				log.Error(ex);
				messageService.Publish(
					new RepositoryRemoveObjectsErrorMessage(this,
						string.Format("An error occurred while removing objects from the {0} Repository.",
							typeof(TValue).Name)));
			}
		}
	}
}
