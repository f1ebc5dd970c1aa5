// Stand-in for Mono.Android's Android.OS, Android.Net, Android.Provider, Android.Database, Android.Media, Android.Webkit and Android.Util namespaces.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		T Get<T>(string key) => _values.TryGetValue(key, out var v) && v is T t ? t : default(T);

		public void PutBoolean(string key, bool value) => _values[key] = value;

		public bool GetBoolean(string key) => Get<bool>(key);

		public void PutLong(string key, long value) => _values[key] = value;

		public long GetLong(string key) => Get<long>(key);

		public void PutString(string key, string value) => _values[key] = value;

		public string GetString(string key) => Get<string>(key);

		public void PutSerializable(string key, Java.IO.ISerializable value) => _values[key] = value;

		public Java.IO.ISerializable GetSerializable(string key) => Get<Java.IO.ISerializable>(key);
	}

	public enum BuildVersionCodes
	{
		Kitkat = 19,
		N = 24
	}

	// The device the stand-in presents itself as.
	public static class Build
	{
		public static string Model => System.Environment.MachineName;
		public static string Brand => "generic";
		public static string Manufacturer => "generic";

		public static class VERSION
		{
			public static string Release => "7.0";
			public static BuildVersionCodes SdkInt => BuildVersionCodes.N;
		}
	}

	public static class Environment
	{
		public const string MediaMounted = "mounted";
		public const string MediaUnmounted = "unmounted";

		// Folder standing in for the shared external storage; the host may move it.
		internal static string ExternalStoragePath { get; set; }

		public static Java.IO.File ExternalStorageDirectory =>
			new Java.IO.File(ExternalStoragePath ?? System.IO.Path.Combine(Context.DataDirectory, "external"));

		/// <summary>
		/// Reading the state creates the storage folder and reports mounted unless that throws,
		/// while Android only reports the mount state.
		/// </summary>
		public static string ExternalStorageState
		{
			get
			{
				try
				{
					System.IO.Directory.CreateDirectory(ExternalStorageDirectory.Path);
					return MediaMounted;
				}
				catch (Exception)
				{
					return MediaUnmounted;
				}
			}
		}
	}

	public static class SystemClock
	{
		static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();

		public static long UptimeMillis() => Clock.ElapsedMilliseconds;
	}

	public interface IBinder { }

	// The UI thread's message queue. Until the host installs its own looper, work runs on the calling
	// thread at once and delayed work on a timer.
	public class Looper : Java.Lang.Object
	{
		readonly List<KeyValuePair<object, CancellationTokenSource>> _delayed = new List<KeyValuePair<object, CancellationTokenSource>>();

		public static Looper MainLooper { get; internal set; } = new Looper();

		internal virtual bool IsCurrentThread => true;

		internal virtual void Post(Action action, long delayMillis, object token)
		{
			if (delayMillis <= 0)
			{
				action();
				return;
			}
			var cts = new CancellationTokenSource();
			lock (_delayed) _delayed.Add(new KeyValuePair<object, CancellationTokenSource>(token, cts));
			// The delayed action runs from a Task continuation rather than on a looper's thread,
			// as Android's handler would run it.
			Task.Delay(TimeSpan.FromMilliseconds(delayMillis), cts.Token).ContinueWith(t =>
			{
				lock (_delayed) _delayed.RemoveAll(d => d.Value == cts);
				if (!t.IsCanceled)
					action();
			});
		}

		internal virtual void RemoveCallbacks(object token)
		{
			lock (_delayed)
			{
				foreach (var d in _delayed.FindAll(d => Equals(d.Key, token)))
					d.Value.Cancel();
			}
		}

		// Runs the action now when called on this looper's thread, else queues it.
		internal void Run(Action action)
		{
			if (IsCurrentThread)
				action();
			else
				Post(action, 0, null);
		}
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper _looper;

		public Handler(Looper looper) => _looper = looper;

		public bool Post(Action action)
		{
			_looper.Post(action, 0, action);
			return true;
		}
	}
}

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object
	{
		static readonly Regex Parts = new Regex(@"^(([^:/?#]+):)?(//([^/?#]*))?([^?#]*)(\?([^#]*))?(#(.*))?");

		public abstract string Scheme { get; }
		public abstract string Authority { get; }
		public abstract string Path { get; }

		public string LastPathSegment
		{
			get
			{
				var segments = (Path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				return segments.Length == 0 ? null : segments[segments.Length - 1];
			}
		}

		public static Uri Parse(string uriString) => new StringUri(uriString);

		/// <summary>
		/// The path goes in unescaped, so a '%' in a file name is decoded when Path is read, while
		/// Android's fromFile encodes the path.
		/// </summary>
		public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

		sealed class StringUri : Uri
		{
			readonly string _text;
			readonly Match _match;

			public StringUri(string text)
			{
				_text = text;
				_match = Parts.Match(text);
			}

			string Group(int i) => _match.Groups[i].Success ? System.Uri.UnescapeDataString(_match.Groups[i].Value) : null;

			public override string Scheme => Group(2);
			public override string Authority => Group(4);
			public override string Path => Group(5);

			public override string ToString() => _text;

			public override bool Equals(object obj) => obj is StringUri u && u._text == _text;

			public override int GetHashCode() => _text.GetHashCode();
		}
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected { get; internal set; }
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		// Whether the device has a network; the host switches it.
		internal static bool Online { get; set; } = true;

		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

		public NetworkInfo ActiveNetworkInfo => Online ? new NetworkInfo { IsConnected = true } : null;
	}
}

namespace Android.Provider
{
	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";

		public static class Images { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media"); } }
		public static class Video { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media"); } }
		public static class Audio { public static class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media"); } }
	}

	public static class DocumentsContract
	{
		// Document uris look like content://<authority>/document/<id>.
		public static bool IsDocumentUri(Context context, Android.Net.Uri uri)
		{
			var segments = (uri.Path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			return uri.Scheme == "content" && segments.Length == 2 && segments[0] == "document";
		}

		public static string GetDocumentId(Android.Net.Uri uri)
		{
			if (!IsDocumentUri(null, uri))
				throw new ArgumentException("Invalid URI: " + uri);
			return uri.LastPathSegment;
		}
	}
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		bool MoveToFirst();
		int GetColumnIndexOrThrow(string columnName);
		string GetString(int columnIndex);
		void Close();
	}
}

namespace Android.Media
{
	// Reads the orientation tag from the Exif block of a JPEG file.
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";

		readonly Dictionary<string, int> _tags = new Dictionary<string, int>();

		/// <summary>
		/// Only the orientation tag of the first IFD is kept, so any other tag gives the default
		/// value, unlike Android, which reads all standard Exif tags.
		/// </summary>
		public ExifInterface(string path)
		{
			var d = System.IO.File.ReadAllBytes(path);
			for (int i = 2; i + 4 < d.Length && d[i] == 0xFF; i += 2 + (d[i + 2] << 8 | d[i + 3]))
			{
				if (d[i + 1] != 0xE1 || i + 10 >= d.Length || System.Text.Encoding.ASCII.GetString(d, i + 4, 4) != "Exif")
					continue;
				int t = i + 10;
				bool le = d[t] == 'I';
				Func<int, int> u16 = o => le ? d[t + o] | d[t + o + 1] << 8 : d[t + o] << 8 | d[t + o + 1];
				Func<int, int> u32 = o => le ? u16(o) | u16(o + 2) << 16 : u16(o) << 16 | u16(o + 2);
				int ifd = u32(4);
				for (int n = 0, count = u16(ifd); n < count; n++)
				{
					int e = ifd + 2 + n * 12;
					if (u16(e) == 0x0112)
						_tags[TagOrientation] = u16(e + 8);
				}
				break;
			}
		}

		public int GetAttributeInt(string tag, int defaultValue) => _tags.TryGetValue(tag, out var v) ? v : defaultValue;
	}
}

namespace Android.Webkit
{
	public class MimeTypeMap : Java.Lang.Object
	{
		/// <summary>
		/// This is a fixed table of the listed extensions, so an extension not listed gives null
		/// even where Android knows its type.
		/// </summary>
		static readonly Dictionary<string, string> Types = new Dictionary<string, string>
		{
			["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
			["webp"] = "image/webp", ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["html"] = "text/html", ["htm"] = "text/html",
			["csv"] = "text/csv", ["xml"] = "text/xml", ["zip"] = "application/zip", ["doc"] = "application/msword",
			["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document", ["xls"] = "application/vnd.ms-excel",
			["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ["ppt"] = "application/vnd.ms-powerpoint",
			["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation", ["mp3"] = "audio/mpeg",
			["mp4"] = "video/mp4", ["3gp"] = "video/3gpp"
		};

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		// The extension after the last dot of the url's last path part, when it is made of url-safe characters only.
		public static string GetFileExtensionFromUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return string.Empty;
			url = url.Split('#')[0].Split('?')[0];
			var name = url.Substring(url.LastIndexOf('/') + 1);
			var dot = name.LastIndexOf('.');
			return dot >= 0 && Regex.IsMatch(name, @"^[A-Za-z0-9_.\-()%~!*']+$") ? name.Substring(dot + 1) : string.Empty;
		}

		public string GetMimeTypeFromExtension(string extension) =>
			extension != null && Types.TryGetValue(extension, out var type) ? type : null;
	}
}

namespace Android.Util
{
	public interface IAttributeSet { }

	public enum DisplayMetricsDensity
	{
		Medium = 160,
		Xhigh = 320
	}

	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1,
		Sp = 2
	}

	// The stand-in screen: an xhdpi phone (2 px per dip).
	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density => (int)DensityDpi / 160f;
		/// <summary>
		/// This equals Density and ignores any font scale, while Android's scaled density includes
		/// the user's font size setting.
		/// </summary>
		internal float ScaledDensity => Density;
		public DisplayMetricsDensity DensityDpi { get; internal set; } = DisplayMetricsDensity.Xhigh;
	}

	public static class TypedValue
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
			unit == ComplexUnitType.Dip ? value * metrics.Density : unit == ComplexUnitType.Sp ? value * metrics.ScaledDensity : value;
	}

	public class SparseBooleanArray : Java.Lang.Object
	{
		readonly SortedDictionary<int, bool> _values = new SortedDictionary<int, bool>();

		public bool Get(int key) => _values.TryGetValue(key, out var v) && v;

		internal void Put(int key, bool value) => _values[key] = value;

		public void Clear() => _values.Clear();
	}
}
