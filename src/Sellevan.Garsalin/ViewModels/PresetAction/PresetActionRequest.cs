/*
 * JSON shape of one preset action. The action, slot, kind and memory keys are always written,
 * while name, destination memory and second slot are written only when set.
 */
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Rest;

public class PresetAction
{
    [JsonProperty(PropertyName = "action")]
    public PresetActionEnum Action { get; set; }

    [JsonProperty(PropertyName = "slotId")]
    public int SlotId { get; set; }

    [JsonProperty(PropertyName = "kind")]
    public PresetKindEnum Kind { get; set; }

    [JsonProperty(PropertyName = "memory")]
    public PresetMemoryEnum Memory { get; set; }

    /// <summary>
    /// When these three are left null, their keys are omitted from the output rather than sent as
    /// null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "name")]
    public string? Name { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "memory_dest")]
    public PresetMemoryEnum? MemoryDest { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "other_slotId")]
    public int? OtherSlotId { get; set; }
}
