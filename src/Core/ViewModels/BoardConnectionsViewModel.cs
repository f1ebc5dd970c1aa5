/*
 * Holds the list of connected boards for selection, always starting with an all-boards entry, and
 * builds title filters for searching it. The caller's list is copied and the all-boards entry is
 * prepended, so the selection list is one longer than the input. Filtering is a case-insensitive
 * substring match on board titles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ViewModels
{
	[Serializable]
	public class BoardConnectionsViewModel
	{
		public BoardConnectionsViewModel(List<BoardConnectionViewModel> connections)
		{
			var all = new BoardConnectionViewModel(BoardConnection.Empty);
			
			// Copying keeps the insert below from changing the caller's list.
			Connections = connections.ToList();
			Connections.Insert(0, all);
		}

		public string Title { get { return "Connected Boards"; } }
		public List<BoardConnectionViewModel> Connections { get; private set; }
		public BoardConnectionViewModel SelectedConnection { get; set; }

		public Func<BoardConnectionViewModel, string, bool> GetBoardConnectionsFilter()
		{
			return delegate (BoardConnectionViewModel vm, string f)
			{
				// A null filter matches every entry; otherwise a new matcher is built on each
				// call, so the filter text is lowercased per item checked.
				return f == null || GetBoardConnectionsFilter(f)(vm);
			};
		}

		public Func<BoardConnectionViewModel, bool> GetBoardConnectionsFilter(string filter)
		{
			// Lowercased once when the matcher is built; a null filter would throw here, which is
			// why the two-argument form checks for null first.
			filter = filter.ToLowerInvariant();
			return delegate(BoardConnectionViewModel b)
			{
				return b.BoardTitle.ToLowerInvariant().Contains(filter);
			};
		}
	}
}
