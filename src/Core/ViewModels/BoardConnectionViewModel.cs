/*
 * Serializable, read-only view of one board connection, flagging whether it is the all-boards
 * entry.
 */
using System;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ViewModels
{
	[Serializable]
	public class BoardConnectionViewModel
	{
		public BoardConnectionViewModel(BoardConnection connection)
		{
			CardId = connection.CardId;
			BoardId = connection.BoardId;
			BoardTitle = connection.BoardTitle;
			IsFollowable = connection.IsFollowable;

			// Reference comparison: only the shared BoardConnection.Empty instance sets this flag,
			// not another connection with the same values.
			IsAllBoardsConnection = connection == BoardConnection.Empty;
		}

		public long CardId { get; private set; }
		public long BoardId { get; private set; }
		public string BoardTitle { get; private set; }
		public bool IsFollowable { get; private set; }
		public bool IsAllBoardsConnection { get; private set; }
	}
}
