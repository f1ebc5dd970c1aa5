/*
 * Board picker for viewing boards: it loads boards under BoardAction.View, then marks which of
 * them can be opened without a connection.
 */
namespace JalvaLix.Core.ViewModels
{
    using System.Threading.Tasks;

    using ApplicationServices;

    using Domain;

    public class BoardsViewModel : BoardsViewModelBase
    {
        public BoardsViewModel(UserContext userContext)
            : base(userContext)
        {
        }

        public override string Title { get { return Strings.BoardsTitle; } }

        public override void BoardTapped(BoardLiteViewModel viewModel)
        {
            base.BoardTapped(viewModel);
            // This runs after the base class tracks the tap, and it clears history in the app-wide
            // context's session state rather than in the context given to the constructor.
            _sessionStateManager.ClearConnectedBoardHistory(JalvaLixApp.UserContext.SessionState);
        }

        public override async Task LoadBoards()
        {
            await LoadBoardsImpl(BoardAction.View);
            // This must come after loading, because UpdateOfflineStatus walks the lists that
            // LoadBoardsImpl has just replaced.
            await UpdateOfflineStatus();
        }
    }
}
