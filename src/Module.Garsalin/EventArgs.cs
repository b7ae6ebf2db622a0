using System;

namespace Module.Garsalin
{
    /// <summary>
    /// State read from or set on the amplifier; Index tells which of the fields are set.
    /// </summary>
    public class FeedbackEventArgs : EventArgs
    {
        /// <summary>
        /// Tells which fields carry data: 0 model, serial and firmware; 1 backup enable; 2 routing
        /// priority and value; 3 and 4 input gain and mute; 7 to 11 output name, gain, mute, delay
        /// and polarity; 12 and 13 matrix level and mute; 14 standby; 15 blink; 16 Gpx; 17 preset
        /// count; 18 preset slot and name; 19 default priority; 20 device name; 21 to 24 speakers;
        /// 25 current preset; 26 end of a speaker list.
        /// </summary>
        public ushort Index { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string DeviceName { get; set; }
        public ushort InputNumber { get; set; }
        public ushort InputBackupStrategyEnable { get; set; }
        public ushort InputBackupStrategyPriority { get; set; }
        /// <summary>
        /// 100 stands for the amplifier's routing value -1, in both directions.
        /// </summary>
        public ushort InputBackupStrategyValue { get; set; }
        public ushort InputDefaultPriority { get; set; }
        /// <summary>
        /// 0-65535 over -60 to +15 dB, as are OutputValueFb and MatrixValueFb.
        /// </summary>
        public ushort InputValueFb { get; set; }
        public ushort InputMuteFb { get; set; }
        public ushort OutputNumber { get; set; }
        public string OutputName { get; set; }
        public ushort OutputValueFb { get; set; }
        public ushort OutputMuteFb { get; set; }
        /// <summary>
        /// The amplifier's delay times 1000, truncated: 0.0125 arrives as 12.
        /// </summary>
        public ushort OutputDelayFb { get; set; }
        public ushort OutputPolarityFb { get; set; }
        public ushort MatrixValueFb { get; set; }
        public ushort MatrixMuteFb { get; set; }
        public ushort Standby { get; set; }
        public ushort Blink { get; set; }
        public ushort GpxNumber { get; set; }
        /// <summary>
        /// 7 when a GPI's VCA assignment matches, 4 for a mute assignment, 0 when nothing applies.
        /// </summary>
        public ushort GpxState { get; set; }
        public ushort Presets { get; set; }
        public ushort PresetNumber { get; set; }
        /// <summary>
        /// Slots cleared on disconnect carry the text "null".
        /// </summary>
        public string PresetName { get; set; }
        public ushort PresetCurrent { get; set; }
        public ushort SpeakerNumber { get; set; }
        public ushort SpeakerIsPrimary { get; set; }
        public string SpeakerName { get; set; }
        public string SpeakerNote { get; set; }
        public string SpeakerDescription { get; set; }
    }

    /// <summary>
    /// A channel's live meter reading; Index 0 for the fast meters, 1 for the slow load alarms, Type for the field set.
    /// </summary>
    public class MetersEventArgs : EventArgs
    {
        public ushort Index { get; set; }
        public ushort IoNumber { get; set; }
        /// <summary>
        /// 1 input presence, 2 input clipping, 3 output presence, 4 output meter, 6 output
        /// clipping; used with Index 0.
        /// </summary>
        public ushort Type { get; set; }
        public ushort InputSignalPresence { get; set; }
        public ushort InputSignalClipping { get; set; }
        public ushort OutputSignalPresence { get; set; }
        public ushort OutputSignalClipping { get; set; }
        /// <summary>
        /// 0-65535 for -60 to 0 dB.
        /// </summary>
        public ushort OutputMeterHeadroom { get; set; }
        /// <summary>
        /// Used with Index 1.
        /// </summary>
        public ushort OutputLoadAlarm { get; set; }
    }

    /// <summary>
    /// The amplifier's status text and its colour (a WarningEnum value).
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        public string FaultText { get; set; }
        public ushort WarningAnalog { get; set; }
    }

    /// <summary>
    /// 0 disconnected, 1 connected, 3 connected with the default credentials.
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        public ushort ConnectionStatus { get; set; }
    }

    /// <summary>
    /// 1 while connecting and syncing the state, 0 when done.
    /// </summary>
    public class ConnectingEventArgs : EventArgs
    {
        public ushort ConnectionStatus { get; set; }
    }

    /// <summary>
    /// One channel's meters, as last read.
    /// </summary>
    public class Meters
    {
        public bool InputPresence { get; set; }
        public bool InputClipping { get; set; }
        public bool OutputPresence { get; set; }
        public bool OutputClipping { get; set; }
        public bool OutputAlarm { get; set; }
        public ushort OutputMeter { get; set; }
    }
}
