/*
 * Sizes an image view to the height given by its measure spec, scaling the width by the drawable's
 * aspect ratio. With no drawable it measures as 0 by 0.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace JalvaLix.Droid
{
    public class ImageViewScaleHeight : ImageView
    {
        protected ImageViewScaleHeight(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public ImageViewScaleHeight(Context context) : base(context)
        {
        }

        public ImageViewScaleHeight(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageViewScaleHeight(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {            
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {            
            try
            {
                if (Drawable == null)
                {
                    SetMeasuredDimension(0, 0);
                }
                else
                {
                    int height = MeasureSpec.GetSize(heightMeasureSpec);
                    // Integer arithmetic keeps the drawable's ratio. For example, a height of 200
                    // with a 300×150 intrinsic size gives 200×300/150 = 400; the division
                    // truncates any remainder.
                    int width = (height*Drawable.IntrinsicWidth)/Drawable.IntrinsicHeight;
                    SetMeasuredDimension(width, height);
                }
            }
            catch (Exception)
            {
                // Any exception during this measurement, such as division by a zero intrinsic
                // height, falls back to ImageView's own measuring.
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            }
        }
    }
}
