// Stand-in for the Android Support Library v7 AppCompat (AppCompatActivity, ActionBar, AlertDialog, ActionBarDrawerToggle,
// Toolbar), v13 (FragmentCompat) and Design (Snackbar, NavigationView).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.App
{
	using Android.Support.V4.Widget;
	using Toolbar = Android.Support.V7.Widget.Toolbar;
	using View = Android.Views.View;

	public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
	{
		/// <summary>Null until SetSupportActionBar.</summary>
		public ActionBar SupportActionBar { get; private set; }

		public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = new ActionBar(toolbar);
	}

	/// <summary>The action bar kept by a Toolbar: a shown custom view is the toolbar's child, hiding hides the toolbar.</summary>
	public class ActionBar : Java.Lang.Object
	{
		readonly Toolbar toolbar;
		View customView;
		bool showCustom;

		internal ActionBar(Toolbar toolbar) => this.toolbar = toolbar;

		/// <summary>
		/// The title is only kept here. The library's action bar shows it on the toolbar.
		/// </summary>
		public string Title { get; set; }

		internal bool IsShowing => toolbar.Visibility != ViewStates.Gone;

		internal bool DisplayHomeAsUp { get; private set; }

		internal bool HomeButtonEnabled { get; private set; }

		internal bool ShowTitle { get; private set; } = true;

		public View CustomView
		{
			get { return customView; }
			set
			{
				if (showCustom)
					toolbar.RemoveView(customView);
				customView = value;
				if (showCustom && customView != null)
					toolbar.AddView(customView);
			}
		}

		public void Hide() => toolbar.Visibility = ViewStates.Gone;

		/// <summary>
		/// This setter and the two below only record a flag. In the library they change what the
		/// toolbar shows.
		/// </summary>
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;

		public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;

		public void SetDisplayShowTitleEnabled(bool showTitle) => ShowTitle = showTitle;

		public void SetDisplayShowCustomEnabled(bool show)
		{
			if (show == showCustom)
				return;
			showCustom = show;
			if (customView == null)
				return;
			if (show)
				toolbar.AddView(customView);
			else
				toolbar.RemoveView(customView);
		}
	}

	/// <summary>Keeps what the builder set; a pressed button or item calls its handler and dismisses the dialog.</summary>
	public class AlertDialog : Dialog
	{
		internal const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;

		internal readonly List<KeyValuePair<int, string>> Buttons = new List<KeyValuePair<int, string>>();
		readonly Dictionary<int, EventHandler<DialogClickEventArgs>> handlers = new Dictionary<int, EventHandler<DialogClickEventArgs>>();
		EventHandler<DialogClickEventArgs> itemHandler;

		AlertDialog(Context context) : base(context) { }

		internal string Title { get; private set; }

		internal string Message { get; private set; }

		internal bool Cancelable { get; private set; }

		internal string[] Items { get; private set; }

		/// <summary>Presses the button or item with this text; false when the dialog has none.</summary>
		internal bool Press(string text)
		{
			var item = Items == null ? -1 : Array.IndexOf(Items, text);
			var button = Buttons.FirstOrDefault(b => b.Value == text);
			if (item < 0 && button.Value == null)
				return false;
			var which = item >= 0 ? item : button.Key;
			(item >= 0 ? itemHandler : handlers[which])?.Invoke(this, new DialogClickEventArgs(which));
			Dismiss();
			return true;
		}

		public class Builder
		{
			readonly Context context;
			readonly List<Action<AlertDialog>> steps = new List<Action<AlertDialog>>();

			public Builder(Context context) => this.context = context;

			Builder Step(Action<AlertDialog> step)
			{
				steps.Add(step);
				return this;
			}

			Builder Button(int which, string text, EventHandler<DialogClickEventArgs> handler) => Step(d =>
			{
				d.Buttons.RemoveAll(b => b.Key == which);
				d.Buttons.Add(new KeyValuePair<int, string>(which, text));
				d.handlers[which] = handler;
			});

			public Builder SetTitle(string title) => Step(d => d.Title = title);

			public Builder SetMessage(string message) => Step(d => d.Message = message);

			public Builder SetCancelable(bool cancelable) => Step(d => d.Cancelable = cancelable);

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(ButtonPositive, text, handler);

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(ButtonNegative, text, handler);

			public Builder SetNeutralButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(ButtonNeutral, context.GetString(textId), handler);

			public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Step(d =>
			{
				d.Items = items;
				d.itemHandler = handler;
			});

			public AlertDialog Create()
			{
				var dialog = new AlertDialog(context) { Cancelable = true };
				foreach (var step in steps)
					step(dialog);
				return dialog;
			}

			public AlertDialog Show()
			{
				var dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}

	/// <summary>Opens and closes the drawer from the home (up) item and follows the drawer's position.</summary>
	public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
	{
		readonly DrawerLayout drawerLayout;

		public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			// Only the drawer layout is kept; the activity, the toolbar and the description ids
			// are ignored. The library makes the toolbar's navigation button toggle the drawer and
			// uses those descriptions for it.
			this.drawerLayout = drawerLayout;
		}

		internal float Position { get; private set; }

		public void SyncState() => Position = drawerLayout.IsDrawerOpen ? 1f : 0f;

		public bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item == null || item.ItemId != Android.Resource.Id.Home)
				return false;
			drawerLayout.SetDrawerOpen(!drawerLayout.IsDrawerOpen);
			return true;
		}

		public virtual void OnDrawerOpened(View drawerView) => Position = 1f;

		public virtual void OnDrawerClosed(View drawerView) => Position = 0f;

		public virtual void OnDrawerSlide(View drawerView, float slideOffset) => Position = Math.Min(1f, Math.Max(0f, slideOffset));
	}
}

namespace Android.Support.V7.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { }

		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		protected override void OnLayout(bool changed, int l, int t, int r, int b) => LayoutChildrenAtOrigin();
	}
}

namespace Android.Support.V13.App
{
	public static class FragmentCompat
	{
		public interface IOnRequestPermissionsResultCallback
		{
			void OnRequestPermissionsResult(int requestCode, string[] permissions, int[] grantResults);
		}
	}
}

namespace Android.Support.Design.Widget
{
	using View = Android.Views.View;

	/// <summary>The shown snackbar is Current until it times out, is replaced, or its action is pressed.</summary>
	public class Snackbar : Java.Lang.Object
	{
		public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;

		Action<View> action;
		Callback callback;

		Snackbar(View view, string text, int duration)
		{
			// The snackbar's view is a new frame layout that is never put into the given view's
			// hierarchy. The library attaches its view to a suitable parent found from the given
			// view.
			View = new Android.Widget.FrameLayout(view.Context);
			Text = text;
			Duration = duration;
		}

		internal static Snackbar Current { get; private set; }

		public View View { get; }

		internal string Text { get; }

		internal int Duration { get; }

		internal string ActionText { get; private set; }

		public static Snackbar Make(View view, Java.Lang.ICharSequence text, int duration) => new Snackbar(view, text?.ToString(), duration);

		public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);

		public Snackbar SetAction(string text, Action<View> listener)
		{
			ActionText = text;
			action = listener;
			return this;
		}

		public Snackbar SetCallback(Callback callback)
		{
			this.callback = callback;
			return this;
		}

		public void Show()
		{
			var previous = Current;
			Current = this;
			previous?.Dismissed(Callback.DismissEventConsecutive);
			if (Duration != LengthIndefinite)
				Looper.MainLooper.Post(() => Dismissed(Callback.DismissEventTimeout), Duration == LengthLong ? 2750 : 1500, this);
		}

		internal void PressAction()
		{
			action?.Invoke(View);
			Dismissed(Callback.DismissEventAction);
		}

		internal void Dismissed(int dismissEvent)
		{
			if (dismissEvent != Callback.DismissEventConsecutive)
			{
				if (Current != this)
					return;
				Current = null;
			}
			Looper.MainLooper.RemoveCallbacks(this);
			callback?.OnDismissed(this, dismissEvent);
		}

		public abstract class Callback : Java.Lang.Object
		{
			internal const int DismissEventAction = 1, DismissEventTimeout = 2, DismissEventConsecutive = 4;

			public virtual void OnDismissed(Snackbar snackbar, int evt) { }
		}
	}

	/// <summary>Header views are the children the layout gives it; menu items are selected by the host.</summary>
	public class NavigationView : Android.Widget.FrameLayout
	{
		public NavigationView(Context context) : base(context) { }

		public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public IMenu Menu { get; } = new Android.Views.Menu();

		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

		public View GetHeaderView(int index) => GetChildAt(index);

		internal void SelectItem(IMenuItem item) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, item));

		public class NavigationItemSelectedEventArgs : EventArgs
		{
			public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
			{
				Handled = handled;
				MenuItem = menuItem;
			}

			public bool Handled { get; set; }

			public IMenuItem MenuItem { get; }
		}
	}
}
