/*
 * Keeps a display index for each of five card-details tabs, where -1 means no position has been
 * assigned. The constructor and Initialize reset all five to -1, and SetPosition and GetPosition
 * then write and read through the dictionary indexer.
 */
using System.Collections.Generic;

namespace JalvaLix.Droid.Application
{
    public class CardDetailsTabManager : ICardDetailsTabManager
    {
        readonly Dictionary<CardDetailsTab, int> tabDictionary;

        public CardDetailsTabManager()
        {
            tabDictionary = new Dictionary<CardDetailsTab, int>();
            Initialize();
        }

        public void Initialize()
        {
            // Clearing first lets Initialize run again without Add throwing on keys that already
            // exist.
            tabDictionary.Clear();
            tabDictionary.Add(CardDetailsTab.Details, -1);
            tabDictionary.Add(CardDetailsTab.Comments, -1);
            tabDictionary.Add(CardDetailsTab.Attachments, -1);
            tabDictionary.Add(CardDetailsTab.Tasks, -1);
            tabDictionary.Add(CardDetailsTab.Connections, -1);
        }

        public void SetPosition(CardDetailsTab tab, int index)
        {
            tabDictionary[tab] = index;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a tab that is not one of the five keys and has never
        /// been set.
        /// </summary>
        public int GetPosition(CardDetailsTab tab)
        {
            return tabDictionary[tab];
        }
    }
}
