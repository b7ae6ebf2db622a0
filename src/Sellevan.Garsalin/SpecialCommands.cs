/*
 * Codes for two special commands, each tagged by EnumInfo with two message names.
 */
namespace Sellevan.Garsalin
{
    public enum SpecialCommands
    {
        [EnumInfo("presetManagement", "presetManagementResponse")]
        PresetManagement = 50,
        [EnumInfo("deviceManagement", "deviceManagementResponse")]
        DeviceManagement = 90
    }
}
