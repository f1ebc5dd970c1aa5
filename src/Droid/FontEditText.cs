/*
 * Turns an EditText into one that sets a custom font when constructed. Its public constructors
 * chain into the three-argument one, which applies the font_RobotoRegular string resource through
 * ViewUtility.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace JalvaLix.Droid
{
	public class FontEditText : EditText
	{	
		/// <summary>
		/// Used by the runtime to wrap an existing Java instance, and this path does not set the
		/// font.
		/// </summary>
		protected FontEditText (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public FontEditText (Context context) : this (context, null)
		{
		}
		
		public FontEditText (Context context, IAttributeSet attrs) : this (context, attrs, 0)
		{	
		}
		
		public FontEditText (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{	        
			var a = context.ObtainStyledAttributes (attrs, Resource.Styleable.CustomFonts);
			Utility.ViewUtility.SetCustomFont(this, context.GetString (Resource.String.font_RobotoRegular));
			a.Recycle ();
		}
	}
}
