/*
 * A serializable card type with a display color and icon; IsCardType, IsTaskType and
 * IsDefaultTaskType are independent flags, so one type may set several.
 */
using System;

namespace JalvaLix.Core.Domain
{
	[Serializable]
	public class CardType
	{
		public CardType()
		{
		}

		public long Id { get; set; }

		public string Name { get; set; }

		public string ColorHex { get; set; }

		public bool IsDefault { get; set; }

		public string IconPath { get; set; }
		
		public bool IsCardType { get; set; }

		public bool IsTaskType { get; set; }

		public bool IsDefaultTaskType { get; set; }
	}
}
