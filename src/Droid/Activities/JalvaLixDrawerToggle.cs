/*
 * Extends the support ActionBarDrawerToggle so other code can react to the drawer through C#
 * events instead of subclassing. Each override calls the base first, which keeps the toggle's own
 * icon and state handling. It then raises its event only when a handler is attached.
 */
using System;
using Android.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace JalvaLix.Droid.Activities
{
    /// <summary>
    /// One argument type serves all three events. SlideOffset is set only by OnDrawerSlide and
    /// stays 0 for the open and close events.
    /// </summary>
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public View DrawerView { get; set; }
        public float SlideOffset { get; set; }
    }

    /// <summary>
    /// Drawer toggle that reports the drawer's open, close and slide callbacks as events.
    /// </summary>
    public class JalvaLixDrawerToggle : ActionBarDrawerToggle
    {
        public event EventHandler<ActionBarDrawerEventArgs> DrawerClosed;
        public event EventHandler<ActionBarDrawerEventArgs> DrawerOpened;
        public event EventHandler<ActionBarDrawerEventArgs> DrawerSlide;

        public JalvaLixDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes)
        {
        }

        public override void OnDrawerClosed(View drawerView)
        {
            base.OnDrawerClosed(drawerView);
            DrawerClosed?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
        }

        public override void OnDrawerOpened(View drawerView)
        {
            base.OnDrawerOpened(drawerView);
            DrawerOpened?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView });
        }

        public override void OnDrawerSlide(View drawerView, float slideOffset)
        {
            base.OnDrawerSlide(drawerView, slideOffset);
            // The offset is passed through exactly as the drawer layout reported it.
            DrawerSlide?.Invoke(this, new ActionBarDrawerEventArgs { DrawerView = drawerView, SlideOffset = slideOffset });
        }
    }
}
