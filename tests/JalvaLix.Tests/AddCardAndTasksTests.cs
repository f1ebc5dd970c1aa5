/*
 * Drives the app through its host (sign in, menus, list items, tabs, typing, waits) and checks the
 * text dump of the current screen for adding cards, task boards, paging My Cards and card
 * connections. Three tests call core code directly instead: the assigned-cards state over a user
 * database file, a card's conversion to a task, and the connections view model, built after fakes
 * are registered on the shared TinyIoCContainer.Current. Every UI test signs in before it
 * navigates, and it waits on a condition wherever the next screen may come late.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Maps;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Activities;
using TinyIoC;
using Xunit;

namespace JalvaLix.Tests
{
	/// <summary>Jobs 25, 26, 32–35: add a card from a lane or from My Cards, task boards and tasks, My Cards, card connections.</summary>
	public class AddCardAndTasksTests
	{
		/// <summary>Signs in and opens a board from the drawer's board list (1 Ops Board, 2 Team Board).</summary>
		static App OnBoard(int board)
		{
			var app = new App();
			app.SignIn();
			app.Host.Menu("home");
			app.Host.Menu("My Boards");
			app.Host.Item("BoardsFragment_ListView", board);
			// Waiting for a card view as well as the activity means the cards are drawn before the
			// caller acts.
			app.Host.WaitUntil(() => app.Host.CurrentActivity is BoardActivity && app.Screen.Contains("BoardCardView"));
			return app;
		}

		/// <summary>
		/// Taps the first view of a type on the board after a text, by the generated id the screen shows, once the board
		/// takes touches: it ignores them for 250 ms after loading.
		/// </summary>
		static void TapBoard(App app, string type, string after = "")
		{
			// 300 ms clears the board's 250 ms window with a margin, and it is paid on every call.
			Thread.Sleep(300);
			var screen = app.Screen;
			// The empty default makes IndexOf return 0, so the whole screen is searched, while a
			// given text limits the search to the views after it. The group keeps the # and
			// digits, e.g. "#14 BoardCardView" taps "#14". If the text is not on screen, IndexOf
			// gives -1 and Substring throws.
			app.Host.Tap(Regex.Match(screen.Substring(screen.IndexOf(after)), @"(#\d+) " + type).Groups[1].Value);
		}

		static void AddCard(App app, string title)
		{
			// Opens row 0 of the property list, types the title into the editor, confirms with
			// Done and submits with menu_addcard. Callers wait for the result screen themselves.
			app.Host.Item("CardProperties_List", 0);
			app.Host.Type("CardTitleEditText", title);
			app.Host.Menu("saveCancelMenuDone");
			app.Host.Menu("menu_addcard");
		}

		[Fact]
		public void Job25_ACardAddedFromALaneAppearsInThatLane()
		{
			using (var app = OnBoard(2))
			{
				TapBoard(app, "BoardAddCardView");
				Assert.Contains("[2] LANE | To Do", app.Screen);
				// Submitting before a title is typed must keep the form open and show the
				// required-field toast.
				app.Host.Menu("menu_addcard");
				Assert.Contains("toast \"Card title is a required field.\"", app.Screen);

				AddCard(app, "Lane card");
				app.Host.WaitUntil(() => app.Host.CurrentActivity is BoardActivity && app.Screen.Contains("Lane card"));
				var screen = app.Screen;
				// InRange puts the new title between the To Do and Doing lane titles in the dump,
				// which means it was drawn in To Do.
				Assert.InRange(screen.IndexOf("\"Lane card\""), screen.IndexOf("\"To Do\""), screen.IndexOf("\"Doing\""));
				// The board takes taps again. Dev is in Doing, at its WIP limit: a reason is asked for.
				TapBoard(app, "BoardAddCardView", "\"Dev\"");
				AddCard(app, "Over");
				Assert.Contains("editText EditText hint \"Enter a WIP override comment to continue\"", app.Screen);
			}
		}

		[Fact]
		public void Job26_ACardAddedFromMyCardsAppearsInAssigned()
		{
			using (var app = new App())
			{
				app.SignIn();
				// Backing out of the first add must leave the My Cards list in place with its
				// existing card.
				app.Host.Menu("add_card");
				app.Host.Back();
				Assert.Contains("Write the login page", app.Screen);

				app.Host.Menu("add_card");
				app.Host.Item("BoardsFragment_ListView", 2);
				// Each Done returns to the form, which takes the next property.
				foreach (var (row, text) in new[] { (9, "5"), (10, "ui,web") })
				{
					app.Host.Item("CardProperties_List", row);
					app.Host.Type("CardTitleEditText", text);
					Assert.Contains("menu saveCancelMenuDone \"Done\"", app.Screen);
					app.Host.Menu("saveCancelMenuDone");
				}
				Assert.Contains("[10] TAGS | ui,web", app.Screen);
				AddCard(app, "Mine");
				// Row 9's value 5 must show beside the new title once the list is back.
				app.Host.WaitUntil(() => app.Host.CurrentActivity is MyCardsActivity && app.Screen.Contains("Mine | 5"));
				Assert.Contains("ASSIGNED", app.Screen);
			}
		}

		/// <summary>Signs in and opens the task board of "Payment flow" (tasks: Design the form to do, Pick a provider done).</summary>
		static App OnTasks()
		{
			var app = new App();
			app.SignIn();
			app.Host.Item("cardsList", 2);
			// Tab icon 3 of the opened card leads to its task board, and the wait includes a task
			// title so the lanes are loaded.
			app.Host.Tap("tab_icon", 3);
			app.Host.WaitUntil(() => app.Host.CurrentActivity is TasksActivity && app.Screen.Contains("Design the form"));
			return app;
		}

		[Fact]
		public void Job32_TheTaskBoardShowsEachLanesTasksAndOpensThem()
		{
			using (var app = OnTasks())
			{
				// Lane tab 2 holds only the done task, so the to-do task must be absent.
				app.Host.Tap("tab_text", 2);
				Assert.Contains("[0] Pick a provider", app.Screen);
				Assert.DoesNotContain("Design the form", app.Screen);
				app.Host.Item("cardsList", 0);
				Assert.Contains("TITLE | Pick a provider", app.Screen);
				// Back from a task's details lands on the task board, not further out.
				app.Host.Back();
				Assert.IsType<TasksActivity>(app.Host.CurrentActivity);
				app.Host.Tap("tab_text", 0);
				app.Host.Item("cardsList", 0);
				Assert.Contains("TITLE | Design the form", app.Screen);
			}
		}

		[Fact]
		public void Job33_AnAddedTaskAppearsOnItsLaneAndThePartsCountGrows()
		{
			using (var app = OnTasks())
			{
				app.Host.Tap("tab_text", 1);
				app.Host.Menu("add_task");
				// Adding from lane tab 1 preselects that lane, Doing, as row 2 of the form.
				Assert.Contains("[2] LANE | Doing", app.Screen);
				AddCard(app, "Test it");
				app.Host.WaitUntil(() => app.Host.CurrentActivity is TasksActivity && app.Screen.Contains("[0] Test it"));
				app.Host.Back();
				// The badge counts 3: the two starting tasks and the new one.
				Assert.Contains("badge_tab_count TextView \"3\"", app.Screen);
			}
		}

		[Fact]
		public void Job34_MyCardsPagesThroughAssignedAndSubscribedCards()
		{
			using (var app = new App())
			{
				// 23 more cards for Ann: 27 assigned and 25 subscribed, pages of 24.
				using (var http = new HttpClient())
				{
					http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("ann@acme.example:pass")));
					// Each post is finished through .Result and checked with
					// EnsureSuccessStatusCode, so all 23 cards exist before sign-in loads the
					// first page.
					for (int i = 0; i < 23; i++)
						http.PostAsync("http://acme.service.example/API/Board/100/AddCardLite",
							new StringContent("{\"Title\":\"Extra " + i + "\",\"LaneId\":115,\"AssignedUserIds\":[1]}", Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
				}
				app.SignIn();
				// Worked through: 27 assigned cards give a first page of 24, scrolling adds the
				// second page's 3 for 27, and a pull to refresh goes back to the first page alone.
				Assert.Contains("cardsList GridView 24 rows", app.Screen);
				app.Host.Scroll("cardsList");
				Assert.Contains("cardsList GridView 27 rows", app.Screen);
				app.Host.Pull("swipe_container");
				Assert.Contains("cardsList GridView 24 rows", app.Screen);

				app.Host.Tap("tab_text", 1);
				Assert.Contains("cardsList GridView 24 rows", app.Screen);
				app.Host.Scroll("cardsList");
				Assert.Contains("cardsList GridView 25 rows", app.Screen);
				app.Host.Item("cardsList", 0);
				Assert.Contains("TITLE | Write the login page", app.Screen);
				app.Host.Back();
				app.Host.Item("cardsList", 1);
				Assert.Contains("== CardDetailsActivity", app.Screen);
			}
		}

		[Fact]
		public void Job35_ConnectionsShowTheirFiguresAndLeadToTheBoardAndBack()
		{
			using (var app = OnBoard(1))
			{
				TapBoard(app, "BoardCardView");
				app.Host.Tap("tab_icon", 3);
				app.Host.WaitUntil(() => app.Screen.Contains("Cards: 2"));
				Assert.Contains("\"Team Board\"", app.Screen);
				// The dump writes a line break inside a text as a backslash and n, hence the
				// doubled backslash.
				Assert.Contains("Cards: 2\\nTotal size: 3\\nBlocked: 1", app.Screen);
				Assert.Contains("Not Started (0)\\nStarted (3)\\nFinished (0)", app.Screen);
				Assert.Contains("Planned start: 06/01/2030 (this card --)\\nPlanned finish: 06/30/2030 (this card --)\\nActual start: 03/10/2025 (this card Not Started)\\nActual finish: Not Completed", app.Screen);

				app.Host.Tap("CardConnections_GoToBoard");
				app.Host.WaitUntil(() => app.Screen.Contains("Return to Ops Board") && app.Screen.Contains("Release notes"));
				// The board the link opens also ignores taps for its first 250 ms.
				Thread.Sleep(300);
				app.Host.Tap("board_returnText");
				app.Host.WaitUntil(() => app.Screen.Contains("Renew certificates"));
				Assert.DoesNotContain("Return to", app.Screen);
			}
		}

		static PaginationResult<Card> Page(int page, int pages, params long[] ids)
		{
			var cards = new List<Card>();
			foreach (var id in ids)
				cards.Add(new Card { Id = id, BoardId = 7 });
			// TotalResults is 3 whatever ids are passed, and every card is on board 7.
			return new PaginationResult<Card> { Items = cards, CurrentPage = page, TotalPages = pages, TotalResults = 3 };
		}

		[Fact]
		public async Task MyCardsKeepTheCardsOfEachPageOnceUntilTheLastPage()
		{
			Fake.CoreServices();
			var context = new ActionContext(new UserContext(null, new User { Id = 4343 }));
			// Deleting the user's database file makes the state start with no pages loaded.
			File.Delete(RepositoryBase.GetUserDbPath(4343));
			var state = new AssignedCardsStateService(new AssignedCardsStateRepository());

			Assert.False(await state.AreAllPagesLoaded(context));
			await state.AddOrUpdateCards(Page(1, 2, 1, 2), context);
			Assert.False(await state.AreAllPagesLoaded(context));
			// Page 1 of 2 leaves loading unfinished and page 2 of 2 ends it. Card 2 comes in both
			// pages but is kept once, so GetAll gives 1, 2, 3.
			await state.AddOrUpdateCards(Page(2, 2, 2, 3), context);
			Assert.True(await state.AreAllPagesLoaded(context));
			Assert.Equal(new long[] { 1, 2, 3 }, (await state.GetAll(context)).ConvertAll(i => i.CardId));

			await state.Remove(new List<long> { 2 }, context);
			Assert.Equal(2, (await state.GetAll(context)).Count);
			await state.Clear(context);
			Assert.Empty(await state.GetAll(context));
			Assert.False(await state.AreAllPagesLoaded(context));
		}

		[Fact]
		public void ATaskIsSentWithItsLaneAndPlainValues()
		{
			var card = new Card
			{
				Type = new CardType { Id = 101 }, Title = "Test", Priority = PriorityType.High, Size = 2, DateFormat = "dd/MM/yyyy", StartDate = "01/06/2030",
				DueDate = "not a date", Tags = "a,b", ClassOfServiceId = 103, AssignedUsers = new List<AssignedUserInfo> { new AssignedUserInfo(1) }
			};
			// With the dd/MM/yyyy format, 01/06/2030 is 1 June and is sent as 2030-06-01. The
			// unparsable due date is sent as null rather than failing.
			var task = card.ToTaskCard("doing");
			Assert.Equal(("101", "doing", "high", "2030-06-01", null), (task.typeId, task.laneTitle, task.priority, task.plannedStart, task.plannedFinish));
			Assert.Equal(new[] { "1" }, task.assignedUserIds);
			Assert.Equal(new[] { "a", "b" }, task.tags);
			Assert.Equal("103", task.customIconId);

			// A card with no users, tags or link sends nulls, not empty arrays.
			task = new Card { Type = new CardType { Id = 1 } }.ToTaskCard("todo");
			Assert.Null(task.assignedUserIds);
			Assert.Null(task.tags);
			Assert.Null(task.externalLink);
		}

		static CardConnectionsViewModel Connections(DrillThroughStatistics stats, int connections = 2)
		{
			// Registrations go on the process-wide container, so each call registers again every
			// service the view model needs. The settings fake's app name begins the no-connections
			// text checked below.
			TinyIoCContainer.Current.Register<IApplicationSettings>(Fake.Of<IApplicationSettings>(("AppName", "JalvaLix")));
			TinyIoCContainer.Current.Register<IMessageService, MessageService>();
			TinyIoCContainer.Current.Register(Fake.Of<IConnectionsService>());
			TinyIoCContainer.Current.Register(Fake.Of<ISessionStateManager>());
			TinyIoCContainer.Current.Register(Fake.Of<ISettingsService>());
			TinyIoCContainer.Current.Register(Fake.Of<IBoardsLiteService>());
			// The connections argument sets the progress total and, when above zero, marks a
			// drill-through board. Board 100 is listed as Team Board.
			var card = new Card { HasDrillThroughBoard = connections > 0, DrillThroughStatistics = stats, DrillThroughProgressTotal = connections, CardDrillThroughBoardIds = new long[] { 100 } };
			return new CardConnectionsViewModel(card, new Board(), new List<BoardLite> { new BoardLite { Id = 100, Title = "Team Board" } }, new UserContext(null, new User { Id = 1 }));
		}

		[Fact]
		public void ConnectionFiguresTellTheirStateAndFollowThePickedBoard()
		{
			Assert.False(Connections(null, 0).HasConnections);
			Assert.StartsWith("JalvaLix's connections", Connections(null, 0).NoConnectionsText);
			Assert.Equal("Connection stats are currently unavailable.", Connections(null).NoConnectionsText);
			Assert.False(Connections(null).HasConnections);

			// One card past due gives Warn. A total size of 0 puts the graph at 1 not started and
			// 0 finished.
			var late = Connections(new DrillThroughStatistics { NumberOfCardsPastDue = 1, TotalSizeOfCards = 0 });
			Assert.Equal((CardConnectionDataState.Warn, "The connected cards are late."), (late.ConnectedCardsLatestPlannedFinishState, late.CardConnectionDataTooltip));
			Assert.Equal((1f, 0f), (late.NotStartedGraphValue, late.FinishedGraphValue));
			Assert.True(late.ShowWarningTabIcon);
			// A connected card finishing after this card gives Error even though one card is also
			// past due.
			var after = Connections(new DrillThroughStatistics { NumberOfCardsPastDue = 1, IsAnyCardProjectedFinishDatePastParentCardProjectedFinishedDate = true }, 1);
			Assert.Equal((CardConnectionDataState.Error, "The connected card's Latest Planned Finish date is set later than this card's Latest Planned Finish date."),
				(after.ConnectedCardsLatestPlannedFinishState, after.CardConnectionDataTooltip));

			// Worked: 1 completed out of a total size of 4 gives a finished value of 0.25.
			var vm = Connections(new DrillThroughStatistics { TotalNumberOfCards = 3, TotalSizeOfCards = 4, TotalSizeOfCardsCompleted = 1 });
			Assert.Equal(("Team Board", "3", 0.25f, CardConnectionDataState.Normal), (vm.ConnectedBoardsText, vm.Cards, vm.FinishedGraphValue, vm.ConnectedCardsLatestPlannedFinishState));
			// After board 160's figures are added and its connection is picked, every figure
			// follows it: 1 card, one past due for Warn, and a followable board that makes the
			// link tappable.
			vm.Statistics.Add(new BoardStatistic { BoardId = 160, CardStats = new ConnectionStatistics { Count = 1, Size = 2, PastDueCount = 1 } });
			vm.SetConnection(new BoardConnectionViewModel(new BoardConnection { BoardId = 160, BoardTitle = "Ops Board", IsFollowable = true }));
			Assert.Equal(("Ops Board", "1", CardConnectionDataState.Warn, true), (vm.ConnectedBoardsText, vm.Cards, vm.ConnectedCardsLatestPlannedFinishState, vm.CanTapGoToBoardLink));
		}
	}
}
