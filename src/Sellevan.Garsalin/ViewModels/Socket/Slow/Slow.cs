/*
 * Root of the slow status readings. Its JSON names link each property to a type in this namespace,
 * and each list holds one entry per item in the matching JSON array.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Socket.Slow
{
    public class Slow
    {
        [JsonProperty("ext_state")]
        public ExtState ExtState { get; set; }

        [JsonProperty("arm_info_slow")]
        public ArmInfo ArmInfoSlow { get; set; }

        [JsonProperty("ali")]
        public Ali Ali { get; set; }

        [JsonProperty("source_selection")]
        public List<Aes3Carrier> SourceSelection { get; set; }

        [JsonProperty("ampli")]
        public List<Temperature> Ampli { get; set; }

        [JsonProperty("output_process")]
        public List<PilotToneDetection> OutputProcess { get; set; }
    }
}
