/*
 * Builds readable type names by replacing the backtick arity suffix of generic types with their
 * argument list, for example System.Collections.Generic.List<Int32>.
 */
namespace JalvaLix.Core.Utility
{
	using System;
	using System.Linq;

	public static class TypeUtility
	{
		public static string GetFriendlyName(this Type type)
		{
			string friendlyName = string.Format("{0}.{1}", type.Namespace, GetGenericTypeName(type));
			return friendlyName;
		}

		static string GetGenericTypeName(Type type)
		{
			if (type.IsGenericType)
				return string.Format("{0}<{1}>", type.Name.Substring(0, type.Name.IndexOf('`')), string.Join(", ", type.GenericTypeArguments.Select(GetGenericTypeName)));
			return type.Name;
		}
	}
}
