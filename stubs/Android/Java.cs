// Stand-in for Mono.Android's Java.Lang, Java.IO, Java.Interop, Java.Util(.Regex) and Android.Runtime namespaces: managed objects over System types.
using System;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		object _value;

		public Object() { }

		internal Object(object value) => _value = value;

		/// <summary>
		/// Both arguments are ignored and no Java object is bound, unlike Mono.Android, where this
		/// constructor wraps the given JNI reference.
		/// </summary>
		protected Object(IntPtr javaReference, JniHandleOwnership transfer) { }

		public static Object FromArray<T>(T[] items) => new Object { _value = items };

		public T[] ToArray<T>() => ((System.Collections.IEnumerable)_value).Cast<T>().ToArray();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) { }

		public override string ToString() => _value != null ? _value.ToString() : base.ToString();

		public static implicit operator Object(long value) => new Object { _value = value };

		public static implicit operator Object(string value) => value == null ? null : new String(value);

		public static explicit operator long(Object value) => Convert.ToInt64(value._value);

		public static explicit operator float(Object value) => Convert.ToSingle(value._value);

		public override bool Equals(object obj) => _value != null && obj is Object o ? _value.Equals(o._value) : base.Equals(obj);

		public override int GetHashCode() => _value != null ? _value.GetHashCode() : base.GetHashCode();
	}

	public interface ICharSequence : IDisposable
	{
		string ToString();
	}

	public class String : Object, ICharSequence
	{
		readonly string _text;

		public String(string text) => _text = text ?? string.Empty;

		public override string ToString() => _text;

		public override bool Equals(object obj) => obj is String s && s._text == _text;

		public override int GetHashCode() => _text.GetHashCode();
	}

	public interface IRunnable : IDisposable
	{
		void Run();
	}

	public class Runnable : Object, IRunnable
	{
		readonly Action _action;

		public Runnable(Action action) => _action = action;

		public void Run() => _action();
	}

	public class Throwable : System.Exception
	{
		public Throwable(string message) : base(message) { }

		public Throwable(string message, System.Exception inner) : base(message, inner) { }

		public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message, e);
	}

	public class IllegalStateException : Throwable
	{
		public IllegalStateException(string message) : base(message) { }
	}

	public class Thread : Object
	{
		System.Threading.Thread _thread;

		/// <summary>
		/// Each call gives a new wrapper, so two calls on one thread are not equal, unlike Java,
		/// where currentThread returns the same object.
		/// </summary>
		public static Thread CurrentThread() => new Thread { _thread = System.Threading.Thread.CurrentThread };

		public override string ToString() => _thread.Name ?? _thread.ManagedThreadId.ToString();
	}

	/// <summary>
	/// Declares no members, unlike Java's Math.
	/// </summary>
	public static class Math { }
}

namespace Java.IO
{
	public interface ISerializable : IDisposable { }

	public class File : Java.Lang.Object
	{
		public File(string path) => Path = path;

		public string Path { get; }

		public string AbsolutePath => System.IO.Path.GetFullPath(Path);

		public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/', '\\'));

		public bool IsFile => System.IO.File.Exists(Path);

		public bool Delete()
		{
			if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
			if (System.IO.Directory.Exists(Path) && !System.IO.Directory.EnumerateFileSystemEntries(Path).Any()) { System.IO.Directory.Delete(Path); return true; }
			return false;
		}

		public File[] ListFiles() => System.IO.Directory.Exists(Path)
			? System.IO.Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray()
			: null;

		public override string ToString() => Path;
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute(string name) => Name = name;

		public string Name { get; }
	}
}

namespace Java.Util
{
	// Placeholder so `using Java.Util;` resolves; the app uses no type from it.
	public static class JavaUtilPlaceholder { }
}

namespace Java.Util.Regex
{
	public static class JavaUtilRegexPlaceholder { }
}

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }
}
