namespace JalvaLix.Core.ApplicationServices
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;

	using JalvaLix.Core.Domain;
	using JalvaLix.Core.Logging;
	
	using static JalvaLix.Core.Utility.StringUtility;

	/// <summary>
	/// Defines the security service implementation.
	/// </summary>
	public class SecurityService : ISecurityService
	{
		#region Fields

        /// <summary>
        /// The log.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The board service.
        /// </summary>
        private readonly IBoardService boardService;
		#endregion

		#region Constructors and Destructors

		public SecurityService(IBoardService boardService)
		{
			this.boardService = boardService;
		}
		#endregion

		#region Public Methods and Operators

        /// <summary>
        /// Determines whether the specified user has permission to do the specified write operation.
        /// </summary>
        /// <returns>A value indicating whether access is allowed.</returns>
        public async Task<bool> HasPermission(
            BoardAction boardAction, 
            long boardId, 
            ActionContext actionContext)
        {
            Board board = await this.boardService.Get(boardId, actionContext);
            return this.HasPermission(actionContext.UserContext.User, boardAction, board);
        }
        
        /// <summary>
        /// Determines whether the specified user has permission to do the specified write operation.
        /// </summary>
        /// <returns>A value indicating whether access is allowed.</returns>
        public bool HasPermission(
			User user, 
			BoardAction boardAction, 
			Board board)
		{
			if (user == null)
			{
                log.Debug("User is null");
				return false;
			}

			if (board == null)
			{
                log.Debug("Board is null");
                return false;
			}

			// Board membership takes precedence, so an administrator who is also a board member is
			// judged by that membership's role rather than treated as a plain administrator.
			User boardUser = GetBoardUser(user.Id, board);
			if (boardUser == null && user.Administrator)
			{
				// An administrator with no membership stands in as their own board user, so their
				// own Role is what the role checks below read.
				boardUser = user;
			}

			if (boardUser == null)
			{
                log.Debug("Board user not found and user is not administrator.");
				return false;
			}

			bool hasWriteableRole = HasWriteableRole(boardUser.Role);

			switch (boardAction)
			{
				case BoardAction.AddCard:
				case BoardAction.EditCard:
				case BoardAction.MoveCard:
				case BoardAction.AddComment:
				case BoardAction.EditComment:
				case BoardAction.SaveAttachment:
					return user.Administrator || hasWriteableRole;
				case BoardAction.AssignedToCard:
					// Administrator status alone is not enough to be assigned; only a writeable
					// board role qualifies.
					return hasWriteableRole;
				case BoardAction.DeleteCard:
					// Even an administrator cannot delete cards unless the board allows users to
					// delete them.
					return (user.Administrator || hasWriteableRole) && board.AllowUsersToDeleteCards;
				case BoardAction.Mentionable:
					// Anyone with a role other than None can be mentioned, readers included.
					return user.Administrator || (boardUser.Role != RoleType.None);
				default:
					// Actions not listed here, such as View, are rejected rather than quietly
					// denied.
					throw new ArgumentException(string.Format(
						"HasPermission does not support board action {0}.",
						boardAction));
			}
		}

        /// <summary>
        /// The lite overload skips the null and membership checks, so a null user or board throws
        /// instead of returning false.
        /// </summary>
        public bool HasPermission(
            User user, 
            BoardAction boardAction, 
            BoardLite board)
        {
            switch (boardAction)
            {
                case BoardAction.View:
                    // Relies on BoardRole values being ordered, with None lowest and BoardReader
                    // directly above it.
                    return user.Administrator || (board.BoardRole > RoleType.None);
                case BoardAction.AddCard:
                    return user.Administrator || (board.BoardRole > RoleType.BoardReader);
                default:
                    throw new ArgumentException(
                        $"HasPermission does not support board action {boardAction}.");
            }
        }

        /// <summary>
        /// Demands that the user has permission to do the specified write operation.
        /// </summary>
        public void DemandPermission(
			User user, 
			BoardAction boardAction, 
			Board board)
		{
			if (!this.HasPermission(user, boardAction, board))
			{
				// Thrown only after HasPermission is false, which includes a null user or board,
				// not only a missing role.
				throw new SystemException(JalvaLix.Core.Utility.StringUtility.FormatSafely(
					"User {0} does not have {1} permission.",
					user.EmailAddress,
					boardAction));
			}
		}

		/// <summary>
		/// Get a list of users with a certain permission.
		/// </summary>
		public List<User> GetUsersHavingPermission(
			BoardAction boardAction, 
			Board board)
		{
			// Each board user is checked against their own Role on this board, and a member's own
			// Administrator flag still counts.
			return board.BoardUsers.Where(u => this.HasPermission(u, boardAction, board)).ToList();
		}
		#endregion

		#region Methods

		/// <summary>
		/// Gets the board user.
		/// </summary>
		private static User GetBoardUser(
			long userId, 
			Board board)
		{
			// SingleOrDefault throws if a user id appears more than once on the board, rather than
			// picking one entry.
			return board.BoardUsers.SingleOrDefault(u => u.Id == userId);
		}

		/// <summary>
		/// Determine whether a role has write permissions.
		/// </summary>
		private static bool HasWriteableRole(RoleType role)
		{
			switch (role)
			{
				case RoleType.None:
				case RoleType.BoardReader:
					return false;
				case RoleType.BoardUser:
				case RoleType.BoardManager:
				case RoleType.BoardAdministrator:
				case RoleType.BoardCreator:
					return true;
				default:
					// A role added later must be placed here, or every permission check that
					// reaches it throws.
					throw new ArgumentException(string.Format(
						"HasWriteableRole does not support role {0}.",
						role));
			}
		}

		#endregion
	}
}
