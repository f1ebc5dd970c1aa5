/*
 * Reuses MyCardsViewModel as is, handing it the assigned-card service resolved from the container.
 */
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Interfaces;
using TinyIoC;

namespace JalvaLix.Core.ViewModels
{
    public class AssignedCardsViewModel : MyCardsViewModel, IAssignedCardsViewModel
    {
        public AssignedCardsViewModel()
            : base(TinyIoCContainer.Current.Resolve<IAssignedCardService>())
        {
        }
    }
}
