// Stand-in for the serilog_sinks_crestronconsole Serilog sink, which no registry serves:
// it writes each rendered event to Crestron's console.
using Crestron.SimplSharp;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace serilog_sinks_crestronconsole
{
    public class CrestronConsoleSink : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            var exception = logEvent.Exception == null ? "" : " " + logEvent.Exception;
            CrestronConsole.PrintLine($"[{logEvent.Timestamp:HH:mm:ss} {logEvent.Level}] {logEvent.RenderMessage()}{exception}");
        }
    }

    public static class CrestronConsoleSinkExtensions
    {
        public static LoggerConfiguration CrestronConsoleSink(this LoggerSinkConfiguration sinkConfiguration) =>
            sinkConfiguration.Sink(new CrestronConsoleSink());
    }
}
