/*
 * A TextView that applies the app's DefaultFont through ViewUtility.SetCustomFont when it is
 * built. Each public constructor chains to the three-argument one, so the font is set whether the
 * view is created from code or from a layout.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using JalvaLix.Droid.Utility;

namespace JalvaLix.Droid
{
	public class FontTextView : TextView
	{
		protected FontTextView(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{ }

		public FontTextView(Context context)
			: this(context, null)
		{ }

		public FontTextView(Context context, IAttributeSet attrs)
			: this(context, attrs, 0)
		{ }

		public FontTextView(Context context, IAttributeSet attrs, int defStyle)
			: base(context, attrs, defStyle)
		{
			var typedArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomFonts);
			ViewUtility.SetCustomFont(this, context.GetString(Resource.String.DefaultFont));
			typedArray.Recycle();
		}
	}
}
