/*
 * Runs both API processors against an HttpListener on a free loopback port, whose background loop
 * answers each request with the status and body stored for its path. A test stores a reply first,
 * then posts and checks the decoded card or the ResponseCode of the thrown JalvaLixAPIException.
 * The legacy processor reads codes from an envelope in the body, and the REST one uses the bare
 * body and the HTTP status.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using TinyMessenger;
using Xunit;

namespace JalvaLix.Tests
{
	/// <summary>
	/// The two processors against a listener on this machine that answers each path with a given
	/// status and body.
	/// </summary>
	public class ApiProcessorTests : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly Dictionary<string, (int Status, string Body)> _replies = new Dictionary<string, (int, string)>();
		readonly BasicAccountAuthorization _account;
		readonly LegacyApiProcessor _legacy;
		readonly RestApiProcessor _rest;

		public ApiProcessorTests()
		{
			var settings = Fake.CoreServices();
			// Port 0 lets the system choose a free port, and the probe stops so the listener can
			// bind it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			_listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			_listener.Start();
			Task.Run(Serve);
			_account = new BasicAccountAuthorization { Hostname = "127.0.0", Domain = $"1:{port}", Protocol = "http", Username = "ann", Password = "pass" };
			var hub = new TinyMessengerHub();
			_legacy = new LegacyApiProcessor(Fake.Of<ISystemInfoProvider>(), hub, Fake.Of<ILocalFileUtility>(), settings);
			_rest = new RestApiProcessor(Fake.Of<ISystemInfoProvider>(), hub, Fake.Of<ILocalFileUtility>(), settings);
		}

		async Task Serve()
		{
			while (_listener.IsListening) {
				HttpListenerContext context;
				// Closing the listener in Dispose makes this call throw, which ends the loop.
				try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
				// A test must store a reply for each path it calls, because an unknown path throws
				// here and ends the loop.
				var reply = _replies[context.Request.Url.AbsolutePath];
				var bytes = Encoding.UTF8.GetBytes(reply.Body);
				context.Response.StatusCode = reply.Status;
				context.Response.ContentType = "application/json";
				await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			_listener.Close();
		}

		async Task<ResponseCode> Fails(ApiProcessor processor, string path, int status, string body)
		{
			_replies[path] = (status, body);
			var error = await Assert.ThrowsAsync<JalvaLixAPIException>(() => processor.Post<Card>(_account, path, new { }));
			return error.ResponseCode;
		}

		[Fact]
		public async Task LegacyRepliesAreReadFromTheirEnvelope()
		{
			_replies["/API/Card/Detail/1/5"] = (200, "{\"ReplyCode\":200,\"ReplyText\":\"ok\",\"ReplyData\":{\"Id\":5,\"Title\":\"Fix\"}}");
			var card = await _legacy.Post<Card>(_account, "/API/Card/Detail/1/5", new { });
			Assert.Equal((5L, "Fix"), (card.Id, card.Title));

			_replies["/API/Card/Empty"] = (200, "{\"ReplyCode\":203,\"ReplyText\":\"ok\",\"ReplyData\":null}");
			// The path has no leading slash yet must reach /API/Card/Empty. Reply code 203 with
			// null data gives null, not an error.
			Assert.Null(await _legacy.Post<Card>(_account, "API/Card/Empty", new { }));

			// The legacy processor maps codes in the envelope even under HTTP 200: 900 is a WIP
			// override and 100 is no data.
			Assert.Equal(ResponseCode.WipOverrideCommentRequired, await Fails(_legacy, "/kanban/wip", 200, "{\"ReplyCode\":900,\"ReplyText\":\"Over the limit\"}"));
			Assert.Equal(ResponseCode.NoData, await Fails(_legacy, "/API/none", 200, "{\"ReplyCode\":100,\"ReplyText\":\"No account\"}"));
			Assert.Equal(ResponseCode.UnauthorizedAccess, await Fails(_legacy, "/API/denied", 401, ""));
			Assert.Equal(ResponseCode.SystemException, await Fails(_legacy, "/API/broken", 500, "oops"));

			_replies["/API/missing"] = (200, "{\"ReplyCode\":404,\"ReplyText\":\"Card not Found\"}");
			var missing = await Assert.ThrowsAsync<JalvaLixAPIException>(() => _legacy.Post<Card>(_account, "/API/missing", new { }));
			// The message is the fixed CARD_NOT_FOUND text, not the reply text.
			Assert.Equal((ResponseCode.NotFound, JalvaLixAPIException.CARD_NOT_FOUND), (missing.ResponseCode, missing.Message));
		}

		[Fact]
		public async Task RestRepliesAreBareJsonOrErrors()
		{
			_replies["/node/api/card/7"] = (200, "{\"Id\":7,\"Title\":\"Seven\"}");
			Assert.Equal(7L, (await _rest.Post<Card>(_account, "/node/api/card/7", new { })).Id);

			Assert.Equal(ResponseCode.NotFound, await Fails(_rest, "/node/api/card/8", 404, "{\"message\":\"Card not found\"}"));
			Assert.Equal(ResponseCode.UnprocessableEntity, await Fails(_rest, "/io/organizationLookups", 422, "{\"type\":\"emailNotFound\",\"message\":\"No account\"}"));
			Assert.Equal(ResponseCode.UnauthorizedAccess, await Fails(_rest, "/node/denied", 401, ""));

			// A 422 of type wipLane becomes a WIP override whose message names the lane taken from
			// the data.
			_replies["/node/api/card/9/tasks"] = (422, "{\"type\":\"wipLane\",\"message\":\"WIP\",\"data\":{\"lanes\":[{\"laneTitle\":\"Doing\"}]}}");
			var wip = await Assert.ThrowsAsync<JalvaLixAPIException>(() => _rest.Post<Card>(_account, "/node/api/card/9/tasks", new { }));
			Assert.Equal(ResponseCode.WipOverrideCommentRequired, wip.ResponseCode);
			Assert.Contains("Doing", wip.Message);
		}
	}
}
