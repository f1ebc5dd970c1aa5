/*
 * A composite key pairing a board id with a task board id: two instances are equal when both ids
 * match, and the hash combines the type's hash with both ids by XOR.
 */
using System;

namespace JalvaLix.Core.Domain
{
    public class BoardTaskBoardIdentityComposition
    {
        public BoardTaskBoardIdentityComposition() { }

        public long BoardId { get; set; }

        public long TaskBoardId { get; set; }

        public override int GetHashCode()
        {
            return GetType().GetHashCode() ^ BoardId.GetHashCode() ^ TaskBoardId.GetHashCode();
        }

        public override Boolean Equals(Object obj)
        {
            // The as cast yields null for null or any other type, so those compare unequal.
            BoardTaskBoardIdentityComposition other = obj as BoardTaskBoardIdentityComposition;
            
            if (other == null)
            {
                return false;
            }

            return BoardId == other.BoardId && TaskBoardId == other.TaskBoardId;
        }
    }
}
