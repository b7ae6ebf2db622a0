/*
 * Runs one of three console modes chosen by the command-line arguments: a SIMPL+ module driven by
 * input lines, a ModuleLoader driven by method-call lines, or a one-shot amplifier discovery. In
 * the first two modes standard input is read line by line until it ends, and each line becomes a
 * join assignment or a reflected method call while the module's outputs or the loader's events are
 * printed to standard output. A line that cannot be applied is reported on standard error and
 * reading goes on. The exit code is 0 on success, 1 when discovery finds nothing and 2 for bad
 * arguments or an unknown module.
 */
using System;
using System.Linq;
using Crestron.Logos.SplusObjects;
using Module.Garsalin;
using Sellevan.Garsalin;
using Serilog;

namespace Host
{
    /// <summary>
    /// Does what the Crestron processor does for this package: creates a SIMPL+ module, starts it and routes
    /// signal changes to it by join number, or drives ModuleLoader as a Crestron program does, reading the
    /// changes and calls from standard input; or runs the amplifier discovery.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// StartSplusModule finds a module only among these types, by their type name, so a module
        /// missing from this array cannot be started.
        /// </summary>
        static readonly Type[] SplusModules =
        {
            typeof(UserModule_GALDARIX.UserModuleClass_GALDARIX),
            typeof(UserModule_EVVAZO.UserModuleClass_EVVAZO),
            typeof(UserModule_VELSAZA.UserModuleClass_VELSAZA),
            typeof(UserModule_NORLAVIK.UserModuleClass_NORLAVIK)
        };

        public static int Main(string[] args)
        {
            // The first word and the argument count must both match, so "splus" with a missing
            // name falls through to the usage message and exit code 2.
            if (args.Length == 2 && args[0] == "splus")
                return RunSplus(args[1]);
            if (args.Length == 4 && args[0] == "amp")
                return RunAmp(args[1], args[2], args[3]);
            if (args.Length == 3 && args[0] == "discover")
                return RunDiscovery(args[1], args[2]);
            Console.Error.WriteLine("usage: Host splus GALDARIX|EVVAZO|VELSAZA|NORLAVIK | amp HOST USER PASSWORD | discover APPNAME SESSION");
            return 2;
        }

        /// <summary>Creates UserModuleClass_NAME, initialises it and runs its FunctionMain; null for an unknown module.</summary>
        public static SplusObject StartSplusModule(string name, Action<char, uint, string> outputChanged)
        {
            // The name is matched case-sensitively: "EVVAZO" finds UserModuleClass_EVVAZO, while
            // "evvazo" finds nothing and gives null.
            var type = SplusModules.FirstOrDefault(t => t.Name == "UserModuleClass_" + name);
            if (type == null)
                return null;
            // The type is created through reflection, so it needs a public constructor taking
            // (string, string, CrestronStringEncoding), or Activator throws.
            var module = (SplusObject)Activator.CreateInstance(type, name, "1", CrestronStringEncoding.eEncodingASCII);
            // The handler is attached before initialisation and FunctionMain, so outputs that the
            // module sets during start-up also reach the callback.
            module.OutputChanged += outputChanged;
            module.LogosSplusInitialize();
            module.LogosSimplSharpInitialize();
            module.FunctionMain(null);
            return module;
        }

        /// <summary>Sets one input from a line "d JOIN 0|1", "a JOIN VALUE" or "s JOIN TEXT"; false for a malformed line or an unknown join.</summary>
        public static bool SetSplusInput(SplusObject module, string line)
        {
            // The split stops at three parts, so string text keeps its spaces: "s 5 hello world"
            // gives "s", "5" and "hello world".
            var parts = line.Trim().Split(new[] { ' ' }, 3);
            if (parts.Length < 3 || !uint.TryParse(parts[1], out var join))
                return false;
            switch (parts[0])
            {
                // Only 0 or 1 is accepted here, so "d 3 2" returns false rather than setting the
                // input; a parse failure, an unknown kind or an unknown join also falls to the
                // default case.
                case "d" when ushort.TryParse(parts[2], out var digital) && digital <= 1 && module.m_DigitalInputList.TryGetValue(join, out var d):
                    d.Value = digital;
                    return true;
                case "a" when ushort.TryParse(parts[2], out var analog) && module.m_AnalogInputList.TryGetValue(join, out var a):
                    a.UshortValue = analog;
                    return true;
                case "s" when module.m_StringInputList.TryGetValue(join, out var s):
                    s.Value = parts[2];
                    return true;
                default:
                    return false;
            }
        }

        static int RunSplus(string name)
        {
            var module = StartSplusModule(name, (kind, join, value) => Console.WriteLine($"{kind} {join} = {value}"));
            if (module == null)
            {
                Console.Error.WriteLine($"unknown module: {name}");
                return 2;
            }
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Blank lines are skipped silently, and the loop ends only when standard input is
                // closed.
                if (line.Trim().Length > 0 && !SetSplusInput(module, line))
                    Console.Error.WriteLine($"not an input line or an unknown join: {line}");
            }
            return 0;
        }

        static int RunAmp(string host, string username, string password)
        {
            var loader = new ModuleLoader();
            loader.EventFeedback += (sender, e) => PrintEvent("EventFeedback", e);
            loader.MetersFeedback += (sender, e) => PrintEvent("MetersFeedback", e);
            loader.StatusFeedback += (sender, e) => PrintEvent("StatusFeedback", e);
            loader.ConnectionFeedback += (sender, e) => PrintEvent("ConnectionFeedback", e);
            loader.ConnectingFeedback += (sender, e) => PrintEvent("ConnectingFeedback", e);
            loader.LockUi += (sender, e) => Console.WriteLine("LockUi");
            loader.UnLockUi += (sender, e) => Console.WriteLine("UnLockUi");
            // Every handler is attached before Connect, so any feedback raised while connecting is
            // printed too.
            loader.Connect(host, username, password);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0 && !CallModuleLoader(loader, line))
                    Console.Error.WriteLine($"not a call of ModuleLoader: {line}");
            }
            return 0;
        }

        /// <summary>Prints an event with its first field (Index, FaultText or ConnectionStatus) and the others that are set (not 0, not empty).</summary>
        static void PrintEvent(string name, EventArgs e)
        {
            // The first property is always kept; any later one is dropped only when it is null or
            // a ushort equal to 0, so an empty string is still printed, as Name="".
            var fields = e.GetType().GetProperties()
                .Select((p, i) => (p.Name, Value: p.GetValue(e), First: i == 0))
                .Where(f => f.First || !(f.Value == null || f.Value is ushort number && number == 0))
                .Select(f => f.Value is string text ? $"{f.Name}=\"{text}\"" : $"{f.Name}={f.Value}");
            Console.WriteLine($"{name} {string.Join(" ", fields)}");
        }

        /// <summary>Calls the public method of ModuleLoader that a line "METHOD ARG..." names, with ushort or string
        /// arguments (the last string takes the rest of the line); false for a malformed line or an unknown method.</summary>
        public static bool CallModuleLoader(ModuleLoader loader, string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            // Only methods declared on ModuleLoader itself are tried, so inherited ones such as
            // ToString cannot be called; each overload with the name is tried in turn until one
            // accepts the words.
            foreach (var method in typeof(ModuleLoader).GetMethods().Where(m => m.Name == parts[0] && m.DeclaringType == typeof(ModuleLoader)))
            {
                var parameters = method.GetParameters();
                // Splitting into as many pieces as there are parameters makes the last piece keep
                // the rest of the line: for (ushort, string), "Foo 3 a b" gives "3" and "a b". A
                // parameterless method ignores any text after its name, and "Foo" alone passes ""
                // to a single string parameter.
                var words = parameters.Length == 0 ? new string[0] : (parts.Length > 1 ? parts[1] : "").Split(new[] { ' ' }, parameters.Length);
                if (words.Length != parameters.Length)
                    continue;
                var arguments = new object[words.Length];
                for (var i = 0; i < words.Length; i++)
                {
                    // A parameter that is neither string nor ushort, or a word that is not a
                    // ushort, leaves its slot null, so the overload is skipped at the next check.
                    if (parameters[i].ParameterType == typeof(string))
                        arguments[i] = words[i];
                    else if (parameters[i].ParameterType == typeof(ushort) && ushort.TryParse(words[i], out var number))
                        arguments[i] = number;
                }
                if (arguments.Any(argument => argument == null))
                    continue;
                // MethodInfo.Invoke wraps an exception from the method in
                // TargetInvocationException; it is not caught here and ends RunAmp.
                method.Invoke(loader, arguments);
                return true;
            }
            return false;
        }

        static int RunDiscovery(string applicationName, string sessionIdentifier)
        {
            var found = false;
            // The logger is built from an empty configuration, so it has no sinks and anything
            // that discovery logs is discarded.
            using (var discovery = new AmplifierDiscovery(applicationName, sessionIdentifier, new LoggerConfiguration().CreateLogger()))
            {
                discovery.AmplifierFound += (address, amplifier) =>
                {
                    found = true;
                    Console.WriteLine($"{address} model {amplifier?.Model} firmware {amplifier?.FwVersion} serial {amplifier?.SerialNumber}");
                };
                discovery.StartDiscovery();
            }
            // found is read only after the using block has disposed the discovery, so only
            // amplifiers reported before then count.
            if (!found)
                Console.WriteLine("no amplifier answered");
            return found ? 0 : 1;
        }
    }
}
