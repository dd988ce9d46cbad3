/*
 * Renders one line of text into a drawable backed by a bitmap. The setters return the builder so
 * calls can be chained, and Build converts the sp size to pixels, measures the text, and sizes the
 * bitmap to the text's width and text size before drawing the text into it.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace TMM.Droid
{
    /// <summary>
    /// Draws one line of text in a colour and a size in sp into a drawable, for example a
    /// picker's title.
    /// </summary>
    public class TextDrawableBuilder
    {
        private readonly Context context;
        private readonly string text;
        private Color color = Color.Rgb(0, 0, 0);
        private int size = 14;

        public TextDrawableBuilder(Context context, string text)
        {
            this.context = context;
            this.text = text;
        }

        public TextDrawableBuilder SetColor(Color color)
        {
            this.color = color;
            return this;
        }

        public TextDrawableBuilder SetSize(int size)
        {
            this.size = size;
            return this;
        }

        public Drawable Build()
        {
            var paint = new Paint
            {
                Color = color,
                AntiAlias = true,
                TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, size, context.Resources.DisplayMetrics)
            };
            var bounds = new Rect();
            paint.GetTextBounds(text, 0, text.Length, bounds);
            // Math.Max keeps the bitmap at least 1×1, because Android rejects zero sizes; empty
            // text measures 0 wide and gets 1.
            var bitmap = Bitmap.CreateBitmap(Math.Max(1, bounds.Width()), Math.Max(1, (int)Math.Ceiling(paint.TextSize)), Bitmap.Config.Argb8888);
            // Bounds are measured from the baseline, so Top is negative. For example, a Top of −20
            // draws the baseline at y = 20, which puts the text's top edge at row 0.
            new Canvas(bitmap).DrawText(text, -bounds.Left, -bounds.Top, paint);
            return new BitmapDrawable(context.Resources, bitmap);
        }
    }
}
