// Stand-in for Mono.Android: Java.IO - files on the device's storage.
using System.IO;
using System.Linq;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string pathname)
		{
			AbsolutePath = Path.GetFullPath(pathname);
		}

		public string AbsolutePath { get; }

		public string Name => Path.GetFileName(AbsolutePath);

		public File[] ListFiles() => Directory.Exists(AbsolutePath) ? Directory.EnumerateFileSystemEntries(AbsolutePath).Select(p => new File(p)).ToArray() : null;

		public bool Delete()
		{
			// A directory gives false here, while Java's delete also removes an empty directory.
			if (!System.IO.File.Exists(AbsolutePath))
				return false;
			System.IO.File.Delete(AbsolutePath);
			return true;
		}
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message)
		{
		}
	}
}
