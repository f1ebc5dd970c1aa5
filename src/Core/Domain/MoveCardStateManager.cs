/*
 * Tracks a card move in two steps. SelectCard records the card, its source lane and old index, and
 * marks a move in progress. SelectDestination then fills in the destination lane and position,
 * clears the in-progress flag and returns the destination's inherited WIP state. ResetToSource and
 * Reset undo a move. Each change replaces State with a new MoveCardState instead of editing the
 * old one.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Core.Domain
{
    public class MoveCardStateManager
    {
        public MoveCardStateManager()
        {
            State = MoveCardState.NotSet;
        }

        public MoveCardStateManager(MoveCardState state)
        {
            State = state;
        }

        public MoveCardState State { get; private set; }
        /// <summary>
        /// A card id of 0 counts as no selection, which is what NotSet holds.
        /// </summary>
        public bool IsCardSelected { get { return State.CardId != 0; } }
        public bool MoveInProgress { get; private set; }

        public void SelectCard(long cardId, long sourceLaneId, int index)
        {
            var combinedCardId = cardId;
            var combinedSourceLaneId = sourceLaneId;
            var combinedIndex = index;
            // Destination stays 0 and the new position stays int.MaxValue until SelectDestination
            // runs.
            State = new MoveCardState(combinedCardId, combinedSourceLaneId, 0, combinedIndex, int.MaxValue);
            MoveInProgress = true;
        }

        public LaneWithWipState SelectDestination(Card card, Lane destinationLane, List<Lane> lanes, bool baseWipOnCardSize, int newPosition = int.MaxValue)
        {
            var state = State;
            // Same lane holding a single card: the card keeps its old position, so new equals old.
            if (state.SourceLaneId == destinationLane.Id && destinationLane.Cards.Count == 1)
            {
                State = new MoveCardState(state.CardId, state.SourceLaneId, destinationLane.Id, state.OldPosition, state.OldPosition);
            }
            else
            {
                // Appends after the other cards. Other indexes 0, 1 and 4 give position 5, and an
                // empty lane gives 0.
                var max = destinationLane.Cards.Any() ? destinationLane.Cards.Where(c => c.Id != state.CardId).Max(c => c.Index) + 1 : 0;
                newPosition = newPosition == int.MaxValue ? max : newPosition;
                State = new MoveCardState(state.CardId, state.SourceLaneId, destinationLane.Id, state.OldPosition, newPosition);
            }
            MoveInProgress = false;
            return destinationLane.CalculateInheritedWipStatewithCard(card, lanes, baseWipOnCardSize);
        }

        public void ResetToSource()
        {
            var stateToRestore = State;
            // Swaps lanes and positions, so (card 5, lane 10 to 20, 2 to 3) becomes (card 5, lane
            // 20 to 10, 3 to 2). Applying it twice restores the state, and MoveInProgress is left
            // as it was.
            State = new MoveCardState(stateToRestore.CardId, stateToRestore.DestinationLaneId, stateToRestore.SourceLaneId, stateToRestore.NewPosition, stateToRestore.OldPosition);
        }

        public void Reset()
        {
            State = MoveCardState.NotSet;
            MoveInProgress = false;
        }
    }

    public class MoveCardState
    {
        public MoveCardState(long cardId = 0, long sourceLaneId = 0, long destinationLaneId = 0, int oldPosition = 0, int newPosition = int.MaxValue)
        {
            CardId = cardId;
            SourceLaneId = sourceLaneId;
            DestinationLaneId = destinationLaneId;
            NewPosition = newPosition;
            OldPosition = oldPosition;
        }

        public static MoveCardState NotSet
        {
            get { return new MoveCardState(0, 0, 0, 0, int.MaxValue); }
        }

        public long SourceLaneId { get; private set; }
        public long DestinationLaneId { get; private set; }
        public long CardId { get; private set; }
        public int NewPosition { get; private set; }
        public int OldPosition { get; private set; }

        public bool SameLaneMove { get { return SourceLaneId == DestinationLaneId; } }
    }
}
