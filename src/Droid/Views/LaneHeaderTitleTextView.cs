/*
 * Shows a lane title as one centered line of black text that ends in an ellipsis when it is too
 * long. A width of 0 with weight 1 lets it take all row width its siblings leave, and lanes of
 * depth 0 or 1 get bold text.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using JalvaLix.Droid.Utility;
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Droid.Views
{
	public sealed class LaneHeaderTitleTextView<T> : TextView where T : LaneViewModelBase<T>
	{
		public LaneHeaderTitleTextView (Activity activity, T viewModel)
			: base (activity)
		{
			Id = ViewIdGenerator.Next();
			LayoutParameters = new LinearLayout.LayoutParams (0, Android.Views.ViewGroup.LayoutParams.MatchParent, 1f);
			SetTextColor(Color.Black);
			if (viewModel.Depth < 2)
			{
				SetTypeface(null, TypefaceStyle.Bold);
			}

			Gravity = GravityFlags.Center;
			Text = viewModel.Title;
			TextSize = ViewUtility.ConvertToSPs(this, BoardConstants.LaneHeaderTitleTextSize);
			SetMaxLines(1);
			Ellipsize = Android.Text.TextUtils.TruncateAt.End;
		}
	}
}
