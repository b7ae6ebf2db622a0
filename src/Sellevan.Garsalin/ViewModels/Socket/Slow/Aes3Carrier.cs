/*
 * Maps the aes3_carrier field; Slow.SourceSelection holds a list of these.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Socket.Slow
{
    public class Aes3Carrier
    {
        [JsonProperty("aes3_carrier")]
        public int Aes3CarrierProperty { get; set; }
    }
}
