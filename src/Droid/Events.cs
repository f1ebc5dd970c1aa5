/*
 * Event argument types carrying page scroll state, scroll position with its fractional and pixel
 * offsets, and the position of a selected or reselected page or tab.
 */
namespace JalvaLix.Droid
{
    using System;
    using Android.Widget;

    public class PageScrollStateChangedEventArgs : EventArgs
	{
		public int State { get; set; }
	}

    public class PageScrolledEventArgs : EventArgs
	{
		public int Position { get; set; }

		public float PositionOffset { get; set; }

		public int PositionOffsetPixels { get; set; }
	}

    public class PageSelectedEventArgs : EventArgs
	{
		public int Position { get; set; }
	}

    public class TabReselectedEventArgs : EventArgs
	{
		public int Position { get; set; }
	}
}
