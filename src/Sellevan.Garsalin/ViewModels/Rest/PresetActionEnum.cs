/*
 * Numeric codes for preset actions; values run from 31 and skip 38 to 40.
 */
namespace Sellevan.Garsalin.ViewModels.Rest
{
    public enum PresetActionEnum
    {
        Play = 31,
        Store = 32,
        Delete = 33,
        Copy = 34,
        Lock = 35,
        Unlock = 36,
        Swap = 37,
        PlayReserveGroup = 41
    }
}
