/*
 * Deletes or prunes locally stored user data by delegating to per-entity services and by removing
 * files directly. RemoveAllData deletes the user's database file and the cached attachment and
 * image files, then the user record. RemoveCards clears card-related services and can also clear
 * boards and image files. PurgeExpiredData asks six services to purge. DeleteSettings removes
 * stored settings and reports whether external storage was available.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Java.IO;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Exceptions;

namespace JalvaLix.Core.ApplicationServices
{
    public class LocalStorageService : ILocalStorageService
    {
        private readonly IAssignedCardService _assignedCardService;
        private readonly ISubscribedCardService _subscribedCardService;
        private readonly ICardService _cardService;
        private readonly ICommentService _commentService;
        private readonly IConnectionsService _connectionsService;
        private readonly IBoardService _boardService;
        private readonly IBoardsLiteService _boardsLiteService;
        private readonly ITaskBoardService _taskBoardService;
        private readonly IAttachmentService _attachmentService;        
        private readonly IUserService _userService;
        private readonly ISettingsService _settingsService;

        private static readonly ILog log = LogManager.GetLogger(typeof(LocalStorageService));

        public LocalStorageService(
                IAssignedCardService assignedCardService,
                ISubscribedCardService subscribedCardService,
                ICardService cardService,
                ICommentService commentService,
                IConnectionsService connectionsService,
                IBoardService boardService,
                IBoardsLiteService boardsLiteService,
                ITaskBoardService taskBoardService,
                IAttachmentService attachmentService,
                IUserService userService,
                ISettingsService settingsService)
        {
            _assignedCardService = assignedCardService;
            _subscribedCardService = subscribedCardService;
            _cardService = cardService;
            _commentService = commentService;
            _connectionsService = connectionsService;
            _boardService = boardService;
            _boardsLiteService = boardsLiteService;
            _taskBoardService = taskBoardService;
            _attachmentService = attachmentService;
            _userService = userService;
            _settingsService = settingsService;
        }

        /// <summary>
        /// Only ExternalStorageNotAvailableException is turned into false; any other exception from
        /// the settings service propagates.
        /// </summary>
        public bool DeleteSettings(long userId)
        {
            try
            {
                _settingsService.DeleteUserSettings(userId);
                return true;
            }
            catch (ExternalStorageNotAvailableException e)
            {
                log.Error(e);
                return false;
            }
        }

        public async Task RemoveAllData(long userId)
        {
            log.Debug("RemoveAllUserData called.");
            try
            {
                var dbPath = RepositoryBase.GetUserDbPath(userId);
                log.Debug("Deleting user database [{0}].", dbPath);
                // The async connection for this path is closed before the file is deleted.
                await new SQLite.SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: false).CloseAsync();
                System.IO.File.Delete(dbPath);

                // This cleanup sits in the same try as the database deletion, so if closing or
                // deleting the database throws, attachment and image files are left in place.
                RemoveAttachmentFiles();
                RemoveImageFiles();
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            // Runs even when the cleanup above failed, so the user record is removed regardless; a
            // failure here propagates to the caller.
            await _userService.Delete(userId);
            log.Debug("RemoveAllUserData completed.");
        }

        public async Task RemoveCards(ActionContext actionContext, bool removeRelatedData = false)
        {
            log.Debug("RemoveUserCards called.");
            // The assigned and subscribed card clears are awaited one after the other before the
            // synchronous clears that follow.
            await _assignedCardService.Clear(actionContext);
            await _subscribedCardService.Clear(actionContext);
            _commentService.Clear(actionContext);
            _connectionsService.Clear(actionContext);
            _cardService.Clear(actionContext);
            _attachmentService.Clear(actionContext);

            // With removeRelatedData set, image files and the board and task board data go too;
            // boards-lite data is removed only by RemoveBoardsLite.
            if (removeRelatedData)
            {
                RemoveImageFiles();
                RemoveBoards(actionContext);
            }
            log.Debug("RemoveUserCards completed.");
        }

        private void RemoveBoards(ActionContext actionContext)
        {
            log.Debug("RemoveUserBoards called.");
            _boardService.Clear(actionContext);
            _taskBoardService.Clear(actionContext);
        }

        public void RemoveBoardsLite(ActionContext actionContext)
        {
            log.Debug("RemoveBoardsLite called.");
            _boardsLiteService.Clear(actionContext);
        }

        /// <summary>
        /// The purges run unguarded in this order, so an exception from one service stops the
        /// purges after it.
        /// </summary>
        public void PurgeExpiredData(ActionContext actionContext)
        {
            _attachmentService.Purge(actionContext);
            _commentService.Purge(actionContext);
            _connectionsService.Purge(actionContext);
            _boardService.Purge(actionContext);
            _taskBoardService.Purge(actionContext);
            _cardService.Purge(actionContext);
        }

        private void RemoveAttachmentFiles()
        {
            log.Debug("RemoveAttachmentFiles called.");
            // Calls the attachment service's Clear without an action context, unlike the
            // context-scoped Clear used in RemoveCards.
            _attachmentService.Clear();
        }

        private void RemoveImageFiles()
        {
            log.Debug("RemoveImageFiles called.");

            // CLear cached images
            if (System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication().DirectoryExists("ImageLoaderCache"))
            {
                // GetFileNames returns bare names, so each name is joined with the directory again
                // before the existence check and the delete.
                var files = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication().GetFileNames("ImageLoaderCache/*");
                foreach (var f in files)
                    if (System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication().FileExists(string.Format("ImageLoaderCache/{0}", f)))
                        System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(string.Format("ImageLoaderCache/{0}", f));
            }

            // CLear avatar images
            try
            {
                // Avatar images are files in the app's internal files directory with a .urlimage
                // extension, matched case-insensitively; errors here are logged and do not reach
                // the caller.
                var avatarFiles = Application.Context.FilesDir.ListFiles().Where(f => f.IsFile && f.Path.EndsWith(".urlimage", StringComparison.OrdinalIgnoreCase));
                foreach (var f in avatarFiles)
                    f.Delete();
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }
    }
}
