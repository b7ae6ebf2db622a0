/*
 * Controls one networked amplifier from a Crestron program. It checks the connection over HTTPS,
 * reads device state through AmplifierApi, keeps that state current over a websocket, and reports
 * everything to the program through the Feedback events. Connect tests the credentials, publishes
 * device info, starts a timer that opens and periodically reopens the websocket, and then runs
 * GetCurrentState, which reads input, output, matrix, GPIO, standby and preset values in a fixed
 * order. Meter and slow websocket messages become MetersFeedback and status-pill updates here;
 * value-change messages go to ValueChangedEventManager, whose events call the matching Get wrapper
 * to re-read that value over REST. Gain and matrix-level writes are debounced per channel with 100
 * ms one-shot timers, while the other Set methods publish feedback only when the amplifier reports
 * success.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Sellevan.Garsalin;
using Serilog;
using Serilog.Core;
using serilog_sinks_crestronconsole;
using Sellevan.Garsalin.Helpers;
using Sellevan.Garsalin.ViewModels.Socket.Slow;
using Sellevan.Garsalin.ViewModels.Rest;
using Sellevan.Garsalin.ViewModels.Socket;
using Serilog.Events;

namespace Module.Garsalin
{
    /// <summary>
    /// Owns one AmplifierApi client and one websocket session at a time. Connect replaces both, and
    /// Dispose releases the timers, event subscriptions, client and module logger.
    /// </summary>
    public class ModuleLoader : IDisposable
    {
        /// <summary>
        /// REST client built by Connect for the current host and credentials. Every Task method
        /// calls it without a null check, so Connect must run before any of them.
        /// </summary>
        private AmplifierApi _amplifier;
        /// <summary>
        /// Fires once straight away and then on every period, opening a fresh websocket session on
        /// each tick. The 30-second silence check also runs inside its callback.
        /// </summary>
        private Timer _websocketTimer;
        /// <summary>
        /// Mute state of the eight outputs, kept by the output mute get and successful set paths.
        /// When all eight are true, the status pill shows All Outputs Muted.
        /// </summary>
        private bool[] _outputMutes;
        /// <summary>
        /// Passed to the websocket timer callback, which returns at once after this is cancelled.
        /// Disconnect and Dispose cancel it.
        /// </summary>
        private CancellationTokenSource _websocketCancellation;
        /// <summary>
        /// Makes SubscribeToEvents add each handler at most once, and makes UnsubscribeFromEvents
        /// remove handlers only after they were added.
        /// </summary>
        private bool _eventsSubscribed;
        /// <summary>
        /// Set by OnConnected and cleared by OnDisconnect and OnCredentialFail. Connect reads it
        /// right after TestConnection, and the output gain and matrix level wrappers ignore input
        /// while it is false.
        /// </summary>
        private bool _connected;
        /// <summary>
        /// Last known standby state, from a standby read or a successful set. It shows Standby on
        /// the status pill when no alarm check ranks above it.
        /// </summary>
        private bool _standBySet;
        /// <summary>
        /// Created on the first Connect and reused afterwards; it only times the connection stages
        /// written to the log.
        /// </summary>
        private Stopwatch _stopwatch;
        /// <summary>
        /// Last reported meter readings per channel. It is created on the first status update and
        /// compared against each new message, so meter events go out only on a change.
        /// </summary>
        private Meters[] _meterHistory;
        /// <summary>
        /// Bridge flag per output. An odd output takes its even partner's value, and any change
        /// triggers a rebuild of that output's displayed name.
        /// </summary>
        private bool[] _bridged;
        /// <summary>
        /// Entries of the space-separated speaker connection answer; output i counts as primary
        /// when entry i equals i. The default of 0 to 7 treats every output as primary.
        /// </summary>
        private string[] _speakerPrimaryArray;
        /// <summary>
        /// Raw channel name last read for each output, combined with the bridge and primary data to
        /// build the displayed name.
        /// </summary>
        private string[] _speakerNames;
        /// <summary>
        /// Time of the last websocket payload that passed the null and special-action checks. The
        /// websocket timer compares it against a 30-second limit.
        /// </summary>
        private DateTime _lastMsgReceived;
        /// <summary>
        /// True when Connect substituted default credentials because both were empty; OnConnected
        /// then reports status 3 instead of 1.
        /// </summary>
        private bool _defaultCredentials;
        /// <summary>
        /// True from the start of Connect or GetCurrentStateDelay until GetCurrentState finishes,
        /// or until a failed Connect clears it. While true, Disconnect refuses to run and the
        /// silence watchdog does not disconnect.
        /// </summary>
        private bool _connecting;
        /// <summary>
        /// Set by Disconnect and cleared by Connect. While set, incoming websocket messages cannot
        /// mark the module connected again.
        /// </summary>
        private bool _disconnecting;
        /// <summary>
        /// Preset names by number from the last preset list. SnapshotSet strips an asterisk from a
        /// name when that preset is played, and ClearSnapshots overwrites entries with the text
        /// null without removing their keys.
        /// </summary>
        private Dictionary<int, string> _presets;
        /// <summary>
        /// Module logger. EnableDebug and DisableDebug dispose it and build a new one, and the
        /// client logger always forwards to whichever instance is current.
        /// </summary>
        private Logger _sellevanLogger;
        /// <summary>
        /// Logger handed to AmplifierApi and the websocket classes. At Verbose it passes every
        /// event on, so the current module logger's level alone decides what gets written.
        /// </summary>
        private readonly Logger _clientLogger;
        /// <summary>
        /// Path given to every rolling file sink; the constructor sets it once from the platform.
        /// </summary>
        private readonly string _logFolder;
        /// <summary>
        /// Disposes the current module logger and builds one that writes Debug and above to the
        /// daily file and to the Crestron console. Replacing the field is enough, because
        /// CurrentLoggerSink reads it on every event.
        /// </summary>
        public void EnableDebug()
        {
            _sellevanLogger?.Dispose();
            _sellevanLogger = new LoggerConfiguration()
                .WriteTo.File(_logFolder, rollingInterval: RollingInterval.Day)
                .WriteTo.CrestronConsoleSink()
                .MinimumLevel.Debug()
                .CreateLogger();
        }

        /// <summary>
        /// Replaces the module logger with one that writes Error and above to the daily file only,
        /// so module output stops reaching the console after this call.
        /// </summary>
        public void DisableDebug()
        {
            _sellevanLogger?.Dispose();
            _sellevanLogger = new LoggerConfiguration()
                .WriteTo.File(_logFolder, rollingInterval: RollingInterval.Day)
                .MinimumLevel.Error()
                .CreateLogger();
        }

        /// <summary>
        /// Latest requested gain per input. A set is scheduled only when the value differs from the
        /// one stored here, and a pending timer sends only if its value is still the one stored
        /// here.
        /// </summary>
        private ConcurrentDictionary<ushort, ushort> _lastValueDictionaryInputs = new ConcurrentDictionary<ushort, ushort>();
        private ConcurrentDictionary<ushort, ushort> _lastValueDictionaryOutputs = new ConcurrentDictionary<ushort, ushort>();
        /// <summary>
        /// Keyed by output in the high byte and input in the low byte, as built in
        /// TaskMatrixLevelSet.
        /// </summary>
        private ConcurrentDictionary<ushort, ushort> _lastValueDictionaryMatrix = new ConcurrentDictionary<ushort, ushort>();
        /// <summary>
        /// The pending 100 ms debounce timer for each input; a newer value disposes it and puts a
        /// new timer in its place.
        /// </summary>
        private ConcurrentDictionary<ushort, Timer> _valueChangeTimersInputs = new ConcurrentDictionary<ushort, Timer>();
        private ConcurrentDictionary<ushort, Timer> _valueChangeTimersOutputs = new ConcurrentDictionary<ushort, Timer>();
        private ConcurrentDictionary<ushort, Timer> _valueChangeTimersMatrix = new ConcurrentDictionary<ushort, Timer>();
        /// <summary>
        /// Each lock guards the disposal of the old timer and the store of the latest value for one
        /// of the three debounced kinds.
        /// </summary>
        private object _lockSetMatrixValue = new object();
        private object _lockSetOutputValue = new object();
        private object _lockSetInputValue = new object();

        /// <summary>
        /// Held by Connect while it starts the device info read, the websocket timer and the state
        /// sync.
        /// </summary>
        private object _connectingLock = new object();
        /// <summary>
        /// Builds the loggers, installs the certificate handling, subscribes to value-change events
        /// and fills the per-output arrays with eight defaults. It makes no network call, so
        /// Connect has to follow before any Task method is used.
        /// </summary>
        public ModuleLoader()
        {
            // On a server platform, logs go under the application root's user folder; elsewhere
            // the path is built from the room id.
            if (CrestronEnvironment.DevicePlatform == eDevicePlatform.Server)
            {
                _logFolder = System.IO.Path.Combine(Directory.GetApplicationRootDirectory(), "user/Logs/");
            }
            else
            {
                _logFolder = System.IO.Path.Combine(Directory.GetApplicationDirectory(), "/user/" + InitialParametersClass.RoomId + "/Logs/");
            }
            // Starts at Information level, writing to both the daily file and the console, until
            // EnableDebug or DisableDebug replaces it.
            _sellevanLogger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File(_logFolder, rollingInterval: RollingInterval.Day)
                .WriteTo.CrestronConsoleSink()
                .CreateLogger();
            // CurrentLoggerSink routes each event to the module logger at the moment it is
            // written, so library logging follows later debug switches without rebuilding
            // AmplifierApi.
            _clientLogger = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.Sink(new CurrentLoggerSink(this))
                .CreateLogger();

            // Both settings apply to the whole process through ServicePointManager and accept
            // every server certificate. They therefore affect any other HTTPS request made in the
            // same process, not only this module's.
            ServicePointManager.CertificatePolicy = new IgnoreCertificatePolicy();
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => true;
            // Subscribing before any connection exists lets websocket value changes reach the Get
            // handlers as soon as the first session starts delivering them.
            SubscribeToEvents();

            // Eight entries each, matching the eight channels that GetCurrentState loops over and
            // the meter code indexes.
            _outputMutes = new[] { false, false, false, false, false, false, false, false };
            _bridged = new[] { false, false, false, false, false, false, false, false };
            _speakerPrimaryArray = new[] { "0", "1", "2", "3", "4", "5", "6", "7" };
            _speakerNames = new[] { "", "", "", "", "", "", "", "" };
            _presets = new Dictionary<int, string>();
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            Console.WriteLine($"Assembly version: {version}");
            CrestronConsole.PrintLine($"Garsalin ModuleLoaded:  {version}");
        }

        /// <summary>
        /// Most state reaches the program through EventFeedback, and Index tells which fields are
        /// filled; for example, Index 3 carries InputNumber and InputValueFb.
        /// </summary>
        public event EventHandler<FeedbackEventArgs> EventFeedback;
        public event EventHandler<MetersEventArgs> MetersFeedback;
        public event EventHandler<StatusEventArgs> StatusFeedback;
        public event EventHandler<ConnectionEventArgs> ConnectionFeedback;
        public event EventHandler<ConnectingEventArgs> ConnectingFeedback;
        /// <summary>
        /// LockUi is raised when a preset starts playing. UnLockUi is raised when the amplifier
        /// reports a current or modified snapshot.
        /// </summary>
        public event EventHandler LockUi;
        public event EventHandler UnLockUi;
        /// <summary>
        /// Raises ConnectingFeedback 1 and tests the host over HTTPS. Only if the test sets
        /// _connected does it go on to read device info, start the websocket timer and sync state.
        /// Otherwise it clears _connecting and raises ConnectingFeedback 0 straight away.
        /// </summary>
        public void Connect(string host, string username, string password)
        {
            // Cleared so that messages from the new session can mark the module connected again.
            _disconnecting = false;
            if (_stopwatch == null)
            {
                _stopwatch = new Stopwatch();
            }
            _stopwatch.Reset();
            _stopwatch.Start();
            _connecting = true;
            OnConnectingFeedback(new ConnectingEventArgs { ConnectionStatus = 1 });
            _sellevanLogger.Information($"Connecting Start {_stopwatch?.ElapsedMilliseconds} ");

            // Default credentials are used only when both the user name and the password are
            // empty; if just one is empty, the values are sent as given.
            if (string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password))
            {
                username = "garsalin";
                password = "garsalin";
                _defaultCredentials = true;
            }
            else
            {
                _defaultCredentials = false;
            }
            // A new client is built on every Connect, on port 4843 over HTTPS, with the same
            // client logger used for requests and responses.
            _amplifier = new AmplifierApi
                ("https://" + host + ":4843",
                    new RestRequestSerializer("client-x1", _clientLogger),
                    new RestResponseSerializer(_clientLogger),
                    _clientLogger,
                    username,
                    password);

            // TestConnection reports its outcome through _connected rather than a return value. An
            // exception that it only logs leaves _connected as it was.
            TestConnection();
            if (_connected)
            {
                // GetAmplifierInfo and GetCurrentState return tasks that are not awaited here.
                // Each runs until its first await before the next step, and the rest of its
                // requests continue after the lock is released; _connecting stays true until
                // GetCurrentState finishes.
                lock (_connectingLock)
                {
                    _sellevanLogger.Information($"Connecting GetInfo Start {_stopwatch?.ElapsedMilliseconds} ");
                    GetAmplifierInfo();
                    _sellevanLogger.Information($"Connecting GetInfo End {_stopwatch?.ElapsedMilliseconds} ");
                    _websocketCancellation = new CancellationTokenSource();
                    // Used as the timer period, so a fresh websocket session is opened every 59
                    // minutes.
                    var timeout = TimeSpan.FromMinutes(59);
                    // The timer's first tick is immediate, so the websocket starts while
                    // _connecting is still true. Because of that, the silence check cannot
                    // disconnect on the first tick even though no message has arrived yet.
                    BeginWebsocketCommunicationIn(_websocketCancellation, timeout, _clientLogger, host, username, password);
                    _sellevanLogger.Information($"Connecting GetCurrent Start {_stopwatch?.ElapsedMilliseconds} ");
                    GetCurrentState();
                    _sellevanLogger.Information($"Connecting GetCurrent End {_stopwatch?.ElapsedMilliseconds} ");
                }
            }
            else
            {
                _connecting = false;
                OnConnectingFeedback(new ConnectingEventArgs { ConnectionStatus = 0 });
                _sellevanLogger.Information($"Connecting Failed {_stopwatch?.ElapsedMilliseconds} ");
            }

        }

        /// <summary>
        /// Refused while a connect or state sync is running, since _connecting is set then.
        /// Otherwise it publishes the disconnected state, stops the websocket timer, cancels the
        /// current session token and disposes the REST client, so only a new Connect restores use.
        /// </summary>
        public void Disconnect()
        {
            if (!_connecting)
            {
                Log.Information("Disconnecting Client Connection");
                _disconnecting = true;
                OnDisconnect();
                _websocketCancellation?.Cancel();
                _websocketTimer?.Dispose();
                // Only the most recently pushed token source is cancelled; the websocket timer
                // pops and cancels the previous one before pushing each new one.
                if (WebsocketTokens.Count > 0)
                {
                    WebsocketTokens.Pop().Cancel();
                }
                _amplifier?.Dispose();
            }
            else
            {
                Log.Information("Cannot Disconnect Client During Connection");
            }
        }

        /// <summary>
        /// Reads the model, serial number and firmware version in turn and publishes them together
        /// as Index 0 feedback. The returned string is always null.
        /// </summary>
        private async Task<string> GetAmplifierInfo()
        {
            var model = await _amplifier.GetDeviceConfigHardwareModel();
            var serialNumber = await _amplifier.GetDeviceConfigHardwareModelSerial();
            var firmwareVersion = await _amplifier.GetDeviceConfigSoftwareFirmwareVersion();
            EventFeedback?.Invoke(this, new FeedbackEventArgs { Index = 0, Model = model, SerialNumber = serialNumber, FirmwareVersion = firmwareVersion });
            return null;
        }

        /// <summary>
        /// Maps the test to connection state: success calls OnConnected, 401 or 403 calls
        /// OnCredentialFail, and any other status calls OnDisconnect. A timeout reported as a
        /// WebException inside HttpRequestException also calls OnDisconnect, while any other
        /// exception is only logged.
        /// </summary>
        private void TestConnection()
        {
            try
            {
                // RunSync blocks the caller until the test request completes; the value 1000 is
                // passed through to TestConnectionAsync unchanged.
                var responseMessage = AsyncHelper.RunSync(() => _amplifier.TestConnectionAsync(1000));
                if (responseMessage.IsSuccessStatusCode)
                {
                    OnConnected();
                    return;
                }

                switch (responseMessage.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                    case HttpStatusCode.Forbidden:
                        OnCredentialFail();
                        break;
                    default:
                        OnDisconnect();
                        break;
                }
            }
            catch (HttpRequestException httpRequestException)
            {

                if (httpRequestException.InnerException is WebException webException)
                {
                    if (webException.Status == WebExceptionStatus.Timeout)
                    {
                        OnDisconnect();
                    }
                    else
                    {
                        _sellevanLogger.Error(httpRequestException,webException.Message);
                    }
                }
                else
                {
                    _sellevanLogger.Error(httpRequestException,"Error in Test Connect");
                }
            }
            catch (Exception exception)
            {
                _sellevanLogger.Error(exception, "Error in Test Connect");
            }
        }

        /// <summary>
        /// Reports connection status 0 and the grey Wrong Credentials text. Unlike OnDisconnect, it
        /// leaves the device info and the preset names as they are.
        /// </summary>
        private void OnCredentialFail()
        {
            _connected = false;
            OnConnectionFeedback(new ConnectionEventArgs { ConnectionStatus = 0 });
            SetWarningText(WarningEnum.Grey, "Wrong Credentials");
        }

        /// <summary>
        /// Acts only on the change from disconnected to connected, so the websocket handler can
        /// call it for every message without repeating feedback.
        /// </summary>
        private void OnConnected()
        {
            if (!_connected)
            {
                _connected = true;
                if (_defaultCredentials)
                {
                    OnConnectionFeedback(new ConnectionEventArgs { ConnectionStatus = 3 });
                    return;
                }
                OnConnectionFeedback(new ConnectionEventArgs { ConnectionStatus = 1 });
            }
        }

        /// <summary>
        /// Blanks the Index 0 device info, clears the preset names, clears _connected, and reports
        /// status 0 with the grey Disconnected text. It does all of this on every call, whatever
        /// the previous state.
        /// </summary>
        private void OnDisconnect()
        {
            EventFeedback?.Invoke(this,
                new FeedbackEventArgs {Index = 0, Model = "", SerialNumber = "", FirmwareVersion = ""});
            ClearSnapshots();
            _connected = false;
            OnConnectionFeedback(new ConnectionEventArgs { ConnectionStatus = 0 });
            SetWarningText(WarningEnum.Grey, "Disconnected");
        }

        /// <summary>
        /// Sends the name null for preset numbers 0 to 49 whether they exist or not, and overwrites
        /// the stored names for those numbers without removing the keys, so SnapshotSet still finds
        /// them.
        /// </summary>
        private void ClearSnapshots()
        {
            for (ushort i = 0; i < 50; i++)
            {
                EventFeedback?.Invoke(this,
                    new FeedbackEventArgs { Index = 18, PresetNumber = i, PresetName = "null" });
                if (_presets.ContainsKey(i))
                {
                    _presets[i] = "null";
                }
            }
        }

        /// <summary>
        /// Replaces any earlier timer with one that opens a new websocket session on each tick. The
        /// token source passed in, the same one held in _websocketCancellation, is what stops it.
        /// </summary>
        private void BeginWebsocketCommunicationIn
            (CancellationTokenSource ctTokenSource,
                TimeSpan timeout,
                ILogger log,
                string host,
                string username,
                string password)
        {
            // A zero due time makes the first tick run as soon as the timer is created.
            var timerInterval = TimeSpan.Zero;

            _websocketTimer?.Dispose();
            _websocketTimer = new Timer(state =>
            {

                if (ctTokenSource.IsCancellationRequested)
                {
                    log.Information("websocket timer Cancelled ");
                    return;
                }

                // The silence check runs only when the timer ticks. Before any message arrives,
                // _lastMsgReceived holds its default, so the gap is huge and only the _connecting
                // flag keeps the first tick from disconnecting.
                if (((DateTime.Now - _lastMsgReceived).TotalSeconds > 30) && !_connecting)
                {
                    log.Information("No Message Received for more than 30 seconds Disconnecting ");
                    // Disconnect cancels this same token source through _websocketCancellation, so
                    // every later tick returns at the first check.
                    Disconnect();
                    return;
                }

                log.Information("websocket timer callback triggered");

                // Cancelling the previous session's token makes its handler report a disconnect on
                // its next message, and it passes cancellation to that session's connect and
                // receive calls.
                if (WebsocketTokens.Count > 0)
                {
                    WebsocketTokens.Pop().Cancel();
                }

                WebsocketTokens.Push(new CancellationTokenSource());
                // Started without awaiting, so the timer callback returns while the session runs
                // in the background.
                ConnectAndListenWs(WebsocketTokens.Peek().Token, host, username, password);

            },
            null,
            timerInterval,
            timeout);
        }
        /// <summary>
        /// Holds the current websocket session's token source at its top. Each tick pops and
        /// cancels one and pushes a new one, so it normally holds at most one.
        /// </summary>
        private readonly Stack<CancellationTokenSource> WebsocketTokens = new Stack<CancellationTokenSource>();

        /// <summary>
        /// Returns true for every certificate and problem code; the constructor installs it for the
        /// whole process.
        /// </summary>
        internal class IgnoreCertificatePolicy : ICertificatePolicy
        {
            public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate,
                WebRequest request, int certificateProblem)
            {
                return true;
            }
        }

        // Hands each event on to the module's logger of the moment, which EnableDebug and DisableDebug replace.
        internal class CurrentLoggerSink : ILogEventSink
        {
            private readonly ModuleLoader _loader;

            public CurrentLoggerSink(ModuleLoader loader)
            {
                _loader = loader;
            }

            /// <summary>
            /// Reads _sellevanLogger on every call, so events go to whichever logger EnableDebug or
            /// DisableDebug installed last, at that logger's level.
            /// </summary>
            public void Emit(LogEvent logEvent)
            {
                _loader._sellevanLogger.Write(logEvent);
            }
        }

        /// <summary>
        /// Connects each value-change notification to the Get wrapper that re-reads the same value
        /// over REST and republishes it. The flag makes a repeated call do nothing.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (!_eventsSubscribed)
            {
                ValueChangedEventManager.GetSourceSelectionBackupStrategyEnable += InputBackupStrategyGet;
                ValueChangedEventManager.GetSourceSelectionBackupStrategyPriority += InputBackupStrategyPriorityGet;
                ValueChangedEventManager.GetSourceSelectionBackupStrategyDefaultPriority += InputDefaultPriorityGet;
                ValueChangedEventManager.GetSourceSelectionSourceRouting += InputSourceSelectionRoutingGet;
                ValueChangedEventManager.GetInGainAsync += InputGainGet;
                ValueChangedEventManager.GetInMuteAsync += InputMuteGet;
                ValueChangedEventManager.GetOutputProcessChannelName += OutputNameGet;
                ValueChangedEventManager.GetOutputProcessBridgeValue += OutputBridgeGet;
                // The output gain, mute, delay and polarity handlers are attached to the
                // InputProcess events, the same AmplifierApi family that the output methods call.
                ValueChangedEventManager.GetInputProcessChannelGainValue += OutputGainGet; 
                ValueChangedEventManager.GetInputProcessChannelMuteValue += OutputMuteGet;
                ValueChangedEventManager.GetInputProcessChannelInDelayValue += OutputDelayGet;
                ValueChangedEventManager.GetInputProcessChannelInPolarityValue += OutputPolarityGet;
                ValueChangedEventManager.GetChannelGainAsync += MatrixLevelGet;
                ValueChangedEventManager.GetChannelMuteAsync += MatrixMuteGet;
                ValueChangedEventManager.GetPresetsSnapshotIdCurrent += ValueChangedEventManagerOnGetPresetsSnapshotIdCurrent;
                ValueChangedEventManager.GetPresetsSnapshotIdModified += ValueChangedEventManagerOnGetPresetsSnapshotIdModified;
                ValueChangedEventManager.GetAmplifierStandByAsync += StandbyGet;
                ValueChangedEventManager.GetGpoGeneralAsync += GpxStatesGet;
                ValueChangedEventManager.GetDeviceNameAsync += AmplifierNameGet;
                ValueChangedEventManager.GetSpeakersConnectionsAsync += SpeakersConnectionsGet;
                ValueChangedEventManager.GetSpeakersApplicationAsync += SpeakersApplicationGet;
                ValueChangedEventManager.GetSpeakersDescriptionAsync += SpeakersDescriptionGet;

                _eventsSubscribed = true;
            }

        }

        /// <summary>
        /// Mirrors SubscribeToEvents handler for handler; Dispose calls it, and the flag makes it
        /// do nothing if the handlers were never added.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            if (_eventsSubscribed)
            {
                ValueChangedEventManager.GetSourceSelectionBackupStrategyEnable -= InputBackupStrategyGet;
                ValueChangedEventManager.GetSourceSelectionBackupStrategyPriority -= InputBackupStrategyPriorityGet;
                ValueChangedEventManager.GetSourceSelectionBackupStrategyDefaultPriority -= InputDefaultPriorityGet;
                ValueChangedEventManager.GetSourceSelectionSourceRouting -= InputSourceSelectionRoutingGet;
                ValueChangedEventManager.GetInGainAsync -= InputGainGet;
                ValueChangedEventManager.GetInMuteAsync -= InputMuteGet;
                ValueChangedEventManager.GetOutputProcessChannelName -= OutputNameGet;
                ValueChangedEventManager.GetOutputProcessBridgeValue -= OutputBridgeGet;
                ValueChangedEventManager.GetInputProcessChannelGainValue -= OutputGainGet;
                ValueChangedEventManager.GetInputProcessChannelMuteValue -= OutputMuteGet;
                ValueChangedEventManager.GetInputProcessChannelInDelayValue -= OutputDelayGet;
                ValueChangedEventManager.GetInputProcessChannelInPolarityValue -= OutputPolarityGet;
                ValueChangedEventManager.GetChannelGainAsync -= MatrixLevelGet;
                ValueChangedEventManager.GetChannelMuteAsync -= MatrixMuteGet;
                ValueChangedEventManager.GetPresetsSnapshotIdCurrent -= ValueChangedEventManagerOnGetPresetsSnapshotIdCurrent;
                ValueChangedEventManager.GetPresetsSnapshotIdModified -= ValueChangedEventManagerOnGetPresetsSnapshotIdModified;
                ValueChangedEventManager.GetAmplifierStandByAsync -= StandbyGet;
                ValueChangedEventManager.GetGpoGeneralAsync -= GpxStatesGet;
                ValueChangedEventManager.GetDeviceNameAsync -= AmplifierNameGet;
                ValueChangedEventManager.GetSpeakersConnectionsAsync -= SpeakersConnectionsGet;
                ValueChangedEventManager.GetSpeakersApplicationAsync -= SpeakersApplicationGet;
                ValueChangedEventManager.GetSpeakersDescriptionAsync -= SpeakersDescriptionGet;

                _eventsSubscribed = false;
            }

        }

        /// <summary>
        /// Only logs the notification; unlike the other handlers, it does not re-read or republish
        /// anything.
        /// </summary>
        void InputBackupStrategyPriorityGet(ushort backupStrategy, ushort priority)
        {
            _sellevanLogger.Information($" BackupStrategy Updated {backupStrategy} {priority} ");
        }

        /// <summary>
        /// Runs one websocket session. It builds a client with the credentials, attaches the
        /// message handler, connects to wss on port 4843 at /socket.io, and receives until the
        /// token is cancelled or an error occurs. Any exception reports a disconnect and is logged,
        /// and the client is disposed once receiving ends.
        /// </summary>
        private async Task ConnectAndListenWs(CancellationToken cancellationToken, string host, string username, string password)
        {
            _sellevanLogger.Information("On ConnectAndListenWs");
            var wsFactory = new WebSocketClientFactory(username, password);
            var socketClient = wsFactory.CreateClientWebSocket();

            // A single MetersEventArgs instance serves every meter event in this session, so
            // fields set for one Type stay set on later events.
            MetersEventArgs feedbackArgs = new MetersEventArgs();
            using (var garsalinConn = new GarsalinSocketConnection(socketClient, _clientLogger))
            {
                try
                {
                    garsalinConn.MessageReceived += (message, payload) =>
                    {
                        // A message arriving after this session's token was cancelled reports a
                        // disconnect and is then dropped.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            OnDisconnect();
                            return;
                        }

                        if (payload == null)
                        {
                            _sellevanLogger.Information("Null Payload received Ignoring:");
                            return;
                        }

                        if (payload.IsSpecialActionEvent)
                        {
                            _sellevanLogger.Information("Special Action Message received Ignoring:");
                            return;
                        }

                        // Only payloads that pass the null and special-action checks count as
                        // traffic for the silence watchdog.
                        _lastMsgReceived = DateTime.Now;
                        // While Disconnect is in progress, messages that still arrive do not flip
                        // the state back to connected.
                        if (!_disconnecting)
                        {
                            OnConnected();
                        }

                        if (payload != null && payload.InformationType == InformationType.StatusUpdate)
                        {

                            // Readings for each message start as fresh Meters objects, so a
                            // channel the message does not cover is compared using default values.
                            var meters = new Meters[8];
                            // The history is created once and then kept for the life of this
                            // object, across reconnections.
                            if (_meterHistory == null)
                            {
                                _meterHistory = new Meters[8];
                                for (int i = 0; i < _meterHistory.Length; i++)
                                {
                                    _meterHistory[i] = new Meters();
                                }
                            }

                            for (var i = 0; i < meters.Length; i++)
                            {
                                meters[i] = new Meters();
                            }

                            // count maps each item to a channel by its position in the payload
                            // list, so the first item is channel 0.
                            var count = 0;
                            // A meter message must carry both the source-selection and the
                            // output-process lists. Otherwise the message is handled as a slow
                            // update if it mentions slows and has an ExtState.
                            if (message.Contains("meters") && payload.Meters.SourceSelection != null &&
                                payload.Meters.OutputProcess != null)
                            {
                                foreach (var item in payload.Meters.SourceSelection)
                                {
                                    meters[count].InputClipping = item.SignalClippingActive;
                                    meters[count].InputPresence = item.SignalPresenceActive;
                                    count++;
                                }

                                count = 0;
                                foreach (var item in payload.Meters.OutputProcess)
                                {
                                    meters[count].OutputPresence = item.SignalPresence > 0;
                                    meters[count].OutputClipping = item.SignalClipping > 0;
                                    try
                                    {
                                        // If LogConversion throws, OutputMeter keeps its default
                                        // for this channel and the error is logged.
                                        meters[count].OutputMeter = ConversionHelpers.LogConversion(item.MeterHeadroom);
                                    }
                                    catch (Exception e)
                                    {
                                        _sellevanLogger.Error(e, "Error In Log Conversion");
                                    } 
                                    count++;
                                }

                                // Each check sends an event only when a reading differs from the
                                // last reported one, then updates the history. Type 1 carries
                                // input presence, 2 input clipping, 3 output presence, 6 output
                                // clipping and 4 the output meter, each with Index 0.
                                for (int i = 0; i < meters.Length; i++)
                                {
                                    if (meters[i].InputPresence != _meterHistory[i].InputPresence)
                                    {
                                        feedbackArgs.Index = 0;
                                        feedbackArgs.IoNumber = Convert.ToUInt16(i);
                                        feedbackArgs.Type = 1;
                                        feedbackArgs.InputSignalPresence = Convert.ToUInt16(meters[i].InputPresence);
                                        MetersFeedback?.Invoke(this, feedbackArgs);
                                        _meterHistory[i].InputPresence = meters[i].InputPresence;

                                    }

                                    if (meters[i].InputClipping != _meterHistory[i].InputClipping)
                                    {
                                        feedbackArgs.Index = 0;
                                        feedbackArgs.IoNumber = Convert.ToUInt16(i);
                                        feedbackArgs.Type = 2;
                                        feedbackArgs.InputSignalClipping = Convert.ToUInt16(meters[i].InputClipping);
                                        MetersFeedback?.Invoke(this, feedbackArgs);
                                        _meterHistory[i].InputClipping = meters[i].InputClipping;
                                    }

                                    if (meters[i].OutputPresence != _meterHistory[i].OutputPresence)
                                    {
                                        feedbackArgs.Index = 0;
                                        feedbackArgs.IoNumber = Convert.ToUInt16(i);
                                        feedbackArgs.Type = 3;
                                        feedbackArgs.OutputSignalPresence = Convert.ToUInt16(meters[i].OutputPresence);
                                        MetersFeedback?.Invoke(this, feedbackArgs);
                                        _meterHistory[i].OutputPresence = meters[i].OutputPresence;
                                    }

                                    if (meters[i].OutputClipping != _meterHistory[i].OutputClipping)
                                    {
                                        feedbackArgs.Index = 0;
                                        feedbackArgs.IoNumber = Convert.ToUInt16(i);
                                        feedbackArgs.Type = 6;
                                        feedbackArgs.OutputSignalClipping = Convert.ToUInt16(meters[i].OutputClipping);
                                        MetersFeedback?.Invoke(this, feedbackArgs);
                                        _meterHistory[i].OutputClipping = meters[i].OutputClipping;
                                    }

                                    // The output meter is reported only after moving more than 10
                                    // from the last reported value. Example: with 40 last
                                    // reported, 48 sends nothing, while 51 sends an event and
                                    // stores 51; slow drift builds up until it passes the
                                    // threshold.
                                    if (Math.Abs(meters[i].OutputMeter - _meterHistory[i].OutputMeter) > 10)
                                    {
                                        feedbackArgs.Index = 0;
                                        feedbackArgs.IoNumber = Convert.ToUInt16(i);
                                        feedbackArgs.Type = 4;
                                        feedbackArgs.OutputMeterHeadroom = meters[i].OutputMeter;
                                        MetersFeedback?.Invoke(this, feedbackArgs);
                                        _meterHistory[i].OutputMeter = meters[i].OutputMeter;
                                    }
                                }
                            }
                            else if (message.Contains("slows") && payload.Slows.ExtState != null)
                            {
                                // A slow message updates the status pill first, then the load
                                // alarm for each output.
                                UpdateAmplifierPillStatus(payload.Slows.ExtState);
                                if (payload.Slows.ExtState.OutputChannels != null)
                                {
                                    foreach (var item in payload.Slows.ExtState.OutputChannels)
                                    {
                                        // An output is flagged when it reports an unrecoverable
                                        // protection or a generic load alarm.
                                        if (item.ProtectionUnrecoverable || item.GenericLoadAlarm)
                                        {
                                            meters[count].OutputAlarm = true;
                                        }
                                        else
                                        {
                                            meters[count].OutputAlarm = false;
                                        }

                                        count++;
                                    }

                                    // Unlike the meter data, the alarm for all eight outputs is
                                    // sent on every slow message, changed or not, with Index 1.
                                    for (var x = 0; x < meters.Length; x++)
                                    {
                                        feedbackArgs.Index = 1;
                                        try
                                        {
                                            feedbackArgs.IoNumber = Convert.ToUInt16(x);
                                        }
                                        catch (Exception e)
                                        {
                                            CrestronConsole.PrintLine("Slow meter - Error converting FeedbackArgs.IO_Number to a ushort: " + e.Message + " \n");
                                        }

                                        try
                                        {
                                            feedbackArgs.OutputLoadAlarm = Convert.ToUInt16(meters[x].OutputAlarm);
                                        }
                                        catch (Exception e)
                                        {
                                            CrestronConsole.PrintLine("Slow meter - Error converting FeedbackArgs.OutputLoadAlarm to a ushort: " + e.Message + " \n");
                                        }
                                        MetersFeedback?.Invoke(this, feedbackArgs);
                                    }
                                }

                            }
                        }
                        else
                        {
                            // Any payload that is not a status update is treated as value changes.
                            // Each value goes to ValueChangedEventManager, which calls the
                            // subscribed Get handler that re-reads it over REST.
                            _sellevanLogger.Information("WebSocket Message received value changed:", message);

                            if (payload == null)
                            {
                                return;
                            }

                            foreach (var value in payload.Values)
                            {
                                ValueChangedEventManager.InvokeAssociatedEvent(value);
                            }
                        }


                    };

                    // Connect and receive share the session token, so cancelling it from the timer
                    // or from Disconnect ends this session.
                    await garsalinConn.ConnectAsync(new Uri("wss://" + host + ":4843/socket.io"), cancellationToken);
                    await garsalinConn.ReceiveMessageAsync(cancellationToken);
                }
                catch (Exception e)
                {
                    OnDisconnect();
                    _sellevanLogger.Error(e, "Within using on {0}", "ConnectAndListenWs");
                }
                // The client is disposed once receiving returns or fails, and the using block then
                // disposes the connection wrapper.
                socketClient.Dispose();
            }
        }

        /// <summary>
        /// Picks one status text by priority and stops at the first match: hardware fault, mains
        /// codes 2 or 3, high over-temperature, mains code 6, mains code 1, moderate
        /// over-temperature, standby, all outputs muted, and otherwise Ready. Example: mains code 1
        /// together with high over-temperature shows Over Temp, because that check comes first.
        /// </summary>
        private void UpdateAmplifierPillStatus(ExtState payload)
        {
            try
            {
                if (payload.GenericHwFault == 1)
                {
                    SetWarningText(WarningEnum.Red, "HW Fault");
                    return;
                }
                if (payload.Mains == 2 || payload.Mains == 3)
                {
                    SetWarningText(WarningEnum.Red, "Mains Alarm");
                    return;
                }
                if (payload.HighOverTemperature == 1)
                {
                    SetWarningText(WarningEnum.Red, "Over Temp");
                    return;
                }
                if (payload.Mains == 6)
                {
                    SetWarningText(WarningEnum.Red, "No Mains");
                    return;
                } 
                if (payload.Mains == 1)
                {
                    SetWarningText(WarningEnum.Yellow, "Mains Warning");
                    return;
                }
                if (payload.ModerateOverTemperature == 1)
                {
                    SetWarningText(WarningEnum.Red, "High Temp");
                    return;
                }
                if (_standBySet)
                {
                    SetWarningText(WarningEnum.Blue, "Standby");
                    return;
                }
                // _outputMutes reflects the last output mute values read or successfully written,
                // not anything carried in this slow message.
                if (_outputMutes != null && _outputMutes.All(mute => mute))
                {
                    SetWarningText(WarningEnum.Peach, "All Outputs Muted");
                    return;
                }
                SetWarningText(WarningEnum.Green, "Ready");
            }
            catch (Exception ex)
            {
                _sellevanLogger.Information("Error Setting Pill Status", ex.Message);
            }
        }
        /// <summary>
        /// The colour's enum value is sent as the analog value alongside the text.
        /// </summary>
        private void SetWarningText(WarningEnum warningColour, string warningText)
        {
            OnStatusFeedback(new StatusEventArgs { FaultText = warningText, WarningAnalog = (ushort)warningColour });
        }

        /// <summary>
        /// Waits the given number of seconds, marks the module as connecting and re-reads all
        /// state. TaskSnapshotSet calls it with 20 after playing a preset. It uses _stopwatch
        /// without a null check, so Connect must have run first.
        /// </summary>
        public async Task GetCurrentStateDelay(int secondsToDelay)
        { 
            await Task.Delay(new TimeSpan(0,0,secondsToDelay));
            _sellevanLogger.Information("GettingCurrentStates After Delay");
            _stopwatch.Reset();
            _connecting = true;
            OnConnectingFeedback(new ConnectingEventArgs { ConnectionStatus = 1 });
            await GetCurrentState();
        }

        /// <summary>
        /// Reads values one request at a time in a fixed order and publishes each as feedback. The
        /// order is GPIO, standby, speaker connections, backup strategy and four routing priorities
        /// per input, bridge flags, input gain and mute, output name, gain, mute, delay and
        /// polarity, the 8 by 8 matrix levels, default priorities, matrix mutes, and the preset
        /// list. An exception stops the remaining reads, but the connecting flag is still cleared
        /// and ConnectingFeedback 0 still raised.
        /// </summary>
        public async Task GetCurrentState()
        {
            try
            {
                _sellevanLogger.Information($"GettingCurrentStates {_stopwatch?.ElapsedMilliseconds} ");
                await TaskGpxStatesGet();
                await TaskStandbyGet();
                await TaskSpeakersConnectionsGet();
                for (ushort i = 0; i < 8; i++)
                {
                    await TaskInputBackupStrategyGet(i);
                }
                for (ushort i = 0; i < 8; i++)
                {
                    for (ushort j = 0; j < 4; j++)
                    {
                        await TaskInputSourceSelectionRoutingGet(i, j);
                    }
                }

                // Bridge flags are read before the output names, so TaskOutputNameGet builds each
                // displayed name with the bridge state already known.
                for (ushort i = 0; i < 8; i++)
                {
                    await TaskOutputBridgeGet(i);
                }

                for (ushort i = 0; i < 8; i++)
                {
                    await TaskInputGainGet(i);
                }

                for (ushort i = 0; i < 8; i++)
                {
                    await TaskInputMuteGet(i);
                }
                for (ushort i = 0; i < 8; i++)
                {
                    await TaskOutputNameGet(i);
                }

                for (ushort i = 0; i < 8; i++)
                {
                    await TaskOutputGainGet(i);
                }

                for (ushort i = 0; i < 8; i++)
                {
                    await TaskOutputMuteGet(i);
                }

                for (ushort i = 0; i < 8; i++)
                {
                    await TaskOutputDelayGet(i);
                }

                for (ushort i = 0; i < 8; i++)
                {
                    await TaskOutputPolarityGet(i);
                }

                for (ushort i = 0; i < 8; i++)
                {
                    for (ushort j = 0; j < 8; j++)
                    {
                        await TaskMatrixLevelGet(i, j);
                    }
                }

                for (ushort i = 0; i < 8; i++)
                {
                    await TaskInputDefaultPriorityGet(i);
                }

                for (ushort i = 0; i < 8; i++)
                {
                    for (ushort j = 0; j < 8; j++)
                    {
                        await TaskMatrixMuteGet(i, j);
                    }
                }

                await TaskSnapshotGet();
                _sellevanLogger.Information($"EndGettingCurrentStates {_stopwatch?.ElapsedMilliseconds} ");
                _sellevanLogger.Information("Sync State Routine Complete ");
            }
            catch (Exception e)
            {
                _sellevanLogger.Error(e, "Error in Sync State Routine");
            }
            _stopwatch?.Stop();
            _connecting = false;
            OnConnectingFeedback(new ConnectingEventArgs { ConnectionStatus = 0 });
        }
        //End Initialisation

        //Conversion functions
        public static float IoLevelToFloat(ushort value)
        {
            // Maps the 0 to 65535 range linearly onto -60 to +15 dB and returns the linear gain
            // 10^(dB/20). Example: 52428 is 0.8 of the range, which gives 0 dB and a gain of 1.0;
            // 0 gives 0.001, and 65535 gives about 5.62.
            const float minDb = -60.0f;
            const float maxDb = 15.0f;
            const float uShortMaxValue = 65535.0f;
            var dbRange = maxDb - minDb;
            var dbValue = value / uShortMaxValue * dbRange + minDb;
            var outputValue = (float)Math.Pow(10, dbValue / 20);
            return outputValue;
        }

        /// <summary>
        /// Inverse of IoLevelToFloat: it converts the linear gain to dB, normalises -60 to +15 dB
        /// onto 0 to 1 and scales by 65535. Example: 1.0 gives 0 dB, then 0.8, then 52428. A null
        /// argument throws on the cast, so callers check for null first, and gains outside 0.001 to
        /// about 5.62 fall outside the ushort range.
        /// </summary>
        private static ushort FloatToIoLevel(float? value)
        {
            const float minDb = -60.0f;
            const float maxDb = 15.0f;
            const float uShortMaxValue = 65535.0f;
            var log = (float)(20.0 * Math.Log10((float)value));
            var normalizedValue = (log - minDb) / (maxDb - minDb);
            var outputValue = normalizedValue * uShortMaxValue;
            return (ushort)outputValue;
        }

        /// <summary>
        /// Multiplies by 1000 and truncates, so 0.0125 becomes 12. A null value yields a null
        /// product whose cast throws, so callers check for null first.
        /// </summary>
        public static ushort FloatToDelay(float? value)
        {

            return (ushort)(value * 1000);
        }

        /// <summary>
        /// Divides by 1000, so 250 becomes 0.25; this is the inverse of FloatToDelay apart from the
        /// truncation.
        /// </summary>
        public static float DelayToFloat(ushort value)
        {
            return (float)value / 1000;
        }


        //Primary Amplifier functions
        //Start Amplifier name get and set functions
        public async Task TaskAmplifierNameSet(string input)
        {
            // Publishes the new name as Index 20 once the set call returns, without checking a
            // result.
            await _amplifier.SetDeviceNameAsync(input);
            EventFeedback?.Invoke(this,
                new FeedbackEventArgs { Index = 20, DeviceName = input });
        }
        /// <summary>
        /// The void wrappers start their task and return without awaiting it. They are the entry
        /// points for the program and, where subscribed, for ValueChangedEventManager.
        /// </summary>
        public void AmplifierNameSet(string input)
        {
            TaskAmplifierNameSet(input);
        }
        /// <summary>
        /// Publishes whatever the device returns as Index 20, including null.
        /// </summary>
        public async Task<string> TaskAmplifierNameGet()
        {
            var result = await _amplifier.GetDeviceNameAsync();
             
            EventFeedback?.Invoke(this, new FeedbackEventArgs { Index = 20, DeviceName = result});
            return result;
        }
        //End Amplifier name get and set functions

        public void AmplifierNameGet()
        {
            TaskAmplifierNameGet();
        }

        //Start speakers names, connections and applications functions and response calls
        public async Task<string> TaskSpeakersConnectionsGet()
        {
            // Splits the answer on spaces and replaces _speakerPrimaryArray with the parts;
            // speaker i is primary when entry i equals i. Example: 0 0 2 3 marks speakers 0, 2 and
            // 3 as primary and speaker 1 as not. Each speaker gets an Index 21 event with a built
            // name, followed by one Index 26 event. An empty answer logs and returns null, leaving
            // the array unchanged.
            try
            {
                var result = await _amplifier.GetSpeakersConnectionsAsync();
                if (string.IsNullOrEmpty(result))
                {
                    _sellevanLogger.Information("Error gathering Speaker Connection Information");
                    return null;
                }
                var stringValueArray = result.Split(' ');
                _speakerPrimaryArray = stringValueArray;
                // The loop follows the length of the answer, which need not be eight.
                for (ushort i = 0; i < _speakerPrimaryArray.Length; i++)
                {
                    var value = stringValueArray[i] == i.ToString() ? (ushort)1 : (ushort)0;

                    EventFeedback?.Invoke(this, new FeedbackEventArgs { SpeakerNumber = i, SpeakerIsPrimary = value, SpeakerName = UiNameBuilder.BuildSpeakerNameText(stringValueArray,i), Index = 21 });
                }
                EventFeedback?.Invoke(this, new FeedbackEventArgs { Index = 26});
                return result;


            }
            catch (Exception e)
            {
                _sellevanLogger.Error(e, "Error gathering Speaker Connection Information");
                return null;
            }
        }

        public async Task<string> TaskSpeakersNamesGet(ushort index)
        {
            var result = await _amplifier.GetSpeakersNameAsync(index);
            EventFeedback?.Invoke(this,
                new FeedbackEventArgs { Index = 22, SpeakerNumber = index, SpeakerName = result });
            return result;

        }

        /// <summary>
        /// The text Speaker Application is published as an empty note, and any other answer is
        /// published as is; both go out as Index 23.
        /// </summary>
        public async Task<string> TaskSpeakersApplicationGet(ushort index)
        {
            var result = await _amplifier.GetSpeakersApplicationAsync(index);  
            if (result != "Speaker Application")
            {
                EventFeedback?.Invoke(this,
                    new FeedbackEventArgs { Index = 23, SpeakerNumber = index, SpeakerNote = result });
            }
            if (result == "Speaker Application")
            {
                EventFeedback?.Invoke(this,
                    new FeedbackEventArgs { Index = 23, SpeakerNumber = index, SpeakerNote = "" });
            }
            return result;

        }

        public async Task<string> TaskSpeakersDescriptionGet(ushort index)
        {
            var result = await _amplifier.GetSpeakersDescriptionAsync(index);
            EventFeedback?.Invoke(this,
                new FeedbackEventArgs { Index = 24, SpeakerNumber = index, SpeakerDescription = result });
            return result;

        }
        public void SpeakersConnectionsGet()
        {
            TaskSpeakersConnectionsGet();
        }
        //End speakers names, connections and applications functions and response calls

        void SpeakersApplicationGet(ushort obj)
        {
            TaskSpeakersApplicationGet(obj);
        }

        void SpeakersNamesGet(ushort obj)
        {
            TaskSpeakersNamesGet(obj);
        }

        void SpeakersDescriptionGet(ushort obj)
        {
            TaskSpeakersDescriptionGet(obj);
        }

        //Respective Input functions
        //Start input backup strategy functions and response calls
        public async Task<Result?> TaskInputBackupStrategySet(ushort input, bool state)
        {
            // After a successful set, it publishes Index 1 and then re-reads the input's default
            // priority and all four routing priorities, which publish their own Index 19 and Index
            // 2 events.
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.SetSourceSelectionBackupStrategyEnable(input, state);
            if (result != null && result == Result.Success)
            {
                feedbackArgs.InputBackupStrategyEnable = state ? (ushort)1 : (ushort)0;
                feedbackArgs.Index = 1;
                feedbackArgs.InputNumber = input;
                EventFeedback?.Invoke(this, feedbackArgs);
                await TaskInputDefaultPriorityGet(input);
                for (ushort i = 0; i < 4; i++)
                {
                    await TaskInputSourceSelectionRoutingGet(input, i);
                }
            }
            return result;
        }

        /// <summary>
        /// Force disables the backup strategy and Auto enables it, both through
        /// TaskInputBackupStrategySet.
        /// </summary>
        public void InputBackupStrategyForce(ushort input)
        {
            TaskInputBackupStrategySet(input, false);
        }
        public void InputBackupStrategyAuto(ushort input)
        {
            TaskInputBackupStrategySet(input, true);
        }

        /// <summary>
        /// A null answer publishes nothing and returns null.
        /// </summary>
        public async Task<bool?> TaskInputBackupStrategyGet(ushort input)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.GetSourceSelectionBackupStrategyEnable(input);
            if (result == null)
            {
                return null;
            }
            feedbackArgs.InputBackupStrategyEnable = result == true ? (ushort)1 : (ushort)0;
            feedbackArgs.Index = 1;
            feedbackArgs.InputNumber = input;
            EventFeedback?.Invoke(this, feedbackArgs);
            return result;
        }

        public void InputBackupStrategyGet(ushort input)
        {
            TaskInputBackupStrategyGet(input);
            _sellevanLogger.Information("InputBackupStrategyGet called");
        }
        //End input backup strategy functions and response calls
        //Start input backup strategy priority values functions and response calls
        public async Task<Result?> TaskInputPrioritySet(ushort input, ushort priority, ushort value)
        {
            // Works in two steps: it reads which routing slot the given priority maps to for this
            // input, then writes the routing value into that slot. It publishes Index 2 only on
            // success and returns null in every case.
            var priorityFeedback = await _amplifier.GetSourceSelectionBackupStrategyPriority(input, priority);
            if (priorityFeedback == null) { return null;}
            _sellevanLogger.Information($"Set Priority {input} {priorityFeedback} setting to  {value}");

            // A value of 100 is written as -1, and TaskInputSourceSelectionRoutingGet reads -1
            // back as 100; any other value, such as 3, is written unchanged.
            var result = await _amplifier.SetSourceSelectionSourceRouting(input, (ushort)priorityFeedback, value == 100? -1 : value);
            if (result == null) { return null; }
            if (result == Result.Success)
            {
                EventFeedback?.Invoke(this, new FeedbackEventArgs
                {
                    Index = 2,
                    InputNumber = input,
                    InputBackupStrategyPriority = priority,
                    InputBackupStrategyValue = value
                });


            }

            return null;
        }

        public void InputPrioritySet(ushort input, ushort priority, ushort value)
        {
            TaskInputPrioritySet(input, priority, value);
        }

        /// <summary>
        /// Reads the priority's slot first, then the routing value stored in that slot, and
        /// publishes it as Index 2.
        /// </summary>
        public async Task<int?> TaskInputSourceSelectionRoutingGet(ushort input, ushort priority)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var priorityFeedback = await _amplifier.GetSourceSelectionBackupStrategyPriority(input, priority);
            if (priorityFeedback == null) { return null; }
            _sellevanLogger.Information($"Get Priority {input} {priorityFeedback} ");
            var result = await _amplifier.GetSourceSelectionSourceRouting(input, (ushort)priorityFeedback);
            if (result == null) { return null; }
            feedbackArgs.Index = 2;
            feedbackArgs.InputNumber = input;
            feedbackArgs.InputBackupStrategyPriority = priority;
            // -1 is shown as 100; for any other negative value, Convert.ToUInt16 throws.
            feedbackArgs.InputBackupStrategyValue = result == -1 ? (ushort)100 : Convert.ToUInt16(result);
            EventFeedback?.Invoke(this, feedbackArgs);
            return result;
        }

        public void InputSourceSelectionRoutingGet(ushort input, ushort priority)
        {
            TaskInputSourceSelectionRoutingGet(input, priority);
        }
        //End input backup strategy priority values functions and response calls
        //Start input backup strategy default priority functions and response calls
        public async Task<Result?> TaskInputDefaultPrioritySet(ushort input, ushort @default)
        {
            // Publishes Index 19 only when the set reports success, and returns null either way.
            var result = await _amplifier.SetSourceSelectionBackupStrategyDefaultPriority(input, @default);
            if (result != null)
            {
                if (result == Result.Success)
                {
                    EventFeedback?.Invoke(this,
                        new FeedbackEventArgs
                        {
                            Index = 19,
                            InputNumber = input,
                            InputDefaultPriority = @default
                        });
                }
            }
            return null;
        }
        public void InputDefaultPrioritySet(ushort input, ushort @default)
        {
            TaskInputDefaultPrioritySet(input, @default);
        }

        public async Task<int?> TaskInputDefaultPriorityGet(ushort input)
        {
            var result = await _amplifier.GetSourceSelectionBackupStrategyDefaultPriority(input);
            if (result == null)
            {
                return null;
            }
            EventFeedback?.Invoke(this, new FeedbackEventArgs
            {
                Index = 19,
                InputNumber = input,
                InputDefaultPriority = Convert.ToUInt16(result)
            });
            return result;
        }
        public void InputDefaultPriorityGet(ushort input)
        {
            TaskInputDefaultPriorityGet(input);
        }
        //End input backup strategy default priority functions and response calls


        //Start Level set, and get function, and value response calls
        public Task<Result?> TaskInputGainSet(ushort input, ushort value)
        {
            // Debounces gain changes per input. A value equal to the stored one does nothing; a
            // new value replaces the stored value and any pending timer, then a one-shot timer
            // fires after 100 ms and sends only if its value is still the latest. Example: 100,
            // 200 and 300 arriving 20 ms apart leave only the 300 timer, so one request goes out.
            // It returns null rather than a Task, so it must not be awaited.
            try
            {
                if (!_lastValueDictionaryInputs.TryGetValue(input, out var lastValue) || lastValue != value)
                {
                    lock (_lockSetInputValue)
                    {
                        // Disposing the old timer stops a callback that has not been queued yet;
                        // one already queued or running is stopped by the value check inside it.
                        if (_valueChangeTimersInputs.TryGetValue(input, out var existingTimer))
                        {
                            // Cancel the previous countdown
                            existingTimer.Dispose();
                            _valueChangeTimersInputs.TryRemove(input, out _);
                        }

                        // Set the new value
                        _lastValueDictionaryInputs[input] = value;
                    }

                    // Start a new countdown for 100ms
                    var timer = new Timer(async state =>
                    {
                        // Compares against the latest stored value, so a timer whose value was
                        // replaced in the meantime sends nothing.
                        if (_lastValueDictionaryInputs.TryGetValue(input, out var currentValue) && currentValue == value)
                        {
                            try
                            {
                                await SetInputLevel(input, value);
                            }
                            catch (Exception e)
                            {
                                _sellevanLogger.Information("Exception on TaskInputGainSet" + e);
                            }
                        }
                    }, null, 100, Timeout.Infinite);
                    _valueChangeTimersInputs[input] = timer;
                }
            }
            catch (Exception e)
            {
                _sellevanLogger.Error(e, "Error Setting Input Gain");
            }

            return null;
        }

        /// <summary>
        /// Converts the level to a linear gain with IoLevelToFloat and, on success, publishes Index
        /// 3 with the requested level rather than a value read back.
        /// </summary>
        private async Task SetInputLevel(ushort input, ushort value)
        {
            var result = await _amplifier.SetInGainAsync(input, IoLevelToFloat(value));
            if (result != null)
            {
                if (result == Result.Success)
                { 
                    EventFeedback?.Invoke(this,
                        new FeedbackEventArgs { Index = 3, InputNumber = input, InputValueFb = value });
                }
            }
        }

        public void InputGainSet(ushort input, ushort value)
        {
            TaskInputGainSet(input, value);
        }

        /// <summary>
        /// Converts the device's linear gain back to a level with FloatToIoLevel and returns that
        /// level.
        /// </summary>
        public async Task<float?> TaskInputGainGet(ushort input)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.GetInGainAsync(input);
            if (result != null)
            {
                var value = FloatToIoLevel(result);
                feedbackArgs.Index = 3;
                feedbackArgs.InputNumber = input;
                feedbackArgs.InputValueFb = value;
                EventFeedback?.Invoke(this, feedbackArgs);
                return value;
            }
            return null;
        }

        public void InputGainGet(ushort input)
        {
            TaskInputGainGet(input);
        }
        //End Level get and set functions

        //Start mute set, and get function, and value response calls
        public async Task<Result?> TaskInputMuteSet(ushort input, ushort value)
        {
            // A value of 1 mutes and any other value unmutes; Index 4 is published only on
            // success.
            var result = await _amplifier.SetInMuteAsync(input, value == 1);
            if (result != null)
            {
                if (result == Result.Success)
                {
                    EventFeedback?.Invoke(this,
                        new FeedbackEventArgs { Index = 4, InputNumber = input, InputMuteFb = value });
                }
            }
            return null;
        }

        public void InputMuteSet(ushort input, ushort value)
        {
            TaskInputMuteSet(input, value);
        }

        public async Task<bool?> TaskInputMuteGet(ushort input)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.GetInMuteAsync(input);
            if (result == null)
            {
                return null;
            }

            feedbackArgs.InputMuteFb = result == true ? (ushort)1 : (ushort)0;
            feedbackArgs.Index = 4;
            feedbackArgs.InputNumber = input;
            EventFeedback?.Invoke(this, feedbackArgs);
            return result;
        }
        public void InputMuteGet(ushort input)
        {
            TaskInputMuteGet(input);
            _sellevanLogger.Information("InputMuteGet called");
        }
        //End mute set, and get function, and value response calls

        //Respective Output Functions
        //Start Output Name get and set functions, and response calls
        public async Task<Result?> TaskOutputNameSet(ushort output, string name)
        {
            // Publishes the raw name as Index 7 on success, whereas TaskOutputNameGet publishes a
            // built display name.
            var result = await _amplifier.SetOutputProcessChannelName(output, name);
            if (result != null)
            {
                if (result == Result.Success)
                {
                    EventFeedback?.Invoke(this,
                        new FeedbackEventArgs { Index = 7, OutputNumber = output, OutputName = name });
                }
            }
            return null;
        }

        public void OutputNameSet(ushort output, string name)
        {
            TaskOutputNameSet(output, name);
        }

        /// <summary>
        /// Stores the raw channel name, then publishes a display name built from the primary array,
        /// the bridge flags and the stored names as Index 7. output must be below eight, the size
        /// of _speakerNames and _bridged.
        /// </summary>
        public async Task<string> TaskOutputNameGet(ushort output)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.GetOutputProcessChannelName(output);
            _speakerNames[output] = result;

            feedbackArgs.OutputName = UiNameBuilder.BuildSpeakerSubNameText(_speakerPrimaryArray, _bridged, _speakerNames, output);
            feedbackArgs.Index = 7;
            feedbackArgs.OutputNumber = output;
            EventFeedback?.Invoke(this, feedbackArgs);
            return null;
        }
        /// <summary>
        /// Odd outputs read their even partner's bridge value, so outputs 4 and 5 both report
        /// output 4's setting. Only a changed value is stored, and then the output's name is
        /// re-read and rebuilt.
        /// </summary>
        public async Task<string> TaskOutputBridgeGet(ushort output)
        {
            var feedbackArgs = new FeedbackEventArgs();
            bool? bridgeResult;
            if (output % 2 == 1)
            {
                bridgeResult = await _amplifier.GetOutputProcessBridgeValue((ushort)(output - 1));

            }
            else
            {
                bridgeResult = await _amplifier.GetOutputProcessBridgeValue(output);
            }

            if (bridgeResult != null && _bridged[output] != bridgeResult)
            {
                _bridged[output] = (bool)bridgeResult;
                await TaskOutputNameGet(output);
            }

            return null;

        }
        public void OutputNameGet(ushort output)
        {
            TaskOutputNameGet(output);
        }

        public void OutputBridgeGet(ushort output)
        {
            TaskOutputBridgeGet(output);
        }
        //End Output Name get and set functions, and response calls

        //Start Output Gain set and get functions, and response calls
        public Task<Result?> TaskOutputGainSet(ushort output, ushort value)
        {
            // Uses the same 100 ms per-channel debounce as TaskInputGainSet, keyed by output. The
            // gain is written through SetInputProcessChannelGainValue and published as Index 8 on
            // success.
            try
            {
                {
                    if (!_lastValueDictionaryOutputs.TryGetValue(output, out var lastValue) || lastValue != value)
                    {
                        lock (_lockSetOutputValue)
                        {
                            if (_valueChangeTimersOutputs.TryGetValue(output, out var existingTimer))
                            {
                                // Cancel the previous countdown
                                existingTimer.Dispose();
                                _valueChangeTimersOutputs.TryRemove(output, out _);
                            }

                            // Set the new value
                            _lastValueDictionaryOutputs[output] = value;
                        }

                        // Start a new countdown for 100ms
                        var timer = new Timer(async state =>
                        {
                            if (_lastValueDictionaryOutputs.TryGetValue(output, out var currentValue) &&
                                currentValue == value)
                            {
                                try
                                {
                                    var result = await _amplifier.SetInputProcessChannelGainValue(output, IoLevelToFloat(value));
                                    if (result != null)
                                    {
                                        if (result == Result.Success)
                                        {
                                            EventFeedback?.Invoke(this, new FeedbackEventArgs
                                                { Index = 8, OutputNumber = output, OutputValueFb = value });
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    _sellevanLogger.Information("Exception on TaskInputGainSet" + e);
                                     
                                }
                            }
                        }, null, 100, Timeout.Infinite);
                        _valueChangeTimersOutputs[output] = timer;
                    }

                }
            } 
            catch (Exception e)
            {
                _sellevanLogger.Error(e ,"Error Setting Output GAIN");
            }
            return null;
        }

        /// <summary>
        /// Ignored unless connected; InputGainSet has no such check.
        /// </summary>
        public void OutputGainSet(ushort output, ushort value)
        {
            if (_connected) { TaskOutputGainSet(output, value); }
        }

        public async Task<float?> TaskOutputGainGet(ushort output)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.GetInputProcessChannelGainValue(output);
            if (result == null) { return null; }
            feedbackArgs.OutputValueFb = FloatToIoLevel(result);
            feedbackArgs.Index = 8;
            feedbackArgs.OutputNumber = output;
            EventFeedback?.Invoke(this, feedbackArgs);
            return null;
        }
        public void OutputGainGet(ushort output)
        {
            TaskOutputGainGet(output);
        }
        //End Output Gain set and get functions, and response calls

        //Start Output Mute set and get functions, and response calls
        public async Task<Result?> TaskOutputMuteSet(ushort output, ushort value)
        {
            // On success, publishes Index 9 and stores the mute. The status pill uses it for its
            // all-outputs-muted check on the next slow message.
            var actionResult = await _amplifier.SetInputProcessChannelMuteValue(output, value == 1);
            if (actionResult == Result.Success)
            {
                EventFeedback?.Invoke(this,
                    new FeedbackEventArgs { Index = 9, OutputNumber = output, OutputMuteFb = value });
                _outputMutes[output] = value == 1;
            }

            return null;
        }
        public void OutputMuteSet(ushort output, ushort value)
        {
            TaskOutputMuteSet(output, value);
        }

        /// <summary>
        /// Also updates _outputMutes, so a state sync refreshes the all-outputs-muted check.
        /// </summary>
        public async Task<bool?> TaskOutputMuteGet(ushort output)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.GetInputProcessChannelMuteValue(output);
            if (result == null) { return null; }
            feedbackArgs.OutputMuteFb = result == true ? (ushort)1 : (ushort)0;
            _outputMutes[output] = (bool)result;

            feedbackArgs.Index = 9;
            feedbackArgs.OutputNumber = output;
            EventFeedback?.Invoke(this, feedbackArgs);

            return result;
        }
        public void OutputMuteGet(ushort output)
        {
            TaskOutputMuteGet(output);
        }
        //End Output Mute set and get functions, and response calls

        //Start Output Delay set and get functions, and response calls
        public async Task<Result?> TaskOutputDelaySet(ushort output, ushort value)
        {
            // The value is divided by 1000 before sending, so 250 sends 0.25; Index 10 is
            // published only on success.
            var result = await _amplifier.SetInputProcessChannelInDelayValue(output, DelayToFloat(value));
            if (result == Result.Success)
            {
                EventFeedback?.Invoke(this,
                    new FeedbackEventArgs { Index = 10, OutputNumber = output, OutputDelayFb = value });
            }
            return null;
        }
        public void OutputDelaySet(ushort output, ushort value)
        {
            TaskOutputDelaySet(output, value);
        }
        /// <summary>
        /// Multiplies the device value by 1000 and truncates it for Index 10, then returns null
        /// even on success.
        /// </summary>
        public async Task<float?> TaskOutputDelayGet(ushort output)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.GetInputProcessChannelInDelayValue(output);
            if (result == null) { return null; }
            feedbackArgs.OutputDelayFb = FloatToDelay(result);
            feedbackArgs.Index = 10;
            feedbackArgs.OutputNumber = output;
            EventFeedback?.Invoke(this, feedbackArgs);
            return null;
        }
        public void OutputDelayGet(ushort output)
        {
            TaskOutputDelayGet(output);
        }
        //End Output Delay set and get functions, and response calls

        //Start Output Polarity set and get functions, and response calls
        public async Task<Result?> TaskOutputPolaritySet(ushort output, ushort value)
        {
            // A value of 1 sets polarity on and any other value sets it off; Index 11 is published
            // only on success.
            var actionResult = await _amplifier.SetInputProcessChannelInPolarityValue(output, value == 1);
            if (actionResult == Result.Success)
            {
                EventFeedback?.Invoke(this,
                    new FeedbackEventArgs { Index = 11, OutputNumber = output, OutputPolarityFb = value });
            }
            return null;
        }

        public void OutputPolaritySet(ushort output, ushort value)
        {
            TaskOutputPolaritySet(output, value);
        }

        public async Task<bool?> TaskOutputPolarityGet(ushort output)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.GetInputProcessChannelInPolarityValue(output);
            if (result == null)
            {
                return null;
            }
            feedbackArgs.OutputPolarityFb = result == true ? (ushort)1 : (ushort)0;
            feedbackArgs.Index = 11;
            feedbackArgs.OutputNumber = output;
            EventFeedback?.Invoke(this, feedbackArgs);
            return result;
        }
        public void OutputPolarityGet(ushort output)
        {
            TaskOutputPolarityGet(output);
            _sellevanLogger.Information("OutputPolarityGet called");
        }
        //End Output Polarity set and get functions, and response calls

        //Respective routing matrix
        //Start Level get and response call - gain response is what the level used to be called by the user
        public Task<Result?> TaskMatrixLevelSet(ushort output, ushort input, ushort value)
        {
            // Debounces per crosspoint in the same way as TaskInputGainSet. The key puts the
            // output in the high byte and the input in the low byte, so output 3 with input 5
            // gives 0x0305, or 773, which is unique while both are below 256. Values are converted
            // with ConversionHelpers.MatrixLevelToFloat and published as Index 12 on success.
            try
            {
                _sellevanLogger.Information($"{output} {input} {value} ");
                var key = (ushort)((output << 8) | input);
                if (!_lastValueDictionaryMatrix.TryGetValue(key, out var lastValue) || lastValue != value)
                {
                    lock (_lockSetMatrixValue)
                    {
                        if (_valueChangeTimersMatrix.TryGetValue(key, out var existingTimer))
                        {
                            // Cancel the previous countdown
                            existingTimer.Dispose();
                            _valueChangeTimersMatrix.TryRemove(key, out _);
                        }

                        // Set the new value
                        _lastValueDictionaryMatrix[key] = value;
                    }

                    // Start a new countdown for 100ms
                    var timer = new Timer(async state =>
                    {
                        if (_lastValueDictionaryMatrix.TryGetValue(key, out var currentValue) &&
                            currentValue == value)
                        {
                            try
                            {
                                var result = await _amplifier.SetChannelGainAsync(output, input, ConversionHelpers.MatrixLevelToFloat(value));
                                if (result != null)
                                {
                                    if (result == Result.Success)
                                    {
                                        EventFeedback?.Invoke(this, new FeedbackEventArgs
                                        {
                                            Index = 12,
                                            OutputNumber = output,
                                            InputNumber = input,
                                            MatrixValueFb = value
                                        });
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                _sellevanLogger.Error(e, "Exception on TaskMatrixLevelSet");
                            }
                        }
                    }, null, 100, Timeout.Infinite);
                    _valueChangeTimersMatrix[key] = timer;
                }

                _sellevanLogger.Information("TaskMatrixLevelSet called");
            }
            catch (System.Exception e)
            { 
                _sellevanLogger.Error(e ,"Error Setting Matrix Level ");
            }

            return null;
        }
        public void MatrixLevelSet(ushort output, ushort input, ushort value)
        {
            if (_connected) { TaskMatrixLevelSet(output, input, value); }
        } 
        
        /// <summary>
        /// Converts the device gain back with ConversionHelpers.FloatToMatrixLevel and publishes
        /// Index 12; it returns null in every case.
        /// </summary>
        public async Task<float?> TaskMatrixLevelGet(ushort output, ushort input)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var gainFeedback = await _amplifier.GetChannelGainAsync(output, input);
            if (gainFeedback != null)
            {
                feedbackArgs.MatrixValueFb = ConversionHelpers.FloatToMatrixLevel(gainFeedback);
                feedbackArgs.Index = 12;
                feedbackArgs.OutputNumber = output;
                feedbackArgs.InputNumber = input;
                EventFeedback?.Invoke(this, feedbackArgs);
            }
             
            return null;
        }
        public void MatrixLevelGet(ushort output, ushort input)
        {
            TaskMatrixLevelGet(output, input);
        }
        //End Level get and response call - gain response is what the level used to be called by the user

        //Start Mute get and response call
        public async Task<Result?> TaskMatrixMuteSet(ushort output, ushort input, ushort value)
        {
            // A value of 1 mutes the crosspoint and any other value unmutes it; Index 13 is
            // published only on success.
            var result = await _amplifier.SetChannelMuteAsync(output, input, value == 1);
            if (result != null)
            {
                if (result == Result.Success)
                {
                    EventFeedback?.Invoke(this,
                        new FeedbackEventArgs
                        {
                            Index = 13,
                            OutputNumber = output,
                            InputNumber = input,
                            MatrixMuteFb = value
                        });
                }
            }
            return null;
        }
        public void MatrixMuteSet(ushort output, ushort input, ushort value)
        {
            TaskMatrixMuteSet(output, input, value);
        }

        public async Task<bool?> TaskMatrixMuteGet(ushort output, ushort input)
        {
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.GetChannelMuteAsync(output, input);
            if (result == null) { return null; }
            feedbackArgs.MatrixMuteFb = result == true ? (ushort)1 : (ushort)0;
            feedbackArgs.Index = 13;
            feedbackArgs.OutputNumber = output;
            feedbackArgs.InputNumber = input;
            EventFeedback?.Invoke(this, feedbackArgs);
            return result;
        }
        public void MatrixMuteGet(ushort output, ushort input)
        {
            TaskMatrixMuteGet(output, input);
        }
        //End Mute get and response call

        //Respective presets functions
        //Start presets functions and response calls
        public async Task<bool?> TaskSnapshotSet(ushort preset)
        {
            // Raises LockUi, then asks the amplifier to play the flash preset in slot preset minus
            // one, so preset 1 plays slot 0. It then waits 20 seconds and re-reads all state
            // before returning the play result. The UI is unlocked by the current or modified
            // snapshot notifications, not here.
            OnSnapshotLock();
            var state = await _amplifier.PresetManagementAction(new PresetAction
                {
                    Action = PresetActionEnum.Play,
                    Memory = PresetMemoryEnum.Flash,
                    Kind = PresetKindEnum.Preset,
                    SlotId = preset - 1
                }
            );
            await GetCurrentStateDelay(20);
            return state;
        }

        /// <summary>
        /// Starts the play without waiting for it, then removes every asterisk from the stored name
        /// for that number and republishes the name as Index 18. Names without an asterisk are not
        /// republished.
        /// </summary>
        public void SnapshotSet(ushort preset)
        {
            TaskSnapshotSet(preset);
            if (_presets.ContainsKey(preset))
            {
                if (_presets[preset].Contains("*"))
                {
                    _presets[preset] = _presets[preset].Replace("*", "");
                    EventFeedback?.Invoke(this,
                        new FeedbackEventArgs
                        {
                            Index = 18,
                            PresetNumber = preset,
                            PresetName = _presets[preset]
                        });
                }
                
            }
        }

        /// <summary>
        /// Logs the modified snapshot id inside a try, so a missing or unconvertible value cannot
        /// stop the handler, and then unlocks the UI.
        /// </summary>
        private void ValueChangedEventManagerOnGetPresetsSnapshotIdModified(Data obj)
        {
            try
            {
                _sellevanLogger.Error($"{nameof(ValueChangedEventManagerOnGetPresetsSnapshotIdModified)} : {Convert.ToUInt16(obj.IntValue.Value) }");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            OnSnapshotModified();
        }

        private void OnSnapshotModified()
        {
            OnSnapshotUnlock();
        }

        private void OnSnapshotLoaded()
        {
            OnSnapshotUnlock();
        }

        private void OnSnapshotUnlock()
        {
            UnLockUi?.Invoke(this, EventArgs.Empty);
        }

        private void OnSnapshotLock()
        {
            LockUi?.Invoke(this, EventArgs.Empty);
           
        }

        /// <summary>
        /// Logs the id and, when present, unlocks the UI and publishes it as Index 25. It then
        /// reloads the preset list, blocking this handler until the list call returns.
        /// </summary>
        private void ValueChangedEventManagerOnGetPresetsSnapshotIdCurrent(Data obj)
        {
           try
           {
               _sellevanLogger.Error($"{nameof(ValueChangedEventManagerOnGetPresetsSnapshotIdCurrent)} : {Convert.ToUInt16(obj.IntValue.Value) }");
            }
           catch (Exception e)
           {
               Console.WriteLine(e);
           }
            if (obj.IntValue != null)
            {
                OnSnapshotLoaded();
                EventFeedback?.Invoke(this, new FeedbackEventArgs { Index = 25,  PresetCurrent = Convert.ToUInt16(obj.IntValue.Value)});
            }
            AsyncHelper.RunSync(TaskSnapshotGet);
        }
        /// <summary>
        /// Lists the flash presets, publishes the count as Index 17 and each name as Index 18 keyed
        /// by its slot, and adds or overwrites the matching entry in _presets. It returns the
        /// response, or null when the call returns null or throws; a response without a preset list
        /// is returned without any events.
        /// </summary>
        public async Task<PresetManagementResponse> TaskSnapshotGet()
        { 
                try 
                  {
                        var response = await _amplifier.PresetManagementList(new PresetList
                        {
                            Kind = PresetKindEnum.Preset,
                            Memory = PresetMemoryEnum.Flash
                        });

                        if (response != null)
                        {
                            if (response.PresetListResponse.Presets != null)
                            {
                                EventFeedback?.Invoke(this, new FeedbackEventArgs { Index = 17, Presets = Convert.ToUInt16(response.PresetListResponse.Presets.Count)});

                                foreach (Preset preset in response.PresetListResponse.Presets)
                                {
                                    EventFeedback?.Invoke(this, new FeedbackEventArgs { Index = 18, PresetNumber = Convert.ToUInt16(preset.Slot), PresetName = preset.Name});
                                     if (!_presets.ContainsKey(Convert.ToUInt16(preset.Slot)))
                                    {

                                        _presets.Add(Convert.ToUInt16(preset.Slot), preset.Name);
                                    }
                                    else
                                    {
                                        _presets[Convert.ToUInt16(preset.Slot)] = preset.Name;
                                    }
                                }
                            }
                            return response;
                        }

                    }
                    catch(Exception e)
                    {
                    _sellevanLogger.Information("Error Getting Preset List " + e.Message + " ");
                    }
                return null;
        }

        public void SnapshotGet()
        {
            TaskSnapshotGet();
        }
        //End presets functions and response calls



        //Start Standby set and get functions, and response calls
        public async Task<Result?> TaskStandbySet(ushort value)
        {
            // On success, records the standby state for the status pill and publishes Index 14.
            var actionResult = await _amplifier.SetAmplifierStandByAsync(value == 1);
            if (actionResult == Result.Success)
            {
                _standBySet = value == 1;
                EventFeedback?.Invoke(this, new FeedbackEventArgs {Index = 14,  Standby = value});
            }
            return null;
        }
        public void StandbySet(ushort value)
        {
            TaskStandbySet(value);
        }

        /// <summary>
        /// Stores the state for the status pill and publishes Index 14, but returns null even when
        /// the read succeeds.
        /// </summary>
        public async Task<bool?> TaskStandbyGet()
        {
            var feedbackArgs = new FeedbackEventArgs();
            var result = await _amplifier.GetAmplifierStandByAsync();
            if (result == null)
            {
                return null;
            }
            _standBySet= (bool) result;
            feedbackArgs.Index = 14; 
            feedbackArgs.Standby = result == true ? (ushort)1 : (ushort)0;
            EventFeedback?.Invoke(this, feedbackArgs);
            return null;
        } 
        public void StandbyGet()
        {
            TaskStandbyGet();
        }
        //End Standby set and get functions, and response calls

        //Start Blink set and get functions, and response calls
        public async Task<bool?> TaskBlinkSet(ushort value)
        {
            // Publishes Index 15 only when the device answers true; a false or null answer returns
            // null.
            var result = await _amplifier.Blink(value == 1);
            if (result == null) { return null; }

            if ((bool)result)
            {
                EventFeedback?.Invoke(this, new FeedbackEventArgs {Index = 15,  Blink = value});
                return result;
            }

            return null;
        }
        public void BlinkSet(ushort value)
        {
            TaskBlinkSet(value);
        }
        
        //END Blink set and get functions, and response calls
        //Start GPI functions
        //Start GPI get function and response calls

        private async Task<int?> TaskGpiStateGet(ushort i)
        {
            // Looks for i among the eight VCA assignments and reports 7 on the first match; if
            // none matches, it looks among the eight mute assignments and reports 4; otherwise it
            // reports 0. Setting j to 8 ends the loop, so a later entry cannot reset a match. The
            // result is published as Index 16.
            ushort state = 0;
            for (ushort j = 0; j <= 7; j++)
            {
                var result = await _amplifier.GetGpiVcaAsync(j);
                switch (result)
                {
                    case var value when value == i:
                        state = 7;
                        j = 8;
                        break;
                    default:
                        state = 0;
                        break;
                }
            }

            if (state != 7)
            {
                for (ushort j = 0; j <= 7; j++)
                {
                    var result = await _amplifier.GetGpiMuteAsync(j);
                    switch (result)
                    {
                        case var value when value == i:
                            state = 4;
                            j = 8;
                            break;
                        default:
                            state = 0;
                            break;
                    }
                }
            }

            EventFeedback?.Invoke(this, new FeedbackEventArgs {Index = 16, GpxNumber =  i, GpxState = state});

            return state;
        }

        public void GpiStateGet(ushort i)
        {
            TaskGpiStateGet(i);
        }
        //End GPI get function and response calls 

        //Start Handling GPOs
        private async Task<int?> TaskGpxStatesGet()
        {
            // First collects the values assigned to VCA and mute for indexes 0 to 3, skipping null
            // and -1. It then reads the general setting of GPO 0 to 4, maps each to a GpxState and
            // publishes it as Index 16 for each.
            var feedbackArgs = new FeedbackEventArgs();
            var gpisWithAssignedSpeakers = new List<int>();
            var gpisWithAssignedMute = new List<int>();
            for (ushort i = 0; i < 4; i++)
            {
                var gpiVcaStateValue = await _amplifier.GetGpiVcaAsync(i);
                if (gpiVcaStateValue != null && gpiVcaStateValue != -1)
                {
                    gpisWithAssignedSpeakers.Add((int)gpiVcaStateValue);
                }
                
                var gpiMuteStateValue = await _amplifier.GetGpiMuteAsync(i);
                if (gpiMuteStateValue != null && gpiMuteStateValue != -1)
                {
                    gpisWithAssignedMute.Add((int)gpiMuteStateValue);
                }
            }
            foreach (var gpi in gpisWithAssignedSpeakers)
            {
                _sellevanLogger.Information($"GPi {gpi} has VCA0d");
            }
            foreach (var gpi in gpisWithAssignedMute)
            {
                _sellevanLogger.Information($"GPi {gpi} has Mute ");
            }

          // Mapping: 0 becomes 2, 2 becomes 6, 3 becomes 1, 4 becomes 5, 5 becomes 3, and any
          // other value becomes 0. For -1 the state is 7 when i is among the VCA values, otherwise
          // 4 when it is among the mute values, and otherwise it stays 0. A null read still
          // publishes the reset value 0.
          for (ushort i = 0; i < 5; i++)
          {
                feedbackArgs.GpxState = 0;
                var result = await _amplifier.GetGpoGeneralAsync(i);
                if (result != null)
                {
                    _sellevanLogger.Information($"GPX {i}  Value : {result.Value}");
                    switch (result.Value)
                    {
                        case 0:
                            feedbackArgs.GpxState = 2;
                            break;
                        case 2:
                            feedbackArgs.GpxState = 6;
                            break;
                        case 3:
                            feedbackArgs.GpxState = 1;
                            break;
                        case 4:
                            feedbackArgs.GpxState = 5;
                            break;
                        case 5:
                            feedbackArgs.GpxState = 3;
                            break;
                        case (-1):
                            if (gpisWithAssignedSpeakers.Contains(i))
                            {
                                _sellevanLogger.Information($"GPX {i}  Value : 7");
                                feedbackArgs.GpxState = 7;
                            }
                            else if (gpisWithAssignedMute.Contains(i))
                            {
                                _sellevanLogger.Information($"GPX {i}  Value : 4");
                                    feedbackArgs.GpxState = 4;
                            }
                            break;
                        default:
                            feedbackArgs.GpxState = 0;
                            break;
                    }
                }
            feedbackArgs.Index = 16;
            feedbackArgs.GpxNumber = i;
            EventFeedback?.Invoke(this, feedbackArgs);
          }



            return null;
        }

        public void GpxStatesGet()
        {
            TaskGpxStatesGet();
        }
        //End Handling GPOs
        //END GPI functions
        public void Dispose()
        {
            // Iterate through the dictionary entries and dispose each timer object
            _lastValueDictionaryInputs.Clear();
            // The latest-value dictionaries are cleared before the timers are disposed, so any
            // debounce callback that still runs finds no value and sends nothing. Dispose then
            // stops the websocket, removes the event handlers, and disposes the REST client and
            // the module logger.
            foreach (var timer in _valueChangeTimersInputs.Values)
            {
                timer?.Dispose();
            }
            _lastValueDictionaryOutputs.Clear();
            foreach (var timer in _valueChangeTimersOutputs.Values)
            {
                timer?.Dispose();
            }
            _lastValueDictionaryMatrix.Clear();
            foreach (var timer in _valueChangeTimersMatrix.Values)
            {
                timer?.Dispose();
            }
            // Dispose the _websocketTimer object
            _websocketTimer?.Dispose();
            _websocketCancellation?.Cancel();
            if (WebsocketTokens.Count > 0)
            {
                WebsocketTokens.Pop().Cancel();
            }
            UnsubscribeFromEvents();
            _amplifier?.Dispose();
            _sellevanLogger?.Dispose();
        }

        /// <summary>
        /// The three raisers are virtual, so a derived class can intercept status, connection and
        /// connecting feedback before the events are raised.
        /// </summary>
        protected virtual void OnStatusFeedback(StatusEventArgs e)
        {
            StatusFeedback?.Invoke(this, e);
        }

        protected virtual void OnConnectionFeedback(ConnectionEventArgs e)
        {
            ConnectionFeedback?.Invoke(this, e);
        }

        protected virtual void OnConnectingFeedback(ConnectingEventArgs e)
        {
            ConnectingFeedback?.Invoke(this, e);
        }
    }


}
