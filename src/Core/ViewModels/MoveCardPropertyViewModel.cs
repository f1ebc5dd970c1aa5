/*
 * Holds a card, a board, a task board and a card-detail property together. The constructor only
 * assigns them, and all four stay settable afterwards.
 */
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;


namespace JalvaLix.Core.ViewModels
{
    public class MoveCardPropertyViewModel
    {
        public MoveCardPropertyViewModel(Card card,  Board board,  TaskBoard taskBoard, CardDetailsProperty property)
        {
            Card = card;
            Board = board;
            TaskBoard = taskBoard;
            Property = property;
        }

        public Card Card { get; set; }

        public Board Board { get; set; }

        public TaskBoard TaskBoard { get; set; }

        public CardDetailsProperty Property { get; set; }
    }
}
