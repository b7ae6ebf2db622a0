/*
 * Holds the three fields that AmplifierDiscovery.Parse takes from a discovery reply, in reply
 * order.
 */
namespace Sellevan.Garsalin
{
    public class DiscoveredAmplifier
    {
        public string Model { get; set; }
        public string FwVersion { get; set; }
        public string SerialNumber { get; set; }
    }
}
