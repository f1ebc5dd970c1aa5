// Stand-in for the board server: one request as the server sees it (organisation from the Host
// header, the caller from Basic or Token auth, the body), plus the lookups and the wire shapes of
// the replies, rendered for the caller (dates in the caller's DateFormat).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace JalvaLix.Server
{
	public enum Auth { User, Lookup, AddDevice, None }

	/// <summary>A refusal: a legacy ReplyCode (or HTTP status on REST routes), its text, and an optional REST body.</summary>
	public class Fail : Exception
	{
		public readonly int Code;
		public readonly object Body;

		public Fail(int code, string text, object body = null) : base(text)
		{
			Code = code;
			Body = body;
		}
	}

	public class IdIn { public long Id; }

	public class CardIn
	{
		public long Id, LaneId, TypeId;
		public long? ClassOfServiceId;
		public int Index, Size;
		public string Title, Description, BlockReason, StartDate, DueDate, Tags, ExternalCardID, ExternalSystemName, ExternalSystemUrl, UserWipOverrideComment, DateFormat;
		public Priority Priority = Priority.Normal;
		public bool IsBlocked;
		public IdIn Type;
		public List<IdIn> AssignedUsers;
		public List<long> AssignedUserIds;
	}

	public class LinkIn { public string Label, Url; }

	public class TaskIn
	{
		public int? Index;
		public int Size;
		public string TypeId, Title, Description, LaneTitle, PlannedStart, PlannedFinish, Priority, BlockReason, CustomId, CustomIconId, WipOverrideComment;
		public List<string> AssignedUserIds, Tags;
		public LinkIn ExternalLink;
	}

	public class CommentIn { public long Id; public string Text; }

	public class AttachmentIn { public long Id; public string FileName, Description; }

	public class DeviceIn { public string Name, AppName, Device, OS; }

	public class RegistrationIn { public string Platform, Channel; }

	public class Call
	{
		public readonly HttpContext H;
		public readonly State S;
		public OrgRec Org;
		public UserRec Me;
		public DeviceTokenRec Token;
		public string Body, BasicPassword, FileName;
		public IFormCollection Form;
		public byte[] File;

		public Call(HttpContext h, State s)
		{
			H = h;
			S = s;
		}

		public long Id(string name) => long.Parse((string)H.Request.RouteValues[name], CultureInfo.InvariantCulture);

		public string Query(string name) => H.Request.Query[name].FirstOrDefault();

		public T Read<T>(string json = null) where T : new()
		{
			json ??= Body;
			try
			{
				return string.IsNullOrWhiteSpace(json) ? new T() : JsonSerializer.Deserialize<T>(json, BoardServer.Json) ?? new T();
			}
			catch (JsonException e)
			{
				throw new Fail(500, "The request body could not be read: " + e.Message);
			}
		}

		/// <summary>A top-level string member of the JSON body, matched ignoring case.</summary>
		public string Member(string name)
		{
			try
			{
				using var doc = JsonDocument.Parse(string.IsNullOrWhiteSpace(Body) ? "{}" : Body);
				return doc.RootElement.ValueKind != JsonValueKind.Object ? null : doc.RootElement.EnumerateObject()
					.Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Select(p => p.Value.ToString()).FirstOrDefault();
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

		/// <summary>The host without its first label, e.g. service.example.</summary>
		public string Domain => H.Request.Host.Host.Substring(H.Request.Host.Host.IndexOf('.') + 1);

		public string Port => H.Request.Host.Port.HasValue ? ":" + H.Request.Host.Port : "";

		public void Authenticate(Auth mode)
		{
			var label = H.Request.Host.Host.Split('.')[0];
			Org = S.Orgs.Find(o => Same(o.HostName, label));
			if (mode == Auth.None)
				return;
			if (Org == null && !(mode == Auth.Lookup && Same(label, "login")))
				throw new Fail(401, "Unknown organisation.");

			string header = H.Request.Headers.Authorization, scheme = header?.Split(' ')[0], value = header?.Substring(scheme.Length).Trim();
			if (Same(scheme, "Basic"))
			{
				string text;
				try { text = Encoding.ASCII.GetString(Convert.FromBase64String(value)); }
				catch (FormatException) { throw new Fail(401, "Bad credentials."); }
				var i = text.IndexOf(':');
				var name = i < 0 ? text : text.Substring(0, i);
				BasicPassword = i < 0 ? "" : text.Substring(i + 1);
				Me = S.Users.Find(u => u.Org == Org?.HostName && (Same(u.Username, name) || Same(u.EmailAddress, name)) && u.Password == BasicPassword);
			}
			else if (Same(scheme, "Token"))
			{
				// AddDevice takes an unused add-device token; every other route a final device token.
				Token = S.DeviceTokens.Find(t => t.Token == value && t.Final == (mode != Auth.AddDevice) && (Org == null || t.Org == Org.HostName));
				Me = Token == null ? null : S.User(Token.UserId);
			}
			// GetHostnames runs with any header: the route marks credentials it cannot verify.
			if (Me != null && (mode != Auth.AddDevice || Token != null) || mode == Auth.Lookup)
				return;
			throw new Fail(401, "Bad credentials.");
		}

		public Role RoleOn(BoardRec b) =>
			b.Users.TryGetValue(Me.Id, out var r) && r != Role.None ? r : Me.Administrator ? Role.BoardAdministrator : Role.None;

		public BoardRec Board(long id)
		{
			var b = S.Boards.Find(x => x.Id == id && x.Org == Org.HostName) ?? throw new Fail(404, "Board not found");
			if (RoleOn(b) == Role.None)
				throw new Fail(502, "You do not have access to this board.");
			return b;
		}

		public void CanWrite(BoardRec b)
		{
			if (!Me.Administrator && RoleOn(b) < Role.BoardUser)
				throw new Fail(502, $"User {Me.EmailAddress} does not have permission to change this board.");
		}

		public CardRec Card(BoardRec b, long id) => S.Cards.Find(k => k.Id == id && k.BoardId == b.Id) ?? throw new Fail(404, "Card not Found");

		/// <summary>A card on any board of this organisation that the caller can see (REST routes).</summary>
		public (CardRec, BoardRec) VisibleCard(long id)
		{
			var k = S.Cards.Find(x => x.Id == id);
			var b = k == null ? null : S.Boards.Find(x => x.Id == k.BoardId && x.Org == Org.HostName);
			if (b == null || RoleOn(b) == Role.None)
				throw new Fail(404, "Card not found");
			return (k, b);
		}

		public string Avatar(long userId) => $"{H.Request.Scheme}://{H.Request.Host}/avatar/Show/{userId}?s=100";

		public string Date(DateOnly? d) => d?.ToString(Me.DateFormat, CultureInfo.InvariantCulture);

		public string Stamp(DateTime t) => t.ToString(Me.DateFormat + " 'at' hh:mm:ss tt", CultureInfo.InvariantCulture);

		/// <summary>A card date sent in the body's DateFormat or else the caller's; blank clears it.</summary>
		public DateOnly? ParseDate(string text, string format)
		{
			if (string.IsNullOrWhiteSpace(text))
				return null;
			foreach (var f in new[] { format, Me.DateFormat, "yyyy-MM-dd" }.Where(f => !string.IsNullOrEmpty(f)))
				if (DateTime.TryParseExact(text.Trim(), f, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
					return DateOnly.FromDateTime(d);
			throw new Fail(502, $"The date '{text}' could not be read.");
		}

		public object UserJson(UserRec u, Role? role) => new
		{
			u.Id, u.Username, u.FullName, u.EmailAddress, GravatarLink = Avatar(u.Id), u.DateFormat, u.Administrator, Role = role, u.TimeZone
		};

		public object SubscriptionJson(SubscriptionRec s) =>
			s == null ? null : new { s.Id, SubscribedEntityId = s.CardId, SubscriptionType = "Card", s.UserId };

		public object CardJson(CardRec k)
		{
			var b = S.Boards.Find(x => x.Id == k.BoardId);
			var lane = S.Lane(k.LaneId);
			var type = b.CardTypes.Find(t => t.Id == k.TypeId) ?? b.CardTypes.FirstOrDefault();
			var cos = b.ClassesOfService.Find(x => x.Id == k.ClassOfServiceId);
			var tb = S.TaskBoards.Find(t => t.Id == k.CurrentTaskBoardId);
			var tot = tb == null ? default : S.Totals(tb);
			var users = k.AssignedUserIds.Select(S.User).Where(u => u != null).ToList();
			var links = S.Connected(k);
			return new
			{
				k.Id, k.BoardId, BoardTitle = b.Title, k.LaneId, LaneTitle = lane?.Title, k.Title, k.Description,
				Type = type, TypeId = type?.Id ?? k.TypeId, k.Priority, TypeName = type?.Name, TypeIconPath = type?.IconPath, TypeColorHex = type?.ColorHex,
				k.Size, Active = true, Color = b.CardColorField == "ClassOfService" && cos != null ? cos.ColorHex : type?.ColorHex ?? "#ffffff", k.Version,
				AssignedUsers = users.Select(u => new { u.Id, u.FullName, u.EmailAddress, GravatarLink = Avatar(u.Id), SmallGravatarLink = Avatar(u.Id) }).ToList(),
				k.IsBlocked, k.BlockReason, k.Index, StartDate = Date(k.StartDate), DueDate = Date(k.DueDate),
				k.ExternalSystemName, k.ExternalSystemUrl, k.ExternalCardID, ExternalCardIdPrefix = b.Prefix, k.Tags,
				HasDrillThroughBoard = links.Count > 0, HasMultipleDrillThroughBoards = links.Select(x => x.BoardId).Distinct().Count() > 1,
				CardDrillThroughBoardIds = links.Select(x => x.BoardId).Distinct().ToList(), DrillThroughStatistics = links.Count == 0 ? null : ConnectionStats(k, links, true),
				DrillThroughProgressTotal = links.Count == 0 ? null : (int?)links.Count, DrillThroughProgressComplete = links.Count(x => S.Lane(x.LaneId)?.Type == 3),
				ParentCardIds = k.ParentCardIds.Count == 0 ? null : k.ParentCardIds, k.ParentTaskboardId,
				k.ClassOfServiceId, ClassOfServiceTitle = cos?.Title, ClassOfServiceIconPath = cos?.IconPath, ClassOfServiceColorHex = cos?.ColorHex,
				CurrentTaskBoardId = tb?.Id, TaskBoardCompletionPercent = tb == null ? null : (int?)tot.Percent,
				TaskBoardTotalCards = tb == null ? null : (int?)tot.Count, TaskBoardTotalSize = tb == null ? null : (int?)tot.Size,
				TaskBoardCompletedCardCount = tot.DoneCount, TaskBoardCompletedCardSize = tot.DoneSize,
				DateArchived = Date(k.DateArchived), CommentsCount = S.Comments.Count(x => x.CardId == k.Id), AttachmentsCount = S.Attachments.Count(x => x.CardId == k.Id),
				k.SystemType, BoardVersion = b.Version, b.EnableTaskBoards, b.IsHeaderEnabled, Me.DateFormat
			};
		}

		/// <summary>
		/// Figures of a card's connected cards, for the card (DrillThroughStatistics) or for one board: by lane type
		/// (3 finished, 2 started, else not started) counts and sizes (each at least 1), blocked, late (unfinished and
		/// past due), planned dates, whether one is due after the card, and actual dates: the earliest start, and the
		/// latest finish once all are finished.
		/// </summary>
		public object ConnectionStats(CardRec parent, List<CardRec> cards, bool forCard)
		{
			var today = DateOnly.FromDateTime(DateTime.Today);
			int phase(CardRec k) => S.Lane(k.LaneId)?.Type is int t && (t == 2 || t == 3) ? t : 1;
			int size(int p) => cards.Where(k => p == 0 || phase(k) == p).Sum(k => Math.Max(k.Size, 1));
			int blocked = cards.Count(k => k.IsBlocked), late = cards.Count(k => phase(k) != 3 && k.DueDate < today);
			bool projectedLate = parent.DueDate != null && cards.Any(k => k.DueDate > parent.DueDate);
			DateOnly? start = cards.Min(k => k.StartDate), finish = cards.Max(k => k.DueDate);
			DateOnly? actualStart = cards.Min(k => k.ActualStart), actualFinish = cards.All(k => phase(k) == 3) ? cards.Max(k => k.ActualFinish) : null;
			decimal progress = size(0) == 0 ? 0 : size(3) * 100m / size(0);
			if (forCard)
				return new
				{
					TotalNumberOfCards = cards.Count, TotalSizeOfCards = size(0), TotalSizeOfCardsNotStarted = size(1), TotalSizeOfCardsStarted = size(2),
					TotalSizeOfCardsCompleted = size(3), TotalProgressPercentage = progress, BlockedCards = blocked, NumberOfCardsPastDue = late,
					IsAnyCardProjectedFinishDatePastParentCardProjectedFinishedDate = projectedLate, ProjectedStartDate = Date(start), ProjectedFinishDate = Date(finish),
					ActualStartDate = Date(actualStart), ActualFinishDate = Date(actualFinish),
					ParentCard = new { parent.Id, parent.IsBlocked, parent.Size, PlannedStartDate = Date(parent.StartDate), PlannedFinishDate = Date(parent.DueDate),
						ActualStartDate = Date(parent.ActualStart), ActualFinishDate = Date(parent.ActualFinish) }
				};
			return new
			{
				cards.Count, NotStartedCount = cards.Count(k => phase(k) == 1), StartedCount = cards.Count(k => phase(k) == 2), CompletedCount = cards.Count(k => phase(k) == 3),
				Size = size(0), NotStartedSize = size(1), StartedSize = size(2), CompletedSize = size(3), Progress = progress, BlockedCount = blocked, PastDueCount = late,
				PlannedStart = start?.ToString("yyyy-MM-dd"), PlannedFinish = finish?.ToString("yyyy-MM-dd"), HasCardProjectedLate = projectedLate,
				ActualStart = actualStart?.ToString("yyyy-MM-dd"), ActualFinish = actualFinish?.ToString("yyyy-MM-dd")
			};
		}

		public object LaneJson(LaneRec l, bool withCards) => new
		{
			l.Id, l.Index, Active = true, l.Title, l.Description, l.ClassType, l.Type, l.Width, l.ParentLaneId,
			Cards = withCards ? S.CardsIn(l.Id).Select(CardJson).ToList() : new List<object>(),
			l.Orientation, ChildLaneIds = S.Children(l).Select(x => x.Id).ToList(),
			SiblingLaneIds = l.Owner.Where(x => x.ParentLaneId == l.ParentLaneId && x.ClassType == l.ClassType && x.Id != l.Id).OrderBy(x => x.Index).Select(x => x.Id).ToList(),
			l.TaskBoardId, IsDrillthroughDoneLane = false, l.IsDefaultDropLane, l.CardLimit
		};

		public object BoardJson(BoardRec b, bool withCards)
		{
			List<object> lanes(LaneClass c) => S.Tree(b.Lanes, c).Select(l => LaneJson(l, withCards && c != LaneClass.Archive)).ToList();
			long? top(LaneClass c) => b.Lanes.Where(l => l.ClassType == c && l.ParentLaneId == 0).OrderBy(l => l.Index).Select(l => (long?)l.Id).FirstOrDefault();
			return new
			{
				b.Id, b.Title, b.Description, Active = true, b.Version, Lanes = lanes(LaneClass.Active), Backlog = lanes(LaneClass.Backlog), Archive = lanes(LaneClass.Archive),
				TopLevelLaneIds = b.Lanes.Where(l => l.ClassType == LaneClass.Active && l.ParentLaneId == 0).OrderBy(l => l.Index).Select(l => l.Id).ToList(),
				BacklogTopLevelLaneId = top(LaneClass.Backlog), ArchiveTopLevelLaneId = top(LaneClass.Archive), b.CardColorField,
				BoardUsers = b.Users.Select(u => UserJson(S.User(u.Key), u.Value)).ToList(), b.ClassesOfService, CurrentUserRole = RoleOn(b), b.CardTypes,
				b.ClassOfServiceEnabled, b.IsCardIdEnabled, b.IsHeaderEnabled, IsPrefixEnabled = !string.IsNullOrEmpty(b.Prefix), b.Prefix, b.IsHyperlinkEnabled,
				b.AllowMultiUserAssignments, b.ArchiveCardDays, b.BaseWipOnCardSize, b.AvailableTags, b.AllowAttachments, b.MaxFileSize, b.DisallowedFileExtensions,
				b.CustomIconFieldLabel, b.AllowUsersToDeleteCards, IsLoaded = true, b.AllowComments, b.EnableTaskBoards, EnableDrillThroughDoneLane = false,
				CardContexts = new List<object>(), b.EnableDrillThroughBoards, EnableMultipleDrillThroughBoards = false, ParentCards = new List<object>(),
				CardsLoaded = withCards
			};
		}

		public object TaskBoardJson(TaskBoardRec tb, bool withCards)
		{
			var b = S.Boards.Find(x => x.Id == tb.BoardId);
			var tot = S.Totals(tb);
			var ids = tb.Lanes.Select(l => l.Id).ToHashSet();
			return new
			{
				tb.Id, Title = S.Cards.Find(k => k.Id == tb.ParentCardId)?.Title, tb.Version,
				Lanes = tb.Lanes.OrderBy(l => l.Index).Select(l => LaneJson(l, withCards)).ToList(), Backlog = new List<object>(), Archive = new List<object>(),
				TopLevelLaneIds = tb.Lanes.OrderBy(l => l.Index).Select(l => l.Id).ToList(), b.CardColorField, BoardVersion = b.Version,
				ProgressPercentage = tot.Percent, CompletedCardCount = tot.DoneCount, CompletedCardSize = tot.DoneSize,
				UsersSubscription = S.Subscriptions.Where(s => s.UserId == Me.Id && S.Cards.Any(k => k.Id == s.CardId && ids.Contains(k.LaneId))).Select(SubscriptionJson).ToList(),
				CardsLoaded = withCards
			};
		}

		public object CommentJson(CommentRec x)
		{
			var u = S.User(x.PostedById);
			return new
			{
				x.Id, x.Text, PostDate = Stamp(x.PostDate), x.PostedById, PostedByFullName = u?.FullName, PostedByGravatarLink = Avatar(x.PostedById),
				Editable = x.PostedById == Me.Id, BoardId = S.Cards.Find(k => k.Id == x.CardId)?.BoardId ?? 0, x.CardId
			};
		}

		public object AttachmentJson(AttachmentRec a) => new
		{
			a.Id, a.CardId, a.FileName, a.Description, CreatedOn = Stamp(a.CreatedOn), LastModified = Stamp(a.LastModified), a.CreatedById,
			CreatedByFullName = S.User(a.CreatedById)?.FullName, LastModifiedByFullName = S.User(a.LastModifiedById)?.FullName, GravatarLink = Avatar(a.CreatedById)
		};
	}
}
