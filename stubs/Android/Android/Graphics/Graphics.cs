// Stand-in for Mono.Android: Android.Graphics - colours, paints, paths and bitmaps that keep what is set on them (nothing is drawn).
using System;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color(int argb)
		{
			this.argb = argb;
		}

		public Color(int r, int g, int b) : this(Argb(255, r, g, b).argb)
		{
		}

		public static Color White => new Color(255, 255, 255);

		public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

		public static Color Argb(int alpha, int red, int green, int blue) => new Color((alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | blue & 255);

		public int ToArgb() => argb;
	}

	public enum TypefaceStyle
	{
		Bold = 1,
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			public static Mode SrcOver { get; } = new Mode();
		}
	}

	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }
		public Align TextAlign { get; set; }
		public bool AntiAlias { get; set; }
		public float StrokeWidth { get; set; }
		public float TextSize { get; set; } = 12;
		public Style PaintStyle { get; private set; }

		public void SetStyle(Style style) => PaintStyle = style;

		// No fonts here: a glyph is taken as half as wide as the text size and as tall as it.
		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			bounds.Left = 0;
			bounds.Top = -(int)Math.Ceiling(TextSize);
			bounds.Right = (int)Math.Ceiling((end - start) * TextSize / 2);
			bounds.Bottom = 0;
		}

		public sealed class Align : Java.Lang.Object
		{
			public static Align Center { get; } = new Align();
		}

		public sealed class Style : Java.Lang.Object
		{
			public static Style FillAndStroke { get; } = new Style();
			public static Style Stroke { get; } = new Style();
		}
	}

	public sealed class Rect : Java.Lang.Object
	{
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public int Width() => Right - Left;
	}

	public class RectF : Java.Lang.Object
	{
		public RectF(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public float Left { get; }
		public float Top { get; }
		public float Right { get; }
		public float Bottom { get; }
	}

	public class Path : Java.Lang.Object
	{
		/// <summary>
		/// The path keeps no points here, unlike Android's Path.
		/// </summary>
		public void SetLastPoint(float dx, float dy)
		{
		}

		public void LineTo(float x, float y)
		{
		}
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		internal Bitmap(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; }
		public int Height { get; }

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);

		public sealed class Config : Java.Lang.Object
		{
			public static Config Argb8888 { get; } = new Config();
		}
	}

	public static class BitmapFactory
	{
		/// <summary>
		/// Always a 0 by 0 bitmap, even for an id Android would not find and answer with null.
		/// </summary>
		public static Bitmap DecodeResource(Content.Res.Resources res, int id) => new Bitmap(0, 0);
	}

	public class Canvas : Java.Lang.Object
	{
		public Canvas(Bitmap bitmap)
		{
		}

		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint)
		{
		}

		public void DrawText(string text, float x, float y, Paint paint)
		{
		}
	}
}
