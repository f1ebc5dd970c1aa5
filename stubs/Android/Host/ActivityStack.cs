// Stand-in for Android's activity manager as the app's main thread sees it: one task of activities driven through their
// lifecycle on the UI looper, launch modes and flags, results, options menus, and layouts and menus from the app's resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;

namespace Android.Host
{
	sealed class ActivityStack : ActivityThread
	{
		internal sealed class Record
		{
			internal Activity Activity;
			internal int RequestCode = -1;
			internal object ResultTarget;
			internal bool Started, Resumed;
			internal Menu OptionsMenu;
			internal bool MenuShown;
		}

		readonly UiLooper looper;
		readonly AppResources resources;
		internal readonly List<Record> Records = new List<Record>();

		internal ActivityStack(UiLooper looper, AppResources resources)
		{
			this.looper = looper;
			this.resources = resources;
		}

		internal Record Top => Records.LastOrDefault();

		// The file the next file picker started for a result hands back; null: the picker stays open.
		internal string PickedFile;

		// Activities of the app are launched on the UI looper, after the caller's code has run; other intents are only recorded,
		// but a file picker (GET_CONTENT, or a chooser of it) covers the caller and hands back the picked file, as a file URI.
		internal override void StartActivity(Context from, Intent intent, int requestCode, object resultTarget)
		{
			var type = intent.ComponentType;
			if (type == null || !typeof(Activity).IsAssignableFrom(type))
			{
				base.StartActivity(from, intent, requestCode, resultTarget);
				HostLog.Add("ActivityManager", "START " + intent);
				var target = intent.Action == Intent.ActionChooser ? intent.Extras[Intent.ExtraIntent] as Intent : intent;
				if (requestCode >= 0 && PickedFile != null && target?.Action == Intent.ActionGetContent)
				{
					var data = new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(PickedFile)));
					PickedFile = null;
					var top = Top;
					looper.Post(() =>
					{
						Stop(top);
						Deliver(resultTarget, requestCode, Result.Ok, data);
						Resume(top);
					}, 0, null);
				}
				return;
			}
			looper.Post(() => Launch(intent, type, requestCode, resultTarget), 0, null);
		}

		void Launch(Intent intent, Type type, int requestCode, object resultTarget)
		{
			var top = Top;
			var clearTask = (intent.Flags & (ActivityFlags.ClearTask | ActivityFlags.NewTask)) == (ActivityFlags.ClearTask | ActivityFlags.NewTask);
			var singleTask = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTask;
			var existing = clearTask ? null : Records.LastOrDefault(r => r.Activity.GetType() == type);
			if (existing != null && (singleTask || (intent.Flags & ActivityFlags.ReorderToFront) != 0))
			{
				Pause(top);
				if (singleTask)
					foreach (var above in Records.SkipWhile(r => r != existing).Skip(1).Reverse().ToList())
						Destroy(above);
				else
				{
					Records.Remove(existing);
					Records.Add(existing);
				}
				existing.Activity.PerformNewIntent(intent);
				Resume(existing);
				if (top != existing && Records.Contains(top))
					Stop(top);
				return;
			}
			var activity = (Activity)Create(type);
			activity.Intent = intent;
			var old = Records.ToList();
			var record = new Record { Activity = activity, RequestCode = requestCode, ResultTarget = requestCode >= 0 ? resultTarget : null };
			Pause(top);
			Records.Add(record);
			activity.PerformCreate(null);
			activity.PerformStart();
			record.Started = true;
			activity.PerformPostCreate(null);
			Resume(record);
			if (clearTask)
				foreach (var r in Enumerable.Reverse(old))
					Destroy(r);
			else if (top != null)
				Stop(top);
		}

		static object Create(Type type)
		{
			try
			{
				return Activator.CreateInstance(type);
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		internal override void Finish(Activity activity) => looper.Post(() => Remove(activity), 0, null);

		// The finished activity pauses, its result goes to the caller, the one below resumes, then the finished one is destroyed.
		void Remove(Activity activity)
		{
			var record = Records.FirstOrDefault(r => r.Activity == activity);
			if (record == null)
				return;
			var wasTop = record == Top;
			Pause(record);
			Records.Remove(record);
			if (record.RequestCode >= 0)
				Deliver(record.ResultTarget, record.RequestCode, activity.ResultCode, activity.ResultData);
			if (wasTop && Top != null)
				Resume(Top);
			Destroy(record);
		}

		void Deliver(object resultTarget, int requestCode, Result resultCode, Intent data)
		{
			if (resultTarget is Activity caller && Records.Any(r => r.Activity == caller))
				caller.PerformActivityResult(requestCode, resultCode, data);
			else if (resultTarget is Fragment fragment && fragment.Activity != null)
				fragment.OnActivityResult(requestCode, (int)resultCode, data);
		}

		static void Pause(Record r)
		{
			if (r == null || !r.Resumed)
				return;
			r.Resumed = false;
			r.Activity.PerformPause();
		}

		static void Stop(Record r)
		{
			Pause(r);
			if (!r.Started)
				return;
			r.Started = false;
			r.Activity.PerformStop();
		}

		void Destroy(Record r)
		{
			Stop(r);
			Records.Remove(r);
			r.Activity.PerformDestroy();
			lock (Dialogs) Dialogs.RemoveAll(d => d.Context == r.Activity);
		}

		// The options menu is made once the activity first shows, as the action bar asks for it.
		void Resume(Record r)
		{
			if (!r.Started)
			{
				r.Started = true;
				r.Activity.PerformStart();
			}
			r.Resumed = true;
			r.Activity.PerformResume();
			if (r.OptionsMenu == null)
			{
				r.OptionsMenu = new Menu();
				InvalidateOptionsMenu(r.Activity);
			}
		}

		// Rebuilt on the UI looper, once for any number of requests in a row; not before the activity first shows.
		internal override void InvalidateOptionsMenu(Activity activity)
		{
			var token = Tuple.Create(activity, "menu");
			looper.RemoveCallbacks(token);
			looper.Post(() => BuildMenu(Records.FirstOrDefault(r => r.Activity == activity)), 0, token);
		}

		// The activity's items, then its fragments'; the menu shows when the activity or a fragment says so.
		void BuildMenu(Record r)
		{
			if (r?.OptionsMenu == null)
				return;
			var menu = r.OptionsMenu;
			var fragments = (r.Activity as FragmentActivity)?.SupportFragmentManager;
			menu.Clear();
			var show = r.Activity.OnCreateOptionsMenu(menu);
			var count = menu.Items.Count;
			fragments?.DispatchCreateOptionsMenu(menu, r.Activity.MenuInflater);
			show |= menu.Items.Count > count;
			var prepared = r.Activity.OnPrepareOptionsMenu(menu);
			fragments?.DispatchPrepareOptionsMenu(menu);
			r.MenuShown = show && (prepared || menu.Items.Count > count);
		}

		internal override View Inflate(Context context, int layoutResId, ViewGroup parent) => resources.Inflate(context, layoutResId, parent);

		internal override void InflateMenu(Context context, int menuResId, IMenu menu) => resources.InflateMenu(menuResId, menu);
	}
}
