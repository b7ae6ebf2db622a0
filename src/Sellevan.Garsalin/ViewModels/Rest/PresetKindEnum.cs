/*
 * Codes for the two preset kinds: Preset is 31, Speaker is 32.
 */
namespace Sellevan.Garsalin.ViewModels.Rest
{
    public enum PresetKindEnum
    {
        Preset = 31,
        Speaker = 32,
    }
}
