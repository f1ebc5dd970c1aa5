/*
 * Hosts one WipOverrideCommentFragment under a toolbar with an Up button. The fragment is built
 * from a CardSaveType passed as JSON in the launching Intent. Both Up and Back go through
 * CloseActivity. CloseActivity hides the keyboard, then pops one back-stack entry if there is one
 * and otherwise finishes the activity.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using ServiceStack;
using ServiceStack.Text;
using JalvaLix.Core.Messages;
using JalvaLix.Droid.Fragments;
using JalvaLix.Droid.Utility;
using Fragment = Android.Support.V4.App.Fragment;

namespace JalvaLix.Droid.Activities
{
    [Activity(Theme = "@style/Theme.PageIndicatorDefaults", LaunchMode = LaunchMode.Standard, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.KeyboardHidden | ConfigChanges.ScreenSize)]
    public class WipOverrideActivity : AppCompatActivity
    {

        /// <summary>
        /// Kept so OnBackPressed can notify the fragment; it is assigned in OnCreate.
        /// </summary>
        private WipOverrideCommentFragment fragment;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The theme is set before SetContentView so the inflated layout and toolbar use it.
            SetTheme(Resource.Style.Theme_AppCompat_Light_NoActionBar);
            SetContentView(Resource.Layout.WipOverrideActivityLayout);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "WIP Reason";
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            // The "cardSaveType" extra is a JSON string deserialized with ServiceStack's FromJson.
            // The fragment receives the resulting value in its constructor.
            var cardSaveType = Intent.GetStringExtra("cardSaveType").FromJson<CardSaveType>();
            var manager = SupportFragmentManager;
            var trans = manager.BeginTransaction();

            fragment = new WipOverrideCommentFragment(cardSaveType);
            // Replace is used without AddToBackStack, so this transaction adds no back-stack
            // entry.
            trans.Replace(Resource.Id.contentFrame, fragment);
            trans.Commit();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    // Respond to the action bar's Up/Home button
                    SetResult(Result.Canceled);
                    // After closing, the switch falls through, and the method returns the base
                    // handler's result.
                    CloseActivity();
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // The fragment handles the back press first. base.OnBackPressed is not called, so
            // closing happens only through CloseActivity.
            fragment.OnBackPressed();
            CloseActivity();
        }

        private void CloseActivity()
        {
            KeyboardUtility.HideKeyboard(Window.DecorView);
            var fm = SupportFragmentManager;
            Action backFragmentAction = () =>
            {
                var ft = fm.BeginTransaction();
                fm.PopBackStack();
                ft.Commit();
            };

            // With entries on the back stack, only the top one is popped and the activity stays
            // open. With none, the activity finishes.
            if (fm.BackStackEntryCount > 0)
                backFragmentAction();
            else
                Finish();
        }
    }
}
