/*
 * Extension methods that show or hide the soft keyboard for a view, using the input method service
 * obtained from the application context cast to JalvaLixDroidApplication.
 */
namespace JalvaLix.Droid.Utility
{
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics;
    using Android.Runtime;
    using Android.Support.V7.App;
    using Android.Views.InputMethods;
    using Android.Views;
    using JalvaLix.Core.Logging;

    public static class KeyboardUtility
	{
		private static ILog _log = LogManager.GetLogger(typeof(KeyboardUtility));

		/// <summary>
		/// Requests focus, then asks for the keyboard after the delay. On failure it retries with
		/// 250 ms more while the delay is at most 1000: attempts run at 0, 250, 500, 750, 1000 and
		/// 1250 ms, and it gives up after the 1250 ms try.
		/// </summary>
		public static void ShowKeyboard(this View view, int delayInMilliseconds = 0)
		{
            var appContext = (JalvaLixDroidApplication) view.Context.ApplicationContext;
			InputMethodManager inputMethodManager = (InputMethodManager)appContext.GetSystemService(Context.InputMethodService);
			view.RequestFocus();
			view.PostDelayed(() => 
			{
				var result = inputMethodManager.ShowSoftInput(view, ShowFlags.Implicit);
				_log.Debug($"ShowKeyboard Success {result} after {delayInMilliseconds}ms delay.");
				if (!result && delayInMilliseconds <= 1000) {
					delayInMilliseconds += 250;
					ShowKeyboard(view, delayInMilliseconds);
				}
			}, delayInMilliseconds);
		}

		/// <summary>
		/// Hides the keyboard using the window token of the given view, with no flags.
		/// </summary>
		public static void HideKeyboard(this View view)
		{
            var appContext = (JalvaLixDroidApplication) view.Context.ApplicationContext;
            InputMethodManager inputMethodManager = (InputMethodManager)appContext.GetSystemService(Context.InputMethodService);
			inputMethodManager.HideSoftInputFromWindow(view.WindowToken, 0);
		}
	}
}
