/*
 * Shows the tasks loading layout as a pager page and keeps no state of its own.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using JalvaLix.Droid.Utility;
using TinyIoC;
using JalvaLix.Core.ApplicationServices;

namespace JalvaLix.Droid.Fragments
{
	public class TasksLoadingFragment : PagerFragment
	{
		public TasksLoadingFragment()
		{
		}
		 
		public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
		{
			// With a null root, the layout_ attributes on the XML root view are not applied here.
			var view = inflater.Inflate (Resource.Layout.fragment_loading_tasks, null);
			return view;
		}
	}
}
