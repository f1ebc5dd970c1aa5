/*
 * Provides card views for a list that recycles views. Every section layout is inflated once per
 * new view, and the CardViewHolder is kept in the view's Tag. Before the shared Hydrate runs on a
 * reused view, all optional sections are hidden and the title line limit is restored, because
 * Hydrate only ever makes sections visible. Card alpha follows reachability: offline, a card is
 * dimmed unless the view model reports it available offline.
 */
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalvaLix.Core;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters.ViewHolders;

namespace JalvaLix.Droid.Views
{
	public class MyCardsViewProvider : CardViewProvider
	{
		/// <summary>
		/// Checked on each ToggleAlpha call to choose between the online and offline alpha rules.
		/// </summary>
		private readonly IReachabilityManager _reachabilityManager;
		/// <summary>
		/// Asked whether a card can be shown offline while there is no connection.
		/// </summary>
		private readonly ICardsViewModel _viewModel;

		public MyCardsViewProvider(Activity activity, 
            IReachabilityManager reachabilityManager,
            ICardsViewModel viewModel)
            : base(activity)
		{
			_reachabilityManager = reachabilityManager;
		    _viewModel = viewModel;
		}

		public CardView GetView(ViewGroup parent, Card card, View convertView)
		{
			// A convertView that is null or not a CardView is treated as absent, and a fresh view
			// is built.
			var view = convertView as CardView;
			CardViewHolder viewHolder;
			if (view == null)
			{
				view = GetCardView(parent, card);
				viewHolder = GetCardViewHolder(view);
				view.Tag = viewHolder;
			}
			else
			{
				viewHolder = (CardViewHolder)view.Tag;

				// Reset card stuff in case we are re-used
				viewHolder.CardTitle.SetMaxLines(5);
				// Every section Hydrate can show is set Gone here; a section left out of this
				// reset would stay visible from the previous card.
				viewHolder.CardHeaderBar.Visibility = viewHolder.ExternalCardId.Visibility = ViewStates.Gone;
				viewHolder.CardProgressSummary.Visibility = ViewStates.Gone;
				viewHolder.CardProgressSummaryTotal.Visibility = ViewStates.Gone;
				viewHolder.CardProgressSummaryOfText.Visibility = ViewStates.Gone;
				viewHolder.CardProgressSummaryCompleted.Visibility = ViewStates.Gone;
				viewHolder.CardProgressSummaryStatsUnavailable.Visibility = ViewStates.Gone;
				viewHolder.PrimaryAvatar.Visibility = ViewStates.Gone;
				viewHolder.SecondaryAvatar.Visibility = ViewStates.Gone;
				viewHolder.AdditionalUserCount.Visibility = ViewStates.Gone;
				viewHolder.CardIcon.Visibility = ViewStates.Gone;
				viewHolder.CardSizeContainer.Visibility = viewHolder.CardSize.Visibility = viewHolder.CardSizeLayout.Visibility = ViewStates.Gone;
				viewHolder.PriorityIcon.Visibility = ViewStates.Gone;
				viewHolder.BlockedIcon.Visibility = ViewStates.Gone;
				viewHolder.TagIcon.Visibility = ViewStates.Gone;
				viewHolder.DueDateIcon.Visibility = ViewStates.Gone;
				viewHolder.DueDateText.Visibility = ViewStates.Gone;
			}

			// This list has no lane, so null is passed as the lane view model.
			Hydrate(view, viewHolder, card, null);

			return view;
		}

		protected override void ToggleAlpha (View view, Card card)
		{
		    // Offline, the check starts through TaskUtility and then runs on the UI thread,
		    // awaiting the view model. Alpha is 1 only if the card is available offline and its Id
		    // is nonzero; otherwise it is 0.3.
		    if (!_reachabilityManager.HasConnection)
		    {
		        TaskUtility.Run(() => {
		            _activity.RunOnUiThread(async () => {
		                var isCacheAvailable = await _viewModel.IsAvailableOffline(card, JalvaLixApp.UserContext);
		                view.Alpha = isCacheAvailable && card.Id != 0 ? 1 : 0.3f;
		            });
		        });
		    }
            else
                {
                // Online, only a card whose Id is 0 is dimmed to 0.3.
                _activity.RunOnUiThread(() => { view.Alpha = card.Id != 0 ? 1 : 0.3f; });
            }
		}

		private CardView GetCardView(ViewGroup root, Card card)
		{
			// Unlike the board provider, every section is inflated whatever the card holds, so a
			// recycled view can display any later card. The card argument is used only to set
			// view.Card.
			var view = _activity.LayoutInflater.Inflate(Resource.Layout.my_cards_list_item, root, false) as CardView;
			
			_activity.LayoutInflater.Inflate(Resource.Layout.card_title_bar, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_progress_summary_bar, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_header_bar, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_progress_summary, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_avatar, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_avatar2, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_avatar_count, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_info_bar, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_priority_icon, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_object_blocked_icon, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_tag_icon, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_date_icon, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_date_text, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_icon, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_size, view, true);

			view.Card = card;

			return view;
		}
	}
}
