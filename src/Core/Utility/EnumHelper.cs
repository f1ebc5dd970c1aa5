using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace JalvaLix.Core.Utility
{
	public static class EnumHelper
	{
		/// <summary>
		/// Get the description of an enum's value
		/// </summary>
		public static string GetDescription(this Enum value)
		{
			var type = value.GetType().GetField(value.ToString());
			var attributes = (DescriptionAttribute[])type.GetCustomAttributes(typeof(DescriptionAttribute), false);
			// Falls back to the value's own name when no DescriptionAttribute is present.
			return attributes.Length > 0 ? attributes[0].Description : value.ToString();
		}
		/// <summary>
		/// Get the integer Id of an enum's value
		/// </summary>
		public static long GetId(this Enum value)
		{
			// enum to int to long to make others happy
			var id = Convert.ToInt32(value);
			// Values outside the int range make Convert.ToInt32 above throw an OverflowException.
			return id;
		}

		/// <summary>
		/// Convert an enum to a list
		/// </summary>
		public static IEnumerable<T> EnumToList<T>() where T : struct
		{
			// The struct constraint admits non-enum types, and for those Enum.GetValues throws an
			// ArgumentException.
			return Enum.GetValues(typeof(T)).Cast<T>();
		}
	}
}
