/*
 * Draws a lane's WIP text as a bordered badge whose colors follow the lane's WipState. The
 * constructor fixes size, padding and text layout. SetWip runs once from the constructor and again
 * on each update, rebuilding the background, typeface, text color and text from the current view
 * model.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using JalvaLix.Droid.Utility;
using JalvaLix.Core;
using JalvaLix.Core.Domain;
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Droid.Views
{
	public sealed class LaneHeaderWipTextView<T> : TextView where T : LaneViewModelBase<T>
	{
		public LaneHeaderWipTextView (Activity activity, T viewModel)
			: base (activity)
		{
			Id = ViewIdGenerator.Next();
			var layoutParams = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
			layoutParams.Gravity = GravityFlags.CenterVertical;
			LayoutParameters = layoutParams;

			var padding = ViewUtility.ConvertToDIPs(this, BoardConstants.LaneHeaderWipPadding);
			SetPadding (padding, padding, padding, padding);

			SetMinimumWidth(ViewUtility.ConvertToDIPs(this, BoardConstants.LaneHeaderWipMinWidth));

			SetWip (viewModel);

			Gravity = GravityFlags.Center;
			TextSize = ViewUtility.ConvertToSPs(this, BoardConstants.LaneHeaderWipTextSize);
			SetMaxLines(1);
		}

		public void SetWip(T viewModel)
		{
			Android.Graphics.Color backgroundColor;
			Android.Graphics.Color textColor;
			Android.Graphics.Color borderColor;

			// AtLimit and Over each get their own background, text and border colors; every other
			// state keeps a transparent background, so only the border and the text show.
			switch (viewModel.WipState)
			{
				case WipState.AtLimit:
					backgroundColor = ColorUtility.GetColor(Context, Resource.Color.WipAtLimitBackgroundColor);
					textColor = ColorUtility.GetColor(Context, Resource.Color.WipAtLimitTextColor);
					borderColor = ColorUtility.GetColor(Context, Resource.Color.WipAtLimitBorderColor);
					break;

				case WipState.Over:
					backgroundColor = ColorUtility.GetColor(Context, Resource.Color.WipOverBackgroundColor);
					textColor = ColorUtility.GetColor(Context, Resource.Color.WipOverTextColor);
					borderColor = ColorUtility.GetColor(Context, Resource.Color.WipOverBorderColor);
					break;

				default:
					backgroundColor = Android.Graphics.Color.Transparent;
					textColor = ColorUtility.GetColor(Context, Resource.Color.WipUnderTextColor);
					borderColor = ColorUtility.GetColor(Context, Resource.Color.WipUnderBorderColor);
					break;
			}

			var padding = ViewUtility.ConvertToDIPs(this, BoardConstants.LaneHeaderWipPadding);
			var drawable = new GradientDrawable();
			drawable.SetColor(backgroundColor.ToArgb());
			// The border width is the same DIP value used for the padding.
			drawable.SetStroke(padding, borderColor);
			// A new drawable is built on each call instead of recoloring the old one, so every
			// update replaces the previous background outright.
			Background = drawable;

			// Normal is set explicitly in the other branch so an italic style from an earlier call
			// does not persist after an update.
			if (viewModel.BaseWipOnCardSize)
			{
				SetTypeface(null, Android.Graphics.TypefaceStyle.Italic);
			}
			else
			{
				SetTypeface(null, Android.Graphics.TypefaceStyle.Normal);
			}

			SetTextColor(textColor);

			Text = viewModel.WipText;
		}
	}
}
