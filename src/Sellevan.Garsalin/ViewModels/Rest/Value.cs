/*
 * Keyed entry that pairs an id with an optional Data payload and an optional Result; null parts
 * are left out of the JSON.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Rest;

public class Value
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("data" ,NullValueHandling = NullValueHandling.Ignore)]
        public Data? Data { get; set; }

        [JsonProperty("result", NullValueHandling = NullValueHandling.Ignore)]
        public Result? Result { get; set; }
    }
