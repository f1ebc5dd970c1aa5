/*
 * A named card context, with flags that mark the default and the master one.
 */
namespace JalvaLix.Core.Domain
{
    public class CardContext
    {
        public CardContext()
        {
        }

        public long Id { get; set; }

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public bool IsMaster { get; set; }
    }
}
