/*
 * Links position output to a WebSocket streaming service. SocketServerPositionProcessor forwards
 * each position to WebSocketService.Instance and stops the service on cleanup, doing nothing while
 * no instance exists. ConnectionContext pairs one client socket with its own cancellation source.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using vtortola.WebSockets;

namespace TMM.WebSocketServer
{
    internal class ConnectionContext
    {
        public WebSocket Connection;
        public CancellationTokenSource TokenSource { get; private set; }
        private bool streamPosition = true;

        public ConnectionContext(WebSocket conn)
        {
            Connection = conn;
            TokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// When the socket has disconnected, this cancels the token so any work waiting on it
        /// stops, and returns false. Otherwise it returns streamPosition, which starts true.
        /// </summary>
        public bool AllowedToStreamPosition()
        {
            if (!Connection.IsConnected)
            {
                TokenSource.Cancel();
                return false;
            }

            return streamPosition;
        }
    }

    internal class SocketServerPositionProcessor : IPositionProcessor
    {
        internal SocketServerPositionProcessor() { }

        public string AppID()
        {
            return String.Empty;
        }

        public void ProcessPosition(Position pos)
        {
            WebSocketService.Instance?.StreamPosition(pos);
        }

        public void Cleanup()
        {
            WebSocketService.Instance?.Stop();
        }
    }
}
