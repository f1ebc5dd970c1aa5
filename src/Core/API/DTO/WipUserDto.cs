/*
 * Plain data holders for a list of users, each identified only by username.
 */
using System.Collections.Generic;

namespace JalvaLix.Core.API.DTO
{
	public class WipUserDto
	{
		public WipUserDto()
		{
		}

		public string username { get; set; }
	}

	public class WipUserData
	{
		public WipUserData()
		{
		}

		public List<WipUserDto> users { get; set; }
	}
}
