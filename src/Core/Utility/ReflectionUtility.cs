/*
 * Extension methods read an object's instance field or property by name through reflection and
 * cast the result to T.
 */
using System;
using System.Reflection;

namespace JalvaLix.Core.Utility
{
	public static class ReflectionUtility
	{
		public static T GetFieldValue<T>(this object @this, Type type, string name)
		{
			// Searching the given type lets private fields declared on a base class be reached,
			// but only non-public fields match.
			FieldInfo field = type.GetField(name, BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.Instance);

			return (T)field.GetValue(@this);
		}

		public static T GetPropertyValue<T>(this object @this, Type type, string name)
		{
			PropertyInfo property = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty);

			return (T)property.GetValue(@this);
		}
	}
}
