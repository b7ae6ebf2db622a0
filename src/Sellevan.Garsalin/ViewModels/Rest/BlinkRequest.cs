/*
 * Request carrying a type string, and response carrying a boolean result, for a blink call.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Rest;

public class BlinkRequest
{
    [JsonProperty(PropertyName = "type")]
    public string Type { get; set; }
}

public class BlinkResponse
{
    [JsonProperty(PropertyName = "result")]
    public bool Result { get; set; }
}
