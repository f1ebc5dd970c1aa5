/*
 * Declares account storage keyed by user id: save with secret, authorization type and
 * organization, delete returning a bool, and list all.
 */
using System.Collections.Generic;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Enums;

namespace JalvaLix.Core.ApplicationServices
{
	public interface IAccountProvider
	{
		void Save(long userId, string userName, string secret, AuthorizationType authorizationType, OrganizationLink organization);
		bool Delete (long userId);
		IEnumerable<JalvaLixAccount> GetAll();
    }
}
