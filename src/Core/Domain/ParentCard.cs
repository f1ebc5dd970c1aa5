/*
 * A serializable card that adds a permission flag, archived state, and settings for showing the
 * card id and prefix, along with the prefix text.
 */
using System;

namespace JalvaLix.Core.Domain
{
    [Serializable]
    public class ParentCard : Card
    {
        public ParentCard()
        {

        }

        public bool HasPermission { get; set; }
        public bool IsArchived { get; set; }
        public bool IsCardIdEnabled { get; set; }
        public bool IsPrefixEnabled { get; set; }
        public string Prefix { get; set; }
    }
}
