/*
 * Holds an account and an optional user, both fixed at construction, along with settable state
 * such as the current board, card and session state.
 */
using JalvaLix.Core.Domain.State;

namespace JalvaLix.Core.Domain
{
    public class UserContext
	{
        /// <summary>
        /// Leaves User null.
        /// </summary>
        public UserContext(JalvaLixAccount jalvaLixAccount) : this(jalvaLixAccount, null)
        {
        }

        public UserContext(JalvaLixAccount jalvaLixAccount, User user)
        {
            JalvaLixAccount = jalvaLixAccount;
            User = user;
        }

        public JalvaLixAccount JalvaLixAccount { get; private set; }
        public User User { get; private set; }
        public long? LastBoardId { get; set; }
        public bool ReinitializeBoard { get; set; }
        public Board Board { get; set; }
        public Card Card { get; set; }
        public TaskBoard Taskboard { get; set; }
        public BoardLite BoardLite { get; set; }
        public SessionState SessionState { get; set; }
        /// <summary>
        /// Each context gets its own BoardProfile, and the reference cannot be replaced.
        /// </summary>
        public BoardProfile BoardProfile { get; } = new BoardProfile();
    }
}
