/*
 * Draws the lane title turned 90 degrees so that it runs down the narrow collapsed column. It
 * measures and lays out as if horizontal, then swaps the sizes, and Draw rotates the canvas to
 * match.
 */
using System;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content;
using Android.App;
using JalvaLix.Droid.Utility;
using JalvaLix.Core.ViewModels;
using Android.Text;

namespace JalvaLix.Droid.Views
{
	public sealed class CollapsedLaneTitleView<T> : TextView where T : LaneViewModelBase<T>
	{
		private readonly bool topDown;
		
		public CollapsedLaneTitleView (Activity activity, T viewModel) : base (activity)
		{
			var gravity = Gravity;
			// A bottom vertical gravity is swapped for top and the text reads bottom to top. Any
			// other gravity reads top to bottom.
			if (Android.Views.Gravity.IsVertical(gravity) && ((int) gravity & (int) GravityFlags.VerticalGravityMask) == (int) GravityFlags.Bottom) {
				Gravity = (gravity & GravityFlags.HorizontalGravityMask) | GravityFlags.Top;
				topDown = false;
			} else {
				topDown = true;
			}
			Id = ViewIdGenerator.Next ();
			LayoutParameters = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
			SetTextColor (Color.Black);
			SetTypeface( null, TypefaceStyle.Bold );
			Text = viewModel.Title;
			TextSize = ViewUtility.ConvertToSPs( this, BoardConstants.LaneHeaderTitleTextSize );
			SetMaxLines(1);			
			Ellipsize = TextUtils.TruncateAt.End;
		}
		
		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			// The specs are swapped, so the text is measured horizontally within the rotated
			// space. Swapping the result back makes, for example, text 120 wide and 20 high report
			// 20 wide and 120 high.
			base.OnMeasure (heightMeasureSpec, widthMeasureSpec);
			SetMeasuredDimension (MeasuredHeight, MeasuredWidth);
		}

		protected override bool SetFrame (int l, int t, int r, int b)
		{
			// With l=0, t=0, r=20, b=120, base.SetFrame gets (0, 0, 120, 20). This restores the
			// unrotated frame, so TextView lays the line out horizontally.
			int newLeft = l + (b - t);
			int newBottom = t + (r - l);
			return base.SetFrame (l, t, newLeft, newBottom);
		}

		public override void Draw (Canvas canvas)
		{
			if (topDown) {
				// Shifting by Height and rotating 90 maps a point (x, y) to (Height - y, x), so a
				// 120x20 frame fills the 20x120 space on screen.
				canvas.Translate (Height, 0);
				canvas.Rotate (90);
			} else {
				// Shifting by Width and rotating -90 maps (x, y) to (y, Width - x), so the text
				// reads upward.
				canvas.Translate (0, Width);
				canvas.Rotate (-90);
			}
			// Replaces the clip with the frame rectangle in rotated coordinates.
			canvas.ClipRect(0, 0, Width, Height, Region.Op.Replace);
			base.Draw (canvas);
		}				
	}
}
