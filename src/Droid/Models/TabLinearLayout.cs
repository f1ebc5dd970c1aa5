using Android.Content;
using Android.Util;
using Android.Widget;

namespace JalvaLix.Droid.Models
{
	public enum PageIndicatorLinearLayoutGravity
	{
		Left,
		Right
	}

	/// <summary>
	/// A tab bar layout that says on which side the page indicator goes: Left puts it before the
	/// other children, Right after them.
	/// </summary>
	public class TabLinearLayout : LinearLayout
	{
		public TabLinearLayout(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{ }

		public PageIndicatorLinearLayoutGravity TabGravity { get; set; } = PageIndicatorLinearLayoutGravity.Right;
	}
}
