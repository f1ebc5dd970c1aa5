namespace JalvaLix.Droid
{
	/// <summary>
	/// Handlers for the paging and tab events whose data is in Events.cs.
	/// </summary>
	public delegate void PageScrollStateChangedEventHandler(object sender, PageScrollStateChangedEventArgs e);

	public delegate void PageScrolledEventHandler(object sender, PageScrolledEventArgs e);

	public delegate void PageSelectedEventHandler(object sender, PageSelectedEventArgs e);

	public delegate void TabReselectedEventHandler(object sender, TabReselectedEventArgs e);
}
