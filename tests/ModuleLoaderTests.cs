/*
 * Tests ModuleLoader, the class a Crestron program holds, against the amplifier program by
 * recording every event it raises, in order, as JSON and waiting for matching ones.
 * CrestronProgram keeps one cursor over the record. Wait and Feedback move it past each match,
 * Mark moves it to the end, and Raised looks from it without moving it, so a test checks order and
 * absence by where it puts the cursor. The tests cover connecting and credentials, live meters and
 * status, each set/get pair, two loaders at once, preset playback, having no amplifier, debug
 * logging, a sync with failing reads, and the name and threshold helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Module.Garsalin;
using Newtonsoft.Json.Linq;
using Sellevan.Garsalin;
using Xunit;

namespace Garsalin.Tests
{
    /// <summary>A ModuleLoader as a Crestron program holds it, with every event it raises kept in order.</summary>
    sealed class CrestronProgram : IDisposable
    {
        /// <summary>
        /// Each event's args are turned into a JObject as they arrive, keeping their values at that
        /// moment. The list's lock also serves as the monitor that Wait sleeps on.
        /// </summary>
        readonly List<(string Name, JObject Args)> _events = new List<(string, JObject)>();
        /// <summary>
        /// Cursor: the first index that Wait and Raised look at.
        /// </summary>
        int _from;

        public CrestronProgram()
        {
            Loader.EventFeedback += (s, e) => Add("EventFeedback", e);
            Loader.MetersFeedback += (s, e) => Add("MetersFeedback", e);
            Loader.StatusFeedback += (s, e) => Add("StatusFeedback", e);
            Loader.ConnectionFeedback += (s, e) => Add("ConnectionFeedback", e);
            Loader.ConnectingFeedback += (s, e) => Add("ConnectingFeedback", e);
            Loader.LockUi += (s, e) => Add("LockUi", e);
            Loader.UnLockUi += (s, e) => Add("UnLockUi", e);
        }

        /// <summary>
        /// Initialized before the constructor body runs, so the handlers there attach to this
        /// instance.
        /// </summary>
        public ModuleLoader Loader { get; } = new ModuleLoader();

        void Add(string name, EventArgs args)
        {
            lock (_events)
            {
                _events.Add((name, JObject.FromObject(args)));
                // Wakes any Wait sleeping on the list so it scans again.
                Monitor.PulseAll(_events);
            }
        }

        /// <summary>Later waits look only at the events raised from now on.</summary>
        public void Mark()
        {
            lock (_events) _from = _events.Count;
        }

        /// <summary>Waits for the next event of that name that matches, after the mark or the last one waited for.</summary>
        public JObject Wait(string name, Func<JObject, bool> match = null, int seconds = 20)
        {
            // Scans from the cursor, sleeps until Add pulses or the time left runs out, then scans
            // again. A match moves the cursor just past it, so earlier events that didn't match
            // are skipped for good. For example, with [A, B, C] and the cursor at 0, waiting for C
            // returns C and sets the cursor to 3, after which a wait for A times out.
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            lock (_events)
            {
                while (true)
                {
                    for (var i = _from; i < _events.Count; i++)
                    {
                        if (_events[i].Name == name && (match == null || match(_events[i].Args)))
                        {
                            _from = i + 1;
                            return _events[i].Args;
                        }
                    }
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException($"no {name} matched");
                    // Releases the lock while sleeping so that Add can record events.
                    Monitor.Wait(_events, left);
                }
            }
        }

        /// <summary>
        /// Index says which fields of FeedbackEventArgs are set, so each feedback kind is picked by
        /// its number.
        /// </summary>
        public JObject Feedback(int index, Func<JObject, bool> match = null) =>
            Wait("EventFeedback", e => (int)e["Index"] == index && (match == null || match(e)));

        public bool Raised(string name, Func<JObject, bool> match)
        {
            // Checks only what has already arrived: no waiting, and the cursor does not move.
            lock (_events) return _events.Skip(_from).Any(e => e.Name == name && match(e.Args));
        }

        public void ConnectAndSync(string username = "", string password = "")
        {
            Loader.Connect(AmplifierStandIn.Host, username, password);
            // Connecting status 0 marks the end of the sync, which is given up to two minutes.
            // Mark then drops the sync's events so the test sees only what follows.
            Wait("ConnectingFeedback", e => (int)e["ConnectionStatus"] == 0, 120);
            Mark();
        }

        public void Dispose()
        {
            Loader.Disconnect();
            Loader.Dispose();
        }
    }

    [Collection("amplifier")]
    public class ModuleLoaderTests
    {
        readonly AmplifierStandIn _amplifier;

        public ModuleLoaderTests(AmplifierStandIn amplifier)
        {
            _amplifier = amplifier;
        }

        /// <summary>
        /// Compares as text, so numbers, ushort fields and enum casts compare alike: a JSON 3
        /// matches the int 3.
        /// </summary>
        static bool Is(JObject e, string field, object value) => e[field].ToString() == value.ToString();

        [Fact]
        public void Connect_syncs_the_amplifier_and_Disconnect_drops_it()
        {
            using (var program = new CrestronProgram())
            {
                program.Loader.Connect(AmplifierStandIn.Host, "", "");
                program.Wait("ConnectingFeedback", e => Is(e, "ConnectionStatus", 1));
                // Both credentials are empty, and the expected status is 3: connected with the
                // default credentials.
                program.Wait("ConnectionFeedback", e => Is(e, "ConnectionStatus", 3));
                // Index 0 carries the model, serial and firmware version.
                var info = program.Feedback(0);
                Assert.Equal("GX 8-1500", (string)info["Model"]);
                Assert.Equal("TEST-0042", (string)info["SerialNumber"]);
                Assert.Equal("2.4.1", (string)info["FirmwareVersion"]);
                for (var input = 0; input < 8; input++)
                    program.Feedback(3, e => Is(e, "InputNumber", input) && Is(e, "InputValueFb", 52428));
                program.Feedback(12, e => Is(e, "OutputNumber", 2) && Is(e, "InputNumber", 2) && Is(e, "MatrixValueFb", 52428));
                // A matrix level of 0 is what FloatToMatrixLevel gives for a gain of 0: log10(0)
                // is minus infinity, and ToLevel holds it at 0. Input 3 must come after input 2
                // for output 2.
                program.Feedback(12, e => Is(e, "OutputNumber", 2) && Is(e, "InputNumber", 3) && Is(e, "MatrixValueFb", 0));
                program.Feedback(17, e => Is(e, "Presets", 3));
                // Preset numbers count from 1 here: the third preset, Night, comes as 3.
                program.Feedback(18, e => Is(e, "PresetNumber", 3) && Is(e, "PresetName", "Night"));
                program.Wait("ConnectingFeedback", e => Is(e, "ConnectionStatus", 0), 120);

                program.Mark();
                program.Loader.Disconnect();
                // After Disconnect, the connection status falls to 0 and the status text reads
                // Disconnected.
                program.Wait("ConnectionFeedback", e => Is(e, "ConnectionStatus", 0));
                program.Wait("StatusFeedback", e => Is(e, "FaultText", "Disconnected"));
            }
        }

        [Fact]
        public void Wrong_credentials_are_told_and_given_ones_connect()
        {
            using (var program = new CrestronProgram())
            {
                program.Loader.Connect(AmplifierStandIn.Host, "garsalin", "wrong");
                // A refused login is reported as not connected, with its own status text, and
                // connecting still ends.
                program.Wait("ConnectionFeedback", e => Is(e, "ConnectionStatus", 0));
                program.Wait("StatusFeedback", e => Is(e, "FaultText", "Wrong Credentials"));
                program.Wait("ConnectingFeedback", e => Is(e, "ConnectionStatus", 0));

                program.ConnectAndSync("garsalin", "garsalin");
                Assert.False(program.Raised("ConnectionFeedback", e => Is(e, "ConnectionStatus", 3)));
                program.Loader.Disconnect();
            }
            using (var program = new CrestronProgram())
            {
                program.Loader.Connect(AmplifierStandIn.Host, "garsalin", "garsalin");
                // With the right credentials given, the status is 1 rather than the 3 seen with
                // empty ones.
                program.Wait("ConnectionFeedback", e => Is(e, "ConnectionStatus", 1));
                program.Wait("ConnectingFeedback", e => Is(e, "ConnectionStatus", 0), 120);
            }
        }

        [Fact]
        public void Live_readings_and_other_clients_changes_arrive()
        {
            // The whole state file is kept so the finally block can restore the readings for later
            // tests.
            var readings = File.ReadAllText(_amplifier.StatePath);
            using (var program = new CrestronProgram())
            using (var other = AmplifierStandIn.Client())
            {
                try
                {
                    program.Loader.Connect(AmplifierStandIn.Host, "", "");
                    // meters come channel by channel, each with its presence, clipping and level
                    program.Wait("MetersFeedback", e => Is(e, "Index", 0) && Is(e, "IoNumber", 0) && Is(e, "Type", 3) && Is(e, "OutputSignalPresence", 1));
                    // 52428 is LogConversion of -12 dB headroom: (−12 + 60) / 60 = 0.8, and 0.8 ×
                    // 65535 is held to 52428.
                    program.Wait("MetersFeedback", e => Is(e, "IoNumber", 0) && Is(e, "Type", 4) && Is(e, "OutputMeterHeadroom", 52428));
                    program.Wait("MetersFeedback", e => Is(e, "IoNumber", 1) && Is(e, "Type", 1) && Is(e, "InputSignalPresence", 1));
                    // With no fault and no standby, the status reads Ready in green.
                    program.Wait("StatusFeedback", e => Is(e, "FaultText", "Ready") && Is(e, "WarningAnalog", (int)WarningEnum.Green));
                    program.Wait("ConnectingFeedback", e => Is(e, "ConnectionStatus", 0), 120);

                    program.Mark();
                    _amplifier.EditReadings(r =>
                    {
                        r["meters"]["source_selection"][2]["signal_clipping_active"] = true;
                        r["meters"]["output_process"][2]["signal_clipping"] = 1;
                        // Worked cases for LogConversion: 3 dB gives (3 + 60) / 60 = 1.05, held at
                        // 65535; -70 dB gives a negative fraction, held at 0.
                        r["meters"]["output_process"][0]["meter_headroom"] = 3;
                        r["meters"]["output_process"][1]["meter_headroom"] = -70;
                        r["slows"]["ext_state"]["generic_hw_fault"] = 1;
                        // A load alarm in the slow readings comes as a MetersFeedback with Index
                        // 1, naming the output in IoNumber.
                        r["slows"]["ext_state"]["output_channels"][4]["generic_load_alarm"] = true;
                    });
                    program.Wait("MetersFeedback", e => Is(e, "IoNumber", 0) && Is(e, "Type", 4) && Is(e, "OutputMeterHeadroom", 65535));
                    program.Wait("MetersFeedback", e => Is(e, "IoNumber", 1) && Is(e, "Type", 4) && Is(e, "OutputMeterHeadroom", 0));
                    program.Wait("MetersFeedback", e => Is(e, "IoNumber", 2) && Is(e, "Type", 2) && Is(e, "InputSignalClipping", 1));
                    program.Wait("MetersFeedback", e => Is(e, "IoNumber", 2) && Is(e, "Type", 6) && Is(e, "OutputSignalClipping", 1));
                    program.Mark();
                    program.Wait("MetersFeedback", e => Is(e, "Index", 1) && Is(e, "IoNumber", 4) && Is(e, "OutputLoadAlarm", 1));
                    program.Wait("StatusFeedback", e => Is(e, "FaultText", "HW Fault") && Is(e, "WarningAnalog", (int)WarningEnum.Red));

                    // The hardware fault is cleared first; with standby on, the status then reads
                    // Standby in blue.
                    _amplifier.EditReadings(r => r["slows"]["ext_state"]["generic_hw_fault"] = 0);
                    program.Loader.StandbySet(1);
                    program.Mark();
                    program.Wait("StatusFeedback", e => Is(e, "FaultText", "Standby") && Is(e, "WarningAnalog", (int)WarningEnum.Blue));

                    Assert.Equal(Sellevan.Garsalin.ViewModels.Rest.Result.Success, other.SetDeviceNameAsync("Other client").Result);
                    // Another client's write reaches this loader through the value-changed
                    // broadcast, as feedback 20.
                    program.Feedback(20, e => Is(e, "DeviceName", "Other client"));
                }
                finally
                {
                    // Runs even when an assertion fails, because the amplifier process is shared
                    // with later tests: standby is turned off and the saved state file, with its
                    // readings, is written back.
                    program.Loader.StandbySet(0);
                    File.WriteAllText(_amplifier.StatePath, readings);
                }
            }
        }

        [Fact]
        public void Controls_set_and_read_back_with_their_feedback()
        {
            using (var program = new CrestronProgram())
            using (var other = AmplifierStandIn.Client())
            {
                program.ConnectAndSync();
                var loader = program.Loader;

                loader.InputGainSet(0, 40000);
                program.Feedback(3, e => Is(e, "InputNumber", 0) && Is(e, "InputValueFb", 40000));
                loader.InputGainGet(0);
                // The value goes to the amplifier as a gain and comes back as a level, and the two
                // conversions may land one step off.
                program.Feedback(3, e => Is(e, "InputNumber", 0) && Math.Abs((int)e["InputValueFb"] - 40000) <= 1);
                program.Mark();
                loader.InputGainSet(1, 10000);
                loader.InputGainSet(1, 20000);   // within 100 ms: only the last is sent
                program.Feedback(3, e => Is(e, "InputNumber", 1) && Is(e, "InputValueFb", 20000));
                // Gives any delayed send of 10000 time to arrive, so the check below would catch
                // it. Raised looks from the mark set before the two calls.
                Thread.Sleep(300);
                Assert.False(program.Raised("EventFeedback", e => Is(e, "Index", 3) && Is(e, "InputValueFb", 10000)));

                loader.InputMuteSet(1, 1);
                program.Feedback(4, e => Is(e, "InputNumber", 1) && Is(e, "InputMuteFb", 1));
                loader.InputBackupStrategyAuto(2);
                // Auto sets the backup strategy on (1), and Force sets it off (0).
                program.Feedback(1, e => Is(e, "InputNumber", 2) && Is(e, "InputBackupStrategyEnable", 1));
                loader.InputBackupStrategyForce(2);
                program.Feedback(1, e => Is(e, "InputNumber", 2) && Is(e, "InputBackupStrategyEnable", 0));
                loader.InputPrioritySet(3, 1, 5);
                program.Feedback(2, e => Is(e, "InputNumber", 3) && Is(e, "InputBackupStrategyPriority", 1) && Is(e, "InputBackupStrategyValue", 5));
                loader.InputPrioritySet(3, 1, 100);  // 100 stands for no source (-1)
                loader.InputSourceSelectionRoutingGet(3, 1);
                program.Feedback(2, e => Is(e, "InputNumber", 3) && Is(e, "InputBackupStrategyPriority", 1) && Is(e, "InputBackupStrategyValue", 100));
                // The amplifier itself holds -1 for this routing, while the loader's feedback
                // shows it as 100.
                Assert.Equal(-1, other.GetSourceSelectionSourceRouting(3, 1).Result);
                loader.InputDefaultPrioritySet(4, 2);
                program.Feedback(19, e => Is(e, "InputNumber", 4) && Is(e, "InputDefaultPriority", 2));
                loader.InputDefaultPriorityGet(4);
                program.Feedback(19, e => Is(e, "InputNumber", 4) && Is(e, "InputDefaultPriority", 2));

                loader.OutputNameSet(5, "Sub");
                program.Feedback(7, e => Is(e, "OutputNumber", 5) && Is(e, "OutputName", "Sub"));
                loader.OutputNameGet(5);
                // A set echoes the raw name. A read builds the shown name instead: output 5
                // becomes "OUT 6", followed by the name.
                program.Feedback(7, e => Is(e, "OutputNumber", 5) && Is(e, "OutputName", "OUT 6 - Sub"));
                loader.OutputGainSet(6, 30000);
                program.Feedback(8, e => Is(e, "OutputNumber", 6) && Is(e, "OutputValueFb", 30000));
                loader.OutputMuteSet(7, 1);
                program.Feedback(9, e => Is(e, "OutputNumber", 7) && Is(e, "OutputMuteFb", 1));
                loader.OutputDelaySet(0, 1500);
                program.Feedback(10, e => Is(e, "OutputNumber", 0) && Is(e, "OutputDelayFb", 1500));
                loader.OutputDelayGet(0);
                program.Feedback(10, e => Is(e, "OutputNumber", 0) && Is(e, "OutputDelayFb", 1500));
                loader.OutputPolaritySet(1, 1);
                program.Feedback(11, e => Is(e, "OutputNumber", 1) && Is(e, "OutputPolarityFb", 1));
                other.SetOutputProcessBridgeValue(2, true).Wait();
                // A bridge set by another client changes the built output name of output 2.
                program.Feedback(7, e => Is(e, "OutputNumber", 2) && Is(e, "OutputName", "OUT 3 - Bridge - Out 3"));
                loader.OutputBridgeGet(3);     // an odd output reads its even partner's bridge
                program.Feedback(7, e => Is(e, "OutputNumber", 3) && ((string)e["OutputName"]).Contains("Bridge"));
                other.SetOutputProcessBridgeValue(2, false).Wait();

                loader.MatrixLevelSet(2, 3, 50000);
                program.Feedback(12, e => Is(e, "OutputNumber", 2) && Is(e, "InputNumber", 3) && Is(e, "MatrixValueFb", 50000));
                loader.MatrixLevelGet(2, 3);
                program.Feedback(12, e => Is(e, "OutputNumber", 2) && Is(e, "InputNumber", 3) && Math.Abs((int)e["MatrixValueFb"] - 50000) <= 1);
                loader.MatrixMuteSet(2, 3, 1);
                program.Feedback(13, e => Is(e, "OutputNumber", 2) && Is(e, "InputNumber", 3) && Is(e, "MatrixMuteFb", 1));

                loader.StandbySet(1);
                program.Feedback(14, e => Is(e, "Standby", 1));
                loader.StandbyGet();
                program.Feedback(14, e => Is(e, "Standby", 1));
                loader.StandbySet(0);
                program.Feedback(14, e => Is(e, "Standby", 0));
                loader.BlinkSet(1);
                program.Feedback(15, e => Is(e, "Blink", 1));

                // These GPO and GPI values are set through the other client and put back
                // afterwards, since the amplifier process keeps them for later tests.
                other.SetGpoGeneralAsync(1, 3).Wait();
                other.SetGpiVcaAsync(0, 2).Wait();
                loader.GpxStatesGet();
                program.Feedback(16, e => Is(e, "GpxNumber", 1) && Is(e, "GpxState", 1));
                loader.GpiStateGet(2);
                program.Feedback(16, e => Is(e, "GpxNumber", 2) && Is(e, "GpxState", 7));
                other.SetGpoGeneralAsync(1, 0).Wait();
                other.SetGpiVcaAsync(0, -1).Wait();

                other.SetSpeakersConnectionsAsync("0 0 2 2 4 4 6 6").Wait();
                // Speaker 1 shares connection 0 with speaker 0, so it is not primary and takes the
                // primary's letter, A. With every connection its own, it becomes primary with its
                // own letter, B.
                program.Feedback(21, e => Is(e, "SpeakerNumber", 1) && Is(e, "SpeakerIsPrimary", 0) && Is(e, "SpeakerName", "SPK A"));
                other.SetSpeakersConnectionsAsync("0 1 2 3 4 5 6 7").Wait();
                program.Feedback(21, e => Is(e, "SpeakerNumber", 1) && Is(e, "SpeakerIsPrimary", 1) && Is(e, "SpeakerName", "SPK B"));
                loader.TaskSpeakersNamesGet(3).Wait();
                program.Feedback(22, e => Is(e, "SpeakerNumber", 3) && Is(e, "SpeakerName", "Speaker 4"));
                other.SetSpeakersApplicationAsync(2, "Foyer").Wait();
                program.Feedback(23, e => Is(e, "SpeakerNumber", 2) && Is(e, "SpeakerNote", "Foyer"));
                other.SetSpeakersApplicationAsync(2, "Speaker Application").Wait();
                // Setting the note to "Speaker Application" comes back as an empty note.
                program.Feedback(23, e => Is(e, "SpeakerNumber", 2) && Is(e, "SpeakerNote", ""));
                other.SetSpeakersDescriptionAsync(1, "Left hang").Wait();
                program.Feedback(24, e => Is(e, "SpeakerNumber", 1) && Is(e, "SpeakerDescription", "Left hang"));

                loader.AmplifierNameSet("Stage");
                program.Feedback(20, e => Is(e, "DeviceName", "Stage"));
                loader.AmplifierNameGet();
                program.Feedback(20, e => Is(e, "DeviceName", "Stage"));
            }
        }

        [Fact]
        public void Two_loaders_keep_their_live_readings_and_a_disposed_one_hears_no_more()
        {
            using (var first = new CrestronProgram())
            using (var second = new CrestronProgram())
            {
                first.ConnectAndSync();
                second.ConnectAndSync();
                first.Mark();
                // The first loader still receives live status after a second loader connects to
                // the same amplifier.
                first.Wait("StatusFeedback", e => Is(e, "FaultText", "Ready"));

                second.Loader.Dispose();
                second.Mark();
                first.Loader.AmplifierNameSet("Stage");
                first.Feedback(20, e => Is(e, "DeviceName", "Stage"));
                first.Feedback(20, e => Is(e, "DeviceName", "Stage"));   // read again on the amplifier's value-changed frame
                Thread.Sleep(1000);
                // The disposed loader must raise nothing more, even though the amplifier still
                // broadcasts the name change to the socket clients.
                Assert.False(second.Raised("EventFeedback", e => true));
            }
        }

        [Fact]
        public void Snapshot_set_locks_the_ui_until_the_amplifier_has_played_it()
        {
            using (var program = new CrestronProgram())
            {
                program.ConnectAndSync();
                // The amplifier program accepts a play only for a slot in its preset list, then
                // broadcasts the new current snapshot id. The UI must lock before and unlock
                // after.
                program.Loader.SnapshotSet(3);
                program.Wait("LockUi");
                program.Wait("UnLockUi");
                program.Feedback(25, e => Is(e, "PresetCurrent", 2));
                program.Feedback(17, e => Is(e, "Presets", 3));
            }
        }
    }

    /// <summary>ModuleLoader with no amplifier running: a collection of its own, run before or after the stand-in's.</summary>
    public class ModuleLoaderWithoutAmplifierTests
    {
        [Fact]
        public void Connect_with_nothing_listening_ends_connecting()
        {
            using (var program = new CrestronProgram())
            {
                // Nothing is expected to listen here: connecting goes 1 then 0, and no connected
                // status is ever raised.
                program.Loader.Connect(AmplifierStandIn.Host, "", "");
                program.Wait("ConnectingFeedback", e => (int)e["ConnectionStatus"] == 1);
                program.Wait("ConnectingFeedback", e => (int)e["ConnectionStatus"] == 0);
                Assert.False(program.Raised("ConnectionFeedback", e => (int)e["ConnectionStatus"] != 0));
            }
        }

        [Fact]
        public void Debug_logs_information_to_the_log_file_and_its_end_leaves_errors_only()
        {
            // user/Logs under the application root, which the Crestron library maps here to the
            // application's base directory.
            var logs = Path.Combine(Crestron.SimplSharp.CrestronIO.Directory.GetApplicationRootDirectory(), "user", "Logs");
            // lines "yyyy-MM-dd HH:mm:ss.fff zzz [LVL] message" (local time) with the text, logged since then
            int Logged(string text, DateTime since) => Directory.GetFiles(logs).Sum(f =>
            {
                // The logger may still hold the file open, so it is opened with read-write and
                // delete sharing. The timestamp format is fixed-width, so ordinal order matches
                // time order.
                using (var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                    return reader.ReadToEnd().Split('\n').Count(line => line.Contains(text) &&
                        string.CompareOrdinal(line, since.ToString("yyyy-MM-dd HH:mm:ss.fff")) >= 0);
            });
            using (var program = new CrestronProgram())
            {
                program.Loader.Connect(AmplifierStandIn.Host, "", "");   // nothing listens: the client made here fails its reads
                // Taken after Connect, so lines logged while connecting are not counted.
                var start = DateTime.Now;
                program.Loader.EnableDebug();
                program.Loader.OutputPolarityGet(0);
                Assert.Equal(1, Logged("OutputPolarityGet called", start));
                // The failing read runs asynchronously, so its exception line is polled for up to
                // five seconds.
                Assert.True(SpinWait.SpinUntil(() => Logged("Exception on GetInputProcessChannelInPolarityValue", start) == 1, 5000));
                start = DateTime.Now;
                program.Loader.DisableDebug();
                program.Loader.OutputPolarityGet(0);
                // With debug off, the information line is no longer written.
                Assert.Equal(0, Logged("OutputPolarityGet called", start));
            }
        }
    }

    /// <summary>ModuleLoader against a stand-in of its own: a collection of its own, run before or after the others.</summary>
    public class ModuleLoaderSyncTests
    {
        [Fact]
        public void A_read_that_fails_during_the_sync_ends_connecting()
        {
            // Its own amplifier process, on the same fixed ports as the shared one, with two
            // parameters removed. The amplifier program answers a READ of an unknown id with
            // result 20 and an empty STRING.
            using (new AmplifierStandIn(state =>
            {
                ((JObject)state["parameters"]).Remove("/Device/Audio/Presets/Live/InputProcess/Channels/Channel-3/Gain/Value");
                ((JObject)state["parameters"]).Remove("/Device/Audio/Presets/Live/InputProcess/Channels/Channel-5/InDelay/Value");
            }))
            using (var program = new CrestronProgram())
            {
                program.Loader.Connect(AmplifierStandIn.Host, "", "");
                // an output gain and delay that the amplifier has no value for: the reads after them go on
                program.Feedback(8, e => (int)e["OutputNumber"] == 4);
                program.Feedback(10, e => (int)e["OutputNumber"] == 6);
                program.Feedback(17, e => (int)e["Presets"] == 3);
                program.Wait("ConnectingFeedback", e => (int)e["ConnectionStatus"] == 0, 60);
                program.Loader.Disconnect();
                program.Wait("ConnectionFeedback", e => (int)e["ConnectionStatus"] == 0);
            }
        }
    }

    public class UtilitiesTests
    {
        [Fact]
        public void Speaker_names_follow_the_primary_speaker()
        {
            var connections = new[] { "0", "0", "2", "2", "2", "5", "5", "7" };
            // The letter comes from the primary's index: "2" gives C and "5" gives F, so speakers
            // that share a primary share its letter.
            Assert.Equal(new[] { "SPK A", "SPK A", "SPK C", "SPK C", "SPK C", "SPK F", "SPK F", "SPK H" },
                Enumerable.Range(0, 8).Select(i => UiNameBuilder.BuildSpeakerNameText(connections, i)));
        }

        [Fact]
        public void Output_names_show_the_bridge_and_its_primary_speaker()
        {
            var connections = new[] { "0", "0", "2", "3" };
            var bridged = new[] { true, true, false, true };
            var names = new[] { "Main", "Side", "-", "Sub" };
            // Bridged outputs 0 and 1 both show their primary's name, Main. Output 2 is not
            // bridged and its name is "-", which gives no suffix. Unbridged output 1 shows its own
            // name, and an index past the arrays gives null.
            Assert.Equal("OUT 1 - Bridge - Main", UiNameBuilder.BuildSpeakerSubNameText(connections, bridged, names, 0));
            Assert.Equal("OUT 2 - Bridge - Main", UiNameBuilder.BuildSpeakerSubNameText(connections, bridged, names, 1));
            Assert.Equal("OUT 3 ", UiNameBuilder.BuildSpeakerSubNameText(connections, bridged, names, 2));
            Assert.Equal("OUT 4 - Bridge - Sub", UiNameBuilder.BuildSpeakerSubNameText(connections, bridged, names, 3));
            Assert.Equal("OUT 2 - Side", UiNameBuilder.BuildSpeakerSubNameText(connections, new[] { true, false, false, false }, names, 1));
            Assert.Null(UiNameBuilder.BuildSpeakerSubNameText(connections, bridged, names, 4));
        }

        [Fact]
        public void A_value_changes_only_past_the_threshold_from_the_last_change()
        {
            // Starting from 10 with threshold 2: 12 differs by exactly 2, so it is no change and
            // the reference stays 10. 12.5 differs by 2.5, so it changes and becomes the
            // reference. 10.5 then differs by 2, no change, and 10 differs by 2.5, a change.
            var detector = new ValueChangeDetector(10, 2);
            Assert.False(detector.HasValueChanged(12));
            Assert.True(detector.HasValueChanged(12.5));
            Assert.False(detector.HasValueChanged(10.5));
            Assert.True(detector.HasValueChanged(10));
        }
    }
}
