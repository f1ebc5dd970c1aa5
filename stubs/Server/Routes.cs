// Stand-in for the board server: every route the client calls. Legacy routes (/API, /kanban,
// /Registrations, /Account) answer HTTP 200 with {ReplyCode, ReplyText, ReplyData}; REST routes
// (/node, /io) answer the bare JSON with HTTP status codes. Bad credentials give HTTP 401.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;

namespace JalvaLix.Server
{
	public static class Routes
	{
		enum Kind { Legacy, Rest, Raw }

		static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

		static IResult Reply(int code, string text, object data) => Results.Json(new { ReplyCode = code, ReplyText = text, ReplyData = data }, BoardServer.Json);

		static IResult Ok(object data, int code = 200) =>
			Reply(code, code == 201 ? "Data inserted." : code == 202 ? "Data updated." : code == 203 ? "Data deleted." : "Data retrieved.", data);

		static IResult Rest(object body, int status = 200) => Results.Json(body, BoardServer.Json, statusCode: status);

		static void On(WebApplication app, State s, string verb, string pattern, Kind kind, Auth auth, Func<Call, IResult> f)
		{
			app.MapMethods(pattern, new[] { verb }, async (HttpContext h) =>
			{
				var c = new Call(h, s);
				try
				{
					if (h.Request.HasFormContentType)
					{
						c.Form = await h.Request.ReadFormAsync();
						var file = c.Form.Files["file"];
						if (file != null)
						{
							using var ms = new MemoryStream();
							await file.CopyToAsync(ms);
							(c.File, c.FileName) = (ms.ToArray(), file.FileName);
						}
					}
					else
						c.Body = await new StreamReader(h.Request.Body).ReadToEndAsync();
					lock (s)
					{
						c.Authenticate(auth);
						return f(c);
					}
				}
				catch (Fail e) when (e.Code == 401)
				{
					return Results.Text(e.Message, statusCode: 401);
				}
				catch (Fail e)
				{
					int status = e.Code == 502 ? 403 : e.Code;
					return kind == Kind.Legacy ? Reply(e.Code, e.Message, null) : kind == Kind.Rest ? Rest(e.Body ?? new { message = e.Message }, status) : Results.Text(e.Message, statusCode: status);
				}
			});
		}

		public static void Map(WebApplication app, State s)
		{
			void Legacy(string verb, string pattern, Func<Call, IResult> f, Auth auth = Auth.User) => On(app, s, verb, pattern, Kind.Legacy, auth, f);
			void RestOn(string verb, string pattern, Func<Call, IResult> f, Auth auth = Auth.User) => On(app, s, verb, pattern, Kind.Rest, auth, f);

			// Boards
			Legacy("GET", "/API/Board/{b:long}/Get", c => Ok(c.BoardJson(c.Board(c.Id("b")), true)));
			Legacy("GET", "/API/Board/{b:long}/GetMetaData", c => Ok(c.BoardJson(c.Board(c.Id("b")), false)));
			Legacy("GET", "/API/Board/{b:long}/ArchiveCards", c =>
			{
				var b = c.Board(c.Id("b"));
				return Ok(s.Tree(b.Lanes, LaneClass.Archive).SelectMany(l => s.CardsIn(l.Id)).Select(c.CardJson).ToList());
			});
			RestOn("GET", "/node/API/Board", c =>
			{
				int limit = int.TryParse(c.Query("limit"), out var n) && n > 0 ? n : 500, offset = int.TryParse(c.Query("offset"), out var o) && o > 0 ? o : 0;
				var all = s.Boards.Where(b => b.Org == c.Org.HostName && c.RoleOn(b) != Role.None).OrderBy(b => b.Title, StringComparer.OrdinalIgnoreCase).ToList();
				var page = all.Skip(offset).Take(limit).Select(b => new { b.Id, b.Title, b.Description, BoardRole = c.RoleOn(b) }).ToList();
				return Rest(new
				{
					Boards = page,
					PageMeta = new { TotalRecords = all.Count, Offset = offset, Limit = limit, StartRow = page.Count == 0 ? 0 : offset + 1, EndRow = Math.Min(offset + limit, all.Count) }
				});
			});

			// Task boards
			Legacy("GET", "/API/Board/{b:long}/TaskBoard/{tb:long}/Get", c =>
			{
				var b = c.Board(c.Id("b"));
				var tb = s.TaskBoards.Find(t => t.Id == c.Id("tb") && t.BoardId == b.Id) ?? throw new Fail(404, "TaskBoard not found");
				return Ok(c.TaskBoardJson(tb, string.Equals(c.Query("includeCards"), "true", StringComparison.OrdinalIgnoreCase)));
			});
			Legacy("GET", "/kanban/API/v1/Board/{b:long}/Card/{c:long}/Taskboard", c =>
			{
				var k = c.Card(c.Board(c.Id("b")), c.Id("c"));
				return Ok(c.TaskBoardJson(s.TaskBoards.Find(t => t.ParentCardId == k.Id) ?? throw new Fail(404, "TaskBoard not found"), true));
			});
			RestOn("POST", "/node/api/card/{c:long}/tasks", c => CreateTask(c, s));

			// Cards
			Legacy("GET", "/API/Card/Detail/{b:long}/{c:long}", c => Ok(c.CardJson(c.Card(c.Board(c.Id("b")), c.Id("c")))));
			Legacy("POST", "/API/Card/DeleteLite/{b:long}/{c:long}", c => Delete(c, s, null));
			Legacy("POST", "/API/Board/{b:long}/TaskBoard/{tb:long}/DeleteLite/{c:long}", c => Delete(c, s, c.Id("tb")));
			Legacy("POST", "/API/Board/{b:long}/AddCardLite", c => AddCard(c, s, false));
			Legacy("POST", "/API/Board/{b:long}/AddCardWithWipOverrideLite", c => AddCard(c, s, true));
			Legacy("POST", "/API/Board/{b:long}/UpdateCardLite", c => UpdateCard(c, s, false));
			Legacy("POST", "/API/Board/{b:long}/UpdateCardWithWipOverrideLite", c => UpdateCard(c, s, true));
			Legacy("POST", "/API/TaskBoard/{b:long}/UpdateCardLite", c => UpdateCard(c, s, false));
			Legacy("POST", "/API/TaskBoard/{b:long}/UpdateCardWithWipOverrideLite", c => UpdateCard(c, s, true));
			Legacy("POST", "/kanban/API/Board/{b:long}/MoveCardLite/{c:long}/Lane/{l:long}/Position/{pos:int}", c => MoveCard(c, s, false));
			Legacy("POST", "/API/Board/{b:long}/MoveCardWithWipOverrideLite/{c:long}/Lane/{l:long}/Position/{pos:int}", c => MoveCard(c, s, true));
			Legacy("GET", "/API/Card/GetMyAssignedCards", c => MyCards(c, s, k => k.AssignedUserIds.Contains(c.Me.Id)));
			Legacy("GET", "/API/Card/GetMySubscribedCards", c => MyCards(c, s, k => s.Subscriptions.Any(x => x.UserId == c.Me.Id && x.CardId == k.Id)));
			RestOn("GET", "/node/api/card/{c:long}/statistics", c =>
			{
				var k = c.VisibleCard(c.Id("c")).Item1;
				return Rest(new { k.Id, Boards = s.Connected(k).GroupBy(x => x.BoardId).Select(g => new { BoardId = g.Key, CardStats = c.ConnectionStats(k, g.ToList(), false) }).ToList() });
			});
			RestOn("GET", "/node/api/card/{c:long}/connection", c =>
			{
				var k = c.VisibleCard(c.Id("c")).Item1;
				return Rest(new
				{
					k.Id, Connections = s.Connected(k).GroupBy(x => s.Boards.Find(b => b.Id == x.BoardId)).Select(g => new
					{
						CardId = k.Id, BoardId = g.Key.Id, BoardTitle = g.Key.Title, IsFollowable = c.RoleOn(g.Key) != Role.None, IsArchived = g.All(s.IsArchived)
					}).ToList()
				});
			});

			// Comments
			Legacy("GET", "/API/Card/GetComments/{b:long}/{c:long}", c =>
			{
				var k = c.Card(c.Board(c.Id("b")), c.Id("c"));
				return Ok(s.Comments.Where(x => x.CardId == k.Id).Select(c.CommentJson).ToList());
			});
			Legacy("POST", "/API/Card/SaveComment/{b:long}/{c:long}", c => SaveComment(c, s));

			// Attachments
			Legacy("GET", "/API/Card/GetAttachments/{b:long}/{c:long}", c =>
			{
				var k = c.Card(c.Board(c.Id("b")), c.Id("c"));
				return Ok(s.Attachments.Where(x => x.CardId == k.Id).Select(c.AttachmentJson).ToList());
			});
			Legacy("POST", "/API/Card/SaveAttachment/{b:long}/{c:long}", c => SaveAttachment(c, s));
			Legacy("POST", "/API/Card/DeleteAttachment/{b:long}/{c:long}/{a:long}", c =>
			{
				var b = c.Board(c.Id("b"));
				var k = c.Card(b, c.Id("c"));
				c.CanWrite(b);
				var a = s.Attachments.Find(x => x.Id == c.Id("a") && x.CardId == k.Id) ?? throw new Fail(404, "Attachment not found");
				s.Attachments.Remove(a);
				k.Version++;
				b.Version++;
				return Ok(a.Id, 203);
			});
			On(app, s, "GET", "/API/Card/DownloadAttachment/{b:long}/{c:long}/{a:long}", Kind.Raw, Auth.User, c =>
			{
				var k = c.Card(c.Board(c.Id("b")), c.Id("c"));
				var a = s.Attachments.Find(x => x.Id == c.Id("a") && x.CardId == k.Id) ?? throw new Fail(404, "Attachment not found");
				return Results.File(a.Bytes, a.ContentType, a.FileName);
			});

			// Users, organisations, devices
			Legacy("GET", "/API/User/GetCurrentUserSettings/0", c => Ok(c.UserJson(c.Me, c.Me.Administrator ? Role.BoardAdministrator : null)));
			Legacy("POST", "/Account/Membership/GetHostnames", c => Hostnames(c, s), Auth.Lookup);
			Legacy("POST", "/Registrations/UserDevice", c =>
			{
				var d = c.Read<DeviceIn>();
				s.DeviceTokens.Remove(c.Token);
				var t = new DeviceTokenRec { Token = Guid.NewGuid().ToString("N"), Org = c.Org.HostName, UserId = c.Me.Id, Final = true, Name = d.Name, AppName = d.AppName, Device = d.Device, OS = d.OS };
				s.DeviceTokens.Add(t);
				var names = (c.Me.FullName ?? "").Split(' ', 2);
				return Ok(new
				{
					UserData = new { c.Me.Id, FirstName = names[0], LastName = names.Length > 1 ? names[1] : "", c.Me.EmailAddress, c.Me.DateFormat, c.Me.TimeZone },
					FinalToken = t.Token
				}, 201);
			}, Auth.AddDevice);
			Legacy("DELETE", "/Registrations/UserDevice", c =>
			{
				string header = c.H.Request.Headers.Authorization;
				if (header != null && header.StartsWith("Token ", StringComparison.OrdinalIgnoreCase))
					s.DeviceTokens.RemoveAll(t => t.Final && t.Token == header.Substring(6).Trim());
				return Ok(null, 203);
			}, Auth.None);
			RestOn("PUT", "/io/users/me/devices/{id}", c =>
			{
				var r = c.Read<RegistrationIn>();
				var id = (string)c.H.Request.RouteValues["id"];
				s.Registrations[id] = new RegistrationRec { Id = id, UserId = c.Me.Id, Platform = r.Platform, Channel = r.Channel };
				return Rest(new { id, platform = r.Platform, channel = r.Channel });
			});
			RestOn("POST", "/io/organizationLookups", c =>
			{
				var email = c.Member("emailAddress");
				if (string.IsNullOrWhiteSpace(email) || !s.Users.Any(u => string.Equals(u.EmailAddress, email, StringComparison.OrdinalIgnoreCase)))
					throw new Fail(422, "We couldn't find an account for that email.", new { type = "emailNotFound", message = "We couldn't find an account for that email." });
				s.Log.LogInformation("Reminder sent to {Email}.", email);
				return Rest(new { }, 202);
			}, Auth.None);
			app.MapGet("/avatar/Show/{id:long}", (long id) => s.User(id) == null ? Results.NotFound() : Results.File(Png, "image/png"));
		}

		static IResult Hostnames(Call c, State s)
		{
			var email = c.Member("email");
			var users = c.Token != null ? new List<UserRec> { c.Me }
				: s.Users.Where(u => !string.IsNullOrEmpty(email) && (string.Equals(u.EmailAddress, email, StringComparison.OrdinalIgnoreCase) || string.Equals(u.Username, email, StringComparison.OrdinalIgnoreCase))).ToList();
			if (users.Count == 0)
				throw new Fail(100, "We couldn't find an account for that email.");
			var domain = string.Join(".", c.H.Request.Host.Host.Split('.').TakeLast(2));
			return Ok(users.Select(u => (u, o: s.Orgs.Find(o => o.HostName == u.Org))).Where(x => x.o != null).OrderBy(x => x.o.Title).Select(x => new
			{
				Link = $"{c.H.Request.Scheme}://{x.o.HostName}.{domain}{c.Port}", Text = x.o.Title, x.o.HostName, x.o.Title,
				IsPasswordVerified = c.Token != null || (c.BasicPassword ?? (c.H.Request.Headers.Authorization.Count == 0 ? x.u.Password : null)) == x.u.Password, UserId = x.u.Id
			}).ToList());
		}

		static IResult MyCards(Call c, State s, Func<CardRec, bool> pick)
		{
			int page = int.TryParse(c.Query("currentPage"), out var p) && p > 0 ? p : 1, size = int.TryParse(c.Query("pageSize"), out var z) && z > 0 ? z : 24;
			var boards = s.Boards.Where(b => b.Org == c.Org.HostName && c.RoleOn(b) != Role.None).Select(b => b.Id).ToHashSet();
			var cards = s.Cards.Where(k => boards.Contains(k.BoardId) && !s.IsArchived(k) && pick(k))
				.OrderBy(k => k.BoardId).ThenBy(k => s.Lane(k.LaneId)?.Index).ThenBy(k => k.Index).ToList();
			Func<CardRec, object> key = (c.Query("orderBy") ?? "").ToLowerInvariant() switch
			{
				"title" => k => k.Title,
				"priority" => k => k.Priority,
				"size" => k => k.Size,
				"duedate" => k => k.DueDate,
				"startdate" => k => k.StartDate,
				_ => null
			};
			if (key != null)
				cards = (string.Equals(c.Query("sortOrder"), "desc", StringComparison.OrdinalIgnoreCase) ? cards.OrderByDescending(key) : cards.OrderBy(key)).ToList();
			return Ok(new
			{
				Items = cards.Skip((page - 1) * size).Take(size).Select(c.CardJson).ToList(),
				CurrentPage = page, PageSize = size, TotalPages = Math.Max(1, (cards.Count + size - 1) / size), TotalResults = cards.Count
			});
		}

		/// <summary>Copies the posted card's editable fields; dates are read before anything changes.</summary>
		static void Apply(Call c, BoardRec b, CardRec k, CardIn i)
		{
			DateOnly? start = c.ParseDate(i.StartDate, i.DateFormat), due = c.ParseDate(i.DueDate, i.DateFormat);
			var typeId = i.TypeId > 0 ? i.TypeId : i.Type?.Id ?? 0;
			if (b.CardTypes.Any(t => t.Id == typeId))
				k.TypeId = typeId;
			k.Title = i.Title ?? k.Title;
			k.Description = i.Description;
			k.Priority = i.Priority;
			k.Size = i.Size;
			k.IsBlocked = i.IsBlocked;
			k.BlockReason = i.BlockReason;
			(k.StartDate, k.DueDate) = (start, due);
			k.Tags = i.Tags;
			k.ExternalCardID = i.ExternalCardID;
			k.ExternalSystemName = i.ExternalSystemName;
			k.ExternalSystemUrl = i.ExternalSystemUrl;
			k.ClassOfServiceId = b.ClassesOfService.Any(x => x.Id == i.ClassOfServiceId) ? i.ClassOfServiceId : null;
			var users = i.AssignedUsers?.Select(u => u.Id) ?? i.AssignedUserIds ?? Enumerable.Empty<long>();
			k.AssignedUserIds = users.Distinct().Where(id => c.S.User(id)?.Org == b.Org).ToList();
			k.AssignedUserIds.ForEach(id => c.S.Subscribe(id, k.Id));
		}

		static LaneRec DropLane(State s, BoardRec b, long laneId)
		{
			var lane = s.Lane(laneId);
			if (lane != null && lane.Owner == b.Lanes)
				return lane;
			return b.Lanes.FirstOrDefault(l => l.IsDefaultDropLane)
				?? s.Tree(b.Lanes, LaneClass.Active).FirstOrDefault(l => l.ParentLaneId == 0 && !s.Children(l).Any())
				?? throw new Fail(502, "The board has no lane to add the card to.");
		}

		static IResult AddCard(Call c, State s, bool overrideWip)
		{
			var b = c.Board(c.Id("b"));
			c.CanWrite(b);
			var i = c.Read<CardIn>();
			var lane = DropLane(s, b, i.LaneId);
			var v = s.WipViolation(0, i.Size, lane, b.BaseWipOnCardSize);
			if (v != null && !overrideWip)
				throw new Fail(900, State.WipText(v));
			var k = new CardRec { Id = s.NextId(), BoardId = b.Id, TypeId = (b.CardTypes.Find(t => t.IsCardType && t.IsDefault) ?? b.CardTypes.Find(t => t.IsCardType) ?? b.CardTypes.First()).Id };
			Apply(c, b, k, i);
			if (v != null)
				s.Log.LogInformation("WIP override adding card {Id} to {Lane}: {Comment}", k.Id, v.Title, i.UserWipOverrideComment);
			s.Cards.Add(k);
			s.Place(k, lane.Id, i.Index);
			var sub = s.Subscribe(c.Me.Id, k.Id);
			b.Version++;
			return Ok(new { CardId = k.Id, BoardVersion = b.Version, Lane = c.LaneJson(lane, true), CardSubscription = c.SubscriptionJson(sub) }, 201);
		}

		static IResult UpdateCard(Call c, State s, bool overrideWip)
		{
			var b = c.Board(c.Id("b"));
			var i = c.Read<CardIn>();
			var k = c.Card(b, i.Id);
			c.CanWrite(b);
			var from = s.Lane(k.LaneId);
			LaneRec to = null;
			if (i.LaneId != 0 && i.LaneId != k.LaneId)
			{
				to = s.Lane(i.LaneId);
				if (to == null || to.Owner != from.Owner)
					throw new Fail(404, "Lane not found");
				var v = s.WipViolation(k.LaneId, i.Size, to, b.BaseWipOnCardSize);
				if (v != null && !overrideWip)
					throw new Fail(900, State.WipText(v));
				if (v != null)
					s.Log.LogInformation("WIP override moving card {Id} to {Lane}: {Comment}", k.Id, v.Title, i.UserWipOverrideComment);
			}
			Apply(c, b, k, i);
			if (to != null)
				s.Place(k, to.Id, int.MaxValue);
			Changed(s, b, k);
			return Ok(new { BoardVersion = b.Version, CardDTO = c.CardJson(k), CardSubscription = c.SubscriptionJson(s.Subscriptions.Find(x => x.UserId == c.Me.Id && x.CardId == k.Id)) }, 202);
		}

		/// <summary>Bumps the card's version, its task board's and its board's.</summary>
		static void Changed(State s, BoardRec b, CardRec k)
		{
			k.Version++;
			b.Version++;
			var tb = s.TaskBoards.Find(t => t.Id == k.ParentTaskboardId);
			if (tb != null)
				tb.Version++;
		}

		static IResult MoveCard(Call c, State s, bool overrideWip)
		{
			var b = c.Board(c.Id("b"));
			var k = c.Card(b, c.Id("c"));
			c.CanWrite(b);
			var lane = s.Lane(c.Id("l"));
			if (lane == null || lane.Owner != s.Lane(k.LaneId).Owner)
				throw new Fail(404, "Lane not found");
			int pos = (int)c.Id("pos");
			var v = s.WipViolation(k.LaneId, k.Size, lane, b.BaseWipOnCardSize);
			if (v != null && !overrideWip)
				throw new Fail(900, State.WipText(v));
			if (overrideWip)
				s.Log.LogInformation("WIP override moving card {Id} to {Lane}: {Comment}", k.Id, lane.Title, c.Query("Comment") ?? "");
			s.Place(k, lane.Id, lane.Id == k.LaneId && pos > k.Index ? pos - 1 : pos);
			Changed(s, b, k);
			var parent = s.TaskBoards.Find(t => t.Id == k.ParentTaskboardId)?.ParentCardId ?? 0;
			return Ok(new { BoardVersion = b.Version, DestinationLane = lane.Title, CardTypeId = k.TypeId, MainBoardVersion = b.Version, PositionIndex = k.Index, ParentCardId = parent }, 202);
		}

		static IResult Delete(Call c, State s, long? taskBoardId)
		{
			var b = c.Board(c.Id("b"));
			var k = c.Card(b, c.Id("c"));
			if (taskBoardId.HasValue && k.ParentTaskboardId != taskBoardId)
				throw new Fail(404, "Card not Found");
			c.CanWrite(b);
			if (!b.AllowUsersToDeleteCards)
				throw new Fail(502, "Cards cannot be deleted on this board.");
			s.Delete(k);
			Changed(s, b, k);
			return Ok(k.Id, 203);
		}

		static IResult CreateTask(Call c, State s)
		{
			var (parent, b) = c.VisibleCard(c.Id("c"));
			if (parent.ParentTaskboardId.HasValue)
				throw new Fail(404, "Card not found");
			c.CanWrite(b);
			var i = c.Read<TaskIn>();
			DateOnly? date(string text) => string.IsNullOrWhiteSpace(text) ? null
				: DateOnly.TryParseExact(text.Length > 10 ? text.Substring(0, 10) : text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d
				: throw new Fail(422, $"The date '{text}' could not be read.", new { type = "validation", message = $"The date '{text}' could not be read." });
			DateOnly? start = date(i.PlannedStart), due = date(i.PlannedFinish);
			var tb = s.TaskBoards.Find(t => t.Id == parent.CurrentTaskBoardId) ?? s.NewTaskBoard(parent);
			var lane = tb.Lanes.Find(l => string.Equals(l.Title, i.LaneTitle, StringComparison.OrdinalIgnoreCase)) ?? tb.Lanes.OrderBy(l => l.Index).First();
			var v = s.WipViolation(0, i.Size, lane, b.BaseWipOnCardSize);
			if (v != null && string.IsNullOrEmpty(i.WipOverrideComment))
			{
				var text = State.WipText(v);
				throw new Fail(422, text, new { type = "wipLane", message = text, data = new { lanes = new[] { new { laneTitle = v.Title } } } });
			}
			var typeId = long.TryParse(i.TypeId, out var t) && b.CardTypes.Any(x => x.Id == t) ? t
				: (b.CardTypes.Find(x => x.IsTaskType && x.IsDefaultTaskType) ?? b.CardTypes.Find(x => x.IsTaskType) ?? b.CardTypes.First()).Id;
			var k = new CardRec
			{
				Id = s.NextId(), BoardId = b.Id, ParentTaskboardId = tb.Id, TypeId = typeId, Title = i.Title, Description = i.Description,
				Priority = Enum.TryParse<Priority>(i.Priority, true, out var p) ? p : Priority.Normal, Size = i.Size,
				IsBlocked = !string.IsNullOrWhiteSpace(i.BlockReason), BlockReason = i.BlockReason, StartDate = start, DueDate = due,
				AssignedUserIds = (i.AssignedUserIds ?? new List<string>()).Select(x => long.TryParse(x, out var u) ? u : 0).Where(u => s.User(u)?.Org == b.Org).Distinct().ToList(),
				Tags = i.Tags == null ? null : string.Join(",", i.Tags), ExternalCardID = i.CustomId,
				ClassOfServiceId = long.TryParse(i.CustomIconId, out var cos) && b.ClassesOfService.Any(x => x.Id == cos) ? cos : null,
				ExternalSystemName = i.ExternalLink?.Label, ExternalSystemUrl = i.ExternalLink?.Url
			};
			if (v != null)
				s.Log.LogInformation("WIP override adding task {Id} to {Lane}: {Comment}", k.Id, v.Title, i.WipOverrideComment);
			s.Cards.Add(k);
			s.Place(k, lane.Id, i.Index ?? int.MaxValue);
			k.AssignedUserIds.ForEach(id => s.Subscribe(id, k.Id));
			s.Subscribe(c.Me.Id, k.Id);
			Changed(s, b, k);
			parent.Version++;
			return Rest(new { id = k.Id.ToString(CultureInfo.InvariantCulture), taskboard = new { id = tb.Id.ToString(CultureInfo.InvariantCulture), version = tb.Version.ToString(CultureInfo.InvariantCulture) } }, 201);
		}

		static IResult SaveComment(Call c, State s)
		{
			var b = c.Board(c.Id("b"));
			var k = c.Card(b, c.Id("c"));
			c.CanWrite(b);
			var i = c.Read<CommentIn>();
			if (i.Id == 0)
			{
				var x = new CommentRec { Id = s.NextId(), CardId = k.Id, Text = i.Text, PostedById = c.Me.Id, PostDate = DateTime.Now };
				s.Comments.Add(x);
				s.Subscribe(c.Me.Id, k.Id);
				Changed(s, b, k);
				return Ok(x.Id, 201);
			}
			var old = s.Comments.Find(x => x.Id == i.Id && x.CardId == k.Id) ?? throw new Fail(404, "Comment not found");
			if (old.PostedById != c.Me.Id)
				throw new Fail(502, "Only the author of a comment can edit it.");
			old.Text = i.Text;
			return Ok(old.Id, 202);
		}

		static IResult SaveAttachment(Call c, State s)
		{
			var b = c.Board(c.Id("b"));
			var k = c.Card(b, c.Id("c"));
			c.CanWrite(b);
			if (c.Form == null)
			{
				var e = c.Read<AttachmentIn>();
				if (e.Id == 0)
					throw new Fail(502, "A file is required.");
				var old = s.Attachments.Find(x => x.Id == e.Id && x.CardId == k.Id) ?? throw new Fail(404, "Attachment not found");
				(old.Description, old.LastModified, old.LastModifiedById) = (e.Description, DateTime.Now, c.Me.Id);
				return Ok(old.Id, 202);
			}
			var i = c.Read<AttachmentIn>(c.Form["json"].FirstOrDefault());
			if (c.File == null)
				throw new Fail(502, "A file is required.");
			var name = string.IsNullOrWhiteSpace(i.FileName) ? c.FileName : i.FileName;
			var ext = Path.GetExtension(name).TrimStart('.');
			if (!b.AllowAttachments)
				throw new Fail(502, "Attachments are not allowed on this board.");
			if ((b.DisallowedFileExtensions ?? "").Split(',').Any(x => ext.Length > 0 && string.Equals(x.Trim().TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase)))
				throw new Fail(502, $"Files of type .{ext} are not allowed on this board.");
			if (c.File.Length > b.MaxFileSize * 1000L)
				throw new Fail(502, $"The file is larger than this board allows ({b.MaxFileSize} KB).");
			var a = new AttachmentRec
			{
				Id = s.NextId(), CardId = k.Id, FileName = name, Description = i.Description, Bytes = c.File,
				ContentType = new FileExtensionContentTypeProvider().TryGetContentType(name, out var type) ? type : "application/octet-stream",
				CreatedById = c.Me.Id, LastModifiedById = c.Me.Id, CreatedOn = DateTime.Now, LastModified = DateTime.Now
			};
			s.Attachments.Add(a);
			Changed(s, b, k);
			return Ok(a.Id, 201);
		}
	}
}
