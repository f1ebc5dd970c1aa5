/*
 * Wraps a UserContext for passing into service calls. SessionState is read through to the wrapped
 * context on each access, so it follows later changes.
 */
using JalvaLix.Core.Domain.State;

namespace JalvaLix.Core.Domain
{
    public class ActionContext
    {
        public ActionContext(UserContext userContext)
        {
            UserContext = userContext;
        }

        public UserContext UserContext { get; private set; }
        public SessionState SessionState => this.UserContext.SessionState;
    }

    public static class UserContextHelper
    {
        /// <summary>
        /// Builds a new wrapper on each call.
        /// </summary>
        public static ActionContext ToActionContext(this UserContext userContext)
        {
            return new ActionContext(userContext);
        }
    }
}
