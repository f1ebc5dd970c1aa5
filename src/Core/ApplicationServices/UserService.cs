/*
 * Combines the remote API with the local user repository: Fetch pulls the current user from the
 * API and stores it, while Get, Save and Delete work on the repository only.
 */
using System;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;

namespace JalvaLix.Core.ApplicationServices
{
	public class UserService : IUserService
	{
		private static readonly ILog _log = LogManager.GetLogger( typeof( UserService ) );
		private readonly IUserRepository _userRepository;
		private readonly IJalvaLixApi _api;

		public UserService (IJalvaLixApi api, IUserRepository userRepository)
		{
			_api = api;
			_userRepository = userRepository;
		}

		public async Task<User> Fetch(ActionContext actionContext)
		{
			// The fetched user is saved before it is returned, so the repository holds the copy
			// the API just gave.
			var user = await _api.GetUser(actionContext);
			await _userRepository.SaveAsync( user );
			return user;
		}

		public async Task<User> Get( long id )
		{
			return await _userRepository.GetAsync( id );
		}

		public async Task Save (User user)
		{
			await _userRepository.SaveAsync( user );
		}
		
		public async Task Delete(long id)
		{
			// Deleting an id with no stored user does nothing, and the debug line is logged only
			// when a user exists.
			var user = await Get(id);
			if(user == null)
				return;
			
			_log.Debug( "UserService Delete called for User {0}.", user.Id );
			await _userRepository.DeleteAsync(id);
		}
	}
}
