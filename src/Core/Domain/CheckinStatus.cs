namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// Whether a card's check-in has completed; None is the default.
	/// </summary>
	public enum CheckinStatus
	{
		None,
		Completed
	}
}
