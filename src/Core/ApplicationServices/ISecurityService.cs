/*
 * Answers permission questions for users and BoardAction values; the async overload resolves the
 * board by id, while the synchronous ones take a full Board or a BoardLite.
 */
using JalvaLix.Core.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalvaLix.Core.ApplicationServices
{
    public interface ISecurityService
	{
        Task<bool> HasPermission(BoardAction boardAction, long boardId, ActionContext actionContext);
        bool HasPermission(User user, BoardAction boardAction, Board board);
        bool HasPermission(User user, BoardAction boardAction, BoardLite board);
        void DemandPermission(User user, BoardAction boardAction, Board board);
        List<User> GetUsersHavingPermission(BoardAction boardAction, Board board);
	}
}
