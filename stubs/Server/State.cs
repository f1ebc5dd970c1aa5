// Stand-in for the board server: its in-memory state (organisations, users, boards, lanes, cards,
// comments, attachments, tokens), loaded from seed.json, and the lane rules (positions, WIP).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace JalvaLix.Server
{
	public enum Role { None, BoardReader, BoardUser, BoardManager, BoardAdministrator, BoardCreator }
	public enum Priority { Low, Normal, High, Critical }
	public enum LaneClass { Active, Backlog, Archive }
	public enum Orientation { Vertical, Horizontal }

	public class OrgRec { public string HostName, Title, Text; }

	public class UserRec
	{
		public long Id;
		public bool Administrator;
		public string Org, Username, FullName, EmailAddress, Password, DateFormat, TimeZone;
	}

	public class CardTypeRec
	{
		public long Id;
		public string Name, ColorHex, IconPath = State.Blank;
		public bool IsDefault, IsCardType, IsTaskType, IsDefaultTaskType;
	}

	public class ClassOfServiceRec
	{
		public long Id;
		public string Title, Policy, IconPath = State.Blank, ColorHex;
	}

	public class LaneRec
	{
		public long Id, ParentLaneId;
		public int Index, CardLimit, Type = 99;
		public short Width = 1;
		public string Title, Description;
		public LaneClass ClassType;
		public Orientation Orientation;
		public bool IsDefaultDropLane;
		[JsonIgnore] public List<LaneRec> Owner;
		[JsonIgnore] public long? TaskBoardId;
	}

	public class BoardRec
	{
		public long Id;
		public int Version = 1, MaxFileSize, ArchiveCardDays;
		public string Org, Title, Description, CardColorField = "CardType", Prefix, CustomIconFieldLabel, DisallowedFileExtensions, AvailableTags;
		public bool ClassOfServiceEnabled, IsCardIdEnabled, IsHeaderEnabled, IsHyperlinkEnabled, AllowMultiUserAssignments, BaseWipOnCardSize, AllowAttachments;
		public bool AllowComments = true, AllowUsersToDeleteCards = true, EnableTaskBoards = true, EnableDrillThroughBoards;
		public Dictionary<long, Role> Users = new Dictionary<long, Role>();
		public List<CardTypeRec> CardTypes = new List<CardTypeRec>();
		public List<ClassOfServiceRec> ClassesOfService = new List<ClassOfServiceRec>();
		public List<LaneRec> Lanes = new List<LaneRec>();
	}

	public class TaskBoardRec
	{
		public long Id, BoardId, ParentCardId;
		public int Version = 1;
		public List<LaneRec> Lanes = new List<LaneRec>();
	}

	public class CardRec
	{
		public long Id, BoardId, LaneId, TypeId;
		public long? ClassOfServiceId, ParentTaskboardId, CurrentTaskBoardId;
		public int Index, Size, Version = 1;
		public string Title, Description, BlockReason, Tags, ExternalCardID, ExternalSystemName, ExternalSystemUrl, SystemType;
		public Priority Priority = Priority.Normal;
		public bool IsBlocked;
		public DateOnly? StartDate, DueDate, DateArchived, ActualStart, ActualFinish;
		public List<long> AssignedUserIds = new List<long>(), ParentCardIds = new List<long>();
	}

	public class CommentRec
	{
		public long Id, CardId, PostedById;
		public string Text;
		public DateTime PostDate;
	}

	public class AttachmentRec
	{
		public long Id, CardId, CreatedById, LastModifiedById;
		public string FileName, Description, ContentType;
		public byte[] Bytes;
		public DateTime CreatedOn, LastModified;
	}

	public class SubscriptionRec { public long Id, UserId, CardId; }

	public class DeviceTokenRec
	{
		public string Token, Org, Name, AppName, Device, OS;
		public long UserId;
		public bool Final;
	}

	public class RegistrationRec { public string Id, Platform, Channel; public long UserId; }

	public class State
	{
		public const string Blank = "../../Content/Images/Icons/Library/blank.gif";

		public List<OrgRec> Orgs = new List<OrgRec>();
		public List<UserRec> Users = new List<UserRec>();
		public List<BoardRec> Boards = new List<BoardRec>();
		public List<TaskBoardRec> TaskBoards = new List<TaskBoardRec>();
		public List<CardRec> Cards = new List<CardRec>();
		public List<CommentRec> Comments = new List<CommentRec>();
		public List<AttachmentRec> Attachments = new List<AttachmentRec>();
		public List<SubscriptionRec> Subscriptions = new List<SubscriptionRec>();
		public List<DeviceTokenRec> DeviceTokens = new List<DeviceTokenRec>();
		public Dictionary<string, RegistrationRec> Registrations = new Dictionary<string, RegistrationRec>();
		[JsonIgnore] public ILogger Log;
		readonly Dictionary<long, LaneRec> lanes = new Dictionary<long, LaneRec>();
		long seq;

		public static State Load(string path, ILogger log)
		{
			var s = JsonSerializer.Deserialize<State>(File.ReadAllText(path), BoardServer.Json);
			s.Log = log;
			s.Boards.ForEach(b => s.AddLanes(b.Lanes, null));
			s.TaskBoards.ForEach(t => s.AddLanes(t.Lanes, t.Id));
			s.seq = new[] { s.Users.Select(x => x.Id), s.Boards.Select(x => x.Id), s.lanes.Keys, s.TaskBoards.Select(x => x.Id), s.Cards.Select(x => x.Id),
				s.Comments.Select(x => x.Id), s.Attachments.Select(x => x.Id), s.Subscriptions.Select(x => x.Id),
				s.Boards.SelectMany(b => b.CardTypes.Select(x => x.Id).Concat(b.ClassesOfService.Select(x => x.Id))) }.SelectMany(x => x).DefaultIfEmpty().Max();
			s.Subscriptions.Where(x => x.Id == 0).ToList().ForEach(x => x.Id = s.NextId());
			return s;
		}

		void AddLanes(List<LaneRec> owner, long? taskBoardId)
		{
			foreach (var l in owner)
			{
				l.Owner = owner;
				l.TaskBoardId = taskBoardId;
				lanes[l.Id] = l;
			}
		}

		public long NextId() => ++seq;

		public LaneRec Lane(long id) => lanes.TryGetValue(id, out var l) ? l : null;

		public UserRec User(long id) => Users.Find(u => u.Id == id);

		public IEnumerable<CardRec> CardsIn(long laneId) => Cards.Where(k => k.LaneId == laneId).OrderBy(k => k.Index);

		public IEnumerable<LaneRec> Children(LaneRec l) => l.Owner.Where(x => x.ParentLaneId == l.Id && x.Id != l.Id).OrderBy(x => x.Index);

		/// <summary>The lanes of one class in tree order: each lane followed by its children.</summary>
		public IEnumerable<LaneRec> Tree(List<LaneRec> owner, LaneClass cls, long parent = 0) =>
			owner.Where(l => l.ClassType == cls && l.ParentLaneId == parent).OrderBy(l => l.Index).SelectMany(l => new[] { l }.Concat(Tree(owner, cls, l.Id)));

		/// <summary>The cards connected to a card: those that name it as their parent.</summary>
		public List<CardRec> Connected(CardRec k) => Cards.Where(x => x.ParentCardIds.Contains(k.Id)).ToList();

		public bool IsArchived(CardRec k) => Lane(k.LaneId)?.ClassType == LaneClass.Archive;

		bool InSubtree(LaneRec a, long laneId)
		{
			for (var l = Lane(laneId); l != null; l = l.ParentLaneId == 0 ? null : Lane(l.ParentLaneId))
				if (l.Id == a.Id)
					return true;
			return false;
		}

		int Wip(LaneRec a, bool bySize)
		{
			var own = CardsIn(a.Id).ToList();
			return own.Count > 0 ? own.Sum(k => bySize ? Math.Max(k.Size, 1) : 1) : Children(a).Sum(c => Wip(c, bySize));
		}

		/// <summary>
		/// The first lane, from the target up its parents, whose WIP limit the card would break, or
		/// null. A lane that already holds the card's current lane in its subtree is not checked.
		/// </summary>
		public LaneRec WipViolation(long fromLaneId, int size, LaneRec target, bool bySize)
		{
			for (var a = target; a != null; a = a.ParentLaneId == 0 ? null : Lane(a.ParentLaneId))
			{
				if (a.CardLimit <= 0 || (fromLaneId != 0 && InSubtree(a, fromLaneId)))
					continue;
				if (Wip(a, bySize) + (bySize ? Math.Max(size, 1) : 1) > a.CardLimit)
					return a;
			}
			return null;
		}

		public static string WipText(LaneRec l) =>
			$"Performing this action will cause the {l.Title} lane to exceed its WIP (Work In Process) limit. You must specify a reason for performing this override.";

		/// <summary>
		/// Puts the card at index `at` (clamped) of the lane, and renumbers both lanes from 0. A card's actual start is the day
		/// it first enters a started lane (type 2), its actual finish the day it enters a finished one (type 3).
		/// </summary>
		public void Place(CardRec k, long laneId, int at)
		{
			var from = k.LaneId;
			var list = CardsIn(laneId).Where(x => x != k).ToList();
			list.Insert(Math.Clamp(at, 0, list.Count), k);
			k.LaneId = laneId;
			for (int i = 0; i < list.Count; i++)
				list[i].Index = i;
			if (from != laneId)
				Reindex(from);
			k.DateArchived = IsArchived(k) ? k.DateArchived ?? DateOnly.FromDateTime(DateTime.Now) : null;
			var type = Lane(laneId)?.Type;
			if (type == 2)
				k.ActualStart ??= DateOnly.FromDateTime(DateTime.Now);
			k.ActualFinish = type == 3 ? k.ActualFinish ?? DateOnly.FromDateTime(DateTime.Now) : null;
		}

		public void Reindex(long laneId)
		{
			int i = 0;
			foreach (var x in CardsIn(laneId).ToList())
				x.Index = i++;
		}

		public TaskBoardRec NewTaskBoard(CardRec parent)
		{
			var tb = new TaskBoardRec { Id = NextId(), BoardId = parent.BoardId, ParentCardId = parent.Id };
			tb.Lanes.Add(new LaneRec { Id = NextId(), Title = "Todo", Index = 0, Type = 1 });
			tb.Lanes.Add(new LaneRec { Id = NextId(), Title = "Doing", Index = 1, Type = 2 });
			tb.Lanes.Add(new LaneRec { Id = NextId(), Title = "Done", Index = 2, Type = 3 });
			AddLanes(tb.Lanes, tb.Id);
			TaskBoards.Add(tb);
			parent.CurrentTaskBoardId = tb.Id;
			return tb;
		}

		/// <summary>Task totals of a task board: cards, size (each at least 1), and those done.</summary>
		public (int Count, int Size, int DoneCount, int DoneSize, int Percent) Totals(TaskBoardRec tb)
		{
			var ids = tb.Lanes.Select(l => l.Id).ToHashSet();
			var done = tb.Lanes.Where(l => l.Type == 3).Select(l => l.Id).ToHashSet();
			var cards = Cards.Where(k => ids.Contains(k.LaneId)).ToList();
			int size = cards.Sum(k => Math.Max(k.Size, 1)), doneSize = cards.Where(k => done.Contains(k.LaneId)).Sum(k => Math.Max(k.Size, 1));
			return (cards.Count, size, cards.Count(k => done.Contains(k.LaneId)), doneSize, size > 0 ? doneSize * 100 / size : 0);
		}

		/// <summary>Removes the card with its comments, attachments, subscriptions and task board.</summary>
		public void Delete(CardRec k)
		{
			var tb = TaskBoards.Find(t => t.ParentCardId == k.Id);
			if (tb != null)
			{
				var ids = tb.Lanes.Select(l => l.Id).ToHashSet();
				Cards.Where(x => ids.Contains(x.LaneId)).ToList().ForEach(Delete);
				tb.Lanes.ForEach(l => lanes.Remove(l.Id));
				TaskBoards.Remove(tb);
			}
			Cards.Remove(k);
			Comments.RemoveAll(x => x.CardId == k.Id);
			Attachments.RemoveAll(x => x.CardId == k.Id);
			Subscriptions.RemoveAll(x => x.CardId == k.Id);
			Reindex(k.LaneId);
		}

		public SubscriptionRec Subscribe(long userId, long cardId)
		{
			var s = Subscriptions.Find(x => x.UserId == userId && x.CardId == cardId);
			if (s == null)
				Subscriptions.Add(s = new SubscriptionRec { Id = NextId(), UserId = userId, CardId = cardId });
			return s;
		}
	}
}
