/*
 * Runs the library's REST, WebSocket and discovery clients against the amplifier program that
 * AmplifierStandIn starts, checking each answer that program gives. REST calls go through
 * AmplifierStandIn.Client, with the right credentials unless a test passes others. The socket test
 * reads frames on a background task into a blocking queue and picks payloads from it by predicate.
 * The discovery test sends a raw UDP request and hands the reply to a small subclass that makes
 * Parse callable.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sellevan.Garsalin;
using Sellevan.Garsalin.ViewModels.Rest;
using Sellevan.Garsalin.ViewModels.Socket;
using Xunit;

namespace Garsalin.Tests
{
    /// <summary>
    /// The collection's fixture starts one amplifier process for every class in it, and xUnit runs
    /// a collection's tests one at a time. Values written here therefore stay in that process's
    /// memory for the other tests in the collection.
    /// </summary>
    [Collection("amplifier")]
    public class AmplifierApiTests
    {
        [Fact]
        public async Task Each_kind_of_value_round_trips()
        {
            // Each write is followed by a read of the same parameter. On WRITE the amplifier
            // program converts the sent value to the parameter's stored type, so a read returns it
            // as that type. The types covered are string, float, int, bool and two enums.
            using (var api = AmplifierStandIn.Client())
            {
                Assert.Equal(Result.Success, await api.SetDeviceNameAsync("Stage Left"));
                Assert.Equal("Stage Left", await api.GetDeviceNameAsync());
                Assert.Equal(Result.Success, await api.SetInGainAsync(3, 0.25f));
                Assert.Equal(0.25f, await api.GetInGainAsync(3));
                Assert.Equal(Result.Success, await api.SetGpiVcaAsync(2, 5));
                Assert.Equal(5, await api.GetGpiVcaAsync(2));
                Assert.Equal(Result.Success, await api.SetInMuteAsync(1, true));
                Assert.True(await api.GetInMuteAsync(1));
                Assert.Equal(Result.Success, await api.SetLatencyTypeAsync(LatencyType.UserDefined));
                Assert.Equal(LatencyType.UserDefined, await api.GetLatencyTypeAsync());
                Assert.Equal(Result.Success, await api.SetSpeakersTypeAsync(4, SpeakerType.Column));
                Assert.Equal(SpeakerType.Column, await api.GetSpeakersTypeAsync(4));
                Assert.Equal(Result.Success, await api.SetAmplifierStandByAsync(true));
                Assert.True(await api.GetAmplifierStandByAsync());
                Assert.Equal(Result.Success, await api.SetAmplifierStandByAsync(false));
                Assert.False(await api.GetAmplifierStandByAsync());
                // Read-only values from the test state; the discovery test expects the same ones.
                Assert.Equal("GX 8-1500", await api.GetDeviceConfigHardwareModel());
                Assert.Equal("TEST-0042", await api.GetDeviceConfigHardwareModelSerial());
            }
        }

        [Fact]
        public async Task Credentials_are_checked()
        {
            using (var api = AmplifierStandIn.Client())
            using (var wrong = AmplifierStandIn.Client("garsalin", "wrong"))
            {
                Assert.Equal(HttpStatusCode.OK, (await api.TestConnectionAsync()).StatusCode);
                // The authorization middleware answers 401 before any route runs when the Basic
                // header is missing, is not valid base64, or does not match username:password from
                // the state.
                Assert.Equal(HttpStatusCode.Unauthorized, (await wrong.TestConnectionAsync()).StatusCode);
                // The client is expected to give null for a refused read rather than throw.
                Assert.Null(await wrong.GetDeviceNameAsync());
            }
            // The amplifier program serves a self-signed certificate that it makes at start, so
            // every certificate is accepted. This callback is process-wide.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            var refused = new GarsalinSocketConnection(new WebSocketClientFactory("garsalin", "wrong").CreateClientWebSocket(), AmplifierStandIn.Log);
            // The WebSocket upgrade request goes through the same middleware, so a refused
            // handshake surfaces as a WebSocketException.
            await Assert.ThrowsAsync<WebSocketException>(() => refused.ConnectAsync(new Uri($"wss://{AmplifierStandIn.Host}:4843/socket.io")));
        }

        [Fact]
        public async Task Presets_list_and_play_and_blink_answer()
        {
            using (var api = AmplifierStandIn.Client())
            {
                // The amplifier program lists only the presets whose kind and memory both match
                // the request. The test state has these three, in this order.
                var list = await api.PresetManagementList(new PresetList { Kind = PresetKindEnum.Preset, Memory = PresetMemoryEnum.Flash });
                Assert.Equal(new[] { "Concert", "Speech", "Night" }, list.PresetListResponse.Presets.Select(p => p.Name));
                // A play answers true only when the action code is the play code and some preset
                // has that slot, and it then broadcasts the new current snapshot id. No preset has
                // slot 9, so that play gives false.
                Assert.True(await api.PresetManagementAction(new PresetAction { Action = PresetActionEnum.Play, SlotId = 2, Kind = PresetKindEnum.Preset, Memory = PresetMemoryEnum.Flash }));
                Assert.False(await api.PresetManagementAction(new PresetAction { Action = PresetActionEnum.Play, SlotId = 9, Kind = PresetKindEnum.Preset, Memory = PresetMemoryEnum.Flash }));
                // BLINK and BLINK_OFF are both known device actions, so both answer true.
                Assert.True(await api.Blink(true));
                Assert.True(await api.Blink(false));
            }
        }

        [Fact]
        public async Task An_index_past_its_range_throws()
        {
            using (var api = AmplifierStandIn.Client())
            {
                // These indexes are refused by the client before any request is sent: 8 is past
                // the input and output range, and 7 is past the GPO range.
                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => api.GetInGainAsync(8));
                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => api.SetChannelMuteAsync(0, 8, true));
                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => api.GetGpoGeneralAsync(7));
            }
        }

        [Fact]
        public async Task Socket_hands_on_status_updates_and_value_changes()
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            var payloads = new BlockingCollection<Payload>();
            var cancellation = new CancellationTokenSource();
            // The factory made with no arguments must carry credentials that the middleware
            // accepts, since this connect is expected to succeed.
            var connection = new GarsalinSocketConnection(new WebSocketClientFactory().CreateClientWebSocket(), AmplifierStandIn.Log);
            connection.MessageReceived += (message, payload) => payloads.Add(payload);
            await connection.ConnectAsync(new Uri($"wss://{AmplifierStandIn.Host}:4843/socket.io"));
            // The receive loop runs on its own task, and MessageReceived puts each parsed payload
            // into the queue.
            var receiving = Task.Run(() => connection.ReceiveMessageAsync(cancellation.Token));

            // Takes payloads in arrival order and drops any that don't match, so a later call
            // never sees them. It fails once five seconds pass with nothing new.
            Payload Next(Func<Payload, bool> match)
            {
                while (payloads.TryTake(out var payload, 5000))
                    if (match(payload))
                        return payload;
                throw new TimeoutException();
            }

            // Once a second, each socket client is sent a meters frame and then a slows frame,
            // both taken from the readings in the state file.
            var meters = Next(p => p.Meters != null);
            Assert.Equal(InformationType.StatusUpdate, meters.InformationType);
            Assert.True(meters.Meters.SourceSelection[0].SignalPresenceActive);
            var slows = Next(p => p.Slows != null);
            Assert.Equal(InformationType.StatusUpdate, slows.InformationType);
            Assert.Equal(8, slows.Slows.ExtState.OutputChannels.Count);

            using (var api = AmplifierStandIn.Client())
                Assert.Equal(Result.Success, await api.SetOutputProcessChannelName(5, "Sub"));
            var changed = Next(p => p.InformationType == InformationType.ValueChanged).Values.Single();
            Assert.Equal("/Device/Audio/Presets/Live/OutputProcess/Channels/Channel-5/Name", changed.Id);
            Assert.Equal("Sub", changed.Data.StringValue);

            cancellation.Cancel();
            // Gives the receive loop at most five seconds to end; how it ended is not checked.
            await Task.WhenAny(receiving, Task.Delay(5000));
            connection.Dispose();   // the cancelled receive has aborted the socket: nothing left to close
        }

        class Discovery : AmplifierDiscovery
        {
            /// <summary>
            /// Built with the same two strings that the request below carries.
            /// </summary>
            public Discovery() : base("Test", "SESSION-7", AmplifierStandIn.Log) { }
            public DiscoveredAmplifier Read(string content) => Parse(content);
        }

        [Fact]
        public void Discovery_reads_the_amplifiers_reply()
        {
            using (var udp = new UdpClient())
            {
                udp.Client.ReceiveTimeout = 5000;
                // The amplifier program answers only text that starts "@?" and ends "!". It takes
                // everything after the last 0x1C as the session, e.g. "SESSION-7!", and drops the
                // "!" to get "SESSION-7".
                var request = Encoding.ASCII.GetBytes("@?Test\u001C\u001Ckey\u001CSESSION-7!");
                udp.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, 8004));
                var from = new IPEndPoint(IPAddress.Any, 0);
                // Throws SocketException if no reply comes within the five-second receive timeout.
                var reply = Encoding.ASCII.GetString(udp.Receive(ref from));

                // The reply is "@?D", then model, firmware and serial separated by 0x1C, then
                // 0x1C, the session and "!".
                var amplifier = new Discovery().Read(reply);
                Assert.Equal("GX 8-1500", amplifier.Model);
                Assert.Equal("2.4.1", amplifier.FwVersion);
                Assert.Equal("TEST-0042", amplifier.SerialNumber);
                Assert.EndsWith("\u001CSESSION-7!", reply);
                // Text without the reply's lead is not parsed, even when it holds the right
                // fields, as the second case shows.
                Assert.Null(new Discovery().Read("HTTP/1.1 400 Bad Request"));
                Assert.Null(new Discovery().Read("GX 8-1500\u001C2.4.1\u001CTEST-0042\u001CSESSION-7!"));
            }
        }
    }
}
