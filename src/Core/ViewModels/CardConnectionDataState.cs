namespace JalvaLix.Core.ViewModels
{
	/// <summary>
	/// How a connection statistic is shown.
	/// </summary>
	public enum CardConnectionDataState
	{
		Normal,
		Warn,
		Error
	}
}
