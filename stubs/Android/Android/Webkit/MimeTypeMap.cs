// Stand-in for Mono.Android: Android.Webkit.MimeTypeMap - MIME types of common file extensions (without the dot).
using System.Collections.Generic;

namespace Android.Webkit
{
	public class MimeTypeMap : Java.Lang.Object
	{
		/// <summary>
		/// Only these few extensions are known, so others give null even where Android has a type.
		/// </summary>
		static readonly Dictionary<string, string> types = new Dictionary<string, string>
		{
			{ "txt", "text/plain" }, { "html", "text/html" }, { "htm", "text/html" }, { "csv", "text/comma-separated-values" }, { "xml", "text/xml" },
			{ "pdf", "application/pdf" }, { "zip", "application/zip" }, { "json", "application/json" }, { "apk", "application/vnd.android.package-archive" },
			{ "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" },
		};

		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

		public string GetMimeTypeFromExtension(string extension) => extension != null && types.TryGetValue(extension, out var type) ? type : null;
	}
}
