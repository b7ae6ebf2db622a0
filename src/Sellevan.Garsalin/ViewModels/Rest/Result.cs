/*
 * Outcome returned by the amplifier set calls: 10 for success, 20 for failure.
 */
namespace Sellevan.Garsalin.ViewModels.Rest
{
    public enum Result
    {
        Success = 10,
        Failed = 20
    }
}
