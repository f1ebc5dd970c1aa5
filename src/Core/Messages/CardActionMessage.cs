/*
 * Messenger message bundling a lane view model and a card, both fixed at construction through
 * private setters.
 */
using JalvaLix.Core.ViewModels;
using JalvaLix.Core.Domain;
using TinyMessenger;

namespace JalvaLix.Core.Messages {

	public class CardActionMessage : TinyMessageBase {

		public CardActionMessage(object sender, ILaneViewModel laneViewModel, Card card)
			: base(sender) {

			this.LaneViewModel = laneViewModel;
			this.Card = card;
		}

		public ILaneViewModel LaneViewModel { get; private set; }
		public Card Card { get; private set; }
	}
}
