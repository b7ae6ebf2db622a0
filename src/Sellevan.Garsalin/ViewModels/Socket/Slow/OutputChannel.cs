/*
 * Per-output flags from ext_state.output_channels, one instance per list entry. Each property maps
 * a snake_case JSON flag to a bool, so a flag absent from a message leaves its property false.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Socket.Slow
{
    public class OutputChannel
    {
        [JsonProperty("pilot_tone_voltage")]
        public bool PilotToneVoltage { get; set; }

        [JsonProperty("load_monitor")]
        public bool LoadMonitor { get; set; }

        [JsonProperty("load_detect")]
        public bool LoadDetect { get; set; }

        [JsonProperty("protection")]
        public bool Protection { get; set; }

        [JsonProperty("protection_thermal_limiting")]
        public bool ProtectionThermalLimiting { get; set; }

        [JsonProperty("protection_unrecoverable")]
        public bool ProtectionUnrecoverable { get; set; }

        [JsonProperty("generic_load_alarm")]
        public bool GenericLoadAlarm { get; set; }
    }
}
