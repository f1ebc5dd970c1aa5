using System.Collections.Generic;

namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// Compares by the composition's own Equals and GetHashCode, that is by board and task board id.
	/// </summary>
	public class BoardTaskBoardIdentityCompositionEqualityComparer : IEqualityComparer<BoardTaskBoardIdentityComposition>
	{
		public bool Equals(BoardTaskBoardIdentityComposition x, BoardTaskBoardIdentityComposition y)
		{
			return x == null ? y == null : x.Equals(y);
		}

		public int GetHashCode(BoardTaskBoardIdentityComposition obj)
		{
			return obj.GetHashCode();
		}
	}
}
