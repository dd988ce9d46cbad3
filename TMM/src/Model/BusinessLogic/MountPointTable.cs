/*
 * Fetches an NTRIP caster's source table over a raw TCP socket and turns the rows starting with
 * MountPointRecord.STR into records. RetrieveMountPointList is the entry point and turns every
 * failure into an empty list. That leaves accountError as the only sign that the credentials were
 * rejected. ReadMountPointListFromServer sends the GET built by BuildRequest and reads until the
 * server closes the connection. It then rejects 401, empty and body-less replies before parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace TMM.Model.BusinessLogic
{
    internal static class MountPointTable
    {
        /// <summary>
        /// Static and shared by all callers: it is cleared after each request is sent and set only
        /// on a 401, so read it right after RetrieveMountPointList returns.
        /// </summary>
        public static string accountError = "";
        const string END_SOURCE_TABLE = "ENDSOURCETABLE";
        const string SOURCE_TABLE = "SOURCETABLE";
        const string BAD_CREDENTIALS = " 401 Unauthorized";

        /// <summary>
        /// Milliseconds for send and receive; a receive that runs into it throws, and
        /// RetrieveMountPointList turns that into an empty list.
        /// </summary>
        const int SOCKET_TIMEOUT = 20000;

        public static List<MountPointRecord> RetrieveMountPointList(string server, int port, string user, string password)
        {
            try
            {
                return ReadMountPointListFromServer(server, port, user, password);
            }
            catch (SocketException)
            {
                LOG.D("MountPointTable SocketException");
                return new List<MountPointRecord>();
            }
            catch (Exception)
            {
                LOG.D("MountPointTable Exception Exception");
                return new List<MountPointRecord>();
            }
        }

        private static List<MountPointRecord> ReadMountPointListFromServer(string server, int port, string user, string password)
        {
            string result = "";
            using (var m_socket = new TcpClient())
            {
                LOG.I("GET " + server + ":" + port.ToString());
                m_socket.SendTimeout = SOCKET_TIMEOUT;
                m_socket.ReceiveTimeout = SOCKET_TIMEOUT;
                // Connect blocks; a refused or unreachable host raises the SocketException caught
                // by the caller.
                m_socket.Connect(server, port);

                // The empty mount point makes the request "GET /", which asks the caster for its
                // source table.
                string request = BuildRequest("", server + ":" + port.ToString(), user, password);
                Byte[] requestAddr = Encoding.UTF8.GetBytes(request);

                using (var m_stream = m_socket.GetStream())
                {
                    int read;
                    m_stream.Write(requestAddr, 0, requestAddr.Length);
                    accountError = string.Empty;
                    Byte[] buffer = new Byte[4096];
                    // Reading ends only when Read returns 0, meaning the server closed the
                    // connection as asked by "Connection: close"; ENDSOURCETABLE does not stop the
                    // loop.
                    read = m_stream.Read(buffer, 0, buffer.Length);
                    var FoundsourceTable = false;
                    while (read > 0)
                    {
                        var bOutput = new Byte[read];
                        Array.Copy(buffer, 0, bOutput, 0, read);
                        // Each chunk is decoded on its own and appended to the text parsed after
                        // the loop.
                        result = result + Encoding.UTF8.GetString(bOutput);
                        if (!FoundsourceTable && result.IndexOf("\r\n\r\n", StringComparison.Ordinal) != -1)
                        {
                            FoundsourceTable = true;
                            // Checked once, when the headers are complete: if SOURCETABLE is missing
                            // the read stops there, but the reply is still checked for 401 below.
                            if (result.IndexOf(SOURCE_TABLE) == -1)
                            {
                                break;
                            }
                        }
                        read = m_stream.Read(buffer, 0, buffer.Length);
                    }
                }
            }

            // The match has to come after index 0 because the status line starts with the
            // protocol, e.g. "HTTP/1.1 401 Unauthorized" matches at 8.
            if (result.IndexOf(BAD_CREDENTIALS) > 0)
            {
                accountError = "Authorization error";
                LOG.D("MountPointTable Authorization error");
                throw new Exception("Authorization error");
            }

            if (string.IsNullOrEmpty(result))
            {
                LOG.E("MountPointTable Null string received RetrieveMountPointList");
                throw new InvalidOperationException(" Null string received RetrieveMountPointList");
            }


            // The first blank line ends the headers; without one the reply cannot be split and is
            // rejected.
            int sourceTableStart = result.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            if (sourceTableStart == -1)
            {
                LOG.D("MountPointTable Source Table Empty - unrecognized format");
                throw new InvalidOperationException("Source Table Empty - unrecognized format");
            }

            int sourceTableEnd = result.IndexOf(END_SOURCE_TABLE, sourceTableStart, StringComparison.Ordinal);
            // start cannot be -1 here, so only the second clause applies: it throws when
            // ENDSOURCETABLE is absent and the header end lies within the last ten characters.
            // Example: length 120 and start 115 throws, while start 40 goes on to parse whatever
            // rows arrived.
            if ((sourceTableStart == -1 && sourceTableEnd == -1) ||
                (sourceTableStart > sourceTableEnd && sourceTableEnd == -1 && sourceTableStart > result.Length - 10 /*-10 to allow for skipping NewLines*/))
            {
                LOG.D("MountPointTable Source Table Empty - not obtained");
                throw new InvalidOperationException(" Source Table Empty - not obtained");
            }

            ////////////////////////////
            /// Parse the source table string into a list of mountpoint records
            ////////////////////////////

            var resultRows = result.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var mountPointTable = new List<MountPointRecord>();
            // Only rows with the record prefix are parsed; header lines and other rows are
            // skipped.
            foreach (var row in resultRows.Where(x => x.StartsWith(MountPointRecord.STR)))
            {
                var record = MountPointRecord.ParseTableString(row);
                if (record != null)
                {
                    // Rows that fail to parse or fail validation are dropped without logging.
                    if (record.IsValid())
                        mountPointTable.Add(record);
                }
            }
            LOG.D("MountPointTable Success Mount table List");
            return mountPointTable;
        }
        
        /// <summary>
        /// Builds an HTTP/1.1 GET with Host, User-Agent, Accept and Connection: close. For example,
        /// user "a" with password "b" adds "Authorization: Basic YTpi".
        /// </summary>
        private static string BuildRequest(string mountpoint, string host, string username, string password)
        {
            string strEncoded = "GET /";
            strEncoded = !string.IsNullOrEmpty(mountpoint) ? strEncoded + mountpoint : strEncoded + "";
            strEncoded = strEncoded + " HTTP/1.1\r\nHost: " + host + "\r\nUser-Agent: NTRIP TMM\r\nAccept: */*\r\nConnection: close\r\n";
            // The Authorization header is added only when both the user name and the password are
            // non-empty; otherwise the request goes out anonymously.
            if (username != null && password != null && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                string encode = username + ":" + password;

                // base64 encode
                strEncoded = strEncoded + "Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(encode), Base64FormattingOptions.None);
                strEncoded += "\r\n";
            }

            // The closing blank line ends the header block; the server waits for it before
            // replying.
            strEncoded += "\r\n";
            return strEncoded;
        }

    }
}
