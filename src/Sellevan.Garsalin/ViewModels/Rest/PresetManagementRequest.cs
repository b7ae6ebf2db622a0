/*
 * Request envelope for preset management: an operation type fixed through the constructor, plus an
 * optional list query and an optional preset action, each omitted from the JSON when null.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Rest;

public class PresetManagement
{
    public PresetManagement(PresetManagementOperationType operationType)
    {
        Type = operationType;
    }

    [JsonProperty(PropertyName = "type")]
    public PresetManagementOperationType Type { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "presetList")]
    public PresetList? PresetList { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "presetAction")]
    public PresetAction? PresetAction { get; set; }
}

/// <summary>
/// Selects which presets to list, by kind and by memory.
/// </summary>
public class PresetList
{
    [JsonProperty(PropertyName = "kind")]
    public PresetKindEnum Kind { get; set; }

    [JsonProperty(PropertyName = "memory")]
    public PresetMemoryEnum Memory { get; set; }
}
