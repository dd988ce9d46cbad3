// Stand-in for Mono.Android: Android.Content.Res - the display metrics, system strings and the app's assets folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Host;
using Android.Util;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		static readonly Dictionary<int, string> strings = new Dictionary<int, string> { { Android.Resource.String.Cancel, "Cancel" } };

		public static Resources System { get; } = new Resources();

		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

		/// <summary>
		/// Always 0, which Android gives only for names it lacks.
		/// </summary>
		public int GetIdentifier(string name, string defType, string defPackage) => 0;

		/// <summary>
		/// Unknown ids throw KeyNotFoundException, not Android's Resources.NotFoundException.
		/// </summary>
		public string GetString(int id) => strings[id];
	}

	// The app's assets are the files of Phone.AssetsDir.
	public sealed class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Instance = new AssetManager();

		public Stream Open(string fileName)
		{
			if (Phone.AssetsDir == null)
				throw new FileNotFoundException(fileName);
			return File.OpenRead(Path.Combine(Phone.AssetsDir, fileName));
		}

		public string[] List(string path)
		{
			var dir = Phone.AssetsDir == null ? null : Path.Combine(Phone.AssetsDir, path);
			if (dir == null || !Directory.Exists(dir))
				return new string[0];
			return Directory.EnumerateFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray();
		}
	}
}
