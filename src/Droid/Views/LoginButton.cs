/*
 * A Button that paints its own text and background colours for three states: disabled, enabled,
 * and enabled while pressed. Every constructor starts it disabled. The Enabled setter and touch
 * Down/Up events repaint it through SetButtonState.
 */
using System;

using Android.Content;
using Android.Util;
using Android.Widget;
using JalvaLix.Droid.Utility;
using Android.Views;

namespace JalvaLix.Droid.Views
{
    public sealed class LoginButton : Button
    {
        #region Constructors

        public LoginButton(Android.App.Activity activity) : base(activity)
        {
            Initalize();
        }

        public LoginButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initalize();
        }

        public LoginButton(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initalize();
        }

        #endregion

        public override bool Enabled
        {
            get { return base.Enabled; }
            // Any change to Enabled repaints in the not-pressed state, so toggling it mid-touch
            // drops the pressed colours.
            set
            {
                base.Enabled = value;
                SetButtonState(false);
            }
        }

        /// <summary>
        /// Called by all three constructors, so a new button stays disabled until Enabled is set
        /// true.
        /// </summary>
        private void Initalize()
        {
            Enabled = false;
            SetButtonState(false);
        }

        #region Overrides

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Masking strips the pointer index bits so only the action kind is compared. Cancel
            // and Move leave the colours as they are.
            switch (e.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    {
                        SetButtonState(true);
                        break;
                    }
                case MotionEventActions.Up:
                    {
                        SetButtonState(false);
                        break;
                    }
            }
            // The base handler still runs, so normal click handling is kept.
            return base.OnTouchEvent(e);
        }

        #endregion

        #region Helpers

        private void SetButtonState(bool pressed)
        {
            // When the button is disabled, the pressed argument is ignored and the fixed disabled
            // colours are used.
            if (Enabled)
            {
                SetTextColor(pressed ?
                    ColorUtility.GetColor(Context, Resource.Color.JalvaLixOrangeLight) :
                    ColorUtility.GetColor(Context, Resource.Color.white));
                SetBackgroundColor(pressed ?
                    ColorUtility.GetColor(Context, Resource.Color.JalvaLixOrange) :
                    ColorUtility.GetColor(Context, Resource.Color.JalvaLixOrangeDark));
            }
            else
            {
                SetTextColor(ColorUtility.GetColor(Context, Resource.Color.JalvaLixOrangeLightest));
                SetBackgroundColor(ColorUtility.GetColor(Context, Resource.Color.JalvaLixOrangeBlended));
            }
        }

        #endregion
    }
}
