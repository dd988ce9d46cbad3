// Stand-in for the app's remote servers: one HTTP server on 127.0.0.1 that routes each call by its path, and the NTRIP caster beside it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
	public sealed class Server : IDisposable
	{
		public const int HttpPort = 8085;
		public const int CasterPort = 2101;

		// The routes, by method and path; the paths are those of the app's server URLs, with any host in front of them.
		// Routes marked signed-in answer 401 unless the call carries a live access token, and get the user's name.
		static readonly (string Method, Regex Path, bool SignedIn, Action<HttpListenerContext, Match, string> Handle)[] routes =
		{
			("POST", new Regex("^/token$"), false, Identity.Token),
			("GET", new Regex("^/eula$"), false, (context, path, user) => Files.Serve(context, "Legal", "eula.html")),
			("GET", new Regex("^/legal/([^/]+)$"), false, (context, path, user) => Files.Serve(context, "Legal", path.Groups[1].Value + ".html")),
			("GET", new Regex("^/rx/da2/([^/]+)$"), false, (context, path, user) => Files.Serve(context, "Firmware", path.Groups[1].Value)),
			("GET", new Regex("/coordinatesystems/geodataFiles$"), true, Files.Geodata),
			("GET", new Regex("/coordinatesystems/geodataFiles/size$"), true, Files.GeodataSize),
			("GET", new Regex("/catalyst-licensing[^/]*/1.0/subscriptions$"), true, Licensing.Report),
			("PUT", new Regex("/catalyst-licensing[^/]*/1.0/preferences$"), true, Licensing.Preferences),
			("GET", new Regex("/catalyst-licensing[^/]*/1.0/catalyst-payg-pools$"), true, Licensing.Pools),
			("POST", new Regex("/catalyst-licensing[^/]*/1.0/catalyst-payg-pools/([0-9]+)/consume$"), true, Licensing.Consume),
			("POST", new Regex("/catalyst-usage[^/]*/1.0/sessions$"), true, Usage.Sessions),
		};

		readonly HttpListener listener = new HttpListener();
		readonly NtripCaster caster;

		// The base URL the app's TMM_SERVER_URL setting takes, e.g. http://127.0.0.1:8085.
		public string Url { get; }

		public int NtripPort => caster.Port;

		Server(int httpPort, int casterPort)
		{
			Url = "http://127.0.0.1:" + (httpPort == 0 ? FreePort() : httpPort);
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			caster = new NtripCaster(casterPort);
			Task.Run(Listen);
		}

		// Starts the servers on loopback; port 0 takes a free port.
		public static Server Start(int httpPort = HttpPort, int casterPort = CasterPort)
		{
			return new Server(httpPort, casterPort);
		}

		// For tests only: the user pays for a pay-as-you-go pool of so many minutes; nothing else ever pays.
		public static void PayForTest(string userName, int poolId, string poolName, int minutes, string sku)
		{
			Licensing.Pay(userName, poolId, poolName, minutes, sku);
		}

		// For tests only: takes back what the test paid for the user.
		public static void RefundForTest(string userName)
		{
			Licensing.Refund(userName);
		}

		public static void Main(string[] args)
		{
			using (var server = Start(args.Length > 0 ? int.Parse(args[0]) : HttpPort, args.Length > 1 ? int.Parse(args[1]) : CasterPort))
			{
				Console.WriteLine($"Servers at {server.Url}, NTRIP caster at 127.0.0.1:{server.NtripPort}; Ctrl+C stops them.");
				Thread.Sleep(Timeout.Infinite);
			}
		}

		public void Dispose()
		{
			listener.Close();
			caster.Dispose();
		}

		internal static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		async Task Listen()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception) when (!listener.IsListening)
				{
					return;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		static void Handle(HttpListenerContext context)
		{
			try
			{
				var path = context.Request.Url.AbsolutePath;
				foreach (var route in routes)
				{
					var match = route.Path.Match(path);
					if (!match.Success || route.Method != context.Request.HttpMethod)
						continue;
					var user = route.SignedIn ? Identity.UserOf(context.Request) : null;
					if (route.SignedIn && user == null)
						Reply(context, 401, Error("invalid_token", "No live access token"));
					else
						route.Handle(context, match, user);
					return;
				}
				Reply(context, 404, Error("not_found", path));
			}
			catch (Exception ex)
			{
				Reply(context, 500, Error("server_error", ex.Message));
			}
		}

		internal static string Body(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				return reader.ReadToEnd();
		}

		internal static JsonObject Error(string error, string description)
		{
			return new JsonObject { ["error"] = error, ["error_description"] = description };
		}

		internal static void Reply(HttpListenerContext context, int status, JsonNode json = null)
		{
			Reply(context, status, json == null ? new byte[0] : Encoding.UTF8.GetBytes(json.ToJsonString()), "application/json");
		}

		internal static void Reply(HttpListenerContext context, int status, byte[] body, string contentType)
		{
			context.Response.StatusCode = status;
			if (body.Length > 0)
			{
				context.Response.ContentType = contentType;
				context.Response.ContentLength64 = body.Length;
				context.Response.OutputStream.Write(body, 0, body.Length);
			}
			context.Response.Close();
		}
	}
}
