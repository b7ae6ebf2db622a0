/*
 * Response envelope paired with PresetManagement, carrying an operation type plus nullable list
 * and action results.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Rest;

public class PresetManagementResponse
{
    [JsonProperty(PropertyName = "type")]
    public PresetManagementOperationType Type { get; set; }

    /// <summary>
    /// These two lack NullValueHandling.Ignore, so a null payload is written as an explicit JSON
    /// null, unlike the matching fields of the request envelope.
    /// </summary>
    [JsonProperty(PropertyName = "presetListResponse")]
    public PresetListResponse? PresetListResponse { get; set; }

    [JsonProperty(PropertyName = "presetActionResponse")]
    public PresetActionResponse? PresetActionResponse { get; set; }
}

public class PresetListResponse
{
    [JsonProperty(PropertyName = "presets")]
    public IList<Preset> Presets { get; set; }
}

public class PresetActionResponse
{
    [JsonProperty(PropertyName = "result")]
    public bool Result { get; set; }
}

/// <summary>
/// One listed preset entry. Keys missing from the input leave defaults: slot 0, a null name and
/// unlocked.
/// </summary>
public class Preset
{
    [JsonProperty(PropertyName = "slot")]
    public int Slot { get; set; }

    [JsonProperty(PropertyName = "name")]
    public string Name { get; set; }

    [JsonProperty(PropertyName = "kind")]
    public PresetKindEnum Kind { get; set; }

    [JsonProperty(PropertyName = "memory")]
    public PresetMemoryEnum Memory { get; set; }

    [JsonProperty(PropertyName = "locked")]
    public bool Locked { get; set; }
}
