/*
 * Gives assigned-cards state a repository by binding SingleValueRepository to MyCardsState and
 * AssignedCardsStateBlob.
 */
namespace JalvaLix.Core.Data 
{
	using Domain.State;

    public class AssignedCardsStateRepository : SingleValueRepository<MyCardsState, AssignedCardsStateBlob>, IAssignedCardsStateRepository
    {
    }
} 
