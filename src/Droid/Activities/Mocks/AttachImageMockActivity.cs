/*
 * Stands in for the camera: it draws a random circle into an image view and, when the button is
 * tapped, writes that bitmap as a JPEG under external storage and returns an intent shaped like a
 * capture result. The caller passes a file-name suffix as the "title" extra and a subfolder as the
 * "path" extra. The click handler is attached in OnResume and detached in OnPause.
 */
using System;
using System.IO;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace JalvaLix.Droid.Activities.Mocks
{
	[Activity(Label = "Attach Image Mock", Theme = "@style/Theme.PageIndicatorDefaults")]
	public class AttachImageMockActivity : AppCompatActivity
	{
		ImageView _attachmentImage;
		TextView _imageSaveDirectoryText;
		Button _captureImageButton;

		string _path;
		string _fileName;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetTheme(Resource.Style.Theme_LKC_PushcartMode_Unassigned);
			SetContentView(Resource.Layout.AttachImageMockLayout);

			_fileName = Intent.GetStringExtra("title");
			var relativePath = Intent.GetStringExtra("path");
			// The relative path is appended under the app's Pictures folder on external storage;
			// for example "a/b" gives ".../files/Pictures/a/b", and a null extra interpolates as
			// empty, leaving the Pictures folder itself.
			_path = $"{(global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath)}/Android/data/com.jalvalix.android/files/Pictures/{relativePath}";

			_attachmentImage = FindViewById<ImageView>(Resource.Id.AttachImageMock_Image);
			_imageSaveDirectoryText = FindViewById<TextView>(Resource.Id.AttachImageMock_Text);
			_captureImageButton = FindViewById<Button>(Resource.Id.AttachImageMock_Button);

			DrawShape();

			_imageSaveDirectoryText.Post(() => {
				_imageSaveDirectoryText.Text = $"Save To: {_path}";
			});
		}

		protected override void OnResume()
		{
			base.OnResume();

			_captureImageButton.Click += TakePhotoButtonClicked;
		}

		protected override void OnPause()
		{
			_captureImageButton.Click -= TakePhotoButtonClicked;

			base.OnPause();
		}

		void DrawShape()
		{
			// w is the square bitmap's side in pixels (500 dip scaled by density) and r the base
			// radius.
			int w = ConvertDipToPix(500), r = 150;        // dimensions
			var rand = new Random();              // pseudorandom number generator
			int x = rand.Next(w);                 // choose the x coordinate
			int y = rand.Next(w);                 // choose the y coordinate
			// The radius falls between r and 2r - 1, 150 to 299 pixels, and the centre can sit
			// anywhere in the square, so the circle may be clipped at the edges.
			int d = r + rand.Next(r);
			var paint = new Paint(PaintFlags.AntiAlias);
			paint.SetARGB(255, rand.Next(256), rand.Next(256), rand.Next(256)); // choose the color
			var bitmap = Bitmap.CreateBitmap(w, w, Bitmap.Config.Argb8888);     // initialize the Bitmap
			var canvas = new Canvas(bitmap);                                    // initialze the Canvas
			canvas.DrawCircle(x, y, d, paint);                                  // draw a circle
			var drawable = new BitmapDrawable(Resources, bitmap);               // generate a drawable 
			_attachmentImage.Post(() => {
				_attachmentImage.SetImageDrawable(drawable);                       // update the ImageView
			});
		}

		void TakePhotoButtonClicked(object sender, EventArgs e)
		{
			Bitmap bitmap = ((BitmapDrawable)_attachmentImage.Drawable).Bitmap;

			byte[] bitmapData;

			using (var stream = new MemoryStream())
			{
				// Quality 100 is the highest JPEG setting.
				bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
				bitmapData = stream.ToArray();
			}

			// The second-resolution timestamp prefix gives captures taken in different seconds
			// different names; "M" writes the month without a leading zero.
			string timeString = DateTime.Now.ToString("yyyy_M_dd__HH_mm_ss");
			string fileName = $"{timeString}_{_fileName}";
			string filePath = System.IO.Path.Combine(_path, fileName);
			var f = new FileInfo(filePath);
			// Creates the whole folder chain if it is missing, which WriteAllBytes needs because
			// it does not create directories.
			f.Directory.Create();

			File.WriteAllBytes(filePath, bitmapData);

			bitmap = null;
			bitmapData = null;

			// Fake launching camera and return with captured image
			var intent = new Android.Content.Intent();
			// The extras mirror what a camera capture result carries; MediaFile and path both hold
			// a URI parsed from the same file path.
			intent.PutExtra("action", MediaStore.ActionImageCapture);
			intent.PutExtra("MediaFile", Android.Net.Uri.Parse(filePath));
			intent.PutExtra("path", Android.Net.Uri.Parse(filePath));
			intent.PutExtra("isPhoto", true);

			SetResult(Result.Ok, intent);

			Finish();
		}

		int ConvertDipToPix(int dip)
		{
			// Scales by DensityDpi / 160, so at 480 dpi 500 dip becomes 500 * 3 = 1500 pixels.
			var pix = (int)(dip * ((int)Resources.DisplayMetrics.DensityDpi / 160f));
			return pix;
		}
	}
}
