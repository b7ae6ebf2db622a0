using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Crestron.Logos.SplusObjects;
using Xunit;

namespace Garsalin.Tests
{
    /// <summary>Drives each SIMPL+ module as the host does, by join number, and reads its outputs.</summary>
    public class SplusModuleTests
    {
        readonly ConcurrentDictionary<string, string> _outputs = new ConcurrentDictionary<string, string>();
        SplusObject _module;

        /// <summary>
        /// Every output the module reports is stored under its kind and join, such as "a0" or "d9",
        /// and a later value replaces an earlier one. The dictionary is concurrent because outputs
        /// can arrive after the test's own call returns, as the pulse reset does.
        /// </summary>
        void Start(string name) => _module = Host.Program.StartSplusModule(name, (kind, join, value) => _outputs[$"{kind}{join}"] = value);

        void Set(params string[] lines)
        {
            foreach (var line in lines)
                Assert.True(Host.Program.SetSplusInput(_module, line), line);
        }

        /// <summary>
        /// Null means the join was never reported, which is not the same as an empty string output.
        /// </summary>
        string Out(string key) => _outputs.TryGetValue(key, out var value) ? value : null;

        [Fact]
        public void GALDARIX_input_status_follows_load_alarm_clipping_and_presence()
        {
            Start("GALDARIX");
            // Before any input, all eight status outputs already read 5.
            Assert.All(Enumerable.Range(0, 8), i => Assert.Equal("5", Out("a" + i)));

            Set("d 0 1");                  // channel 1: signal only
            Assert.Equal("2", Out("a0"));
            Set("d 17 1");                 // channel 2: clipping without alarm
            Assert.Equal("1", Out("a1"));
            Set("d 1 1");                  // presence while clipping keeps clipping
            Assert.Equal("1", Out("a1"));
            Set("d 17 0");                 // clipping gone, signal stays
            Assert.Equal("2", Out("a1"));
            Set("d 10 1", "d 18 1");       // channel 3: load alarm wins over clipping
            Assert.Equal("0", Out("a2"));
            Set("d 10 0");                 // alarm gone while clipping
            Assert.Equal("1", Out("a2"));
            Set("d 18 0");                 // clipping gone, no signal
            Assert.Equal("5", Out("a2"));
            Set("d 3 1", "d 11 1", "d 11 0");  // channel 4: alarm gone with signal only
            Assert.Equal("2", Out("a3"));
            Set("d 12 1", "d 12 0");           // channel 5: alarm gone with nothing
            Assert.Equal("5", Out("a4"));
            Set("d 0 0");
            Assert.Equal("5", Out("a0"));
        }

        [Fact]
        public void NORLAVIK_input_status_follows_clipping_and_presence()
        {
            Start("NORLAVIK");
            Assert.All(Enumerable.Range(0, 8), i => Assert.Equal("5", Out("a" + i)));

            Set("d 7 1");
            Assert.Equal("2", Out("a7"));
            Set("d 15 1");
            Assert.Equal("0", Out("a7"));
            Set("d 15 0");
            Assert.Equal("2", Out("a7"));
            Set("d 9 1", "d 1 1");         // presence while clipping keeps the clipping status
            Assert.Equal("0", Out("a1"));
            Set("d 1 0");
            Assert.Equal("5", Out("a1"));
            Set("d 9 0");
            Assert.Equal("5", Out("a1"));
        }

        [Fact]
        public void VELSAZA_update_joins_each_primary_speaker_with_the_ones_up_to_the_next_primary()
        {
            Start("VELSAZA");
            Set("d 1 1", "d 3 1", "d 0 1");
            // SPEAKERJOIN_n[p] is digital output 8(n-1) + p-1: speakers 1-2 follow primary 1, 3-8 follow primary 3
            Assert.Equal(new[] { "1", "1", "0", "0", "0", "0", "0", "0" }, Enumerable.Range(1, 8).Select(n => Out("d" + (8 * (n - 1)))));
            // Speaker 2 under primary 2 is join 8*1 + 1 = 9; speaker 2 is not a primary, so it
            // stays 0.
            Assert.Equal("0", Out("d9"));
            Assert.Equal(new[] { "1", "1", "1", "1", "1", "1" }, Enumerable.Range(3, 6).Select(n => Out("d" + (8 * (n - 1) + 2))));

            // The update input is dropped first so that raising it again is a new change.
            Set("d 0 0", "d 3 0", "d 0 1");  // speaker 3 no longer primary: its group is gone
            Assert.Equal(new[] { "0", "0", "0", "0", "0", "0" }, Enumerable.Range(3, 6).Select(n => Out("d" + (8 * (n - 1) + 2))));
            // Speaker 3 now follows primary 1, at join 8*2 + 0 = 16.
            Assert.Equal("1", Out("d16"));
        }

        [Fact]
        public void EVVAZO_recall_selects_the_snapshot_enables_recall_and_pulses_the_change()
        {
            Start("EVVAZO");
            Assert.Equal("0", Out("d0"));
            Set("s 2 Morning", "s 3 Evening*", "a 1 2");

            Set("a 0 2");                   // the current snapshot, modified: nothing to recall
            Assert.Equal("Evening*", Out("s0"));
            Assert.Equal("0", Out("d0"));
            Assert.Equal("1", Out("d1"));
            // The change pulse must have dropped again within 400 ms.
            Thread.Sleep(400);
            Assert.Equal("0", Out("d1"));

            Set("a 0 1");                   // another snapshot
            Assert.Equal("Morning", Out("s0"));
            Assert.Equal("1", Out("d0"));

            Set("s 3 Evening", "a 0 2");    // the current snapshot, unmodified
            Assert.Equal("1", Out("d0"));

            Set("a 0 0");                   // none selected
            Assert.Equal("", Out("s0"));
            Assert.Equal("0", Out("d0"));
        }

        [Fact]
        public void Host_refuses_unknown_modules_malformed_lines_and_unknown_joins()
        {
            Assert.Null(Host.Program.StartSplusModule("NOPE", (k, j, v) => { }));
            Start("GALDARIX");
            // Join 99 does not exist, analog join 0 is refused for this module, and "d x" has no
            // value.
            Assert.False(Host.Program.SetSplusInput(_module, "d 99 1"));
            Assert.False(Host.Program.SetSplusInput(_module, "a 0 1"));
            Assert.False(Host.Program.SetSplusInput(_module, "d x"));
        }
    }
}
