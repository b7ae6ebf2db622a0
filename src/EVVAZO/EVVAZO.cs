/*
 * Turns an analog recall index into a selected snapshot name taken from 50 string inputs, drives a
 * digital output that enables a recall button, and pulses a change output after each update.
 * LogosSplusInitialize must run first: it creates and registers every input and output and
 * attaches the change handler to the recall input. FunctionMain then waits for initialization and
 * clears the enable output. After that, only a change on the recall index drives the outputs; the
 * current-snapshot index and the names are read at that moment.
 */
using System;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;
using Crestron.SimplSharp;
using Amib.Threading;

namespace UserModule_EVVAZO
{
    public class UserModuleClass_EVVAZO : SplusObject
    {
        #region FUNCTION CALLS

        /// <summary>
        /// Runs on each change of the recall index and chooses one of three cases: zero, the same
        /// index as the current snapshot, or a different index.
        /// </summary>
        object SNAPSHOT_RECALL_OnChange_0(Object __EventInfo__)
        {
            Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            CrestronString PRESET_NAME;
            // Sized for two characters because it only ever receives the last character of the
            // chosen name.
            PRESET_NAME  = new CrestronString( CrestronStringEncoding.eEncodingASCII, 2, this );
            
            
            __context__.SourceCodeLine = 19;
            // Zero means nothing is chosen, so the shown name is cleared and the button is
            // disabled.
            if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SNAPSHOT_RECALL  .UshortValue == 0))  ) ) 
                { 
                __context__.SourceCodeLine = 21;
                SNAPSHOT_SELECTED  .UpdateValue ( ""  ) ; 
                __context__.SourceCodeLine = 22;
                ENABLE_RECALLBUTTON  .Value = (ushort) ( 0 ) ; 
                } 
            
            else 
                { 
                __context__.SourceCodeLine = 26;
                // SNAPSHOT_NAME is filled from position 1, so a recall value of 3 reads the third
                // name input.
                SNAPSHOT_SELECTED  .UpdateValue ( SNAPSHOT_NAME[ SNAPSHOT_RECALL  .UshortValue ]  ) ; 
                __context__.SourceCodeLine = 29;
                // Worked cases: with recall 3 and current 3, a name "Scene*" ends in "*" and
                // disables the button, while "Scene" enables it. With recall 3 and current 5, the
                // button is enabled whatever the name is.
                if ( Functions.TestForTrue  ( ( Functions.BoolToInt (SNAPSHOT_RECALL  .UshortValue == SNAPSHOT_CURRENT  .UshortValue))  ) ) 
                    { 
                    __context__.SourceCodeLine = 32;
                    PRESET_NAME  .UpdateValue ( Functions.Right ( SNAPSHOT_NAME[ SNAPSHOT_RECALL  .UshortValue ] ,  (int) ( 1 ) )  ) ; 
                    __context__.SourceCodeLine = 34;
                    if ( Functions.TestForTrue  ( ( Functions.BoolToInt ( PRESET_NAME  == "*"))  ) ) 
                        { 
                        __context__.SourceCodeLine = 36;
                        ENABLE_RECALLBUTTON  .Value = (ushort) ( 0 ) ; 
                        } 
                    
                    else 
                        { 
                        __context__.SourceCodeLine = 39;
                        ENABLE_RECALLBUTTON  .Value = (ushort) ( 1 ) ; 
                        }
                    
                    } 
                
                else 
                    { 
                    __context__.SourceCodeLine = 46;
                    ENABLE_RECALLBUTTON  .Value = (ushort) ( 1 ) ; 
                    }
                
                }
            
            __context__.SourceCodeLine = 51;
            // Runs after every branch, including zero, so anything listening sees each change of
            // selection.
            Functions.Pulse ( 10, PRESET_SELECTION_CHANGED ) ; 
            
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler(__SignalEventArg__); }
        // The handler result is the module instance itself.
        return this;
        
        }
        
    /// <summary>
    /// Startup entry point, separate from the recall handler.
    /// </summary>
    public override object FunctionMain (  object __obj__ ) 
        { 
        try 
            { 
            SplusExecutionContext __context__ = SplusFunctionMainStartCode();
            
            __context__.SourceCodeLine = 57;
            // Waits for initialization so that ENABLE_RECALLBUTTON exists before it is written.
            WaitForInitializationComplete ( ) ; 
            __context__.SourceCodeLine = 58;
            // The button starts disabled until a recall index arrives.
            ENABLE_RECALLBUTTON  .Value = (ushort) ( 0 ) ; 
            
            
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( ); }
            return __obj__;
            }
            
            
        #endregion
        
            
        #region VARIABLE INITIALIZATION


        
        /// <summary>
        /// Signal numbers; inputs and outputs are numbered separately per kind, so two kinds can
        /// share the same value.
        /// </summary>
        private const uint SNAPSHOT_RECALL__AnalogSerialInput__ = 0;
        private const uint SNAPSHOT_CURRENT__AnalogSerialInput__ = 1;
        private const uint ENABLE_RECALLBUTTON__DigitalOutput__ = 0;
        private const uint PRESET_SELECTION_CHANGED__DigitalOutput__ = 1;
        /// <summary>
        /// Name inputs start at 2 because the two analog inputs take positions 0 and 1 in the
        /// shared analog and serial input numbering.
        /// </summary>
        private const uint SNAPSHOT_NAME__AnalogSerialInput__ = 2;
        private const uint SNAPSHOT_SELECTED__AnalogSerialOutput__ = 0;
        private Crestron.Logos.SplusObjects.AnalogInput SNAPSHOT_RECALL;
        private Crestron.Logos.SplusObjects.AnalogInput SNAPSHOT_CURRENT;
        private Crestron.Logos.SplusObjects.DigitalOutput ENABLE_RECALLBUTTON;
        private Crestron.Logos.SplusObjects.DigitalOutput PRESET_SELECTION_CHANGED;
        private InOutArray<StringInput> SNAPSHOT_NAME;
        private StringOutput SNAPSHOT_SELECTED;
        /// <summary>
        /// Holds no fields, so nothing is kept in non-volatile memory.
        /// </summary>
        private UserModuleClass_EVVAZO.SplusNVRAM _SplusNVRAM = null;
        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {
        
            public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
            
            
        }
        
        public override void LogosSplusInitialize()
        {
            SocketInfo __socketinfo__ = new SocketInfo( 1, this );
            InitialParametersClass.ResolveHostName = __socketinfo__.ResolveHostName;
            // Created before the signals are registered and assigned to NVRAM at the end of
            // initialization.
            _SplusNVRAM = new SplusNVRAM( this );
            
            ENABLE_RECALLBUTTON = new Crestron.Logos.SplusObjects.DigitalOutput( ENABLE_RECALLBUTTON__DigitalOutput__, this );
            m_DigitalOutputList.Add( ENABLE_RECALLBUTTON__DigitalOutput__, ENABLE_RECALLBUTTON );
            
            PRESET_SELECTION_CHANGED = new Crestron.Logos.SplusObjects.DigitalOutput( PRESET_SELECTION_CHANGED__DigitalOutput__, this );
            m_DigitalOutputList.Add( PRESET_SELECTION_CHANGED__DigitalOutput__, PRESET_SELECTION_CHANGED );
            
            SNAPSHOT_RECALL = new Crestron.Logos.SplusObjects.AnalogInput( SNAPSHOT_RECALL__AnalogSerialInput__, this );
            m_AnalogInputList.Add( SNAPSHOT_RECALL__AnalogSerialInput__, SNAPSHOT_RECALL );
            
            SNAPSHOT_CURRENT = new Crestron.Logos.SplusObjects.AnalogInput( SNAPSHOT_CURRENT__AnalogSerialInput__, this );
            m_AnalogInputList.Add( SNAPSHOT_CURRENT__AnalogSerialInput__, SNAPSHOT_CURRENT );
            
            SNAPSHOT_NAME = new InOutArray<StringInput>( 50, this );
            // Signal numbers and array slots are offset by one from each other: i = 0 fills
            // SNAPSHOT_NAME[1] on signal 2, and i = 49 fills SNAPSHOT_NAME[50] on signal 51. Each
            // input holds up to 128 characters.
            for( uint i = 0; i < 50; i++ )
            {
                SNAPSHOT_NAME[i+1] = new Crestron.Logos.SplusObjects.StringInput( SNAPSHOT_NAME__AnalogSerialInput__ + i, SNAPSHOT_NAME__AnalogSerialInput__, 128, this );
                m_StringInputList.Add( SNAPSHOT_NAME__AnalogSerialInput__ + i, SNAPSHOT_NAME[i+1] );
            }
            
            SNAPSHOT_SELECTED = new Crestron.Logos.SplusObjects.StringOutput( SNAPSHOT_SELECTED__AnalogSerialOutput__, this );
            m_StringOutputList.Add( SNAPSHOT_SELECTED__AnalogSerialOutput__, SNAPSHOT_SELECTED );
            
            
            // Only the recall index triggers evaluation, so a later change to SNAPSHOT_CURRENT or
            // to a name has no effect until the recall index changes again.
            SNAPSHOT_RECALL.OnAnalogChange.Add( new InputChangeHandlerWrapper( SNAPSHOT_RECALL_OnChange_0, false ) );
            
            _SplusNVRAM.PopulateCustomAttributeList( true );
            
            NVRAM = _SplusNVRAM;
            
        }
        
        public override void LogosSimplSharpInitialize()
        {
            
        }
        
        public UserModuleClass_EVVAZO ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
        
        
        
        
        /// <summary>
        /// Returns the integer 1 or 0 instead of a bool.
        /// </summary>
        public int IsNull( object obj )
            { 
            return (obj == null) ? 1 : 0;
            }
            
        /// <summary>
        /// Static, so one critical section is shared by every instance of the module.
        /// </summary>
        private static CCriticalSection g_criticalSection = new CCriticalSection();
        /// <summary>
        /// Wraps CEvent so that Reset, Set and Wait report success as 1 and failure as 0.
        /// </summary>
        public class __CEvent__ : CEvent
        {
            public __CEvent__() {}
            public void Close() { base.Close(); }
            
            public int Reset() { return base.Reset() ? 1 : 0; }
            
            public int Set() { return base.Set() ? 1 : 0; }
            
            public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
            
        } 
        
        /// <summary>
        /// Wraps CMutex in the same way, with WaitForMutex returning 1 or 0.
        /// </summary>
        public class __CMutex__ : CMutex
        {
            public __CMutex__() {}
            public void Close() { base.Close(); }
            
            public void ReleaseMutex() { base.ReleaseMutex(); }
            
            public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
            
        }
        
        #endregion
        
        
    }
    
}
