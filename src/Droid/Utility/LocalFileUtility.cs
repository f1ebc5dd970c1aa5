/*
 * Supplies Android versions of the LocalFileUtilityBase helpers: MIME lookup from a URL's
 * extension, the app's external files directory, a mounted-storage check, and file-name extraction
 * from a path.
 */
using System;
using Mime = Android.Webkit.MimeTypeMap;
using Android.OS;
using Android.App;
using Android.Webkit;
using Android.Net;
using JalvaLix.Core.Utility;
using JalvaLix.Core.Messages;
using TinyMessenger;
using JalvaLix.Core;
using Xamarin.Mobile;
using Android.Graphics.Drawables;
using Android.Graphics;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Domain;
using System.IO;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Exceptions;

namespace JalvaLix.Droid.Utility
{
	public class LocalFileUtility : LocalFileUtilityBase
	{
		public LocalFileUtility(ITinyMessengerHub messengerHub) : base(messengerHub) { }

		public override string GetMimeType(string url) 
		{
			// Used only when no extension is found; a URL ending in report.PDF is lowercased to
			// pdf before lookup, and an extension MimeTypeMap does not know yields its null
			// result.
			var type = "application/*";
			var extension = MimeTypeMap.GetFileExtensionFromUrl (url);
			extension = extension != null ? extension.ToLower () : extension;
			if (!string.IsNullOrWhiteSpace (extension)) {
				var mimeMap = Mime.Singleton;
				type = mimeMap.GetMimeTypeFromExtension (extension);
			}
			return type;
		}

		public override string ExternalStorageDir {
			get {
				// Null asks for the root of the app's own external files area; the path is logged
				// before both checks, so failures still leave a record.
				var filesDir = Android.App.Application.Context.GetExternalFilesDir (null);
				log.Debug ("External Storage Dir is [{0}], External Storage State is {1}.", filesDir, Android.OS.Environment.ExternalStorageState);
				// Storage state is checked first, so unmounted storage is reported as unavailable
				// storage rather than a missing directory.
				if (!IsExternalStorageAvailable) {
					throw new ExternalStorageNotAvailableException ("External Storage is not available.");
				}
				if (filesDir == null) {
					throw new ExternalStorageNotAvailableException ("External Files Directory is not available.");
				}

				return filesDir.AbsolutePath;
			}
		}

		public override bool IsExternalStorageAvailable {
			get	
			{
				var state = Android.OS.Environment.ExternalStorageState;
				// Only the exact state mounted counts; read-only and every other state are treated
				// as unavailable.
				return "mounted".Equals (state);
			}
		}

		public override string GetFileName (string filePath)
		{
			// Takes the last segment of the parsed URI; a path ending in /files/photo.jpg gives
			// photo.jpg.
			var fileName = Android.Net.Uri.Parse (filePath).LastPathSegment;
			return fileName;
		}

		static readonly ILog log = LogManager.GetLogger(typeof(LocalFileUtility));
	}
}
