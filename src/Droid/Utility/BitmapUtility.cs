/*
 * Decodes images scaled down toward a requested size and rewrites photos whose EXIF orientation
 * marks them as rotated. Both decode helpers make two passes. A bounds-only decode fills in the
 * dimensions, CalculateInSampleSize picks a power-of-two reduction from them, and a second decode
 * applies it.
 */
using System;
using Android.Content.Res;
using Android.Graphics;
using JalvaLix.Core.Logging;
using Java.Lang;
using Math = System.Math;
using Android.Media;

namespace JalvaLix.Droid.Utility
{
	public static class BitmapUtility
	{
		private static readonly ILog log = 
			LogManager.GetLogger (System.Reflection.MethodBase.GetCurrentMethod ().DeclaringType);

		private static int CalculateInSampleSize (BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			// Raw height and width of image
			int height = options.OutHeight;
			int width = options.OutWidth;
			int inSampleSize = 1;

			// Images no larger than requested keep a factor of 1. For example, 4000x3000 with
			// 1000x750 requested gives halves of 2000x1500. Both exceed the request, so the factor
			// becomes 2. Then 2000/2 is not above 1000, so 2 is returned and the image decodes at
			// about 2000x1500, not below the request.
			if (height > reqHeight || width > reqWidth) {

				int halfHeight = height / 2;
				int halfWidth = width / 2;

				// Double inSampleSize while both halved dimensions stay larger than the requested ones.
				while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth) {
					inSampleSize *= 2;
				}
			}

			return inSampleSize;
		}

		public static Bitmap DecodeSampledBitmapFromResource (Resources res, int resId, int reqWidth, int reqHeight)
		{

			// First decode with inJustDecodeBounds=true to check dimensions
			var options = new BitmapFactory.Options {
				InJustDecodeBounds = true
			};

			// With InJustDecodeBounds set, the decode only fills OutWidth and OutHeight and
			// returns no bitmap; the empty using disposes anything that is returned.
			using (BitmapFactory.DecodeResource (res, resId, options)) {}

			// Calculate inSampleSize
			options.InSampleSize = CalculateInSampleSize (options, reqWidth, reqHeight);

			// Decode bitmap with inSampleSize set
			options.InJustDecodeBounds = false;
			return BitmapFactory.DecodeResource (res, resId, options);
		}

		public static Bitmap DecodeSampledBitmapFromFilePath(string path, int reqWidth, int reqHeight)
		{
			// First decode with inJustDecodeBounds=true to check dimensions
			var options = new BitmapFactory.Options {
				InJustDecodeBounds = true
			};

			using (BitmapFactory.DecodeFile(path, options)) {}

			// Calculate inSampleSize
			options.InSampleSize = CalculateInSampleSize (options, reqWidth, reqHeight);

			// Decode bitmap with inSampleSize set
			options.InJustDecodeBounds = false;
			return BitmapFactory.DecodeFile(path, options);
		}

		public static void EnsureImageOrientation(string path)
		{
			int angle = 0;
			try
			{
				var exif = new ExifInterface(path);
				// Orientation defaults to 1 when the tag is absent. Only 6, 3 and 8 map to a
				// rotation, and any other value leaves the file untouched. An unreadable file is
				// logged as a warning and left unchanged.
				var orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, 1);
				switch (orientation)
				{
					case 6:
						angle = 90;
						break;
					case 3:
						angle = 180;
						break;
					case 8:
						angle = 270;
						break;

				}
			}
			catch (System.Exception ex)
			{
				log.Warn(ex);
				return;
			}
			if (angle != 0)
			{
				try
				{
					var bmp = BitmapFactory.DecodeFile(path);
					var matrix = new Matrix();
					matrix.PostRotate(angle);
					bmp = Bitmap.CreateBitmap(bmp, 0, 0, bmp.Width, bmp.Height, matrix, true);

					// FileMode.Create truncates the original, so the rotated image replaces it as
					// a JPEG at quality 75. Any failure here is logged as an error.
					using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.Write))
					{
						bmp.Compress(Bitmap.CompressFormat.Jpeg, 75, stream);
						stream.Flush ();
						stream.Close ();
					}
				}
				catch (System.Exception ex)
				{
					log.Error(ex);
					return;
				}
			}
		}
	}
}
