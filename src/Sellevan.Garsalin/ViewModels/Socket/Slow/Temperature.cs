/*
 * One entry of the ampli array: peak temperatures for channels A and B.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Socket.Slow
{
    public class Temperature
    {
        [JsonProperty("temp_ch_a_peak")]
        public double TempChAPeak { get; set; }

        [JsonProperty("temp_ch_b_peak")]
        public double TempChBPeak { get; set; }
    }
}
