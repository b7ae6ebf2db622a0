/*
 * Device state from the ext_state object, plus one entry per input channel and per output channel
 * in the two lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Socket.Slow
{
    public class ExtState
    {
        /// <summary>
        /// These state fields bind as int, unlike the bool per-channel flags, so the values are
        /// kept as numbers from the message.
        /// </summary>
        [JsonProperty("fan")]
        public int Fan { get; set; }

        [JsonProperty("power_supply")]
        public int PowerSupply { get; set; }

        [JsonProperty("mains")]
        public int Mains { get; set; }

        [JsonProperty("standby")]
        public int Standby { get; set; }

        [JsonProperty("generic_hw_fault")]
        public int GenericHwFault { get; set; }

        [JsonProperty("moderate_over_temperature")]
        public int ModerateOverTemperature { get; set; }

        [JsonProperty("high_over_temperature")]
        public int HighOverTemperature { get; set; }

        [JsonProperty("input_channels")]
        public List<InputChannel> InputChannels { get; set; }

        [JsonProperty("output_channels")]
        public List<OutputChannel> OutputChannels { get; set; }
    }
}
