namespace JalvaLix.Core.ViewModels
{
	/// <summary>
	/// One organization in a list.
	/// </summary>
	public interface IOrganizationViewModel
	{
	}
}
