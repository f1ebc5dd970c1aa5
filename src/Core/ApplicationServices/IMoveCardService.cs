/*
 * Moves a card to a position in a lane on a board, with a WIP override comment, and returns the
 * outcome.
 */
using System.Threading.Tasks;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
    public interface IMoveCardService
    {
        Task<CardMoveResult> MoveCard (long cardId, long laneId, int position, long boardId, string wipOverrideComment, ActionContext actionContext);
    }
}
