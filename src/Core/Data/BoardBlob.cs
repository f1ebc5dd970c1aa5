/*
 * Wraps a Board under a long identity and, after base setup, copies the board's CardsLoaded flag
 * onto the blob.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Data
{
	public class BoardBlob : IdentityBlob<long, Board>
	{
		public BoardBlob ()
		{
		}
        public bool CardsLoaded { get; set; }

        public override void Initialize(Board value)
        {
            base.Initialize(value);

            // Copied after base.Initialize, so the base setup runs first.
            this.CardsLoaded = value.CardsLoaded;
        }
	}
}
