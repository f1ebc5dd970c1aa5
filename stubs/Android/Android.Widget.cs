// Stand-in for Mono.Android's Android.Widget namespace: text, buttons, images, layouts and adapter views keeping the state the app reads back.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();
		IInputFilter[] _filters = new IInputFilter[0];
		string _text = string.Empty;
		Drawable[] _compoundDrawables = new Drawable[4];
		float _textSizePx;

		public TextView(Context context) : base(context) => Init();

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) => Init();

		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Init();

		protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => Init();

		void Init() => _textSizePx = 14 * Resources.DisplayMetrics.ScaledDensity;

		public event EventHandler<TextChangedEventArgs> TextChanged;

		// Setting the text runs the input filters and tells the watchers, as Android does for every TextView.
		public string Text
		{
			get => _text;
			set => SetText(value, null);
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			get => Formatted ?? new Java.Lang.String(_text);
			set => SetText(value?.ToString(), value);
		}

		internal Java.Lang.ICharSequence Formatted { get; private set; }

		void SetText(string text, Java.Lang.ICharSequence formatted)
		{
			text = text ?? string.Empty;
			// Only length filters take effect here: each one cuts the text to its Max, and any
			// other IInputFilter in the array is ignored, whereas Android runs every filter's
			// Filter method on text set this way.
			foreach (var filter in _filters.OfType<InputFilterLengthFilter>())
				if (text.Length > filter.Max)
					text = text.Substring(0, filter.Max);
			var old = _text;
			foreach (var w in _watchers.ToArray())
				w.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, text.Length);
			_text = text;
			Formatted = formatted;
			foreach (var w in _watchers.ToArray())
				w.OnTextChanged(new Java.Lang.String(text), 0, old.Length, text.Length);
			TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
			if (_watchers.Count > 0)
			{
				var editable = new SpannableStringBuilder(text);
				foreach (var w in _watchers.ToArray())
					w.AfterTextChanged(editable);
			}
		}

		public string Hint { get; set; }

		// Read in pixels, set in scaled pixels.
		public float TextSize
		{
			get => _textSizePx;
			set => _textSizePx = value * Resources.DisplayMetrics.ScaledDensity;
		}

		public Typeface Typeface { get; private set; }

		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

		public TextUtils.TruncateAt Ellipsize { get; set; }

		public int MaxLines { get; private set; } = int.MaxValue;

		internal Color TextColor { get; private set; } = Color.Black;

		public int CompoundDrawablePadding { get; set; }

		public InputTypes InputType { get; set; }

		public int TotalPaddingRight => PaddingRight + (_compoundDrawables[2] == null ? 0 : _compoundDrawables[2].Bounds.Right - _compoundDrawables[2].Bounds.Left + CompoundDrawablePadding);

		public void SetMaxLines(int maxLines) => MaxLines = maxLines;

		public void SetTextColor(Color color) => TextColor = color;

		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);

		public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) =>
			_compoundDrawables = new[] { left, top, right, bottom };

		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
		{
			foreach (var d in new[] { left, top, right, bottom }.Where(d => d != null))
				d.Bounds = new Rect(0, 0, d.IntrinsicWidth, d.IntrinsicHeight);
			SetCompoundDrawables(left, top, right, bottom);
		}

		public Drawable[] GetCompoundDrawables() => (Drawable[])_compoundDrawables.Clone();

		public void AddTextChangedListener(ITextWatcher watcher) => _watchers.Add(watcher);

		public void SetFilters(IInputFilter[] filters) => _filters = filters ?? new IInputFilter[0];

		// There is no input method composing text.
		public void ClearComposingText() { }
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) => Focusable = true;

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) => Focusable = true;

		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Focusable = true;

		protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => Focusable = true;

		internal int SelectionStart { get; private set; }

		/// <summary>
		/// Any index is stored, even a negative one or one past the end of the text; Android throws
		/// an IndexOutOfBoundsException for those.
		/// </summary>
		public void SetSelection(int index) => SelectionStart = index;
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) => Clickable = true;

		public Button(Context context, IAttributeSet attrs) : base(context, attrs) => Clickable = true;

		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => Clickable = true;
	}

	public abstract class CompoundButton : Button, ICheckable
	{
		bool _checked;

		protected CompoundButton(Context context) : base(context) { }

		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => _checked;
			set
			{
				if (_checked == value)
					return;
				_checked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
				OnCheckedChanged();
			}
		}

		internal virtual void OnCheckedChanged() { }

		internal virtual void Toggle() => Checked = !Checked;

		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked;

			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }

		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	// A tap only checks a radio button; its group unchecks the others.
	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }

		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		internal override void Toggle()
		{
			if (!Checked)
				Checked = true;
		}

		internal override void OnCheckedChanged()
		{
			if (Checked && Parent is RadioGroup group)
				group.Check(this);
		}
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context context) : base(context) => Orientation = Orientation.Vertical;

		public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) => Orientation = Orientation.Vertical;

		internal void Check(RadioButton button)
		{
			for (int i = 0; i < ChildCount; i++)
				if (GetChildAt(i) is RadioButton other && other != button)
					other.Checked = false;
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }

		protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Drawable Drawable { get; private set; }

		public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;

		public void SetImageResource(int resId) => Drawable = resId == 0 ? null : Resources.GetDrawable(resId);

		public void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(Resources, bm));
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }

		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int Progress { get; set; }

		public bool Indeterminate { get; set; }

		// The theme's spinner.
		public Drawable IndeterminateDrawable { get; } = new GradientDrawable();
	}

	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasureChildren(widthMeasureSpec, heightMeasureSpec);
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b) => LayoutChildrenAtOrigin();
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public Orientation Orientation { get; set; }

		public float WeightSum { get; set; } = -1f;

		internal GravityFlags Gravity { get; private set; } = GravityFlags.Top | GravityFlags.Start;

		public void SetGravity(GravityFlags gravity) => Gravity = gravity;

		internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
			Orientation == Orientation.Horizontal ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasureChildren(widthMeasureSpec, heightMeasureSpec);
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
		}

		// Children follow one another along the orientation at their measured sizes.
		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// Weights, WeightSum, gravity and child margins are not used here, unlike Android's
			// LinearLayout, so a weighted child keeps its measured size and sits flush against the
			// previous one.
			int x = PaddingLeft, y = PaddingTop;
			for (int i = 0; i < ChildCount; i++)
			{
				var child = GetChildAt(i);
				if (child.Visibility == ViewStates.Gone)
					continue;
				child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
				if (Orientation == Orientation.Horizontal)
					x += child.MeasuredWidth;
				else
					y += child.MeasuredHeight;
			}
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }

			public LayoutParams(int width, int height, float weight) : base(width, height) => Weight = weight;

			public LayoutParams(MarginLayoutParams source) : base(source) { }

			public float Weight { get; set; }

			public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
		}
	}

	public enum LayoutRules
	{
		LeftOf = 0,
		RightOf = 1,
		Below = 3,
		AlignTop = 6,
		AlignParentLeft = 9,
		AlignParentTop = 10,
		CenterInParent = 13
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

		// A wrapped (or free) size is what the children take where their rules put them; an exact one is kept.
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasureChildren(widthMeasureSpec, heightMeasureSpec);
			int width = PaddingLeft + PaddingRight, height = PaddingTop + PaddingBottom;
			foreach (var (child, x, y) in Frames(0, 0))
			{
				var lp = child.LayoutParameters as MarginLayoutParams;
				width = Math.Max(width, x + child.MeasuredWidth + (lp?.RightMargin ?? 0) + PaddingRight);
				height = Math.Max(height, y + child.MeasuredHeight + (lp?.BottomMargin ?? 0) + PaddingBottom);
			}
			int Size(int spec, int size) => MeasureSpec.GetMode(spec) == MeasureSpecMode.Exactly ? MeasureSpec.GetSize(spec)
				: MeasureSpec.GetMode(spec) == MeasureSpecMode.AtMost ? Math.Min(size, MeasureSpec.GetSize(spec)) : size;
			SetMeasuredDimension(Size(widthMeasureSpec, width), Size(heightMeasureSpec, height));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			foreach (var (child, x, y) in Frames(r - l, b - t))
				child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
		}

		// Where each child goes at its measured size: inside the padding and its margins at the top left, unless a rule puts it beside,
		// below or level with a sibling (placed first) or in the centre.
		IEnumerable<(View Child, int X, int Y)> Frames(int width, int height)
		{
			var children = Enumerable.Range(0, ChildCount).Select(GetChildAt).Where(c => c.Visibility != ViewStates.Gone).ToList();
			var ids = children.Select(c => c.Id).ToHashSet();
			var placed = new Dictionary<int, (int L, int T, int R, int B)>();
			while (children.Count > 0)
			{
				Dictionary<LayoutRules, int> Rules(View c) => (c.LayoutParameters as LayoutParams)?.Rules ?? new Dictionary<LayoutRules, int>();
				var child = children.FirstOrDefault(c => Rules(c).Values.All(a => a < 0 || !ids.Contains(a) || placed.ContainsKey(a))) ?? children[0];
				children.Remove(child);
				var rules = Rules(child);
				var lp = child.LayoutParameters as MarginLayoutParams;
				int ml = lp?.LeftMargin ?? 0, mt = lp?.TopMargin ?? 0, mr = lp?.RightMargin ?? 0, mb = lp?.BottomMargin ?? 0, w = child.MeasuredWidth, h = child.MeasuredHeight;
				int x = PaddingLeft + ml, y = PaddingTop + mt;
				bool Anchor(LayoutRules rule, out (int L, int T, int R, int B) frame)
				{
					frame = default;
					return rules.TryGetValue(rule, out var id) && placed.TryGetValue(id, out frame);
				}
				if (Anchor(LayoutRules.RightOf, out var a))
					x = a.R + ml;
				if (Anchor(LayoutRules.LeftOf, out a))
					x = a.L - mr - w;
				if (Anchor(LayoutRules.Below, out a))
					y = a.B + mt;
				if (Anchor(LayoutRules.AlignTop, out a))
					y = a.T + mt;
				if (rules.ContainsKey(LayoutRules.CenterInParent))
				{
					x = Math.Max(0, width - w) / 2;
					y = Math.Max(0, height - h) / 2;
				}
				// A sibling beside or below this one starts past its margins; one level with it, at its top.
				placed[child.Id] = (x - ml, y, x + w + mr, y + h + mb);
				yield return (child, x, y);
			}
		}

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }

			// Rule -> anchor view id (-1 for rules that need none).
			internal readonly Dictionary<LayoutRules, int> Rules = new Dictionary<LayoutRules, int>();

			public void AddRule(LayoutRules verb) => Rules[verb] = -1;

			public void AddRule(LayoutRules verb, int anchor) => Rules[verb] = anchor;
		}
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context context) : base(context) { }

		public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public bool FillViewport { get; set; }

		internal int ScrollX { get; private set; }

		/// <summary>
		/// The x offset is stored at once, with no animation and no clamping to the content width;
		/// Android's view animates the scroll and stays within its content.
		/// </summary>
		public void SmoothScrollTo(int x, int y) => ScrollX = x;
	}

	public enum ChoiceMode
	{
		None = 0,
		Single = 1,
		Multiple = 2
	}

	public enum ScrollState
	{
		Idle = 0,
		TouchScroll = 1,
		Fling = 2
	}

	// The rows are the adapter's views for every position, rebuilt (reusing the old rows as
	// convert views) when the adapter is set or reports a change.
	public abstract class AdapterView : ViewGroup
	{
		public const int InvalidPosition = -1;

		IListAdapter _adapter;
		List<int> rowTypes = new List<int>();

		protected AdapterView(Context context) : base(context) { }

		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		public IListAdapter Adapter
		{
			get => _adapter;
			set
			{
				if (_adapter is BaseAdapter old)
					old.DataSetChanged -= RequestRows;
				_adapter = value;
				if (value is BaseAdapter adapter)
					adapter.DataSetChanged += RequestRows;
				OnAdapterChanged();
				RequestRows();
			}
		}

		public int Count => _adapter?.Count ?? 0;

		public int FirstVisiblePosition => Math.Min(FirstVisible, Math.Max(0, ChildCount - 1));

		internal int FirstVisible { get; set; }

		public int LastVisiblePosition => ChildCount - 1;

		internal int Selection { get; private set; } = InvalidPosition;

		public Java.Lang.Object GetItemAtPosition(int position) => _adapter == null || position < 0 ? null : _adapter.GetItem(position);

		public void SetSelection(int position) => Selection = FirstVisible = position;

		internal virtual void OnAdapterChanged() { }

		void RequestRows()
		{
			Looper.MainLooper.RemoveCallbacks(this);
			Looper.MainLooper.Post(BuildRows, 0, this);
		}

		// An old row is the convert view only of a row of the same view type, as the recycler gives it.
		void BuildRows()
		{
			var old = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
			var oldTypes = rowTypes;
			rowTypes = new List<int>();
			RemoveAllViews();
			for (int i = 0; i < Count; i++)
			{
				int type = (_adapter as BaseAdapter)?.GetItemViewType(i) ?? 0, j = oldTypes.IndexOf(type);
				var convert = j < 0 || j >= old.Count ? null : old[j];
				if (j >= 0)
				{
					old.RemoveAt(j);
					oldTypes.RemoveAt(j);
				}
				rowTypes.Add(type);
				AddView(_adapter.GetView(i, convert, this));
			}
			OnRowsBuilt();
		}

		internal virtual void OnRowsBuilt() { }

		// A tap on a row.
		public virtual bool PerformItemClick(View view, int position, long id)
		{
			if (_adapter is BaseAdapter adapter && !adapter.IsEnabled(position))
				return false;
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
			return ItemClick != null;
		}

		internal bool PerformItemLongClick(View view, int position, long id)
		{
			var args = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick?.Invoke(this, args);
			return ItemLongClick != null && args.Handled;
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			int y = PaddingTop;
			for (int i = 0; i < ChildCount; i++)
			{
				var row = GetChildAt(i);
				row.Layout(PaddingLeft, y, PaddingLeft + row.MeasuredWidth, y + row.MeasuredHeight);
				y += row.MeasuredHeight;
			}
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
			{
				Handled = handled;
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public bool Handled { get; set; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public abstract class AbsListView : AdapterView
	{
		IOnScrollListener _scrollListener;
		ChoiceMode _choiceMode;

		protected AbsListView(Context context) : base(context) { }

		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ChoiceMode ChoiceMode
		{
			get => _choiceMode;
			set
			{
				// Each assignment starts a new empty array, or null for None, so earlier checks
				// are dropped; Android keeps its existing check states when the mode changes.
				_choiceMode = value;
				CheckedItemPositions = value == ChoiceMode.None ? null : new SparseBooleanArray();
			}
		}

		public SparseBooleanArray CheckedItemPositions { get; private set; }

		public int CheckedItemPosition
		{
			get
			{
				if (_choiceMode != ChoiceMode.Single)
					return InvalidPosition;
				for (int i = 0; i < Count; i++)
					if (CheckedItemPositions.Get(i))
						return i;
				return InvalidPosition;
			}
		}

		internal int ScrollTarget { get; private set; }

		public void SetOnScrollListener(IOnScrollListener l)
		{
			_scrollListener = l;
			OnRowsBuilt();
		}

		internal override void OnRowsBuilt()
		{
			ShowCheckedStates();
			_scrollListener?.OnScroll(this, FirstVisiblePosition, ChildCount, Count);
		}

		// In a choice mode, checkable rows show the checked state of their position.
		void ShowCheckedStates()
		{
			for (int i = 0; CheckedItemPositions != null && i < ChildCount; i++)
				if (GetChildAt(i) is ICheckable row)
					row.Checked = CheckedItemPositions.Get(i);
		}

		public void SetItemChecked(int position, bool value)
		{
			if (_choiceMode == ChoiceMode.None)
				return;
			if (_choiceMode == ChoiceMode.Single && value)
				CheckedItemPositions.Clear();
			CheckedItemPositions.Put(position, value);
			ShowCheckedStates();
		}

		public void ClearChoices() => CheckedItemPositions?.Clear();

		/// <summary>
		/// Only the target is recorded: no row moves and the scroll listener is not called, whereas
		/// Android animates the list and reports the scroll to its listener.
		/// </summary>
		public void SmoothScrollToPosition(int position) => ScrollTarget = position;

		// A person's swipe to the last row: the list scrolls, then comes to rest.
		internal void ScrollToEnd()
		{
			_scrollListener?.OnScrollStateChanged(this, ScrollState.TouchScroll);
			FirstVisible = ChildCount - 1;
			_scrollListener?.OnScroll(this, FirstVisiblePosition, ChildCount, Count);
			_scrollListener?.OnScrollStateChanged(this, ScrollState.Idle);
		}

		// In a choice mode the checked state changes before the item click listener runs.
		public override bool PerformItemClick(View view, int position, long id)
		{
			if (_choiceMode == ChoiceMode.Multiple)
				SetItemChecked(position, !CheckedItemPositions.Get(position));
			else if (_choiceMode == ChoiceMode.Single)
				SetItemChecked(position, true);
			return base.PerformItemClick(view, position, id) || _choiceMode != ChoiceMode.None;
		}

		public interface IOnScrollListener : IDisposable
		{
			void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
			void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState);
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class GridView : AbsListView
	{
		public GridView(Context context) : base(context) { }

		public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public interface IListAdapter : IDisposable
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		internal event Action DataSetChanged;

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public void NotifyDataSetChanged() => DataSetChanged?.Invoke();

		public virtual bool IsEnabled(int position) => true;

		public virtual int ViewTypeCount => 1;

		public virtual int GetItemViewType(int position) => 0;
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public interface ICheckable : IDisposable
	{
		bool Checked { get; set; }
	}

	public interface IFilterable : IDisposable
	{
		Filter Filter { get; }
	}

	// Filters on the calling thread and publishes at once.
	public abstract class Filter : Java.Lang.Object
	{
		public void InvokeFilter(Java.Lang.ICharSequence constraint)
		{
			var results = PerformFiltering(constraint);
			PublishResults(constraint, results);
		}

		protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);

		protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

		public class FilterResults : Java.Lang.Object
		{
			public Java.Lang.Object Values { get; set; }

			public int Count { get; set; }
		}
	}

	// Fling motion slowing at a constant rate until it stops or meets the bounds.
	public class OverScroller : Java.Lang.Object
	{
		const float Deceleration = 2000f;
		int _startX, _startY, _minX, _maxX, _minY, _maxY;
		float _velX, _velY, _duration;
		long _startTime;

		public OverScroller(Context context) { }

		public int CurrX { get; private set; }

		public int CurrY { get; private set; }

		public bool IsFinished { get; private set; } = true;

		public void ForceFinished(bool finished) => IsFinished = finished;

		public void Fling(int startX, int startY, int velocityX, int velocityY, int minX, int maxX, int minY, int maxY)
		{
			CurrX = _startX = startX;
			CurrY = _startY = startY;
			_velX = velocityX;
			_velY = velocityY;
			_minX = minX; _maxX = maxX; _minY = minY; _maxY = maxY;
			// The duration is the speed divided by the fixed deceleration. The path slows at a
			// constant rate, not along Android's spline curve, and has no overscroll or
			// spring-back. For example, a 1000 px/s fling lasts 0.5 s and covers 250 px, which is
			// half of velocity times duration.
			_duration = (float)Math.Sqrt(_velX * _velX + _velY * _velY) / Deceleration;
			_startTime = SystemClock.UptimeMillis();
			IsFinished = false;
		}

		public bool ComputeScrollOffset()
		{
			if (IsFinished)
				return false;
			var t = Math.Min((SystemClock.UptimeMillis() - _startTime) / 1000f, _duration);
			var travelled = _duration <= 0 ? 0 : t - t * t / (2 * _duration);
			CurrX = Math.Max(_minX, Math.Min(_maxX, _startX + (int)(_velX * travelled)));
			CurrY = Math.Max(_minY, Math.Min(_maxY, _startY + (int)(_velY * travelled)));
			if (t >= _duration)
				IsFinished = true;
			return true;
		}
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public class Toast : Java.Lang.Object
	{
		Toast(Context context, string text, ToastLength duration)
		{
			Context = context;
			Text = text;
			Duration = duration;
		}

		internal Context Context { get; }

		internal string Text { get; }

		internal ToastLength Duration { get; }

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);

		public void Show() => ActivityThread.Current.ShowToast(this);
	}

	public class DatePicker : FrameLayout
	{
		IOnDateChangedListener _listener;

		public DatePicker(Context context) : base(context) { }

		public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public long MaxDate { get; set; }

		public long MinDate { get; set; }

		public int Year { get; private set; } = System.DateTime.Today.Year;

		public int Month { get; private set; } = System.DateTime.Today.Month - 1;

		public int DayOfMonth { get; private set; } = System.DateTime.Today.Day;

		public System.DateTime DateTime => new System.DateTime(Year, Month + 1, DayOfMonth);

		public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
		{
			Year = year;
			Month = monthOfYear;
			DayOfMonth = dayOfMonth;
			_listener = onDateChangedListener;
		}

		// Picking a date, as the user does.
		public void UpdateDate(int year, int month, int dayOfMonth)
		{
			if (year == Year && month == Month && dayOfMonth == DayOfMonth)
				return;
			// The new date is not clamped to MinDate or MaxDate here, unlike Android's picker,
			// which keeps its date inside that range.
			Year = year;
			Month = month;
			DayOfMonth = dayOfMonth;
			_listener?.OnDateChanged(this, year, month, dayOfMonth);
		}

		public interface IOnDateChangedListener : IDisposable
		{
			void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth);
		}
	}
}
