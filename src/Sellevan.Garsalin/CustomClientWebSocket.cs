/*
 * Adapts a ClientWebSocket to IClientWebSocket by forwarding each call to the wrapped instance.
 * This lets callers such as GarsalinSocketConnection depend on the interface rather than the
 * concrete socket.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Sellevan.Garsalin
{
    public class CustomClientWebSocket : IClientWebSocket
    {
        public CustomClientWebSocket(ClientWebSocket webSocket)
        {
            // A null socket is rejected here, so every forwarding member can use
            // GetUnderlyingClient without a check.
            GetUnderlyingClient = webSocket ?? throw new ArgumentNullException(nameof(webSocket));
        }

        /// <summary>
        /// Disposing the wrapper disposes the wrapped socket, so the wrapper owns it.
        /// </summary>
        public void Dispose()
        {
            GetUnderlyingClient.Dispose();
        }

        public ClientWebSocket GetUnderlyingClient { get; }
        /// <summary>
        /// Read through on every access rather than cached.
        /// </summary>
        public WebSocketState State => GetUnderlyingClient.State;

        public Task ConnectAsync(Uri uri, CancellationToken cancellationToken)
        {
            return GetUnderlyingClient.ConnectAsync(uri, cancellationToken);
        }

        public Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
        {
            return GetUnderlyingClient.ReceiveAsync(buffer, cancellationToken);
        }

        public Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription,
            CancellationToken cancellationToken)
        {
            return GetUnderlyingClient.CloseAsync(closeStatus, statusDescription, cancellationToken);
        }
    }
}
