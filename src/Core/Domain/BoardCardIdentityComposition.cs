/*
 * A composite key pairing a board id with a card id: two instances are equal when both ids match,
 * and the hash combines the type's hash with both ids by XOR.
 */
using System;

namespace JalvaLix.Core.Domain
{
    public class BoardCardIdentityComposition
    {
        public BoardCardIdentityComposition() { }

        public long BoardId { get; set; }

        public long CardId { get; set; }

        public override int GetHashCode()
        {
            return GetType().GetHashCode() ^ BoardId.GetHashCode() ^ CardId.GetHashCode();
        }

        public override Boolean Equals(Object obj)
        {
            // The as cast yields null for null or any other type, so those compare unequal.
            BoardCardIdentityComposition other = obj as BoardCardIdentityComposition;

            if (other == null)
            {
                return false;
            }

            return BoardId == other.BoardId && CardId == other.CardId;
        }
    }
}
