/*
 * Reload button that changes its text color, background and top icon between a pressed look and a
 * normal look as the finger goes down and up. All three constructors start it in the normal look.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Views;
using JalvaLix.Droid.Utility;
using Android.App;
using Android.Graphics;

namespace JalvaLix.Droid.Views
{
	public sealed class ReloadButton : Button
	{
		public ReloadButton (Activity activity) : base (activity)
		{
			Initalize ();
		}
		public ReloadButton (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			Initalize ();
		}
		public ReloadButton (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			Initalize ();
		}
		
		private void Initalize ()
		{
			SetButtonState(false);
		}
		
		public override bool OnTouchEvent (MotionEvent e)
		{
			// The mask removes pointer index bits, so Down and Up match in multi-touch events.
			// Other actions, including Move and Cancel, leave the look unchanged.
			switch (e.Action & MotionEventActions.Mask) {
				case MotionEventActions.Down:
					SetButtonState(true);
					break;
				case MotionEventActions.Up:
					SetButtonState(false);
					break;
			}
			// Passes the event on so that normal click handling still runs.
			return base.OnTouchEvent (e);
		}
		
		private void SetButtonState(bool pressed)
		{
			this.SetTextColor (pressed ? ColorUtility.GetColor( this.Context, Resource.Color.btn_text_press_blue) : Color.White);
			this.SetBackgroundResource (pressed ? Resource.Drawable.btn_selected : Resource.Drawable.btn_blue);
			// Puts the icon above the text, sized to the drawable's intrinsic bounds.
			this.SetCompoundDrawablesWithIntrinsicBounds (null, Android.Support.V4.Content.ContextCompat.GetDrawable (this.Context, pressed ? Resource.Drawable.reload_icon_press_blue : Resource.Drawable.reload_icon_blue), null, null);
		}
	}
}
