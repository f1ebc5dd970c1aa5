/*
 * Pairs a selection status with an optional new user id; when the id is left out it is stored as
 * null, so readers must check HasValue.
 */
namespace JalvaLix.Core.Models
{
	using Enums;

	/// <summary>
	/// Result of Add or Switch accounts
	/// </summary>
	public class AccountSelectionResult
	{
		public AccountSelectionResult(AccountSelectionStatus accountSelectionStatus, long? newUserId = null)
		{
			AccountSelectionStatus = accountSelectionStatus;
			NewUserId = newUserId;
		}

		public AccountSelectionStatus AccountSelectionStatus { get; set; }
		public long? NewUserId { get; set; }
	}
}
