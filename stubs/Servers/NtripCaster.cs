// Stand-in for an NTRIP caster: its source table, and to a client logged in to a mount point, the station's RTCM 3 message 1005 once a second.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
	public sealed class NtripCaster : IDisposable
	{
		// The one account the caster knows.
		public const string User = "demo";
		public const string Password = "demo";

		// The mount points: a name, an RTCM station id, the station's country and position (latitude, longitude in degrees).
		static readonly (string Name, int Station, string Country, double Latitude, double Longitude)[] mountPoints =
		{
			("DEMO_WAW", 1, "POL", 52.2297, 21.0122),
			("DEMO_MUC", 2, "DEU", 48.1372, 11.5756),
		};

		readonly TcpListener listener;

		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

		public NtripCaster(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Task.Run(Listen);
		}

		public void Dispose()
		{
			listener.Stop();
		}

		async Task Listen()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() =>
				{
					using (client)
					{
						try
						{
							Serve(client.GetStream());
						}
						catch (IOException)
						{
							// The client went away.
						}
					}
				});
			}
		}

		// "GET /MOUNT HTTP/1.x" with an optional "Authorization: Basic": a known mount point needs the account, a wrong
		// account is refused with 401, and any other request gets the source table.
		static void Serve(NetworkStream stream)
		{
			var request = "";
			var buffer = new byte[1024];
			while (!request.Contains("\r\n\r\n") && request.Length < 8192)
			{
				var read = stream.Read(buffer, 0, buffer.Length);
				if (read == 0)
					return;
				request += Encoding.ASCII.GetString(buffer, 0, read);
			}
			var lines = request.Split("\r\n");
			var target = (lines[0].Split(' ').Skip(1).FirstOrDefault() ?? "/").TrimStart('/');
			var authorization = lines.FirstOrDefault(x => x.StartsWith("Authorization: Basic ", StringComparison.OrdinalIgnoreCase))?.Substring(21).Trim();
			var known = authorization != null && Encoding.UTF8.GetString(Convert.FromBase64String(authorization)) == User + ":" + Password;
			var mountPoint = mountPoints.FirstOrDefault(x => x.Name == target);

			if (!known && (authorization != null || mountPoint.Name != null))
			{
				Write(stream, $"HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"/{target}\"\r\nConnection: close\r\n\r\n");
				return;
			}
			if (mountPoint.Name == null)
			{
				var table = string.Concat(mountPoints.Select(x => FormattableString.Invariant(
					$"STR;{x.Name};{x.Name};RTCM 3.2;1005(1);0;GPS;DEMO;{x.Country};{x.Latitude:0.00};{x.Longitude:0.00};0;0;TMM Servers;none;B;N;200;\r\n")));
				Write(stream, $"SOURCETABLE 200 OK\r\nServer: NTRIP TMM Servers\r\nContent-Type: text/plain\r\nContent-Length: {table.Length + 16}\r\n\r\n{table}ENDSOURCETABLE\r\n");
				return;
			}
			Write(stream, "ICY 200 OK\r\n\r\n");
			var frame = StationFrame(mountPoint.Station, mountPoint.Latitude, mountPoint.Longitude);
			while (true)
			{
				stream.Write(frame, 0, frame.Length);
				Thread.Sleep(1000);
			}
		}

		static void Write(NetworkStream stream, string text)
		{
			var bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		// An RTCM 3 frame (0xD3, 10-bit length, payload, CRC-24Q) of message 1005: the station's id and its WGS84
		// earth-centred position in 0.1 mm, GPS only.
		static byte[] StationFrame(int station, double latitude, double longitude)
		{
			const double a = 6378137, f = 1 / 298.257223563, e2 = f * (2 - f);
			double lat = latitude * Math.PI / 180, lon = longitude * Math.PI / 180;
			var n = a / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
			var frame = new byte[3 + 19 + 3];
			var at = 24;
			void Put(long value, int bits)
			{
				for (var i = bits - 1; i >= 0; i--, at++)
					if (((value >> i) & 1) != 0)
						frame[at / 8] |= (byte)(0x80 >> (at % 8));
			}
			Put(1005, 12);
			Put(station, 12);
			Put(0, 6);
			Put(0b1000, 4);
			Put((long)Math.Round(n * Math.Cos(lat) * Math.Cos(lon) * 1e4), 38);
			Put(0, 2);
			Put((long)Math.Round(n * Math.Cos(lat) * Math.Sin(lon) * 1e4), 38);
			Put(0, 2);
			Put((long)Math.Round(n * (1 - e2) * Math.Sin(lat) * 1e4), 38);
			frame[0] = 0xD3;
			frame[2] = 19;
			var crc = 0;
			for (var i = 0; i < 22; i++)
			{
				crc ^= frame[i] << 16;
				for (var bit = 0; bit < 8; bit++)
				{
					crc <<= 1;
					if ((crc & 0x1000000) != 0)
						crc ^= 0x1864CFB;
				}
			}
			frame[22] = (byte)(crc >> 16);
			frame[23] = (byte)(crc >> 8);
			frame[24] = (byte)crc;
			return frame;
		}
	}
}
