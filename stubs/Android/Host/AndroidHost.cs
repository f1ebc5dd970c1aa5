// Stand-in for an Android device running the app, as driven by a person: starts the application and its launcher activity,
// shows the screen as text and delivers taps, typing, list and menu picks, pulls and scrolls, back, dialog buttons, links and network changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Android.Host
{
	/// <summary>One app on the stand-in device. Only one host runs at a time: the stand-in's platform state is static.</summary>
	public sealed class AndroidHost : IDisposable
	{
		const string ActionMain = "android.intent.action.MAIN";
		const int ScreenWidth = 720, ScreenHeight = 1280;
		static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(20);

		readonly string filesDir;
		readonly List<Exception> crashes = new List<Exception>();
		int crashesSeen;
		UiLooper looper;
		ActivityStack stack;
		AppResources resources;
		Type launcher;
		int baselineWorkers;
		long settledTimers, lastTimers;
		DateTime timerRose;

		/// <summary>The app's private files folder, also the personal folder (HOME) where the app keeps its databases.</summary>
		public AndroidHost(string filesDir = "appdata") => this.filesDir = Path.GetFullPath(filesDir);

		public Activity CurrentActivity => looper == null ? null : Ui(() => stack.Top?.Activity);

		/// <summary>Intents the app sent to other apps (browser, chooser, camera ...), in order.</summary>
		public Intent[] ExternalIntents => Ui(() => { lock (stack.PendingActivities) return stack.PendingActivities.ToArray(); });

		/// <summary>The file (a path on this machine) the next file picker the app opens hands back, as a person picks it there.</summary>
		public void PickFile(string path) => Ui(() => stack.PickedFile = Path.GetFullPath(path));

		/// <summary>Creates the application, runs its OnCreate and starts the launcher activity, or the given intent (a VIEW intent goes to the launcher), on a device online or not; created runs after the application's OnCreate, before the first activity.</summary>
		public void Start(Type applicationType, Intent intent = null, bool online = true, Action created = null)
		{
			Directory.CreateDirectory(filesDir);
			// SpecialFolder.Personal is XDG_DOCUMENTS_DIR (else $HOME/Documents) on this runtime.
			System.Environment.SetEnvironmentVariable("HOME", filesDir);
			System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", filesDir);
			Context.DataDirectory = filesDir;
			var manifest = XDocument.Load(Path.Combine(Path.GetDirectoryName(applicationType.Assembly.Location), "AndroidManifest.xml")).Root;
			XNamespace android = "http://schemas.android.com/apk/res/android";
			Context.Package = (string)manifest.Attribute("package");
			PackageManager.VersionName = (string)manifest.Attribute(android + "versionName");
			var launcherName = (string)manifest.Descendants("activity").First(a => a.Descendants("action").Any(x => (string)x.Attribute(android + "name") == ActionMain)
				&& a.Descendants("category").Any(x => (string)x.Attribute(android + "name") == "android.intent.category.LAUNCHER")).Attribute(android + "name");
			launcher = applicationType.Assembly.GetTypes().First(t => string.Equals(t.FullName, launcherName, StringComparison.OrdinalIgnoreCase)
				|| t.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.Name == launcherName));
			resources = new AppResources(applicationType.Assembly);
			ThreadPool.GetMaxThreads(out var max, out _);
			ThreadPool.GetAvailableThreads(out var available, out _);
			baselineWorkers = max - available;
			settledTimers = lastTimers = Timer.ActiveCount;
			_ = HttpWatch.Instance;
			looper = new UiLooper(Crashed);
			stack = new ActivityStack(looper, resources);
			Looper.MainLooper = looper;
			ActivityThread.Current = stack;
			ConnectivityManager.Online = online;
			Act(() => () =>
			{
				var app = (Android.App.Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
				Android.App.Application.Context = app;
				app.OnCreate();
				created?.Invoke();
				intent = intent ?? new Intent(ActionMain);
				if (intent.ComponentType == null)
					intent.SetClass(app, launcher);
				stack.StartActivity(app, intent.AddFlags(ActivityFlags.NewTask), -1, null);
			});
		}

		/// <summary>The id of a view or menu item by its name in the app's Resource.Id ("home" is the up button), or "#n" as the screen shows a view built in code.</summary>
		public int Id(string name) => resources.IdNames.ContainsValue(name) ? resources.Lookup("Id", name)
			: name.StartsWith("#") && int.TryParse(name.Substring(1), out var id) ? id : throw new ArgumentException("No id named " + name);

		/// <summary>"ID" (the nth visible view with the id), or "LIST N ID" for a view in row N of a list.</summary>
		public void Tap(string id, int nth = 0)
		{
			var words = id.Split(' ');
			if (words.Length == 3)
				Tap(Id(words[0]), int.Parse(words[1]), Id(words[2]));
			else
				Tap(Id(id), nth);
		}

		public void Tap(int listId, int position, int id) => Input(listId, (a, v) =>
		{
			Row(v, position, (list, row) => { });
			var child = ((AdapterView)v).GetChildAt(position).FindViewById(id);
			if (child == null || child.Visibility != ViewStates.Visible)
				throw new InvalidOperationException("No visible view '" + Name(id) + "' in row " + position);
			return Press(a, child);
		});

		/// <summary>Presses and releases the nth visible view with the id (a view that takes no touch passes it to its clickable parent): its touch listener, OnTouchEvent and click run as on a device.</summary>
		public void Tap(int id, int nth = 0) => Input(id, Press, nth);

		static Action Press(Activity a, View v) => () =>
		{
			for (var p = v; !v.Clickable && !v.LongClickable && p != null; p = p.Parent as View)
				if (p.Clickable)
					v = p;
			Finger(a, v, SystemClock.UptimeMillis(), (v.Width / 2f, v.Height / 2f));
		};

		/// <summary>
		/// A finger on the view with the id, at points in the view's own pixels: down at the first, moving through the others, up at the
		/// last, 50 ms apart. The touch goes down the view's tree as on a device, where a view that intercepts touches takes them.
		/// </summary>
		public void Touch(string id, params (float X, float Y)[] points) => Input(Id(id), (a, v) => () => Finger(a, v, SystemClock.UptimeMillis(), points));

		/// <summary>Two taps at a point of the view with the id, 150 ms apart.</summary>
		public void DoubleTap(string id, float x, float y) => Input(Id(id), (a, v) => () =>
		{
			var time = SystemClock.UptimeMillis();
			Finger(a, v, time, (x, y));
			Finger(a, v, time + 150, (x, y));
		});

		/// <summary>
		/// A finger held still at a point of the view with the id for the time, then lifted. Its events are sent in real time, so
		/// the app's own timers run while it is down.
		/// </summary>
		public void Hold(string id, float x, float y, int millis)
		{
			var time = SystemClock.UptimeMillis();
			Action up = null;
			Input(Id(id), (a, v) => () =>
			{
				time = SystemClock.UptimeMillis();
				Send(a, v, MotionEvent.Obtain(time, time, MotionEventActions.Down, x, y, 0));
				up = () => Send(a, v, MotionEvent.Obtain(time, time + millis, MotionEventActions.Up, x, y, 0));
			}, settle: false);
			Thread.Sleep((int)Math.Max(0, time + millis - SystemClock.UptimeMillis()));
			Ui(() => { if (up != null) RunApp(up); return 0; });
			Idle();
		}

		static void Finger(Activity a, View v, long time, params (float X, float Y)[] points)
		{
			Send(a, v, MotionEvent.Obtain(time, time, MotionEventActions.Down, points[0].X, points[0].Y, 0));
			for (int i = 1; i < points.Length; i++)
				Send(a, v, MotionEvent.Obtain(time, time + 50 * i, MotionEventActions.Move, points[i].X, points[i].Y, 0));
			var last = points[points.Length - 1];
			Send(a, v, MotionEvent.Obtain(time, time + 50 * points.Length, MotionEventActions.Up, last.X, last.Y, 0));
		}

		static void Send(Activity a, View v, MotionEvent e)
		{
			a.Window.TouchTarget = v;
			try
			{
				a.DispatchTouchEvent(e);
			}
			finally
			{
				a.Window.TouchTarget = null;
			}
		}

		public void LongTap(string id) => LongTap(Id(id));

		public void LongTap(int id) => Input(id, (a, v) => v.Enabled ? () => v.PerformLongClick() : (Action)null);

		/// <summary>Pulls the refresh layout down, as a person does at the top of its list.</summary>
		public void Pull(string id) => Input(Id(id), (a, v) => (v as SwipeRefreshLayout ?? throw new InvalidOperationException(id + " is no refresh layout")).Pull);

		public void Type(string id, string text) => Type(Id(id), text);

		/// <summary>Focuses the field and replaces its text (a number field takes only digits, as its keyboard), which tells its listeners as typing does; a date picker is set to the date (yyyy-MM-dd).</summary>
		public void Type(int id, string text) => Input(id, (a, v) =>
		{
			if (v is DatePicker picker)
			{
				var date = DateTime.ParseExact(text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
				return !v.Enabled ? (Action)null : () => picker.UpdateDate(date.Year, date.Month - 1, date.Day);
			}
			var field = v as TextView ?? throw new InvalidOperationException(Name(id) + " is no text field");
			if ((field.InputType & Android.Text.InputTypes.ClassNumber) != 0)
				text = new string(text.Where(char.IsDigit).ToArray());
			return !v.Enabled ? (Action)null : () =>
			{
				v.RequestFocus();
				field.Text = text;
			};
		});

		public void Item(string listId, int position) => Item(Id(listId), position);

		public void Item(int listId, int position) => Input(listId, (a, v) => Row(v, position, (list, row) => list.PerformItemClick(row, position, list.Adapter.GetItemId(position))));

		public void LongItem(string listId, int position) => LongItem(Id(listId), position);

		public void LongItem(int listId, int position) => Input(listId, (a, v) => Row(v, position, (list, row) => list.PerformItemLongClick(row, position, list.Adapter.GetItemId(position))));

		/// <summary>Swipes the visible list up until its last row shows, and lets it come to rest.</summary>
		public void Scroll(string listId) => Input(Id(listId), (a, v) => (v as AbsListView ?? throw new InvalidOperationException("Not a list")).ScrollToEnd);

		static Action Row(View view, int position, Action<AdapterView, View> pick)
		{
			var list = view as AdapterView ?? throw new InvalidOperationException("Not a list");
			if (position < 0 || position >= list.ChildCount)
				throw new ArgumentOutOfRangeException(nameof(position), "The list shows " + list.ChildCount + " rows");
			return () => pick(list, list.GetChildAt(position));
		}

		/// <summary>Picks an item by id name or title: of the action mode, the open navigation drawer or the options menu ("home" is the up button); they sit in the window, so a dialog or an untouchable window refuses them.</summary>
		public void Menu(string item) => Act(() =>
		{
			var activity = Top();
			if (OpenDialog() != null)
				throw new InvalidOperationException("A dialog is open");
			if ((activity.Window.Flags & WindowManagerFlags.NotTouchable) != 0)
				throw new InvalidOperationException(activity.GetType().Name + " takes no touches now");
			int id = resources.IdNames.ContainsValue(item) ? Id(item) : 0;
			Func<IMenuItem, bool> match = i => ((MenuItem)i).Visible && ((MenuItem)i).Enabled && (id != 0 ? i.ItemId == id : i.TitleFormatted?.ToString() == item);
			var mode = activity.CurrentActionMode;
			var drawer = VisibleViews(activity).Select(v => v.View).OfType<NavigationView>().FirstOrDefault();
			var record = stack.Top;
			if (mode != null && mode.Menu.Items.FirstOrDefault(match) is IMenuItem modeItem)
				return () => mode.ClickItem(modeItem);
			if (drawer != null && ((Menu)drawer.Menu).Items.FirstOrDefault(match) is IMenuItem drawerItem)
				return () => drawer.SelectItem(drawerItem);
			if (id == Android.Resource.Id.Home)
			{
				var bar = (activity as AppCompatActivity)?.SupportActionBar;
				if (bar == null || !bar.IsShowing || !(bar.DisplayHomeAsUp || bar.HomeButtonEnabled))
					throw new InvalidOperationException("No up button on " + activity.GetType().Name);
				return () => Select(activity, new MenuItem(0, id, 0, null));
			}
			if (record.MenuShown && record.OptionsMenu.Items.FirstOrDefault(match) is IMenuItem optionsItem)
				return () => Select(activity, optionsItem);
			throw new InvalidOperationException("No menu item '" + item + "' on " + activity.GetType().Name);
		});

		static void Select(Activity activity, IMenuItem item)
		{
			if (!activity.OnOptionsItemSelected(item))
				(activity as FragmentActivity)?.SupportFragmentManager.DispatchOptionsItemSelected(item);
		}

		/// <summary>The back key: closes the dialog, the action mode or the drawer, else goes to the activity.</summary>
		public void Back() => Act(() =>
		{
			var dialog = OpenDialog();
			var activity = Top();
			var drawer = VisibleViews(activity).Select(v => v.View).OfType<DrawerLayout>().FirstOrDefault(d => d.IsDrawerOpen);
			if (dialog != null)
				return dialog is AlertDialog alert && !alert.Cancelable ? (Action)null : dialog.Dismiss;
			if (activity.CurrentActionMode != null)
				return activity.CurrentActionMode.Finish;
			if (drawer != null)
				return drawer.CloseDrawers;
			return activity.OnBackPressed;
		});

		/// <summary>Presses the open dialog's button or item with this text.</summary>
		public void DialogButton(string text) => Act(() =>
		{
			if (!(OpenDialog() is AlertDialog dialog) || !dialog.Buttons.Any(b => b.Value == text) && !(dialog.Items?.Contains(text) ?? false))
				throw new InvalidOperationException("No open dialog with a button or item '" + text + "'");
			return () => dialog.Press(text);
		});

		/// <summary>Opens the link as the OS delivers a deep link: a VIEW intent to the launcher activity.</summary>
		public void Link(string url) => Act(() => () => stack.StartActivity(Android.App.Application.Context,
			new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(url)).SetClass(Android.App.Application.Context, launcher).AddFlags(ActivityFlags.NewTask), -1, null));

		/// <summary>Switches the network (offline, the app's HTTP requests fail) and sends the connectivity broadcast to the app's receivers.</summary>
		public void SetOnline(bool online) => Act(() => () =>
		{
			ConnectivityManager.Online = online;
			stack.SendBroadcast(Android.App.Application.Context, new Intent(ConnectivityManager.ConnectivityAction));
		});

		/// <summary>Runs the function on the UI thread, as app code that reads views must.</summary>
		public T Ui<T>(Func<T> func) => looper.Invoke(func);

		/// <summary>Waits until the condition (checked on the UI thread) holds; throws TimeoutException with the screen.</summary>
		public void WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
		{
			var end = DateTime.UtcNow + (timeout ?? DefaultTimeout);
			while (!Ui(condition))
			{
				ThrowIfCrashed();
				if (DateTime.UtcNow > end)
					throw new TimeoutException("Condition not met. Screen:\n" + Screen());
				Thread.Sleep(20);
			}
			ThrowIfCrashed();
		}

		/// <summary>
		/// Waits until the UI queue has nothing due within a second, no pool thread works, no HTTP request is in flight, no
		/// timer started within the last second is pending (a delay) and nothing ran for 100 ms, or the timeout passes;
		/// throws if the app crashed meanwhile.
		/// </summary>
		public void Idle(TimeSpan? timeout = null)
		{
			var end = DateTime.UtcNow + (timeout ?? DefaultTimeout);
			long executed = -1;
			for (int quiet = 0; quiet < 5 && DateTime.UtcNow < end; Thread.Sleep(20))
			{
				ThreadPool.GetMaxThreads(out var max, out _);
				ThreadPool.GetAvailableThreads(out var available, out _);
				var working = max - available - baselineWorkers - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
				var timers = Timer.ActiveCount;
				if (timers > lastTimers)
					timerRose = DateTime.UtcNow;
				lastTimers = timers;
				// Threads the process keeps busy apart from the app (a test runner's) lower the baseline when they end.
				if (working < 0)
					baselineWorkers += working;
				var busy = looper.HasWork(1000) || ThreadPool.PendingWorkItemCount > 0 || working > 0 || HttpWatch.Instance.InFlight > 0
					|| timers > settledTimers && DateTime.UtcNow - timerRose < TimeSpan.FromSeconds(1)
					|| looper.Executed != executed;
				executed = looper.Executed;
				quiet = busy ? 0 : quiet + 1;
			}
			settledTimers = lastTimers;
			ThrowIfCrashed();
		}

		// An input: on the UI thread the screen is laid out, the input checked (a wrong one throws here) and its app code run,
		// where an exception crashes the app as on a device; then the app settles, unless the input goes on.
		void Act(Func<Action> input, bool settle = true)
		{
			Idle();
			Ui(() =>
			{
				var top = stack.Top;
				RunApp(() => { if (top != null) LayOut(top.Activity); });
				var appCode = input();
				if (appCode != null)
					RunApp(appCode);
				return 0;
			});
			if (settle)
				Idle();
		}

		void RunApp(Action appCode)
		{
			try
			{
				appCode();
			}
			catch (Exception e)
			{
				Crashed(e);
			}
		}

		// An input to a visible view; a window that takes no touches ignores it.
		void Input(int id, Func<Activity, View, Action> input, int nth = 0, bool settle = true) => Act(() =>
		{
			var activity = Top();
			if (OpenDialog() != null)
				throw new InvalidOperationException("A dialog is open");
			var view = VisibleViews(activity, true).Select(v => v.View).Where(v => v.Id == id).ElementAtOrDefault(nth)
				?? throw new InvalidOperationException("No visible view '" + Name(id) + "' on " + activity.GetType().Name);
			var appCode = input(activity, view);
			return (activity.Window.Flags & WindowManagerFlags.NotTouchable) == 0 ? appCode : null;
		}, settle);

		Activity Top() => stack.Top?.Activity ?? throw new InvalidOperationException("No activity is shown");

		// The last dialog shown over the current activity: a dialog goes with the activity that showed it.
		Dialog OpenDialog()
		{
			lock (stack.Dialogs)
				return stack.Dialogs.LastOrDefault(d => d.Context == stack.Top?.Activity);
		}

		static void LayOut(Activity activity)
		{
			var decor = activity.Window.DecorView;
			decor.Measure(View.MeasureSpec.MakeMeasureSpec(ScreenWidth, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(ScreenHeight, MeasureSpecMode.Exactly));
			decor.Layout(0, 0, ScreenWidth, ScreenHeight);
			activity.Window.TreeObserver.DispatchOnGlobalLayout();
		}

		void Crashed(Exception e)
		{
			HostLog.Add("AndroidRuntime", "FATAL EXCEPTION: " + e.GetType().FullName + ": " + e.Message);
			lock (crashes)
				crashes.Add(e);
		}

		void ThrowIfCrashed()
		{
			lock (crashes)
			{
				if (crashesSeen == crashes.Count)
					return;
				var e = crashes[crashesSeen];
				crashesSeen = crashes.Count;
				throw new InvalidOperationException("The app crashed: " + e.Message, e);
			}
		}

		string Name(int id) => id == View.NoId ? "-" : resources.IdNames.TryGetValue(id, out var name) ? name : "#" + id;

		// The views a person sees: visible ones, only the current page of a pager, the drawer only when open, with list rows' views or not.
		static IEnumerable<(View View, int Depth)> VisibleViews(Activity activity, bool rows = false)
		{
			var content = (ViewGroup)activity.Window.DecorView.FindViewById(Window.IdAndroidContent);
			return Enumerable.Range(0, content.ChildCount).SelectMany(i => Visible(content.GetChildAt(i), 0, rows));
		}

		static IEnumerable<(View View, int Depth)> Visible(View view, int depth, bool rows = false)
		{
			if (view == null || view.Visibility != ViewStates.Visible)
				yield break;
			yield return (view, depth);
			IEnumerable<View> children;
			if (view is AdapterView && !rows)
				children = Enumerable.Empty<View>();
			else if (view is ViewPager pager && pager.Adapter is FragmentPagerAdapter pages)
				children = new[] { pages.Primary?.View };
			else if (view is ViewGroup group)
				children = Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt)
					.Where((c, i) => !(group is DrawerLayout drawer) || drawer.IsDrawerOpen || i < group.ChildCount - 1 || i == 0);
			else
				children = Enumerable.Empty<View>();
			foreach (var child in children)
				foreach (var v in Visible(child, depth + 1, rows))
					yield return v;
		}

		/// <summary>
		/// The screen as text: the activity and its action bar title, one line per view with an id or text (id name, type,
		/// text, state), list rows with their texts, the options menu, the open dialog, the last toast and the snackbar.
		/// </summary>
		public string Screen() => Ui(() =>
		{
			var sb = new StringBuilder();
			var record = stack.Top;
			if (record == null)
				sb.AppendLine("(no activity)");
			else
			{
				var activity = record.Activity;
				var bar = (activity as AppCompatActivity)?.SupportActionBar;
				sb.AppendLine("== " + activity.GetType().Name + (bar != null && bar.IsShowing && !string.IsNullOrEmpty(bar.Title) ? " " + Quote(bar.Title) : ""));
				var shown = new List<int>();
				foreach (var (view, depth) in VisibleViews(activity))
				{
					shown.RemoveAll(d => d >= depth);
					if (view.Id == View.NoId && !(view is TextView t && t.Text.Length > 0) && !(view is AdapterView))
						continue;
					var indent = new string(' ', 2 * shown.Count + 2);
					shown.Add(depth);
					sb.Append(indent).AppendLine(Describe(view));
					if (view is AdapterView list)
						for (int i = 0; i < list.ChildCount; i++)
							sb.Append(indent + "  [" + i + "] ").AppendLine(string.Join(" | ", Texts(list.GetChildAt(i)))
								+ (list.GetChildAt(i) is ICheckable c && c.Checked ? " (checked)" : ""));
					if (view is NavigationView nav)
						foreach (var item in ((Menu)nav.Menu).Items.Where(i => i.Visible))
							sb.Append(indent + "  item ").AppendLine(Quote(item.Title) + (item.Checked ? " checked" : "") + (item.Enabled ? "" : " disabled"));
				}
				if (record.MenuShown)
					foreach (var item in record.OptionsMenu.Items.Where(i => i.Visible))
						sb.AppendLine("menu " + Name(item.ItemId) + " " + Quote(item.Title) + (item.Enabled ? "" : " disabled"));
				if (activity.CurrentActionMode is ActionMode mode)
					sb.AppendLine("action mode " + Quote(mode.Title) + ": " + string.Join(", ", mode.Menu.Items.Where(i => i.Visible).Select(i => Name(i.ItemId) + " " + Quote(i.Title))));
			}
			var dialog = OpenDialog();
			if (dialog is AlertDialog alert)
				sb.AppendLine("dialog " + Quote(alert.Title) + " " + Quote(alert.Message) + " buttons: " + string.Join(", ", alert.Buttons.Select(b => "[" + b.Value + "]"))
					+ (alert.Items == null ? "" : " items: " + string.Join(", ", alert.Items.Select(i => "[" + i + "]"))));
			else if (dialog != null)
				sb.AppendLine("dialog " + dialog.GetType().Name);
			Toast toast;
			lock (stack.Toasts)
				toast = stack.Toasts.LastOrDefault();
			if (toast != null)
				sb.AppendLine("toast " + Quote(toast.Text));
			if (Snackbar.Current is Snackbar snackbar)
				sb.AppendLine("snackbar " + Quote(snackbar.Text) + (snackbar.ActionText == null ? "" : " [" + snackbar.ActionText + "]"));
			return sb.ToString();
		});

		string Describe(View view)
		{
			var type = view.GetType().Name.Split('`')[0];
			var parts = new List<string> { Name(view.Id), type };
			if (view is TextView text)
			{
				if (text.Text.Length > 0)
					parts.Add(Quote(text.Text));
				else if (!string.IsNullOrEmpty(text.Hint))
					parts.Add("hint " + Quote(text.Hint));
			}
			if (!view.Enabled)
				parts.Add("disabled");
			if (view is ICheckable c && c.Checked)
				parts.Add("checked");
			if (view is AdapterView list)
				parts.Add(list.ChildCount + " rows");
			return string.Join(" ", parts);
		}

		static string Quote(string text) => "\"" + (text ?? "").Replace("\n", "\\n") + "\"";

		static IEnumerable<string> Texts(View row) =>
			Visible(row, 0).Select(v => v.View).OfType<TextView>().Where(t => t.Text.Length > 0).Select(t => t.Text.Replace("\n", "\\n"));

		/// <summary>Stops the UI thread and gives the platform back its hostless defaults.</summary>
		public void Dispose()
		{
			if (looper == null)
				return;
			looper.Quit();
			ConnectivityManager.Online = true;
			ActivityThread.Current = new ActivityThread();
			Looper.MainLooper = new Looper();
			looper = null;
		}
	}
}
