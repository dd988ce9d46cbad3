// Stand-in for Mono.Android: Android.Util - display metrics, unit conversion and the log.
using System.Diagnostics;

namespace Android.Util
{
	public enum ComplexUnitType
	{
		Dip = 1,
		Sp = 2,
		Pt = 3,
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public const int DensityDefault = 160;
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 2160;
		public float Density { get; set; } = 2.75f;
		public float ScaledDensity { get; set; } = 2.75f;
		public float Xdpi { get; set; } = 440;
		public float Ydpi { get; set; } = 440;
	}

	public class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			switch (unit)
			{
				case ComplexUnitType.Dip: return value * metrics.Density;
				case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
				case ComplexUnitType.Pt: return value * metrics.Xdpi / 72;
				default: return value;
			}
		}
	}

	// The device log; a host sees it through a System.Diagnostics.Trace listener.
	public static class Log
	{
		static int Write(string level, string tag, string msg)
		{
			Trace.WriteLine(level + "/" + tag + ": " + msg);
			// Always 0, where Android returns the number of bytes written.
			return 0;
		}

		public static int Debug(string tag, string msg) => Write("D", tag, msg);

		public static int Info(string tag, string msg) => Write("I", tag, msg);

		public static int Error(string tag, string msg) => Write("E", tag, msg);
	}
}
