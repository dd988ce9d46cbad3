// Stand-in for the vendor GNSS SDK: the loader of the SDK's native libraries (Brimeto.Ssi.DriverCommon.Core.Android); nothing native is loaded here.
namespace Brimeto.Ssi.DriverCommon.Core.Android
{
	public class NativeDependencyLoader
	{
		public static NativeDependencyLoader Instance { get; } = new NativeDependencyLoader();

		/// <summary>
		/// The folder the app's native libraries are installed in.
		/// </summary>
		public string LibDir { get; set; }
	}
}
