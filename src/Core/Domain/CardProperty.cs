namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// The card field a validation failed on; None when it passed.
	/// </summary>
	public enum CardProperty
	{
		None,
		RestDates
	}
}
