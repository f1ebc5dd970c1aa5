/*
 * Each test opens a card's details as Ann through Open and edits one property through its
 * CardProperties_List row and editor. It then checks both the rendered screen and the card JSON
 * fetched directly from the server with Server. HasDone tells whether an edit is currently
 * acceptable by looking for the Done menu item. One test calls CardDetailsViewModel.Save directly
 * and reads each outcome from the CardSaveMessage it publishes. The last test checks
 * CardValidationService's limits without starting the app.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Activities;
using TinyIoC;
using Xunit;

namespace JalvaLix.Tests
{
	/// <summary>Jobs 16–24: a card's details, its property editors, save or discard, delete.</summary>
	public class CardDetailsTests
	{
		/// <summary>Signed in as Ann, on the details of a card of her My Cards list (0: "Write the login page").</summary>
		static App Open(int card = 0)
		{
			// Each Open starts a new App, which deletes the last run's data.
			var app = new App();
			app.SignIn();
			app.Host.Item("cardsList", card);
			Assert.IsType<CardDetailsActivity>(app.Host.CurrentActivity);
			return app;
		}

		/// <summary>The stand-in server's reply to a user of acme.</summary>
		static string Server(string path, string user = "ann@acme.example", bool post = false)
		{
			using (var client = new HttpClient())
			{
				// Basic authentication with the user and the password "pass", the same one SignIn
				// types by default.
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(user + ":pass")));
				var url = "http://acme.service.example" + path;
				// The POST sends an empty body. Both branches block on Result and return the raw
				// reply text.
				return (post ? client.PostAsync(url, new StringContent("")) : client.GetAsync(url)).Result.Content.ReadAsStringAsync().Result;
			}
		}

		/// <summary>
		/// The detail reply for a card on board 100, as JSON text or a not-found message.
		/// </summary>
		static string Card(long id) => Server("/API/Card/Detail/100/" + id);

		/// <summary>
		/// Done appears only while the edit is valid and differs from the saved value.
		/// </summary>
		static bool HasDone(App app) => app.Screen.Contains("menu saveCancelMenuDone");

		[Fact]
		public void Job16_ACardShowsItsTabsBadgesAndPropertiesOrWhyItCannotLoad()
		{
			using (var app = Open())
			{
				var screen = app.Screen;
				Assert.Contains("== CardDetailsActivity \"Details\"", screen);
				// Four tabs show their icons, and two of them carry count badges of 2 and 1.
				Assert.Equal(4, Regex.Matches(screen, "tab_icon ImageView").Count);
				Assert.Contains("badge_tab_count TextView \"2\"", screen);
				Assert.Contains("badge_tab_count TextView \"1\"", screen);
				Assert.Contains("[0] TITLE | Write the login page", screen);
				Assert.Contains("[9] CARD SIZE | 3", screen);
				Assert.Contains("menu menu_deletecard \"Delete\"", screen);

				// The link names card 999 on board 100, which does not exist. A toast reports it,
				// and Back lands on the board.
				app.Host.Link("jalvalixco://acme.service.example/Boards/View/100/999");
				Assert.Contains("toast \"Card not Found\"", app.Screen);
				app.Host.Back();
				Assert.IsType<BoardActivity>(app.Host.CurrentActivity);
			}
		}

		[Fact]
		public void Job17_TextEditsNeedAValidChangeAndReachTheServer()
		{
			using (var app = Open())
			{
				app.Host.Item("CardProperties_List", 0);
				app.Host.Type("CardTitleEditText", " ");
				// A blank title hides Done, and so does retyping the title unchanged.
				Assert.False(HasDone(app));
				app.Host.Type("CardTitleEditText", "Write the login page");
				Assert.False(HasDone(app));
				app.Host.Type("CardTitleEditText", "Write the sign-in page");
				app.Host.Menu("saveCancelMenuDone");

				app.Host.Item("CardProperties_List", 9);
				app.Host.Type("CardTitleEditText", "8");
				app.Host.Menu("saveCancelMenuDone");

				app.Host.Item("CardProperties_List", 12);
				app.Host.Type("CardTitleEditText", "LOG 1");
				// "LOG 1" is not accepted for the card id. Back then leaves without saving, so row
				// 12 stays empty.
				Assert.False(HasDone(app));
				app.Host.Back();

				Assert.Contains("[0] TITLE | Write the sign-in page", app.Screen);
				Assert.Contains("[9] CARD SIZE | 8", app.Screen);
				Assert.Contains("[12] CARD ID\n", app.Screen);
				// The server's copy of card 120 shows both saved edits.
				Assert.Contains("\"Title\":\"Write the sign-in page\"", Card(120));
				Assert.Contains("\"Size\":8", Card(120));
			}
		}

		[Fact]
		public void Job18_TypeClassOfServiceAndPriorityArePickedFromLists()
		{
			using (var app = Open())
			{
				app.Host.Item("CardProperties_List", 3);
				// The card type list opens with the card's current type checked.
				Assert.Contains("[1] Feature (checked)", app.Screen);
				app.Host.Item("ColorList", 0);
				app.Host.Menu("saveCancelMenuDone");
				app.Host.Item("CardProperties_List", 4);
				app.Host.Item("IconList", 1);
				app.Host.Menu("saveCancelMenuDone");
				app.Host.Item("CardProperties_List", 6);
				app.Host.Item("IconList", 2);
				// Row 2 of the priority list leaves Done hidden. Row 0 shows it, and that choice
				// is saved as Critical.
				Assert.False(HasDone(app));
				app.Host.Item("IconList", 0);
				app.Host.Menu("saveCancelMenuDone");

				var screen = app.Screen;
				Assert.Contains("[3] CARD TYPE | Task", screen);
				Assert.Contains("[4] CLASS OF SERVICE | Expedite", screen);
				Assert.Contains("[6] PRIORITY | Critical", screen);
				var card = Card(120);
				Assert.Contains("\"TypeId\":101", card);
				Assert.Contains("\"ClassOfServiceId\":103", card);
				Assert.Contains("\"Priority\":\"Critical\"", card);
			}
		}

		[Fact]
		public void Job19_PlannedStartMustNotFollowPlannedFinish()
		{
			using (var app = Open())
			{
				void SetDate(int row, string date)
				{
					app.Host.Item("CardProperties_List", row);
					// A date editor opened with "no date" ticked is unticked first, so the typed
					// date is used.
					if (app.Screen.Contains("NoDueDateCheckBox CheckBox checked"))
						app.Host.Tap("NoDueDateCheckBox");
					app.Host.Type("ContentDatePicker", date);
					app.Host.Menu("saveCancelMenuDone");
				}

				SetDate(7, "2030-07-10");
				// A finish set before the July 10 start is refused with a toast, and the server
				// card gets no DueDate.
				SetDate(8, "2030-07-01");
				Assert.Contains("toast \"An error occurred while updating the Card. Card Planned Start must be before Planned Finish\"", app.Screen);
				Assert.DoesNotContain("DueDate", Card(120));

				SetDate(8, "2030-07-20");
				Assert.Contains("[8] PLANNED FINISH | 07/20/2030", app.Screen);
				// After the valid finish, both dates are on the server in MM/dd/yyyy form.
				Assert.Contains("\"StartDate\":\"07/10/2030\",\"DueDate\":\"07/20/2030\"", Card(120));

				app.Host.Item("CardProperties_List", 7);
				// Ticking "no date" on the start row and saving clears StartDate on the server.
				app.Host.Tap("NoDueDateCheckBox");
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("[7] PLANNED START\n", app.Screen);
				Assert.DoesNotContain("StartDate", Card(120));
			}
		}

		[Fact]
		public void Job20_ABlockReasonBlocksAndAnotherUnblocks()
		{
			using (var app = Open())
			{
				app.Host.Item("CardProperties_List", 11);
				// The editor's label follows the card's state: BLOCK REASON on an unblocked card,
				// UNBLOCK REASON on a blocked one.
				Assert.Contains("CardDetailsListRowH TextView \"BLOCK REASON\"", app.Screen);
				app.Host.Type("CardTitleEditText", "Waiting for the API keys");
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("[11] BLOCKED | Waiting for the API keys", app.Screen);
				Assert.Contains("\"IsBlocked\":true,\"BlockReason\":\"Waiting for the API keys\"", Card(120));

				app.Host.Item("CardProperties_List", 11);
				Assert.Contains("CardDetailsListRowH TextView \"UNBLOCK REASON\"", app.Screen);
				// Saving the unblock editor with nothing typed unblocks the card.
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("[11] NOT BLOCKED", app.Screen);
				Assert.Contains("\"IsBlocked\":false", Card(120));
			}
		}

		[Fact]
		public void Job21_ALinkNeedsNameAndUrlAndOpensInTheBrowser()
		{
			using (var app = Open())
			{
				app.Host.Item("CardProperties_List", 13);
				app.Host.Type("CardExternalSystemNameEditText", "Docs");
				// A name without a URL keeps Done hidden.
				Assert.False(HasDone(app));
				app.Host.Type("CardExternalSystemLinkEditText", "docs.example/login");
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("[13] EXTERNAL LINK | Docs", app.Screen);
				Assert.Contains("\"ExternalSystemName\":\"Docs\",\"ExternalSystemUrl\":\"http://docs.example/login\"", Card(120));

				// Tapping the link row's icon sends an ActionView intent for the stored URL.
				app.Host.Tap("CardProperties_List 13 CardPropIconImageView");
				var intent = app.Host.ExternalIntents.Last();
				Assert.Equal((Intent.ActionView, "http://docs.example/login"), (intent.Action, intent.Data.ToString()));
			}
		}

		[Fact]
		public void Job22_UsersAreAssignedFromTheBoardsUsers()
		{
			using (var app = Open())
			{
				app.Host.Item("CardProperties_List", 5);
				Assert.Contains("[0] Ann Archer (checked)", app.Screen);
				// The toggle lists the board users not yet assigned, which here is only Bob Baker.
				app.Host.Tap("toggleUnassigned");
				Assert.Contains("ListViewEditor ListView 1 rows\n      [0] Bob Baker\n", app.Screen);
				app.Host.Item("ListViewEditor", 0);
				app.Host.Menu("saveCancelMenuDone");
				// The server lists Ann (Id 1) first and Bob (Id 2) after her.
				Assert.Matches("\"AssignedUsers\":\\[{\"Id\":1,[^]]*},{\"Id\":2,", Card(120));
			}
		}

		[Fact]
		public void Job23_ASaveOverTheWipLimitAsksForAReasonAndUnsavedEditsAskBeforeClosing()
		{
			using (var app = Open())
			{
				app.Host.Item("CardProperties_List", 2);
				app.Host.Item("LaneSelectListView", 2);
				// Lane 2 and then lane 0 are picked, and lane 0 is kept. Saving it asks for a WIP
				// override comment.
				app.Host.Item("LaneSelectListView", 0);
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("editText EditText hint \"Enter a WIP override comment to continue\"", app.Screen);

				app.Host.Back();
				// The first Back leaves the comment screen. The second finds the lane change
				// unsaved and asks before closing.
				app.Host.Back();
				Assert.Contains("dialog \"LeanPlanner\" \"You have unsaved changes. Do you want to discard them?\"", app.Screen);
				app.Host.DialogButton("No");
				Assert.IsType<CardDetailsActivity>(app.Host.CurrentActivity);

				app.Host.Item("CardProperties_List", 10);
				app.Host.Type("CardTitleEditText", "ui");
				app.Host.Menu("saveCancelMenuDone");
				app.Host.Type("editText", "Release blocker");
				// The tag edit and the pending lane change are saved together once the override
				// comment is given.
				app.Host.Menu("Save");
				Assert.Contains("[2] LANE | Dev", app.Screen);
				Assert.Contains("\"LaneId\":113", Card(120));
				Assert.Contains("\"Tags\":\"ui\"", Card(120));

				app.Host.Back();
				// Nothing is left unsaved, so Back closes the details without a dialog.
				Assert.IsType<MyCardsActivity>(app.Host.CurrentActivity);
			}
		}

		[Fact]
		public void Job24_ADeletedCardLeavesTheServerTheCacheAndTheBoard()
		{
			using (var app = Open())
			{
				app.Host.Menu("menu_deletecard");
				Assert.Contains("\"Are you sure you want to delete Write the login page?\"", app.Screen);
				app.Host.DialogButton("Yes");

				Assert.IsType<MyCardsActivity>(app.Host.CurrentActivity);
				Assert.Contains("\"Card not Found\"", Card(120));
				var context = JalvaLixApp.UserContext.ToActionContext();
				// The card is also gone from the local card cache, not only from the server.
				Assert.Null(TinyIoCContainer.Current.Resolve<ICardRepository>().GetAsync(120, context).Result);
				app.Host.Menu("home");
				app.Host.Menu("My Boards");
				app.Host.Item("BoardsFragment_ListView", 2);
				// Row 2 opens Team Board, which no longer shows the deleted card.
				Assert.Contains("card_title_bar TextView \"Payment flow\"", app.Screen);
				Assert.DoesNotContain("Write the login page", app.Screen);
			}
		}

		[Fact]
		public void ASaveSucceedsNeedsAWipReasonFindsNoCardOrFails()
		{
			using (var app = new App())
			{
				app.SignIn();
				var context = JalvaLixApp.UserContext.ToActionContext();
				var board = TinyIoCContainer.Current.Resolve<IBoardService>().Get(100, context).Result;
				var cards = TinyIoCContainer.Current.Resolve<ICardService>();
				var messages = TinyIoCContainer.Current.Resolve<IMessageService>();

				Card Get(long id) => cards.Get(board, id, context).Result;
				CardUpdateResponse Save(Card card)
				{
					CardUpdateResponse response = null;
					// Save subscribes to CardSaveMessage before saving and waits until a response
					// arrives. It then unsubscribes, so later calls get only their own message.
					messages.Subscribe<CardSaveMessage>(this, m => response = m.Response);
					new CardDetailsViewModel(card, board, null, JalvaLixApp.UserContext).Save().Wait();
					app.Host.WaitUntil(() => response != null);
					messages.Unsubscribe(this);
					return response;
				}

				var card = Get(120);
				card.Title = "Login page";
				var saved = Save(card);
				Assert.Equal((SaveResponseType.Succeeded, "Login page"), (saved.ResponseType, saved.Card.Title));

				card = Get(120);
				card.LaneId = 113;
				// Lane 113 is over its limit, so the first save asks for a comment. With
				// UserWipOverrideComment set, the same card saves.
				Assert.Equal(SaveResponseType.WipOverrideCommentRequired, Save(card).ResponseType);
				card.UserWipOverrideComment = "Urgent";
				var overridden = Save(card);
				Assert.Equal((SaveResponseType.Succeeded, 113L), (overridden.ResponseType, overridden.Card.LaneId));

				card = Get(125);
				// Bob deletes card 125 on the server after Ann's copy was read, so saving that
				// copy reports CardNotFound.
				Server("/API/Card/DeleteLite/100/125", "bob@acme.example", true);
				var gone = Save(card);
				Assert.Equal((SaveResponseType.CardNotFound, "Card not Found"), (gone.ResponseType, gone.SaveMessage));

				card = Get(121);
				// A StartDate that cannot be parsed makes the save fail with a message naming the
				// value.
				card.StartDate = "soon";
				var failed = Save(card);
				Assert.Equal((SaveResponseType.Failed, "The date 'soon' could not be read."), (failed.ResponseType, failed.SaveMessage));
			}
		}

		[Fact]
		public void ValidatorsOfTheOtherPropertiesKeepTheirLimits()
		{
			var service = new CardValidationService(new UrlValidationService());
			// A description of 4000 'd' passes, while 4000 '&' fails.
			Assert.True(service.DescriptionValidator().IsValid(new string('d', 4000)));
			Assert.False(service.DescriptionValidator().IsValid(new string('&', 4000)));
			Assert.False(service.TagsValidator().IsValid(new string('t', 2001)));
			Assert.False(service.BlockReasonValidator().IsValid(new string('b', 256)));
			Assert.False(service.ExternalSystemNameValidator().IsValid(new string('n', 256)));
			Assert.Equal("http://docs.example/a", service.ExternalLinkUrlValidator().TransformedValue("docs.example/a"));
			Assert.False(service.ExternalLinkUrlValidator().IsValid("http://" + new string('u', 2000) + ".example"));
			// The date validator rejects 31 December 1899 and 1 January 2100.
			Assert.False(service.DateValidator().IsValid(new DateTime(1899, 12, 31)));
			Assert.False(service.DateValidator().IsValid(new DateTime(2100, 1, 1)));
		}
	}
}
