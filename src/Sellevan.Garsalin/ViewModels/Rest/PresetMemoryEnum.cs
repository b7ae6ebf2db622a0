/*
 * Storage codes for presets: Flash is 21, Usb is 22.
 */
namespace Sellevan.Garsalin.ViewModels.Rest
{
    public enum PresetMemoryEnum
    {
        Flash = 21,
        Usb = 22,
    }
}
