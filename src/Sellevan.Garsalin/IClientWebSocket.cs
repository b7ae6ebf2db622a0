/*
 * Declares connect, receive, close and state members shaped like ClientWebSocket's, plus
 * GetUnderlyingClient, which exposes a ClientWebSocket itself; implementations are disposable
 * through IDisposable.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Sellevan.Garsalin
{
    public interface IClientWebSocket : IDisposable
    {
        ClientWebSocket GetUnderlyingClient { get; }
        WebSocketState State { get; }
        Task ConnectAsync(Uri uri, CancellationToken cancellationToken);
        Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken);
        Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken);
    }
}
