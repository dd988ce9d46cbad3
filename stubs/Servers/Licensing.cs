// Stand-in for the licensing API: the licence report always refuses, and billing answers unpaid (no pool, no claim) unless a test pays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Servers
{
	static class Licensing
	{
		class Pool
		{
			public string User;
			public int Id;
			public string Name;
			public int Minutes;
			public string Sku;
			public DateTime ClaimEnds;

			public JsonObject ToJson() => new JsonObject { ["id"] = Id, ["name"] = Name, ["quantity"] = Minutes, ["sku"] = Sku };
		}

		static readonly List<Pool> pools = new List<Pool>();

		internal static void Pay(string user, int poolId, string poolName, int minutes, string sku)
		{
			lock (pools)
				pools.Add(new Pool { User = user, Id = poolId, Name = poolName, Minutes = minutes, Sku = sku });
		}

		internal static void Refund(string user)
		{
			lock (pools)
				pools.RemoveAll(x => x.User == user);
		}

		// No licence is ever granted here.
		internal static void Report(HttpListenerContext context, Match path, string user)
		{
			Server.Reply(context, 403, Server.Error("no_licence", "No licence for " + user));
		}

		// {"CatalystSku": sku}: clearing the override, or a SKU the user paid for, is taken.
		internal static void Preferences(HttpListenerContext context, Match path, string user)
		{
			var sku = JsonNode.Parse(Server.Body(context.Request))?["CatalystSku"]?.GetValue<string>();
			lock (pools)
			{
				if (string.IsNullOrEmpty(sku) || pools.Any(x => x.User == user && x.Sku == sku))
					Server.Reply(context, 204);
				else
					Server.Reply(context, 403, Server.Error("not_subscribed", "No subscription to " + sku));
			}
		}

		// The user's pools; 404 when there are none, as the app expects.
		internal static void Pools(HttpListenerContext context, Match path, string user)
		{
			lock (pools)
			{
				var owned = pools.Where(x => x.User == user).Select(x => (JsonNode)x.ToJson()).ToArray();
				if (owned.Length == 0)
					Server.Reply(context, 404, Server.Error("not_found", "No pay-as-you-go pool"));
				else
					Server.Reply(context, 200, new JsonArray(owned));
			}
		}

		// {"start","end","quantity","reference"}: takes the minutes from the pool; 201 starts a claim, 204 extends a running one.
		// A refusal's "error" is the text the app shows.
		internal static void Consume(HttpListenerContext context, Match path, string user)
		{
			var claim = JsonNode.Parse(Server.Body(context.Request));
			var minutes = claim["quantity"].GetValue<int>();
			var ends = DateTime.Parse(claim["end"].GetValue<string>()).ToUniversalTime();
			lock (pools)
			{
				var pool = pools.FirstOrDefault(x => x.User == user && x.Id == int.Parse(path.Groups[1].Value));
				if (pool == null)
				{
					Server.Reply(context, 403, Server.Error("No pay-as-you-go pool " + path.Groups[1].Value, user));
					return;
				}
				if (minutes <= 0 || minutes > pool.Minutes)
				{
					Server.Reply(context, 400, Server.Error($"Only {pool.Minutes} minutes left in the pool", user));
					return;
				}
				var running = pool.ClaimEnds > DateTime.UtcNow;
				pool.Minutes -= minutes;
				pool.ClaimEnds = ends > pool.ClaimEnds ? ends : pool.ClaimEnds;
				if (running)
					Server.Reply(context, 204);
				else
					Server.Reply(context, 201, pool.ToJson());
			}
		}
	}
}
