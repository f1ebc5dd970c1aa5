/*
 * Messenger payload announcing a card selection. It carries the card, the lane view model it
 * belongs to and the kind of selection. ToString prints the ids and shows "null" for a missing
 * card or lane.
 */
using System;
using JalvaLix.Core.Domain;
using JalvaLix.Core.ViewModels;
using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    public class CardSelectedMessage : TinyMessageBase
    {
        public CardSelectedMessage(object sender, Card card, ILaneViewModel laneViewModel, SelectionType selectionType) : base(sender)
        {
            Card = card;
            LaneViewModel = laneViewModel;
            SelectionType = selectionType;
        }

        public SelectionType SelectionType { get; private set; }
        
        public Card Card { get; private set; }
        public ILaneViewModel LaneViewModel { get; private set; }

        public override string ToString()
        {
            return String.Format("[{0}: Card={1} Lane={2} SelectionType={3}]", GetType().Name, Card == null ? "null" : Card.Id.ToString(), LaneViewModel == null ? "null" : LaneViewModel.LaneId.ToString(), SelectionType);
        }
    }
}
