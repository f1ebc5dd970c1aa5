using System;
using System.Threading.Tasks;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;

namespace JalvaLix.Core.ViewModels
{
	public abstract partial class MyCardsViewModel
	{
		/// <summary>
		/// Loads the next page and publishes CardsLoadedMessage. A failure publishes
		/// CardsLoadErrorMessage and leaves that page to be loaded again.
		/// </summary>
		private async Task LoadCardsImpl(UserContext userContext)
		{
			IsLoadingCards = true;
			try
			{
				await _myCardsService.LoadCards(++page, userContext.ToActionContext());
				_messageService.PublishAsync(new CardsLoadedMessage(this));
			}
			catch (Exception ex)
			{
				page--;
				log.Error(ex);
				_messageService.PublishAsync(new CardsLoadErrorMessage(this));
			}
			finally
			{
				IsLoadingCards = false;
			}
		}
	}
}
