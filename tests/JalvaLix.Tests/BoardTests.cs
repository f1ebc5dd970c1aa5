/*
 * Each test drives the whole app through App and its Host. It signs in, taps, types and pulls
 * views by their id names, then asserts on the text that Screen renders or on the current
 * activity's type. The private helpers at the end walk the decor view tree depth first to find
 * views by type name and shown text. They lay the board container out at a fixed size and read the
 * board's zoom state out of its ZoomableView's saved bundle by reflection. Helpers that read views
 * do so inside Host.Ui. Two tests call BoardService, the boards list view model and
 * SectionedListAdapter directly, each against a user database deleted first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Domain.State;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Activities;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Views;
using TinyIoC;
using Xunit;

namespace JalvaLix.Tests
{
	/// <summary>Jobs 9–15: drawer, boards list, a board's lanes and cards, pan and zoom, collapse, move, WIP override.</summary>
	public class BoardTests
	{
		[Fact]
		public void Job9_TheDrawerOpensBoardViewAndSupportAndTheLastPageOpensNextTime()
		{
			// The first run ends on the board view. The keepData run below starts from what that
			// run left in FilesDir.
			using (var app = new App())
			{
				app.SignIn();
				app.Host.Menu("home");
				app.Host.Menu("Contact Support");
				// Contact Support opens an external intent, so the app stays on My Cards and the
				// drawer keeps that item checked.
				Assert.Equal("http://help.example/index.htm", app.Host.ExternalIntents.Last().Data.ToString());
				Assert.Contains("item \"My Cards\" checked", app.Screen);
				Assert.DoesNotContain("item \"Contact Support\" checked", app.Screen);
				app.Host.SetOnline(false);
				Assert.Contains("item \"Contact Support\" disabled", app.Screen);
				// Online is restored before My Boards, so the boards list and board below load as
				// usual.
				app.Host.SetOnline(true);
				app.Host.Menu("My Boards");
				app.Host.WaitUntil(() => app.Host.CurrentActivity is BoardsActivity);
				app.Host.Back();
				// Back from the boards list leaves BoardActivity as the current activity. That is
				// the page the next start reopens.
				Assert.IsType<BoardActivity>(app.Host.CurrentActivity);
			}
			// Board View, with no board chosen yet, opens the boards list.
			using (var app = new App(keepData: true))
			{
				app.Host.WaitUntil(() => app.Host.CurrentActivity is BoardsActivity);
			}
		}

		[Fact]
		public void Job10_TheBoardsListShowsRecentAndAllBoardsFiltersRefreshesAndClears()
		{
			using (var app = new App())
			{
				Open(app);
				app.Host.Tap("activityTitle");
				// Open picked row 2, Team Board, so Team Board now heads Recent Boards. Ops Board
				// follows in All Boards.
				Assert.Contains("[0] Recent Boards | ✕\n        [1] Team Board\n        [2] All Boards\n        [3] Ops Board | Operations", app.Screen);

				app.Host.Tap("autocomplete_searchbar_magnifier");
				app.Host.Type("autocomplete_searchbar_edittext", "OPS");
				// The filter ignores case. Team Board matches nothing, so the Recent Boards header
				// goes with it.
				Assert.Contains("ListView 2 rows\n        [0] All Boards\n        [1] Ops Board", app.Screen);
				app.Host.Type("autocomplete_searchbar_edittext", "");
				// The header button is the ✕ on Recent Boards; it empties that section.
				app.Host.Tap("BoardsFragment_HeaderButton");
				Assert.DoesNotContain("Recent Boards", app.Screen);
				app.Host.Pull("BoardsFragment_SwipeRefreshLayout");
				// With Recent Boards gone, the list is All Boards at row 0, Ops Board at row 1 and
				// Team Board at row 2.
				Assert.Contains("[2] Team Board", app.Screen);

				// The refresh goes to the server, which no longer answers.
				TinyIoCContainer.Current.Resolve<IApplicationSettings>().Protocol = "https";
				app.Host.Pull("BoardsFragment_SwipeRefreshLayout");
				Assert.Contains("toast \"An error occurred while retrieving the list of Boards.\"", app.Screen);
			}
		}

		[Fact]
		public void Job11_ABoardShowsLanesWipAndCardsOfflineAndReloadsUnauthorizedAndCardLinks()
		{
			using (var app = new App())
			{
				Open(app);
				var screen = app.Screen;
				Assert.Contains("LaneHeaderTitleTextView \"Doing\"", screen);
				// The Doing lane's WIP text is its card count over its limit; a move past the
				// limit shows "3/2" in Job15.
				Assert.Contains("LaneHeaderWipTextView \"2/2\"", screen);
				Assert.Contains("card_title_bar TextView \"Release notes\"", screen);
				Assert.Contains("card_external_id TextView \"TB-REL-7\"", screen);
				Assert.Equal(new[] { "Write the login page", "Payment flow" }, Cards(app, "To Do"));
				// A drop tile tapped with no card picked up opens AddCardActivity instead.
				app.Host.Tap(DropTile(app, "Done"));
				Assert.IsType<AddCardActivity>(app.Host.CurrentActivity);
				app.Host.Back();

				app.Host.SetOnline(false);
				Assert.Contains("offlineIndicatorTextView TextView \"You are offline\"", app.Screen);
			}
			// The board of the last run is loaded only on request.
			using (var app = new App(keepData: true))
			{
				// This start kept the last run's data, so the app waits on a Reload button instead
				// of loading the board.
				app.Host.WaitUntil(() => app.Screen.Contains("board_reloadButton ReloadButton \"Reload\""));
				app.Host.Tap("board_reloadButton");
				Board(app);
				Assert.Equal(new[] { "Fix the build" }, Cards(app, "Dev"));
				app.Host.Link("https://acme.service.example/boards/view/170");
				// Board 170 is refused for Ann, so a permission dialog shows instead of the board.
				Assert.Contains("You do not have the necessary permission to perform this action. Contact your administrator.", app.Screen);
				app.Host.DialogButton("OK");
				// A link naming both board 100 and card 121 goes straight to that card's details.
				app.Host.Link("https://acme.service.example/boards/view/100/121");
				app.Host.WaitUntil(() => app.Host.CurrentActivity is CardDetailsActivity);
				Assert.Contains("[0] TITLE | Fix the build", app.Screen);
			}
		}

		[Fact]
		public void Job12_AFingerPansAndZoomsTheBoardAndTapsTheCardUnderItAndTheZoomIsKeptWhenTheBoardReloadsButNotForAnotherBoard()
		{
			using (var app = new App())
			{
				Open(app);
				// Frame returns the board's laid-out width. At the fitted zoom, 720 / width is the
				// scale and PositionX is 0.
				var width = Frame(app);
				Assert.Equal(Z(720f / width, 0), Zoom(app));
				// Fitted to the width, a double tap shows the board at its size around the point; a drag moves it.
				app.Host.DoubleTap("board_container", 360, 200);
				// A double tap keeps the touched board point under the finger. For example, at
				// width 1440 the fitted scale is 0.5, so x 360 touches board x 720 = width / 2,
				// and at scale 1 PositionX becomes 360 − 720 = −360.
				Assert.Equal(Z(1, 360 - width / 2f), Zoom(app));
				app.Host.Touch("board_container", (500, 500), (400, 500), (300, 500));
				// Dragging from x 500 to x 300 shifts PositionX by −200, giving 160 − width / 2.
				Assert.Equal(Z(1, 160 - width / 2f), Zoom(app));
				app.Host.DoubleTap("board_container", 360, 200);
				Assert.Equal(Z(720f / width, 0), Zoom(app));
				// A double tap at the fitted zoom again leaves scale 1. At x 180 the touched board
				// point is 180 / (720 / width) = width / 4, so PositionX is 180 − width / 4.
				app.Host.DoubleTap("board_container", 180, 200);
				var zoomed = Zoom(app);
				Assert.Equal(Z(1, 180 - width / 4f), zoomed);

				app.Host.Tap("activityTitle");
				app.Host.Back();
				Frame(app);
				// Opening the boards list and coming back, and then a move's reload, keep the same
				// scale and position.
				Assert.Equal(zoomed, Zoom(app));
				Move(app, "Payment flow", DropTile(app, "Done"));
				Frame(app);
				Assert.Equal(zoomed, Zoom(app));

				// The finger at the card's place on the scaled board opens that card.
				app.Host.Touch("board_container", At(app, Id(app, "BoardCardView", "Fix the build")));
				app.Host.WaitUntil(() => app.Host.CurrentActivity is CardDetailsActivity);
				Assert.Contains("[0] TITLE | Fix the build", app.Screen);
				app.Host.Back();
				Board(app);

				// On the board fitted again, a finger held on a card picks it up; a tap on a lane's drop tile moves it there.
				Frame(app);
				// The board is zoomed at this point, so the double tap toggles it back to the
				// fitted scale.
				app.Host.DoubleTap("board_container", 360, 200);
				Assert.Equal(Z(720f / width, 0), Zoom(app));
				var (x, y) = At(app, Id(app, "BoardCardView", "Write the login page"));
				// A 700 ms hold counts as a long press and starts move mode.
				app.Host.Hold("board_container", x, y, 700);
				Assert.Contains("moveCard_moveText", app.Screen);
				app.Host.Touch("board_container", At(app, DropTile(app, "Done")));
				Board(app);
				Assert.Equal(new[] { "Payment flow", "Write the login page" }, Cards(app, "Done"));

				app.Host.Tap("activityTitle");
				// Row 3 is another board. It starts at the fitted scale, capped at 1 so a board
				// narrower than 720 is not enlarged.
				app.Host.Item("BoardsFragment_ListView", 3);
				Board(app);
				width = Frame(app);
				Assert.Equal(Z(Math.Min(1, 720f / width), 0), Zoom(app));
			}
		}

		[Fact]
		public void Job13_TheBacklogAndArchiveCollapseAndExpandAndTheArchiveLoadsItsCards()
		{
			using (var app = new App())
			{
				Open(app);
				// The collapsed Backlog shows its card count, 1, before it is expanded.
				Assert.Contains("CollapsedLaneCountView \"1\"", app.Screen);
				app.Host.Tap(Id(app, "CollapsedLaneView", "Backlog"));
				Assert.Equal(new[] { "Dark mode" }, Cards(app, "Backlog"));
				app.Host.Tap(Id(app, "LaneHeaderView", "Backlog"));
				Assert.Contains("CollapsedLaneTitleView \"Backlog\"", app.Screen);

				app.Host.Tap(Id(app, "CollapsedLaneView", "ARCHIVE"));
				// Expanded, the archive lane's title gains "(LAST 14 DAYS)" and shows the card it
				// loaded.
				Assert.Equal(new[] { "Old spike" }, Cards(app, "ARCHIVE (LAST 14 DAYS)"));
				app.Host.Tap(Id(app, "LaneHeaderView", "ARCHIVE (LAST 14 DAYS)"));
				Assert.Contains("CollapsedLaneTitleView \"ARCHIVE\"", app.Screen);
			}
		}

		[Fact]
		public void Job14_ACardMovesToALaneOrCardOrFromItsLaneRowAndAReaderCannotMoveOne()
		{
			using (var app = new App())
			{
				Open(app);
				app.Host.LongTap(Id(app, "BoardCardView", "Payment flow"));
				Assert.Contains("moveCard_moveText TextView \"To move this card, tap a card, lane, lane header, or the drop card icon", app.Screen);
				app.Host.Tap("moveCard_cancelPanel");
				Assert.DoesNotContain("moveCard_moveText", app.Screen);

				Move(app, "Payment flow", In(app, "Done", "LaneBodyView"));
				// A card dropped on a card in another lane lands just before it, so Release notes
				// comes ahead of Fix the build in Dev.
				Move(app, "Release notes", Id(app, "BoardCardView", "Fix the build"));
				Assert.Equal(new[] { "Release notes", "Fix the build" }, Cards(app, "Dev"));

				app.Host.Tap(Id(app, "BoardCardView", "Write the login page"));
				// Row 2 of the card's properties is its lane, so the move is made from the details
				// editor.
				app.Host.Item("CardProperties_List", 2);
				app.Host.Item("LaneSelectListView", 3);
				app.Host.Menu("saveCancelMenuDone");
				app.Host.Back();
				Board(app);

				// The board as the server now has it.
				app.Host.Tap("activityTitle");
				app.Host.Item("BoardsFragment_ListView", 4);
				Board(app);
				Assert.Equal(new[] { "Payment flow", "Write the login page" }, Cards(app, "Done"));
				Assert.Equal(new[] { "Release notes", "Fix the build" }, Cards(app, "Dev"));

				app.Host.SetOnline(false);
				app.Host.LongTap(Id(app, "BoardCardView", "Fix the build"));
				// Offline, a long tap does not enter move mode.
				Assert.DoesNotContain("moveCard_moveText", app.Screen);
			}
			// A fresh App deletes the last run's data before Bob signs in.
			using (var app = new App())
			{
				// Row 1 is Ops Board, where Bob's card cannot be picked up.
				Open(app, 1, "bob@acme.example");
				app.Host.LongTap(Id(app, "BoardCardView", "Renew certificates"));
				Assert.DoesNotContain("moveCard_moveText", app.Screen);
			}
		}

		[Fact]
		public void Job15_AMovePastTheWipLimitNeedsAReasonAndCancellingPutsTheCardBack()
		{
			using (var app = new App())
			{
				Open(app);
				Move(app, "Write the login page", DropTile(app, "Review"));
				Assert.IsType<WipOverrideActivity>(app.Host.CurrentActivity);
				// Back from the WIP override screen cancels the move, and both lanes keep their
				// cards.
				app.Host.Back();
				Assert.Equal(new[] { "Write the login page", "Payment flow" }, Cards(app, "To Do"));
				Assert.Equal(new[] { "Release notes" }, Cards(app, "Review"));

				Move(app, "Payment flow", DropTile(app, "Dev"));
				app.Host.Type("editText", "   ");
				// A reason of spaces only keeps the Save menu item hidden.
				Assert.DoesNotContain("\"Save\"", app.Screen);
				app.Host.Type("editText", "Outage #4411 & hotfix");
				app.Host.Menu("Save");
				Board(app);
				// The server logs the override reason together with the card and lane it applied
				// to.
				Assert.Contains("WIP override moving card 123 to Dev: Outage #4411 & hotfix", app.ServerLog);
				Assert.Equal(new[] { "Fix the build", "Payment flow" }, Cards(app, "Dev"));
				// Dev now holds 3 cards over its limit of 2.
				Assert.Contains("LaneHeaderWipTextView \"3/2\"", app.Screen);

				app.Host.Tap("activityTitle");
				app.Host.Item("BoardsFragment_ListView", 4);
				Board(app);
				// Reopening the board from the list shows that the server kept the move.
				Assert.Equal(new[] { "Fix the build", "Payment flow" }, Cards(app, "Dev"));
			}
		}

		[Fact]
		public async Task AfterAMoveTheCacheRenumbersTheLanesTheCardLeftAndEntered()
		{
			// The user's database file is deleted first, so the cache starts empty for user 4343.
			Fake.CoreServices();
			var context = new ActionContext(new UserContext(null, new User { Id = 4343, DateFormat = "MM/dd/yyyy" }) { SessionState = new SessionState() });
			File.Delete(RepositoryBase.GetUserDbPath(4343));
			var repository = new CardRepository();
			var service = new BoardService(null, new BoardRepository(), repository, Fake.Of<IReachabilityManager>(), new SessionStateManager(Fake.Of<IApplicationSettings>()));
			// Index is i % 4, so lane 1 holds 10@0 11@1 12@2 13@3 and lane 2 holds 20@0 21@1 (i =
			// 4 and 5).
			var cards = new[] { (10, 1), (11, 1), (12, 1), (13, 1), (20, 2), (21, 2) }.Select((c, i) => new Card { Id = c.Item1, LaneId = c.Item2, Index = i % 4, BoardId = 1 }).ToList();
			var board = new Board { Id = 1, Lanes = new List<Lane> { new Lane { Id = 1 }, new Lane { Id = 2, Title = "B" }, new Lane { Id = 3 } }, Archive = new List<Lane>() };
			board.AddCards(cards);
			// Move updates the cache for one move and adds the same Card objects to the board
			// again. It then prints each lane as id@index, with lanes separated by " | ".
			async Task<string> Move(long card, long from, long to, int position)
			{
				await service.UpdateCacheAfterCardMove(new MoveCardState(card, from, to, 0, position), board, context);
				board.AddCards(cards);
				return string.Join(" | ", board.Lanes.Select(l => string.Join(" ", l.Cards.Select(c => c.Id + "@" + c.Index))));
			}

			// Card 11 moves into lane 2 at position 1. Lane 1 closes up to 0..2 and lane 2
			// renumbers to 20@0 11@1 21@2. Lane 3 is still empty, so the string ends in " | ".
			Assert.Equal("10@0 12@1 13@2 | 20@0 11@1 21@2 | ", await Move(11, 1, 2, 1));
			var saved = await repository.GetAsync(11, context);
			// The moved card is saved with its new lane's id and title. Card 21, pushed down, is
			// saved at index 2.
			Assert.Equal((2L, "B", 1, 2), (saved.LaneId, saved.LaneTitle, saved.Index, (await repository.GetAsync(21, context)).Index));
			// Position 5 is past the end of the empty lane 3, so card 20 lands at index 0 there.
			Assert.Equal("10@0 12@1 13@2 | 11@0 21@1 | 20@0", await Move(20, 2, 3, 5));
			// Within a lane a card dropped on a later card lands before it, on an earlier one takes its place, at the end after the last.
			Assert.Equal("12@0 10@1 13@2 | 11@0 21@1 | 20@0", await Move(10, 1, 1, 2));
			Assert.Equal("13@0 12@1 10@2 | 11@0 21@1 | 20@0", await Move(13, 1, 1, 0));
			// int.MaxValue puts card 13 after the last card, 10.
			Assert.Equal("12@0 10@1 13@2 | 11@0 21@1 | 20@0", await Move(13, 1, 1, int.MaxValue));
		}

		[Fact]
		public async Task TheBoardsListKeepsTheLastViewedBoardsAndFiltersBothSectionsByTitle()
		{
			var settings = Fake.CoreServices();
			var user = new User { Id = 4444 };
			var context = new ActionContext(new UserContext(null, user) { SessionState = new SessionState() });
			File.Delete(RepositoryBase.GetUserDbPath(4444));
			var boards = new BoardLiteRepository();
			var c = TinyIoCContainer.Current;
			// RecentBoardSize 2 caps Recent Boards at two entries.
			c.Register<IApplicationSettings>(Fake.Of<IApplicationSettings>(("RecentBoardSize", 2)));
			c.Register<IReachabilityManager>(Fake.Of<IReachabilityManager>());
			c.Register<ISessionStateManager>(new SessionStateManager(settings));
			c.Register<IBoardsLiteService>(new BoardsLiteService(null, boards, new SecurityService(null), c.Resolve<ISessionStateManager>(), c.Resolve<IReachabilityManager>(), settings));
			var day = new DateTime(2025, 1, 1);
			// Board 5 is the one viewed last but has a reader role. Board 4 has no LastViewedUtc.
			await boards.SaveAsync(new List<BoardLite> {
				new BoardLite { Id = 1, Title = "Ops", BoardRole = RoleType.BoardUser, LastViewedUtc = day },
				new BoardLite { Id = 2, Title = "Team", BoardRole = RoleType.BoardManager, LastViewedUtc = day.AddDays(2) },
				new BoardLite { Id = 3, Title = "Design", BoardRole = RoleType.BoardUser, LastViewedUtc = day.AddDays(1) },
				new BoardLite { Id = 4, Title = "Archive team", BoardRole = RoleType.BoardUser },
				new BoardLite { Id = 5, Title = "Read only", BoardRole = RoleType.BoardReader, LastViewedUtc = day.AddDays(3) } }, context);
			// The add-card list loads as the boards list does, less the boards a reader cannot add to.
			var model = new AddCardBoardsViewModel(context.UserContext);
			await model.LoadBoards();
			// Recent boards are ordered by last view, newest first, and the reader's board is left
			// out. That makes Team, then Design, with Ops cut by the limit of 2.
			Assert.Equal(new[] { "Team", "Design" }, model.RecentBoards.Select(b => b.Title));
			// All boards are sorted by title and leave out the reader's board.
			Assert.Equal(new[] { "Archive team", "Design", "Ops", "Team" }, model.BoardLiteViewModels.Select(b => b.Title));

			var adapter = new SectionedListAdapter<ISectionedListItem>(null, (view, parent, item) => view);
			adapter.AddSection(new GroupHeaderItem(Strings.RecentBoards), model.RecentBoards.Cast<ISectionedListItem>().ToList());
			adapter.AddSection(new GroupHeaderItem(Strings.AllBoards), model.BoardLiteViewModels.Cast<ISectionedListItem>().ToList());
			string Rows(string filter)
			{
				adapter.Filter.InvokeFilter(new Java.Lang.String(filter));
				// Rows filters the adapter and joins each row's title, marking section headers
				// (view type 0) with ":".
				return string.Join(", ", Enumerable.Range(0, adapter.Count).Select(i => adapter[i].HeaderTitle + (adapter.GetItemViewType(i) == 0 ? ":" : "")));
			}
			// The filter ignores case, and a section keeps its header only while it has a matching
			// row.
			Assert.Equal("Recent Boards:, Team, All Boards:, Archive team, Team", Rows("TEAM"));
			Assert.Equal("All Boards:, Ops", Rows("op"));
			// With no match in either section, no header remains either.
			Assert.Equal("", Rows("x"));
			// An empty filter restores every row: 2 headers, 2 recent boards and 4 boards.
			Assert.Equal(8, Rows("").Split(", ").Length);
		}

		// Signs in and opens a board (row 1 Ops Board, 2 Team Board) from the drawer's boards list.
		static void Open(App app, int row = 2, string email = "ann@acme.example")
		{
			// App.SignIn ends on My Cards, so the drawer is opened from there.
			app.SignIn(email: email);
			app.Host.Menu("home");
			app.Host.Menu("My Boards");
			app.Host.WaitUntil(() => app.Host.CurrentActivity is BoardsActivity);
			app.Host.Item("BoardsFragment_ListView", row);
			Board(app);
		}

		// Waits for the board's lanes; touches are taken 250 ms after a load ends.
		static void Board(App app)
		{
			app.Host.WaitUntil(() => app.Host.CurrentActivity is BoardActivity && Views(app.Host.CurrentActivity.Window.DecorView).Any(v => v is BoardView));
			app.Host.Idle();
			// The sleep outlasts the 250 ms before touches are taken.
			Thread.Sleep(300);
		}

		static void Move(App app, string card, int destination)
		{
			app.Host.LongTap(Id(app, "BoardCardView", card));
			app.Host.Tap(destination);
			// A move past a WIP limit opens WipOverrideActivity instead, and then there is no
			// board to wait for.
			if (app.Host.CurrentActivity is BoardActivity)
				Board(app);
		}

		/// <summary>
		/// Views lists the view before its children, recursively, so the root itself is included.
		/// </summary>
		static IEnumerable<View> Views(View view) =>
			new[] { view }.Concat(view is ViewGroup g ? Enumerable.Range(0, g.ChildCount).SelectMany(i => Views(g.GetChildAt(i))) : Enumerable.Empty<View>());

		static bool Holds(View view, string text) => Views(view).OfType<TextView>().Any(t => t.Text == text);

		// The innermost view of this type that shows the text.
		static View Find(App app, string type, string text) =>
			Views(app.Host.CurrentActivity.Window.DecorView).Last(v => v.GetType().Name.StartsWith(type) && Holds(v, text));

		/// <summary>
		/// The view lookup runs inside Host.Ui, and only the int id leaves it.
		/// </summary>
		static int Id(App app, string type, string text) => app.Host.Ui(() => Find(app, type, text).Id);

		// The id of the lane's body or the add/drop tile at its end.
		static int In(App app, string lane, string type) => app.Host.Ui(() => Views(Find(app, "LaneView", lane)).Last(v => v.GetType().Name.StartsWith(type)).Id);

		static int DropTile(App app, string lane) => In(app, lane, "BoardAddCardView");

		static string[] Cards(App app, string lane) => app.Host.Ui(() =>
			Views(Find(app, "LaneView", lane)).Where(v => v.Id == JalvaLix.Droid.Resource.Id.card_title_bar).Select(v => ((TextView)v).Text).ToArray());

		// Lays the board's container out at 720 x 1000 pixels, the part of the screen a phone leaves it; returns the board's width.
		static int Frame(App app) => app.Host.Ui(() =>
		{
			// Exact 720 × 1000 specs make the layout independent of the host's screen. The
			// BoardView inside may still be wider than 720.
			var container = app.Host.CurrentActivity.Window.DecorView.FindViewById(app.Host.Id("board_container"));
			container.Measure(View.MeasureSpec.MakeMeasureSpec(720, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(1000, MeasureSpecMode.Exactly));
			container.Layout(0, 0, 720, 1000);
			return Views(container).OfType<BoardView>().Single().Width;
		});

		// The board's scale and horizontal position, as its ZoomableView keeps them.
		static (float, float) Zoom(App app) => Z(State(app, "Scale"), State(app, "PositionX"));

		static float State(App app, string name)
		{
			// The ZoomableView's saved bundle holds its state under "viewState". Its Scale,
			// PositionX and PositionY are read by reflection.
			var state = app.Host.Ui(() => Views(app.Host.CurrentActivity.Window.DecorView).OfType<ZoomableView>().Single().SaveBundle().GetSerializable("viewState"));
			return (float)state.GetType().GetProperty(name).GetValue(state);
		}

		// The middle of the board's view with the id, in the board container's pixels at the board's zoom.
		static (float X, float Y) At(App app, int id)
		{
			var (x, y) = app.Host.Ui(() =>
			{
				var view = app.Host.CurrentActivity.Window.DecorView.FindViewById(id);
				var at = (X: view.Width / 2f, Y: view.Height / 2f);
				// The view's Left and Top are added up through each parent until BoardView, giving
				// the view's centre in unscaled board pixels.
				for (var v = view; !(v is BoardView); v = (View)v.Parent)
					at = (at.X + v.Left, at.Y + v.Top);
				return at;
			});
			var scale = State(app, "Scale");
			// For example, a centre at board x 100 with Scale 0.5 and PositionX −20 gives
			// container x 100 × 0.5 − 20 = 30.
			return (x * scale + State(app, "PositionX"), y * scale + State(app, "PositionY"));
		}

		/// <summary>
		/// The scale is rounded to 3 decimals and x to 1, so float results from layout compare
		/// equal in asserts.
		/// </summary>
		static (float, float) Z(float scale, float x) => ((float)Math.Round(scale, 3), (float)Math.Round(x, 1));
	}
}
