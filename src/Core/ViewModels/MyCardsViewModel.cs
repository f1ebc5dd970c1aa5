/*
 * Loads a user's cards through an injected card service, resolving the messaging, local storage,
 * connectivity and offline services from the TinyIoC container. GetAllCards returns cards
 * directly, while LoadCards and LoadMoreCards drive paged loading through LoadCardsImpl and report
 * progress by publishing messages. Both load paths check connectivity first and consult
 * IsLoadingCards so that a running load is not started again. RefreshCards clears stored cards and
 * then goes through LoadCards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using TinyIoC;

namespace JalvaLix.Core.ViewModels
{
	public abstract partial class MyCardsViewModel : ICardsViewModel
	{
		private readonly IMyCardsService _myCardsService;
		private readonly ILocalStorageService _localStorageService;
		private readonly ILog log;
		private readonly IMessageService _messageService;
		private readonly IReachabilityManager _reachabilityManager;
		private readonly IOfflineService _offlineService;
		/// <summary>
		/// LoadCards resets this page index to zero so that loading restarts from the first page.
		/// </summary>
		private int page = 0;

		protected MyCardsViewModel(IMyCardsService myCardsService)
		{
			_myCardsService = myCardsService;
			_messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			_localStorageService = TinyIoCContainer.Current.Resolve<ILocalStorageService>();
			_reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
			_offlineService = TinyIoCContainer.Current.Resolve<IOfflineService>();
			log = LogManager.GetLogger(GetType());
		}

		/// <summary>
		/// While this is true, LoadMoreCards returns early and LoadCards only sends the
		/// stop-loading message.
		/// </summary>
		public bool IsLoadingCards { get; private set; }

		public async Task<List<Card>> GetAllCards(UserContext userContext, CardProgress? cardProgress = null)
		{
			List<Card> cards;
			try
			{
				cards = await _myCardsService.GetAllCards(userContext.ToActionContext());
				log.Debug("GetAllCards called returning {0} cards.", cards.Count);
			}
			catch (System.Exception ex)
			{
				log.Error(ex);
				_messageService.PublishAsync(new CardsLoadErrorMessage(this));
				cards = new List<Card>();
			}
			return cards;
		}

		public async Task LoadMoreCards(UserContext userContext)
		{
			// Without a connection no further page is requested and no message is sent.
			if (!_reachabilityManager.HasConnection) return;
			var allPagesLoaded = await AllPagesLoaded(userContext);
			log.Debug("LoadMoreCards called, isLoadingCards = {0}, allPagesLoaded value = {1}.", IsLoadingCards, allPagesLoaded);
			if (IsLoadingCards || allPagesLoaded) return;
			// if not loading existing cards and not loading any more cards
			SendStartLoadingMessages();
			await LoadCardsImpl(userContext);
			// The start and stop loading-icon messages bracket only this extra-page load.
			SendStopLoadingMessages();
		}

		public async Task LoadCards(UserContext userContext)
		{
			log.Debug("LoadCards called");
			if (userContext == null)
			{
				log.Warn("LoadCards UserContext was null.");
				return;
			}

			// Offline, CardsLoadedMessage is still published so listeners can finish waiting, and
			// nothing is fetched.
			if (!_reachabilityManager.HasConnection)
			{
				log.Debug("LoadCards offline");
				_messageService.PublishAsync(new CardsLoadedMessage(this));
				return;
			}
			// Load cards from the beginning
			page = 0;
			// A load already in progress is not restarted, but the page index has already been
			// reset to zero.
			if (IsLoadingCards)
			{
				SendStopLoadingMessages();
				return;
			}

			await LoadCardsImpl(userContext);
		}

		public async Task RefreshCards(UserContext userContext)
		{
			// Stored cards are removed first, so the LoadCards call that follows starts again from
			// page zero.
			await _localStorageService.RemoveCards(userContext.ToActionContext(), true);
			await LoadCards(userContext);
		}

		public async Task<bool> AllPagesLoaded(UserContext userContext)
		{
			return await _myCardsService.AreAllPagesLoaded(userContext.ToActionContext());
		}

		public async Task<bool> IsAvailableOffline(Card card, UserContext userContext)
		{
			return await _offlineService.IsAvailable(card, userContext.ToActionContext());
		}

		private void SendStartLoadingMessages()
		{
			_messageService.Publish(new LoadingIconMessage<LoadingIconState>(this, LoadingIconState.Start));
		}

		public void SendStopLoadingMessages()
		{
			_messageService.Publish(new LoadingIconMessage<LoadingIconState>(this, LoadingIconState.Stop));
		}
	}
}
