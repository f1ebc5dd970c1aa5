using Android.Content;
using Android.Widget;

namespace JalvaLix.Droid
{
	/// <summary>
	/// The horizontal strip holding a TabPageIndicator's tabs, styled by the given theme attribute.
	/// </summary>
	public class PageIndicatorLinearLayout : LinearLayout
	{
		public PageIndicatorLinearLayout(Context context, int defStyleAttr)
			: base(context, null, defStyleAttr)
		{ }
	}
}
