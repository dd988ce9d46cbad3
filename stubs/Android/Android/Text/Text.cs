// Stand-in for Mono.Android: Android.Text - spannable text that keeps its spans, and the date and time formats.
using System.Collections.Generic;
using System.Globalization;

namespace Android.Text
{
	public enum SpanTypes
	{
		ExclusiveExclusive = 33,
	}

	public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
	{
		readonly string text;

		public SpannableString(string source)
		{
			text = source;
		}

		public List<Java.Lang.Object> Spans { get; } = new List<Java.Lang.Object>();

		public int Length() => text.Length;

		/// <summary>
		/// Keeps only the span object; its start, end and flags are dropped, where Android keeps
		/// all three.
		/// </summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add(what);

		public override string ToString() => text;
	}

	public class TextPaint : Graphics.Paint
	{
	}
}

namespace Android.Text.Style
{
	public class ForegroundColorSpan : Java.Lang.Object
	{
		public ForegroundColorSpan(Graphics.Color color)
		{
			ForegroundColor = color;
		}

		public Graphics.Color ForegroundColor { get; }
	}

	public class StyleSpan : Java.Lang.Object
	{
		public StyleSpan(Graphics.TypefaceStyle style)
		{
			Style = style;
		}

		public Graphics.TypefaceStyle Style { get; }
	}
}

namespace Android.Text.Format
{
	// The device's short date and time formats: those of the current culture.
	public class DateFormat : Java.Lang.Object
	{
		public static Java.Text.DateFormat GetDateFormat(Content.Context context) => new Java.Text.DateFormat(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);

		public static Java.Text.DateFormat GetTimeFormat(Content.Context context) => new Java.Text.DateFormat(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
	}
}
