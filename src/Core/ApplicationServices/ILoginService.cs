/*
 * Signs in against a hostname and returns the organization links found, and reports account status
 * for a deep link and account selection status.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Models;
using JalvaLix.Core.Enums;

namespace JalvaLix.Core.ApplicationServices
{
    public interface ILoginService
    {
        /// <summary>
        /// Callers that omit the last two arguments get Basic authorization and a null domain.
        /// </summary>
        Task<List<OrganizationLink>> Login(string hostname, string email, string secret, AuthorizationType authorizationType = AuthorizationType.Basic, string domain = null);
        Task<AccountStatusResult> GetAccountStatus(OrganizationDeepLink deepLink);
		Task<AccountSelectionStatus> GetAccountSelectionStatus ();
    }
}
