/*
 * Latency compensation modes exchanged by the latency-type get and set calls.
 */
namespace Sellevan.Garsalin.ViewModels.Rest
{
    public enum LatencyType
    {
        Disabled = 0,
        KStyle = 1,
        UserDefined = 2
    }
}
