/*
 * A sealed card view whose three constructors pass their arguments unchanged to the matching
 * CardViewBase constructors.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace JalvaLix.Droid.Views
{
	public sealed class CardView : CardViewBase
	{
		public CardView (Activity activity) : base (activity)
		{
		}

		/// <summary>
		/// Android uses this signature when it inflates the view from layout XML.
		/// </summary>
		public CardView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}

		public CardView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
		}
	}
}
