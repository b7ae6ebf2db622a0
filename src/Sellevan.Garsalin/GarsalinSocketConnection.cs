/*
 * Reads text messages from a websocket and turns each one into a Payload for subscribers.
 * ConnectAsync opens the socket. ReceiveMessageAsync then loops while the socket is open: it
 * assembles frames into one message with ReadUntilEom, decodes it as UTF-8, and deserializes it
 * with WebSocketRequestSerializer. It then raises MessageReceived with both the raw text and the
 * payload. Dispose sends a normal closure on an open or half-closed socket before disposing it.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sellevan.Garsalin.ViewModels.Socket;
using Serilog.Core;
using Payload = Sellevan.Garsalin.ViewModels.Socket.Payload;

namespace Sellevan.Garsalin
{
    public class GarsalinSocketConnection : IDisposable
    {
        readonly IClientWebSocket _clientWebSocket;
        readonly WebSocketRequestSerializer _requestSerializer;
        readonly Logger _log;

        /// <summary>
        /// Both dependencies are required; the serializer shares the same logger.
        /// </summary>
        public GarsalinSocketConnection(IClientWebSocket clientWebSocket, Logger log)
        {
            _clientWebSocket = clientWebSocket ?? throw new ArgumentNullException(nameof(clientWebSocket));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _requestSerializer = new WebSocketRequestSerializer(log);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public delegate void SocketMessageHandler(string message, Payload payload);

        /// <summary>
        /// Raised on the receiving loop for every message, including ones the serializer could not
        /// parse, in which case payload is null.
        /// </summary>
        public event SocketMessageHandler MessageReceived;

        public async Task ConnectAsync(Uri uri, CancellationToken cancellationToken = default(CancellationToken))
        {
            _log.Information("Connecting websocket");
            await _clientWebSocket.ConnectAsync(uri, cancellationToken);
            _log.Information("Connected websocket. State: {0}", _clientWebSocket.State);
        }

        /// <summary>
        /// Returns when the socket leaves the Open state or when cancellation is seen at the top of
        /// a pass. Other errors inside a pass are logged and the loop continues.
        /// </summary>
        public virtual async Task ReceiveMessageAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            while (_clientWebSocket.State == WebSocketState.Open)
            {
                try
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _log.Information("Cancellation has been requested.");
                        break;
                    }

                    // Blocks the calling thread for 50 ms before each read, pacing the loop.
                    Thread.Sleep(50);

                    byte[] bytes = await ReadUntilEom(cancellationToken);

                    var message = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                    var payload = _requestSerializer.Deserialize(message);

                    MessageReceived?.Invoke(message, payload);
                }
                catch (OperationCanceledException e)
                {
                    // A cancelled read lands here. The next pass then breaks on the cancelled
                    // token, unless the socket has already left the Open state.
                    _log.Information(e.Message);
                }
                catch (ObjectDisposedException e)
                {
                    // A socket disposed during a read is logged at information level; the loop
                    // then ends once State is no longer Open.
                    _log.Information(e.Message);
                }
                catch (Exception e)
                {
                    _log.Error(e, "Exception on ReceiveMessageAsync.");
                }
            }
        }

        /// <summary>
        /// Collects all frames of one message into a single array, copying result.Count bytes from
        /// the reused 1024-byte buffer after each read. For example, a 2500-byte message may arrive
        /// as reads of 1024, 1024 and 452 bytes, giving one 2500-byte array.
        /// </summary>
        async Task<byte[]> ReadUntilEom(CancellationToken cancellationToken)
        {
            var buffer = new ArraySegment<byte>(new byte[1024]);

            // 8300 is only the starting capacity; the list grows for larger messages.
            var allBytes = new List<byte>(8300);
            WebSocketReceiveResult result;
            
            do
            {
                result = await _clientWebSocket.ReceiveAsync(buffer, cancellationToken);

                for (int i = 0; i < result.Count; i++)
                {
                    // Copies from index 0 of the backing array, which matches because the segment
                    // covers the whole array from offset 0.
                    allBytes.Add(buffer.Array[i]);
                }
                
                if (result.EndOfMessage)
                {
                    break;
                }

            } while (!result.EndOfMessage);

            return allBytes.ToArray();
        }

        /// <summary>
        /// Waits synchronously for the close handshake, so Dispose does not return until the close
        /// finishes or fails. States other than Open and CloseReceived skip the close and only
        /// dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _log.Information("Websocket disposing.");
                if (_clientWebSocket?.State == WebSocketState.Open || _clientWebSocket?.State == WebSocketState.CloseReceived)
                    _clientWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Disposed",
                            CancellationToken.None)
                        .Wait();
                _clientWebSocket?.Dispose();
            }
        }
    }
}
