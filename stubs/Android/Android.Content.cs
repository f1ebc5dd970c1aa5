// Stand-in for Mono.Android's Android.Content, Android.Content.Res and Android.Content.PM namespaces: contexts, intents, preferences, resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Graphics.Drawables;
using Android.Util;
using Java.IO;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";
		public const string LayoutInflaterService = "layout_inflater";
		public const string ConnectivityService = "connectivity";

		internal static readonly Resources SharedResources = new Resources();
		static readonly AssetManager SharedAssets = new AssetManager();
		static readonly ContentResolver SharedResolver = new ContentResolver();
		static readonly PackageManager SharedPackageManager = new PackageManager();
		static readonly Android.Views.InputMethods.InputMethodManager SharedInputMethodManager = new Android.Views.InputMethods.InputMethodManager();
		static readonly Android.Net.ConnectivityManager SharedConnectivityManager = new Android.Net.ConnectivityManager();
		Android.Views.LayoutInflater _inflater;

		protected Context() { }

		protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		// The app's private data folder (behind FilesDir); the host points it where it wants.
		internal static string DataDirectory { get; set; } = System.IO.Path.GetFullPath("appdata");

		// The package name from the manifest; the host sets it.
		internal static string Package { get; set; }

		public Resources Resources => SharedResources;

		public Context ApplicationContext => Application.Context;

		public AssetManager Assets => SharedAssets;

		public ContentResolver ContentResolver => SharedResolver;

		public PackageManager PackageManager => SharedPackageManager;

		/// <summary>
		/// When the host sets no package, the name comes from the application context type's
		/// namespace in lower case, while Android always reads it from the manifest.
		/// </summary>
		public string PackageName => Package ?? ApplicationContext.GetType().Namespace.ToLowerInvariant();

		public File FilesDir
		{
			get
			{
				System.IO.Directory.CreateDirectory(DataDirectory);
				return new File(DataDirectory);
			}
		}

		public string GetString(int resId) => Resources.GetString(resId);

		public Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case InputMethodService: return SharedInputMethodManager;
				case ConnectivityService: return SharedConnectivityManager;
				case LayoutInflaterService: return _inflater ?? (_inflater = new Android.Views.LayoutInflater(this));
				default: return null;
			}
		}

		/// <summary>
		/// The mode argument is ignored and the store keeps long values only, while Android's
		/// preferences also hold strings, ints, floats, booleans and string sets.
		/// </summary>
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

		/// <summary>
		/// The attribute set and ids are taken but never resolved, so the array carries no values,
		/// while Android reads each requested attribute from the set and the theme.
		/// </summary>
		public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);

		public void StartService(Intent service) => ActivityThread.Current.StartService(this, service);

		public void StartActivity(Intent intent) => ActivityThread.Current.StartActivity(this, intent, -1, null);

		public void StartActivity(Type type) => StartActivity(new Intent(this, type));

		public void SendBroadcast(Intent intent) => ActivityThread.Current.SendBroadcast(this, intent);

		public File GetExternalFilesDir(string type)
		{
			var path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, "files", type ?? string.Empty);
			System.IO.Directory.CreateDirectory(path);
			return new File(path);
		}

		/// <summary>
		/// Only records the id, while Android applies the theme's attributes to the context.
		/// </summary>
		public virtual void SetTheme(int resid) => Theme = resid;

		internal int Theme { get; private set; }
	}

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1,
		ClearTask = 0x8000,
		ReorderToFront = 0x20000,
		NewTask = 0x10000000
	}

	public enum FileCreationMode
	{
		Private = 0
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();
		internal readonly List<string> Categories = new List<string>();

		public Intent() { }

		public Intent(string action) => Action = action;

		public Intent(Context packageContext, Type type) => SetClass(packageContext, type);

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.Extras[ExtraIntent] = target;
			chooser.Extras[ExtraTitle] = title;
			return chooser;
		}

		public string Action { get; private set; }

		public Android.Net.Uri Data { get; private set; }

		public ActivityFlags Flags { get; private set; }

		// The class the intent names explicitly (activity, service or receiver), or null.
		internal Type ComponentType { get; private set; }

		internal string MimeType { get; private set; }

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public Intent SetFlags(ActivityFlags flags)
		{
			Flags = flags;
			return this;
		}

		public Intent PutExtra(string name, bool value) => Put(name, value);

		public Intent PutExtra(string name, string value) => Put(name, value);

		public Intent PutExtra(string name, long value) => Put(name, value);

		public Intent PutExtra(string name, Android.Net.Uri value) => Put(name, value);

		Intent Put(string name, object value)
		{
			Extras[name] = value;
			return this;
		}

		public bool GetBooleanExtra(string name, bool defaultValue) => Extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

		public long GetLongExtra(string name, long defaultValue) => Extras.TryGetValue(name, out var v) && v is long l ? l : defaultValue;

		public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;

		public bool HasExtra(string name) => Extras.ContainsKey(name);

		public void RemoveExtra(string name) => Extras.Remove(name);

		/// <summary>
		/// The packageContext argument is ignored, while Android takes the component's package name
		/// from it.
		/// </summary>
		public Intent SetClass(Context packageContext, Type type)
		{
			ComponentType = type;
			return this;
		}

		public Intent SetData(Android.Net.Uri data)
		{
			Data = data;
			MimeType = null;
			return this;
		}

		public Intent SetDataAndType(Android.Net.Uri data, string type)
		{
			Data = data;
			MimeType = type;
			return this;
		}

		public Intent SetType(string type)
		{
			Data = null;
			MimeType = type;
			return this;
		}

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		/// <summary>
		/// Categories is a list here, so adding the same category twice keeps both, while Android
		/// keeps them in a set and drops the duplicate.
		/// </summary>
		public Intent AddCategory(string category)
		{
			Categories.Add(category);
			return this;
		}

		public override string ToString() =>
			"Intent { " + string.Join(" ", new[] { Action == null ? null : "act=" + Action, Data == null ? null : "dat=" + Data, MimeType == null ? null : "typ=" + MimeType,
				ComponentType == null ? null : "cmp=" + ComponentType.FullName }.Where(p => p != null)) + " }";
	}

	public interface ISharedPreferences
	{
		long GetLong(string key, long defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor PutLong(string key, long value);
		bool Commit();
	}

	// One store per name for the whole process, kept as shared_prefs/<name>.xml in the data folder.
	sealed class SharedPreferences : ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> Open_ = new Dictionary<string, SharedPreferences>();
		readonly string _file;
		readonly Dictionary<string, long> _values = new Dictionary<string, long>();

		SharedPreferences(string file)
		{
			_file = file;
			if (System.IO.File.Exists(file))
				foreach (var e in XDocument.Load(file).Root.Elements("long"))
					_values[(string)e.Attribute("name")] = (long)e.Attribute("value");
		}

		internal static SharedPreferences Open(string name)
		{
			var file = System.IO.Path.Combine(Context.DataDirectory, "shared_prefs", name + ".xml");
			lock (Open_)
			{
				if (!Open_.TryGetValue(file, out var prefs))
					Open_[file] = prefs = new SharedPreferences(file);
				return prefs;
			}
		}

		public long GetLong(string key, long defValue)
		{
			lock (_values)
				return _values.TryGetValue(key, out var v) ? v : defValue;
		}

		public ISharedPreferencesEditor Edit() => new Editor(this);

		sealed class Editor : ISharedPreferencesEditor
		{
			readonly SharedPreferences _prefs;
			readonly List<Action<Dictionary<string, long>>> _changes = new List<Action<Dictionary<string, long>>>();

			public Editor(SharedPreferences prefs) => _prefs = prefs;

			public ISharedPreferencesEditor Remove(string key)
			{
				_changes.Add(v => v.Remove(key));
				return this;
			}

			public ISharedPreferencesEditor PutLong(string key, long value)
			{
				_changes.Add(v => v[key] = value);
				return this;
			}

			/// <summary>
			/// Changes apply in call order and the file is written before returning. A write error
			/// therefore throws out of Commit, while Android's commit returns false when the write
			/// fails.
			/// </summary>
			public bool Commit()
			{
				lock (_prefs._values)
				{
					_changes.ForEach(c => c(_prefs._values));
					_changes.Clear();
					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_prefs._file));
					new XDocument(new XElement("map", _prefs._values.Select(p => new XElement("long", new XAttribute("name", p.Key), new XAttribute("value", p.Value)))))
						.Save(_prefs._file);
				}
				return true;
			}
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute { }

	public class ActivityNotFoundException : Java.Lang.Throwable
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	// No content provider is installed in the stand-in, so every query finds none and yields null.
	public class ContentResolver : Java.Lang.Object
	{
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
	}

	public static class ContentUris
	{
		public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) =>
			Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) => Which = which;

		public int Which { get; }
	}
}

namespace Android.Content.Res
{
	// Resource values by id; the host loads the app's values, the framework values are built in.
	public class Resources : Java.Lang.Object
	{
		internal static readonly Dictionary<int, object> Values = new Dictionary<int, object>
		{
			[Android.Resource.Integer.ConfigShortAnimTime] = 200
		};

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}

		T Get<T>(int id)
		{
			lock (Values)
				if (Values.TryGetValue(id, out var v))
					return (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
			throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
		}

		public string GetString(int id) => Get<string>(id);

		// Drawable and raw resources are held as the path of their file.
		internal string GetFilePath(int id) => Get<string>(id);

		// A bitmap file gives a BitmapDrawable; XML drawables (shapes, selectors) stand as a plain GradientDrawable.
		public Drawable GetDrawable(int id)
		{
			var bitmap = Android.Graphics.BitmapFactory.DecodeFile(GetFilePath(id));
			return bitmap != null ? new BitmapDrawable(this, bitmap) : (Drawable)new GradientDrawable();
		}

		/// <summary>
		/// Gives the stored number unchanged, with no dip or sp conversion through DisplayMetrics,
		/// unlike Android, which returns the dimension in pixels.
		/// </summary>
		public float GetDimension(int id) => Get<float>(id);

		// Colours are held as their "#RRGGBB" or "#AARRGGBB" text.
		internal int GetColor(int id) => Android.Graphics.Color.ParseColor(Get<string>(id)).ToArgb();

		public int GetInteger(int id) => Get<int>(id);

		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

		public Configuration Configuration { get; } = new Configuration();
	}

	public class Configuration : Java.Lang.Object
	{
		public Orientation Orientation { get; internal set; } = Orientation.Portrait;
	}

	public enum Orientation
	{
		Portrait = 1,
		Landscape = 2
	}

	public class AssetManager : Java.Lang.Object { }

	public class TypedArray : Java.Lang.Object
	{
		readonly int[] _attrs;
		bool _recycled;

		internal TypedArray(IAttributeSet set, int[] attrs) => _attrs = attrs;

		public void Recycle()
		{
			if (_recycled)
				throw new InvalidOperationException(this + " recycled twice!");
			_recycled = true;
		}
	}
}

namespace Android.Content.PM
{
	public enum LaunchMode
	{
		Standard = 0,
		SingleTask = 2
	}

	[Flags]
	public enum ConfigChanges
	{
		KeyboardHidden = 0x20,
		Orientation = 0x80,
		ScreenSize = 0x400
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1
	}

	public enum Permission
	{
		Granted = 0
	}

	[Flags]
	public enum PackageInfoFlags
	{
	}

	public class PackageManager : Java.Lang.Object
	{
		// The manifest's versionName; the host sets it, else the app assembly's version stands for it.
		internal static string VersionName { get; set; }

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
			new PackageInfo { VersionName = VersionName ?? Application.Context.GetType().Assembly.GetName().Version.ToString() };
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; internal set; }
	}
}
