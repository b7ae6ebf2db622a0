/*
 * Starts the built amplifier program as a separate dotnet process on a fresh temporary copy of
 * tests/amplifier-state.json. The constructor blocks until the process reports that it listens;
 * Dispose kills it and deletes the copy. Clients are built through the static Client, and
 * EditReadings changes the live readings while the process runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Sellevan.Garsalin;
using Serilog;
using Xunit;

namespace Garsalin.Tests
{
    /// <summary>Runs the amplifier stand-in from its build on a copy of tests/amplifier-state.json.</summary>
    public sealed class AmplifierStandIn : IDisposable
    {
        /// <summary>
        /// The amplifier program listens on every address: port 4843 for HTTPS and the WebSocket,
        /// 8004 for UDP.
        /// </summary>
        public const string Host = "localhost";
        /// <summary>
        /// A logger with no sinks, so the library's logging during tests is dropped.
        /// </summary>
        public static readonly Serilog.Core.Logger Log = new LoggerConfiguration().CreateLogger();
        readonly Process _process;

        public AmplifierStandIn() : this(state => { })
        {
        }

        /// <summary>Runs it on the test state as edited.</summary>
        internal AmplifierStandIn(Action<JObject> editState)
        {
            // The folder of the test assembly. The loop walks up from it until a folder holds
            // Garsalin.slnx, which is taken as the repository root.
            var testDir = Path.GetDirectoryName(new Uri(typeof(AmplifierStandIn).Assembly.CodeBase).LocalPath);
            var root = testDir;
            while (!File.Exists(Path.Combine(root, "Garsalin.slnx")))
                root = Path.GetDirectoryName(root);
            // The name of the parent of the test folder, e.g. Debug for bin/Debug/<framework>. The
            // amplifier program's build is looked for under that same configuration name.
            var configuration = Path.GetFileName(Path.GetDirectoryName(testDir));
            // A new file for each instance, so edits never touch the shared test state.
            StatePath = Path.Combine(Path.GetTempPath(), $"amplifier-state-{Guid.NewGuid():N}.json");
            var state = JObject.Parse(File.ReadAllText(Path.Combine(root, "tests", "amplifier-state.json")));
            editState(state);
            File.WriteAllText(StatePath, state.ToString());
            var dll = Path.Combine(root, "stubs", "Amplifier", "bin", configuration, "net10.0", "Amplifier.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" \"{StatePath}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Reads output until a line containing "listening". The amplifier program prints that
            // line only after StartAsync, so its ports are open when this returns. If the output
            // ends first, line is null and the assert fails.
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            Assert.NotNull(line);
            // Keeps draining stdout so the program's console line for each request cannot fill the
            // pipe and block it.
            Task.Run(() => _process.StandardOutput.ReadToEnd());
        }

        public string StatePath { get; }

        /// <summary>A client of the stand-in, through the library's own classes.</summary>
        public static AmplifierApi Client(string username = "garsalin", string password = "garsalin") =>
            new AmplifierApi($"https://{Host}:4843", new RestRequestSerializer("client-test", Log), new RestResponseSerializer(Log), Log,
                username, password);

        /// <summary>Rewrites the live readings in the state file, which the stand-in reads anew every second.</summary>
        public void EditReadings(Action<JObject> edit)
        {
            // Only the readings are read again from the file, once a second for each socket
            // client. Parameters live in the process's memory, so editing them here after start
            // changes nothing. A read that catches a half-written file fails to parse and skips
            // that tick.
            var state = JObject.Parse(File.ReadAllText(StatePath));
            edit((JObject)state["readings"]);
            File.WriteAllText(StatePath, state.ToString());
        }

        public void Dispose()
        {
            // Waits for the process to exit before deleting the file it reads.
            _process.Kill();
            _process.WaitForExit();
            File.Delete(StatePath);
        }
    }

    [CollectionDefinition("amplifier")]
    public class AmplifierCollection : ICollectionFixture<AmplifierStandIn>
    {
    }
}
