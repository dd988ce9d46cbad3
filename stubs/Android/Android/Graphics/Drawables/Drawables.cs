// Stand-in for Mono.Android: Android.Graphics.Drawables - drawables that keep their layers, paint and colour filter.
using Android.Graphics.Drawables.Shapes;
using Android.Views;

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		public Color? ColorFilter { get; private set; }

		/// <summary>
		/// The mode is dropped; only the colour is kept.
		/// </summary>
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;

		public void ClearColorFilter() => ColorFilter = null;
	}

	public class ShapeDrawable : Drawable
	{
		public ShapeDrawable()
		{
		}

		public ShapeDrawable(Shape s)
		{
			Shape = s;
		}

		public Shape Shape { get; }

		public Paint Paint { get; } = new Paint();

		/// <summary>
		/// Padding is not kept here.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom)
		{
		}
	}

	public class LayerDrawable : Drawable
	{
		public LayerDrawable(Drawable[] layers)
		{
			Layers = layers;
		}

		public Drawable[] Layers { get; }

		/// <summary>
		/// Insets are not kept here, unlike Android.
		/// </summary>
		public void SetLayerInset(int index, int l, int t, int r, int b)
		{
		}
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Content.Res.Resources res, Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }

		public GravityFlags Gravity { get; set; }
	}

	public sealed class Icon : Java.Lang.Object
	{
		public Bitmap Bitmap { get; private set; }

		public static Icon CreateWithBitmap(Bitmap bits) => new Icon { Bitmap = bits };
	}
}

namespace Android.Graphics.Drawables.Shapes
{
	public abstract class Shape : Java.Lang.Object
	{
	}

	public class PathShape : Shape
	{
		public PathShape(Path path, float stdWidth, float stdHeight)
		{
		}
	}
}
