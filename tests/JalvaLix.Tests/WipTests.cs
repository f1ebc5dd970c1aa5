/*
 * Tests how lanes count work in progress, how a card move records its state, and how lane view
 * models lay out nested lanes. Each test builds its own copy of the four-lane fixture from
 * Lanes(), so changes made in one test never reach another.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.ViewModels;
using TinyIoC;
using Xunit;

namespace JalvaLix.Tests
{
	public class WipTests
	{
		// To Do (no limit); Doing (limit 3) with Dev (no limit, cards of size 1 and 3) and Review (limit 1, one card).
		static List<Lane> Lanes()
		{
			return new List<Lane> {
				new Lane { Id = 1, Index = 0, Title = "To Do", ChildLaneIds = new List<long>(), Cards = { new Card { Id = 10, LaneId = 1, Index = 0 } } },
				new Lane { Id = 2, Index = 1, Title = "Doing", CardLimit = 3, ChildLaneIds = new List<long> { 3, 4 } },
				new Lane { Id = 3, Index = 0, Title = "Dev", ParentLaneId = 2, ChildLaneIds = new List<long>(), Cards = { new Card { Id = 30, LaneId = 3, Size = 1, Index = 0 }, new Card { Id = 31, LaneId = 3, Size = 3, Index = 1 } } },
				new Lane { Id = 4, Index = 1, Title = "Review", ParentLaneId = 2, CardLimit = 1, ChildLaneIds = new List<long>(), Cards = { new Card { Id = 40, LaneId = 4, Index = 0 } } },
			};
		}

		[Fact]
		public void ALaneCountsItsSublanesByCountOrSize()
		{
			var lanes = Lanes();
			Assert.Equal(WipState.None, lanes[0].GetWipState(lanes, false));
			// Doing counts its sublanes' cards: two in Dev plus one in Review makes 3, which
			// equals its limit of 3.
			Assert.Equal(WipState.AtLimit, lanes[1].GetWipState(lanes, false));
			Assert.Equal(WipState.AtLimit, lanes[3].GetWipState(lanes, false));

			// A fresh fixture is built before the size-based checks.
			lanes = Lanes();
			// Counted by size, the total is 1 + 3 from Dev plus 1 from the Review card, which has
			// no size set; 5 is over the limit of 3.
			Assert.Equal(5, lanes[1].GetWip(lanes, true));
			Assert.Equal(WipState.Over, lanes[1].GetWipState(lanes, true));
		}

		[Fact]
		public void AMoveTakesTheWorstStateOfTheDestinationAndItsParents()
		{
			var lanes = Lanes();
			var manager = new MoveCardStateManager();
			var card = lanes[0].Cards[0];

			manager.SelectCard(card.Id, 1, 0);
			Assert.True(manager.MoveInProgress);
			// Moving the To Do card into Review, which already holds its one allowed card, reports
			// Over. The card lands at position 1, after the existing card.
			var result = manager.SelectDestination(card, lanes[3], lanes, false);
			Assert.Equal(WipState.Over, result.WipState);
			Assert.Equal((4L, 1), (manager.State.DestinationLaneId, manager.State.NewPosition));

			manager.ResetToSource();
			// ResetToSource swaps the lanes and the positions, so the recorded move points back to
			// where the card came from.
			Assert.Equal((4L, 1L, 1, 0), (manager.State.SourceLaneId, manager.State.DestinationLaneId, manager.State.OldPosition, manager.State.NewPosition));

			// To Do has no limit, so moving the card back gives NotSet.
			Assert.Same(LaneWithWipState.NotSet, lanes[0].CalculateInheritedWipStatewithCard(card, lanes, false));
		}

		[Fact]
		public void MovingWithinOneParentIgnoresItsLimit()
		{
			var lanes = Lanes();
			var card = lanes[2].Cards[0];
			// Review's limit is set to zero so that only Doing could raise a state. The Dev card
			// already counts toward Doing, so the move adds nothing there.
			lanes[3].CardLimit = 0;

			Assert.Same(LaneWithWipState.NotSet, lanes[3].CalculateInheritedWipStatewithCard(card, lanes, false));
		}

		[Fact]
		public void ALaneModelFindsItsChildrenAndSiblingsAndMeasuresThem()
		{
			// The view model needs these services registered before it is built.
			Fake.CoreServices();
			TinyIoCContainer.Current.Register<ISecurityService>(new SecurityService(null));
			var user = new User { Id = 1, Administrator = true };
			var board = new Board { Lanes = Lanes(), BoardUsers = new List<User>() };
			var context = new ActionContext(new UserContext(null, user));

			var doing = new LaneViewModel(board, board.Lanes[1], 4, context);
			Assert.Equal(new long[] { 3, 4 }, doing.ChildLaneViewModels.Select(l => l.LaneId));
			var dev = (LaneViewModel)doing.ChildLaneViewModels[0];
			Assert.Equal(new long[] { 4 }, dev.SiblingLaneViewModels.Select(l => l.LaneId));
			// Doing's total of 3 comes from its sublanes, because Doing holds no cards itself.
			Assert.Equal((1, true, false, 3), (dev.Depth, dev.IsLeaf, doing.IsLeaf, doing.TotalCardCount));
			Assert.True(dev.ShowAddCard);

			var review = (LaneViewModel)doing.ChildLaneViewModels[1];
			Assert.Equal(dev.MeasuredSize.Width + review.MeasuredSize.Width, doing.MeasuredSize.Width);
			// Dev holds two cards and Review holds one, so Dev measures taller.
			Assert.True(dev.MeasuredSize.Height > review.MeasuredSize.Height);
			Assert.True(doing.MeasuredSize.Height > dev.MeasuredSize.Height);
		}
	}
}
