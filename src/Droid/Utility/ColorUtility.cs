using Android.Content;
using Android.Graphics;
using Android.Support.V4.Content;

namespace JalvaLix.Droid.Utility
{
	public static class ColorUtility
	{
		/// <summary>
		/// The colour resource (Resources/values/colors.xml) with the given id.
		/// </summary>
		public static Color GetColor(Context context, int resId)
		{
			return new Color(ContextCompat.GetColor(context, resId));
		}

		/// <summary>
		/// Turns a web hex colour ("#RRGGBB" or "RRGGBB") into a colour with the given hex alpha.
		/// </summary>
		public static Color ToAndroidColor(this string hex, string alpha = "ff")
		{
			return Color.ParseColor("#" + alpha + hex.TrimStart('#'));
		}

		/// <summary>
		/// Changes the brightness by a fraction (-0.5f halves it) and multiplies the saturation,
		/// keeping hue and alpha.
		/// </summary>
		public static Color TweakColor(this Color color, float brightnessChange, float saturationFactor)
		{
			var hsv = new float[3];
			Color.RGBToHSV(color.R, color.G, color.B, hsv);
			hsv[1] *= saturationFactor;
			hsv[2] *= 1 + brightnessChange;
			return new Color(Color.HSVToColor(color.A, hsv));
		}
	}
}
