/*
 * An ImageView that shows a user avatar as a rounded drawable, sized from an integer resource.
 * Every constructor ends in ConstructorImpl, which computes that size and installs a rounded
 * default avatar. Remote images load through UrlImageViewHelper with this view as the callback.
 * OnLoaded swaps in the rounded image and then forwards to an optional outside callback.
 */
using System;
using Android.Widget;
using Android.Runtime;
using Android.Content;
using Android.Util;
using Android.Graphics;
using JalvaLix.Droid.Utility;
using Android.Graphics.Drawables;
using Koush;
using Android.Support.V4.Content;
using Android.App;
using Android.Views;

namespace JalvaLix.Droid.Views
{
	public class ProfileButton : ImageView, IUrlImageViewCallback
	{
		private int _imageDips;
		private IUrlImageViewCallback _urlImageViewCallback;

		/// <summary>
		/// Used by the Xamarin runtime when it wraps an existing Java instance.
		/// </summary>
		public ProfileButton (IntPtr javaReference, JniHandleOwnership transfer)
			: base (javaReference, transfer)
		{
			ConstructorImpl();
		}

		public ProfileButton(Context context) 
			: this(context, (IUrlImageViewCallback)null)
		{
		}

		public ProfileButton(Context context, IUrlImageViewCallback urlImageViewCallback) 
			: base(context)
		{
			_urlImageViewCallback = urlImageViewCallback;
			ConstructorImpl();
		}

		public ProfileButton(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			ConstructorImpl();
		}

		public ProfileButton(Context context, IAttributeSet attrs, int defStyleAttr)
			: base(context, attrs, defStyleAttr)
		{
			ConstructorImpl();
		}

		public ProfileButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
			: base(context, attrs, defStyleAttr, defStyleRes)
		{
			ConstructorImpl();
		}

		/// <summary>
		/// Value returned by ConvertToDIPs for the resource size, used as both width and height of
		/// every rounded image.
		/// </summary>
		public int ImageDips 
		{
			get { return _imageDips; }
		}

		public Drawable DefaultDrawable
		{
			get; private set;
		}

		public Drawable RoundedDrawable 
		{
			// Falls back to the default avatar when no rounded drawable can be made from the
			// current image.
			get { return this.GetRoundedDrawable(_imageDips, _imageDips) ?? DefaultDrawable; }
		}

		public override void SetImageDrawable(Drawable drawable)
		{
			// Clearing the image with null shows the rounded default avatar instead.
			if (drawable == null) drawable = DefaultDrawable;
			base.SetImageDrawable(drawable);
		}

		public void SetImageFromUrl(string url)
		{
			// Blank or whitespace URLs are ignored, and the current image stays.
			if (string.IsNullOrWhiteSpace(url))
			{
				return;
			}

			UrlImageViewHelper.LoadUrlDrawable(this.Context, url, UrlImageViewHelper.CACHE_DURATION_TWO_DAYS, this);
		}

		public void SetIUrlImageViewCallback(IUrlImageViewCallback urlImageViewCallback)
		{
			_urlImageViewCallback = urlImageViewCallback;
		}

		public void OnLoaded(ImageView imageView, Bitmap bitmap, string url, bool p3)
		{
			// Loads the URL image into this view with the default as placeholder, then reads it
			// back rounded. PostInvalidate requests a redraw and may be called from off the UI
			// thread.
			this.SetUrlDrawable(url, DefaultDrawable);
			var roundedDrawable = this.GetRoundedDrawable(_imageDips, _imageDips);

			this.SetImageDrawable(roundedDrawable);
			this.PostInvalidate();

			if (_urlImageViewCallback == null) return;
			_urlImageViewCallback.OnLoaded(imageView, bitmap, url, p3);
		}

		private void ConstructorImpl()
		{
			var buttonSize = Resources.GetInteger(Resource.Integer.profile_button_size);
			// A non-positive size throws; a resource value of 0 gives "A button size of 0 is not
			// valid."
			if (buttonSize <= 0) throw new ApplicationException(string.Format("A button size of {0} is not valid.", buttonSize));
			_imageDips = this.Context.ConvertToDIPs(buttonSize);
	
			DefaultDrawable = ContextCompat.GetDrawable(this.Context, Resource.Drawable.icon_default_avatar)
				.GetRoundedDrawable(_imageDips, _imageDips);
			this.SetImageDrawable(DefaultDrawable);
	
		}
	}
}
