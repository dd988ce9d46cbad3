/*
 * Draws a small white status icon: a digit for the hours inside a thin ring, over which a thick
 * arc grows with the minutes. All sizes are given in density-independent pixels and converted
 * through the resources of OSSpecific_Android.Activity. That activity must be set before
 * CreateBitmap is called, or the conversion fails on a null reference.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using TMM;

namespace OBVIBEX
{
    internal static class NotificationDrawer
    {
        private static readonly float _wDip = 24f;
        private static readonly float _hDip = 24f;
        private static readonly float _offSet = 1f;
        private static readonly float _textStrokeWidth = 0.75f;
        private static readonly float _textSize = 15f;

        public static Bitmap CreateBitmap(int hours, int minutes)
        {
            // The converted size is truncated to whole pixels. For example, 24 dip at a density of
            // 1.5 gives 36 px.
            int w = (int)PxFromDIP(_wDip);
            int h = (int)PxFromDIP(_hDip);
            Bitmap bi = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
            Canvas c = new Canvas(bi);

            Paint paint = new Paint();
            paint.Color = Color.White;
            paint.AntiAlias = true;

            paint.SetStyle(Paint.Style.Stroke);
            float strokeWidth = 2;
            // The background ring is a quarter of the arc width, so 0.5 dip.
            paint.StrokeWidth = PxFromDIP(strokeWidth / 4);

            RectF rect = new RectF(
                PxFromDIP(_offSet),
                PxFromDIP(_offSet),
                w - PxFromDIP(_offSet),
                h - PxFromDIP(_offSet)
                );

            // backcircle is filled in progress
            c.DrawArc(rect, 0, 360, false, paint);

            paint.Color = Color.White;
            paint.AntiAlias = true;

            paint.SetStyle(Paint.Style.Stroke);
            paint.StrokeWidth = PxFromDIP(strokeWidth);

            // Android angles start at 3 o'clock and run clockwise, and the sweep reduces to 6 ×
            // minutes. For minutes = 15, the arc starts at 180 (9 o'clock) and sweeps 90 to the
            // top. For minutes = 0 nothing is drawn, and for 60 the full circle is drawn.
            c.DrawArc(
                rect,
                (60 - minutes) * 6 - 90,
                360 - (60 - minutes) * 6,
                false,
                paint
                );

            // hour
            paint.Color = Color.White;
            paint.AntiAlias = true;

            paint.TextSize = PxFromDIP(_textSize);
            paint.TextAlign = Paint.Align.Center;
            paint.StrokeWidth = PxFromDIP(_textStrokeWidth);
            paint.SetStyle(Paint.Style.FillAndStroke);

            // Only the last digit of the hours fits, so 12 hours shows as "2h". The baseline sits
            // at two thirds of the height, centred horizontally.
            c.DrawText(string.Format("{0}h", hours % 10), w * 0.5f, h/ 1.5f, paint);

            return bi;
        }

        private static float PxFromDIP(float dip)
        {
            Resources r = OSSpecific_Android.Activity.Resources;
            return TypedValue.ApplyDimension(ComplexUnitType.Dip,
                                                    dip,
                                                    r.DisplayMetrics);
        }
    }
}
