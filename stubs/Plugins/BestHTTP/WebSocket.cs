// Stand-in for BestHTTP's WebSocket (namespace BestHTTP.WebSocket), as the game's scripts use it,
// over System.Net.WebSockets.ClientWebSocket, routed like the engine's WWW (ProxyRouting, the
// http_proxy setting). OnOpen, OnMessage (text messages) and OnError run on the main thread, on a
// later frame. A Send while the socket is not open is dropped (with a warning); after Close no
// event is raised.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PluginStubs;
using UnityEngine;
using UnityEngine.Networking;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    public class WebSocket
    {
        readonly Uri uri;
        readonly string origin;
        readonly string protocol;
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly object sendLock = new object();
        Task sendTail = Task.CompletedTask;
        volatile bool closed;

        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketErrorDelegate OnError;

        /// <param name="origin">Sent as the Origin header.</param>
        /// <param name="protocol">Comma-separated sub-protocols, sent as Sec-WebSocket-Protocol.</param>
        public WebSocket(Uri uri, string origin, string protocol)
        {
            this.uri = uri;
            this.origin = origin;
            this.protocol = protocol;
        }

        public bool IsOpen { get { return !closed && socket.State == WebSocketState.Open; } }

        public void Open()
        {
            MainThread.EnsureRunner();
            Task.Run(Run);
        }

        public void Send(string message)
        {
            if (!IsOpen)
            {
                Debug.LogWarning("WebSocket: not open, message dropped: " + message);
                return;
            }
            byte[] data = Encoding.UTF8.GetBytes(message);
            lock (sendLock)
                sendTail = SendAfter(sendTail, data);
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            Task.Run(async () =>
            {
                try
                {
                    if (socket.State == WebSocketState.Open)
                    {
                        using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Bye!", timeout.Token).ConfigureAwait(false);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    cancel.Cancel();
                    socket.Dispose();
                }
            });
        }

        async Task SendAfter(Task previous, byte[] data)
        {
            try { await previous.ConfigureAwait(false); } catch (Exception) { }
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, cancel.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Raise(e);
            }
        }

        async Task Run()
        {
            try
            {
                var (target, host) = ProxyRouting.Rewrite(uri);
                socket.Options.Proxy = null;   // the route is chosen here, not by the system proxy
                if (host != null) socket.Options.SetRequestHeader("Host", host);
                if (!string.IsNullOrEmpty(origin)) socket.Options.SetRequestHeader("Origin", origin);
                if (!string.IsNullOrEmpty(protocol)) socket.Options.SetRequestHeader("Sec-WebSocket-Protocol", protocol);
                await socket.ConnectAsync(target, cancel.Token).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Raise(e);
                return;
            }
            MainThread.Post(() =>
            {
                if (!closed && OnOpen != null) OnOpen(this);
            });

            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (!closed)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token).ConfigureAwait(false);
                    // A close from the server ends this loop and raises no event. BestHTTP reports
                    // that through its OnClosed callback, which this stub does not have.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket.State == WebSocketState.CloseReceived)
                            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    // Binary messages are read in full and then dropped, because this stub has no
                    // OnBinary member to pass them to. BestHTTP hands them to OnBinary.
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        string text = Encoding.UTF8.GetString(message.GetBuffer(), 0, (int)message.Length);
                        MainThread.Post(() =>
                        {
                            if (!closed && OnMessage != null) OnMessage(this, text);
                        });
                    }
                    message.SetLength(0);
                }
            }
            catch (Exception e)
            {
                Raise(e);
            }
        }

        void Raise(Exception e)
        {
            if (closed) return;
            MainThread.Post(() =>
            {
                if (!closed && OnError != null) OnError(this, e);
            });
        }
    }
}
