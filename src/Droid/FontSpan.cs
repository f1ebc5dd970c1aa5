/*
 * A text span that draws and measures its text with a named typeface. The default is the app's
 * DefaultFont string resource. It also turns on subpixel text.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;
using System;
using System.Reflection;

namespace JalvaLix.Droid
{
	public class FontSpan : MetricAffectingSpan
	{
		private readonly string _typefaceName;
		private readonly global::Android.Content.Context _context;
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		protected FontSpan(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{ }

		public FontSpan(Context context)
			: this(context, context.GetString(Resource.String.DefaultFont))
		{ }

		public FontSpan(Context context, string typefaceName)
		{
			this._context = context;
			this._typefaceName = typefaceName;
		}

		/// <summary>
		/// Measure and draw both set the typeface, so the measured width matches the glyphs that
		/// are drawn.
		/// </summary>
		public override void UpdateMeasureState(TextPaint p)
		{
			SetTextPaintFont(p);
			p.Flags |= PaintFlags.SubpixelText;
		}

		public override void UpdateDrawState(TextPaint tp)
		{
			SetTextPaintFont(tp);
			tp.Flags |= PaintFlags.SubpixelText;
		}

		/// <summary>
		/// If the lookup throws or returns null, the paint keeps its current typeface. Callers
		/// still add the subpixel flag afterward.
		/// </summary>
		private void SetTextPaintFont(TextPaint textPaint)
		{
			Typeface typeface;
			try
			{
				typeface = Typefaces.GetTypeface(_context, _typefaceName);
			}
			catch (Exception exception)
			{
				log.Error(exception);
				return;
			}

			if (typeface == null)
				return;

			textPaint.SetTypeface(typeface);
		}
	}
}
