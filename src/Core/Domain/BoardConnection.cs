/*
 * Serializable record linking a card to one board, with a shared sentinel standing for all boards.
 */
using System;

namespace JalvaLix.Core.Domain
{
	[Serializable]
	public class BoardConnection
	{
		public BoardConnection()
		{
		}

		public long CardId { get; set; }

		public long BoardId { get; set; }

		public string BoardTitle { get; set; }

		public bool IsFollowable { get; set; }

		public bool IsArchived { get; set; }

		/// <summary>
		/// A single shared instance; BoardConnectionViewModel recognises it by reference, so an
		/// equal-valued copy would not count as all boards.
		/// </summary>
		public static readonly BoardConnection Empty = new BoardConnection()
		{
			CardId = 0,
			BoardId = 0,
			BoardTitle = Strings.AllBoards
		};
	}
}
