/*
 * Activity extension methods that place a tab indicator in a layout, open a URL through a view
 * intent, and start the card details screen with its extras.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Util.Regex;
using JalvaLix.Core.Enums;
using JalvaLix.Droid.Activities;
using JalvaLix.Droid.Application;
using JalvaLix.Droid.Models;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace JalvaLix.Droid.Utility
{
	public static class ActivityUtility
	{
		/// <summary>
		/// Does nothing if the activity is not an AppCompatActivity, has no support action bar, or
		/// the pager or the layout is null.
		/// </summary>
		public static void DrawActionBarTabs(this Activity activity, ViewPager viewPager, LinearLayout tabLayout, TabPageIndicator pageIndicator)
		{
			var appCompatActivity = activity as AppCompatActivity;
			if (appCompatActivity == null || appCompatActivity.SupportActionBar == null || viewPager == null || tabLayout == null)
				return;

			// Throws if the pager has no adapter, because SetViewPager builds the tabs from it.
			pageIndicator.SetViewPager(viewPager);
			// The tag lets a later call find and remove this indicator.
			pageIndicator.Tag = "pageIndicator";
			
			appCompatActivity.SupportActionBar.SetDisplayShowCustomEnabled(false);
			appCompatActivity.SupportActionBar.CustomView = null;

			var view = pageIndicator;

			var indicator = pageIndicator as TasksTabPageIndicator;
			if (indicator != null)
			{
				view.SetBackgroundColor(ColorUtility.GetColor(activity, Resource.Color.primary_blue));
			}
			else
			{
                view.SetBackgroundColor(ColorUtility.GetColor(activity, Resource.Color.tab_background));
			}
			
            var viewLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

			// make sure we only have one tab view
			if (tabLayout.ChildCount > 0)
			{
				// Removing the earlier indicator lets a repeated call replace the strip instead of
				// adding a second one.
				View foundView = tabLayout.FindViewWithTag("pageIndicator");
				if (foundView != null)
					tabLayout.RemoveView(foundView);
			}

			// add to child count so we add it at the end of the tab layout
			int childCount = tabLayout.ChildCount;
			var customTabLayout = tabLayout as TabLinearLayout;
			if (customTabLayout != null)
			{
				// A TabLinearLayout with Left gravity puts the indicator first; any other layout
				// gets it after its existing children.
				tabLayout.AddView(view, customTabLayout.TabGravity == PageIndicatorLinearLayoutGravity.Left ? 0 : childCount, viewLayoutParams);
			}
			else
			{
				tabLayout.AddView(view, childCount, viewLayoutParams);
			}
		}

		public static void OpenUrl(this Activity activity, string url)
		{
			var intent = new Intent(Intent.ActionView);
			intent.SetData(Uri.Parse(url));
			activity.StartActivity(intent);
		}

		public static void GoToCard(this Activity activity, CardDetailsCaller caller, long boardId, long cardId, bool isDeepLink = false)
		{
			Intent intent = new Intent(activity, typeof (CardDetailsActivity));
			intent.PutExtra(Intents.CardId, cardId);
			intent.PutExtra(Intents.BoardId, boardId);
			intent.PutExtra(Intents.IsDeeplink, isDeepLink);
			// The caller is passed as the enum's name string.
			intent.PutExtra(Intents.Caller, caller.ToString());
			activity.StartActivity(intent);
			activity.OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.no_slide);
		}
	}
}
