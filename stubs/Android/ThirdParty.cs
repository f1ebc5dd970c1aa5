// Stand-in for the Android-side third-party libraries: Google Play services (Analytics, Common), Firebase.Iid,
// Koush UrlImageViewHelper, HockeyApp, Xamarin Insights/Auth/Media, Plugin.CurrentActivity, Segment, MonoCross.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Android.Runtime
{
	/// <summary>In-memory log of what the app hands to analytics, crash reporting and push services; the host prints it.</summary>
	public static class HostLog
	{
		static readonly List<string> entries = new List<string>();

		public static void Add(string source, string text)
		{
			lock (entries)
				entries.Add(source + ": " + text);
		}

		public static string[] Entries
		{
			get { lock (entries) return entries.ToArray(); }
		}

		internal static string Format<TValue>(IEnumerable<KeyValuePair<string, TValue>> values)
		{
			return values == null ? "" : string.Join(", ", values.Select(kv => kv.Key + "=" + kv.Value));
		}
	}
}

namespace Android.Gms.Analytics
{
	using Android.Runtime;

	public class GoogleAnalytics
	{
		static GoogleAnalytics instance;

		internal int LocalDispatchPeriod { get; private set; }
		internal bool DryRun { get; private set; }

		public static GoogleAnalytics GetInstance(Android.Content.Context context)
		{
			lock (typeof(GoogleAnalytics))
				return instance ?? (instance = new GoogleAnalytics());
		}

		public Tracker NewTracker(string trackingId) => new Tracker(this, trackingId);

		/// <summary>
		/// The period is only stored here and nothing is dispatched on it, while Google Analytics
		/// sends queued hits at that interval.
		/// </summary>
		public void SetLocalDispatchPeriod(int dispatchPeriodInSeconds) => LocalDispatchPeriod = dispatchPeriodInSeconds;

		public void SetDryRun(bool dryRun) => DryRun = dryRun;

		public void ReportActivityStart(Android.App.Activity activity)
		{
			HostLog.Add("GoogleAnalytics", "activity start " + activity.GetType().Name);
		}

		public void ReportActivityStop(Android.App.Activity activity) => HostLog.Add("GoogleAnalytics", "activity stop " + activity.GetType().Name);
	}

	public class Tracker
	{
		readonly GoogleAnalytics analytics;

		internal string TrackingId { get; }

		internal Tracker(GoogleAnalytics analytics, string trackingId)
		{
			this.analytics = analytics;
			TrackingId = trackingId;
		}

		public void Send(IDictionary<string, string> hit)
		{
			// Hits are only logged, and dry run just tags the log entry, unlike the real tracker,
			// which sends hits to Google Analytics unless dry run is set.
			HostLog.Add("GoogleAnalytics", (analytics.DryRun ? "dry run " : "") + "hit " + HostLog.Format(hit));
		}
	}
}

namespace Android.Gms.Analytics.HitBuilders
{
	public class EventBuilder
	{
		readonly Dictionary<string, string> fields = new Dictionary<string, string>();

		public EventBuilder SetCategory(string category)
		{
			fields["category"] = category;
			return this;
		}

		public EventBuilder SetAction(string action)
		{
			fields["action"] = action;
			return this;
		}

		public EventBuilder SetLabel(string label)
		{
			fields["label"] = label;
			return this;
		}

		/// <summary>
		/// Build gives only the fields that were set, under plain names, with no hit type added,
		/// unlike the real builder, which also marks the hit as an event.
		/// </summary>
		public IDictionary<string, string> Build() => new Dictionary<string, string>(fields);
	}
}

namespace Android.Gms.Common
{
	public class ConnectionResult
	{
		public const int Success = 0;
	}

	/// <summary>The stand-in device always has Google Play services.</summary>
	public class GoogleApiAvailability
	{
		public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

		/// <summary>
		/// Always Success, whatever the device, where the real call reports whether Play services
		/// are installed and up to date.
		/// </summary>
		public int IsGooglePlayServicesAvailable(Android.Content.Context context) => ConnectionResult.Success;

		/// <summary>
		/// Any non-zero code counts as resolvable here, while the real call accepts only some error
		/// codes.
		/// </summary>
		public bool IsUserResolvableError(int errorCode) => errorCode != ConnectionResult.Success;

		public string GetErrorString(int errorCode) => "Google Play services error " + errorCode;

		public Android.App.Dialog GetErrorDialog(Android.App.Activity activity, int errorCode, int requestCode) => new Android.App.Dialog(activity);
	}
}

namespace Firebase.Iid
{
	using Android.Runtime;

	public class FirebaseInstanceIdService : Android.App.Service
	{
		/// <summary>Called when a new token was issued; the base does nothing.</summary>
		public virtual void OnTokenRefresh()
		{
		}
	}

	public class FirebaseInstanceId
	{
		string token;

		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

		/// <summary>Issued on first request and kept for the process.</summary>
		public string Token
		{
			get
			{
				lock (this)
				{
					if (token == null)
					{
						// The token is made at once on first read, unlike the real Firebase
						// getter, which can return null until a token has been fetched from the
						// server.
						token = Guid.NewGuid().ToString("N");
						HostLog.Add("Firebase", "token issued " + token);
					}
					return token;
				}
			}
		}
	}
}

namespace Koush
{
	using Android.Graphics;
	using Android.Graphics.Drawables;
	using Android.Widget;

	public interface IUrlImageViewCallback
	{
		void OnLoaded(ImageView imageView, Bitmap loadedBitmap, string url, bool loadedFromCache);
	}

	/// <summary>The stand-in has no image downloads: views keep the default drawable, load requests are logged.</summary>
	public static class UrlImageViewHelper
	{
		public const long CACHE_DURATION_TWO_DAYS = 172800000L;

		public static void SetUrlDrawable(this ImageView imageView, string url) => SetUrlDrawable(imageView, url, null, CACHE_DURATION_TWO_DAYS);

		public static void SetUrlDrawable(this ImageView imageView, string url, Drawable defaultDrawable)
		{
			SetUrlDrawable(imageView, url, defaultDrawable, CACHE_DURATION_TWO_DAYS);
		}

		public static void SetUrlDrawable(this ImageView imageView, string url, Drawable defaultDrawable, long cacheDurationMs)
		{
			imageView.SetImageDrawable(defaultDrawable);
		}

		public static void LoadUrlDrawable(Android.Content.Context context, string url, long cacheDurationMs, IUrlImageViewCallback callback)
		{
			// The callback is never called and nothing is loaded, unlike the real helper, which
			// calls it once the image has been fetched.
			Android.Runtime.HostLog.Add("UrlImageViewHelper", "load " + url);
		}
	}
}

namespace HockeyApp.Android
{
	using global::Android.Runtime;

	public class CrashManagerListener
	{
		public virtual bool ShouldAutoUploadCrashes() => false;
	}

	public class CrashManager
	{
		public static void Register(global::Android.Content.Context context, string appIdentifier, CrashManagerListener listener)
		{
			HostLog.Add("HockeyApp", "registered " + appIdentifier + (listener != null && listener.ShouldAutoUploadCrashes() ? " (auto upload)" : ""));
		}
	}

	public class ExceptionHandler
	{
		public static void SaveManagedException(Java.Lang.Throwable throwable, Java.Lang.Thread thread, CrashManagerListener listener)
		{
			HostLog.Add("HockeyApp", "exception " + throwable?.Message);
		}
	}
}

namespace Xamarin
{
	using Android.Runtime;

	public static class Insights
	{
		public const string DebugModeKey = "debug-mode";

		public enum Severity
		{
			Warning
		}

		public static bool IsInitialized { get; private set; }

		public static void Initialize(string apiKey, Android.Content.Context context, bool blockOnStartupCrashes)
		{
			IsInitialized = true;
			HostLog.Add("Insights", "initialized " + apiKey);
		}

		public static void Report(Exception exception, IDictionary<string, string> extraData, Severity warningLevel)
		{
			HostLog.Add("Insights", warningLevel + " " + exception?.Message + " [" + HostLog.Format(extraData) + "]");
		}

		public static void Track(string trackIdentifier) => HostLog.Add("Insights", "track " + trackIdentifier);
	}
}

namespace Xamarin.Auth
{
	using System.IO;
	using System.Text.Json;

	public class Account
	{
		public string Username { get; set; }
		public Dictionary<string, string> Properties { get; }

		public Account(string username, IDictionary<string, string> properties)
		{
			Username = username;
			Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
		}
	}

	/// <summary>Accounts per service id, kept in a file in the app's files dir.</summary>
	public abstract class AccountStore
	{
		public static AccountStore Create(Android.Content.Context context)
		{
			// A plain JSON file takes the place of the encrypted key store file that Xamarin.Auth
			// uses on Android.
			return new FileAccountStore(Path.Combine(context.FilesDir.AbsolutePath, "accounts.json"));
		}

		public abstract IEnumerable<Account> FindAccountsForService(string serviceId);
		public abstract void Save(Account account, string serviceId);
		public abstract void Delete(Account account, string serviceId);

		class FileAccountStore : AccountStore
		{
			readonly string path;

			public FileAccountStore(string path) => this.path = path;

			// service id -> user name -> properties
			Dictionary<string, Dictionary<string, Dictionary<string, string>>> Load()
			{
				return File.Exists(path)
					? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>(File.ReadAllText(path))
					: new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
			}

			public override IEnumerable<Account> FindAccountsForService(string serviceId)
			{
				lock (this)
				{
					Dictionary<string, Dictionary<string, string>> accounts;
					return Load().TryGetValue(serviceId, out accounts)
						? accounts.Select(a => new Account(a.Key, a.Value)).ToList()
						: new List<Account>();
				}
			}

			public override void Save(Account account, string serviceId)
			{
				Update(serviceId, accounts => accounts[account.Username] = new Dictionary<string, string>(account.Properties));
			}

			public override void Delete(Account account, string serviceId) => Update(serviceId, accounts => accounts.Remove(account.Username));

			void Update(string serviceId, Action<Dictionary<string, Dictionary<string, string>>> change)
			{
				lock (this)
				{
					var all = Load();
					Dictionary<string, Dictionary<string, string>> accounts;
					if (!all.TryGetValue(serviceId, out accounts))
						all[serviceId] = accounts = new Dictionary<string, Dictionary<string, string>>();
					change(accounts);
					File.WriteAllText(path, JsonSerializer.Serialize(all));
				}
			}
		}
	}
}

namespace Xamarin.Media
{
	using Android.Content;

	public class StoreCameraMediaOptions
	{
		public string Name { get; set; }
		public string Directory { get; set; }
	}

	public class MediaFile
	{
		public string Path { get; }

		public MediaFile(string path) => Path = path;
	}

	public class MediaPicker
	{
		internal const string PathExtra = "path";
		readonly Context context;

		public MediaPicker(Context context) => this.context = context;

		/// <summary>The stand-in device has a camera: MediaPickerActivity.</summary>
		public bool IsCameraAvailable
		{
			get { return true; }
		}

		/// <summary>The camera activity writes the photo to the path extra and hands that extra back in its result.</summary>
		public Intent GetTakePhotoUI(StoreCameraMediaOptions options)
		{
			var intent = new Intent(context, typeof(MediaPickerActivity));
			intent.PutExtra(PathExtra, System.IO.Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, options.Directory ?? "", options.Name));
			return intent;
		}
	}

	/// <summary>The camera: takes a small photo at once, writes it as a JPEG to the path extra and hands that extra back.</summary>
	public class MediaPickerActivity : Android.App.Activity
	{
		protected override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var path = Intent.GetStringExtra(MediaPicker.PathExtra);
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			using (var file = System.IO.File.Create(path))
				Android.Graphics.Bitmap.CreateBitmap(64, 48, Android.Graphics.Bitmap.Config.Argb8888).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, file);
			SetResult(Android.App.Result.Ok, new Intent().PutExtra(MediaPicker.PathExtra, path));
			Finish();
		}
	}

	public static class MediaPickerExtensions
	{
		public static Task<MediaFile> GetMediaFileExtraAsync(this Intent intent, Context context)
		{
			return Task.FromResult(new MediaFile(intent.GetStringExtra(MediaPicker.PathExtra)));
		}
	}
}

namespace Xamarin.Mobile
{
	/// <summary>Placeholder: the namespace is imported but nothing in it is used.</summary>
	public static class MobilePlaceholder
	{
	}
}

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Android.App.Activity Activity { get; set; }
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

		class CurrentActivityImplementation : ICurrentActivity
		{
			public Android.App.Activity Activity { get; set; }
		}
	}
}

namespace Segment
{
	using Android.Runtime;
	using Segment.Model;

	public static class Analytics
	{
		/// <summary>Null until Initialize.</summary>
		public static Client Client { get; private set; }

		public static void Initialize(string writeKey) => Client = new Client(writeKey);
	}

	public class Client
	{
		internal string WriteKey { get; }

		public Client(string writeKey) => WriteKey = writeKey;

		public void Identify(string userId, Traits traits, Options options)
		{
			HostLog.Add("Segment", "identify " + Who(userId, options) + " [" + HostLog.Format(traits) + "]");
		}

		public void Screen(string userId, string name, Properties properties, Options options)
		{
			HostLog.Add("Segment", "screen " + name + " by " + Who(userId, options) + " [" + HostLog.Format(properties) + "]");
		}

		public void Track(string userId, string eventName, Properties properties, Options options)
		{
			HostLog.Add("Segment", "track " + eventName + " by " + Who(userId, options) + " [" + HostLog.Format(properties) + "]");
		}

		static string Who(string userId, Options options) => userId ?? "anonymous " + options?.AnonymousId;
	}
}

namespace Segment.Model
{
	public class Traits : Dictionary<string, object>
	{
	}

	public class Properties : Dictionary<string, object>
	{
	}

	public class Context : Dictionary<string, object>
	{
		public new Context Add(string key, object value)
		{
			base.Add(key, value);
			return this;
		}
	}

	public class Options
	{
		public Context Context { get; } = new Context();
		internal string AnonymousId { get; private set; }

		public void SetAnonymousId(string anonymousId) => AnonymousId = anonymousId;
	}
}

namespace MonoCross.Navigation
{
	/// <summary>Placeholder: the namespace is imported but nothing in it is used.</summary>
	public static class NavigationPlaceholder
	{
	}
}
