/*
 * A fragment base for pagers that calls OnUserVisible whenever the fragment is marked visible to
 * the user.
 */
using Android.OS;
using Android.Runtime;

using Android.Support.V4.App;

namespace JalvaLix.Droid.Fragments
{
	public abstract class PagerFragment : Fragment
	{
		protected PagerFragment ()
		{
		}
		
		public override bool UserVisibleHint {
			get {
				return base.UserVisibleHint;
			}
			set {
				// The hook runs before the base value is stored, so inside OnUserVisible the
				// UserVisibleHint property still returns its previous value.
				if (value) {
					OnUserVisible ();
				}
				base.UserVisibleHint = value;
			}
		}
		
		protected virtual void OnUserVisible ()
		{
		}
	}
}
