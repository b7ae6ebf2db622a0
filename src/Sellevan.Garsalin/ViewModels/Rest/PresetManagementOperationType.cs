/*
 * Operation codes for preset management; no member has the value 12.
 */
namespace Sellevan.Garsalin.ViewModels.Rest
{
    public enum PresetManagementOperationType
    {
        Action = 11,
        List = 13,
        Response = 14,
    }
}
