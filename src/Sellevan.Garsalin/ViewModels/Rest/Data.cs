/*
 * Tagged value payload in which type carries the tag and there is one optional value field for
 * each tag in AmplifierTypeCasts, from stringValue to uintValue.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Rest;

    public class Data
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("stringValue" ,NullValueHandling = NullValueHandling.Ignore)]
        public string? StringValue { get; set; }

        [JsonProperty("floatValue" ,NullValueHandling = NullValueHandling.Ignore)]
        public float? FloatValue { get; set; }

        [JsonProperty("intValue", NullValueHandling = NullValueHandling.Ignore)]
        public int? IntValue { get; set; }

        [JsonProperty("boolValue" ,NullValueHandling = NullValueHandling.Ignore)]
        public bool? BoolValue { get; set; }

        /// <summary>
        /// A null array is omitted just like the nullable scalars, so a serialized Data holds only
        /// the value fields that were set.
        /// </summary>
        [JsonProperty("floatArrayValue" ,NullValueHandling = NullValueHandling.Ignore)]
        public float[] FloatArrayValue { get; set; }

        [JsonProperty("uintValue", NullValueHandling = NullValueHandling.Ignore)]
        public uint? UIntValue { get; set; }
    }
