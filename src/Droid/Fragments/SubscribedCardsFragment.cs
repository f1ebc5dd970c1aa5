/*
 * Specializes the shared cards fragment for the subscribed list with its own title, layout and
 * tracking event. It acts on loaded and error messages only from the subscribed view model or
 * service. It keeps the base's empty Subscribe and Unsubscribe, so a completed sync does not
 * redraw it.
 */
using Android.OS;
using Android.Views;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Application;
using TinyMessenger;
using Xamarin;

namespace JalvaLix.Droid.Fragments
{
    public class SubscribedCardsFragment : CardsFragmentBase
    {
        /// <summary>
        /// Android recreates fragments through the parameterless constructor, so this one resolves
        /// the view model from the global container.
        /// </summary>
        public SubscribedCardsFragment() 
            : this(TinyIoC.TinyIoCContainer.Current.Resolve<ISubscribedCardsViewModel>())
        {
        }

        public SubscribedCardsFragment(ISubscribedCardsViewModel viewModel) 
            : base(viewModel)
        {

        }

        public override string Title { get { return "Subscribed"; } }
        protected override int LayoutId { get { return Resource.Layout.subscriberDashboard; } }
        protected override PageTrackingEvent PageTrackingEvent { get { return TrackingEvents.SubscribedCards; } }

        protected override bool IsRelevantMessage(TinyMessageBase message)
        {
            return message.Sender is ISubscribedCardsViewModel ||
                message.Sender is ISubscribedCardService;
        }        
    }
}
