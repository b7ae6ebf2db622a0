using System;
using System.Linq;
using Crestron.Logos.SplusObjects;

namespace Host
{
    /// <summary>
    /// Does what the Crestron processor does for this package: creates a module, starts it and routes
    /// signal changes to it by join number, reading them from standard input.
    /// </summary>
    public static class Program
    {
        static readonly Type[] SplusModules =
        {
            typeof(UserModule_GALDARIX.UserModuleClass_GALDARIX),
            typeof(UserModule_EVVAZO.UserModuleClass_EVVAZO),
            typeof(UserModule_VELSAZA.UserModuleClass_VELSAZA),
            typeof(UserModule_NORLAVIK.UserModuleClass_NORLAVIK)
        };

        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "splus")
                return RunSplus(args[1]);
            Console.Error.WriteLine("usage: Host splus GALDARIX|EVVAZO|VELSAZA|NORLAVIK");
            return 2;
        }

        /// <summary>Creates UserModuleClass_NAME, initialises it and runs its FunctionMain; null for an unknown module.</summary>
        public static SplusObject StartSplusModule(string name, Action<char, uint, string> outputChanged)
        {
            var type = SplusModules.FirstOrDefault(t => t.Name == "UserModuleClass_" + name);
            if (type == null)
                return null;
            var module = (SplusObject)Activator.CreateInstance(type, name, "1", CrestronStringEncoding.eEncodingASCII);
            module.OutputChanged += outputChanged;
            module.LogosSplusInitialize();
            module.LogosSimplSharpInitialize();
            module.FunctionMain(null);
            return module;
        }

        /// <summary>Sets one input from a line "d JOIN 0|1", "a JOIN VALUE" or "s JOIN TEXT"; false for a malformed line or an unknown join.</summary>
        public static bool SetSplusInput(SplusObject module, string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3);
            if (parts.Length < 3 || !uint.TryParse(parts[1], out var join))
                return false;
            switch (parts[0])
            {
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
                if (line.Trim().Length > 0 && !SetSplusInput(module, line))
                    Console.Error.WriteLine($"not an input line or an unknown join: {line}");
            }
            return 0;
        }
    }
}
