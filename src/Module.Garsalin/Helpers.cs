using System;
using System.Threading.Tasks;

namespace Module.Garsalin
{
    /// <summary>
    /// Runs asynchronous work from synchronous code.
    /// </summary>
    public static class AsyncHelper
    {
        /// <summary>
        /// Runs the task-returning function on the thread pool and waits for its result, so that no
        /// synchronization context of the caller can deadlock it.
        /// </summary>
        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            // Blocks the caller until the work ends. GetResult rethrows the task's own exception
            // rather than an AggregateException.
            return Task.Run(func).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Conversions between the amplifier's values and the 0-65535 levels that the Crestron program uses.
    /// </summary>
    public static class ConversionHelpers
    {
        const float MinDb = -60.0f;
        const float MaxDb = 15.0f;
        const float UShortMaxValue = 65535.0f;

        /// <summary>
        /// Converts a matrix level (0-65535 for -60...+15 dB) to the linear gain that the amplifier takes.
        /// </summary>
        public static float MatrixLevelToFloat(ushort value)
        {
            // Same curve as ModuleLoader.IoLevelToFloat: 52428 gives 0 dB, a gain of 1.0.
            return ModuleLoader.IoLevelToFloat(value);
        }

        /// <summary>
        /// Converts the amplifier's linear gain to a matrix level (0-65535 for -60...+15 dB).
        /// </summary>
        public static ushort FloatToMatrixLevel(float? value)
        {
            // A null value throws InvalidOperationException. A gain of 0 gives negative infinity
            // dB, which ToLevel turns into 0. Gain 1.0 gives 0 dB, (0+60)/75 = 0.8, which is
            // 52428.
            var dbValue = 20.0 * Math.Log10((float)value);
            return ToLevel((dbValue - MinDb) / (MaxDb - MinDb));
        }

        /// <summary>
        /// Converts an output's meter headroom in dB to the meter level: 0 at -60 dB and below,
        /// 65535 at 0 dB and above, linear in dB between.
        /// </summary>
        public static ushort LogConversion(float headroom)
        {
            // -30 dB gives 0.5, which is 32767.
            return ToLevel((headroom - MinDb) / -MinDb);
        }

        /// <summary>
        /// Scales a fraction of the range to 0-65535, held within it.
        /// </summary>
        static ushort ToLevel(double fraction)
        {
            // Clamped before the cast so the value stays within the ushort range; the fraction is
            // truncated.
            return (ushort)Math.Max(0, Math.Min(UShortMaxValue, fraction * UShortMaxValue));
        }
    }
}
