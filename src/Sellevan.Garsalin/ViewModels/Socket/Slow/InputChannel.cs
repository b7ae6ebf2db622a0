/*
 * Per-input flag from ext_state.input_channels, bound to pilot_tone_detect.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Socket.Slow
{
    public class InputChannel
    {
        [JsonProperty("pilot_tone_detect")]
        public bool PilotToneDetect { get; set; }
    }
}
