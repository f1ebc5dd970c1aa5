/*
 * Checks how DeepLinkService turns link text into typed deep links. It covers card, taskboard-card
 * and board links, add-device, environment-override and feature links, and text that is not a link
 * at all. Both https links and the jalvalixco scheme are parsed, and the results are compared
 * field by field.
 */
using JalvaLix.Core.ApplicationServices;
using Xunit;

namespace JalvaLix.Tests
{
	public class DeepLinkTests
	{
		readonly DeepLinkService _service;

		public DeepLinkTests()
		{
			// Registers Core's settings, message service and logging in the container before the
			// service is built. The service gets null for both of its constructor arguments.
			Fake.CoreServices();
			_service = new DeepLinkService(null, null);
		}

		[Fact]
		public void CardBoardAndTaskboardLinksCarryTheirIds()
		{
			var task = Assert.IsType<CardDeepLink>(_service.GetDeepLink("https://acme.service.example/boards/view/10/20/30"));
			// Three numbers after boards/view give the taskboard action, read in order as board
			// 10, taskboard 20 and card 30.
			Assert.Equal((CardDeepLinkAction.ViewTaskboardCard, 10L, 20L, 30L), (task.Action, task.BoardId, task.TaskBoardId, task.CardId));
			Assert.True(task.IsUniversal);

			// The custom scheme with mixed case still parses. The organization comes out
			// lowercased, and the link is not universal, unlike the https form.
			var card = Assert.IsType<CardDeepLink>(_service.GetDeepLink("jalvalixco://Acme.service.example/Boards/View/10/20"));
			Assert.Equal(("acme", "service.example", 10L, 20L), (card.Organization, card.Domain, card.BoardId, card.CardId));
			Assert.False(card.IsUniversal);

			var board = Assert.IsType<BoardDeepLink>(_service.GetDeepLink("https://acme.service.example/boards/view/10"));
			Assert.Equal(10L, board.BoardId);
		}

		[Fact]
		public void DeviceEnvironmentAndFeatureLinks()
		{
			// The device token is lowercased: A1B2 becomes a1b2.
			Assert.Equal("a1b2", Assert.IsType<AddDeviceDeepLink>(_service.GetDeepLink("https://acme.service.example/adduserdevice/A1B2")).Token);
			Assert.Equal("http", Assert.IsType<OverrideEnvironmentDeepLink>(_service.GetDeepLink("https://login.service.example/overrideenvironment/http")).Protocol);

			// The feature name and the enabled flag come from the path segments after feature.
			var feature = Assert.IsType<FeaturizationDeepLink>(_service.GetDeepLink("jalvalixco://feature/notifications/enabled/false"));
			Assert.Equal(("notifications", false), (feature.Feature, feature.Enabled));
		}

		[Theory]
		[InlineData(null)]
		[InlineData("not a url")]
		[InlineData("https://acme.service.example/boards/list")]
		[InlineData("https://service.example/boards/view/10")]
		public void OtherTextIsNoLink(string url)
		{
			// All of these give null: a null string, non-URL text, a boards path other than view,
			// and a host with no organization in front of the domain.
			Assert.Null(_service.GetDeepLink(url));
		}
	}
}
