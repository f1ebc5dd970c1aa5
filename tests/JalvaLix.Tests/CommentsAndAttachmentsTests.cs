/*
 * Drives the app through a card's Comments and Attachments tabs and checks each result twice: on
 * the rendered screen text and in what the server returns over HTTP. Most tests open the card
 * through OpenCard, act through the host's taps, menus and dialogs, and then read the server back
 * with Server or ServerText. The validation, download and cancel tests skip the UI. They build
 * Core services by hand through Fake.CoreServices and the container. Picked writes the files that
 * the picker hands back or that a check measures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using JalvaLix.Core;
using JalvaLix.Core.API;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Messages;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Utility;
using TinyIoC;
using TinyMessenger;
using Xunit;

namespace JalvaLix.Tests
{
	/// <summary>Jobs 27–31: a card's comments and attachments.</summary>
	public class CommentsAndAttachmentsTests
	{
		/// <summary>
		/// Both paths name board 100 and card 120, the card that OpenCard opens from the first row
		/// of the card list.
		/// </summary>
		internal const string Comments = "/API/Card/GetComments/100/120", Attachments = "/API/Card/GetAttachments/100/120";

		// Ann signed in, on the card "Write the login page" (board 100, card 120), with its Comments (1) or Attachments (2) tab shown.
		static App OpenCard(int tab)
		{
			var app = new App();
			// The App owns a running server and host, and the caller's using block never receives
			// it if sign-in or navigation throws, so it is disposed here before the exception is
			// rethrown.
			try
			{
				app.SignIn();
				app.Host.Item("cardsList", 0);
				app.Host.Tap("tab_icon", tab);
				return app;
			}
			catch
			{
				app.Dispose();
				throw;
			}
		}

		// The stand-in server's reply to Ann.
		static byte[] Server(string path)
		{
			using (var http = new HttpClient())
			{
				// This sends a GET with Basic credentials, which are the Base64 of
				// "email:password" in UTF-8. The status is not checked, so the body of an error
				// reply comes back as is.
				var request = new HttpRequestMessage(HttpMethod.Get, "http://acme.service.example" + path);
				request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("ann@acme.example:pass")));
				return http.Send(request).Content.ReadAsByteArrayAsync().Result;
			}
		}

		internal static string ServerText(string path) => Encoding.UTF8.GetString(Server(path));

		// A file of this size on the machine, for the stand-in's picker to hand back.
		static string Picked(string name, long length)
		{
			// The folder sits beside FilesDir, not inside it, so App's deletion of the device data
			// at start leaves picked files alone.
			var path = Path.Combine(App.FilesDir, "..", "picked", name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var bytes = new byte[length];
			// The fixed seed gives the same bytes for the same length on every run. A length of 0
			// writes an empty file.
			new Random(7).NextBytes(bytes);
			File.WriteAllBytes(path, bytes);
			return path;
		}

		[Fact]
		public void Job27_TheCommentsTabListsTheCardsCommentsNewestFirst()
		{
			using (var app = OpenCard(1))
			{
				var screen = app.Screen;
				Assert.Contains("== CardDetailsActivity \"Comments\"", screen);
				Assert.Contains("[0] Ann Archer | 03/15/2025 at 09:30:00 AM | Yes, later.", screen);
				Assert.Contains("[1] Bob Baker | 03/14/2025 at 02:05:09 PM | Should we add a reminder link?", screen);
			}
		}

		[Fact]
		public void Job28_ASavedCommentReachesTheServerAndTheBadgeAndAnEditShowsItsNewText()
		{
			using (var app = OpenCard(1))
			{
				app.Host.Menu("menu_newcomment");
				app.Host.Type("editText", "Looks good to me");
				app.Host.Menu("editMenuSaveComment");
				Assert.Contains("<p>Looks good to me</p>", ServerText(Comments));
				Assert.Matches(@"\[0\] Ann Archer \| .+ \| Looks good to me", app.Screen);
				// The count of 3 is the two comments that the card already lists plus the one just
				// saved.
				Assert.Contains("badge_tab_count TextView \"3\"", app.Screen);

				// Index 1 is the comment that was first before the save, now pushed down. The
				// check below shows that an edit keeps its original time.
				app.Host.Tap("cardCommentEditIcon", 1);
				Assert.Contains("editHeaderTitle TextView \"EDIT COMMENT\"", app.Screen);
				app.Host.Type("editText", "Yes, next week.");
				app.Host.Menu("editMenuSaveComment");
				Assert.Contains("[1] Ann Archer | 03/15/2025 at 09:30:00 AM | Yes, next week.", app.Screen);
				Assert.Contains("<p>Yes, next week.</p>", ServerText(Comments));
			}
		}

		[Fact]
		public void Job29_OpeningAnAttachmentDownloadsItsBytesWithProgressAndHandsThemToAViewer()
		{
			using (var app = OpenCard(2))
			{
				Assert.Contains("[0] Login notes | notes.txt | Ann Archer | 03/14/2025 at 10:00:00 AM", app.Screen);
				var progress = new List<ProgressOverlayMessage<ProgressOverlayState>>();
				// The subscription is made before the tap so that every progress message is
				// caught. The list is locked because messages may arrive on a thread other than
				// this one.
				TinyIoCContainer.Current.Resolve<IMessageService>().Subscribe<ProgressOverlayMessage<ProgressOverlayState>>(progress, m => { lock (progress) progress.Add(m); });

				app.Host.Tap("cardAttachmentText", 0);
				var view = app.Host.ExternalIntents.Last();
				Assert.Equal(Intent.ActionView, view.Action);
				Assert.Equal(Server("/API/Card/DownloadAttachment/100/120/150"), File.ReadAllBytes(view.Data.Path));
				lock (progress)
				{
					// The 32 bytes expected here are the length of the file the server holds for
					// attachment 150.
					Assert.Contains(progress, m => m.Content == ProgressOverlayState.Progress && m.Progress.Filename == "notes.txt" && m.Progress.BytesReceived == 32 && m.Progress.TotalBytes == 32);
					Assert.Contains(progress, m => m.Content == ProgressOverlayState.Stop);
				}

				// Offline, the file downloaded above opens again.
				app.Host.SetOnline(false);
				app.Host.Tap("cardAttachmentText", 0);
				// A fresh intent is raised, but it points at the same local path, so the second
				// open is served from the file that is already downloaded.
				Assert.NotSame(view, app.Host.ExternalIntents.Last());
				Assert.Equal(view.Data.Path, app.Host.ExternalIntents.Last().Data.Path);
			}
		}

		[Fact]
		public void Job30_APickedFileOrAPhotoIsUploadedAndTheBoardsRulesGiveTheirMessages()
		{
			using (var app = OpenCard(2))
			{
				var report = Picked("report.txt", 3000);
				app.Host.PickFile(report);
				app.Host.Menu("Menu_Action_NewAttachment");
				app.Host.DialogButton("Choose A File");
				app.Host.Type("AttachmentDescriptionEdit", "Q3 report");
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("[0] Q3 report | report.txt | Ann Archer", app.Screen);
				// This is one existing attachment plus the one just uploaded.
				Assert.Contains("badge_tab_count TextView \"2\"", app.Screen);
				var id = Attached("report.txt");
				Assert.Equal(File.ReadAllBytes(report), Server("/API/Card/DownloadAttachment/100/120/" + id));

				app.Host.Menu("Menu_Action_NewAttachment");
				app.Host.DialogButton("Capture Image With Camera");
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("] LeanPlannerPhoto.jpg | Ann Archer", app.Screen);
				var photo = Server("/API/Card/DownloadAttachment/100/120/" + Attached("LeanPlannerPhoto.jpg"));
				Assert.Equal(new byte[] { 0xFF, 0xD8 }, photo.Take(2));

				// Each file breaks one board rule. Its message must appear and be dismissed before
				// the next file is picked.
				foreach (var (name, length, message) in new[] { ("big.zip", 10000001L, "This card's board does not allow attachments of this file size."),
					("setup.exe", 10L, "This card's board does not allow attachments with the EXE file extension.") })
				{
					app.Host.PickFile(Picked(name, length));
					app.Host.Menu("Menu_Action_NewAttachment");
					app.Host.DialogButton("Choose A File");
					Assert.Contains(message, app.Screen);
					app.Host.DialogButton("OK");
				}
				// The three rows are the existing attachment, the report and the photo, so neither
				// rejected file was added.
				Assert.Contains("CardAttachments_List ListView 3 rows", app.Screen);
			}
		}

		// The id the server gave the card's attachment of this name.
		static long Attached(string fileName)
		{
			var text = ServerText(Attachments);
			// This finds the FileName entry, searches backwards from it for the nearest "Id": key,
			// and skips that key's 5 characters to reach the digits. For example,
			// …"Id":153,"FileName":"report.txt"… yields 153. It relies on Id coming before
			// FileName in the same object with no space after the colon.
			var at = text.LastIndexOf("\"Id\":", text.IndexOf("\"FileName\":\"" + fileName + "\"")) + 5;
			return long.Parse(new string(text.Skip(at).TakeWhile(char.IsDigit).ToArray()));
		}

		[Fact]
		public void Job31_AnEditedDescriptionAndADeleteReachTheServerAndTheList()
		{
			using (var app = OpenCard(2))
			{
				app.Host.Tap("cardAttachmentEditIcon", 0);
				app.Host.DialogButton("Edit Description");
				app.Host.Type("AttachmentDescriptionEdit", "Login notes v2");
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("[0] Login notes v2 | notes.txt", app.Screen);
				Assert.Contains("\"Description\":\"Login notes v2\"", ServerText(Attachments));

				Assert.Contains("badge_tab_count TextView \"1\"", app.Screen);
				// The network drops while the question is open: the delete is refused, not shown as done.
				app.Host.Tap("cardAttachmentEditIcon", 0);
				app.Host.DialogButton("Delete");
				// Going offline between the question and the answer makes the request fail as it
				// starts, so the delete cannot reach the server.
				app.Host.SetOnline(false);
				app.Host.DialogButton("Yes");
				Assert.Contains("toast \"An error occurred while deleting the attachment.", app.Screen);
				app.Host.SetOnline(true);

				app.Host.Tap("cardAttachmentEditIcon", 0);
				app.Host.DialogButton("Delete");
				Assert.Contains("Are you sure you want to delete notes.txt?", app.Screen);
				app.Host.DialogButton("Yes");
				Assert.Contains("CardAttachments_NoAttachments TextView \"Tap  +  to add an attachment\"", app.Screen);
				// The badge follows the list: none is shown for no attachments.
				Assert.DoesNotContain("badge_tab_count TextView \"1\"", app.Screen);
				Assert.DoesNotContain("notes.txt", ServerText(Attachments));
			}
		}

		[Fact]
		public void CommentsAndAttachmentsSavedOfflineAreListedFirst()
		{
			using (var app = OpenCard(2))
			{
				app.Host.Tap("tab_icon", 1);
				// The sync the start put off (3 s after My Cards) has run: it would send what is saved offline.
				Thread.Sleep(3000);
				app.Host.SetOnline(false);
				app.Host.Menu("menu_newcomment");
				app.Host.Type("editText", "Written on the train");
				app.Host.Menu("editMenuSaveComment");
				Assert.Contains("[0] Ann Archer | Added offline | Written on the train", app.Screen);

				app.Host.Tap("tab_icon", 2);
				app.Host.PickFile(Picked("draft.txt", 10));
				app.Host.Menu("Menu_Action_NewAttachment");
				app.Host.DialogButton("Choose A File");
				app.Host.Menu("saveCancelMenuDone");
				Assert.Contains("[0] draft.txt | Ann Archer | Added offline", app.Screen);
				Assert.Contains("[1] Login notes", app.Screen);
			}
		}

		[Fact]
		public void ACommentIsMeasuredAsHtmlAndAFileMeetsTheBoardsRulesInOrder()
		{
			var comment = new CardValidationService(new UrlValidationService()).CommentValidator();
			// The test pins the limit on the comment text as given, with 3986 characters valid and
			// 3987 not. A run of '<' characters fails at a shorter length.
			Assert.True(comment.IsValid(new string('a', 3986)));
			Assert.False(comment.IsValid(new string('a', 3987)));
			Assert.False(comment.IsValid(new string('<', 1000)));

			Fake.CoreServices();
			var validation = new AttachmentValidationService();
			Assert.True(validation.DescriptionValidator().IsValid(""));
			Assert.False(validation.DescriptionValidator().IsValid(new string('d', 4001)));
			TinyIoCContainer.Current.Register<ISecurityService>(new SecurityService(null));
			TinyIoCContainer.Current.Register<IAttachmentValidationService>(validation);
			TinyIoCContainer.Current.Register<IReachabilityManager>(Fake.Of<IReachabilityManager>());
			TinyIoCContainer.Current.Register<IAttachmentService>(new AttachmentService(null, validation, new LocalFileUtility(new TinyMessengerHub()), null, null, null, null, null, null, null));
			// With a leading space and mixed case in the disallowed list, "run.bat" must still be
			// rejected. The message shows the extension in capitals.
			var board = new Board { AllowAttachments = true, MaxFileSize = 1, DisallowedFileExtensions = " exe,BAT", BoardUsers = new List<User>() };
			var user = new UserContext(null, new User { Id = 1, Administrator = true });
			var model = new AttachmentsViewModel(new Card(), board, user);
			Func<string, string, string> check = (path, name) =>
			{
				string result = null;
				// The valid callback sets "valid" and the invalid one passes its message, so each
				// check returns whichever was called.
				model.HandleIsValid(path, name, () => result = "valid", m => result = m, user);
				return result;
			};

			Assert.Equal("The attachment you chose is not a valid file on your device.", check(Picked("none.txt", 0), "none.txt"));
			// big.bat breaks both the size rule and the extension rule. The size message is
			// expected, which pins size being checked before extension.
			Assert.Equal("This card's board does not allow attachments of this file size.", check(Picked("big.bat", 1001), "big.bat"));
			Assert.Equal("This card's board does not allow attachments with the BAT file extension.", check(Picked("run.bat", 1000), "run.bat"));
			Assert.Equal("The attachment you choose does not have a valid file name.", check(Picked("a.txt", 1000), ""));
			Assert.Equal("valid", check(Picked("a.txt", 1000), "a.txt"));
			board.AllowAttachments = false;
			Assert.Equal("Attachments cannot be added to this board.", check(Picked("a.txt", 1000), "a.txt"));
		}

		/// <summary>
		/// This list records every report in order and then runs the Then hook. The hook does
		/// nothing by default, and the cancel test replaces it.
		/// </summary>
		sealed class Reports : List<ProgressReporterBytes>, IProgress<ProgressReporterBytes>
		{
			public Action<ProgressReporterBytes> Then = r => { };

			public void Report(ProgressReporterBytes value)
			{
				Add(value);
				Then(value);
			}
		}

		[Fact]
		public async Task AStoredDownloadReportsItsProgressAndACancelStopsIt()
		{
			Fake.CoreServices();
			var hub = new TinyMessengerHub();
			var files = new LocalFileUtility(hub);
			var bytes = File.ReadAllBytes(Picked("download.bin", 200000));
			var path = Path.Combine(App.FilesDir, "AttachmentCache", "1");
			var reports = new Reports();

			Assert.True(await files.Store(path, new DownloadResult("download.bin", new MemoryStream(bytes), "application/octet-stream", bytes.Length), reports));
			Assert.Equal(bytes, File.ReadAllBytes(path));
			// The expected sequence is a start report at 0, one report at each 81920-byte step,
			// the total of 200000, and a final report repeating 200000 that marks the finish.
			Assert.Equal(new long[] { 0, 81920, 163840, 200000, 200000 }, reports.Select(r => r.BytesReceived));
			Assert.True(reports.First().IsStart && reports.Last().IsFinished && reports.All(r => r.TotalBytes == 200000));

			// A cancel is published from inside the first report past 0, so the store stops after
			// 81920 bytes and returns false.
			reports = new Reports { Then = r => { if (r.BytesReceived > 0) hub.Publish(new CancelFileTransferMessage(this)); } };
			Assert.False(await files.Store(path, new DownloadResult("download.bin", new MemoryStream(bytes), "application/octet-stream", bytes.Length), reports));
			Assert.Equal(new long[] { 0, 81920 }, reports.Select(r => r.BytesReceived));
		}
	}
}
