using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TMM.Model.Data.MockLocation;
using vtortola.WebSockets;
using vtortola.WebSockets.Rfc6455;

namespace TMM.WebSocketServer
{
    /// <summary>
    /// Position web-socket server on 127.0.0.1:8765 (this device only). Each connected client
    /// receives each position as one PointLocation JSON text message; a closed client is dropped.
    /// </summary>
    internal class WebSocketService
    {
        // Tests running side by side take a free port each.
        internal static int Port = 8765;
        private static readonly object instanceLock = new object();

        public static WebSocketService Instance { get; private set; }

        private readonly WebSocketListener listener;
        private readonly CancellationTokenSource stopping = new CancellationTokenSource();
        private readonly List<ConnectionContext> connections = new List<ConnectionContext>();
        private Task sending = Task.CompletedTask;

        private WebSocketService()
        {
            var options = new WebSocketListenerOptions();
            options.Standards.RegisterRfc6455();
            listener = new WebSocketListener(new IPEndPoint(IPAddress.Loopback, Port), options);
        }

        /// <summary>
        /// Starts the server unless one is running already. Listening starts in the background; if
        /// it fails, the error is logged and the instance is gone again.
        /// </summary>
        public static void StartInstance()
        {
            lock (instanceLock)
            {
                if (Instance != null) return;
                // Created off the caller's (main) thread: the listener ties its work and cancellation
                // to the SynchronizationContext it is created on, and its Stop would wait for them.
                Instance = Task.Run(() => new WebSocketService()).Result;
                Task.Run(Instance.AcceptClients);
            }
        }

        public static void StopInstance()
        {
            Instance?.Stop();
        }

        /// <summary>
        /// Stops listening and closes every client. Instance is null afterwards, so the next
        /// StartInstance starts a new server.
        /// </summary>
        public void Stop()
        {
            lock (instanceLock)
            {
                if (stopping.IsCancellationRequested) return;
                stopping.Cancel();
                if (Instance == this) Instance = null;
            }

            listener.Dispose();
            ConnectionContext[] clients;
            lock (connections)
            {
                clients = connections.ToArray();
            }
            // Not waited for: Stop may run on the main thread, where the closes continue, so
            // waiting here would block them.
            foreach (var context in clients)
            {
                _ = Drop(context);
            }
            LOG.I("WebSocketService stopped");
        }

        /// <summary>
        /// Sends the position to every client. While the previous position is still being
        /// written, this one is skipped, so a slow client neither holds the caller nor queues up
        /// positions.
        /// </summary>
        public void StreamPosition(Position position)
        {
            if (!sending.IsCompleted) return;

            ConnectionContext[] clients;
            lock (connections)
            {
                if (connections.Count == 0) return;
                clients = connections.ToArray();
            }
            var json = JsonConvert.SerializeObject(PointLocation.BuildFromPositionUpdate(position));
            sending = Task.WhenAll(clients.Select(context => Send(context, json)));
        }

        private async Task AcceptClients()
        {
            try
            {
                await listener.StartAsync();
                LOG.I("WebSocketService listening on 127.0.0.1:" + Port);
                while (!stopping.IsCancellationRequested)
                {
                    var socket = await listener.AcceptWebSocketAsync(stopping.Token);
                    if (socket == null) break;

                    var context = new ConnectionContext(socket);
                    lock (connections)
                    {
                        connections.Add(context);
                    }
                    LOG.I("WebSocketService client connected: " + socket.RemoteEndpoint);
                    _ = ReadUntilClosed(context);
                }
            }
            catch (Exception e)
            {
                // Stopping disposes the listener, which ends a pending accept with an exception.
                if (!stopping.IsCancellationRequested)
                {
                    LOG.E("WebSocketService failed", e);
                    Stop();
                }
            }
        }

        /// <summary>
        /// Clients send nothing the service uses, but reading answers their pings and sees their
        /// close. The read ends when the client closes or its context is dropped.
        /// </summary>
        private async Task ReadUntilClosed(ConnectionContext context)
        {
            try
            {
                while (await context.Connection.ReadStringAsync(context.TokenSource.Token) != null) { }
            }
            catch (Exception e)
            {
                if (!context.TokenSource.IsCancellationRequested)
                {
                    LOG.E("WebSocketService read failed", e);
                }
            }
            await Drop(context);
        }

        private async Task Send(ConnectionContext context, string json)
        {
            if (!context.AllowedToStreamPosition())
            {
                await Drop(context);
                return;
            }
            try
            {
                await context.Connection.WriteStringAsync(json, context.TokenSource.Token);
            }
            catch (Exception e)
            {
                LOG.E("WebSocketService send failed", e);
                await Drop(context);
            }
        }

        /// <summary>
        /// Closes the connection with a close frame, which also answers a client's own close, and
        /// ends its read.
        /// </summary>
        private async Task Drop(ConnectionContext context)
        {
            lock (connections)
            {
                if (!connections.Remove(context)) return;
            }
            try
            {
                await context.Connection.CloseAsync();
            }
            catch (Exception e)
            {
                LOG.E("WebSocketService close failed", e);
            }
            context.TokenSource.Cancel();
            context.Connection.Dispose();
            LOG.I("WebSocketService client dropped");
        }
    }
}
