/*
 * Tracks eight signal channels, each with a presence and a clipping digital input, and reports one
 * analog status code per channel: 5 for no signal, 2 for signal present without clipping, and 0
 * for clipping. LogosSplusInitialize builds the three 8-element arrays and attaches one push
 * handler and one release handler to every digital input. FunctionMain then sets every status
 * output to 5 once initialization has completed. Each handler finds which array element changed
 * and rewrites only that channel's status, checking the channel's other input where the result
 * depends on both.
 */
using System;
using Crestron.SimplSharp;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;

namespace UserModule_NORLAVIK
{
    public class UserModuleClass_NORLAVIK : Crestron.Logos.SplusObjects.SplusObject
    {
        /// <summary>
        /// Presence inputs for channels 1 to 8, which take digital input numbers 0 through 7.
        /// </summary>
        InOutArray<DigitalInput> SIGNAL_PRESENCE_ACTIVE;
        /// <summary>
        /// Clipping inputs for channels 1 to 8, which take digital input numbers 8 through 15,
        /// directly after the presence block.
        /// </summary>
        InOutArray<DigitalInput> SIGNAL_CLIPPING_ACTIVE;
        /// <summary>
        /// One status code per channel, on analog outputs 0 through 7, addressed as elements 1 to
        /// 8.
        /// </summary>
        InOutArray<AnalogOutput> INPUT_STATUS;
        SplusNVRAM _SplusNVRAM;
        private static CCriticalSection g_criticalSection = new CCriticalSection();
        
        /// <summary>
        /// Base numbers for each array: element i+1 is registered as base plus i.
        /// </summary>
        const uint SIGNAL_PRESENCE_ACTIVE__DigitalInput__ = 0u;
        const uint SIGNAL_CLIPPING_ACTIVE__DigitalInput__ = 8u;
        const uint INPUT_STATUS__AnalogSerialOutput__ = 0;
        
        object SIGNAL_PRESENCE_ACTIVE_OnPush_0(Object __EventInfo__)
        
            { 
            SignalEventArgs __Args__ = (SignalEventArgs)__EventInfo__;
            // Any exception goes to ObjectCatchHandler, and ObjectFinallyHandler always runs with
            // the event args, so a failure here does not escape into the input event.
            try
            {
                {
                
                SplusExecutionContext __context__ = SplusThreadStartCode(__Args__);
                ushort __LocalIndex__ = 0;
                
                __context__.SourceCodeLine = 14;
                // Element number, 1 to 8, of the presence input that rose; it selects the same
                // channel's clipping input and status output, which keeps the channels
                // independent.
                __LocalIndex__ = (ushort) ( Functions.GetLastModifiedArrayIndex( __Args__ ) ) ; 
                __context__.SourceCodeLine = 16;
                // Clipping takes precedence: while the same channel is clipping, its status stays
                // 0 and a rising presence input does not overwrite it.
                if ( Functions.TestForTrue  ( ( Functions.Not( SIGNAL_CLIPPING_ACTIVE[ __LocalIndex__ ].Value ))  ) ) 
                    {
                    __context__.SourceCodeLine = 18;
                    INPUT_STATUS [ __LocalIndex__]  .Value = (ushort) ( 2 ) ; 
                    } 
                
                
                    
                }
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __Args__ ); } 
            return this; 
            
        }
        
    
        object SIGNAL_CLIPPING_ACTIVE_OnPush_1(Object __EventInfo__)
        
            { 
            SignalEventArgs __Args__ = (SignalEventArgs)__EventInfo__;
            try
            {
                {
                
                SplusExecutionContext __context__ = SplusThreadStartCode(__Args__);
                ushort __LocalIndex__ = 0;
                
                __context__.SourceCodeLine = 25;
                __LocalIndex__ = (ushort) ( Functions.GetLastModifiedArrayIndex( __Args__ ) ) ; 
                __context__.SourceCodeLine = 27;
                // Clipping forces 0 whatever the presence input of the channel is.
                INPUT_STATUS [ __LocalIndex__]  .Value = (ushort) ( 0 ) ; 
                
                    
                }
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __Args__ ); } 
            return this; 
            
        }
        
    
        object SIGNAL_PRESENCE_ACTIVE_OnRelease_2(Object __EventInfo__)
        
            { 
            SignalEventArgs __Args__ = (SignalEventArgs)__EventInfo__;
            try
            {
                {
                
                SplusExecutionContext __context__ = SplusThreadStartCode(__Args__);
                ushort __LocalIndex__ = 0;
                
                __context__.SourceCodeLine = 33;
                __LocalIndex__ = (ushort) ( Functions.GetLastModifiedArrayIndex( __Args__ ) ) ; 
                __context__.SourceCodeLine = 35;
                // Loss of signal sets 5 without looking at the channel's clipping input.
                INPUT_STATUS [ __LocalIndex__]  .Value = (ushort) ( 5 ) ; 
                
                    
                }
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __Args__ ); } 
            return this; 
            
        }
        
    
        object SIGNAL_CLIPPING_ACTIVE_OnRelease_3(Object __EventInfo__)
        
            { 
            SignalEventArgs __Args__ = (SignalEventArgs)__EventInfo__;
            try
            {
                {
                
                SplusExecutionContext __context__ = SplusThreadStartCode(__Args__);
                ushort __LocalIndex__ = 0;
                
                __context__.SourceCodeLine = 41;
                __LocalIndex__ = (ushort) ( Functions.GetLastModifiedArrayIndex( __Args__ ) ) ; 
                __context__.SourceCodeLine = 43;
                // When clipping clears, the status goes back to what presence says. For example,
                // channel 3 with presence high goes from 0 to 2, and with presence low it goes
                // from 0 to 5.
                if ( Functions.TestForTrue  ( ( SIGNAL_PRESENCE_ACTIVE[ __LocalIndex__ ].Value )  ) ) 
                    {
                    __context__.SourceCodeLine = 45;
                    INPUT_STATUS [ __LocalIndex__]  .Value = (ushort) ( 2 ) ; 
                    } 
                
                else 
                    {
                    __context__.SourceCodeLine = 50;
                    INPUT_STATUS [ __LocalIndex__]  .Value = (ushort) ( 5 ) ; 
                    } 
                
                
                    
                }
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __Args__ ); } 
            return this; 
            
        }
        
    
    public override Object FunctionMain (  object __obj__ ) 
        { 
        ushort I = 0;
        ushort __FN_FORSTART_VAL__1 = (ushort) 0;
        ushort __FN_FOREND_VAL__1 = (ushort) 0;
        int __FN_FORSTEP_VAL__1 = (int)0;  
        try
        {
            SplusExecutionContext __context__ = SplusFunctionMainStartCode();
            
            
            __context__.SourceCodeLine = 57;
            // Output writes wait until the module has finished initializing.
            WaitForInitializationComplete ( ) ; 
            __context__.SourceCodeLine = 59;
            __FN_FORSTART_VAL__1 = (ushort) (1); 
            __FN_FOREND_VAL__1 = (ushort)( 8); 
            __FN_FORSTEP_VAL__1 = (int) ( 1 ); 
            for ( I  = __FN_FORSTART_VAL__1; (__FN_FORSTEP_VAL__1 > 0)  ? ( (I  >= __FN_FORSTART_VAL__1) && (I  <= __FN_FOREND_VAL__1) ) : ( (I  <= __FN_FORSTART_VAL__1) && (I  >= __FN_FOREND_VAL__1) ) ; I  += (ushort)__FN_FORSTEP_VAL__1) 
                {
                __context__.SourceCodeLine = 61;
                // Every channel starts as no signal (5) until a push or release event updates it;
                // the current input levels are not read here.
                INPUT_STATUS [ I]  .Value = (ushort) ( 5 ) ; 
                __context__.SourceCodeLine = 59;
                } 
            
            
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler();} 
            return __obj__;
            }
            
            public override void LogosSplusInitialize()
            {
            
                _SplusNVRAM = new SplusNVRAM( this );
                
                // Elements are stored at i+1, so the arrays are addressed 1 to 8, and element 1 is
                // input number 0.
                SIGNAL_PRESENCE_ACTIVE  = new InOutArray<DigitalInput>( 8, this );
                for( uint i = 0; i < 8; i++ )
                {
                    SIGNAL_PRESENCE_ACTIVE[i+1] = new DigitalInput( SIGNAL_PRESENCE_ACTIVE__DigitalInput__ + i, SIGNAL_PRESENCE_ACTIVE__DigitalInput__, this );
                    m_DigitalInputList.Add( SIGNAL_PRESENCE_ACTIVE__DigitalInput__ + i, SIGNAL_PRESENCE_ACTIVE[i+1] );
                }
                
                SIGNAL_CLIPPING_ACTIVE  = new InOutArray<DigitalInput>( 8, this );
                for( uint i = 0; i < 8; i++ )
                {
                    // Element i+1 maps to input number 8+i, so element 3 is input 10; the second
                    // argument is the array's base number.
                    SIGNAL_CLIPPING_ACTIVE[i+1] = new DigitalInput( SIGNAL_CLIPPING_ACTIVE__DigitalInput__ + i, SIGNAL_CLIPPING_ACTIVE__DigitalInput__, this );
                    m_DigitalInputList.Add( SIGNAL_CLIPPING_ACTIVE__DigitalInput__ + i, SIGNAL_CLIPPING_ACTIVE[i+1] );
                }
                
                INPUT_STATUS  = new InOutArray<AnalogOutput>( 8, this );
                for( uint i = 0; i < 8; i++ )
                {
                    // Analog output element i+1 is output number i, so status element 3 is output
                    // 2.
                    INPUT_STATUS[i+1] = new AnalogOutput( INPUT_STATUS__AnalogSerialOutput__ + i, this );
                    m_AnalogOutputList.Add( INPUT_STATUS__AnalogSerialOutput__ + i, INPUT_STATUS[i+1] );
                }
                
                // Each of the eight elements gets its own wrapper around the same handler, and the
                // handler tells the channels apart only through the last-modified index.
                for( uint i = 0; i < 8; i++ )
                    SIGNAL_PRESENCE_ACTIVE[i+1].OnDigitalPush.Add( new InputChangeHandlerWrapper( SIGNAL_PRESENCE_ACTIVE_OnPush_0, false ) );
                    
                for( uint i = 0; i < 8; i++ )
                    SIGNAL_CLIPPING_ACTIVE[i+1].OnDigitalPush.Add( new InputChangeHandlerWrapper( SIGNAL_CLIPPING_ACTIVE_OnPush_1, false ) );
                    
                for( uint i = 0; i < 8; i++ )
                    SIGNAL_PRESENCE_ACTIVE[i+1].OnDigitalRelease.Add( new InputChangeHandlerWrapper( SIGNAL_PRESENCE_ACTIVE_OnRelease_2, false ) );
                    
                for( uint i = 0; i < 8; i++ )
                    SIGNAL_CLIPPING_ACTIVE[i+1].OnDigitalRelease.Add( new InputChangeHandlerWrapper( SIGNAL_CLIPPING_ACTIVE_OnRelease_3, false ) );
                    
                // The NVRAM structure declares no fields, so it holds no persistent values for
                // this module.
                _SplusNVRAM.PopulateCustomAttributeList( true );
                
                NVRAM = _SplusNVRAM;
                
            }
            
            public override void LogosSimplSharpInitialize()
            {
                
                
            }
            
            /// <summary>
            /// Only passes the instance name, reference and encoding to the base class; the inputs
            /// and outputs are built in LogosSplusInitialize.
            /// </summary>
            public UserModuleClass_NORLAVIK ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}
            
            /// <summary>
            /// Returns 1 for null and 0 for anything else, an integer result for callers that test
            /// numbers rather than booleans.
            /// </summary>
            public int IsNull ( object obj )
        {
            return (obj == null) ? 1 : 0;
        }
        
        [SplusStructAttribute(-1, true, false)]
        public class SplusNVRAM : SplusStructureBase
        {
        
            public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
            
        }
        
        /// <summary>
        /// Thin wrapper that turns CEvent's boolean results into 1 or 0; Close passes straight
        /// through.
        /// </summary>
        public class __CEvent__ : CEvent
        {
            public __CEvent__() {}
            public void Close() { base.Close(); }
            
            public int Reset() { return base.Reset() ? 1 : 0; }
            
            public int Set() { return base.Set() ? 1 : 0; }
            
            /// <summary>
            /// Returns 1 if the event was signalled within timeOutInMs milliseconds, and 0 if it
            /// was not.
            /// </summary>
            public int Wait( int timeOutInMs ) { return base.Wait( timeOutInMs ) ? 1 : 0; }
            
        }
        
        /// <summary>
        /// Thin wrapper over CMutex that returns 1 or 0 from WaitForMutex instead of a boolean.
        /// </summary>
        public class __CMutex__ : CMutex
        {
            public __CMutex__() {}
            public void Close() { base.Close(); }
            
            public void ReleaseMutex() { base.ReleaseMutex(); }
            
            public int WaitForMutex() { return base.WaitForMutex() ? 1 : 0; }
        }
        
    }
}
