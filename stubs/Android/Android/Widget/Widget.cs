// Stand-in for Mono.Android: Android.Widget - text views, switches and toasts (shown toasts are kept in Android.Host.Phone.Toasts).
using Android.Content;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		public TextView(Context context) : base(context)
		{
		}

		public string Text { get; set; }
		public GravityFlags Gravity { get; set; }
		public TextPaint Paint { get; } = new TextPaint();

		public void SetTextSize(ComplexUnitType unit, float size) => Paint.TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public class Switch : TextView
	{
		public Switch(Context context) : base(context)
		{
		}

		public bool Checked { get; set; }
		public Drawable TrackDrawable { get; } = new ShapeDrawable();
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	// A text toast has no custom view on current Android, so View is null.
	public class Toast : Java.Lang.Object
	{
		string text;

		public ToastLength Duration { get; set; }
		public View View => null;

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text, Duration = duration };

		public void SetText(string s) => text = s;

		public void Show() => Phone.Add(Phone.Toasts, text);
	}
}
