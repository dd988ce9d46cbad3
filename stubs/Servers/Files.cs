// Stand-in for the file servers: legal documents, DA2 firmware and geoid grid files, each from its folder beside the program.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servers
{
	static class Files
	{
		// The file, or 404; 304 when it has not changed since the request's If-Modified-Since.
		internal static void Serve(HttpListenerContext context, string folder, string name)
		{
			var path = Path.Combine(AppContext.BaseDirectory, folder, Path.GetFileName(name));
			if (name != Path.GetFileName(name) || !File.Exists(path))
			{
				Server.Reply(context, 404, Server.Error("not_found", name));
				return;
			}
			var modified = File.GetLastWriteTimeUtc(path);
			modified = modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond));
			var since = context.Request.Headers["If-Modified-Since"];
			if (since != null && DateTime.TryParse(since, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var sinceUtc) && modified <= sinceUtc)
			{
				Server.Reply(context, 304);
				return;
			}
			context.Response.Headers["Last-Modified"] = modified.ToString("R");
			var type = Path.GetExtension(name) == ".html" ? "text/html" : Path.GetExtension(name) == ".txt" ? "text/plain" : "application/octet-stream";
			Server.Reply(context, 200, File.ReadAllBytes(path), type);
		}

		// ?filename=NAME serves that grid file; without it, the list of grid files with their sizes.
		internal static void Geodata(HttpListenerContext context, Match path, string user)
		{
			var name = context.Request.QueryString["filename"];
			if (name != null)
			{
				Serve(context, "GeoData", name);
				return;
			}
			var files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "GeoData"), "*.ggf")
				.Select(x => (JsonNode)new JsonObject { ["filename"] = Path.GetFileName(x), ["size"] = new FileInfo(x).Length });
			Server.Reply(context, 200, new JsonArray(files.ToArray()));
		}

		// ?filename=NAME: the grid file's size in bytes, as plain text.
		internal static void GeodataSize(HttpListenerContext context, Match path, string user)
		{
			var name = Path.GetFileName(context.Request.QueryString["filename"] ?? "");
			var file = new FileInfo(Path.Combine(AppContext.BaseDirectory, "GeoData", name));
			if (name == "" || !file.Exists)
				Server.Reply(context, 404, Server.Error("not_found", name));
			else
				Server.Reply(context, 200, Encoding.ASCII.GetBytes(file.Length + "\n"), "text/plain");
		}
	}
}
