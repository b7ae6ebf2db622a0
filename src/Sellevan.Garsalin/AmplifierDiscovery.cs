/*
 * Finds an amplifier on the local network by broadcasting one UDP request from each IPv4 address
 * on the machine's Ethernet interfaces, then taking the first reply. StartDiscovery fills the
 * request template with ApplicationName and SessionIdentifier. It binds one UdpClient per local
 * address into the shared _udpClients list, then sends and waits on each client in turn. The first
 * reply goes to Parse and is raised through AmplifierFound, and the loop then stops. A
 * lock-guarded IsRunning flag makes a second call return at once while a run is in progress. The
 * finally block disposes and clears the clients, so each run starts with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using Serilog;
using Serilog.Core;

namespace Sellevan.Garsalin
{
    public class AmplifierDiscovery : IDisposable
    {
        readonly Logger _log;
        public bool IsRunning { get; private set; } = false;

        /// <summary>
        /// Slot {0} takes ApplicationName and slot {1} takes SessionIdentifier. Fields are
        /// separated by the 0x1C control character, the same separator Parse splits replies on.
        /// </summary>
        const string DiscoveryTemplate = "@?{0}\u001C\u001C-----BEGIN PUBLIC KEY-----\nMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQC+FWqPd1LGfQn6dGbWRh//pUZm\nLNAr1phxnToHHW75hXrMWSgA+vrGwR8SELrdgaqL2Gjyboen5BP7dFndF04hnIO3\nDMdUSum4adSoZikzJe0w+o9Cm4p153K9WkJTJ7fPdcmb8wWMLUvI4/6Yjdazz1sy\n1S9mRjS4SksSTTz0tQIDAQAB\n-----END PUBLIC KEY-----\u001C{1}!";
        const int DiscoveryPort = 8004;

        /// <summary>
        /// Filled and emptied within each StartDiscovery run; Dispose releases anything left in it.
        /// </summary>
        readonly IList<UdpClient> _udpClients;
        /// <summary>
        /// Guards only the check-and-set of IsRunning at the start of StartDiscovery.
        /// </summary>
        readonly Object _lock = new object();
        
        public delegate void AmplifierHandler(string ipAddress, DiscoveredAmplifier amplifier);
        public event AmplifierHandler AmplifierFound;

        /// <summary>
        /// A null name or identifier is replaced by placeholder text, and that text then goes into
        /// every broadcast request.
        /// </summary>
        public AmplifierDiscovery(string applicationName, string sessionIdentifier, Logger log)
        {
            ApplicationName = applicationName ?? "APPLICATION NAME";
            SessionIdentifier = sessionIdentifier ?? "SESSION IDENTIFIER";
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _udpClients = new List<UdpClient>();
        }

        public string ApplicationName { get; set; }

        public string SessionIdentifier { get; set; }

        public void StartDiscovery()
        {
            _log.Information($"Starting the discovery...");
            // The test and the set sit in one lock, so two concurrent callers cannot both see
            // IsRunning as false and both start.
            lock (_lock)
            {
                if (IsRunning)
                {
                    _log.Information($"Discovery already running...");
                    return;
                }
                IsRunning = true;
            }

            try
            {
                byte[] request = Encoding.ASCII.GetBytes(string.Format(DiscoveryTemplate, ApplicationName, SessionIdentifier));

                // Only Ethernet-type interfaces that support IPv4 are kept, and only their IPv4
                // unicast addresses. An adapter holding one IPv4 and one IPv6 address therefore
                // yields one client.
                var localAddresses = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(a => a.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    .Where(a => a.Supports(NetworkInterfaceComponent.IPv4))
                    .SelectMany(x => x.GetIPProperties().UnicastAddresses)
                    .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork);

                foreach (var localAddress in localAddresses)
                {
                    // Port 0 lets the OS choose a free local port. Binding to a specific address
                    // makes the broadcast leave through that interface.
                    IPEndPoint localEp = new IPEndPoint(localAddress.Address, 0);

                    UdpClient udpClient = new UdpClient { EnableBroadcast = true };
                    udpClient.Client.Bind(localEp);
                    // Receive on this client blocks for up to 10 seconds, then throws a
                    // SocketException with TimedOut that the inner catch handles.
                    udpClient.Client.ReceiveTimeout = 10000;
                    udpClient.EnableBroadcast = true;
                    _udpClients.Add(udpClient);
                }

                // Clients are tried one after another, not in parallel: with three local addresses
                // and no replies, the call blocks for about 30 seconds.
                foreach (UdpClient udpClient in _udpClients)
                {
                    try
                    {
                        _log.Information($"Establishing connection from: {udpClient.Client.LocalEndPoint}");
                        IPEndPoint ipEndPoint = null;

                        udpClient.Client.SendTo(request, SocketFlags.None, new IPEndPoint(IPAddress.Broadcast, DiscoveryPort));

                        // Receive fills ipEndPoint with the sender's address, which becomes the
                        // ipAddress passed to handlers.
                        var bytes = udpClient.Receive(ref ipEndPoint);

                        var content = Encoding.ASCII.GetString(bytes);
                        _log.Information($"Received length: {bytes.Length}");
                        _log.Information("Received content: " + content);
                        _log.Information($"Received from: {ipEndPoint}");

                        // Parse returns null for a malformed reply, and the event is still raised
                        // with that null amplifier.
                        var amplifier = Parse(content);
                        AmplifierFound?.Invoke(ipEndPoint.Address.ToString(), amplifier);

                        _log.Information("Exiting the discovery");
                        // The first client that gets any reply ends the search, so the remaining
                        // clients never send.
                        break;
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
                    {
                        // A timeout only moves on to the next local address. Any other socket
                        // error skips this catch, reaches the outer one and ends the run.
                        _log.Error(e, "Timeout occurred");
                    }
                }
                
            }
            catch (Exception e)
            {
                // Any other failure, such as a bind error or a non-timeout socket error, is logged
                // and swallowed, so callers never see an exception.
                _log.Error(e, string.Empty);
            }
            finally
            {
                foreach (UdpClient udpClient in _udpClients)
                {
                    udpClient?.Dispose();
                }
                _udpClients.Clear();
                IsRunning = false;
            }
        }

        /// <summary>
        /// A reply must start with "@?D" and end with "!". Its remaining text is split on 0x1C into
        /// model, firmware version and serial number, in that order. Fewer than three fields make
        /// the indexing throw, which is caught, logged and returned as null; extra fields are
        /// ignored.
        /// </summary>
        protected DiscoveredAmplifier Parse(string content)
        {
            if (string.IsNullOrEmpty(content))
                return null;

            if (!content.StartsWith("@?D") || !content.EndsWith("!"))
                return null;

            try
            {
                // Drops the three-character prefix checked above, so the first split field is the
                // model.
                content = content.Remove(0, 3);
                var rawContents = content.Split('\u001C');

                var amplifier = new DiscoveredAmplifier
                {
                    Model = rawContents[0],
                    FwVersion = rawContents[1],
                    SerialNumber = rawContents[2]
                };

                return amplifier;
            }
            catch (Exception e)
            {
                _log.Error(e, e.Message);
            }

            return null;
        }

        /// <summary>
        /// Releases any clients still held; after a completed StartDiscovery the list is already
        /// empty.
        /// </summary>
        public void Dispose()
        {
            foreach (var udpClient in _udpClients)
            {
                udpClient?.Dispose();
            }
        }
    }
}
