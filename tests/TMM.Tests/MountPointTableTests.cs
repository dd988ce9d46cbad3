/*
 * Runs MountPointTable.RetrieveMountPointList against a one-shot loopback server that returns a
 * scripted NTRIP reply. The tests check which source-table rows become records, and the request
 * line and headers that were sent. They also check when the static accountError is set. Fetch
 * returns both the parsed records and the raw request, so a test can assert on either side.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TMM.Model.BusinessLogic;
using Xunit;

namespace TMM.Tests
{
	[Collection("App")]
	public class MountPointTableTests
	{
		// Answers one request on a loopback port with the reply, its first firstPart characters sent apart; returns the
		// records listed and the request sent.
		static (MountPointRecord[] Records, string Request) Fetch(string reply, string user, string password, int firstPart = 0)
		{
			// Port 0 lets the system pick a free port; it is read back from LocalEndpoint when the
			// client call is made.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var caster = Task.Run(() =>
			{
				using var client = listener.AcceptTcpClient();
				var stream = client.GetStream();
				var buffer = new byte[4096];
				var request = "";
				// Reads until the blank line that ends the request headers, so the whole request
				// is captured before the reply is sent.
				while (!request.EndsWith("\r\n\r\n"))
					request += Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
				// With firstPart 0 this write is empty and there is no pause. Otherwise the 200 ms
				// gap makes the client's first read hold only part of the reply.
				stream.Write(Encoding.UTF8.GetBytes(reply[..firstPart]));
				if (firstPart > 0)
					Thread.Sleep(200);
				stream.Write(Encoding.UTF8.GetBytes(reply[firstPart..]));
				return request;
			});
			var records = MountPointTable.RetrieveMountPointList("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, user, password).ToArray();
			listener.Stop();
			// Result waits for the server task and rethrows any failure it had.
			return (records, caster.Result);
		}

		// More than one 4096-byte read: the rows after the first chunk are read too, also when the first read holds only
		// the start of the status line.
		[Theory]
		[InlineData(0)]
		[InlineData(6)]
		public void SourceTableGivesItsValidStationRows(int firstPart)
		{
			// Each generated row is about 100 bytes, so 60 of them push the reply to some 6000
			// bytes, beyond one 4096-byte read.
			var generated = Enumerable.Range(0, 60).Select(i => $"GEN{i:00}").ToArray();
			var reply = "SOURCETABLE 200 OK\r\nServer: NTRIP Caster 2.0.45/2.0\r\nContent-Type: text/plain\r\n\r\n" +
				"CAS;caster.example.org;2101;Example;EX;0;DEU;50.00;8.00;0.0.0.0;0;http://caster.example.org\r\n" +
				"NET;EUREF;EUREF;B;N;http://www.epncb.oma.be;none;info@example.org;none\r\n" +
				"STR;FFMJ00DEU0;Frankfurt;RTCM 3.3;1006(10),1077(1),1087(1),1097(1),1127(1),1230(10);2;GPS+GLO+GAL+BDS;EUREF;DEU;50.09;8.66;0;0;NTRIP caster;none;B;N;5200;\r\n" +
				"STR;WTZR00DEU0;Wettzell;RTCM 3.2;1006(10),1077(1),1087(1);2;GPS+GLO;EUREF;DEU;49.14;12.88;0;0;NTRIP caster;none;B;N;4800;\r\n" +
				"STR;SHORT;Short;RTCM 3.2;1004(1);2;GPS\r\n" +
				"STR;;Unnamed;RTCM 3.2;1004(1);2;GPS;EUREF;DEU;52.00;13.00;0;0;NTRIP caster;none;B;N;2400;\r\n" +
				string.Concat(generated.Select(name => $"STR;{name};Generated;RTCM 3.2;1004(1),1012(1);2;GPS+GLO;NET;DEU;50.00;10.00;0;0;sNTRIP;none;B;N;2400;\r\n")) +
				"ENDSOURCETABLE\r\n";

			var (records, request) = Fetch(reply, "user", "pass", firstPart);

			// The CAS and NET lines, the STR row with too few fields and the row with an empty
			// name give no record. The remaining rows keep their order.
			Assert.Equal(new[] { "FFMJ00DEU0", "WTZR00DEU0" }.Concat(generated), records.Select(r => r.MountPointName));
			// A record enumerates the mount point name, the format and the navigation systems.
			Assert.Equal(new[] { "FFMJ00DEU0", "RTCM 3.3", "GPS+GLO+GAL+BDS" }, records[0].ToArray());
			Assert.StartsWith("GET / HTTP/1.1\r\nHost: 127.0.0.1:", request);
			Assert.Contains("\r\nAuthorization: Basic dXNlcjpwYXNz\r\n", request);
			Assert.Equal("", MountPointTable.accountError);
		}

		[Theory]
		[InlineData("HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"/\"\r\n\r\n", "Authorization error")]
		[InlineData("SOURCETABLE 200 OK\r\nSTR;WTZR00DEU0;Wettzell;RTCM 3.2;1006(10);2;GPS;EUREF;DEU;49.14;12.88;0;0;NTRIP caster;none;B;N;4800;\r\nENDSOURCETABLE\r\n", "")]
		[InlineData("", "")]
		public void FailedRequestGivesAnEmptyListAndOnlyA401SetsTheAccountError(string reply, string accountError)
		{
			// With an empty password no Authorization header is sent and no records come back,
			// even for a valid table.
			var (records, request) = Fetch(reply, "user", "");

			Assert.Empty(records);
			// Only the 401 reply sets the error; the valid table and the empty reply leave it
			// empty.
			Assert.Equal(accountError, MountPointTable.accountError);
			Assert.DoesNotContain("Authorization", request);
		}
	}
}
