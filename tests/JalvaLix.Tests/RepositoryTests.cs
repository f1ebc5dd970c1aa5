/*
 * Exercises the SQLite repositories directly against the per-user database file that
 * RepositoryBase.GetUserDbPath names. Fake.CoreServices registers the settings first, and its
 * InvalidateCacheInDays value drives purging. Each test deletes its own user's file so it starts
 * empty, and distinct user ids keep the tests from sharing a database.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using Xunit;

namespace JalvaLix.Tests
{
	public class RepositoryTests
	{
		[Fact]
		public async Task CardsAreSavedReadAndPurgedInTheUsersOwnDatabase()
		{
			// Registers a 10-day cache window, so freshly saved cards are not yet old enough to
			// purge.
			Fake.CoreServices(invalidateCacheInDays: 10);
			var context = new ActionContext(new UserContext(null, new User { Id = 4242 }));
			File.Delete(RepositoryBase.GetUserDbPath(4242));
			var repository = new CardRepository();

			await repository.SaveAsync(new Card { Id = 1, Title = "One", BoardId = 7 }, context);
			await repository.SaveAsync(new Card { Id = 2, Title = "Two", BoardId = 7 }, context);
			Assert.Equal("Two", (await repository.GetAsync(2, context)).Title);
			// The user's database file only exists after the first save.
			Assert.True(File.Exists(RepositoryBase.GetUserDbPath(4242)));

			repository.Purge(context);
			// Both cards were saved moments ago, so a purge under the 10-day window keeps both.
			Assert.Equal(2, (await repository.GetAllAsync(context)).Count);

			// Registering again with 0 days makes every card old enough. CoreServices also resets
			// the connection pool.
			Fake.CoreServices(invalidateCacheInDays: 0);
			repository.Purge(context);
			Assert.Empty(await repository.GetAllAsync(context));
		}

		[Fact]
		public async Task ListsSavedAtTheSameTimeInOneDatabaseAreAllSaved()
		{
			Fake.CoreServices(invalidateCacheInDays: 10);
			var context = new ActionContext(new UserContext(null, new User { Id = 4343 }));
			File.Delete(RepositoryBase.GetUserDbPath(4343));
			var repository = new CardRepository();

			// As a page's reload and a sync save the lists they fetched at once.
			await Task.WhenAll(Enumerable.Range(0, 8).Select(n => Task.Run(() =>
				repository.SaveAsync(Enumerable.Range(n * 50, 50).Select(i => new Card { Id = i, BoardId = 7 }).ToList(), context))));
			Assert.Equal(400, (await repository.GetAllAsync(context)).Count);
		}

		[Fact]
		public async Task AnOfflineCommentOrAttachmentQueuedAfterAnotherWasSentKeepsItsOwnId()
		{
			Fake.CoreServices(invalidateCacheInDays: 10);
			var context = new ActionContext(new UserContext(null, new User { Id = 4444 }));
			File.Delete(RepositoryBase.GetUserDbPath(4444));
			var comments = new OfflineCommentRepository();
			var attachments = new OfflineAttachmentRepository();
			async Task Queue(string name)
			{
				await comments.AddAsync(new OfflineComment { Comment = new Comment { Text = name } }, context);
				await attachments.AddAsync(new OfflineAttachment { Attachment = new Attachment { FileName = name } }, context);
			}
			await Queue("first");
			await Queue("second");
			// As a sync sends the first of each and leaves the second queued.
			await comments.DeleteAsync(1, context);
			await attachments.DeleteAsync(1, context);
			await Queue("third");
			Assert.Equal(new[] { "second", "third" }, (await comments.GetAllAsync(context)).Select(c => c.Comment.Text).OrderBy(t => t));
			Assert.Equal(new[] { "second", "third" }, (await attachments.GetAllAsync(context)).Select(a => a.Attachment.FileName).OrderBy(t => t));
		}
	}
}
