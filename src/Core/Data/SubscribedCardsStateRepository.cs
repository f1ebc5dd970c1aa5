/*
 * Gives subscribed-cards state a repository by binding SingleValueRepository to MyCardsState and
 * SubscribedCardsStateBlob.
 */
namespace JalvaLix.Core.Data 
{
	using Domain.State;

    public class SubscribedCardsStateRepository : SingleValueRepository<MyCardsState, SubscribedCardsStateBlob>, ISubscribedCardsStateRepository
    {
    }
}
