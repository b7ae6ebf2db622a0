using System.Threading.Tasks;
using Sellevan.Garsalin.ViewModels.Rest;

namespace Sellevan.Garsalin.Abstractions
{
    /// <summary>
    /// Each setting is a Get/Set pair. Getters return nullable values, so callers must handle null
    /// as well as false or zero. Setters return Result?, giving three outcomes: Success, Failed or
    /// null; default(Result) is 0, which matches neither member. Index parameters are ushort, so
    /// they can't be negative and run from 0 to 65535; these signatures don't say whether numbering
    /// starts at 0 or 1. GPI and GPO values are plain int, and no range is enforced here.
    /// GetGpiStandbyAsync and SetGpiStandbyAsync take no index, unlike the mute and VCA calls.
    /// Latency type and latency value are separate calls, and no single call sets both. A change to
    /// both means two awaited calls, each returning its own Result?. The same applies to generator
    /// enable and gain.
    /// </summary>
    public interface IAmplifierApiGeneralConfiguration
    {
        /// <summary>
        /// Gets the name of the amplifier.
        /// </summary>
        /// <returns></returns>
        Task<string> GetDeviceNameAsync();

        /// <summary>
        /// Sets the name of the amplifier.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        Task<Result?> SetDeviceNameAsync(string name);

        /// <summary>
        /// Gets the amplifier stand by state.
        /// </summary>
        /// <returns></returns>
        Task<bool?> GetAmplifierStandByAsync();

        /// <summary>
        /// Sets the amplifier stand by state.
        /// </summary>
        /// <param name="standBy">True to standBy, false for not.</param>
        /// <returns></returns>
        Task<Result?> SetAmplifierStandByAsync(bool standBy);

        /// <summary>
        /// Gets the amplifier digital in control volume value.
        /// </summary>
        /// <param name="vcaNumber">The vca number (GPI).</param>
        /// <returns></returns>
        Task<int?> GetGpiVcaAsync(ushort vcaNumber);

        /// <summary>
        /// Sets the amplifier digital in control volume value.
        /// </summary>
        /// <param name="vcaNumber">The vca number (GPI).</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetGpiVcaAsync(ushort vcaNumber, int value);

        /// <summary>
        /// Gets the amplifier digital in mute value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        Task<int?> GetGpiMuteAsync(ushort index);

        /// <summary>
        /// Sets the amplifier digital in mute value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetGpiMuteAsync(ushort index, int value);

        /// <summary>
        /// Gets the amplifier digital in standby value.
        /// </summary>
        /// <returns></returns>
        Task<int?> GetGpiStandbyAsync();

        /// <summary>
        /// Sets the amplifier digital in standby value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetGpiStandbyAsync(int value);

        /// <summary>
        /// Gets the amplifier digital out stats value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        Task<int?> GetGpoGeneralAsync(ushort index);

        /// <summary>
        /// Sets the amplifier digital out stats value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetGpoGeneralAsync(ushort index, int value);

        /// <summary>
        /// Gets the amplifier digital out action value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        Task<int?> GetGpoTypeAsync(ushort index);

        /// <summary>
        /// Sets the amplifier digital out action value.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetGpoTypeAsync(ushort index, int value);

        /// <summary>
        /// Gets the amplifier latency compensation type.
        /// </summary>
        /// <returns></returns>
        Task<LatencyType?> GetLatencyTypeAsync();

        /// <summary>
        /// Sets the amplifier latency compensation type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetLatencyTypeAsync(LatencyType value);

        /// <summary>
        /// Gets the amplifier latency compensation value.
        /// </summary>
        /// <returns></returns>
        Task<float?> GetLatencyValueAsync();

        /// <summary>
        /// Sets the amplifier latency compensation value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetLatencyValueAsync(float value);

        /// <summary>
        /// Gets the amplifier generator enable.
        /// </summary>
        /// <returns></returns>
        Task<bool?> GetSignalGeneratorEnableAsync();

        /// <summary>
        /// Sets the amplifier generator enable.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetSignalGeneratorEnableAsync(bool value);

        /// <summary>
        /// Gets the amplifier generator gain.
        /// </summary>
        /// <returns></returns>
        Task<float?> GetSignalGeneratorGainAsync();

        /// <summary>
        /// Sets the amplifier generator gain.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        Task<Result?> SetSignalGeneratorGainAsync(float value);
    }
}
