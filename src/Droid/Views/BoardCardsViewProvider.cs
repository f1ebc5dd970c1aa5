/*
 * Builds the board version of a card view, inflating only the sections a given card will show and
 * then filling them through the shared hydration in the base provider. GetView inflates a fresh
 * view on every call, with no recycling. The view holder's lookups for sections that were never
 * inflated come back null, and Hydrate skips those sections under the same CardHelper tests.
 * Info-row icons are chained right to left with LeftOf rules. MakeBitmap renders a detached card
 * off-screen into a standalone bitmap.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters.ViewHolders;
using View = Android.Views.View;

namespace JalvaLix.Droid.Views
{
	public class BoardCardsViewProvider : CardViewProvider
	{
		public BoardCardsViewProvider(Activity activity) 
			: base(activity)
		{
		}

		public BoardCardView GetView(ViewGroup parent, Card card, ILaneViewModel laneViewModel)
		{
			var view = GetCardView(parent, card);
			var viewHolder = GetCardViewHolder(view);

			Hydrate(view, viewHolder, card, laneViewModel);

			return view;
		}

		/// <summary>
		/// Gives board card views their lane view model before the shared hydration runs;
		/// MakeBitmap passes null here, and that null is assigned as is.
		/// </summary>
		protected override void Hydrate(CardViewBase view, CardViewHolder viewHolder, Card card, ILaneViewModel laneViewModel)
		{
			var bcv = view as BoardCardView;
			if (bcv != null)
			{
				bcv.LaneViewModel = laneViewModel;
			}
			base.Hydrate (view, viewHolder, card, laneViewModel);
		}

		/// <summary>
		/// Left empty, so board cards keep whatever alpha their layout gives them, unlike the
		/// reachability-based fading in MyCardsViewProvider.
		/// </summary>
		protected override void ToggleAlpha (View view, Card card){}

		/// <summary>
		/// Makes a bitmap of the card view.
		/// </summary>
		/// <returns>The bitmap.</returns>
		/// <param name="parent">Parent.</param>
		/// <param name="card">Card.</param>
		public Bitmap MakeBitmap(ViewGroup parent, Card card)
		{
			// The view is never attached to a parent, so no layout pass reaches it. It is measured
			// and laid out by hand to the exact width and height in its layout parameters before
			// the drawing cache can hold any pixels.
			var view = GetView(parent, card, null);
			view.DrawingCacheEnabled = true;
			view.Measure(View.MeasureSpec.MakeMeasureSpec(view.LayoutParameters.Width, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(view.LayoutParameters.Height, MeasureSpecMode.Exactly));
			view.Layout (0, 0, view.LayoutParameters.Width, view.LayoutParameters.Height);
			view.BuildDrawingCache();
			var viewBmp = view.DrawingCache;
			// The drawing cache belongs to the view and is dropped by DestroyDrawingCache just
			// below, so a separate ARGB_8888 copy is what gets returned.
			var bitmap = viewBmp.Copy (Bitmap.Config.Argb8888, false);
			view.DestroyDrawingCache ();
			view.DrawingCacheEnabled = false;
			
			return bitmap;
		}

		private BoardCardView GetCardView(ViewGroup root, Card card)
		{
			// Passing root with attach set to false reads the item's layout width and height into
			// layout parameters, which MakeBitmap measures against, without adding the view to
			// root.
			var view = _activity.LayoutInflater.Inflate(Resource.Layout.board_card_list_item, root, false) as BoardCardView;

			_activity.LayoutInflater.Inflate(Resource.Layout.card_title_bar, view, true);
			_activity.LayoutInflater.Inflate(Resource.Layout.card_progress_summary_bar, view, true);
			
			if (CardHelper.ShowHeaderBar(card))
			{
				_activity.LayoutInflater.Inflate(Resource.Layout.card_header_bar, view, true);
			}

			var cardVM = new CardViewModel(card);
			if (cardVM.ShowProgressSummary)
			{
				_activity.LayoutInflater.Inflate(Resource.Layout.card_progress_summary, view, true);
			}

			if (CardHelper.ShowAssignedUsers(card))
			{
				_activity.LayoutInflater.Inflate(Resource.Layout.card_avatar, view, true);
				if (CardHelper.ShowSecondaryUser(card))
				{
					_activity.LayoutInflater.Inflate(Resource.Layout.card_avatar2, view, true);
				}
				if (CardHelper.ShowAdditionalUserCount(card))
				{
					_activity.LayoutInflater.Inflate(Resource.Layout.card_avatar_count, view, true);
				}
	        }

            if (CardHelper.ShowInfoBar(card))
            {
                _activity.LayoutInflater.Inflate(Resource.Layout.card_info_bar, view, true);
			}
			
			// Each shown info icon is placed left of the most recently added one, so the row fills
			// from the right in the order priority, blocked, tags, due date. For example, with
			// priority hidden and blocked and tags shown, blocked keeps its layout position and
			// tags sits left of it.
			var infoViews = new List<View>();
			if (CardHelper.ShowPriority(card))
			{
				var priorityView = GetInflatedView(Resource.Layout.card_priority_icon, view);
				infoViews.Add(priorityView);
			}

			if (CardHelper.ShowBlocked(card))
			{
				var blockedView = GetInflatedView(Resource.Layout.card_object_blocked_icon, view);

				if (infoViews.Any())
                {
                    ((RelativeLayout.LayoutParams)blockedView.LayoutParameters).AddRule(LayoutRules.LeftOf, infoViews.Last().Id);
				}

				infoViews.Add(blockedView);
			}

			if (CardHelper.ShowTags(card))
			{
				var tagView = GetInflatedView(Resource.Layout.card_tag_icon, view);
				if (infoViews.Any())
                {
                    ((RelativeLayout.LayoutParams)tagView.LayoutParameters).AddRule(LayoutRules.LeftOf, infoViews.Last().Id);
				}
				infoViews.Add(tagView);
			}

			if (CardHelper.ShowDueDate(card))
			{
				var dueDateIconView = GetInflatedView(Resource.Layout.card_date_icon, view);
				if (infoViews.Any())
                {
                    ((RelativeLayout.LayoutParams)dueDateIconView.LayoutParameters).AddRule(LayoutRules.LeftOf, infoViews.Last().Id);
				}

				// The date text below is chained to this icon but is not added to infoViews,
				// because nothing in the row is placed after it.
				infoViews.Add(dueDateIconView);

				// The date icon is added to infoViews, so the date text is positioned left of the
				// icon.
				var dateTextView = GetInflatedView(Resource.Layout.card_date_text, view);
				if (infoViews.Any())
                {
                    ((RelativeLayout.LayoutParams)dateTextView.LayoutParameters).AddRule(LayoutRules.LeftOf, infoViews.Last().Id);
				}
			}

			// Status views chain to the right instead: the size view sits right of the card icon
			// when both are shown, and otherwise keeps its layout position.
			var statusViews = new List<View>();
			if (CardHelper.ShowIcon(card))
			{
				var iconView = GetInflatedView(Resource.Layout.card_icon, view);
				statusViews.Add(iconView);
			}

			if (CardHelper.ShowSize(card))
			{
				var sizeView = GetInflatedView(Resource.Layout.card_size, view);
				if (statusViews.Any())
                {
                    ((RelativeLayout.LayoutParams)sizeView.LayoutParameters).AddRule(LayoutRules.RightOf, statusViews.Last().Id);
				}
            }

			return view;
		}

		/// <summary>
		/// Inflate with attachToRoot set to true returns the root rather than the new view, so the
		/// new view is read back as root's last child. This works only when each resource adds
		/// exactly one child.
		/// </summary>
		View GetInflatedView (int resourceId, ViewGroup root)
		{
			_activity.LayoutInflater.Inflate(resourceId, root, true);
			return root.GetChildAt(root.ChildCount - 1);
		}
	}
}
