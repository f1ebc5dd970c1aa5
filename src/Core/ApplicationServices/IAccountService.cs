using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.Enums;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Models;

namespace JalvaLix.Core.ApplicationServices
{
	/// <summary>
	/// Account storage service.
	///
	/// This should NOT be used to store HOW a user connects, just who they are and how to target the backend APIs to that account
	/// </summary>
	public interface IAccountService
	{
		/// <summary>
		/// Stores the specified user name, password and host into a secure location as a persisted JalvaLix account.
		/// </summary>
		/// <param name="userId">User id.</param>
		/// <param name="userName">User name.</param>
		/// <param name="secret">Secret ie: password.</param>
		/// <param name="authorizationType">Basic or OAuth2</param>
		/// <param name="organization">Org context</param>
		void Store (long userId, string userName, string secret, AuthorizationType authorizationType, OrganizationLink organization);

		/// <summary>
		/// Deletes the account of the specified user from storage
		/// </summary>
		/// <param name="userId">the id of the user whose account to delete</param>
		Task<DeleteAccountStatus> Delete (long userId);

		/// <summary>
		/// Sets the current app settings from the given account so we can log the user in to this account
		/// </summary>
		/// <param name="userId">Id of the user whose account is to be set.</param>
		/// <param name="shouldInitializeJalvaLixApp">Should initialize and set current user.</param>
		Task Set (long userId, bool shouldInitializeJalvaLixApp, OrganizationLink organization = null);

		/// <summary>
		/// Gets all currently stored accounts
		/// </summary>
		/// <returns>The all.</returns>
		IEnumerable<JalvaLixAccount> GetAll ();

		/// <summary>
		/// Clears all accounts
		/// </summary>
		void Clear ();

		/// <summary>
		/// Gets the current account if it exists
		/// </summary>
		/// <returns>The current.</returns>
		JalvaLixAccount GetCurrent ();

        /// <summary>
        /// Prepares the app for the given account.
        /// </summary>
        Task InitializeJalvaLixApp(JalvaLixAccount account);

	    /// <summary>
	    /// With ifNeeded set, initialization only happens when it has not been done yet.
	    /// </summary>
	    Task InitializeJalvaLixApp(bool ifNeeded);

		/// <summary>
		/// Lists the organizations stored for this user name.
		/// </summary>
		IEnumerable<OrganizationLink> GetOrganizations (string userName);

		/// <summary>
		/// Tells whether at least one account is stored.
		/// </summary>
		bool Any();

        /// <summary>
        /// Starts a session from a LoginBypass without going through the normal login.
        /// </summary>
        Task BypassLogin(LoginBypass loginBypass);
    }
}
