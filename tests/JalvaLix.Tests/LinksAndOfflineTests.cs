/*
 * Drives the Android app in a test host through deep links and feature links, notification
 * registration, offline cards, comments and attachments with their later sync, analytics and error
 * logging, database wipes and the start-page hook. Several tests instead build Core services
 * directly over Fake interfaces. The app tests start an App, sign in, then steer App.Host by view
 * ids, menus and dialogs, and read App.Screen as text. Settings, SyncService and the API resolve
 * from the TinyIoC container, which the App or Fake.CoreServices must fill first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Android.Views;
using JalvaLix.Core;
using JalvaLix.Core.API;
using JalvaLix.Core.API.DTO;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Droid.Activities;
using JalvaLix.Droid.Application;
using SQLite;
using TinyIoC;
using Xunit;

namespace JalvaLix.Tests
{
	/// <summary>Jobs 36–43: deep links, feature links, push registration, offline work and sync, analytics, logging, local data, the start-page hook.</summary>
	public class LinksAndOfflineTests
	{
		/// <summary>
		/// The card link is the board link with card id 120 appended, so card 120 on board 100.
		/// </summary>
		const string BoardLink = "https://acme.service.example/boards/view/100", CardLink = BoardLink + "/120";

		/// <summary>
		/// Resolved on every read, so it follows whichever registration the current test's App or
		/// Fake.CoreServices made.
		/// </summary>
		static ISettingsService Settings => TinyIoCContainer.Current.Resolve<ISettingsService>();

		/// <summary>
		/// Sends a link to the running app and returns once a different activity is up and the host
		/// is idle.
		/// </summary>
		static void Open(App app, string link)
		{
			var before = app.Host.CurrentActivity;
			app.Host.Link(link);
			// The wait skips any SplashActivity shown while the link is handled, so the asserts
			// that follow see the link's target page.
			app.Host.WaitUntil(() => app.Host.CurrentActivity != before && !(app.Host.CurrentActivity is SplashActivity));
			app.Host.Idle();
		}

		[Fact]
		public void Job36_ALinkOpensItsBoardAndCardOrTheLoginOfAnOrganisationWithoutAccount()
		{
			using (var app = new App(link: App.OverrideLink))
			{
				app.SignIn();
				Open(app, CardLink);
				Assert.IsType<CardDetailsActivity>(app.Host.CurrentActivity);
				Assert.Contains("TITLE | Write the login page", app.Screen);
				// Back leaves the card for the board it was opened from.
				app.Host.Back();
				Assert.Contains("\"Team Board\"", app.Screen);

				// An organisation with no saved account opens the login page, with its host
				// already filled in.
				Open(app, "https://beta.service.example/boards/view/170/176");
				Assert.IsType<LoginActivity>(app.Host.CurrentActivity);
				Assert.Contains("\"beta.service.example\"", app.Screen);
			}
		}

		[Fact]
		public void Job37_AFeatureLinkTurnsNotificationsOnAndOff()
		{
			using (var app = new App(link: App.OverrideLink))
			{
				app.SignIn();
				Open(app, "jalvalixco://feature/Notifications/enabled/true");
				// The feature name matches regardless of case: "Notifications" turns it on here,
				// and "notifications" turns it off below.
				Assert.True(FeaturizationService.HasFeature(Feature.Notifications, JalvaLixApp.UserContext.ToActionContext()));
				// Turning the feature on shows a dialog, which has to be dismissed before the next
				// link.
				app.Host.DialogButton("OK");
				Open(app, "jalvalixco://feature/notifications/enabled/false");
				Assert.False(FeaturizationService.HasFeature(Feature.Notifications, JalvaLixApp.UserContext.ToActionContext()));
				Assert.IsType<MyCardsActivity>(app.Host.CurrentActivity);
			}
		}

		[Fact]
		public void Job38_OnABoardTheDeviceRegistersWithTheServer()
		{
			using (var app = new App(link: App.OverrideLink))
			{
				app.SignIn();
				// No dialog appears at sign-in while notifications are still off.
				Assert.DoesNotContain("dialog", app.Screen);
				Open(app, "jalvalixco://feature/notifications/enabled/true");
				app.Host.DialogButton("OK");
				Open(app, BoardLink);
				// User 1's installation id is created during registration and shows up in the
				// success line on screen.
				var id = Settings.GetUserSetting(1).InstallationId;
				Assert.NotEqual(Guid.Empty, id);
				Assert.Contains("Registration of [" + id + "] with JalvaLix notification hub was a SUCCESS.", app.Screen);
			}
		}

		[Fact]
		public void Job39_CardCommentAndAttachmentAddedOfflineAreSentWhenTheConnectionReturns()
		{
			using (var app = new App(link: App.OverrideLink))
			{
				app.SignIn();
				Open(app, CardLink);
				app.Host.Back();
				// Opens the drawer and goes to My Cards before going offline, so the new card is
				// queued locally.
				app.Host.Menu("home");
				app.Host.Menu("My Cards");
				app.Host.SetOnline(false);
				app.Host.Menu("add_card");
				// Picks the second board in the list, then the first card property, which edits
				// the title.
				app.Host.Item("BoardsFragment_ListView", 1);
				app.Host.Item("CardProperties_List", 0);
				app.Host.Type("CardTitleEditText", "Offline card");
				app.Host.Menu("saveCancelMenuDone");
				app.Host.Menu("menu_addcard");
				// The [0] row is the queued card, shown on My Cards while still offline.
				Assert.Contains("[0] Offline card", app.Screen);

				Open(app, CardLink);
				// Tab 1 is the comments page and tab 2 the attachments page of the card details.
				Tab(app, 1);
				app.Host.Menu("menu_newcomment");
				app.Host.Type("editText", "Offline remark");
				app.Host.Menu("editMenuSaveComment");
				Assert.Contains("[0] Ann Archer | Added offline | Offline remark", app.Screen);
				Tab(app, 2);
				app.Host.Menu("Menu_Action_NewAttachment");
				app.Host.DialogButton("Choose A File");
				Attach(app, "plan.txt");
				app.Host.Type("AttachmentDescriptionEdit", "Offline plan");
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("[0] Offline plan | plan.txt | Ann Archer | Added offline", app.Screen);

				// Going online below must not land inside the 30 s throttle, or no sync would
				// start to send the queue.
				WaitOutSyncWindow();
				Assert.Contains("Added offline", app.Screen);
				app.Host.SetOnline(true);
				// The "Added offline" marker goes away once the server copy replaces each queued
				// item. The rows then show a real date.
				app.Host.WaitUntil(() => !app.Host.Screen().Contains("Added offline"));
				Assert.Matches(@"\[0\] Offline plan \| plan.txt \| Ann Archer \| \d\d/\d\d/\d{4}", app.Screen);
				Tab(app, 1);
				Assert.Matches(@"\[0\] Ann Archer \| \d\d/\d\d/\d{4} at [^|]+\| Offline remark", app.Screen);
				Open(app, BoardLink);
				Assert.Contains("card_title_bar TextView \"Offline card\"", app.Screen);
			}
		}

		/// <summary>A sync starts at most every 30 s after the last one started: waits until that start is 30 s old.</summary>
		static void WaitOutSyncWindow()
		{
			// Reads the private lastSyncTime of the app's SyncService by reflection. It is
			// compared with UtcNow, so it is taken to be UTC.
			var started = (DateTime)typeof(SyncService).GetField("lastSyncTime", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(JalvaLixApp.SyncService);
			// For a sync started at 10:00:00.0, the wait runs until 10:00:30.1. The extra 0.1 s
			// keeps the next start clear of the window's edge.
			var wait = started.AddSeconds(30.1) - DateTime.UtcNow;
			// If the window has already passed, the method does not sleep at all.
			if (wait > TimeSpan.Zero)
				Thread.Sleep(wait);
		}

		[Fact]
		public void OnABoardTheSyncAfterComingBackOnlineSendsTheQueuedCommentAndAttachment()
		{
			using (var app = new App(link: App.OverrideLink))
			{
				app.SignIn();
				Open(app, CardLink);
				app.Host.SetOnline(false);
				Tab(app, 1);
				app.Host.Menu("menu_newcomment");
				app.Host.Type("editText", "Board remark");
				app.Host.Menu("editMenuSaveComment");
				Tab(app, 2);
				app.Host.Menu("Menu_Action_NewAttachment");
				app.Host.DialogButton("Choose A File");
				Attach(app, "board.txt");
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("board.txt | Ann Archer | Added offline", app.Screen);
				app.Host.Back();
				// The sync below runs while the board, not the card, is on screen.
				Assert.IsType<BoardActivity>(app.Host.CurrentActivity);

				WaitOutSyncWindow();
				app.Host.SetOnline(true);
				// Success is read from the server's own comment and attachment lists, not from the
				// app's screen.
				app.Host.WaitUntil(() => CommentsAndAttachmentsTests.ServerText(CommentsAndAttachmentsTests.Comments).Contains("Board remark")
					&& CommentsAndAttachmentsTests.ServerText(CommentsAndAttachmentsTests.Attachments).Contains("board.txt"));
			}
		}

		[Fact]
		public async Task OfflineTheAppsRequestsFailAsOnAPhone()
		{
			using (var app = new App(link: App.OverrideLink))
			{
				app.SignIn();
				var api = TinyIoCContainer.Current.Resolve<IJalvaLixApi>();
				var context = JalvaLixApp.UserContext.ToActionContext();
				app.Host.SetOnline(false);
				// Offline, the API call throws as it would on a phone. Back online, card 120 on
				// board 100 returns its two comments.
				await Assert.ThrowsAsync<JalvaLixAPIException>(() => api.GetCardComments(100, 120, context));
				app.Host.SetOnline(true);
				Assert.Equal(2, (await api.GetCardComments(100, 120, context)).Count);
			}
		}

		[Fact]
		public void Job40_PagesAndActionsAreTrackedWithTheUsersIdentity()
		{
			// Only log lines written after this mark belong to this test's run.
			var mark = HostLog.Entries.Length;
			using (var app = new App(link: App.OverrideLink))
			{
				app.SignIn();
				var log = HostLog.Entries.Skip(mark).ToList();
				// The analytics label carries the organisation host and the user id as JSON.
				Assert.Contains("GoogleAnalytics: hit category=Actions, action=User Login Successful, label={\"OrgHostName\":\"acme\",\"UserId\":\"1\"}", log);
				Assert.Contains("Insights: track User Login Successful", log);
				Assert.Contains("GoogleAnalytics: activity start MyCardsActivity", log);
				Assert.Contains("GoogleAnalytics: hit category=Pages, action=Assigned Cards Page, label={\"OrgHostName\":\"acme\",\"UserId\":\"1\"}", log);
				Assert.Contains("Insights: track Viewed Assigned Cards Page", log);
			}
		}

		[Fact]
		public void Job41_AnErrorReachesInsightsAndHockeyApp()
		{
			var mark = HostLog.Entries.Length;
			using (var app = new App(link: App.OverrideLink))
			{
				// The hostname "nosuch" makes the login call fail, which produces the error that
				// both loggers should receive.
				app.Host.Type("hostname_et", "nosuch");
				app.Host.Tap("continue_btn");
				app.Host.Type("login_email_input", "ann@acme.example");
				app.Host.Type("password_input", "pass");
				app.Host.Tap("login_button");
				Assert.Contains("An error occurred during log in.", app.Screen);
				var log = HostLog.Entries.Skip(mark).ToList();
				Assert.Contains("HockeyApp: registered YOUR_HOCKEYAPP_ID (auto upload)", log);
				Assert.Contains("Insights: Warning  [HostName=, UserId=, Message=Call to the web API failed]", log);
				Assert.Contains("HockeyApp: exception Call to the web API failed", log);
			}
		}

		[Fact]
		public void Job42_ASchemaChangeWipesTheDatabasesAtTheNextStartAndRemovingTheAccountItsFiles()
		{
			// data-1.db is the per-user database for user 1, and it is what the wipe should
			// remove.
			var userDb = Path.Combine(App.FilesDir, "data-1.db");
			using (var app = new App(link: App.OverrideLink))
				app.SignIn();
			// Overwrites the stored schema version in the shared data.db with 31, so the next
			// start sees a schema change.
			using (var db = new SQLiteConnection(Path.Combine(App.FilesDir, "data.db")))
				db.Execute("update DataSchemaBlob set Value = ?", Encoding.UTF8.GetBytes("{\"Version\":31}"));
			// Restarts offline while keeping the files. The user database is already gone, and
			// with no usable account the Accounts page opens.
			using (var app = new App(keepData: true, online: false))
			{
				Assert.False(File.Exists(userDb));
				Assert.IsType<AccountActivity>(app.Host.CurrentActivity);
			}

			using (var app = new App(link: App.OverrideLink))
			{
				app.SignIn();
				Assert.True(File.Exists(userDb));
				// Its sync would open the database again after the removal.
				app.RunPutOffWork();
				app.Host.Menu("home");
				app.Host.Menu("Accounts");
				// Long-pressing the only account opens its menu. Remove, then Yes, deletes its
				// files.
				app.Host.LongItem("accountLogin_listView", 0);
				app.Host.Menu("remove");
				app.Host.DialogButton("Yes");
				Assert.False(File.Exists(userDb));
			}
		}

		[Fact]
		public void Job43_TheStartPageHookSavesThePreferredPageAndStartsAgain()
		{
			using (var app = new App(link: App.OverrideLink))
			{
				app.SignIn();
				Open(app, BoardLink);
				var board = (BoardActivity)app.Host.CurrentActivity;
				// Ui runs the lambda on the UI thread and expects a result, hence the 0.
				app.Host.Ui(() => { board.SetStartPage("{\"UserId\":1}"); return 0; });
				// JSON without a StartPage leaves the preferred page at MyCards.
				Assert.Equal(NavigationItem.MyCards, Settings.GetUserSetting(1).PreferredPage);
				app.Host.Ui(() => { board.SetStartPage("{\"UserId\":1,\"StartPage\":\"MyBoards\"}"); return 0; });
				// With StartPage MyBoards, the setting is saved and the app starts again, which
				// ends on a new BoardActivity instance.
				app.Host.WaitUntil(() => app.Host.CurrentActivity != board && app.Host.CurrentActivity is BoardActivity);
				Assert.Equal(NavigationItem.MyBoards, Settings.GetUserSetting(1).PreferredPage);
			}
			// A later start with the data kept opens a BoardActivity as well.
			using (var app = new App(keepData: true))
				app.Host.WaitUntil(() => app.Host.CurrentActivity is BoardActivity);
		}

		[Fact]
		public void DeviceBetaFeaturesFollowTheDeviceSettingAndUserBetaFeaturesTheVendorDomain()
		{
			// Uses the real SettingsService. Deleting settings.json makes sure no device feature
			// setting from an earlier test carries over.
			Fake.CoreServices();
			TinyIoCContainer.Current.Register<ISettingsService, SettingsService>();
			File.Delete(Path.Combine(App.FilesDir, "settings.json"));
			// Builds an action context for user 1 with the given user name, which is the name the
			// beta check looks at.
			ActionContext As(string userName) => new ActionContext(new UserContext(new JalvaLixAccount(1, userName, "", AuthorizationType.Basic, null, null), new User { Id = 1 }));
			var ann = As("ann@acme.example");

			// Notifications are off by default. The undefined Feature value 99 is expected to
			// count as available.
			Assert.False(FeaturizationService.HasFeature(Feature.Notifications, ann));
			Assert.True(FeaturizationService.HasFeature((Feature)99, ann));
			// Device feature names match regardless of case, and an unknown name is expected not
			// to throw.
			FeaturizationService.ToggleDeviceFeature("NOTIFICATIONS", true);
			FeaturizationService.ToggleDeviceFeature("Unknown", false);
			Assert.True(FeaturizationService.HasFeature(Feature.Notifications, ann));

			// BetaUserFeatures is static and shared by every test. Test parallelization is off for
			// the assembly, and the finally block puts the set back.
			FeaturizationService.BetaUserFeatures.Add(Feature.Notifications);
			try
			{
				Assert.False(FeaturizationService.HasFeature(Feature.Notifications, ann));
				Assert.True(FeaturizationService.HasFeature(Feature.Notifications, As("Dev@Vendor.example")));
				Assert.False(FeaturizationService.HasFeature(Feature.Notifications, As("review@vendor.example")));
			}
			finally
			{
				FeaturizationService.BetaUserFeatures.Remove(Feature.Notifications);
			}
		}

		[Fact]
		public async Task AFailedRegistrationKeepsTheUsersOneInstallationId()
		{
			Fake.CoreServices();
			File.Delete(Path.Combine(App.FilesDir, "settings.json"));
			var settings = new SettingsService();
			// The fake API's RegisterForNotifications returns an already faulted task, so every
			// registration attempt fails.
			var api = Fake.Of<IJalvaLixApi>(("RegisterForNotifications", Task.FromException<NotificationRegistrationDto>(new JalvaLixAPIException("down"))));
			var context = new ActionContext(new UserContext(null, new User { Id = 7 }));
			var service = new NotificationService(settings, api);

			var first = await service.RegisterWithJalvaLix("token", RegistrationPlatformType.GCM, context);
			var second = await service.RegisterWithJalvaLix("token", RegistrationPlatformType.GCM, context);

			Assert.False(first.Success);
			// Even a failed registration reports user 7's stored installation id, and the second
			// attempt reuses that same id.
			Assert.Equal(settings.GetUserSetting(7).InstallationId.ToString(), first.ResponseDto.id);
			Assert.Equal(first.ResponseDto.id, second.ResponseDto.id);
		}

		[Fact]
		public async Task SyncSendsCardsThenCommentsThenAttachmentsDropsSettledItemsAndKeepsFailedOnes()
		{
			var calls = new List<string>();
			// send logs an outgoing item and answers with the given SaveResponseType. drop logs
			// each deletion or status update of a queued item.
			Func<string, SaveResponseType, Task<CardSaveResponse>> send = (item, answer) => { calls.Add("send " + item); return Task.FromResult(new CardSaveResponse(0, answer)); };
			Func<string, Task> drop = item => { calls.Add("drop " + item); return Task.CompletedTask; };
			// Four queued items: card 1 is saved, item 2 has neither a card nor a move, card 3 is
			// not found on the server, and item 4 is a move of card 120 to lane 112.
			var cards = Fake.Of<ICardService>(
				("GetOfflineCards", Task.FromResult(new List<OfflineCard> { new OfflineCard { Id = 1, Card = new Card() }, new OfflineCard { Id = 2 }, new OfflineCard { Id = 3, Card = new Card() },
					new OfflineCard { Id = 4, CardMove = new CardMove { CardId = 120, LaneId = 112 } } })),
				("SaveCardAsync", (Func<OfflineCard, Board, ActionContext, Task<CardSaveResponse>>)((c, b, x) => send("card " + c.Id, c.Id == 1 ? SaveResponseType.Succeeded : SaveResponseType.CardNotFound))),
				("MoveCardAsync", (Func<CardMove, ActionContext, Task<CardSaveResponse>>)((m, x) => send("move " + m.CardId + " to " + m.LaneId, SaveResponseType.WipOverrideCommentRequired))),
				("DeleteOfflineCard", (Func<long, ActionContext, Task>)((id, x) => drop("card " + id))),
				("UpdateOfflineAsync", (Func<long, SaveResponseType, string, ActionContext, Task>)((id, r, m, x) => drop("card " + id + " " + r))));
			var comments = Fake.Of<ICommentService>(
				("GetOfflineComments", Task.FromResult(new List<OfflineComment> { new OfflineComment { Id = 1 } })),
				("SaveCommentAsync", (Func<OfflineComment, ActionContext, Task<CardSaveResponse>>)((c, x) => send("comment", SaveResponseType.Failed))));
			var attachments = Fake.Of<IAttachmentService>(
				("GetOfflineAttachments", Task.FromResult(new List<OfflineAttachment> { new OfflineAttachment { Id = 1 } })),
				("SaveAttachmentAsync", (Func<OfflineAttachment, ActionContext, Task<CardSaveResponse>>)((a, x) => send("attachment", SaveResponseType.Succeeded))),
				("UpdateOfflineAttachmentAsync", (Func<long, SaveResponseType, string, ActionContext, Task>)((id, r, m, x) => drop("attachment " + id + " " + r))));
			// The reachability fake answers defaults. The board service returns an empty Board for
			// any Get.
			var sync = new SyncService(cards, Fake.Of<IReachabilityManager>(), null, Fake.Of<IBoardService>(("Get", Task.FromResult(new Board()))),
				comments, attachments, new UserContext(null, new User { Id = 1 }));
			var completed = 0;
			sync.SyncCompleted += (s, e) => completed++;

			// The second TryBeginSync adds nothing to calls, yet SyncCompleted fires for both, so
			// completed ends at 2.
			await sync.TryBeginSync(0);
			await sync.TryBeginSync(0);

			// Expected order is cards, then comments, then attachments. A success deletes queued
			// card 1; card 3 and move 4 keep their entries with the failure type. Item 2 is
			// skipped, the failed comment gets no update call, and the sent attachment is updated
			// with Succeeded.
			Assert.Equal(new[] { "send card 1", "drop card 1", "send card 3", "drop card 3 CardNotFound", "send move 120 to 112", "drop card 4 WipOverrideCommentRequired",
				"send comment", "send attachment", "drop attachment 1 Succeeded" }, calls);
			Assert.Equal(2, completed);
		}

		[Fact]
		public void CachedAttachmentFilesOlderThanTheCacheDaysArePurgedAtTheNextStart()
		{
			using (var app = new App(link: App.OverrideLink))
				app.SignIn();
			// The attachment cache folder sits under the external files path of the app's package.
			var cache = Directory.CreateDirectory(Path.Combine(App.FilesDir, "external", "Android", "data", "com.jalvalix.android", "files", "AttachmentCache")).FullName;
			string Cached(string name, int days)
			{
				var file = Path.Combine(cache, name);
				File.WriteAllText(file, name);
				// Backdates the creation time. With the 10-day window the test expects, the 11-day
				// file is stale and the 9-day file stays.
				File.SetCreationTimeUtc(file, DateTime.UtcNow.AddDays(-days));
				return file;
			}
			var stale = Cached("150", 11);
			var fresh = Cached("151", 9);

			using (var app = new App(keepData: true))
				app.Host.WaitUntil(() => app.Host.CurrentActivity is MyCardsActivity);
			Assert.False(File.Exists(stale));
			Assert.True(File.Exists(fresh));
		}

		/// <summary>
		/// Clicks a tab by position. The tabs view's first child holds a strip whose first child
		/// contains the tab views.
		/// </summary>
		static void Tab(App app, int position)
		{
			app.Host.Ui(() =>
			{
				// Tab lookup goes through the current window's decor view, so it finds the tabs of
				// whichever activity is showing.
				var indicator = (ViewGroup)((ViewGroup)app.Host.CurrentActivity.Window.DecorView.FindViewById(app.Host.Id("tabs"))).GetChildAt(0);
				return ((ViewGroup)indicator.GetChildAt(0)).GetChildAt(position).PerformClick();
			});
			app.Host.Idle();
		}

		/// <summary>The file chooser's answer: a file of the device, delivered to the attachments page.</summary>
		static void Attach(App app, string name)
		{
			var file = Path.Combine(App.FilesDir, name);
			File.WriteAllText(file, "The plan");
			app.Host.Ui(() =>
			{
				var pager = ((Android.Support.V4.App.FragmentActivity)app.Host.CurrentActivity).SupportFragmentManager;
				// android:switcher:<pager id>:2 is the tag a support FragmentPagerAdapter gives
				// the fragment at position 2, here the attachments page. It gets an Ok result as
				// if the chooser had returned.
				pager.FindFragmentByTag("android:switcher:" + app.Host.Id("pager") + ":2")
					.OnActivityResult(0, (int)Android.App.Result.Ok, new Android.Content.Intent().SetData(Android.Net.Uri.Parse("file://" + file)));
				return 0;
			});
			app.Host.Idle();
		}
	}
}
