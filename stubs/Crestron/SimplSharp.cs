// Stand-in for Crestron's SIMPL# library (Crestron.SimplSharp), which no registry serves:
// only the members that this package's modules use, over .NET's own primitives.
using System;
using System.Threading;

namespace Crestron.SimplSharp
{
    public class CCriticalSection
    {
    }

    public class CEvent
    {
        readonly ManualResetEvent _event = new ManualResetEvent(false);

        public void Close() => _event.Close();
        public bool Reset() => _event.Reset();
        public bool Set() => _event.Set();
        public bool Wait(int timeOutInMs) => _event.WaitOne(timeOutInMs);
    }

    public class CMutex
    {
        readonly Mutex _mutex = new Mutex();

        public void Close() => _mutex.Close();
        public void ReleaseMutex() => _mutex.ReleaseMutex();
        public bool WaitForMutex() => _mutex.WaitOne();
    }

    public static class CrestronConsole
    {
        public static void PrintLine(string message) => Console.WriteLine(message);
    }

    public enum eDevicePlatform
    {
        Appliance,
        Server
    }

    public static class CrestronEnvironment
    {
        // This stand-in runs on a server, as a virtual control processor does, not on an appliance.
        public static eDevicePlatform DevicePlatform => eDevicePlatform.Server;
    }

    public static class InitialParametersClass
    {
        public static string RoomId { get; set; } = "";
        public static bool ResolveHostName { get; set; }
    }

    public class Stopwatch : System.Diagnostics.Stopwatch
    {
    }
}

namespace Crestron.SimplSharp.CrestronIO
{
    public static class Directory
    {
        public static string GetApplicationDirectory() => AppDomain.CurrentDomain.BaseDirectory;
        public static string GetApplicationRootDirectory() => AppDomain.CurrentDomain.BaseDirectory;
    }
}

namespace Amib.Threading
{
    // Crestron's thread pool; present so that a module's "using Amib.Threading" resolves.
    public class SmartThreadPool
    {
    }
}
