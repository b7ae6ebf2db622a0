/*
 * Maps a metering snapshot from JSON into a list of source selection entries, an optional DSP load
 * block and an optional list of output process entries. Every reading is a plain float or bool, so
 * a key absent from the JSON leaves 0 or false, which cannot be told apart from a real zero
 * reading. An absent source_selection key leaves that list null despite its non-nullable
 * annotation.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sellevan.Garsalin.ViewModels.Socket.Fast;

public class Meter
{
    [JsonProperty("source_selection")]
    public List<SourceSelection> SourceSelection { get; set; }

    [JsonProperty("dsp_tskmgr")]
    public DspTskMgr? DspTskMgr { get; set; }
    
    [JsonProperty("output_process")]
    public List<OutputProcess>? OutputProcess { get; set; }
}

/// <summary>
/// Average and peak DSP load figures, read as floats with no range check.
/// </summary>
public class DspTskMgr
{
    [JsonProperty(PropertyName = "dsp_load_avg")]
    public float DspLoadAvg { get; set; }
    
    [JsonProperty(PropertyName = "dsp_load_peak")]
    public float DspLoadPeak { get; set; }
}

/// <summary>
/// Per-source readings: the selected backup, two summary flags, and then four indexed copies,
/// numbered 0 to 3, of each of peak, RMS, clipping and presence.
/// </summary>
public class SourceSelection
{
    [JsonProperty("selected_backup")]
    public int SelectedBackup { get; set; }

    /// <summary>
    /// These two summary flags are bools, while the indexed signal_clipping_N and signal_presence_N
    /// keys below are floats, so the summary form and the per-index form are read as different
    /// types.
    /// </summary>
    [JsonProperty("signal_presence_active")]
    public bool SignalPresenceActive { get; set; }

    [JsonProperty("signal_clipping_active")]
    public bool SignalClippingActive { get; set; }

    [JsonProperty("meter_peak_0")]
    public float MeterPeak0 { get; set; }

    [JsonProperty("meter_peak_1")]
    public float MeterPeak1 { get; set; }

    [JsonProperty("meter_peak_2")]
    public float MeterPeak2 { get; set; }

    [JsonProperty("meter_peak_3")]
    public float MeterPeak3 { get; set; }
    
    [JsonProperty("meter_rms_0")]
    public float MeterRms0 { get; set; }

    [JsonProperty("meter_rms_1")]
    public float MeterRms1 { get; set; }

    [JsonProperty("meter_rms_2")]
    public float MeterRms2 { get; set; }

    [JsonProperty("meter_rms_3")]
    public float MeterRms3 { get; set; }
    
    [JsonProperty("signal_clipping_0")]
    public float SignalClipping0 { get; set; }

    [JsonProperty("signal_clipping_1")]
    public float SignalClipping1 { get; set; }

    [JsonProperty("signal_clipping_2")]
    public float SignalClipping2 { get; set; }

    [JsonProperty("signal_clipping_3")]
    public float SignalClipping3 { get; set; }

    [JsonProperty("signal_presence_0")]
    public float SignalPresence0 { get; set; }

    [JsonProperty("signal_presence_1")]
    public float SignalPresence1 { get; set; }

    [JsonProperty("signal_presence_2")]
    public float SignalPresence2 { get; set; }

    [JsonProperty("signal_presence_3")]
    public float SignalPresence3 { get; set; }
}

/// <summary>
/// Per-output readings: voltage and current peak and RMS after processing, headroom, nominal
/// impedance, and gain reduction for each limiter plus a total.
/// </summary>
public class OutputProcess
{
    [JsonProperty("meter_v_post_peak")]
    public float MeterVPostPeak { get; set; }

    [JsonProperty("meter_v_post_rms")]
    public float MeterVPostRms { get; set; }

    [JsonProperty("signal_presence")]
    public float SignalPresence { get; set; }

    [JsonProperty("signal_clipping")]
    public float SignalClipping { get; set; }

    [JsonProperty("meter_i_post_peak")]
    public float MeterIPostPeak { get; set; }

    [JsonProperty("meter_i_post_rms")]
    public float MeterIPostRms { get; set; }

    [JsonProperty("meter_headroom")]
    public float MeterHeadroom { get; set; }

    /// <summary>
    /// Newtonsoft matches properties on the key text, so this property keeps the key's spelling;
    /// changing the key text here would leave the value at 0.
    /// </summary>
    [JsonProperty("nominal_impedence")]
    public float NominalImpedence { get; set; }

    /// <summary>
    /// This soa_ prefixed current clamp value and the user_ prefixed one below are separate keys
    /// bound to separate properties.
    /// </summary>
    [JsonProperty("soa_gain_reduction_current_clamp_limiter")]
    public float SoaGainReductionCurrentClampLimiter { get; set; }

    [JsonProperty("user_gain_reduction_thermal_limiter")]
    public float UserGainReductionThermalLimiter { get; set; }

    [JsonProperty("user_gain_reduction_clip_limiter")]
    public float UserGainReductionClipLimiter { get; set; }

    [JsonProperty("user_gain_reduction_voltage_peak_limiter")]
    public float UserGainReductionVoltagePeakLimiter { get; set; }

    [JsonProperty("user_gain_reduction_voltage_rms_limiter")]
    public float UserGainReductionVoltageRmsLimiter { get; set; }

    [JsonProperty("user_gain_reduction_current_rms_limiter")]
    public float UserGainReductionCurrentRmsLimiter { get; set; }

    [JsonProperty("user_gain_reduction_current_clamp_limiter")]
    public float UserGainReductionCurrentClampLimiter { get; set; }

    [JsonProperty("user_gain_reduction_power_limiter")]
    public float UserGainReductionPowerLimiter { get; set; }

    [JsonProperty("user_gain_reduction_total")]
    public float UserGainReductionTotal { get; set; }
}
