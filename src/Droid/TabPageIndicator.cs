/*
 * Builds a horizontally scrolling tab strip that follows a ViewPager. NotifyDataSetChanged creates
 * one text or icon tab for each adapter page. Clicking a tab moves the pager, and the pager's
 * page-change callbacks come back through OnPageSelected to mark and scroll to the selected tab.
 * CurrentItem keeps the pager, the tabs' selected flags and the scroll position in step, and it
 * throws until SetViewPager has bound a pager. Tab widths are capped during measurement through
 * MaxTabWidth, and badge counts arrive as UpdateTabTitleMessage between Subscribe and UnSubscribe.
 */
using System;
using System.Linq.Expressions;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Util;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Models;
using JalvaLix.Core.Utility;
using JalvaLix.Droid.Activities;
using JalvaLix.Droid.Application;
using JalvaLix.Droid.Interfaces;
using JalvaLix.Droid.Utility;
using TinyIoC;
using Math = Java.Lang.Math;
using Object = Java.Lang.Object;
using Enum = System.Enum;

namespace JalvaLix.Droid
{
	/// <summary>
	/// Passes no tab manager, so the base badge handler ignores every UpdateTabTitleMessage.
	/// </summary>
	public class MyCardsTabPageIndicator : TabPageIndicator
	{
		public MyCardsTabPageIndicator(MyCardsActivity context) : base(context, null)
		{
		}
	}
	/// <summary>
	/// Also built without a tab manager; DrawActionBarTabs gives this type a blue background.
	/// </summary>
	public class TasksTabPageIndicator : TabPageIndicator
	{
		public TasksTabPageIndicator(Activity context) : base(context, null)
		{
		}
	}

	/// <summary>
	/// Tab strip for one card's details screen; it applies badge updates only to the card it was
	/// created for.
	/// </summary>
	public class CardDetailsTabPageIndicator : TabPageIndicator
	{
		/// <summary>
		/// Card id captured at construction and compared with each incoming message's CardId.
		/// </summary>
		private readonly long _cardId;

		public CardDetailsTabPageIndicator(CardDetailsActivity context, ICardDetailsTabManager tabManager) : base(context, tabManager)
		{
			// The card id is read on the next line, so the activity, its view model and the card
			// must all be present.
			Throw.IfAnyNull(() => context, () => context.ViewModel, () => context.ViewModel.Card);
			_cardId = context.ViewModel.Card.Id;
		}

		/// <summary>
		/// The constructor only accepts a CardDetailsActivity, so this cast yields that instance.
		/// </summary>
		private CardDetailsActivity Activity
		{
			get { return _activity as CardDetailsActivity; }
		}

		/// <summary>
		/// Hooks the activity's handler and then the base badge subscription; UnSubscribe removes
		/// both in the same order.
		/// </summary>
		public override void Subscribe()
		{
			PageSelected += Activity.OnTabPageSelected;
			base.Subscribe();
		}

		public override void UnSubscribe()
		{
			PageSelected -= Activity.OnTabPageSelected;
			base.UnSubscribe();
		}

		protected override void OnUpdateTabTitleMessage(UpdateTabTitleMessage message)
		{
			// ignore tab updates for other cards
			if (_cardId != message.CardId)
				return;

			// The view lookup and badge change run through RunOnUiThread so the views are changed
			// on the UI thread.
			_activity.RunOnUiThread(() =>
			{
				int position = tabManager.GetPosition(message.Tab);
				// Only an IconTabView at that position is updated, because text tabs have no
				// badge.
				var tab = tabLayout.GetChildAt(position) as IconTabView;
				if (tab != null)
					tab.SetBadgeCount(message.Count);
			});
		}
	}

	/// <summary>
	/// Serves as the bound pager's page-change listener and re-raises its callbacks as C# events.
	/// </summary>
	public abstract class TabPageIndicator : HorizontalScrollView, ViewPager.IOnPageChangeListener
	{
		protected readonly ICardDetailsTabManager tabManager;
		/// <summary>
		/// Pending scroll-to-tab action, kept so a newer selection can cancel it and so it can be
		/// posted again after the view is reattached.
		/// </summary>
		private Runnable tabSelector;

		protected readonly PageIndicatorLinearLayout tabLayout;

		private ViewPager viewPager;

		/// <summary>
		/// Upper limit for a single tab's width, recomputed in OnMeasure; -1 means no limit.
		/// </summary>
		private int maxTabWidth;
		/// <summary>
		/// Index last set through CurrentItem, reused to recenter after a size change and to
		/// reselect after the tabs are rebuilt.
		/// </summary>
		private int selectedTabIndex;

		private readonly IMessageService messageService;
		/// <summary>
		/// Null when the context is not an Activity.
		/// </summary>
		protected Activity _activity;

		public event TabReselectedEventHandler TabReselected;
		public event PageScrollStateChangedEventHandler PageScrollStateChanged;
		public event PageSelectedEventHandler PageSelected;
		public event PageScrolledEventHandler PageScrolled;

		protected TabPageIndicator(Context context, ICardDetailsTabManager tabManager)
			: this(context, null, tabManager)
		{
		}

		protected TabPageIndicator(Context context, IAttributeSet attrs, ICardDetailsTabManager tabManager)
			: base(context, attrs)
		{
			// The cards and tasks strips pass null here, which OnUpdateTabTitleMessage checks for.
			this.tabManager = tabManager;
			HorizontalScrollBarEnabled = false;
			
			_activity = context as Activity;

			// Resolved from the global container at construction, so an IMessageService must be
			// registered before any indicator is built.
			messageService = TinyIoCContainer.Current.Resolve<IMessageService>();
			
			tabLayout = new PageIndicatorLinearLayout(context, Resource.Attribute.vpiTabPageIndicatorStyle);
			// The width wraps its content so the row can grow wider than the scroll view and
			// scroll; the height fills it.
			AddView(tabLayout, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent));
		}

		public ICardDetailsTabManager TabManager
		{
			get { return tabManager; }
		}

		public int MaxTabWidth
		{
			get { return maxTabWidth; }
		}

		public virtual void Subscribe()
		{
			// Registers this instance for badge updates; UnSubscribe removes every subscription
			// this instance holds.
			messageService.Subscribe<UpdateTabTitleMessage>(this, OnUpdateTabTitleMessage);
		}

		public virtual void UnSubscribe()
		{
			messageService.Unsubscribe(this);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasureSpecMode widthMode = MeasureSpec.GetMode(widthMeasureSpec);
			// With an exact width, the row is stretched to at least the viewport so the weighted
			// tabs share the space.
			bool fillViewport = widthMode == MeasureSpecMode.Exactly;
			FillViewport = fillViewport;

			int childCount = tabLayout.ChildCount;
			// For example, a width of 1000 px gives a 400 px cap with three or more tabs and 500
			// px with two; a single tab or an unspecified width gives -1.
			if (childCount > 1 && (widthMode == MeasureSpecMode.Exactly || widthMode == MeasureSpecMode.AtMost))
			{
				if (childCount > 2)
				{
					maxTabWidth = (int)(MeasureSpec.GetSize(widthMeasureSpec) * 0.4f);
				}
				else
				{
					maxTabWidth = MeasureSpec.GetSize(widthMeasureSpec) / 2;
				}
			}
			else
			{
				maxTabWidth = -1;
			}

			int oldWidth = MeasuredWidth;
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
			int newWidth = MeasuredWidth;

			// Reassigning CurrentItem runs AnimateToTab again, so the selected tab is centered at
			// the new width.
			if (fillViewport && oldWidth != newWidth)
			{
				// Recenter the tab display if we're at a new (scrollable) size.
				CurrentItem = selectedTabIndex;
			}
		}

		/// <summary>
		/// Sets the activity title from the tab when the activity implements ITitle, then posts a
		/// smooth scroll that centers the tab; it expects a TabViewBase child at the given
		/// position.
		/// </summary>
		private void AnimateToTab(int position)
		{
			View iconView = tabLayout.GetChildAt(position);

			var control = _activity as ITitle;
			if (control != null)
			{
				control.SetTitle(((TabViewBase)iconView).Title);
			}
		
			if (tabSelector != null)
			{
				// Drops a scroll that has not run yet, so only the newest selection scrolls.
				RemoveCallbacks(tabSelector);
			}

			tabSelector = new Runnable(() =>
			{
				// Centers the tab: a tab left of 600, a strip width of 1000 and a tab width of 200
				// give 600 - 400 = 200.
				int scrollPos = iconView.Left - (Width - iconView.Width) / 2;
				SmoothScrollTo(scrollPos, 0);
				// Cleared once it has run, so attaching or detaching the view no longer posts or
				// removes it.
				tabSelector = null;
			});

			Post(tabSelector);
		}

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			// Re-post the selector we saved
			if (tabSelector != null)
				Post(tabSelector);
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();
			// The reference is kept, so OnAttachedToWindow can post the pending scroll again.
			if (tabSelector != null)
				RemoveCallbacks(tabSelector);
		}

		protected virtual void OnUpdateTabTitleMessage(UpdateTabTitleMessage message)
		{
			// Without a tab manager a tab cannot be mapped to a position, so badge updates are
			// ignored.
			if (tabManager == null)
				return;

			_activity.RunOnUiThread(() =>
			{
				int position = tabManager.GetPosition(message.Tab);
				var tab = tabLayout.GetChildAt(position) as IconTabView;
				if (tab != null)
					tab.SetBadgeCount(message.Count);
			});
		}

		/// <summary>
		/// A click moves the pager to the tab's Index; clicking the tab that is already current
		/// also raises TabReselected.
		/// </summary>
		private void AddTab(TabViewBase tabView)
		{
			tabView.Click += (sender, args) =>
			{
				var thisView = (TabViewBase)sender;
				int oldPosition = viewPager.CurrentItem;
				int newPosition = thisView.Index;
				viewPager.CurrentItem = newPosition;

				if (oldPosition == newPosition && TabReselected != null)
				{
					TabReselected(this, new TabReselectedEventArgs { Position = newPosition });
				}
			};

			// A width of 0 with weight 1 gives every tab an equal share of the row.
			tabLayout.AddView(tabView, new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.MatchParent, 1.0f));
		}

		/// <summary>
		/// This callback and the two after it come from the bound pager; each is forwarded as its
		/// matching event when that event has handlers.
		/// </summary>
		public void OnPageScrollStateChanged(int state)
		{
			if (PageScrollStateChanged != null)
			{
				PageScrollStateChanged(this, new PageScrollStateChangedEventArgs { State = state });
			}
		}

		public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
		{
			if (PageScrolled != null)
			{
				PageScrolled(this, new PageScrolledEventArgs { Position = position, PositionOffset = positionOffset, PositionOffsetPixels = positionOffsetPixels });
			}
		}

		public void OnPageSelected(int position)
		{
			// The tabs' selected flags and scroll follow the pager's choice before PageSelected
			// listeners are told.
			CurrentItem = position;

			if (PageSelected != null)
			{
				PageSelected(this, new PageSelectedEventArgs { Position = position });
			}
		}

		/// <summary>
		/// Rebinding the same pager does nothing; the adapter must already be set, because the tabs
		/// are built from it right away.
		/// </summary>
		public void SetViewPager(ViewPager view)
		{
			if (viewPager == view)
			{
				return;
			}
			if (viewPager != null)
			{
				viewPager.AddOnPageChangeListener(null);
			}
			if (view.Adapter == null)
			{
				throw new InvalidOperationException("ViewPager does not have an Adapter instance.");
			}
			viewPager = view;
			viewPager.AddOnPageChangeListener(this);
			// Adopts the pager's current page, which NotifyDataSetChanged then applies again to
			// the rebuilt tabs.
			CurrentItem = viewPager.CurrentItem;
			NotifyDataSetChanged();
		}

		/// <summary>
		/// Rebuilds every tab: an adapter implementing ITextTabsCollection gives TextTabViews, one
		/// implementing IIconTabsCollection gives IconTabViews, and any other adapter throws.
		/// </summary>
		public void NotifyDataSetChanged()
		{
			tabLayout.RemoveAllViews();

			PagerAdapter adapter = viewPager.Adapter;
			int count = adapter.Count;
			for (int i = 0; i < count; i++)
			{
				string title = adapter.GetPageTitleFormatted(i).ToString();
				if (adapter is ITextTabsCollection)
				{
					// A null tab text is shown as empty.
					string text = ((ITextTabsCollection)adapter).GetTabText(i) ?? string.Empty;
					var tabView = new TextTabView(title, Context, this, text) { Focusable = true, Index = i };
					AddTab(tabView);
				}
				else if (adapter is IIconTabsCollection)
				{
					int iconResource = ((IIconTabsCollection)adapter).GetTabIconResource(i);
					int badgeCount = ((IIconTabsCollection)adapter).GetBadgeCount(i);
					var tabView = new IconTabView(title, Context, this, iconResource, badgeCount) { Focusable = true, Index = i };
					AddTab(tabView);
				}
				else
				{
					throw new NotSupportedException(JalvaLix.Core.Utility.StringUtility.FormatSafely("Adapter type {0} is not supported for tab pages.", adapter.GetType().Name));
				}
			}

			// For example, a remembered index of 5 with 3 pages becomes 2.
			if (selectedTabIndex > count)
			{
				selectedTabIndex = count - 1;
			}
			CurrentItem = selectedTabIndex;

			// The new layout pass makes OnMeasure recompute MaxTabWidth for the new tab count.
			RequestLayout();
		}

		public int CurrentItem
		{
			get
			{
				return selectedTabIndex;
			}
			set
			{
				if (viewPager == null)
				{
					throw new InvalidOperationException("ViewPager has not been bound.");
				}
				// Moves the pager and remembers the index, then marks the matching tab selected
				// and scrolls to it.
				viewPager.CurrentItem = value;
				selectedTabIndex = value;

				int tabCount = tabLayout.ChildCount;
				for (int i = 0; i < tabCount; i++)
				{
					View child = tabLayout.GetChildAt(i);
					// The assignment sets every child's Selected flag, and its result picks the
					// one tab to animate to.
					if (child.Selected = (i == value))
					{
						AnimateToTab(value);
					}
				}
			}
		}
	}

	public class TextTabView : TabViewBase
	{
		public TextTabView(string title, Context context, TabPageIndicator indicator, string text) : base(title, context, indicator)
		{
			var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			View view = inflater.Inflate(Resource.Layout.TabPageIndicatorItem_TextTab, this, true);
			TextView = view.FindViewById<TextView>(Resource.Id.tab_text);
			TextView.Text = text;
			TextView.SetCustomFont(context.GetString(Resource.String.font_icomoon));
		}

		public TextView TextView { get; private set; }
	}

	/// <summary>
	/// Tab that shows an image and a badge count.
	/// </summary>
	public class IconTabView : TabViewBase
	{
		/// <summary>
		/// Inflated content, kept so SetBadgeCount can find the badge text view on each call.
		/// </summary>
		private readonly View tabView;

		public IconTabView(string title, Context context, TabPageIndicator indicator, int iconResource, int badgeCount) : base(title, context, indicator)
		{
			var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			tabView = inflater.Inflate(Resource.Layout.TabPageIndicatorItem_IconTab, this, true);			
			tabView.FindViewById<ImageView>(Resource.Id.tab_icon).SetImageResource(iconResource);
			SetBadgeCount(badgeCount);
		}

		public void SetBadgeCount(int count)
		{
			var textView = tabView.FindViewById<TextView>(Resource.Id.badge_tab_count);
			textView.Text = count.ToString();
			// A count of zero or less hides the badge; Invisible rather than Gone keeps its space
			// in the layout.
			textView.Visibility = count > 0 ? ViewStates.Visible : ViewStates.Invisible;
		}
	}

	/// <summary>
	/// Carries the Title shown as the activity title and the Index used by click handling, and caps
	/// its own width at the indicator's MaxTabWidth.
	/// </summary>
	public abstract class TabViewBase : RelativeLayout
	{
		protected readonly TabPageIndicator _indicator;

		protected TabViewBase(string title, Context context, TabPageIndicator indicator) : base(context, null, Resource.Attribute.vpiTabPageIndicatorStyle)
		{
			Title = title;
			_indicator = indicator;
		}

		public int Index { get; set; }
		public string Title { get; private set; }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			// A tab wider than the cap is measured again at exactly the cap, so 520 px of content
			// against a 400 px cap ends at 400 px; a cap of -1 keeps the first measure.
			if (_indicator.MaxTabWidth > 0 && MeasuredWidth > _indicator.MaxTabWidth)
			{
				base.OnMeasure(MeasureSpec.MakeMeasureSpec(_indicator.MaxTabWidth, MeasureSpecMode.Exactly),
					heightMeasureSpec);
			}
		}
	}
}
