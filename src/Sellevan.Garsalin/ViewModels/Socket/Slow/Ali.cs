/*
 * Mains and power readings from the ali object of a slow status update. Each property binds to the
 * snake_case name in its attribute, and fields absent from a message stay 0.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Socket.Slow
{
    public class Ali
    {
        [JsonProperty("mains_n_phases")]
        public double MainsNPhases { get; set; }

        [JsonProperty("v_mains_peak")]
        public double VMainsPeak { get; set; }

        [JsonProperty("v_mains_rms")]
        public double VMainsRms { get; set; }

        [JsonProperty("i_mains_peak")]
        public double IMainsPeak { get; set; }

        [JsonProperty("i_mains_rms")]
        public double IMainsRms { get; set; }

        [JsonProperty("active_power_peak")]
        public double ActivePowerPeak { get; set; }

        [JsonProperty("temp_trasf_pfc_peak")]
        public double TempTrasfPfcPeak { get; set; }
    }
}
