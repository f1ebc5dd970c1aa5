/*
 * Supplies the shared card view model behaviour backed by the subscribed-card service resolved
 * from TinyIoC.
 */
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using TinyIoC;

namespace JalvaLix.Core.ViewModels
{
	public class SubscribedCardsViewModel : MyCardsViewModel, ISubscribedCardsViewModel
	{
		public SubscribedCardsViewModel() : base((TinyIoCContainer.Current.Resolve<ISubscribedCardService>()) )
		{
		}
	}
}
