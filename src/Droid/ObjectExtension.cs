/*
 * Wraps any .NET object in a Java.Lang.Object subclass so it can pass through Java-typed APIs and
 * be unwrapped later. Null maps to null one way and to default(TObject) the other.
 */
using Java.Lang;
using System;
using Object = Java.Lang.Object;

namespace JalvaLix.Droid
{
	class JavaHolder : Object
	{
		public readonly object Instance;

		public JavaHolder(object instance)
		{
			Instance = instance;
		}		
	}

	public static class ObjectExtension
	{
		public static TObject ToNetObject<TObject>(this Object value)
		{
			if (value == null) return default(TObject);

			var holder = value as JavaHolder;
			// Only objects wrapped by ToJavaObject can be unwrapped. The cast to TObject still
			// throws InvalidCastException if the stored instance is of another type.
			if (holder == null) throw new InvalidOperationException("Unable to convert to .NET object. Only Java.Lang.Object created with .ToJavaObject() can be converted.");
			return (TObject)holder.Instance;
		}

		public static Object ToJavaObject<TObject>(this TObject value)
		{
			if (value == null) return null;

			var holder = new JavaHolder(value);
			return holder;
		}
	}
}
