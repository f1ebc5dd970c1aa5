/*
 * Serializable record keyed by Id holding a card's board connections; the list starts empty, not
 * null.
 */
using System;
using System.Collections.Generic;

namespace JalvaLix.Core.Domain
{
	[Serializable]
	public class CardConnections : IId<long>
	{
		public CardConnections()
		{
			Connections = new List<BoardConnection>();	
		}

		public long Id { get; set; }
		public List<BoardConnection> Connections { get; set; }
	}
}
