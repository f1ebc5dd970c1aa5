/*
 * Wraps a Comment under a long identity and copies the id of the comment's card onto the blob.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
    public class CommentBlob : IdentityBlob<long, Comment>
    {
        public CommentBlob ()
        {
        }

        public long CardId { get; set; }

        public override void Initialize(Comment value)
        {
            base.Initialize(value);

            // Runs after base.Initialize, so the base setup comes first.
            this.CardId = value.CardId;
        }
    }
}
