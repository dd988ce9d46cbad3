// Stand-in for Mono.Android: Android.Views - views that keep their settings, and touches and clicks a host can deliver.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags
	{
		Right = 5,
		Center = 17,
	}

	public enum MotionEventActions
	{
		Down = 0,
		Move = 2,
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		readonly List<(float X, float Y)> history = new List<(float, float)>();
		float x, y;

		public MotionEventActions Action { get; private set; }
		public long EventTime { get; private set; }
		/// <summary>
		/// One pointer only, and GetX and GetY ignore the index, where Android throws for an index
		/// out of range.
		/// </summary>
		public int PointerCount => 1;
		public int HistorySize => history.Count;

		/// <summary>
		/// The down time and meta state are dropped, unlike Android, which keeps both on the event.
		/// </summary>
		public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
			new MotionEvent { EventTime = eventTime, Action = action, x = x, y = y };

		// The current position becomes history, as for a move with several samples.
		public void AddBatch(long eventTime, float x, float y, float pressure, float size, int metaState)
		{
			history.Add((this.x, this.y));
			EventTime = eventTime;
			this.x = x;
			this.y = y;
		}

		public float GetX(int pointerIndex) => x;
		public float GetY(int pointerIndex) => y;
		public float GetHistoricalX(int pointerIndex, int pos) => history[pos].X;
		public float GetHistoricalY(int pointerIndex, int pos) => history[pos].Y;
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }
		public Resources Resources => Context.Resources;
		public Drawable Background { get; set; }
		public bool Focusable { get; set; } = true;
		public bool FocusableInTouchMode { get; set; } = true;
		public int Id { get; set; }

		public event EventHandler<TouchEventArgs> Touch;
		public event EventHandler Click;

		public View FindViewById(int id) => Id == id ? this : null;

		// A host delivers the person's touches and clicks.
		public bool DispatchTouchEvent(MotionEvent e)
		{
			var args = new TouchEventArgs(true, e);
			Touch?.Invoke(this, args);
			return Touch != null && args.Handled;
		}

		public bool PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			return Click != null;
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }
			public MotionEvent Event { get; }
		}
	}

	public abstract class ViewGroup : View
	{
		protected ViewGroup(Context context) : base(context)
		{
		}
	}
}
