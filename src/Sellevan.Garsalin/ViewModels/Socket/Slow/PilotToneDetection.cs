/*
 * One entry of output_process in a slow update, holding the two RMS readings its attributes name.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Socket.Slow
{
    public class PilotToneDetection
    {
        [JsonProperty("pilot_tone_detection_rms")]
        public double PilotToneDetectionRms { get; set; }

        [JsonProperty("pilot_tone_detection_impedence_rms")]
        public double PilotToneDetectionImpedenceRms { get; set; }
    }
}
