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
			Fake.CoreServices(invalidateCacheInDays: 10);
			var context = new ActionContext(new UserContext(null, new User { Id = 4242 }));
			File.Delete(RepositoryBase.GetUserDbPath(4242));
			var repository = new CardRepository();

			await repository.SaveAsync(new Card { Id = 1, Title = "One", BoardId = 7 }, context);
			await repository.SaveAsync(new Card { Id = 2, Title = "Two", BoardId = 7 }, context);
			Assert.Equal("Two", (await repository.GetAsync(2, context)).Title);
			Assert.True(File.Exists(RepositoryBase.GetUserDbPath(4242)));

			repository.Purge(context);
			Assert.Equal(2, (await repository.GetAllAsync(context)).Count);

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
	}
}
