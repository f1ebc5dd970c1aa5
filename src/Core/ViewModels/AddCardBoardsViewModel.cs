/*
 * Board picker for adding a card: its title is the Add Card text, and it loads boards under
 * BoardAction.AddCard with no offline-status pass.
 */
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ViewModels
{
    public class AddCardBoardsViewModel : BoardsViewModelBase
    {
        public AddCardBoardsViewModel(UserContext userContext)
            : base(userContext) {}

        public override string Title 
        { 
            get { return Strings.AddCard; }
        }

        public override async Task LoadBoards()
        {
            await LoadBoardsImpl(BoardAction.AddCard);
        }
    }
}
