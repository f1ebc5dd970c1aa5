// Stand-in for Mono.Android's Android.Text, Android.Text.Style, Android.Text.Method and Android.Animation namespaces: text with spans, watchers, filters, value animation.
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Java.Lang;

namespace Android.Text
{
	[Flags]
	public enum SpanTypes
	{
		InclusiveInclusive = 0x12,
		ExclusiveExclusive = 0x21
	}

	[Flags]
	public enum InputTypes
	{
		ClassText = 0x1,
		ClassNumber = 0x2,
		TextVariationPassword = 0x80,
		TextVariationVisiblePassword = 0x90
	}

	public interface IEditable : ICharSequence { }

	public interface IInputFilter : IDisposable { }

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		public InputFilterLengthFilter(int max) => Max = max;

		internal int Max { get; }
	}

	public interface ITextWatcher : IDisposable
	{
		void AfterTextChanged(IEditable s);
		void BeforeTextChanged(ICharSequence s, int start, int count, int after);
		void OnTextChanged(ICharSequence s, int start, int before, int count);
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	// A span set on a range of text.
	internal struct Span
	{
		public Java.Lang.Object What;
		public int Start, End;
		public SpanTypes Flags;
	}

	public class SpannableString : Java.Lang.Object, ICharSequence
	{
		readonly string _text;
		internal readonly List<Span> Spans = new List<Span>();

		public SpannableString(string source) => _text = source ?? string.Empty;

		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) =>
			Spans.Add(SpannableStringBuilder.CheckedSpan(what, start, end, flags, _text.Length));

		public int Length() => _text.Length;

		public override string ToString() => _text;
	}

	public class SpannableStringBuilder : Java.Lang.Object, IEditable
	{
		readonly StringBuilder _text;
		internal readonly List<Span> Spans = new List<Span>();

		public SpannableStringBuilder() : this(string.Empty) { }

		public SpannableStringBuilder(string text) => _text = new StringBuilder(text ?? string.Empty);

		public SpannableStringBuilder Append(string text)
		{
			_text.Append(text);
			return this;
		}

		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) =>
			Spans.Add(CheckedSpan(what, start, end, flags, _text.Length));

		/// <summary>
		/// Android throws Java.Lang.IndexOutOfBoundsException here and, when end is before start,
		/// says so in its message; this stub throws System.IndexOutOfRangeException with the same
		/// ends-beyond-length message for every bad range.
		/// </summary>
		internal static Span CheckedSpan(Java.Lang.Object what, int start, int end, SpanTypes flags, int length)
		{
			if (start < 0 || end < start || end > length)
				throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + length);
			return new Span { What = what, Start = start, End = end, Flags = flags };
		}

		public int Length() => _text.Length;

		public override string ToString() => _text.ToString();
	}

	public class TextPaint : Paint
	{
		public TextPaint() { }

		// Width of a run of text: the stand-in has no fonts, so each character is taken as half the text size.
		internal float MeasureText(string text) => text.Length * TextSize * 0.5f;
	}

	public static class TextUtils
	{
		const string Ellipsis = "\u2026";

		public enum TruncateAt
		{
			Start = 0,
			Middle = 1,
			End = 2
		}

		// The text as it fits in avail pixels, cut at the given place with an ellipsis, or "" when not even that fits.
		public static string Ellipsize(string text, TextPaint p, float avail, TruncateAt where)
		{
			if (p.MeasureText(text) <= avail)
				return text;
			for (int keep = text.Length - 1; keep >= 0; keep--)
			{
				string cut;
				if (where == TruncateAt.End)
					cut = text.Substring(0, keep) + Ellipsis;
				else if (where == TruncateAt.Start)
					cut = Ellipsis + text.Substring(text.Length - keep);
				else
					cut = text.Substring(0, (keep + 1) / 2) + Ellipsis + text.Substring(text.Length - keep / 2);
				if (p.MeasureText(cut) <= avail)
					return cut;
			}
			return string.Empty;
		}
	}
}

namespace Android.Text.Style
{
	public enum SpanAlign
	{
		Bottom = 0,
		Baseline = 1
	}

	public class URLSpan : Java.Lang.Object
	{
		public URLSpan(string url) => URL = url;

		public string URL { get; }
	}

	public class StyleSpan : Java.Lang.Object
	{
		public StyleSpan(TypefaceStyle style) => Style = style;

		public TypefaceStyle Style { get; }
	}

	public class ImageSpan : Java.Lang.Object
	{
		public ImageSpan(Context context, Bitmap b, SpanAlign verticalAlignment)
		{
			Bitmap = b;
			VerticalAlignment = verticalAlignment;
		}

		internal Bitmap Bitmap { get; }

		public SpanAlign VerticalAlignment { get; }
	}

	public abstract class MetricAffectingSpan : Java.Lang.Object
	{
		protected MetricAffectingSpan() { }

		protected MetricAffectingSpan(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract void UpdateMeasureState(TextPaint p);

		public abstract void UpdateDrawState(TextPaint tp);
	}
}

namespace Android.Text.Method
{
	// Placeholder so `using Android.Text.Method;` resolves; the app uses no type from it.
	public static class TextMethodPlaceholder { }
}

namespace Android.Animation
{
	public interface ITimeInterpolator : IDisposable
	{
		float GetInterpolation(float input);
	}

	// Runs on the clock: the value is read for the time elapsed since Start.
	public class ValueAnimator : Java.Lang.Object
	{
		float[] _values;
		ITimeInterpolator _interpolator;
		long _duration = 300, _startTime;
		bool _started, _ended;

		ValueAnimator() { }

		public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator { _values = values };

		/// <summary>
		/// With no interpolator set, the fraction is used as it is, so the value moves linearly;
		/// Android's ValueAnimator eases in and out by default with
		/// AccelerateDecelerateInterpolator.
		/// </summary>
		public void SetInterpolator(ITimeInterpolator value) => _interpolator = value;

		public ValueAnimator SetDuration(long duration)
		{
			_duration = duration;
			return this;
		}

		public void Start()
		{
			_startTime = SystemClock.UptimeMillis();
			_started = true;
			_ended = false;
		}

		/// <summary>
		/// Here End before Start changes nothing, since the fraction stays 0 until Start; Android's
		/// End on an animator that was never started starts it and jumps to the end value.
		/// </summary>
		public void End() => _ended = true;

		float Fraction => !_started ? 0f : _ended || _duration <= 0 ? 1f : System.Math.Min(1f, (SystemClock.UptimeMillis() - _startTime) / (float)_duration);

		public bool IsRunning => _started && Fraction < 1f;

		public Java.Lang.Object AnimatedValue
		{
			get
			{
				var f = _interpolator?.GetInterpolation(Fraction) ?? Fraction;
				if (_values.Length == 1)
					return new Java.Lang.Object(_values[0] * f);
				var pos = f * (_values.Length - 1);
				var i = System.Math.Min((int)pos, _values.Length - 2);
				return new Java.Lang.Object(_values[i] + (_values[i + 1] - _values[i]) * (pos - i));
			}
		}
	}
}
