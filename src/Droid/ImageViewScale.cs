/*
 * An ImageView that measures itself to keep its drawable's aspect ratio. It keeps one measured
 * side and scales the other from the drawable's intrinsic size.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace JalvaLix.Droid
{
	public class ImageViewScale : ImageView
	{
		protected ImageViewScale (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public ImageViewScale (Context context) : base (context)
		{
		}

		public ImageViewScale (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public ImageViewScale (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
		}

		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			try {
				if (Drawable == null) {
					// Without a drawable the view takes no space at all.
					SetMeasuredDimension (0, 0);
                    return;
                }

				int parentHeight = MeasureSpec.GetSize(heightMeasureSpec);
				int parentWidth = MeasureSpec.GetSize(widthMeasureSpec);

				// A landscape image keeps the parent height and derives its width: a 200×100
				// drawable in a 300 px high spec gives 300 * 200 / 100 = 600 px wide. A portrait
				// or square image keeps the width and derives its height.
				if (Drawable.IntrinsicWidth > Drawable.IntrinsicHeight) {
					parentWidth = parentHeight * Drawable.IntrinsicWidth / Drawable.IntrinsicHeight;
				} else {
					parentHeight = parentWidth * Drawable.IntrinsicHeight / Drawable.IntrinsicWidth;
				}

				SetMeasuredDimension (parentWidth, parentHeight);
			} catch (Exception) {
				base.OnMeasure (widthMeasureSpec, heightMeasureSpec);
			}
		}
	}
}
