// Stand-in for Crestron's SIMPL+ runtime (Crestron.Logos.SplusObjects, Crestron.Logos.SplusLibrary), which no
// registry serves: only the members that the compiled SIMPL+ modules use. The host creates a module, calls
// LogosSplusInitialize and FunctionMain, then sets inputs by join number; setting an input raises the module's
// handlers as the processor does, and every output change is raised through SplusObject.OutputChanged.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Crestron.Logos.SplusObjects
{
    public enum CrestronStringEncoding
    {
        eEncodingASCII,
        eEncodingUTF16
    }

    public class SplusExecutionContext
    {
        public int SourceCodeLine { get; set; }
    }

    public abstract class SplusObject
    {
        public readonly Dictionary<uint, DigitalInput> m_DigitalInputList = new Dictionary<uint, DigitalInput>();
        public readonly Dictionary<uint, DigitalOutput> m_DigitalOutputList = new Dictionary<uint, DigitalOutput>();
        public readonly Dictionary<uint, AnalogInput> m_AnalogInputList = new Dictionary<uint, AnalogInput>();
        public readonly Dictionary<uint, AnalogOutput> m_AnalogOutputList = new Dictionary<uint, AnalogOutput>();
        public readonly Dictionary<uint, StringInput> m_StringInputList = new Dictionary<uint, StringInput>();
        public readonly Dictionary<uint, StringOutput> m_StringOutputList = new Dictionary<uint, StringOutput>();

        protected SplusObject(string instanceName, string referenceId, CrestronStringEncoding encoding)
        {
            InstanceName = instanceName;
        }

        public string InstanceName { get; }
        public SplusStructureBase NVRAM { get; set; }

        /// <summary>Raised on every output change with the output's kind (d, a or s), its join and its new value.</summary>
        public event Action<char, uint, string> OutputChanged;

        internal void RaiseOutputChanged(char kind, uint join, string value) => OutputChanged?.Invoke(kind, join, value);

        public virtual object FunctionMain(object obj) => obj;
        public virtual void LogosSplusInitialize() { }
        public virtual void LogosSimplSharpInitialize() { }

        protected SplusExecutionContext SplusThreadStartCode(SignalEventArgs args) => new SplusExecutionContext();
        protected SplusExecutionContext SplusFunctionMainStartCode() => new SplusExecutionContext();
        protected void WaitForInitializationComplete() { }
        protected void ObjectCatchHandler(Exception e) => Console.Error.WriteLine($"{InstanceName}: {e}");
        protected void ObjectFinallyHandler() { }
        protected void ObjectFinallyHandler(SignalEventArgs args) { }
    }

    public class SignalEventArgs : EventArgs
    {
        public SignalEventArgs(InputSignal signal)
        {
            Signal = signal;
        }

        public InputSignal Signal { get; }
    }

    public class InputChangeHandlerWrapper
    {
        readonly Func<object, object> _handler;

        public InputChangeHandlerWrapper(Func<object, object> handler, bool isThreaded)
        {
            _handler = handler;
        }

        internal void Invoke(SignalEventArgs args) => _handler(args);
    }

    /// <summary>An input, which the host sets; the form with two joins is one element of an InOutArray.</summary>
    public abstract class InputSignal
    {
        protected InputSignal(uint join, uint arrayFirstJoin)
        {
            Join = join;
            ArrayFirstJoin = arrayFirstJoin;
        }

        public uint Join { get; }
        public uint ArrayFirstJoin { get; }

        protected void Raise(List<InputChangeHandlerWrapper> handlers)
        {
            var args = new SignalEventArgs(this);
            foreach (var handler in handlers)
                handler.Invoke(args);
        }
    }

    public class DigitalInput : InputSignal
    {
        ushort _value;

        public DigitalInput(uint join, SplusObject owner) : this(join, join, owner) { }
        public DigitalInput(uint join, uint arrayFirstJoin, SplusObject owner) : base(join, arrayFirstJoin) { }

        public List<InputChangeHandlerWrapper> OnDigitalPush { get; } = new List<InputChangeHandlerWrapper>();
        public List<InputChangeHandlerWrapper> OnDigitalRelease { get; } = new List<InputChangeHandlerWrapper>();

        public ushort Value
        {
            get => _value;
            set
            {
                var was = _value;
                _value = value == 0 ? (ushort)0 : (ushort)1;
                if (was == 0 && _value == 1) Raise(OnDigitalPush);
                if (was == 1 && _value == 0) Raise(OnDigitalRelease);
            }
        }
    }

    public class AnalogInput : InputSignal
    {
        ushort _value;

        public AnalogInput(uint join, SplusObject owner) : base(join, join) { }

        public List<InputChangeHandlerWrapper> OnAnalogChange { get; } = new List<InputChangeHandlerWrapper>();

        public ushort UshortValue
        {
            get => _value;
            set
            {
                _value = value;
                Raise(OnAnalogChange);
            }
        }
    }

    public class StringInput : InputSignal
    {
        readonly int _maxLength;
        string _value = "";

        public StringInput(uint join, uint arrayFirstJoin, int maxLength, SplusObject owner) : base(join, arrayFirstJoin)
        {
            _maxLength = maxLength;
        }

        public string Value
        {
            get => _value;
            // In this stub, setting a string input only cuts the value to its maximum length and
            // runs no handler. In the SIMPL+ runtime, a CHANGE event on a string input runs when
            // new data arrives.
            set => _value = CrestronString.Fit(value, _maxLength);
        }

        public static implicit operator string(StringInput input) => input.Value;
    }

    /// <summary>A digital or analog output, which the module sets.</summary>
    public abstract class UshortOutput
    {
        readonly char _kind;
        readonly uint _join;
        readonly SplusObject _owner;
        ushort _value;

        protected UshortOutput(char kind, uint join, SplusObject owner)
        {
            _kind = kind;
            _join = join;
            _owner = owner;
        }

        public ushort Value
        {
            get => _value;
            set
            {
                _value = value;
                _owner.RaiseOutputChanged(_kind, _join, value.ToString());
            }
        }
    }

    public class DigitalOutput : UshortOutput
    {
        public DigitalOutput(uint join, SplusObject owner) : base('d', join, owner) { }
    }

    public class AnalogOutput : UshortOutput
    {
        public AnalogOutput(uint join, SplusObject owner) : base('a', join, owner) { }
    }

    public class StringOutput
    {
        readonly uint _join;
        readonly SplusObject _owner;

        public StringOutput(uint join, SplusObject owner)
        {
            _join = join;
            _owner = owner;
        }

        public string Value { get; private set; } = "";

        public void UpdateValue(string value)
        {
            Value = value;
            _owner.RaiseOutputChanged('s', _join, value);
        }
    }

    /// <summary>A 1-based array of inputs or outputs, as SIMPL+ indexes them.</summary>
    public class InOutArray<T> where T : class
    {
        readonly T[] _items;

        public InOutArray(int size, SplusObject owner)
        {
            _items = new T[size + 1];
        }

        public T this[uint index]
        {
            get => _items[index];
            set => _items[index] = value;
        }
    }

    public class CrestronString
    {
        readonly int _maxLength;

        public CrestronString(CrestronStringEncoding encoding, int maxLength, SplusObject owner)
        {
            _maxLength = maxLength;
        }

        public string Value { get; private set; } = "";

        public void UpdateValue(string value) => Value = Fit(value, _maxLength);

        /// <summary>The value cut to the maximum length, as a SIMPL+ string keeps it.</summary>
        internal static string Fit(string value, int maxLength) => value.Length > maxLength ? value.Substring(0, maxLength) : value;

        public static bool operator ==(CrestronString left, string right) => left?.Value == right;
        public static bool operator !=(CrestronString left, string right) => !(left == right);
        public override bool Equals(object obj) => obj is CrestronString other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SplusStructAttribute : Attribute
    {
        public SplusStructAttribute(int size, bool isNvram, bool isGlobal) { }
    }

    public class SplusStructureBase
    {
        public SplusStructureBase(SplusObject caller) { }

        public void PopulateCustomAttributeList(bool isNvram) { }
    }

    public class SocketInfo
    {
        public SocketInfo(int count, SplusObject owner) { }

        public bool ResolveHostName { get; set; }
    }
}

namespace Crestron.Logos.SplusLibrary
{
    using Crestron.Logos.SplusObjects;

    public static class Functions
    {
        public static bool TestForTrue(int value) => value != 0;
        public static bool TestForTrue(bool value) => value;
        public static int Not(int value) => value == 0 ? 1 : 0;
        public static int BoolToInt(bool value) => value ? 1 : 0;

        /// <summary>The 1-based index, within its InOutArray, of the input that raised the event.</summary>
        public static ushort GetLastModifiedArrayIndex(SignalEventArgs args) =>
            (ushort)(args.Signal.Join - args.Signal.ArrayFirstJoin + 1);

        public static string Right(string source, int length) =>
            length >= source.Length ? source : source.Substring(source.Length - length);

        /// <summary>Drives the output high, then low after the given time in hundredths of a second.</summary>
        public static void Pulse(int hundredths, DigitalOutput output)
        {
            output.Value = 1;
            Task.Delay(hundredths * 10).ContinueWith(_ => output.Value = 0);
        }
    }
}
