/*
 * Wraps the board, card, attachment, account and notification calls of a remote service behind one
 * class. Each method builds a URL and hands it to one of two processors: paths under /node and /io
 * go to the REST processor, and all other requests go to the legacy processor. Card-level calls
 * carry an ActionContext, while device, organization and reminder calls carry an
 * AccountAuthorization instead. The class keeps no per-call state; its only shared objects are the
 * two processors and the file utility set in the constructor. The download path relies on that
 * file utility to write fetched bytes to disk.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ServiceStack.Text;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;
using TinyMessenger;
using JalvaLix.Core.API.DTO;

namespace JalvaLix.Core.API
{
	public class JalvaLixApi : IJalvaLixApi
	{
		/// <summary>
		/// Serves the /API and /kanban routes, plus uploads, downloads and the Delete call; it is
		/// built in the constructor rather than injected.
		/// </summary>
		private readonly LegacyApiProcessor _legacyApiProcessor;
		/// <summary>
		/// Serves the /node and /io routes, including the only Put request.
		/// </summary>
		private readonly RestApiProcessor _restApiProcessor;
		/// <summary>
		/// Used only by DownloadAttachment, to write a downloaded result to the destination path.
		/// </summary>
		private readonly JalvaLix.Core.Interfaces.ILocalFileUtility _localFileUtility;

		public JalvaLixApi(ISystemInfoProvider systemInfoProvider, ITinyMessengerHub messengerHub, JalvaLix.Core.Interfaces.ILocalFileUtility localFileUtility, IApplicationSettings applicationSettings)
		{
			// Initialize the processors
			_legacyApiProcessor = new LegacyApiProcessor(systemInfoProvider, messengerHub, localFileUtility, applicationSettings);
			// Both processors receive the same four dependency references, so they share one
			// messenger hub and one settings object.
			_restApiProcessor = new RestApiProcessor(systemInfoProvider, messengerHub, localFileUtility, applicationSettings);
			_localFileUtility = localFileUtility;
		}

		public async Task<Board> GetBoard(long boardId, ActionContext actionContext,bool includeCards = false)
		{
			// includeCards picks the route rather than adding a query value: with cards the
			// request goes to the Get route, otherwise to GetMetaData.
			var url = includeCards ? StringUtility.Format("/API/Board/{0}/Get/", boardId) : StringUtility.Format("/API/Board/{0}/GetMetaData/", boardId);
			return await _legacyApiProcessor.Get<Board>(actionContext, url);
		}

		public async Task<List<Card>> GetArchiveCards(long boardId, ActionContext actionContext)
		{
			string url = StringUtility.Format("/API/Board/{0}/ArchiveCards", boardId);
			return await _legacyApiProcessor.Get<List<Card>>(actionContext, url);
		}

		public async Task<TaskBoard> GetTaskBoard(long boardId, long taskBoardId, ActionContext actionContext, bool includeCards = false)
		{
			// Unlike GetBoard, includeCards is sent as a query value on a single route instead of
			// choosing between routes.
			string url = StringUtility.Format("API/Board/{0}/TaskBoard/{1}/Get?includeCards={2}", boardId, taskBoardId, includeCards);
			return await _legacyApiProcessor.Get<TaskBoard>(actionContext, url);
		}

		public async Task<TaskBoard> GetTaskBoardForCard(long boardId, long cardId, ActionContext actionContext)
		{
			// Looks up the task board by card id rather than by task board id, on a versioned
			// kanban route that still goes through the legacy processor.
			var url = StringUtility.Format("kanban/API/v1/Board/{0}/Card/{1}/Taskboard", boardId, cardId);
			return await _legacyApiProcessor.Get<TaskBoard>(actionContext, url);
		}

		public async Task<Card> GetCard(long boardId, long cardId, ActionContext actionContext)
		{
			var url = StringUtility.Format("API/Card/Detail/{0}/{1}", boardId, cardId);
			return await _legacyApiProcessor.Get<Card>(actionContext, url);
		}

		/// <summary>
		/// Fetches the cards one by one, in the order of ids.
		/// </summary>
		public async Task<List<Card>> GetCards(List<BoardCardIdentityComposition> ids, ActionContext actionContext)
		{
			var cards = new List<Card>();
			// An empty id list returns an empty list without sending any requests. If any GetCard
			// throws, the exception leaves the loop and the cards already fetched are not
			// returned.
			foreach (var id in ids)
			{
				cards.Add(await GetCard(id.BoardId, id.CardId, actionContext));
			}
			return cards;
		}

		public async Task DeleteCard(long boardId, long cardId, ActionContext actionContext)
		{
			var url = StringUtility.Format("API/Card/DeleteLite/{0}/{1}", boardId, cardId);
			// The delete routes are posted with a null body. The long result is awaited so that
			// exceptions reach the caller, and is then dropped.
			await _legacyApiProcessor.Post<long>(actionContext, url, null);
		}

		public async Task DeleteTaskBoardCard(long boardId, long taskBoardId, long cardId, ActionContext actionContext)
		{
			var url = StringUtility.Format("API/Board/{0}/TaskBoard/{1}/DeleteLite/{2}", boardId, taskBoardId, cardId);
			await _legacyApiProcessor.Post<long>(actionContext, url, null);
		}

		public async Task<PaginationResult<Card>> GetMyAssignedCards(int page, int pageSize, string orderBy, string sortOrderString, ActionContext actionContext)
		{
			// orderBy and sortOrderString are inserted into the query as given, with no escaping
			// here.
			string url = StringUtility.Format("/API/Card/GetMyAssignedCards?currentPage={0}&pageSize={1}&orderBy={2}&sortOrder={3}", page, pageSize, orderBy, sortOrderString);
			return await GetMyCards(url, actionContext);
		}

		public async Task<PaginationResult<Card>> GetMySubscribedCards(int page, int pageSize, string orderBy, string sortOrderString, ActionContext actionContext)
		{
			string url = StringUtility.Format("/API/Card/GetMySubscribedCards?currentPage={0}&pageSize={1}&orderBy={2}&sortOrder={3}", page, pageSize, orderBy, sortOrderString);
			return await GetMyCards(url, actionContext);
		}

		public async Task<List<Comment>> GetCardComments(long boardId, long cardId, ActionContext actionContext)
		{
			var url = StringUtility.Format("/API/Card/GetComments/{0}/{1}", boardId, cardId);
			var comments = await _legacyApiProcessor.Get<List<Comment>>(actionContext, url);
			return comments;
		}

		/// <summary>
		/// Shared by the assigned and subscribed queries, which differ only in the route; both read
		/// a PaginationResult of cards.
		/// </summary>
		private async Task<PaginationResult<Card>> GetMyCards(string resource, ActionContext actionContext)
		{
			return await _legacyApiProcessor.Get<PaginationResult<Card>>(actionContext, resource);
		}

		public async Task<CardUpdateResult> UpdateCard(long boardId, Card card, ActionContext actionContext)
		{
			var url = StringUtility.Format("API/Board/{0}/UpdateCardLite", boardId);
			// The plain and WIP-override update routes take the same card body; the caller chooses
			// which route applies.
			return await _legacyApiProcessor.Post<CardUpdateResult>(actionContext, url, card);
		}

		public async Task<CardUpdateResult> UpdateCardWithWipOverride(long boardId, Card card, ActionContext actionContext)
		{
			var url = StringUtility.Format("API/Board/{0}/UpdateCardWithWipOverrideLite", boardId);
			return await _legacyApiProcessor.Post<CardUpdateResult>(actionContext, url, card);
		}

		public async Task<CardUpdateResult> UpdateTaskBoardCard(long boardId, Card card, ActionContext actionContext)
		{
			// Task board cards are updated under API/TaskBoard, with the given id placed where the
			// board routes put a board id.
			var url = StringUtility.Format("API/TaskBoard/{0}/UpdateCardLite", boardId);
			return await _legacyApiProcessor.Post<CardUpdateResult>(actionContext, url, card);
		}

		public async Task<CardUpdateResult> UpdateTaskBoardCardWithWipOverride(long boardId, Card card, ActionContext actionContext)
		{
			var url = StringUtility.Format("API/TaskBoard/{0}/UpdateCardWithWipOverrideLite", boardId);
			return await _legacyApiProcessor.Post<CardUpdateResult>(actionContext, url, card);
		}

		public async Task SaveComment(long boardId, long cardId, Comment comment, ActionContext actionContext)
		{
			var url = StringUtility.Format("/API/Card/SaveComment/{0}/{1}", boardId, cardId);
			await _legacyApiProcessor.Post<long>(actionContext, url, comment);
		}

		public async Task<BoardLiteReponse> GetAllBoardsLite(int limit, int offset, ActionContext actionContext)
		{
			string url = string.Format("/node/API/Board?limit={0}&offset={1}", limit, offset);
			// Paged by limit and offset; for example, limit 20 with offset 40 asks for the third
			// page of twenty boards.
			return await _restApiProcessor.Get<BoardLiteReponse>(actionContext, url);
		}

		public async Task<CardAddResult> AddCardLite(Card card, ActionContext actionContext)
		{
			// The route's board id comes from card.BoardId, so the card must be non-null and have
			// BoardId set before the call.
			var url = StringUtility.Format("/API/Board/{0}/AddCardLite", card.BoardId);
			return await _legacyApiProcessor.Post<CardAddResult>(actionContext, url, card);
		}

		public async Task<CardAddResult> AddCardWithWipOverrideLite(Card card, ActionContext actionContext)
		{
			var url = StringUtility.Format("/API/Board/{0}/AddCardWithWipOverrideLite", card.BoardId);
			return await _legacyApiProcessor.Post<CardAddResult>(actionContext, url, card);
		}

		public async Task<CardResponseDto> CreateTask(long cardId, TaskCardDto request, ActionContext actionContext)
		{
			var url = string.Format("/node/api/card/{0}/tasks", cardId);
			// Task creation goes through the REST processor with a DTO body, unlike the card adds,
			// which post a Card to the legacy route.
			return await _restApiProcessor.Post<CardResponseDto>(actionContext, url, request);
		}

		public async Task<User> GetUser(ActionContext actionContext)
		{
			return await _legacyApiProcessor.Get<User>(actionContext, "/API/User/GetCurrentUserSettings/0");
		}

		public async Task<List<Attachment>> GetAttachments(long boardId, long cardId, ActionContext actionContext)
		{
			var url = StringUtility.Format("/API/Card/GetAttachments/{0}/{1}", boardId, cardId);
			return await _legacyApiProcessor.Get<List<Attachment>>(actionContext, url);
		}

		public async Task SaveAttachment(long boardId, Attachment attachment, string filePath, ActionContext actionContext, bool cancellable, IProgress<ProgressReporterBytes> progressReporter = null)
		{
			var url = StringUtility.Format("/API/Card/SaveAttachment/{0}/{1}", boardId, attachment.CardId);
			// This overload uploads the file at filePath under attachment.FileName and passes the
			// cancellable flag and optional progress reporter through. The other overload posts
			// only the attachment object.
			await _legacyApiProcessor.Upload<long>(actionContext, url, attachment, attachment.FileName, filePath, cancellable, progressReporter);
		}

		public async Task SaveAttachment(long boardId, Attachment attachment, ActionContext actionContext)
		{
			var url = StringUtility.Format("/API/Card/SaveAttachment/{0}/{1}", boardId, attachment.CardId);
			await _legacyApiProcessor.Post<long>(actionContext, url, attachment);
		}

		public async Task DeleteAttachment(long boardId, long cardId, long attachmentId, ActionContext actionContext)
		{
			var url = StringUtility.Format("/API/Card/DeleteAttachment/{0}/{1}/{2}", boardId, cardId, attachmentId);
			await _legacyApiProcessor.Post<long>(actionContext, url, null);
		}

		public async Task<DownloadResult> Download(string url, ActionContext actionContext)
		{
			return await _legacyApiProcessor.Download(actionContext, url);
		}

		public async Task<DownloadResult> DownloadAttachment(long boardId, long cardId, Attachment attachment, string destinationPath, IProgress<ProgressReporterBytes> progressReporter, ActionContext actionContext)
		{
			var url = StringUtility.Format("/API/Card/DownloadAttachment/{0}/{1}/{2}", boardId, cardId, attachment.Id);
			// The download finishes before Store runs. IsSuccess is then overwritten with Store's
			// result, so the caller sees failure whenever writing to destinationPath fails, even
			// if the fetch itself worked.
			var result = await Download(url, actionContext);
			result.IsSuccess = await _localFileUtility.Store(destinationPath, result, progressReporter);
			return result;
		}

		public async Task<CardMoveResult> MoveCard(long cardId, long laneId, int position, long boardId, string wipOverrideComment, ActionContext actionContext)
		{
			string url;
			// A null or empty comment selects the plain move route. For example, card 7 to lane 3
			// at position 0 on board 42 targets
			// /kanban/API/Board/42/MoveCardLite/7/Lane/3/Position/0.
			if (string.IsNullOrEmpty(wipOverrideComment))
			{
				url = StringUtility.Format("/kanban/API/Board/{0}/MoveCardLite/{1}/Lane/{2}/Position/{3}", boardId, cardId, laneId, position);
			}
			else
			{
				// A non-empty comment selects the WIP-override route and travels in the query
				// string. Uri.EscapeDataString keeps spaces and symbols from breaking the URL; for
				// example, "over limit" becomes "over%20limit".
				url = StringUtility.Format("/API/Board/{0}/MoveCardWithWipOverrideLite/{1}/Lane/{2}/Position/{3}?Comment={4}", boardId, cardId, laneId, position, Uri.EscapeDataString(wipOverrideComment));
			}
			return await _legacyApiProcessor.Post<CardMoveResult>(actionContext, url, null);
		}

		public async Task<AppsAndDevicesResponse> RegisterUserDevice(AccountAuthorization accountAuthorization, UserDevice userDevice)
		{
			// Device registration is scoped by account authorization rather than an ActionContext,
			// and it passes an extra value of 30 that the card calls omit.
			return await _legacyApiProcessor.Post<AppsAndDevicesResponse>(accountAuthorization, "/Registrations/UserDevice", userDevice, 30);
		}

		public async Task DeleteUserDevice(AccountAuthorization accountAuthorization)
		{
			// No device id is sent; only the route and the account authorization go with the
			// request.
			await _legacyApiProcessor.Delete(accountAuthorization, "/Registrations/UserDevice");
		}

		public async Task<List<OrganizationLink>> GetOrganizations(AccountAuthorization accountAuthorization, object body)
		{
			// body is passed through untyped, so the caller decides its shape.
			return await _legacyApiProcessor.Post<List<OrganizationLink>>(accountAuthorization, "/Account/Membership/GetHostnames", body, 120);
		}

		public async Task<CardStatistics> GetStatistics(long cardId, ActionContext actionContext)
		{
			string url = string.Format("/node/api/card/{0}/statistics", cardId);
			return await _restApiProcessor.Get<CardStatistics>(actionContext, url);
		}

		public async Task<CardConnections> GetConnections(long cardId, ActionContext actionContext)
		{
			string url = string.Format("/node/api/card/{0}/connection", cardId);
			return await _restApiProcessor.Get<CardConnections>(actionContext, url);
		}

		public async Task SendReminderEmail(AccountAuthorization auth, EmailReminderDto emailAddressDto)
		{
			string url = "/io/organizationLookups";
			// The response is read as a plain object and discarded.
			await _restApiProcessor.Post<object>(auth, url, emailAddressDto, 30);
		}

		public async Task<NotificationRegistrationDto> RegisterForNotifications(string installationId, NotificationRegistrationDto registrationDto, ActionContext actionContext)
		{
			string url = string.Format("/io/users/me/devices/{0}", installationId);
			// installationId is placed in the path as given, and the same DTO type is both sent
			// and returned.
			return await _restApiProcessor.Put<NotificationRegistrationDto>(actionContext, url, registrationDto);
		}
	}
}
