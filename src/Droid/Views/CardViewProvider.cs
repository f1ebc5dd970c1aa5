/*
 * Shared base for card list providers that turns a Card into visible content on an inflated card
 * view, through a CardViewHolder of looked-up child views. Subclasses inflate the layout, build
 * the holder with GetCardViewHolder and then call Hydrate. Hydrate only sets text, colours and
 * images and makes sections Visible; it never hides anything, so a caller that reuses views must
 * reset visibility first. ToggleAlpha is the one abstract step and lets each subclass decide how a
 * card is faded. Remote avatar and icon images load through UrlImageViewHelper with a two-day
 * cache.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android.Text;
using Koush;
using JalvaLix.Core;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters.ViewHolders;
using JalvaLix.Droid.Utility;

namespace JalvaLix.Droid.Views
{
	public abstract class CardViewProvider
	{
		/// <summary>
		/// Passed as the default image for every assigned-user avatar load.
		/// </summary>
		private readonly Drawable _defaultAvatar;
		/// <summary>
		/// Gives subclasses access to the layout inflater, drawables, colours and the UI thread.
		/// </summary>
		protected readonly Activity _activity;

		protected CardViewProvider (Activity activity) 
		{
			_activity = activity;

			_defaultAvatar = ContextCompat.GetDrawable(activity, Resource.Drawable.icon_default_avatar);
		}

		protected abstract void ToggleAlpha(View view, Card card);

		/// <summary>
		/// Each section is guarded by the same CardHelper or CardViewModel test that decides
		/// whether BoardCardsViewProvider inflates it. This keeps holder fields that are null for a
		/// missing section from being touched.
		/// </summary>
		protected virtual void Hydrate(CardViewBase view, CardViewHolder viewHolder, Card card, ILaneViewModel laneViewModel)
		{
			view.Card = card;
			var userContext = new ActionContext(JalvaLixApp.UserContext);

			ToggleAlpha (view, card);
			var cardColor = card.Color.ToAndroidColor();
			viewHolder.CardRelativeLayout.SetBackgroundColor(cardColor);
			viewHolder.CardTitle.Text = card.Title;
			// Title lines start at 5 and shrink as other rows take room: one fewer for the header
			// bar and two fewer for the progress summary. A card with both gets 5 - 1 - 2 = 2
			// lines.
			viewHolder.CardTitle.SetMaxLines(5);

			if (CardHelper.ShowHeaderBar(card))
			{
				viewHolder.CardTitle.SetMaxLines(viewHolder.CardTitle.MaxLines - 1);
				// The header bar and the size badge use the same TweakColor(-0.5f, 1.3f) variant
				// of the card colour.
				viewHolder.CardHeaderBar.SetBackgroundColor(cardColor.TweakColor(-0.5f, 1.3f));
				viewHolder.ExternalCardId.Visibility = viewHolder.CardHeaderBar.Visibility = ViewStates.Visible;
				// The prefix and ID are joined with no separator and ellipsized at the end when
				// too long.
				viewHolder.ExternalCardId.Text = card.ExternalCardIdPrefix + card.ExternalCardID;
				viewHolder.ExternalCardId.Ellipsize = TextUtils.TruncateAt.End;
			}

			var cardVM = new CardViewModel(card);
			if (cardVM.ShowProgressSummary)
			{
				viewHolder.CardTitle.SetMaxLines(viewHolder.CardTitle.MaxLines - 2);
				viewHolder.CardProgressSummary.Visibility = ViewStates.Visible;
				// When progress is unavailable only the unavailable message is shown; otherwise
				// the completed, "of" and total texts appear. The bar and state icon are set in
				// both cases.
				if (cardVM.ProgressUnavailable)
				{
					viewHolder.CardProgressSummaryStatsUnavailable.Visibility = ViewStates.Visible;
					viewHolder.CardProgressSummaryStatsUnavailable.Text = Strings.StatsUnavailable;
				}
				else
				{
					viewHolder.CardProgressSummaryCompleted.Visibility = ViewStates.Visible;
					viewHolder.CardProgressSummaryCompleted.Text = cardVM.ProgressComplete;
					viewHolder.CardProgressSummaryOfText.Visibility = ViewStates.Visible;
					viewHolder.CardProgressSummaryTotal.Visibility = ViewStates.Visible;
					viewHolder.CardProgressSummaryTotal.Text = cardVM.ProgressTotal;
				}
				// The cast truncates, so 66.7 percent fills the bar to 66.
				viewHolder.CardProgressSummaryProgressBar.Progress = (int)cardVM.PercentComplete;
				viewHolder.CardProgressSummaryIcon
					.SetImageDrawable(ContextCompat.GetDrawable(_activity, GetImageFromProgressState(cardVM.ProgressSummaryState)));
			}

			if (CardHelper.ShowAssignedUsers(card))
			{
				// Indexes 0 and 1 are read only after ShowAssignedUsers and ShowSecondaryUser
				// pass. The count text is the remainder beyond the two avatars, so five assigned
				// users show "+3".
				var assignedUsers = card.AssignedUsers.ToArray();
				viewHolder.PrimaryAvatar.SetUrlDrawable(assignedUsers[0].AssignedUserId.AsAvatarUrl(userContext), _defaultAvatar, UrlImageViewHelper.CACHE_DURATION_TWO_DAYS);
				viewHolder.PrimaryAvatar.Visibility = ViewStates.Visible;
				if (CardHelper.ShowSecondaryUser(card))
				{
					viewHolder.SecondaryAvatar.SetUrlDrawable(assignedUsers[1].AssignedUserId.AsAvatarUrl(userContext), _defaultAvatar, UrlImageViewHelper.CACHE_DURATION_TWO_DAYS);
					viewHolder.SecondaryAvatar.Visibility = ViewStates.Visible;
					if (CardHelper.ShowAdditionalUserCount(card))
					{
						viewHolder.AdditionalUserCount.Text = string.Format("+{0}", (assignedUsers.Length - 2));
						viewHolder.AdditionalUserCount.Visibility = ViewStates.Visible;
						// Raises the count above its sibling views in drawing order.
						viewHolder.AdditionalUserCount.BringToFront();
					}
				}
			}

			DateTime date;
			// The date views are styled only when the helper allows a due date and the date
			// parses; otherwise they keep their current state.
			if (CardHelper.ShowDueDate(card) && CardHelper.TryParseDate(card, card.DueDate, out date))
			{
				var today = DateTime.Now;
				// TimeSpan.Days is the whole-day part truncated toward zero, so a date 12 hours
				// past still gives 0 and lands in the within-7-days branch. Only a date at least a
				// full day past counts as past due. Dates more than 7 days out get the grey clock
				// icon.
				if (date.Subtract(today).Days < 0) {
					viewHolder.DueDateText.SetTextColor (ColorUtility.GetColor (_activity,
						Resource.Color.PastDue));
					viewHolder.DueDateIcon.SetImageResource (Resource.Drawable.icon_pastDue);
				} else if (date.Subtract (today).Days <= 7) {
					viewHolder.DueDateText.SetTextColor (ColorUtility.GetColor (_activity,
						Resource.Color.DueSoon));
					viewHolder.DueDateIcon.SetImageResource (Resource.Drawable.icon_dueSoon);
				} else {
					viewHolder.DueDateText.SetTextColor (ColorUtility.GetColor (_activity,
						Resource.Color.DueSoon));
					viewHolder.DueDateIcon.SetImageResource (Resource.Drawable.icon_greyclock);
				}
				// Only the day of the month is shown, formatted with the invariant culture; a due
				// date on the 9th shows "9".
				viewHolder.DueDateText.Text = date.Day.ToString (CultureInfo.InvariantCulture);
				viewHolder.DueDateText.Visibility = ViewStates.Visible;
				viewHolder.DueDateIcon.Visibility = ViewStates.Visible;
			}

			if (CardHelper.ShowIcon(card))
			{
				// Unlike the avatars, the card icon is given no placeholder drawable.
				viewHolder.CardIcon.SetUrlDrawable(card.Icon.AsIconUrl(userContext), (Drawable)null, UrlImageViewHelper.CACHE_DURATION_TWO_DAYS);
				viewHolder.CardIcon.Visibility = ViewStates.Visible;
			}

			if (CardHelper.ShowSize(card))
			{
				viewHolder.CardSizeContainer.Visibility = viewHolder.CardSize.Visibility = viewHolder.CardSizeLayout.Visibility = ViewStates.Visible;
				viewHolder.CardSize.Text = card.Size.ToString();
				viewHolder.CardSize.SetBackgroundColor(cardColor.TweakColor(-0.5f, 1.3f));
			}

			if (CardHelper.ShowPriority(card))
			{
				// Only Critical, High and Low set an image; any other priority leaves the icon's
				// current image but still makes it visible.
				switch (card.Priority)
				{
					case PriorityType.Critical:
						viewHolder.PriorityIcon.SetImageDrawable(ContextCompat.GetDrawable(_activity, Resource.Drawable.icon_priority_critical));
						break;
					case PriorityType.High:
						viewHolder.PriorityIcon.SetImageDrawable(ContextCompat.GetDrawable(_activity, Resource.Drawable.icon_priority_high));
						break;
					case PriorityType.Low:
						viewHolder.PriorityIcon.SetImageDrawable(ContextCompat.GetDrawable(_activity, Resource.Drawable.icon_priority_low));
						break;
				}
				viewHolder.PriorityIcon.Visibility = ViewStates.Visible;
			}

			if (CardHelper.ShowBlocked(card))
			{
				viewHolder.BlockedIcon.Visibility = ViewStates.Visible;
			}

			if (CardHelper.ShowTags(card))
			{
				viewHolder.TagIcon.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// Looks up every child view a card may hold in one pass. FindViewById returns null for a
		/// section whose layout was not inflated into this view.
		/// </summary>
		protected CardViewHolder GetCardViewHolder (View view)
		{
			var viewHolder = new CardViewHolder {
				CardRelativeLayout = view.FindViewById<RelativeLayout> (Resource.Id.card_layout),
				CardTitle = view.FindViewById<TextView> (Resource.Id.card_title_bar),
				CardHeaderBar = view.FindViewById<RelativeLayout> (Resource.Id.card_header_bar),
				CardProgressSummary = view.FindViewById<RelativeLayout> (Resource.Id.card_progress_summary),
				CardProgressSummaryIcon = view.FindViewById<ImageView> (Resource.Id.card_progress_summary_image),
				CardProgressSummaryStatsUnavailable = view.FindViewById<TextView> (Resource.Id.card_stats_unavailable),
				CardProgressSummaryCompleted = view.FindViewById<TextView> (Resource.Id.card_completed_checklist_item),
				CardProgressSummaryOfText = view.FindViewById<TextView> (Resource.Id.card_of),
				CardProgressSummaryTotal = view.FindViewById<TextView> (Resource.Id.card_total_checklist_item),
				CardProgressSummaryProgressBar = view.FindViewById<ProgressBar> (Resource.Id.card_progress_bar_checklist_item),
				ExternalCardId = view.FindViewById<TextView> (Resource.Id.card_external_id),
				PrimaryAvatar = view.FindViewById<ImageView> (Resource.Id.card_avatar),
				SecondaryAvatar = view.FindViewById<ImageView> (Resource.Id.card_avatar2),
				AdditionalUserCount = view.FindViewById<TextView> (Resource.Id.card_users_count),
				CardIcon = view.FindViewById<ImageView> (Resource.Id.card_icon),
				CardSize = view.FindViewById<TextView> (Resource.Id.card_size),
				PriorityIcon = view.FindViewById<ImageView> (Resource.Id.card_priority_icon),
				BlockedIcon = view.FindViewById<ImageView> (Resource.Id.card_blocked_icon),
				TagIcon = view.FindViewById<ImageView> (Resource.Id.card_tags_icon),
				DueDateIcon = view.FindViewById<ImageView> (Resource.Id.card_date_icon),
				DueDateText = view.FindViewById<TextView> (Resource.Id.card_date_text),
				CardSizeContainer = view.FindViewById<LinearLayout> (Resource.Id.card_size_container),
				CardSizeLayout = view.FindViewById<LinearLayout> (Resource.Id.card_size_layout),
			};

			return viewHolder;
		}

		/// <summary>
		/// Both task states, and any state not listed, share the task icon; only the connection
		/// states get their own drawables.
		/// </summary>
		static int GetImageFromProgressState (ProgressSummaryState state)
		{
			switch (state)
			{
				case ProgressSummaryState.ConnectionsError: return Resource.Drawable.icon_dependency_error;
				case ProgressSummaryState.ConnectionsComplete: return Resource.Drawable.icon_dependency_complete;
				case ProgressSummaryState.ConnectionsNotComplete: return Resource.Drawable.icon_dependency_notComplete;
				case ProgressSummaryState.ConnectionsWarning: return Resource.Drawable.icon_dependency_warning;
				case ProgressSummaryState.ConnectionsUnavailable: return Resource.Drawable.icon_dependency_unavailable;
				case ProgressSummaryState.TasksComplete: return Resource.Drawable.icon_task;
				case ProgressSummaryState.TasksNotComplete: return Resource.Drawable.icon_task;
				default: return Resource.Drawable.icon_task;
			}
		}
	}
}
