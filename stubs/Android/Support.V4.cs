// Stand-in for the Android Support Library v4 (Xamarin.Android.Support.v4): fragments and their manager, ViewPager,
// ContextCompat, FileProvider, DrawerLayout, SwipeRefreshLayout, rounded bitmap drawables.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	/// <summary>Hosts support fragments: their manager follows this activity's lifecycle, as the platform's FragmentActivity does.</summary>
	public class FragmentActivity : Activity
	{
		FragmentManager fragments;
		bool resumePending;

		public FragmentManager SupportFragmentManager => fragments ?? (fragments = new FragmentManager(this));

		public virtual void SupportInvalidateOptionsMenu() => ActivityThread.Current.InvalidateOptionsMenu(this);

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SupportFragmentManager.DispatchState(Fragment.Created);
		}

		protected override void OnStart()
		{
			base.OnStart();
			SupportFragmentManager.ExecutePendingTransactions();
			SupportFragmentManager.DispatchState(Fragment.ActivityCreated);
			SupportFragmentManager.DispatchState(Fragment.Started);
		}

		// Fragments resume after the activity's own OnResume has run: the resume is posted to the UI looper.
		protected override void OnResume()
		{
			base.OnResume();
			resumePending = true;
			Looper.MainLooper.Post(ResumeFragments, 0, this);
		}

		internal void ResumeFragments()
		{
			if (!resumePending)
				return;
			resumePending = false;
			SupportFragmentManager.ExecutePendingTransactions();
			SupportFragmentManager.DispatchState(Fragment.Resumed);
		}

		protected override void OnPause()
		{
			base.OnPause();
			ResumeFragments();
			SupportFragmentManager.DispatchState(Fragment.Started);
		}

		protected override void OnStop()
		{
			base.OnStop();
			SupportFragmentManager.DispatchState(Fragment.ActivityCreated);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			SupportFragmentManager.DispatchState(Fragment.Initializing);
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			// Each fragment writes into its own new Bundle, which is then dropped, so nothing
			// reaches outState. The library stores fragment state in the activity's saved state
			// and hands it back when the activity is re-created.
			foreach (var fragment in SupportFragmentManager.Added)
				fragment.OnSaveInstanceState(new Bundle());
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			foreach (var fragment in SupportFragmentManager.Added)
				fragment.OnConfigurationChanged(newConfig);
		}

		public override void OnBackPressed()
		{
			if (!SupportFragmentManager.PopBackStackImmediate())
				base.OnBackPressed();
		}
	}

	public class Fragment : Java.Lang.Object
	{
		internal const int Initializing = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4;

		internal int State;
		internal int ContainerId;
		internal string Tag;
		internal bool MenuVisible = true;
		internal readonly List<View> ContextMenuViews = new List<View>();
		bool hasOptionsMenu;
		bool userVisibleHint = true;

		/// <summary>The activity while attached, null before and after.</summary>
		public FragmentActivity Activity { get; internal set; }

		public View View { get; internal set; }

		internal bool IsAdded => Activity != null && Activity.SupportFragmentManager.Added.Contains(this);

		public bool HasOptionsMenu
		{
			get { return hasOptionsMenu; }
			set
			{
				if (hasOptionsMenu == value)
					return;
				hasOptionsMenu = value;
				if (IsAdded)
					Activity.SupportInvalidateOptionsMenu();
			}
		}

		internal void SetMenuVisibility(bool visible)
		{
			if (MenuVisible == visible)
				return;
			MenuVisible = visible;
			if (hasOptionsMenu && IsAdded)
				Activity.SupportInvalidateOptionsMenu();
		}

		public virtual bool UserVisibleHint
		{
			get { return userVisibleHint; }
			set { userVisibleHint = value; }
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			ActivityThread.Current.StartActivity(Activity, intent, requestCode, this);
		}

		/// <summary>Results come back (on the UI looper) to the V13 permission callback, as granted or denied now.</summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			var activity = Activity;
			Looper.MainLooper.Post(() =>
			{
				var callback = this as V13.App.FragmentCompat.IOnRequestPermissionsResultCallback;
				callback?.OnRequestPermissionsResult(requestCode, permissions,
					permissions.Select(p => (int)Content.ContextCompat.CheckSelfPermission(activity, p)).ToArray());
			}, 0, this);
		}

		public bool ShouldShowRequestPermissionRationale(string permission)
		{
			// Any denied permission counts here. The library instead answers from the system's
			// record of whether the user has declined before without choosing never to be asked
			// again.
			lock (Content.ContextCompat.DeniedPermissions)
				return Content.ContextCompat.DeniedPermissions.Contains(permission);
		}

		public void RegisterForContextMenu(View view) => ContextMenuViews.Add(view);

		public virtual void OnCreate(Bundle savedInstanceState) { }

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

		public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }

		public virtual void OnResume() { }

		public virtual void OnPause() { }

		public virtual void OnStop() { }

		public virtual void OnSaveInstanceState(Bundle outState) { }

		public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }

		public virtual void OnPrepareOptionsMenu(IMenu menu) { }

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }

		public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

		/// <summary>Told each lifecycle state the manager moves this fragment into.</summary>
		internal virtual void Moved(int state) { }
	}

	public class DialogFragment : Fragment
	{
		Dialog dialog;
		bool showPending;

		public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

		public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(0, this, tag).Commit();

		// The dialog is made with the fragment's view, shown once the fragment starts and dismissed with the view.
		internal override void Moved(int state)
		{
			if (state == ActivityCreated && dialog == null)
			{
				dialog = OnCreateDialog(null);
				showPending = true;
			}
			else if (state == Started && showPending)
			{
				showPending = false;
				dialog?.Show();
			}
			else if (state == Created && dialog != null)
			{
				dialog.Dismiss();
				dialog = null;
			}
		}
	}

	/// <summary>
	/// Runs transactions on the UI looper (or at once when the activity asks for it) and moves its fragments
	/// through the lifecycle states the activity reaches.
	/// </summary>
	public class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity activity;
		readonly List<Action> pending = new List<Action>();
		readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
		internal readonly List<Fragment> Added = new List<Fragment>();
		List<Fragment> active;
		int state;
		bool executing;

		public interface IBackStackEntry
		{
			string Name { get; }
		}

		internal FragmentManager(FragmentActivity activity) => this.activity = activity;

		/// <summary>Every fragment the manager holds (added or on the back stack); null before the first one.</summary>
		public IList<Fragment> Fragments => active;

		public int BackStackEntryCount => backStack.Count;

		public IBackStackEntry GetBackStackEntryAt(int index) => backStack[index];

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

		public Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag) ?? active?.LastOrDefault(f => f.Tag == tag);

		public void PopBackStack() => Enqueue(() => PopBackStackImmediate());

		internal bool PopBackStackImmediate()
		{
			ExecutePendingTransactions();
			if (backStack.Count == 0)
				return false;
			var transaction = backStack[backStack.Count - 1];
			backStack.RemoveAt(backStack.Count - 1);
			transaction.Reverse();
			return true;
		}

		internal void Enqueue(Action action)
		{
			lock (pending)
				pending.Add(action);
			Looper.MainLooper.Post(ExecutePendingTransactions, 0, this);
		}

		internal void ExecutePendingTransactions()
		{
			if (executing)
				return;
			executing = true;
			try
			{
				while (true)
				{
					Action next;
					lock (pending)
					{
						if (pending.Count == 0)
							return;
						next = pending[0];
						pending.RemoveAt(0);
					}
					next();
				}
			}
			finally
			{
				executing = false;
			}
		}

		internal void PushBackStack(FragmentTransaction transaction) => backStack.Add(transaction);

		internal void AddFragment(Fragment fragment)
		{
			if (active == null)
				active = new List<Fragment>();
			if (!active.Contains(fragment))
				active.Add(fragment);
			if (!Added.Contains(fragment))
				Added.Add(fragment);
			MoveToState(fragment, state);
			InvalidateMenu(fragment);
		}

		// A fragment with a shown menu that comes or goes changes the options menu.
		void InvalidateMenu(Fragment fragment)
		{
			if (fragment.HasOptionsMenu && fragment.MenuVisible)
				activity.SupportInvalidateOptionsMenu();
		}

		/// <summary>A fragment kept for the back stack stays created (view destroyed); otherwise it leaves the manager.</summary>
		internal void RemoveFragment(Fragment fragment, bool keep)
		{
			Added.Remove(fragment);
			MoveToState(fragment, keep ? Fragment.Created : Fragment.Initializing);
			InvalidateMenu(fragment);
			if (!keep)
				active?.Remove(fragment);
		}

		internal void DispatchState(int newState)
		{
			state = newState;
			var fragments = newState == Fragment.Initializing ? (active ?? Added).ToList() : Added.ToList();
			foreach (var fragment in fragments)
				MoveToState(fragment, newState);
		}

		void MoveToState(Fragment f, int newState)
		{
			while (f.State < newState)
			{
				switch (f.State)
				{
					case Fragment.Initializing:
						f.Activity = activity;
						// OnCreate here, and OnCreateView and OnViewCreated below, always get a
						// null Bundle. The library passes the fragment's restored state when there
						// is one.
						f.OnCreate(null);
						break;
					case Fragment.Created:
						var container = f.ContainerId != 0 ? activity.FindViewById(f.ContainerId) as ViewGroup : null;
						f.View = f.OnCreateView(activity.LayoutInflater, container, null);
						if (f.View != null)
						{
							container?.AddView(f.View);
							f.OnViewCreated(f.View, null);
						}
						break;
					// On the way up, only the step from started to resumed calls back into the
					// fragment. The library also calls onActivityCreated and onStart for the
					// earlier steps.
					case Fragment.Started:
						f.OnResume();
						break;
				}
				f.Moved(++f.State);
			}
			while (f.State > newState)
			{
				switch (f.State)
				{
					case Fragment.Resumed:
						f.OnPause();
						break;
					case Fragment.Started:
						f.OnStop();
						break;
					case Fragment.ActivityCreated:
						// The view is only unhooked from its parent here. The library calls
						// onDestroyView first.
						if (f.View?.Parent is ViewGroup parent)
							parent.RemoveView(f.View);
						f.View = null;
						break;
					case Fragment.Created:
						// Leaving the created state only clears Activity. The library calls
						// onDestroy and onDetach at this point.
						f.Activity = null;
						break;
				}
				f.Moved(--f.State);
			}
		}

		internal void DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			foreach (var f in Added.Where(f => f.HasOptionsMenu && f.MenuVisible).ToList())
				f.OnCreateOptionsMenu(menu, inflater);
		}

		internal void DispatchPrepareOptionsMenu(IMenu menu)
		{
			foreach (var f in Added.Where(f => f.HasOptionsMenu && f.MenuVisible).ToList())
				f.OnPrepareOptionsMenu(menu);
		}

		internal bool DispatchOptionsItemSelected(IMenuItem item)
		{
			return Added.Where(f => f.HasOptionsMenu && f.MenuVisible).ToList().Any(f => f.OnOptionsItemSelected(item));
		}
	}

	/// <summary>The operations of one transaction; on the back stack it is also the entry that undoes them.</summary>
	public class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
	{
		enum Command { Add, Replace, Attach, Detach }

		class Op
		{
			public Command Command;
			public int ContainerId;
			public Fragment Fragment;
			public string Tag;
			public List<Fragment> Removed = new List<Fragment>();
		}

		readonly FragmentManager manager;
		readonly List<Op> ops = new List<Op>();
		string name;
		bool addToBackStack;
		int[] customAnimations;

		internal FragmentTransaction(FragmentManager manager) => this.manager = manager;

		string FragmentManager.IBackStackEntry.Name => name;

		FragmentTransaction AddOp(Command command, int containerId, Fragment fragment, string tag)
		{
			ops.Add(new Op { Command = command, ContainerId = containerId, Fragment = fragment, Tag = tag });
			return this;
		}

		internal FragmentTransaction Add(int containerId, Fragment fragment, string tag) => AddOp(Command.Add, containerId, fragment, tag);

		internal FragmentTransaction Attach(Fragment fragment) => AddOp(Command.Attach, fragment.ContainerId, fragment, fragment.Tag);

		internal FragmentTransaction Detach(Fragment fragment) => AddOp(Command.Detach, fragment.ContainerId, fragment, fragment.Tag);

		public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

		public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => AddOp(Command.Replace, containerViewId, fragment, tag);

		public FragmentTransaction AddToBackStack(string name)
		{
			addToBackStack = true;
			this.name = name;
			return this;
		}

		public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
		{
			// The four animation ids are only kept; no transaction here plays them, unlike the
			// library.
			customAnimations = new[] { enter, exit, popEnter, popExit };
			return this;
		}

		/// <summary>Queues the transaction; returns its back stack position, or -1 when it is not added to the back stack.</summary>
		public int Commit()
		{
			var index = addToBackStack ? manager.BackStackEntryCount : -1;
			manager.Enqueue(Run);
			return index;
		}

		void Run()
		{
			foreach (var op in ops)
			{
				op.Fragment.ContainerId = op.ContainerId;
				op.Fragment.Tag = op.Tag;
				switch (op.Command)
				{
					case Command.Replace:
						op.Removed = manager.Added.Where(f => f.ContainerId == op.ContainerId && f != op.Fragment).ToList();
						foreach (var removed in op.Removed)
							manager.RemoveFragment(removed, addToBackStack);
						manager.AddFragment(op.Fragment);
						break;
					case Command.Add:
					case Command.Attach:
						manager.AddFragment(op.Fragment);
						break;
					case Command.Detach:
						manager.RemoveFragment(op.Fragment, true);
						break;
				}
			}
			if (addToBackStack)
				manager.PushBackStack(this);
		}

		internal void Reverse()
		{
			foreach (var op in Enumerable.Reverse(ops))
			{
				if (op.Command == Command.Detach)
				{
					manager.AddFragment(op.Fragment);
					continue;
				}
				manager.RemoveFragment(op.Fragment, op.Command == Command.Attach);
				foreach (var removed in op.Removed)
					manager.AddFragment(removed);
			}
		}
	}

	/// <summary>Pages are fragments of the given manager, added under the pager and tagged by pager id and position.</summary>
	public abstract class FragmentPagerAdapter : V4.View.PagerAdapter
	{
		readonly FragmentManager fragmentManager;
		FragmentTransaction transaction;

		protected FragmentPagerAdapter(FragmentManager fm) => fragmentManager = fm;

		internal Fragment Primary { get; private set; }

		public abstract Fragment GetItem(int position);

		FragmentTransaction Transaction => transaction ?? (transaction = fragmentManager.BeginTransaction());

		internal override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var name = "android:switcher:" + container.Id + ":" + position;
			var fragment = fragmentManager.FindFragmentByTag(name);
			if (fragment != null)
				Transaction.Attach(fragment);
			else
				Transaction.Add(container.Id, fragment = GetItem(position), name);
			if (fragment != Primary)
			{
				fragment.SetMenuVisibility(false);
				fragment.UserVisibleHint = false;
			}
			return fragment;
		}

		internal override void DestroyItem(ViewGroup container, int position, Java.Lang.Object item) => Transaction.Detach((Fragment)item);

		internal override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object item)
		{
			var fragment = (Fragment)item;
			if (fragment == Primary)
				return;
			if (Primary != null)
			{
				Primary.SetMenuVisibility(false);
				Primary.UserVisibleHint = false;
			}
			fragment.SetMenuVisibility(true);
			fragment.UserVisibleHint = true;
			Primary = fragment;
		}

		internal override void FinishUpdate(ViewGroup container)
		{
			if (transaction == null)
				return;
			transaction.Commit();
			transaction = null;
			fragmentManager.ExecutePendingTransactions();
		}
	}

	/// <summary>Starts the parent activities declared with the "android.support.PARENT_ACTIVITY" meta-data.</summary>
	public class TaskStackBuilder : Java.Lang.Object
	{
		const string ParentActivity = "android.support.PARENT_ACTIVITY";
		readonly Context context;
		readonly List<Intent> intents = new List<Intent>();

		TaskStackBuilder(Context context) => this.context = context;

		public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);

		public TaskStackBuilder AddParentStack(Activity sourceActivity)
		{
			var position = intents.Count;
			var type = sourceActivity.GetType();
			while (true)
			{
				var parentName = type.GetCustomAttributes(typeof(MetaDataAttribute), true).Cast<MetaDataAttribute>()
					.FirstOrDefault(m => m.Name == ParentActivity)?.Value;
				type = parentName == null ? null : type.Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttributes(typeof(ActivityAttribute), false)
					.Cast<ActivityAttribute>().Any(a => a.Name == parentName));
				if (type == null)
					return this;
				intents.Insert(position, new Intent(context, type));
			}
		}

		public void StartActivities()
		{
			if (intents.Count == 0)
				throw new Java.Lang.IllegalStateException("No intents added to TaskStackBuilder; cannot startActivities");
			intents[0].AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
			foreach (var intent in intents)
				context.StartActivity(intent);
		}
	}
}

namespace Android.Support.V4.View
{
	using View = Android.Views.View;

	public abstract class PagerAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }

		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

		internal abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);

		internal abstract void DestroyItem(ViewGroup container, int position, Java.Lang.Object item);

		internal abstract void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object item);

		internal abstract void FinishUpdate(ViewGroup container);
	}

	/// <summary>Keeps the current page and the pages within OffscreenPageLimit of it created; there is no scrolling.</summary>
	public class ViewPager : ViewGroup
	{
		readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
		readonly SortedDictionary<int, Java.Lang.Object> items = new SortedDictionary<int, Java.Lang.Object>();
		PagerAdapter adapter;
		int currentItem;
		int offscreenPageLimit = 1;

		public interface IOnPageChangeListener
		{
			void OnPageScrollStateChanged(int state);
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageSelected(int position);
		}

		public ViewPager(Context context) : base(context) { }

		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public PagerAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter != null)
				{
					foreach (var item in items)
						adapter.DestroyItem(this, item.Key, item.Value);
					adapter.FinishUpdate(this);
					items.Clear();
					currentItem = 0;
				}
				adapter = value;
				if (adapter != null)
					Populate();
			}
		}

		public int CurrentItem
		{
			get { return currentItem; }
			set
			{
				if (adapter == null || adapter.Count <= 0)
					return;
				value = Math.Max(0, Math.Min(value, adapter.Count - 1));
				if (value == currentItem && items.Count != 0)
					return;
				var selected = value != currentItem;
				currentItem = value;
				Populate();
				// Listeners only ever hear OnPageSelected, since no page is dragged. The library
				// also calls OnPageScrolled and OnPageScrollStateChanged while pages move.
				if (selected)
					foreach (var listener in listeners.ToList())
						listener.OnPageSelected(value);
			}
		}

		public int OffscreenPageLimit
		{
			get { return offscreenPageLimit; }
			set
			{
				offscreenPageLimit = Math.Max(1, value);
				if (adapter != null)
					Populate();
			}
		}

		public void AddOnPageChangeListener(IOnPageChangeListener listener)
		{
			if (listener != null)
				listeners.Add(listener);
		}

		void Populate()
		{
			var first = Math.Max(0, currentItem - offscreenPageLimit);
			var last = Math.Min(adapter.Count - 1, currentItem + offscreenPageLimit);
			foreach (var position in items.Keys.Where(p => p < first || p > last).ToList())
			{
				adapter.DestroyItem(this, position, items[position]);
				items.Remove(position);
			}
			for (var position = first; position <= last; position++)
				if (!items.ContainsKey(position))
					items[position] = adapter.InstantiateItem(this, position);
			if (items.TryGetValue(currentItem, out var primary))
				adapter.SetPrimaryItem(this, currentItem, primary);
			adapter.FinishUpdate(this);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b) => LayoutChildrenAtOrigin();
	}

	public static class ViewCompat
	{
		// The view is drawn again at the next frame, 16 ms on.
		public static void PostInvalidateOnAnimation(View view) => view.PostDelayed(() => view.Draw(new Android.Graphics.Canvas(null)), 16);
	}
}

namespace Android.Support.V4.Content
{
	using Android.Content.PM;

	public static class ContextCompat
	{
		/// <summary>Permissions the stand-in's user has denied; every other permission is granted.</summary>
		internal static readonly HashSet<string> DeniedPermissions = new HashSet<string>();

		public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);

		public static int GetColor(Context context, int id) => context.Resources.GetColor(id);

		public static Permission CheckSelfPermission(Context context, string permission)
		{
			lock (DeniedPermissions)
				return DeniedPermissions.Contains(permission) ? (Permission)(-1) : Permission.Granted;
		}
	}

	public class FileProvider : Java.Lang.Object
	{
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			return Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
		}
	}
}

namespace Android.Support.V4.Widget
{
	using View = Android.Views.View;

	/// <summary>The drawer is the last child; it opens and closes at once, telling the listeners.</summary>
	public class DrawerLayout : ViewGroup
	{
		readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
		int shadowResId;
		int shadowGravity;

		public interface IDrawerListener
		{
			void OnDrawerClosed(View drawerView);
			void OnDrawerOpened(View drawerView);
			void OnDrawerSlide(View drawerView, float slideOffset);
		}

		public DrawerLayout(Context context) : base(context) { }

		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		internal bool IsDrawerOpen { get; private set; }

		public void SetDrawerShadow(int resId, int gravity)
		{
			// The shadow is only recorded and nothing here draws it, unlike the library.
			shadowResId = resId;
			shadowGravity = gravity;
		}

		public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);

		public void RemoveDrawerListener(IDrawerListener listener) => listeners.Remove(listener);

		public void CloseDrawers() => SetDrawerOpen(false);

		internal void SetDrawerOpen(bool open)
		{
			if (IsDrawerOpen == open)
				return;
			IsDrawerOpen = open;
			var drawer = ChildCount > 1 ? GetChildAt(ChildCount - 1) : null;
			foreach (var listener in listeners.ToList())
			{
				// Listeners get a single slide offset of 0 or 1, followed by the opened or closed
				// call. The library reports many offsets in between as the drawer animates.
				listener.OnDrawerSlide(drawer, open ? 1f : 0f);
				if (open)
					listener.OnDrawerOpened(drawer);
				else
					listener.OnDrawerClosed(drawer);
			}
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b) => LayoutChildrenAtOrigin();
	}

	public class SwipeRefreshLayout : ViewGroup
	{
		int[] colorSchemeResources;

		public SwipeRefreshLayout(Context context) : base(context) { }

		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler Refresh;

		public bool Refreshing { get; set; }

		/// <summary>
		/// The colors are only kept; no indicator is drawn with them, unlike the library.
		/// </summary>
		public void SetColorSchemeResources(params int[] colorResIds) => colorSchemeResources = colorResIds;

		/// <summary>The user's pull: shows the indicator and raises Refresh, unless disabled or already refreshing.</summary>
		internal void Pull()
		{
			if (!Enabled || Refreshing)
				return;
			Refreshing = true;
			Refresh?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b) => LayoutChildrenAtOrigin();
	}
}

namespace Android.Support.V4.Graphics.Drawable
{
	using Android.Graphics;

	public class RoundedBitmapDrawable : Android.Graphics.Drawables.BitmapDrawable
	{
		internal RoundedBitmapDrawable(Android.Content.Res.Resources resources, Bitmap bitmap) : base(resources, bitmap) { }

		/// <summary>
		/// The radius is only stored. The library draws the bitmap with its corners rounded by it.
		/// </summary>
		public float CornerRadius { get; set; }

		internal bool AntiAlias { get; private set; }

		public void SetAntiAlias(bool aa) => AntiAlias = aa;
	}

	public static class RoundedBitmapDrawableFactory
	{
		public static RoundedBitmapDrawable Create(Android.Content.Res.Resources res, Bitmap src) => new RoundedBitmapDrawable(res, src);
	}
}

namespace Android.Support.V4.Util
{
	/// <summary>Placeholder: the namespace is imported but nothing in it is used.</summary>
	public static class UtilPlaceholder
	{
	}
}
