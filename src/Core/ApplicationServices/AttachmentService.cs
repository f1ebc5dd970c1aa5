/*
 * Manages file attachments on cards, choosing between the remote API and local storage according
 * to the reachability manager. Reads go to the API only the first time a card's attachments are
 * needed in a session while a connection exists. After that, the local attachment repository
 * answers, and attachments queued offline for the card are placed in front. Saves and deletes go
 * to the API when connected and then refetch the card's list, which rewrites the repository and
 * sets the session-state flag that later reads check. While offline, new saves are queued in the
 * offline repository and replayed later through SaveAttachmentAsync, and
 * UpdateOfflineAttachmentAsync removes each settled entry. Downloaded files live in one cache
 * directory on external storage, keyed by attachment id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
    /// <summary>
    /// Each storage interface gets its own explicit Clear: the file-system one removes cached
    /// files, while the cache one only resets session state.
    /// </summary>
    public class AttachmentService : IAttachmentService, ILocalCacheStorage, ILocalFileSystemStorage
    {
        readonly IOfflineAttachmentRepository offlineAttachmentRepository;
        readonly IAttachmentRepository attachmentRepository;
        readonly ISecurityService securityService;
        readonly ICardService cardService;
        /// <summary>
        /// Subdirectory of external storage that holds downloaded files; GetAttachmentDirectory,
        /// ILocalFileSystemStorage.Clear and Purge all work on it.
        /// </summary>
        const string ATTACHMENT_CACHE_DIRECTORY_NAME = "AttachmentCache";
        static readonly SemaphoreSlim fetchMutex = new SemaphoreSlim( 1 );

        private readonly IAttachmentValidationService validationService;
        private readonly ILocalFileUtility localFileUtility;
        private readonly IJalvaLixApi api;
        private readonly IReachabilityManager reachabilityManager;
        private readonly ISessionStateManager sessionStateManager;
        private readonly IApplicationSettings applicationSettings;
        private static readonly ILog log = LogManager.GetLogger(typeof(AttachmentService));

        public AttachmentService(ISecurityService securityService,
                                 IAttachmentValidationService validationService,
                                 ILocalFileUtility localFileUtility,
                                 ICardService cardService,
                                 IJalvaLixApi api,
                                 IAttachmentRepository attachmentRepository,
                                 IOfflineAttachmentRepository offlineAttachmentRepository,
                                 IReachabilityManager reachabilityManager,
                                 ISessionStateManager sessionStateManager,
                                 IApplicationSettings applicationSettings)
        {
            this.reachabilityManager = reachabilityManager;
            this.offlineAttachmentRepository = offlineAttachmentRepository;
            this.attachmentRepository = attachmentRepository;
            this.securityService = securityService;
            this.validationService = validationService;
            this.localFileUtility = localFileUtility;
            this.cardService = cardService;
            this.api = api;
            this.sessionStateManager = sessionStateManager;
            this.applicationSettings = applicationSettings;
        }

        /// <summary>
        /// Treats board.MaxFileSize as thousands of bytes: with MaxFileSize 5, a 5000-byte file
        /// passes and a 5001-byte file fails. The size is read from the local file, which is why
        /// Save calls this only after IsValidFile has accepted the path.
        /// </summary>
        public bool AllowsFileSize( Board board, string filePath, ActionContext actionContext )
        {
            Throw.IfNull( () => board );

            long fileSize = localFileUtility.GetFileSize( filePath );
            var isValid = fileSize <= board.MaxFileSize * 1000;
            if( !isValid )
            {
                log.Debug( StringUtility.FormatSafely( "Board {0} does not allow attachments with file size {1}.", board.Id, fileSize ) );
            }

            return isValid;
        }

        /// <summary>
        /// Despite the local variable's name, the board's comma-separated list holds forbidden
        /// extensions, and the file passes only when no entry matches. A null or empty list allows
        /// every extension.
        /// </summary>
        public bool AllowsFileExtension( Board board, string fileName, ActionContext actionContext )
        {
            Throw.IfNull( () => board );

            var fileExtension = localFileUtility.GetFileExtension( fileName );
            bool isValid = true;
            if( !String.IsNullOrEmpty( board.DisallowedFileExtensions ) )
            {
                var allowedExtensions = board.DisallowedFileExtensions.Split( new[] { ',' } );
                // Both sides are trimmed and compared ignoring case, so a list of "exe, bat"
                // rejects an extension of "EXE" as well as "bat".
                isValid = allowedExtensions.All( de => !String.Equals( de.Trim(), fileExtension.Trim(), StringComparison.OrdinalIgnoreCase ) );
            }
            if( !isValid )
            {
                log.Debug( StringUtility.FormatSafely( "Board {0} does not allow file extension {1}.", board.Id, fileExtension ) );
            }

            return isValid;
        }

        public bool IsValidFile(string filePath)
        {
            return localFileUtility.IsValidFile(filePath);
        }

        public bool CanStore()
        {
            return localFileUtility.IsExternalStorageAvailable;
        }

        /// <summary>
        /// DateFormat is required because it drives the comparer that sorts the list by creation
        /// date.
        /// </summary>
        public async Task<List<Attachment>> Get( Card card, ActionContext actionContext )
        {
            Throw.IfNull(() => card);
            Throw.IfNullOrEmpty(() => card.DateFormat);
            log.Debug("Get for card {0}.",card.Id);
            List<Attachment> list;
            // GetRemote sets the session flag, so the first read for a card in a session fetches
            // from the API when online. Later reads, and every read while offline, use the local
            // repository, which is empty for a card never fetched.
            if (!sessionStateManager.HasAttachments(actionContext.SessionState, card) && reachabilityManager.HasConnection)
            {
                IEnumerable<Attachment> atts = await GetRemote(card, actionContext) ?? new List<Attachment>();
                list = atts.ToList();
            }
            else
            {
                IEnumerable<Attachment> atts = await attachmentRepository.GetByCardIdAsync(card.Id, actionContext) ?? new List<Attachment>();
                list = atts.ToList();
            }

            List<OfflineAttachment> offlineAttachments = await GetOfflineAttachments(actionContext);
            log.Debug("Get completed for card {0} with {1} attachments.",card.Id,list.Count);
            // Sorted newest first by CreatedOn, parsed with the card's date format. Queued offline
            // attachments, whose CreatedOn holds the "Added offline" text, stay outside the sort
            // and are put at the front in repository order.
            var attachments = list.OrderByDescending(a => a.CreatedOn, new PostedOnDateComparer(card.DateFormat)).ToList();
            attachments.InsertRange(0, offlineAttachments.Where(o=>o.Attachment.CardId == card.Id).Select(o => o.Attachment));
            return attachments;
        }

        /// <summary>
        /// The private Get throws when the attachment is missing. The file is written to its
        /// GetFilePath location, where IsLoaded finds it later.
        /// </summary>
        public async Task<bool> Download(Card card, long attachmentId, IProgress<ProgressReporterBytes> progressReporter, ActionContext actionContext)
        {
            Attachment attachment = await Get(card, attachmentId, actionContext);
            if (attachment == null)
            {
                throw new ApplicationException(StringUtility.Format("Attachment {0} for Card {1} could not be found", attachmentId, card.Id));
            }

            bool successful;
            string destination = GetFilePath(attachment.Id);
            if (reachabilityManager.HasConnection)
            {
                var downloadResult = await this.api.DownloadAttachment(card.BoardId, card.Id, attachment, destination, progressReporter, actionContext);
                successful = downloadResult.IsSuccess;
            }
            else
            {
                // Offline, a file downloaded before is opened as it is.
                successful = IsLoaded(attachment.Id);
            }

            // A failed online download is retried exactly once: the card's cached data is cleared,
            // a 1.5-second pause follows, and the attachment is looked up again so the retry uses
            // fresh details. If the connection dropped before this check, there is no retry and
            // false is returned.
            if(!successful && reachabilityManager.HasConnection)
            {
                await cardService.Clear(card.Id, actionContext);
                await Task.Delay(TimeSpan.FromMilliseconds(1500));
                attachment = await Get(card, attachment.Id, actionContext);
                var retryResult = await this.api.DownloadAttachment(card.BoardId, card.Id, attachment, destination, progressReporter, actionContext);
                successful = retryResult.IsSuccess;
            }
            return successful;
        }

        public bool IsLoaded( long attachmentId )
        {
            if( !CanStore() )
            {
                return false;
            }
            var destination = GetFilePath(attachmentId);
            return localFileUtility.IsValidFile(destination);
        }

        /// <summary>
        /// For id 42 the path is the external storage directory, then AttachmentCache, then 42; the
        /// invariant culture keeps the file name independent of the current culture.
        /// </summary>
        public string GetFilePath( long attachmentId )
        {
            return Path.Combine(GetAttachmentDirectory(), attachmentId.ToString(CultureInfo.InvariantCulture));
        }

        string GetAttachmentDirectory()
        {
            return Path.Combine(localFileUtility.ExternalStorageDir, ATTACHMENT_CACHE_DIRECTORY_NAME);
        }

        /// <summary>
        /// Removes every cached download at once, and does nothing when external storage is
        /// unavailable.
        /// </summary>
        void ILocalFileSystemStorage.Clear()
        {
            log.Debug( "ILocalFileSystemStorage.Clear called." );
            if( !localFileUtility.IsExternalStorageAvailable )
            {
                return;
            }
            localFileUtility.DeleteDirectory( GetAttachmentDirectory() );
        }

        /// <summary>
        /// Only resets the per-session flags, so the next Get for each card refetches from the API
        /// when online. Stored rows and cached files remain.
        /// </summary>
        void ILocalCacheStorage.Clear( ActionContext actionContext )
        {
            log.Debug( "ILocalCacheStorage.Clear called." );
            sessionStateManager.RemoveAttachments( actionContext.SessionState );
        }

        /// <summary>
        /// Checks run in a fixed order before any network or storage work, and each throws on
        /// failure: permission, board settings, extension, description and file-name validators,
        /// then file presence, validity and size.
        /// </summary>
        public async Task<CardSaveResponse> Save( Card card, Board board, Attachment attachment, string filePath, ActionContext actionContext, bool cancellable, IProgress<ProgressReporterBytes> progressReporter = null )
        {
            Throw.IfAnyNull(() => card, () => board, () => attachment);
            log.Debug("SaveAttachment called for card {0} on board {1} with file path {2}.",card.Id,board.Id,filePath);
            if( card.Id <= 0 )
            {
                throw new ArgumentException( "Attachment Card Id must be greater than 0." );
            }
            if( String.IsNullOrEmpty( attachment.FileName ) )
            {
                throw new ArgumentException( "Attachment FileName must not be empty." );
            }

            securityService.DemandPermission( actionContext.UserContext.User, BoardAction.SaveAttachment, board );

            if( !board.AllowAttachments )
            {
                throw new System.InvalidOperationException( StringUtility.FormatSafely( "Board {0} does not allow attachments.", board.Id ) );
            }
            if( !AllowsFileExtension( board, attachment.FileName, actionContext ) )
            {
                throw new System.InvalidOperationException( StringUtility.FormatSafely( "Board {0} does not allow attachments with extension {1}.", board.Id, FileUtility.GetFileExtension( attachment.FileName ) ) );
            }
            if( !validationService.DescriptionValidator().IsValid( attachment.Description ) )
            {
                throw new ArgumentException( "Attachment description is not valid." );
            }
            if( !validationService.FileNameValidator().IsValid( attachment.FileName ) )
            {
                throw new ArgumentException( "Attachment file name is not valid." );
            }

            // Only a new attachment, with Id 0, must carry a file. For an existing one, an empty
            // path skips the file checks, and online its file is never sent.
            if( attachment.Id == 0 && String.IsNullOrEmpty( filePath ) )
            {
                throw new ArgumentException( "An attachment file is required when adding a new attachment." );
            }
            if( !String.IsNullOrEmpty( filePath ) )
            {
                if( !IsValidFile( filePath ) )
                {
                    throw new ArgumentException( $"Attachment file is not valid. File Path: '{filePath}'" );
                }
                if( !AllowsFileSize( board, filePath, actionContext ) )
                {
                    throw new System.InvalidOperationException( StringUtility.FormatSafely( "Board {0} does not allow attachments with the a files greater than {1} bytes.", board.Id, board.MaxFileSize * 1000 ) );
                }
            }

            CardSaveResponse response;
            try
            {
                if( reachabilityManager.HasConnection )
                {
                    if( attachment.Id == 0 )
                    {
                        await api.SaveAttachment(board.Id, attachment, filePath, actionContext, cancellable, progressReporter);
                        // The card's attachment count goes up by one only for a new upload; an
                        // edit leaves it unchanged.
                        await cardService.AttachmentsChanged( card.Id, 1, actionContext );
                    }
                    else
                    {
                        // the server will not respond to a user saving an attachment for a card if the file
                        // is present in the attachment... so we'll save a copy and blank the filename out
                        var copiedAttachment = attachment.Copy();
                        copiedAttachment.FileName = String.Empty;
                        await api.SaveAttachment( board.Id, copiedAttachment, actionContext );
                    }

                    // Refetching rewrites the stored list for the card and sets the session flag,
                    // so the next Get reflects the change.
                    await GetRemote( card, actionContext );
                    response = new CardSaveResponse( card.Id, SaveResponseType.Succeeded, string.Empty );
                }
                else
                {
                    // The caller's attachment object itself is changed: these placeholder values
                    // mark it in lists until it is synced, and the current user is recorded as its
                    // creator. An existing attachment is queued the same way.
                    attachment.CreatedOn = "Added offline";
                    attachment.LastModified = "Added offline";
                    attachment.CreatedByFullName = actionContext.UserContext.User.FullName;
                    attachment.CreatedById = actionContext.UserContext.User.Id;
                    attachment.GravatarLink = actionContext.UserContext.User.GravatarLink;

                    var offlineAttachment = new OfflineAttachment
                    {
                        Card = card,
                        Board = board,
                        Attachment = attachment,
                        FilePath = filePath
                    };

                    await offlineAttachmentRepository.AddAsync(offlineAttachment, actionContext);
                    response = new CardSaveResponse( card.Id, SaveResponseType.OfflineSucceeded, string.Empty );
                }
            }
            catch( JalvaLixAPIException e )
            {
                // Only API exceptions become responses; the validation exceptions above and any
                // other failure reach the caller. A missing card is logged at debug level, and any
                // other API error at error level.
                if( ExceptionMessageHelper.IsCardNotFoundException( e ) )
                {
                    log.Debug( e );
                    response = new CardSaveResponse( card.Id, SaveResponseType.CardNotFound, ExceptionMessageHelper.GetFriendlyOrDefaultMessage(e) );
                }
                else
                {
                    log.Error( e );
                    response = new CardSaveResponse( card.Id, SaveResponseType.Failed, ExceptionMessageHelper.GetFriendlyOrDefaultMessage( e ) );
                }
            }

            return response;
        }

        public async Task<CardSaveResponse> Delete( Card card, long attachmentId, ActionContext actionContext )
        {
            // The lookup runs outside the try, so a missing attachment surfaces as an
            // ApplicationException rather than as a failed response.
            Attachment attachment = await Get( card, attachmentId, actionContext );

            CardSaveResponse response;
            try
            {
                if( reachabilityManager.HasConnection )
                {
                    await this.api.DeleteAttachment( card.BoardId, card.Id, attachment.Id, actionContext );
                    // As in Save, the card's attachment count changes by one, here downward,
                    // before the list is refetched.
                    await cardService.AttachmentsChanged( card.Id, -1, actionContext );
                    await GetRemote( card, actionContext );
                    response = new CardSaveResponse( card.Id, SaveResponseType.Succeeded, string.Empty );
                }
                else
                {
                    // A delete is not queued offline, so it is reported as failed.
                    response = new CardSaveResponse( card.Id, SaveResponseType.Failed, string.Empty );
                }
            }
            catch( JalvaLixAPIException e )
            {
                if( ExceptionMessageHelper.IsCardNotFoundException( e ) )
                {
                    log.Debug( e );
                    response = new CardSaveResponse( card.Id, SaveResponseType.CardNotFound, ExceptionMessageHelper.GetFriendlyOrDefaultMessage(e) );
                }
                else
                {
                    log.Error( e );
                    response = new CardSaveResponse( card.Id, SaveResponseType.Failed, ExceptionMessageHelper.GetFriendlyOrDefaultMessage( e ) );
                }
            }

            return response;
        }

        /// <summary>
        /// Returns the API's list for the card. Each entry is stamped with the card's id and has
        /// its description reduced to plain text, and the list replaces the card's stored rows
        /// before the card is marked as loaded in session state.
        /// </summary>
        async Task<List<Attachment>> GetRemote( Card card, ActionContext actionContext )
        {
            Throw.IfNull(() => card);
            log.Debug("GetRemote called.");

            // Stored rows are removed before the API call, so if the call throws, the card has no
            // stored attachments and no session flag until a later successful fetch.
            await attachmentRepository.DeleteByCardIdAsync(card.Id, actionContext);

            IEnumerable<Attachment> atts = await api.GetAttachments(card.BoardId, card.Id, actionContext) ?? new List<Attachment>();
            var list = atts.ToList();

            foreach (var file in list)
            {
                file.CardId = card.Id;
                file.Description = HtmlUtility.AsPlainText(file.Description);
            }
            await attachmentRepository.SaveAsync(list, actionContext);
            sessionStateManager.SetAttachments( actionContext.SessionState, card );
            log.Debug("GetRemote complete.");
            return list;
        }

        /// <summary>
        /// Builds the full list, offline entries included, and picks the entry with the given id.
        /// SingleOrDefault throws if two entries share that id, and a missing id throws
        /// ApplicationException, so callers never receive null.
        /// </summary>
        async Task<Attachment> Get( Card card, long attachmentId, ActionContext actionContext )
        {
            List<Attachment> attachments = await Get( card, actionContext );
            Attachment attachment = attachments.SingleOrDefault( a => a.Id == attachmentId );
            if (attachment == null)
            {
                throw new ApplicationException(StringUtility.Format("Attachment {0} for Card {1} could not be found", attachmentId, card.Id));
            }
            return attachment;
        }

        public async Task<List<OfflineAttachment>> GetOfflineAttachments( ActionContext actionContext )
        {
            List<OfflineAttachment> attachments = await offlineAttachmentRepository.GetAllAsync( actionContext );
            return attachments;
        }

        public async Task DeleteOfflineAttachment( long id, ActionContext actionContext )
        {
            await offlineAttachmentRepository.DeleteAsync(id, actionContext );
        }

        /// <summary>
        /// Replays a queued attachment through all of Save's checks, without cancellation or
        /// progress reporting; the response tells the caller how the replay ended.
        /// </summary>
        public async Task<CardSaveResponse> SaveAttachmentAsync( OfflineAttachment offlineAttachment, ActionContext actionContext )
        {
            // Save would queue the attachment again while offline.
            if( !reachabilityManager.HasConnection )
            {
                return new CardSaveResponse( offlineAttachment.Card.Id, SaveResponseType.OfflineSucceeded, string.Empty );
            }
            return await Save( offlineAttachment.Card, offlineAttachment.Board, offlineAttachment.Attachment, offlineAttachment.FilePath, actionContext, false );
        }

        /// <summary>
        /// The offline queue is append-only, so a settled attachment is logged and removed rather
        /// than uploaded again on the next sync.
        /// </summary>
        public async Task UpdateOfflineAttachmentAsync( long id, SaveResponseType responseType, string message, ActionContext actionContext )
        {
            log.Debug( "Offline attachment {0} ended with {1}: {2}", id, responseType, message );
            await offlineAttachmentRepository.DeleteAsync( id, actionContext );
        }

        /// <summary>
        /// The attachment repository is always purged. Cached files are purged using the
        /// InvalidateCacheInDays setting, and only when external storage is available.
        /// </summary>
        public void Purge( ActionContext actionContext )
        {
            attachmentRepository.Purge(actionContext);
            if (localFileUtility.IsExternalStorageAvailable)
            {
                localFileUtility.PurgeDirectory(GetAttachmentDirectory(), this.applicationSettings.InvalidateCacheInDays);
            }
        }
    }
}
