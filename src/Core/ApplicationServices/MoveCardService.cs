/*
 * Entry point for moving a card at the application level. It passes every argument unchanged to
 * the injected API and returns its CardMoveResult, with no checks or state of its own.
 */
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
    public class MoveCardService : IMoveCardService
    {
        private readonly IJalvaLixApi _api;

        public MoveCardService(IJalvaLixApi api)
        {
            _api = api;
        }

        public async Task<CardMoveResult> MoveCard(long cardId, long laneId, int position, long boardId, string wipOverrideComment, ActionContext actionContext)
        {
            return await _api.MoveCard(cardId, laneId, position, boardId,wipOverrideComment, actionContext);
        }
    }
}
