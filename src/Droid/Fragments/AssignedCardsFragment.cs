/*
 * Specializes the shared cards fragment for the assigned list by supplying its title, layout and
 * tracking event. It acts only on messages sent by the assigned view model or service. It also
 * hooks the base's sync-completed handler, which the base attaches on resume and detaches on
 * pause, so a finished sync redraws the cards.
 */
using Android.OS;
using Android.Views;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Tracking;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Application;
using TinyMessenger;
using Xamarin;

namespace JalvaLix.Droid.Fragments
{
    public class AssignedCardsFragment : CardsFragmentBase
    {
        /// <summary>
        /// Android recreates fragments through the parameterless constructor, so this one resolves
        /// the view model from the global container.
        /// </summary>
        public AssignedCardsFragment() 
            : this(TinyIoC.TinyIoCContainer.Current.Resolve<IAssignedCardsViewModel>())
        {
        }

        public AssignedCardsFragment(IAssignedCardsViewModel viewModel)
            : base(viewModel)
		{

		}

        public override string Title { get { return "Assigned"; } }
        protected override int LayoutId { get { return Resource.Layout.cardsfragmentbase; } }
        protected override PageTrackingEvent PageTrackingEvent { get { return TrackingEvents.AssignedCards; } }

        protected override bool IsRelevantMessage(TinyMessageBase message)
        {
            return message.Sender is IAssignedCardsViewModel ||
                message.Sender is IAssignedCardService;
        }

        protected override void Subscribe()
        {
            // When no sync service exists the hookup is skipped, and the matching check in
            // Unsubscribe keeps the pair balanced.
            if (JalvaLixApp.SyncService != null)
                JalvaLixApp.SyncService.SyncCompleted += HandleSyncCompleted;
        }

        protected override void Unsubscribe()
        {
            if (JalvaLixApp.SyncService != null)
                JalvaLixApp.SyncService.SyncCompleted -= HandleSyncCompleted;
        }
    }
}
