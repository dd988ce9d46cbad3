// Stand-in for the usage-metering API: records the sessions the app posts and answers 201, as for a recorded session.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servers
{
	static class Usage
	{
		// Every session posted, with the user who posted it.
		internal static readonly List<(string User, JsonObject Session)> Recorded = new List<(string, JsonObject)>();

		// A JSON array of session objects ("TidUuid", "GpsStartTime", "CounterSecondsGood", ...).
		internal static void Sessions(HttpListenerContext context, Match path, string user)
		{
			if (!(JsonNode.Parse(Server.Body(context.Request)) is JsonArray sessions) || sessions.Any(x => !(x is JsonObject)))
			{
				Server.Reply(context, 400, Server.Error("invalid_request", "Expected an array of sessions"));
				return;
			}
			lock (Recorded)
			{
				foreach (var session in sessions)
					Recorded.Add((user, (JsonObject)session.DeepClone()));
			}
			Server.Reply(context, 201);
		}
	}
}
