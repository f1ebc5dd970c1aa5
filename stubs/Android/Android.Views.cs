// Stand-in for Mono.Android's Android.Views, Android.Views.Animations and Android.Views.InputMethods namespaces: the view tree with its state and events, no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 0x40000000,
		AtMost = int.MinValue
	}

	[Flags]
	public enum WindowManagerFlags
	{
		NotTouchable = 0x10
	}

	[Flags]
	public enum ShowAsAction
	{
		Always = 2
	}

	[Flags]
	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		Mask = 0xff
	}

	[Flags]
	public enum MetaKeyStates
	{
	}

	[Flags]
	public enum GravityFlags
	{
		CenterHorizontal = 0x1,
		HorizontalGravityMask = 0x7,
		CenterVertical = 0x10,
		Center = 0x11,
		Top = 0x30,
		Bottom = 0x50,
		VerticalGravityMask = 0x70,
		Start = 0x800003
	}

	public static class Gravity
	{
		public static bool IsVertical(GravityFlags gravity) => gravity > 0 && (gravity & GravityFlags.VerticalGravityMask) != 0;
	}

	public interface IViewParent
	{
		IViewParent Parent { get; }
	}

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;

		readonly Dictionary<int, Java.Lang.Object> _keyedTags = new Dictionary<int, Java.Lang.Object>();
		bool _enabled = true;
		IOnClickListener _onClick;
		IOnTouchListener _onTouch;
		EventHandler _click;
		EventHandler<LongClickEventArgs> _longClick;
		readonly object _longPressToken = new object();
		bool _tookLongClick;
		ViewTreeObserver _treeObserver;
		Bitmap _drawingCache;

		public View(Context context) => Context = context;

		/// <summary>
		/// The attribute set is ignored, so attributes given in the layout, such as an id or
		/// padding, are not applied by this constructor, unlike Android, which reads them here.
		/// </summary>
		public View(Context context, IAttributeSet attrs) : this(context) { }

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

		public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }

		protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => Context = Application.Context;

		public Context Context { get; }

		public Resources Resources => Android.Content.Context.SharedResources;

		public int Id { get; set; } = NoId;

		public ViewStates Visibility { get; set; }

		public virtual bool Enabled
		{
			get => _enabled;
			set => _enabled = value;
		}

		public bool Clickable { get; set; }

		public bool LongClickable { get; set; }

		public bool Focusable { get; set; }

		public bool Selected { get; set; }

		public float Alpha { get; set; } = 1f;

		public Java.Lang.Object Tag { get; set; }

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public IViewParent Parent { get; internal set; }

		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;

		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }

		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }

		internal int MinimumWidth { get; private set; }

		public Drawable Background { get; set; }

		public TouchDelegate TouchDelegate { get; set; }

		public bool HorizontalScrollBarEnabled { get; set; }

		public bool DrawingCacheEnabled { get; set; }

		// The window this view is attached to, or null.
		internal Window AttachedWindow { get; private set; }

		internal bool IsFocused { get; private set; }

		public IBinder WindowToken => AttachedWindow?.Token;

		/// <summary>
		/// Listeners added to the view's own observer before it is attached stay on that observer;
		/// Android merges that observer into the window's one on attach, but this stub does not, so
		/// those listeners are reached only if this observer itself is dispatched.
		/// </summary>
		public ViewTreeObserver ViewTreeObserver => AttachedWindow?.TreeObserver ?? _treeObserver ?? (_treeObserver = new ViewTreeObserver());

		public Bitmap DrawingCache
		{
			get
			{
				if (_drawingCache == null && DrawingCacheEnabled)
					BuildDrawingCache();
				return _drawingCache;
			}
		}

		public void BuildDrawingCache()
		{
			if (Width <= 0 || Height <= 0)
				return;
			_drawingCache = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
			Draw(new Canvas(_drawingCache));
		}

		public void DestroyDrawingCache() => _drawingCache = null;

		public event EventHandler Click
		{
			add
			{
				_onClick = null;
				_click += value;
				Clickable = true;
			}
			remove => _click -= value;
		}

		public event EventHandler<LongClickEventArgs> LongClick
		{
			add
			{
				_longClick += value;
				LongClickable = true;
			}
			remove => _longClick -= value;
		}

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		public View FindViewById(int id) => id == NoId ? null : Find(v => v.Id == id);

		public View FindViewWithTag(Java.Lang.Object tag) => tag == null ? null : Find(v => tag.Equals(v.Tag));

		internal virtual View Find(Func<View, bool> match) => match(this) ? this : null;

		public void SetTag(int key, Java.Lang.Object tag) => _keyedTags[key] = tag;

		public Java.Lang.Object GetTag(int key) => _keyedTags.TryGetValue(key, out var tag) ? tag : null;

		/// <summary>
		/// Android sets a ColorDrawable, or recolors the current background when it already is one;
		/// this stub always puts in a new GradientDrawable.
		/// </summary>
		public void SetBackgroundColor(Color color)
		{
			var drawable = new GradientDrawable();
			drawable.SetColor(color.ToArgb());
			Background = drawable;
		}

		public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Resources.GetDrawable(resid);

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;

		public bool Post(Action action) => PostDelayed(action, 0);

		public bool Post(Java.Lang.IRunnable action)
		{
			Looper.MainLooper.Post(action.Run, 0, action);
			return true;
		}

		/// <summary>
		/// Posts straight to the main looper whether or not the view is attached, and always
		/// returns true; Android holds posts from a view that is not yet attached until it is
		/// attached.
		/// </summary>
		public bool PostDelayed(Action action, long delayMillis)
		{
			Looper.MainLooper.Post(action, delayMillis, action);
			return true;
		}

		public bool RemoveCallbacks(Java.Lang.IRunnable action)
		{
			Looper.MainLooper.RemoveCallbacks(action);
			return true;
		}

		// Nothing is rendered, so there is nothing to redraw or lay out again.
		public void Invalidate() { }

		public void PostInvalidate() { }

		public void RequestLayout() { }

		public bool RequestFocus()
		{
			if (!Focusable || !Enabled || Visibility != ViewStates.Visible)
				return false;
			if (!IsFocused)
			{
				View root = this;
				while (root.Parent is View parent)
					root = parent;
				root.Find(v => v.IsFocused)?.SetFocused(false);
				SetFocused(true);
			}
			return true;
		}

		void SetFocused(bool focused)
		{
			IsFocused = focused;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
		}

		public void BringToFront()
		{
			if (Parent is ViewGroup parent)
				parent.MoveToFront(this);
		}

		public void GetHitRect(Rect outRect)
		{
			outRect.Left = Left;
			outRect.Top = Top;
			outRect.Right = Right;
			outRect.Bottom = Bottom;
		}

		// Animations are not played: the view stays as it is.
		public void StartAnimation(Android.Views.Animations.Animation animation) { }

		public void SetOnClickListener(IOnClickListener l)
		{
			_onClick = l;
			_click = null;
			if (l != null)
				Clickable = true;
		}

		public void SetOnTouchListener(IOnTouchListener l) => _onTouch = l;

		// Runs the click listener or Click handlers, as a tap does.
		public virtual bool PerformClick()
		{
			_onClick?.OnClick(this);
			_click?.Invoke(this, EventArgs.Empty);
			return _onClick != null || _click != null;
		}

		public bool PerformLongClick()
		{
			var args = new LongClickEventArgs(true);
			_longClick?.Invoke(this, args);
			return _longClick != null && args.Handled;
		}

		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

		public void Layout(int l, int t, int r, int b)
		{
			var changed = SetFrame(l, t, r, b);
			OnLayout(changed, l, t, r, b);
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		/// <summary>
		/// Height falls back to 0 and width to the minimum width alone; Android uses the larger of
		/// the view's minimum size and the background's minimum for both.
		/// </summary>
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
			SetMeasuredDimension(DefaultSize(MinimumWidth, widthMeasureSpec), DefaultSize(0, heightMeasureSpec));

		static int DefaultSize(int size, int measureSpec) =>
			MeasureSpec.GetMode(measureSpec) == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);

		protected virtual bool SetFrame(int left, int top, int right, int bottom)
		{
			var changed = Left != left || Top != top || Right != right || Bottom != bottom;
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
			return changed;
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

		public virtual void Draw(Canvas canvas)
		{
			Background?.Draw(canvas);
			DispatchDraw(canvas);
		}

		protected virtual void DispatchDraw(Canvas canvas) { }

		public virtual bool DispatchTouchEvent(MotionEvent e) => Touch(e);

		internal bool Touch(MotionEvent e) => _onTouch != null && Enabled && _onTouch.OnTouch(this, e) || OnTouchEvent(e);

		// A press and release on a clickable view is a click; a long-clickable view held down for 500 ms takes a long click,
		// and the release after it is no click.
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (!Clickable && !LongClickable)
				return false;
			// No Move is handled here, so a press that slides off the view still clicks on
			// release; Android drops the press once the pointer leaves the view, and the release
			// is then no click.
			var action = e.Action & MotionEventActions.Mask;
			if (action == MotionEventActions.Down)
			{
				_tookLongClick = false;
				if (Enabled && LongClickable)
					Looper.MainLooper.Post(() => _tookLongClick = PerformLongClick(), 500, _longPressToken);
			}
			else if (action == MotionEventActions.Up || action == MotionEventActions.Cancel)
				Looper.MainLooper.RemoveCallbacks(_longPressToken);
			if (Enabled && action == MotionEventActions.Up && Clickable && !_tookLongClick)
				PerformClick();
			return true;
		}

		protected virtual void OnAttachedToWindow() { }

		protected virtual void OnDetachedFromWindow() { }

		protected virtual void OnConfigurationChanged(Configuration newConfig) { }

		protected virtual void OnFinishInflate() { }

		// Entry points for the inflater, the host and the parent views.
		internal void PerformFinishInflate() => OnFinishInflate();

		internal virtual void DispatchConfigurationChanged(Configuration newConfig) => OnConfigurationChanged(newConfig);

		internal virtual void DispatchAttachedToWindow(Window window)
		{
			AttachedWindow = window;
			OnAttachedToWindow();
		}

		internal virtual void DispatchDetachedFromWindow()
		{
			OnDetachedFromWindow();
			AttachedWindow = null;
		}

		public interface IOnClickListener : IDisposable
		{
			void OnClick(View v);
		}

		public interface IOnTouchListener : IDisposable
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;

			public bool HasFocus { get; }
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) => Handled = handled;

			public bool Handled { get; set; }
		}

		public static class MeasureSpec
		{
			const int ModeMask = unchecked((int)0xC0000000);

			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);

			public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;

			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
		}

		// Nested here (Android has it in ViewGroup) so view subclasses can name it unqualified; ViewGroup.MarginLayoutParams still resolves.
		public class MarginLayoutParams : ViewGroup.LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }

			public MarginLayoutParams(MarginLayoutParams source) : base(source.Width, source.Height) =>
				SetMargins(source.LeftMargin, source.TopMargin, source.RightMargin, source.BottomMargin);

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}

	public abstract class ViewGroup : View, IViewParent
	{
		readonly List<View> _children = new List<View>();

		protected ViewGroup(Context context) : base(context) { }

		protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

		protected ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public int ChildCount => _children.Count;

		public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

		public void AddView(View child) => AddView(child, -1, child.LayoutParameters ?? GenerateDefaultLayoutParams());

		public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

		public void AddView(View child, int index, LayoutParams @params)
		{
			if (child.Parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.LayoutParameters = @params;
			child.Parent = this;
			_children.Insert(index < 0 ? _children.Count : index, child);
			if (AttachedWindow != null)
				child.DispatchAttachedToWindow(AttachedWindow);
		}

		public void RemoveView(View view)
		{
			if (_children.Remove(view))
				Detach(view);
		}

		public void RemoveAllViews()
		{
			var children = _children.ToArray();
			_children.Clear();
			foreach (var child in children)
				Detach(child);
		}

		void Detach(View child)
		{
			child.Parent = null;
			if (child.AttachedWindow != null)
				child.DispatchDetachedFromWindow();
		}

		internal void MoveToFront(View child)
		{
			_children.Remove(child);
			_children.Add(child);
		}

		internal void MeasureChildren(int widthMeasureSpec, int heightMeasureSpec)
		{
			foreach (var child in _children.Where(c => c.Visibility != ViewStates.Gone))
				MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
		}

		internal virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

		protected void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec)
		{
			var lp = child.LayoutParameters;
			child.Measure(ChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight, lp.Width),
				ChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom, lp.Height));
		}

		static int ChildMeasureSpec(int spec, int padding, int childDimension)
		{
			var size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
			var mode = MeasureSpec.GetMode(spec);
			if (childDimension >= 0)
				return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
			if (mode == MeasureSpecMode.Unspecified)
				return MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
			return MeasureSpec.MakeMeasureSpec(size, childDimension == LayoutParams.MatchParent ? mode : MeasureSpecMode.AtMost);
		}

		protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);

		// Places every child at its measured size in the top left corner, inside the padding.
		internal void LayoutChildrenAtOrigin()
		{
			foreach (var child in _children.Where(c => c.Visibility != ViewStates.Gone))
				child.Layout(PaddingLeft, PaddingTop, PaddingLeft + child.MeasuredWidth, PaddingTop + child.MeasuredHeight);
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

		// Offers the event to the children under it, topmost first, then handles it itself.
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			// Each event is hit-tested on its own; Android sends every event after a Down to the
			// child that took the Down, even when the pointer has left that child, so here a Move
			// or Up outside the child goes elsewhere.
			if (!OnInterceptTouchEvent(e))
			{
				for (int i = _children.Count - 1; i >= 0; i--)
				{
					var child = _children[i];
					if (child.Visibility != ViewStates.Visible || e.GetX() < child.Left || e.GetX() >= child.Right || e.GetY() < child.Top || e.GetY() >= child.Bottom)
						continue;
					var childEvent = MotionEvent.Obtain(e.DownTime, e.EventTime, e.Action, e.GetX() - child.Left, e.GetY() - child.Top, 0);
					if (child.DispatchTouchEvent(childEvent))
						return true;
				}
			}
			return base.DispatchTouchEvent(e);
		}

		protected override void DispatchDraw(Canvas canvas)
		{
			foreach (var child in _children.Where(c => c.Visibility == ViewStates.Visible))
				child.Draw(canvas);
		}

		internal override View Find(Func<View, bool> match)
		{
			if (match(this))
				return this;
			foreach (var child in _children)
			{
				var found = child.Find(match);
				if (found != null)
					return found;
			}
			return null;
		}

		internal override void DispatchConfigurationChanged(Configuration newConfig)
		{
			base.DispatchConfigurationChanged(newConfig);
			foreach (var child in _children.ToArray())
				child.DispatchConfigurationChanged(newConfig);
		}

		internal override void DispatchAttachedToWindow(Window window)
		{
			base.DispatchAttachedToWindow(window);
			foreach (var child in _children.ToArray())
				child.DispatchAttachedToWindow(window);
		}

		internal override void DispatchDetachedFromWindow()
		{
			foreach (var child in _children.ToArray())
				child.DispatchDetachedFromWindow();
			base.DispatchDetachedFromWindow();
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}
	}

	public class Window : Java.Lang.Object
	{
		public const int IdAndroidContent = Android.Resource.Id.Content;

		readonly Android.Widget.FrameLayout _decor;

		internal Window(Context context)
		{
			_decor = new Android.Widget.FrameLayout(context);
			_decor.AddView(new Android.Widget.FrameLayout(context) { Id = IdAndroidContent },
				new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
			_decor.DispatchAttachedToWindow(this);
		}

		internal IBinder Token { get; } = new WindowToken();

		internal ViewTreeObserver TreeObserver { get; } = new ViewTreeObserver();

		internal WindowManagerFlags Flags { get; private set; }

		// The view a tap of the host goes to; without one, touches go down the tree from the decor view.
		internal View TouchTarget { get; set; }

		public View DecorView => _decor;

		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

		public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

		sealed class WindowToken : Java.Lang.Object, IBinder { }
	}

	public class ViewTreeObserver : Java.Lang.Object
	{
		readonly List<IOnGlobalLayoutListener> _globalLayoutListeners = new List<IOnGlobalLayoutListener>();

		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => _globalLayoutListeners.Add(listener);

		// Called by the host after it has laid the tree out.
		internal void DispatchOnGlobalLayout()
		{
			foreach (var listener in _globalLayoutListeners.ToArray())
				listener.OnGlobalLayout();
		}

		public interface IOnGlobalLayoutListener : IDisposable
		{
			void OnGlobalLayout();
		}
	}

	public class TouchDelegate : Java.Lang.Object
	{
		public TouchDelegate(Rect bounds, View delegateView)
		{
			Bounds = bounds;
			DelegateView = delegateView;
		}

		internal Rect Bounds { get; }

		internal View DelegateView { get; }
	}

	public class LayoutInflater : Java.Lang.Object
	{
		internal LayoutInflater(Context context) => Context = context;

		internal Context Context { get; }

		public static LayoutInflater From(Context context) => (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		// The host builds the tree from the layout; attached to root, the result is root itself.
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = ActivityThread.Current.Inflate(Context, resource, root);
			if (root == null)
				return view;
			if (view.LayoutParameters == null)
				view.LayoutParameters = root.GenerateDefaultLayoutParams();
			if (!attachToRoot)
				return view;
			root.AddView(view, view.LayoutParameters);
			return root;
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		readonly Context _context;

		internal MenuInflater(Context context) => _context = context;

		public void Inflate(int menuRes, IMenu menu) => ActivityThread.Current.InflateMenu(_context, menuRes, menu);
	}

	public interface IMenu : IDisposable
	{
		IMenuItem Add(string title);
		IMenuItem Add(int groupId, int itemId, int order, int titleRes);
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
		void Clear();
	}

	public interface IMenuItem : IDisposable
	{
		int ItemId { get; }
		Java.Lang.ICharSequence TitleFormatted { get; }
		IMenuItem SetTitle(string title);
		IMenuItem SetChecked(bool @checked);
		IMenuItem SetCheckable(bool checkable);
		IMenuItem SetEnabled(bool enabled);
		IMenuItem SetVisible(bool visible);
		void SetShowAsAction(ShowAsAction actionEnum);
	}

	// The menus of activities, action modes and navigation views.
	internal class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();

		public IMenuItem Add(string title) => Add(0, 0, 0, title);

		public IMenuItem Add(int groupId, int itemId, int order, int titleRes) => Add(groupId, itemId, order, Context.SharedResources.GetString(titleRes));

		internal MenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new MenuItem(groupId, itemId, order, title);
			Items.Insert(Items.Count(i => i.Order <= order), item);
			return item;
		}

		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

		public IMenuItem GetItem(int index) => Items[index];

		public void Clear() => Items.Clear();
	}

	internal class MenuItem : Java.Lang.Object, IMenuItem
	{
		internal MenuItem(int groupId, int itemId, int order, string title)
		{
			GroupId = groupId;
			ItemId = itemId;
			Order = order;
			Title = title;
		}

		internal int GroupId { get; }
		internal int Order { get; }
		internal string Title { get; set; }
		internal bool Checked { get; set; }
		internal bool Checkable { get; set; }
		internal bool Enabled { get; set; } = true;
		internal bool Visible { get; set; } = true;
		internal ShowAsAction ShowAsAction { get; set; }

		public int ItemId { get; }

		public Java.Lang.ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);

		public IMenuItem SetTitle(string title) { Title = title; return this; }
		public IMenuItem SetChecked(bool @checked) { Checked = @checked; return this; }
		public IMenuItem SetCheckable(bool checkable) { Checkable = checkable; return this; }
		public IMenuItem SetEnabled(bool enabled) { Enabled = enabled; return this; }
		public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }
		public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;
	}

	public class ActionMode : Java.Lang.Object
	{
		readonly Activity _activity;
		readonly ICallback _callback;

		internal ActionMode(Activity activity, ICallback callback)
		{
			_activity = activity;
			_callback = callback;
		}

		internal Menu Menu { get; } = new Menu();

		public string Title { get; set; }

		public void Invalidate() => _callback.OnPrepareActionMode(this, Menu);

		public void Finish()
		{
			if (_activity.CurrentActionMode != this)
				return;
			_activity.CurrentActionMode = null;
			_callback.OnDestroyActionMode(this);
		}

		// The host taps an item of the action bar.
		internal bool ClickItem(IMenuItem item) => _callback.OnActionItemClicked(this, item);

		public interface ICallback : IDisposable
		{
			bool OnActionItemClicked(ActionMode mode, IMenuItem item);
			bool OnCreateActionMode(ActionMode mode, IMenu menu);
			void OnDestroyActionMode(ActionMode mode);
			bool OnPrepareActionMode(ActionMode mode, IMenu menu);
		}
	}

	public class MotionEvent : Java.Lang.Object
	{
		float _x, _y;

		MotionEvent() { }

		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState) =>
			new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _x = x, _y = y };

		public MotionEventActions Action { get; private set; }

		internal long DownTime { get; private set; }

		internal long EventTime { get; private set; }

		public float GetX() => _x;

		public float GetY() => _y;
	}

	// Single-pointer gestures as Android detects them: down, show press, scroll, long press, single
	// tap (confirmed when no second tap follows within the double-tap timeout) and double tap.
	// Flings need a velocity tracker and are not detected.
	public class GestureDetector : Java.Lang.Object
	{
		const int TapTimeout = 100, LongPressTimeout = 500, DoubleTapTimeout = 300, DoubleTapMinTime = 40, TouchSlop = 16, DoubleTapSlop = 100;

		readonly IOnGestureListener _listener;
		readonly IOnDoubleTapListener _doubleTapListener;
		readonly object _pressToken = new object(), _tapToken = new object();
		MotionEvent _down, _previousUp;
		bool _stillDown, _inTapRegion, _inLongPress, _isDoubleTapping, _tapPending, _deferConfirm;
		float _lastX, _lastY;

		public GestureDetector(Context context, IOnGestureListener listener)
		{
			_listener = listener;
			_doubleTapListener = listener as IOnDoubleTapListener;
		}

		public bool OnTouchEvent(MotionEvent e)
		{
			var handled = false;
			switch (e.Action & MotionEventActions.Mask)
			{
				case MotionEventActions.Down:
					if (_doubleTapListener != null)
					{
						var hadTap = _tapPending;
						CancelTap();
						if (hadTap && _down != null && _previousUp != null && IsDoubleTap(e))
						{
							_isDoubleTapping = true;
							handled |= _doubleTapListener.OnDoubleTap(_down);
							handled |= _doubleTapListener.OnDoubleTapEvent(e);
						}
						else
						{
							_tapPending = true;
							Looper.MainLooper.Post(OnTapTimeout, DoubleTapTimeout, _tapToken);
						}
					}
					_down = e;
					_lastX = e.GetX();
					_lastY = e.GetY();
					_stillDown = _inTapRegion = true;
					_inLongPress = _deferConfirm = false;
					Looper.MainLooper.RemoveCallbacks(_pressToken);
					Looper.MainLooper.Post(() => { _inLongPress = true; _listener.OnLongPress(_down); }, LongPressTimeout, _pressToken);
					Looper.MainLooper.Post(() => _listener.OnShowPress(_down), TapTimeout, _pressToken);
					return _listener.OnDown(e) | handled;
				case MotionEventActions.Move:
					if (_down == null || _inLongPress)
						return false;
					if (_isDoubleTapping)
						return _doubleTapListener.OnDoubleTapEvent(e);
					if (_inTapRegion)
					{
						// This is a square of side twice the slop, in pixels; Android compares the
						// squared distance with the squared slop, which it scales to the screen
						// density.
						if (Math.Abs(e.GetX() - _down.GetX()) <= TouchSlop && Math.Abs(e.GetY() - _down.GetY()) <= TouchSlop)
							return false;
						_inTapRegion = false;
						CancelTap();
						Looper.MainLooper.RemoveCallbacks(_pressToken);
					}
					handled = _listener.OnScroll(_down, e, _lastX - e.GetX(), _lastY - e.GetY());
					_lastX = e.GetX();
					_lastY = e.GetY();
					return handled;
				case MotionEventActions.Up:
					_stillDown = false;
					if (_isDoubleTapping)
						handled = _doubleTapListener.OnDoubleTapEvent(e);
					else if (_inLongPress)
						CancelTap();
					else if (_inTapRegion && _down != null)
					{
						handled = _listener.OnSingleTapUp(e);
						if (_deferConfirm)
							_doubleTapListener.OnSingleTapConfirmed(e);
					}
					_previousUp = e;
					_isDoubleTapping = _inLongPress = _deferConfirm = false;
					Looper.MainLooper.RemoveCallbacks(_pressToken);
					return handled;
				default:
					CancelTap();
					Looper.MainLooper.RemoveCallbacks(_pressToken);
					_stillDown = _isDoubleTapping = _inLongPress = _deferConfirm = false;
					_down = null;
					return false;
			}
		}

		void OnTapTimeout()
		{
			_tapPending = false;
			if (_stillDown)
				_deferConfirm = true;
			else
				_doubleTapListener.OnSingleTapConfirmed(_down);
		}

		void CancelTap()
		{
			_tapPending = false;
			Looper.MainLooper.RemoveCallbacks(_tapToken);
		}

		/// <summary>
		/// Android measures the squared distance between the two downs against the squared slop, so
		/// a diagonal offset that passes this per-axis box can fail there.
		/// </summary>
		bool IsDoubleTap(MotionEvent secondDown)
		{
			var delta = secondDown.EventTime - _previousUp.EventTime;
			return delta >= DoubleTapMinTime && delta <= DoubleTapTimeout
				&& Math.Abs(_down.GetX() - secondDown.GetX()) <= DoubleTapSlop && Math.Abs(_down.GetY() - secondDown.GetY()) <= DoubleTapSlop;
		}

		public interface IOnGestureListener : IDisposable
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public interface IOnDoubleTapListener : IDisposable
		{
			bool OnDoubleTap(MotionEvent e);
			bool OnDoubleTapEvent(MotionEvent e);
			bool OnSingleTapConfirmed(MotionEvent e);
		}
	}

	// Events carry one pointer, so a pinch never starts: the scale stays 1 and the focus follows the pointer.
	public class ScaleGestureDetector : Java.Lang.Object
	{
		readonly IOnScaleGestureListener _listener;

		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) => _listener = listener;

		public float ScaleFactor => 1f;

		public float FocusX { get; private set; }

		public float FocusY { get; private set; }

		public bool OnTouchEvent(MotionEvent e)
		{
			FocusX = e.GetX();
			FocusY = e.GetY();
			return true;
		}

		public interface IOnScaleGestureListener : IDisposable
		{
			bool OnScale(ScaleGestureDetector detector);
			bool OnScaleBegin(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		public bool FillAfter { get; set; }

		public long Duration { get; set; }

		internal int ResourceId { get; set; }
	}

	public class ScaleAnimation : Animation
	{
		public ScaleAnimation(float fromX, float toX, float fromY, float toY)
		{
			FromX = fromX;
			ToX = toX;
			FromY = fromY;
			ToY = toY;
		}

		internal float FromX { get; }
		internal float ToX { get; }
		internal float FromY { get; }
		internal float ToY { get; }
	}

	public static class AnimationUtils
	{
		/// <summary>
		/// Gives a plain Animation that only records the id, for any id; Android parses the
		/// animation resource into its typed animation and throws Resources.NotFoundException for
		/// an id it lacks.
		/// </summary>
		public static Animation LoadAnimation(Context context, int id) => new Animation { ResourceId = id };
	}

	public class DecelerateInterpolator : Java.Lang.Object, Android.Animation.ITimeInterpolator
	{
		public float GetInterpolation(float input) => 1f - (1f - input) * (1f - input);
	}
}

namespace Android.Views.InputMethods
{
	public enum ShowFlags
	{
		Implicit = 1
	}

	public enum HideSoftInputFlags
	{
		None = 0
	}

	// The soft keyboard: shown only for the focused view, hidden for the window it belongs to.
	public class InputMethodManager : Java.Lang.Object
	{
		internal View KeyboardFor { get; private set; }

		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			if (!view.IsFocused || view.AttachedWindow == null)
				return false;
			KeyboardFor = view;
			return true;
		}

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			if (KeyboardFor == null || windowToken == null || KeyboardFor.WindowToken != windowToken)
				return false;
			KeyboardFor = null;
			return true;
		}
	}
}
