// Stand-in for Mono.Android's Android.App namespace (plus root Android.Resource/Android.Manifest): application, activities, services, dialogs, attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android
{
	// Framework resource ids (values as in the platform's android.R).
	public static class Resource
	{
		public static class Id
		{
			public const int Content = 0x01020002;
			public const int Home = 0x0102002c;
		}

		public static class Color
		{
			public const int Black = 0x0106000c;
		}

		public static class Animation
		{
			public const int FadeIn = 0x010a0000;
			public const int FadeOut = 0x010a0001;
		}

		public static class Integer
		{
			public const int ConfigShortAnimTime = 0x010e0000;
		}
	}

	public static class Manifest
	{
		public static class Permission
		{
			public const string Camera = "android.permission.CAMERA";
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}
}

namespace Android.App.Job
{
	// Placeholder so `using Android.App.Job;` resolves; the app uses no type from it.
	public static class JobPlaceholder { }
}

namespace Android.App
{
	// The seam between the stand-in and whatever runs it. Without a host, intents that would start
	// activities are only queued here, dialogs and toasts are recorded, layouts inflate to an empty
	// frame and menus to no items. The host replaces Current with its own runtime.
	internal class ActivityThread
	{
		internal static ActivityThread Current { get; set; } = new ActivityThread();

		internal readonly List<Intent> PendingActivities = new List<Intent>();
		internal readonly List<Intent> Broadcasts = new List<Intent>();
		internal readonly List<Dialog> Dialogs = new List<Dialog>();
		internal readonly List<Android.Widget.Toast> Toasts = new List<Android.Widget.Toast>();

		// resultTarget is the activity or fragment whose OnActivityResult gets the result (requestCode >= 0).
		internal virtual void StartActivity(Context from, Intent intent, int requestCode, object resultTarget)
		{
			// Only records the intent, so no activity starts and no result ever reaches
			// resultTarget, unlike Android, which launches the activity.
			lock (PendingActivities) PendingActivities.Add(intent);
		}

		/// <summary>
		/// Does nothing here, so a finished activity gets no pause, stop or destroy calls, unlike
		/// Android.
		/// </summary>
		internal virtual void Finish(Activity activity) { }

		/// <summary>
		/// Empty here; Android would rebuild the options menu and call OnCreateOptionsMenu again.
		/// </summary>
		internal virtual void InvalidateOptionsMenu(Activity activity) { }

		internal virtual void StartService(Context from, Intent intent)
		{
			// Each intent runs on its own task, so several may overlap, while Android hands an
			// IntentService's intents one at a time to a single worker thread. Other services get
			// no lifecycle calls here.
			var service = (Service)Activator.CreateInstance(intent.ComponentType);
			if (service is IntentService handler)
				Task.Run(() => handler.HandleIntent(intent));
		}

		// Delivers to the receivers the app declares with [BroadcastReceiver] and a matching [IntentFilter].
		internal virtual void SendBroadcast(Context from, Intent intent)
		{
			lock (Broadcasts) Broadcasts.Add(intent);
			// Only receivers declared by attribute are found, and OnReceive runs at once on the
			// calling thread, unlike Android, which also reaches runtime-registered receivers and
			// delivers on the main thread later.
			var receivers = Application.Context.GetType().Assembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
				&& t.IsDefined(typeof(BroadcastReceiverAttribute), false)
				&& t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
			foreach (var type in receivers)
				((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent);
		}

		internal virtual void ShowDialog(Dialog dialog)
		{
			lock (Dialogs) Dialogs.Add(dialog);
		}

		internal virtual void DismissDialog(Dialog dialog)
		{
			lock (Dialogs) Dialogs.Remove(dialog);
		}

		internal virtual void ShowToast(Android.Widget.Toast toast)
		{
			lock (Toasts) Toasts.Add(toast);
		}

		// Builds a new view tree for a layout resource, not yet attached to parent.
		internal virtual View Inflate(Context context, int layoutResId, ViewGroup parent) => new Android.Widget.FrameLayout(context);

		/// <summary>
		/// Adds no items, unlike Android, which fills the menu from the resource.
		/// </summary>
		internal virtual void InflateMenu(Context context, int menuResId, IMenu menu) { }
	}

	public class Application : Context
	{
		readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

		public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		// The application instance; the host sets it before OnCreate.
		public static Context Context { get; internal set; }

		public virtual void OnCreate() { }

		public virtual void OnTerminate() { }

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			lock (_callbacks) _callbacks.Add(callback);
		}

		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			lock (_callbacks) _callbacks.Remove(callback);
		}

		internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
		{
			if (!(Context is Application app))
				return;
			IActivityLifecycleCallbacks[] callbacks;
			lock (app._callbacks) callbacks = app._callbacks.ToArray();
			foreach (var c in callbacks)
				call(c);
		}

		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	public class Activity : Context
	{
		LayoutInflater _layoutInflater;
		MenuInflater _menuInflater;

		public Activity()
		{
			Window = new Window(this);
		}

		public Intent Intent { get; set; }

		public Window Window { get; }

		public LayoutInflater LayoutInflater => _layoutInflater ?? (_layoutInflater = new LayoutInflater(this));

		public MenuInflater MenuInflater => _menuInflater ?? (_menuInflater = new MenuInflater(this));

		public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

		public string Title { get; set; }

		internal bool IsFinishing { get; private set; }

		internal Result ResultCode { get; private set; } = Result.Canceled;

		internal Intent ResultData { get; private set; }

		// The action mode started with StartActionMode while it is shown.
		internal ActionMode CurrentActionMode { get; set; }

		public void SetContentView(int layoutResId)
		{
			var content = (ViewGroup)Window.DecorView.FindViewById(Window.IdAndroidContent);
			content.RemoveAllViews();
			LayoutInflater.Inflate(layoutResId, content, true);
		}

		public View FindViewById(int id) => Window.DecorView.FindViewById(id);

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		public void RunOnUiThread(Action action) => Looper.MainLooper.Run(action);

		public void StartActivityForResult(Intent intent, int requestCode) => ActivityThread.Current.StartActivity(this, intent, requestCode, this);

		public void SetResult(Result resultCode) => SetResult(resultCode, null);

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			ActivityThread.Current.Finish(this);
		}

		/// <summary>
		/// Both animations are ignored here.
		/// </summary>
		public void OverridePendingTransition(int enterAnim, int exitAnim) { }

		public ActionMode StartActionMode(ActionMode.ICallback callback)
		{
			CurrentActionMode?.Finish();
			var mode = new ActionMode(this, callback);
			if (!callback.OnCreateActionMode(mode, mode.Menu))
				return null;
			CurrentActionMode = mode;
			mode.Invalidate();
			return mode;
		}

		protected virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

		protected virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));

		protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }

		protected virtual void OnPostCreate(Bundle savedInstanceState) { }

		protected virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));

		protected virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));

		protected virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));

		protected virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));

		protected virtual void OnNewIntent(Intent intent) { }

		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

		protected virtual void OnSaveInstanceState(Bundle outState) => Application.Dispatch(c => c.OnActivitySaveInstanceState(this, outState));

		public virtual void OnConfigurationChanged(Configuration newConfig) { }

		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual void OnBackPressed() => Finish();

		// A touch the target view does not take goes up to the views that hold it.
		public virtual bool DispatchTouchEvent(MotionEvent ev)
		{
			var target = Window.TouchTarget;
			if (target == null)
				return Window.DecorView.DispatchTouchEvent(ev);
			if (target.DispatchTouchEvent(ev))
				return true;
			for (var v = target.Parent as View; v != null; v = v.Parent as View)
				if (v.Touch(ev))
					return true;
			return false;
		}

		// Entry points for the host, which drives the lifecycle.
		internal void PerformCreate(Bundle state) => OnCreate(state);
		internal void PerformStart() => OnStart();
		internal void PerformRestoreInstanceState(Bundle state) => OnRestoreInstanceState(state);
		internal void PerformPostCreate(Bundle state) => OnPostCreate(state);
		internal void PerformResume() => OnResume();
		internal void PerformPause() => OnPause();
		internal void PerformStop() => OnStop();
		internal void PerformDestroy() => OnDestroy();
		internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
		internal void PerformSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);
	}

	public class Service : Context
	{
	}

	public abstract class IntentService : Service
	{
		protected abstract void OnHandleIntent(Intent intent);

		internal void HandleIntent(Intent intent) => OnHandleIntent(intent);
	}

	public class Dialog : Java.Lang.Object
	{
		public Dialog(Context context) => Context = context;

		public Context Context { get; }

		internal bool IsShowing { get; private set; }

		public void Show()
		{
			IsShowing = true;
			ActivityThread.Current.ShowDialog(this);
		}

		public void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			ActivityThread.Current.DismissDialog(this);
		}
	}

	public class AlertDialog : Dialog
	{
		protected AlertDialog(Context context) : base(context) { }
	}

	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Name { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool Exported { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public bool AlwaysRetainTaskState { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) => Actions = actions;

		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string Icon { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string DataPathPattern { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) => Name = name;

		public string Name { get; }
		public string Value { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }
}
