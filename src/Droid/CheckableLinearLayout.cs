using Android.Content;
using Android.Util;
using Android.Widget;

namespace JalvaLix.Droid
{
	/// <summary>
	/// A list row that a list in choice mode can check; the state is passed on to its checkable
	/// children, such as the row's check box.
	/// </summary>
	public class CheckableLinearLayout : LinearLayout, ICheckable
	{
		private bool _checked;

		public CheckableLinearLayout(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{ }

		public bool Checked
		{
			get { return _checked; }
			set
			{
				_checked = value;
				for (int i = 0; i < ChildCount; i++)
				{
					var child = GetChildAt(i) as ICheckable;
					if (child != null)
						child.Checked = value;
				}
			}
		}
	}
}
