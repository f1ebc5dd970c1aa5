// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables namespaces: colours, geometry and bitmaps as plain data, drawing as no-ops.
using System;
using System.IO;
using Android.Content;
using Android.Content.Res;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int _argb;

		public Color(int argb) => _argb = argb;

		public Color(int r, int g, int b) : this(r, g, b, 255) { }

		public Color(int r, int g, int b, int a) => _argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);

		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color Transparent => new Color(0);

		public byte A => (byte)(_argb >> 24);
		public byte R => (byte)(_argb >> 16);
		public byte G => (byte)(_argb >> 8);
		public byte B => (byte)_argb;

		public int ToArgb() => _argb;

		// "#RRGGBB" or "#AARRGGBB".
		public static Color ParseColor(string colorString)
		{
			if (colorString == null || colorString.Length != 7 && colorString.Length != 9 || colorString[0] != '#')
				throw new ArgumentException("Unknown color");
			var value = Convert.ToUInt32(colorString.Substring(1), 16);
			return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
		}

		public override string ToString() => "#" + _argb.ToString("X8");

		// hsv: hue 0..360, saturation and value 0..1.
		public static void RGBToHSV(int red, int green, int blue, float[] hsv)
		{
			float r = red / 255f, g = green / 255f, b = blue / 255f;
			float max = Math.Max(r, Math.Max(g, b)), delta = max - Math.Min(r, Math.Min(g, b));
			float h = delta == 0 ? 0 : max == r ? (g - b) / delta : max == g ? 2 + (b - r) / delta : 4 + (r - g) / delta;
			hsv[0] = (h * 60 + 360) % 360;
			hsv[1] = max == 0 ? 0 : delta / max;
			hsv[2] = max;
		}

		public static int HSVToColor(int alpha, float[] hsv)
		{
			float h = (hsv[0] % 360 + 360) % 360 / 60, s = Math.Clamp(hsv[1], 0, 1), v = Math.Clamp(hsv[2], 0, 1);
			Func<int, int> channel = n =>
			{
				float k = (n + h) % 6;
				return (int)Math.Round(255 * (v - v * s * Math.Max(0, Math.Min(k, Math.Min(4 - k, 1)))));
			};
			return new Color(channel(5), channel(3), channel(1), alpha).ToArgb();
		}
	}

	public class PorterDuff : Java.Lang.Object
	{
		public enum Mode
		{
			SrcIn = 5,
			Multiply = 13
		}
	}

	public class Bitmap : Java.Lang.Object
	{
		Bitmap(int width, int height, Config config)
		{
			Width = width;
			Height = height;
			BitmapConfig = config;
		}

		public int Width { get; }

		public int Height { get; }

		internal Config BitmapConfig { get; }

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must be > 0");
			return new Bitmap(width, height, config);
		}

		// The result covers the source rectangle as the matrix turns it.
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			// Only the size follows the matrix: x, y, filter and every matrix change other than
			// rotation are ignored, and only a right-angle turn swaps width and height. Android
			// maps the rectangle through the whole matrix and sizes the result to its bounds, so a
			// 45-degree turn grows it.
			var turned = m != null && Math.Abs(m.Rotation % 180) == 90;
			return CreateBitmap(turned ? height : width, turned ? width : height, source.BitmapConfig);
		}

		public Bitmap Copy(Config config, bool isMutable) => new Bitmap(Width, Height, config);

		// Writes a baseline JPEG of the bitmap's size. Nothing is painted into stand-in bitmaps, so
		// every 8x8 block is the same flat grey: a DC difference of 0 and an end of block, one bit each.
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			// Format and quality are ignored, while Android encodes the bitmap's pixels at the
			// requested quality.
			var w = new BinaryWriter(stream);
			Action<int, byte[]> segment = (marker, body) =>
			{
				w.Write(new[] { (byte)0xFF, (byte)marker, (byte)((body.Length + 2) >> 8), (byte)(body.Length + 2) });
				w.Write(body);
			};
			Func<int, byte[]> huffman = tableClass => { var t = new byte[18]; t[0] = (byte)tableClass; t[1] = 1; return t; };
			w.Write(new byte[] { 0xFF, 0xD8 });
			var dqt = new byte[65];
			for (int i = 1; i < dqt.Length; i++) dqt[i] = 1;
			segment(0xDB, dqt);
			segment(0xC0, new byte[] { 8, (byte)(Height >> 8), (byte)Height, (byte)(Width >> 8), (byte)Width, 1, 1, 0x11, 0 });
			segment(0xC4, huffman(0x00));
			segment(0xC4, huffman(0x10));
			segment(0xDA, new byte[] { 1, 1, 0x00, 0, 63, 0 });
			var bits = 2L * ((Width + 7) / 8) * ((Height + 7) / 8);
			var data = new byte[(bits + 7) / 8];
			if (bits % 8 != 0)
				data[data.Length - 1] = (byte)(0xFF >> (int)(bits % 8));
			w.Write(data);
			w.Write(new byte[] { 0xFF, 0xD9 });
			w.Flush();
			return true;
		}

		public sealed class Config : Java.Lang.Object
		{
			Config() { }

			public static Config Argb8888 { get; } = new Config();
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			CompressFormat() { }

			public static CompressFormat Jpeg { get; } = new CompressFormat();
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		public static Bitmap DecodeResource(Resources res, int id, Options opts) => DecodeFile(res.GetFilePath(id), opts);

		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

		// Reads the size from a PNG, GIF or JPEG header; null when the file is missing or not an image.
		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (!File.Exists(pathName))
				return null;
			var d = File.ReadAllBytes(pathName);
			int width = -1, height = -1;
			// Only PNG, GIF and JPEG headers are read, so a BMP or WebP file gives null here,
			// unlike Android, which decodes both.
			if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				width = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				height = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
			}
			else if (d.Length > 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
			{
				width = d[6] | d[7] << 8;
				height = d[8] | d[9] << 8;
			}
			else if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				for (int i = 2; i + 8 < d.Length && d[i] == 0xFF; i += 2 + (d[i + 2] << 8 | d[i + 3]))
				{
					var m = d[i + 1];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{
						height = d[i + 5] << 8 | d[i + 6];
						width = d[i + 7] << 8 | d[i + 8];
						break;
					}
				}
			}
			if (opts != null)
			{
				opts.OutWidth = width;
				opts.OutHeight = height;
			}
			if (width <= 0 || height <= 0 || opts != null && opts.InJustDecodeBounds)
				return null;
			var sample = 1;
			while (opts != null && sample * 2 <= opts.InSampleSize)
				sample *= 2;
			return Bitmap.CreateBitmap(Math.Max(1, width / sample), Math.Max(1, height / sample), Bitmap.Config.Argb8888);
		}
	}

	// Drawing is not rendered: calls only keep the save count a caller may balance.
	public class Canvas : Java.Lang.Object
	{
		int _saveCount = 1;

		public Canvas(Bitmap bitmap) => Bitmap = bitmap;

		internal Bitmap Bitmap { get; }

		public void DrawCircle(float cx, float cy, float radius, Paint paint) { }

		public int Save() => _saveCount++;

		public void Restore()
		{
			if (_saveCount <= 1)
				throw new InvalidOperationException("Underflow in restore - more restores than saves");
			_saveCount--;
		}

		public void Translate(float dx, float dy) { }

		public void Scale(float sx, float sy) { }

		public void Rotate(float degrees) { }

		public bool ClipRect(int left, int top, int right, int bottom, Region.Op op) => right > left && bottom > top;
	}

	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 0x1,
		SubpixelText = 0x80
	}

	public class Paint : Java.Lang.Object
	{
		public Paint() { }

		public Paint(PaintFlags flags) => Flags = flags;

		public PaintFlags Flags { get; set; }

		public float TextSize { get; set; } = 12f;

		internal Color Color { get; private set; }

		internal Typeface Typeface { get; private set; }

		public void SetARGB(int a, int r, int g, int b) => Color = new Color(r, g, b, a);

		public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface() { }

		public TypefaceStyle Style { get; private set; }

		internal string AssetPath { get; private set; }

		internal static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface { AssetPath = family?.AssetPath, Style = style };

		public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface { AssetPath = path, Style = TypefaceStyle.Normal };
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;

		public Rect() { }

		public Rect(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}

	public class Point : Java.Lang.Object
	{
		public int X, Y;

		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	public class PointF : Java.Lang.Object
	{
		public float X, Y;

		public PointF() { }

		public PointF(float x, float y)
		{
			X = x;
			Y = y;
		}
	}

	public class Matrix : Java.Lang.Object
	{
		internal float Rotation { get; private set; }

		public bool PostRotate(float degrees)
		{
			Rotation += degrees;
			return true;
		}
	}

	public class Region : Java.Lang.Object
	{
		public enum Op
		{
			Replace = 5
		}
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		public Rect Bounds { get; set; } = new Rect();

		public virtual int IntrinsicWidth => -1;

		public virtual int IntrinsicHeight => -1;

		internal Color? ColorFilter { get; private set; }

		internal int Alpha { get; private set; } = 255;

		/// <summary>
		/// The mode is dropped and only the colour is kept, while Android blends with the given
		/// PorterDuff mode.
		/// </summary>
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;

		public void ClearColorFilter() => ColorFilter = null;

		public virtual void Draw(Canvas canvas) { }

		public void SetAlpha(int alpha) => Alpha = alpha;
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) => Bitmap = bitmap;

		public BitmapDrawable(Resources res, Bitmap bitmap) => Bitmap = bitmap;

		public Bitmap Bitmap { get; }

		public override int IntrinsicWidth => Bitmap?.Width ?? -1;

		public override int IntrinsicHeight => Bitmap?.Height ?? -1;
	}

	public class GradientDrawable : Drawable
	{
		internal int Argb { get; private set; }

		internal int StrokeWidth { get; private set; }

		internal Color StrokeColor { get; private set; }

		public void SetColor(int argb) => Argb = argb;

		public void SetStroke(int width, Color color)
		{
			StrokeWidth = width;
			StrokeColor = color;
		}
	}
}
