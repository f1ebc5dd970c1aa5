using System.Collections.Generic;

namespace JalvaLix.Core.Domain
{
	/// <summary>
	/// One page of a paged query; CurrentPage starts at 1.
	/// </summary>
	public class PaginationResult<T>
	{
		public PaginationResult()
		{
		}

		public List<T> Items { get; set; }

		public int CurrentPage { get; set; }

		public int TotalPages { get; set; }

		public int TotalResults { get; set; }
	}
}
