/*
 * Orders date-time strings in time order by parsing both with a caller-given date format plus a
 * fixed time suffix.
 */
using System.Collections.Generic;
using System.Globalization;
using System;

namespace JalvaLix.Core.Utility
{
	public class PostedOnDateComparer : IComparer<string>
	{
		private readonly string dateFormat;

		public PostedOnDateComparer (string dateFormat)
		{
			// The quoted 'at' is literal text; hh with tt reads a 12-hour clock with an AM/PM
			// marker.
			this.dateFormat = dateFormat + " 'at' hh:mm:ss tt";
		}
			
		public int Compare (string x, string y)
		{
			// ParseExact throws unless the string matches the whole format.
			var first = DateTime.ParseExact (x, dateFormat, CultureInfo.InvariantCulture);
			var second = DateTime.ParseExact (y, dateFormat, CultureInfo.InvariantCulture);
			return DateTime.Compare (first, second);
		}
	}
}
