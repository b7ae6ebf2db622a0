using Sellevan.Garsalin.ViewModels.Rest;
using System.Threading.Tasks;

namespace Sellevan.Garsalin.Abstractions
{
    /// <summary>
    /// The second ushort in the channel calls, named gain or mute, selects a matrix point alongside
    /// the channel; it is not the level. The level or state is always the last parameter, value.
    /// Input calls take one index instead. Every getter can yield null, and every setter yields
    /// Success, Failed or null, so a missing answer is a third case beside Failed.
    /// </summary>
    public interface IAmplifierMatrixApi
    {
        /// <summary>
        /// Gets the state of the advanced matrix.
        /// </summary>
        /// <returns></returns>
        Task<bool?> GetAdvancedMatrixAsync();

        /// <summary>
        /// Sets the state of the advanced matrix.
        /// </summary>
        /// <param name="matrix">The state.</param>
        /// <returns></returns>
        Task<Result?> SetAdvancedMatrixAsync(bool matrix);

        /// <summary>
        /// Gets the advanced matrix input gain value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        Task<float?> GetInGainAsync(ushort index);

        /// <summary>
        /// Sets the advanced matrix input gain value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetInGainAsync(ushort index, float value);

        /// <summary>
        /// Gets the advanced matrix input mute value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        Task<bool?> GetInMuteAsync(ushort index);

        /// <summary>
        /// Sets the advanced matrix input mute value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetInMuteAsync(ushort index, bool value);

        /// <summary>
        /// Gets the advanced matrix gain value.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="gain">The gain.</param>
        /// <returns></returns>
        Task<float?> GetChannelGainAsync(ushort channel, ushort gain);

        /// <summary>
        /// Sets the advanced matrix gain value.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="gain">The gain.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetChannelGainAsync(ushort channel, ushort gain, float value);

        /// <summary>
        /// Gets the advanced matrix mute value.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="mute">The mute.</param>
        /// <returns></returns>
        Task<bool?> GetChannelMuteAsync(ushort channel, ushort mute);

        /// <summary>
        /// Sets the advanced matrix mute value.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="mute">The mute.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetChannelMuteAsync(ushort channel, ushort mute, bool value);
    }
}
