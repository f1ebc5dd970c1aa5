/*
 * Declares the asynchronous contract for calls to the JalvaLix backend: reading boards, task
 * boards, cards, comments and attachments, changing, adding and moving cards, and registering
 * devices and notifications. Most calls take an ActionContext as their last or near-last argument.
 * The device, organization and reminder calls take an AccountAuthorization instead. Board-scoped
 * card calls pair a board id with a card id, and some task board calls add a task board id as
 * well.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceStack;
using JalvaLix.Core.API.DTO;
using System;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.API
{
    public interface IJalvaLixApi
    {
        /// <summary>
        /// When includeCards keeps its default of false, the caller does not request the board's
        /// cards.
        /// </summary>
        Task<Board> GetBoard (long boardId, ActionContext actionContext, bool includeCards = false);
        Task<List<Card>> GetArchiveCards (long boardId, ActionContext actionContext);
        Task<TaskBoard> GetTaskBoard (long boardId, long taskBoardId, ActionContext actionContext, bool includeCards = false);
        Task<TaskBoard> GetTaskBoardForCard (long boardId, long cardId, ActionContext actionContext);
        Task<Card> GetCard (long boardId, long cardId, ActionContext actionContext);
        /// <summary>
        /// Fetches cards from several boards in one call, with each BoardCardIdentityComposition in
        /// the list naming one card to fetch.
        /// </summary>
        Task<List<Card>> GetCards (List<BoardCardIdentityComposition> ids, ActionContext actionContext);
        Task DeleteCard (long boardId, long cardId, ActionContext actionContext);
        Task DeleteTaskBoardCard (long boardId, long taskBoardId, long cardId, ActionContext actionContext);
        /// <summary>
        /// page and pageSize pick one page, and orderBy and sortOrderString arrive as plain
        /// strings; the PaginationResult wraps that page.
        /// </summary>
        Task<PaginationResult<Card>> GetMyAssignedCards (int page, int pageSize, string orderBy, string sortOrderString, ActionContext actionContext);
        Task<PaginationResult<Card>> GetMySubscribedCards (int page, int pageSize, string orderBy, string sortOrderString, ActionContext actionContext);
        Task<List<Comment>> GetCardComments (long boardId, long cardId, ActionContext actionContext);
        /// <summary>
        /// UpdateCard and UpdateCardWithWipOverride share one signature, as do the two task board
        /// variants below, so the method called, not an extra argument, selects the override path.
        /// </summary>
        Task<CardUpdateResult> UpdateCard (long boardId, Card card, ActionContext actionContext);
        Task<CardUpdateResult> UpdateCardWithWipOverride (long boardId, Card card, ActionContext actionContext);
        Task<CardUpdateResult> UpdateTaskBoardCard (long boardId, Card card, ActionContext actionContext);
        Task<CardUpdateResult> UpdateTaskBoardCardWithWipOverride (long boardId, Card card, ActionContext actionContext);
        Task SaveComment (long boardId, long cardId, Comment comment, ActionContext actionContext);
        /// <summary>
        /// limit and offset select a slice of the board list, unlike the page and pageSize pair
        /// used by the my-cards calls.
        /// </summary>
        Task<BoardLiteReponse> GetAllBoardsLite (int limit, int offset, ActionContext actionContext);
        Task<CardAddResult> AddCardLite (Card card, ActionContext actionContext);
        Task<CardAddResult> AddCardWithWipOverrideLite (Card card, ActionContext actionContext);
        Task<CardResponseDto> CreateTask (long cardId, TaskCardDto request, ActionContext actionContext);
        Task<User> GetUser (ActionContext actionContext);
        Task<List<Attachment>> GetAttachments (long boardId, long cardId, ActionContext actionContext);
        /// <summary>
        /// This overload uploads the file at filePath, can be made cancellable and can report byte
        /// progress; the overload below takes no file path.
        /// </summary>
        Task SaveAttachment (long boardId, Attachment attachment, string filePath, ActionContext actionContext, bool cancellable, IProgress<ProgressReporterBytes> progressReporter = null);
        Task SaveAttachment (long boardId, Attachment attachment, ActionContext actionContext);
        Task DeleteAttachment (long boardId, long cardId, long attachmentId, ActionContext actionContext);
        Task<DownloadResult> Download (string url, ActionContext actionContext);
        /// <summary>
        /// Stores the attachment's file at destinationPath; IsSuccess tells whether that worked.
        /// </summary>
        Task<DownloadResult> DownloadAttachment (long boardId, long cardId, Attachment attachment, string destinationPath, IProgress<ProgressReporterBytes> progressReporter, ActionContext actionContext);
        /// <summary>
        /// Places the card at position in laneId; wipOverrideComment is the only override input
        /// here, whereas card updates use separate override methods.
        /// </summary>
        Task<CardMoveResult> MoveCard (long cardId, long laneId, int position, long boardId, string wipOverrideComment, ActionContext actionContext);
        /// <summary>
        /// These account-level calls take an AccountAuthorization rather than an ActionContext.
        /// </summary>
        Task<AppsAndDevicesResponse> RegisterUserDevice (AccountAuthorization accountAuthorization, UserDevice userDevice);
        Task DeleteUserDevice (AccountAuthorization accountAuthorization);
        /// <summary>
        /// body is typed object, so this contract does not fix its shape.
        /// </summary>
        Task<List<OrganizationLink>> GetOrganizations (AccountAuthorization accountAuthorization, object body);
		Task<CardStatistics> GetStatistics (long cardId, ActionContext actionContext);
		Task<CardConnections> GetConnections (long cardId, ActionContext actionContext);
		Task SendReminderEmail (AccountAuthorization accountAuthorization, EmailReminderDto emailAddressDto);
		Task<NotificationRegistrationDto> RegisterForNotifications (string installationId, NotificationRegistrationDto registration, ActionContext actionContext);
    }
}
