// Stand-in for BestHTTP.WebSocket: a WebSocket on System.Net.WebSockets.ClientWebSocket, events raised on the engine loop's thread.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    public class WebSocket
    {
        public Uri Uri { get; private set; }
        public bool StartPingThread { get; set; }
        public int PingFrequency { get; set; }

        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketBinaryDelegate OnBinary;
        public OnWebSocketClosedDelegate OnClosed;
        public OnWebSocketErrorDelegate OnError;

        private ClientWebSocket socket;
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private int closedRaised;

        public WebSocket(Uri uri)
        {
            Uri = uri;
            PingFrequency = 1000;
        }

        public bool IsOpen
        {
            get { return socket != null && socket.State == WebSocketState.Open; }
        }

        public void Open()
        {
            closedRaised = 0;
            socket = new ClientWebSocket();
            if (StartPingThread && PingFrequency > 0)
            {
                // Unlike BestHTTP, which runs its own thread to send pings, this stub only sets
                // ClientWebSocket's keep-alive interval to PingFrequency.
                socket.Options.KeepAliveInterval = TimeSpan.FromMilliseconds(PingFrequency);
            }
            // The connect counts as a request in flight, so the loop does not run ahead of the handshake.
            EngineLoop.BeginRequest();
            Task.Run(Connect);
        }

        private async Task Connect()
        {
            bool connected = false;
            try
            {
                await socket.ConnectAsync(Uri, cancel.Token).ConfigureAwait(false);
                connected = true;
                EngineLoop.Post(() => { if (OnOpen != null) OnOpen(this); });
            }
            catch (Exception e)
            {
                RaiseError(e);
            }
            finally
            {
                EngineLoop.EndRequest();
            }
            if (connected) await Receive().ConfigureAwait(false);
        }

        private async Task Receive()
        {
            byte[] buffer = new byte[16 * 1024];
            MemoryStream message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseSent)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel.Token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket.State == WebSocketState.CloseReceived)
                        {
                            await socket.CloseOutputAsync(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure, result.CloseStatusDescription, CancellationToken.None).ConfigureAwait(false);
                        }
                        RaiseClosed((UInt16)(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure), result.CloseStatusDescription ?? string.Empty);
                        return;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    byte[] data = message.ToArray();
                    message.SetLength(0);
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        string text = Encoding.UTF8.GetString(data);
                        EngineLoop.Post(() => { if (OnMessage != null) OnMessage(this, text); });
                    }
                    else
                    {
                        EngineLoop.Post(() => { if (OnBinary != null) OnBinary(this, data); });
                    }
                }
            }
            catch (Exception e)
            {
                if (!cancel.IsCancellationRequested) RaiseError(e);
            }
        }

        public void Send(string message)
        {
            if (!IsOpen) return;
            byte[] data = Encoding.UTF8.GetBytes(message);
            Task.Run(async () =>
            {
                await sendLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, cancel.Token).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    RaiseError(e);
                }
                finally
                {
                    sendLock.Release();
                }
            });
        }

        public void Close(UInt16 code, string message)
        {
            if (!IsOpen) return;
            // ClientWebSocket accepts only the registered and private ranges; other codes go out as a normal close.
            WebSocketCloseStatus status = (code >= 1000 && code <= 1011 && code != 1004 && code != 1005 && code != 1006) || (code >= 3000 && code <= 4999)
                ? (WebSocketCloseStatus)code : WebSocketCloseStatus.NormalClosure;
            ClientWebSocket s = socket;
            Task.Run(async () =>
            {
                try
                {
                    using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                    {
                        await s.CloseOutputAsync(status, message, timeout.Token).ConfigureAwait(false);
                    }
                }
                catch (Exception)
                {
                }
                // The receive loop reports the server's answer; report ours if it never comes.
                await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                // The closed event carries the code the caller gave, even when a normal close went
                // out in its place because ClientWebSocket would not take that code. BestHTTP
                // sends the caller's code as given.
                RaiseClosed(code, message);
                cancel.Cancel();
            });
        }

        private void RaiseClosed(UInt16 code, string message)
        {
            if (Interlocked.Exchange(ref closedRaised, 1) != 0) return;
            EngineLoop.Post(() => { if (OnClosed != null) OnClosed(this, code, message); });
        }

        private void RaiseError(Exception e)
        {
            if (Interlocked.Exchange(ref closedRaised, 1) != 0) return;
            EngineLoop.Post(() => { if (OnError != null) OnError(this, e); });
        }
    }
}
