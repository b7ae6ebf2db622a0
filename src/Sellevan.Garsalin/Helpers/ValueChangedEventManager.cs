/*
 * Turns value-change notifications into typed static events by matching each notification's Id
 * against a table of path patterns. Each key of EventHandlers is a regular expression over an Id,
 * and its EventHandlerMetadata holds a lambda that raises one of the static events declared below.
 * InQueryParametersCount tells InvokeAssociatedEvent how many captured digits to parse from the
 * match and pass on. Callers subscribe to the events they need and then hand each incoming Value
 * to InvokeAssociatedEvent, which calls at most one entry's handler per call. An Id that no key
 * matches, or an event with no subscribers, leads to nothing being raised.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Sellevan.Garsalin.ViewModels.Rest;

namespace Sellevan.Garsalin.Helpers
{
    public static class ValueChangedEventManager
    {
        /// <summary>
        /// Keys are regular-expression patterns, not literal paths. Keys starting with ^ are
        /// anchored at the start of the Id, and the others match anywhere inside it. No key is
        /// anchored at the end, so a pattern also matches an Id that continues past it. Each
        /// ([0-9]) group captures exactly one digit, so only indexes 0 to 9 reach a handler; for
        /// example, Vca-12/Value does not match the Vca key, because /Value must follow a single
        /// digit. Each lambda reads its event only when it runs, so subscribers added after this
        /// table is built are still raised.
        /// </summary>
        public static Dictionary<string, EventHandlerMetadata> EventHandlers = new Dictionary<string, EventHandlerMetadata>
        {
            {
                @"/Device/Config/Name",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetDeviceNameAsync?.Invoke(); }
                }
            },
            {
                @"/Device/Audio/Presets/Live/Generals/Standby/Value",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetAmplifierStandByAsync?.Invoke(); }
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/Generals\/Gpi\/Vca-([0-9])/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetGpiVcaAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/Generals\/Gpi\/Mute-([0-9])/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetGpiMuteAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"/Device/Audio/Presets/Live/Generals/Gpi/Standby/Value",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetGpiStandbyAsync?.Invoke(); }
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/Generals\/Gpo\/Gpo-([0-9])\/General\/Value",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetGpoGeneralAsync?.Invoke(); }
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/Generals\/Gpo\/Gpo-([0-9])\/Type\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetGpoTypeAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"/Device/Audio/Presets/Live/Generals/LatencyCompensation/Type",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetLatencyTypeAsync?.Invoke(); }
                }
            },
            {
                @"/Device/Audio/Presets/Live/Generals/LatencyCompensation/Value",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetLatencyValueAsync?.Invoke(); }
                }
            },
            {
                @"/Device/Audio/Presets/Live/Generals/SignalGenerator/Enable/Value",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetSignalGeneratorEnableAsync?.Invoke(); }
                }
            },
            {
                @"/Device/Audio/Presets/Live/Generals/SignalGenerator/Gain/Value",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetSignalGeneratorGainAsync?.Invoke(); }
                }
            },
            {
                @"/Device/Audio/Presets/Live/InputMatrix/Generals/ExtraControl/Enable/Value",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetAdvancedMatrixAsync?.Invoke(); }
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/InputMatrix\/InGain-([0-9])\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetInGainAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/InputMatrix\/InMute-([0-9])\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetInMuteAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/InputMatrix\/Channels\/Channel-([0-9])\/Gain-([0-9])\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerMultiParam = (a, b) => { GetChannelGainAsync?.Invoke(a, b); },
                    InQueryParametersCount = 2
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/InputMatrix\/Channels\/Channel-([0-9])\/Mute-([0-9])\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerMultiParam = (a, b) => { GetChannelMuteAsync?.Invoke(a, b); },
                    InQueryParametersCount = 2
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SourceSelection\/RoutingChannel-([0-9])\/Src-([0-9])\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerMultiParam = (a, b) => { GetSourceSelectionSourceRouting?.Invoke(a, b); },
                    InQueryParametersCount = 2
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SourceSelection\/BackupStrategy\/BackupStrategy-([0-9])\/Enable/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSourceSelectionBackupStrategyEnable?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SourceSelection\/BackupStrategy\/BackupStrategy-([0-9])\/Priority-([0-9])\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerMultiParam = (a, b) => { GetSourceSelectionBackupStrategyPriority?.Invoke(a, b); },
                    InQueryParametersCount = 2
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SourceSelection\/BackupStrategy\/BackupStrategy-([0-9])\/DefaultPriority\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam =
                        (a) => { GetSourceSelectionBackupStrategyDefaultPriority?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SourceSelection\/BackupStrategy\/BackupStrategy-([0-9])\/Manual\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSourceSelectionBackupStrategyManual?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SourceSelection\/BackupStrategy\/BackupStrategy-([0-9])\/SecondaryManual\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSourceSelectionBackupStrategySecondaryManual?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"/Device/Audio/Presets/Live/SpeakerLayout/Connections",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetSpeakersConnectionsAsync?.Invoke(); }
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SpeakerLayout\/SpeakerName-([0-9])\/Name",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSpeakersNameAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SpeakerLayout\/Speaker-([0-9])\/Note",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSpeakersNoteAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SpeakerLayout\/Speaker-([0-9])\/Description",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSpeakersDescriptionAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SpeakerLayout\/Speaker-([0-9])\/BrandName",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSpeakersBrandNameAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SpeakerLayout\/Speaker-([0-9])\/FamilyName",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSpeakersFamilyNameAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SpeakerLayout\/Speaker-([0-9])\/ModelName",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSpeakersModelNameAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SpeakerLayout\/Speaker-([0-9])\/Application",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSpeakersApplicationAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SpeakerLayout\/Speaker-([0-9])\/Type",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSpeakersTypeAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/SpeakerLayout\/Speaker-([0-9])\/PresetType",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetSpeakersPresetTypeAsync?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/InputProcess\/Channels\/Channel-([0-9])\/Gain\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetInputProcessChannelGainValue?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/InputProcess\/Channels\/Channel-([0-9])\/InPolarity\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetInputProcessChannelInPolarityValue?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/InputProcess\/Channels\/Channel-([0-9])\/Mute\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetInputProcessChannelMuteValue?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"^\/Device\/Audio\/Presets\/Live\/InputProcess\/Channels\/Channel-([0-9])\/InDelay\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetInputProcessChannelInDelayValue?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"\/Device\/Audio\/Presets\/Live\/OutputProcess\/Channels\/Channel-([0-9])\/Name",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetOutputProcessChannelName?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"\/Device\/Audio\/Presets\/Live\/OutputProcess\/Channels\/Channel-([0-9])\/Bridge\/Value",
                new EventHandlerMetadata
                {
                    EventHandlerSingleParam = (a) => { GetOutputProcessBridgeValue?.Invoke(a); },
                    InQueryParametersCount = 1
                }
            },
            {
                @"/Device/Config/Hardware/Channels",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetDeviceConfigHardwareChannels?.Invoke(); }
                }
            },
            {
                @"/Device/Config/Hardware/Model/Mac",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetDeviceConfigHardwareModelMac?.Invoke(); }
                }
            },
            {
                @"/Device/Config/Hardware/Model/Manufacturer",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetDeviceConfigHardwareModelManufacturer?.Invoke(); }
                }
            },
            {
                @"/Device/Config/Hardware/Model/Model",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetDeviceConfigHardwareModel?.Invoke(); }
                }
            },
            {
                @"/Device/Config/Hardware/Model/Serial",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetDeviceConfigHardwareModelSerial?.Invoke(); }
                }
            },
            {
                @"/Device/Config/Software/Firmware/Version",
                new EventHandlerMetadata
                {
                    EventHandler = () => { GetDeviceConfigSoftwareFirmwareVersion?.Invoke(); }
                }
            },
            {
                @"/Device/Audio/Presets/Live/ReadOnly/SnapshotSlotId/Current",
                new EventHandlerMetadata
                {
                    EventHandlerWithData = (Data data) => { GetPresetsSnapshotIdCurrent?.Invoke(data); }
                }
            },
            {
                @"/Device/Audio/Presets/Live/ReadOnly/SnapshotSlotId/Modified",
                new EventHandlerMetadata
                {
                    EventHandlerWithData = (Data data) => { GetPresetsSnapshotIdModified?.Invoke(data); }
                }
            },
        };

        /// <summary>
        /// Static events raised by the table's lambdas. An Action event carries no index,
        /// Action&lt;ushort&gt; carries the one digit captured from the Id, and Action&lt;ushort,
        /// ushort&gt; carries two digits in capture order. Because the events are static, a
        /// subscriber stays referenced until it is removed with -=, and every subscriber in the
        /// process sees every matching notification.
        /// </summary>
        public static event Action GetDeviceNameAsync;
        public static event Action GetAmplifierStandByAsync;
        /// <summary>
        /// Raised with the digit after Vca-; for example, Generals/Gpi/Vca-3/Value raises it with
        /// 3.
        /// </summary>
        public static event Action<ushort> GetGpiVcaAsync;
        public static event Action<ushort> GetGpiMuteAsync;
        public static event Action GetGpiStandbyAsync;
        /// <summary>
        /// Parameterless, so handlers cannot tell which Gpo index changed and must re-read whatever
        /// they need.
        /// </summary>
        public static event Action GetGpoGeneralAsync;
        public static event Action<ushort> GetGpoTypeAsync;
        public static event Action GetLatencyTypeAsync;
        public static event Action GetLatencyValueAsync;
        public static event Action GetSignalGeneratorEnableAsync;
        public static event Action GetSignalGeneratorGainAsync;
        public static event Action GetAdvancedMatrixAsync;
        public static event Action<ushort> GetInGainAsync;
        public static event Action<ushort> GetInMuteAsync;
        /// <summary>
        /// Raised with the Channel digit first and the Gain digit second; for example,
        /// Channel-2/Gain-5/Value gives (2, 5).
        /// </summary>
        public static event Action<ushort, ushort> GetChannelGainAsync;
        public static event Action<ushort, ushort> GetChannelMuteAsync;
        /// <summary>
        /// Raised with the RoutingChannel digit first and the Src digit second; for example,
        /// RoutingChannel-1/Src-4/Value gives (1, 4).
        /// </summary>
        public static event Action<ushort, ushort> GetSourceSelectionSourceRouting;
        public static event Action<ushort> GetSourceSelectionBackupStrategyEnable;
        /// <summary>
        /// Raised with the BackupStrategy digit first and the Priority digit second.
        /// </summary>
        public static event Action<ushort, ushort> GetSourceSelectionBackupStrategyPriority;
        public static event Action<ushort> GetSourceSelectionBackupStrategyDefaultPriority;
        public static event Action<ushort> GetSourceSelectionBackupStrategyManual;
        public static event Action<ushort> GetSourceSelectionBackupStrategySecondaryManual;
        /// <summary>
        /// Parameterless; the connections entry has no capture group.
        /// </summary>
        public static event Action GetSpeakersConnectionsAsync;
        public static event Action<ushort> GetSpeakersNameAsync;
        public static event Action<ushort> GetSpeakersNoteAsync;
        public static event Action<ushort> GetSpeakersDescriptionAsync;
        public static event Action<ushort> GetSpeakersBrandNameAsync;
        public static event Action<ushort> GetSpeakersFamilyNameAsync;
        public static event Action<ushort> GetSpeakersModelNameAsync;
        public static event Action<ushort> GetSpeakersApplicationAsync;
        public static event Action<ushort> GetSpeakersTypeAsync;
        public static event Action<ushort> GetSpeakersPresetTypeAsync;

        /// <summary>
        /// Each event in this group is raised with the Channel digit from an InputProcess path; for
        /// example, Channel-6/Mute/Value raises GetInputProcessChannelMuteValue with 6.
        /// </summary>
        public static event Action<ushort> GetInputProcessChannelGainValue;
        public static event Action<ushort> GetInputProcessChannelInPolarityValue;
        public static event Action<ushort> GetInputProcessChannelMuteValue;
        public static event Action<ushort> GetInputProcessChannelInDelayValue;

        /// <summary>
        /// The keys for these two events lack the ^ anchor, so their paths may appear anywhere
        /// inside the Id.
        /// </summary>
        public static event Action<ushort> GetOutputProcessChannelName;
        public static event Action<ushort> GetOutputProcessBridgeValue;

        /// <summary>
        /// Hardware and firmware events take no index; each fires for its one fixed path.
        /// </summary>
        public static event Action GetDeviceConfigHardwareChannels;
        public static event Action GetDeviceConfigHardwareModelMac;
        public static event Action GetDeviceConfigHardwareModelManufacturer;
        public static event Action GetDeviceConfigHardwareModel;
        public static event Action GetDeviceConfigHardwareModelSerial;
        public static event Action GetDeviceConfigSoftwareFirmwareVersion;
        /// <summary>
        /// These events receive the notification's Data unchanged instead of an index, because
        /// their entries set EventHandlerWithData, which InvokeAssociatedEvent checks before the
        /// count.
        /// </summary>
        public static event Action<Data> GetPresetsSnapshotIdCurrent;
        public static event Action<Data> GetPresetsSnapshotIdModified;

        /// <summary>
        /// Walks the keys in the dictionary's enumeration order and stops at the first key whose
        /// pattern matches value.Id and whose handler branch is reached. It then calls that entry's
        /// handler with nothing, with the parsed digits, or with value.Data. A later key that would
        /// also match is never tried, because every invoke is followed by return. For example, Id
        /// /Device/Audio/Presets/Live/InputMatrix/InMute-4/Value matches the InMute key, which has
        /// a count of 1, so GetInMuteAsync is raised with 4.
        /// </summary>
        public static void InvokeAssociatedEvent(Value value)
        {
            // A null notification raises nothing.
            if (value == null)
            {
                return;
            }

            // If no key matches, the loop ends and the method returns without raising any event.
            foreach (var key in EventHandlers.Keys)
            {
                // A new Regex is built from the key on every pass, so keys are read with regex
                // syntax rather than compared as literal strings.
                var reg = new Regex(key);
                // value.Id must be non-null, since Regex.Match throws ArgumentNullException for
                // null input.
                var regMatch = reg.Match(value.Id);
                if (!regMatch.Success)
                {
                    continue;
                }

                // Fetched by the key that just matched, so the metadata belongs to this pattern.
                var eventHandlerMetadata = EventHandlers[key];

                // The data handler is checked before the parameter count, so an entry that sets
                // EventHandlerWithData forwards value.Data and ignores any captured groups.
                if (eventHandlerMetadata.EventHandlerWithData != null)
                {
                    eventHandlerMetadata.EventHandlerWithData?.Invoke(value.Data);
                    return;
                }

                // With a count of 1, group 1 holds the single captured digit; for example,
                // Speaker-7/Note yields 7.
                if (eventHandlerMetadata.InQueryParametersCount == 1)
                {
                    // If parsing fails, there is no return, and the loop moves on to the next key.
                    if (ushort.TryParse(regMatch.Groups[1].Value, out var index))
                    {
                        eventHandlerMetadata.EventHandlerSingleParam?.Invoke(index);
                        return;
                    }
                }
                else if (eventHandlerMetadata.InQueryParametersCount == 2)
                {
                    // With a count of 2, groups 1 and 2 are parsed in order, and both must succeed
                    // before the two-index handler runs; for example,
                    // BackupStrategy-1/Priority-2/Value raises with (1, 2).
                    if (ushort.TryParse(regMatch.Groups[1].Value, out var index1))
                    {
                        if (ushort.TryParse(regMatch.Groups[2].Value, out var index2))
                        {
                            eventHandlerMetadata.EventHandlerMultiParam?.Invoke(index1, index2);
                            return;
                        }
                    }
                }
                else
                {
                    // Any other count, including the default 0, calls the parameterless handler.
                    // An entry that left EventHandler null still stops the loop here without
                    // raising anything.
                    eventHandlerMetadata.EventHandler?.Invoke();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Holds the handler for one table entry. InvokeAssociatedEvent picks the delegate:
    /// EventHandlerWithData first, then EventHandlerSingleParam or EventHandlerMultiParam for a
    /// count of 1 or 2, and otherwise EventHandler. A delegate that this choice does not select is
    /// never called.
    /// </summary>
    public class EventHandlerMetadata
    {
        public Action EventHandler { get; set; }
        public Action<ushort> EventHandlerSingleParam { get; set; }
        public Action<ushort, ushort> EventHandlerMultiParam { get; set; }
        /// <summary>
        /// Number of capture groups parsed from the matched Id and passed to the handler; any value
        /// other than 1 or 2 selects EventHandler.
        /// </summary>
        public ushort InQueryParametersCount { get; set; } = 0;
        /// <summary>
        /// When set, this delegate takes precedence over the other delegates and over
        /// InQueryParametersCount.
        /// </summary>
        public Action<Data> EventHandlerWithData { get; set; }
    }
}
