// Stand-in for OxyPlot.Xamarin.Forms: the Android renderer's Init, the one member the app calls.
namespace OxyPlot.Xamarin.Forms.Platform.Android
{
	public static class PlotViewRenderer
	{
		public static void Init()
		{
		}
	}
}
