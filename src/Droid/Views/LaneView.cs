using Android.App;
using Android.Widget;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Utility;

namespace JalvaLix.Droid.Views
{
	/// <summary>
	/// Container of one open lane, sized to the lane view model's measured size; BoardView fills
	/// it with the lane's header and its body or child lanes.
	/// </summary>
	public sealed class LaneView<T> : RelativeLayout where T : LaneViewModelBase<T>
	{
		public LaneView(Activity activity, T viewModel) : base(activity)
		{
			Id = ViewIdGenerator.Next();
			LayoutParameters = new LayoutParams(ViewUtility.ConvertToDIPs(this, viewModel.MeasuredSize.Width), ViewUtility.ConvertToDIPs(this, viewModel.MeasuredSize.Height));
		}

		/// <summary>
		/// A move or a re-measure changes the lane's size, so both dimensions are taken again.
		/// </summary>
		public void Update(T viewModel)
		{
			LayoutParameters.Width = ViewUtility.ConvertToDIPs(this, viewModel.MeasuredSize.Width);
			LayoutParameters.Height = ViewUtility.ConvertToDIPs(this, viewModel.MeasuredSize.Height);
			RequestLayout();
		}
	}
}
