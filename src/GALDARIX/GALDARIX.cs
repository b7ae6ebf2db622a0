/*
 * Turns three digital signals on each of eight channels (signal presence, load alarm and signal
 * clipping) into one analog status code per channel. LogosSplusInitialize builds the 1-based input
 * and output arrays and attaches a push and a release handler to every input. FunctionMain then
 * sets every status to 5 once initialization completes. Each handler takes the index of the input
 * that changed and reads and writes only that same index in the other arrays, so element n of
 * every array forms one channel. The handlers choose among the codes 0, 1, 2 and 5 from that
 * channel's input states.
 */
using System;
using Crestron.SimplSharp;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;

namespace UserModule_GALDARIX
{
    public class UserModuleClass_GALDARIX : Crestron.Logos.SplusObjects.SplusObject
    {
        static Crestron.SimplSharp.CCriticalSection g_criticalSection = new Crestron.SimplSharp.CCriticalSection();
        
        
        /// <summary>
        /// Eight presence inputs indexed 1 to 8, bound to join numbers 0 to 7.
        /// </summary>
        Crestron.Logos.SplusObjects.InOutArray<Crestron.Logos.SplusObjects.DigitalInput> SIGNAL_PRESENCE;
        /// <summary>
        /// Eight load alarm inputs indexed 1 to 8, bound to joins 8 to 15.
        /// </summary>
        Crestron.Logos.SplusObjects.InOutArray<Crestron.Logos.SplusObjects.DigitalInput> LOAD_ALARM;
        /// <summary>
        /// Eight clipping inputs indexed 1 to 8, bound to joins 16 to 23.
        /// </summary>
        Crestron.Logos.SplusObjects.InOutArray<Crestron.Logos.SplusObjects.DigitalInput> SIGNAL_CLIPPING;
        /// <summary>
        /// Eight status outputs indexed 1 to 8, bound to analog joins 0 to 7. Each holds the code
        /// last written for that channel.
        /// </summary>
        Crestron.Logos.SplusObjects.InOutArray<Crestron.Logos.SplusObjects.AnalogOutput> INPUT_STATUS;
        
        SplusNVRAM _SplusNVRAM = null;
        
        /// <summary>
        /// Base join numbers: element i+1 of an array uses base plus i. The three digital bases are
        /// 8 apart, so their ranges of eight never overlap.
        /// </summary>
        const uint SIGNAL_PRESENCE__DigitalInput__ = 0;
        const uint LOAD_ALARM__DigitalInput__ = 8;
        const uint SIGNAL_CLIPPING__DigitalInput__ = 16;
        const uint INPUT_STATUS__AnalogSerialOutput__ = 0;
        
        /// <summary>
        /// Runs when a presence input goes high and may raise that channel's status to 2.
        /// </summary>
        private object SIGNAL_PRESENCE_OnPush_0(object __EventInfo__)
        
            { 
            Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
            try
            {
                Crestron.Logos.SplusObjects.SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
                ushort __argIndex__ = 0;
                __context__.SourceCodeLine = 19;
                // Yields the 1-based index of the input that fired. For example, presence input 3
                // (join 2) yields 3, so LOAD_ALARM[3] and SIGNAL_CLIPPING[3] are tested below.
                __argIndex__ = Crestron.Logos.SplusLibrary.Functions.GetLastModifiedArrayIndex( __SignalEventArg__ ) ; 
                __context__.SourceCodeLine = 21;
                // Writes 2 only when both alarm and clipping are low on this channel. Otherwise
                // the status keeps its current value, such as a 0 or 1 written by another handler.
                if ( Functions.TestForTrue  ( ( Functions.BoolToInt( (Functions.TestForTrue ( Functions.Not( LOAD_ALARM[ __argIndex__ ].Value ) ) && Functions.TestForTrue ( Functions.Not( SIGNAL_CLIPPING[ __argIndex__ ].Value ) )) ) )) ) 
                    {
                    __context__.SourceCodeLine = 23;
                    INPUT_STATUS [ __argIndex__].Value = (ushort) ( 2 ) ; 
                    }
                    
                
                
            }
            catch(System.Exception ObjectCatchHandlerException)
            {
                // Exceptions from the body go to ObjectCatchHandler, so the handler still reaches
                // the finally block and returns normally.
                ObjectCatchHandler(ObjectCatchHandlerException);
            }
            finally
            {
                // Runs whether or not the body threw, closing the execution begun by
                // SplusThreadStartCode.
                ObjectFinallyHandler(__SignalEventArg__);
            }
            return this;
            
        }
        
    /// <summary>
    /// Runs when a clipping input goes high. It writes 1 unless the channel's load alarm is high,
    /// so an alarm's 0 is not overwritten.
    /// </summary>
    private object SIGNAL_CLIPPING_OnPush_1(object __EventInfo__)
    
        { 
        Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
        try
        {
            Crestron.Logos.SplusObjects.SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            ushort __argIndex__ = 0;
            __context__.SourceCodeLine = 29;
            __argIndex__ = Crestron.Logos.SplusLibrary.Functions.GetLastModifiedArrayIndex( __SignalEventArg__ ) ; 
            __context__.SourceCodeLine = 31;
            if ( Functions.TestForTrue  ( ( Functions.Not( LOAD_ALARM[ __argIndex__ ].Value ) )  ) ) 
                {
                __context__.SourceCodeLine = 33;
                INPUT_STATUS [ __argIndex__].Value = (ushort) ( 1 ) ; 
                }
                
            
            
        }
        catch(System.Exception ObjectCatchHandlerException)
        {
            ObjectCatchHandler(ObjectCatchHandlerException);
        }
        finally
        {
            ObjectFinallyHandler(__SignalEventArg__);
        }
        return this;
        
    }
    
/// <summary>
/// Runs when a load alarm input goes high. It writes 0 without reading the other two inputs, so an
/// alarm overrides any existing code.
/// </summary>
private object LOAD_ALARM_OnPush_2(object __EventInfo__)

    { 
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        Crestron.Logos.SplusObjects.SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        ushort __argIndex__ = 0;
        __context__.SourceCodeLine = 42;
        __argIndex__ = Crestron.Logos.SplusLibrary.Functions.GetLastModifiedArrayIndex( __SignalEventArg__ ) ; 
        __context__.SourceCodeLine = 44;
        INPUT_STATUS [ __argIndex__].Value = (ushort) ( 0 ) ; 
        
        
    }
    catch(System.Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Runs when a clipping input goes low. It writes 2 if the channel's presence input is still high
/// and 5 otherwise. The load alarm input is not read here.
/// </summary>
private object SIGNAL_CLIPPING_OnRelease_3(object __EventInfo__)

    { 
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        Crestron.Logos.SplusObjects.SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        ushort __argIndex__ = 0;
        __context__.SourceCodeLine = 50;
        __argIndex__ = Crestron.Logos.SplusLibrary.Functions.GetLastModifiedArrayIndex( __SignalEventArg__ ) ; 
        __context__.SourceCodeLine = 52;
        if ( Functions.TestForTrue  ( ( SIGNAL_PRESENCE[ __argIndex__ ].Value)  ) ) 
            { 
            __context__.SourceCodeLine = 54;
            INPUT_STATUS [ __argIndex__].Value = (ushort) ( 2 ) ; 
            } 
            
        else 
            { 
            __context__.SourceCodeLine = 59;
            INPUT_STATUS [ __argIndex__].Value = (ushort) ( 5 ) ; 
            }
            
        
        
    }
    catch(System.Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Runs when a presence input goes low. It writes 5 without reading the alarm or clipping inputs of
/// the channel.
/// </summary>
private object SIGNAL_PRESENCE_OnRelease_4(object __EventInfo__)

    { 
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        Crestron.Logos.SplusObjects.SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        ushort __argIndex__ = 0;
        __context__.SourceCodeLine = 66;
        __argIndex__ = Crestron.Logos.SplusLibrary.Functions.GetLastModifiedArrayIndex( __SignalEventArg__ ) ; 
        __context__.SourceCodeLine = 68;
        INPUT_STATUS [ __argIndex__].Value = (ushort) ( 5 ) ; 
        
        
    }
    catch(System.Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Runs when a load alarm input goes low and rebuilds the code from the remaining inputs. Clipping
/// is checked first (1), then presence (2), and 5 is the fallback. For example, clipping low and
/// presence high gives 2.
/// </summary>
private object LOAD_ALARM_OnRelease_5(object __EventInfo__)

    { 
    Crestron.Logos.SplusObjects.SignalEventArgs __SignalEventArg__ = (Crestron.Logos.SplusObjects.SignalEventArgs)__EventInfo__;
    try
    {
        Crestron.Logos.SplusObjects.SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        ushort __argIndex__ = 0;
        __context__.SourceCodeLine = 74;
        __argIndex__ = Crestron.Logos.SplusLibrary.Functions.GetLastModifiedArrayIndex( __SignalEventArg__ ) ; 
        __context__.SourceCodeLine = 76;
        if ( Functions.TestForTrue  ( ( SIGNAL_CLIPPING[ __argIndex__ ].Value)  ) ) 
            { 
            __context__.SourceCodeLine = 78;
            INPUT_STATUS [ __argIndex__].Value = (ushort) ( 1 ) ; 
            } 
            
        else 
            {
            __context__.SourceCodeLine = 80;
            if ( Functions.TestForTrue  ( ( SIGNAL_PRESENCE[ __argIndex__ ].Value)  ) ) 
                { 
                __context__.SourceCodeLine = 82;
                INPUT_STATUS [ __argIndex__].Value = (ushort) ( 2 ) ; 
                } 
                
            else 
                { 
                __context__.SourceCodeLine = 88;
                INPUT_STATUS [ __argIndex__].Value = (ushort) ( 5 ) ; 
                }
                
            }
            
        
        
    }
    catch(System.Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler(__SignalEventArg__);
    }
    return this;
    
}

/// <summary>
/// Startup routine that gives every channel the status 5 before any input event has written to it.
/// </summary>
public override object FunctionMain (  object __obj__ ) 
    { 
    ushort CTER = 0;
    
    
    try
    {
        Crestron.Logos.SplusObjects.SplusExecutionContext __context__ = SplusFunctionMainStartCode();
        __context__.SourceCodeLine = 95;
        // Blocks until initialization is complete, so the outputs exist before the loop writes to
        // them.
        WaitForInitializationComplete ( ) ; 
        __context__.SourceCodeLine = 97;
        ushort __FN_FOREND_VAL__1 = (ushort)8;
        ushort __FN_FORSTEP_VAL__1 = (ushort)1;
        // The step is 1, which is positive, so the condition reduces to 1 <= CTER <= 8. The loop
        // runs eight times over the 1-based indices 1 to 8.
        for ( CTER  = 1; (__FN_FORSTEP_VAL__1 > 0)  ? ( (CTER  >= 1) && (CTER  <= __FN_FOREND_VAL__1) ) : ( (CTER  <= 1) && (CTER  >= __FN_FOREND_VAL__1) ) ; CTER  += (ushort)__FN_FORSTEP_VAL__1) 
            { 
            __context__.SourceCodeLine = 99;
            INPUT_STATUS [ CTER].Value = (ushort) ( 5 ) ; 
            __context__.SourceCodeLine = 97;
            } 
        
        
        
    }
    catch(System.Exception ObjectCatchHandlerException)
    {
        ObjectCatchHandler(ObjectCatchHandlerException);
    }
    finally
    {
        ObjectFinallyHandler();
        }
    return __obj__;
    }
    

/// <summary>
/// Creates every array element and registers it by join number, then attaches the handlers.
/// Handlers are added only after all elements exist, because each loop indexes elements created
/// earlier.
/// </summary>
public override void LogosSplusInitialize()
{
    _SplusNVRAM = new SplusNVRAM( this );
    
    SIGNAL_PRESENCE = new InOutArray<DigitalInput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        // Each input gets its own join, base plus i, and also the array's base. For example,
        // LOAD_ALARM[1] gets join 8 with base 8.
        SIGNAL_PRESENCE[i+1] = new Crestron.Logos.SplusObjects.DigitalInput( SIGNAL_PRESENCE__DigitalInput__ + i, SIGNAL_PRESENCE__DigitalInput__, this );
        // The list is keyed by join number, so joins must be unique across all three digital
        // arrays.
        m_DigitalInputList.Add( SIGNAL_PRESENCE__DigitalInput__ + i, SIGNAL_PRESENCE[i+1] );
    }
    
    LOAD_ALARM = new InOutArray<DigitalInput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        LOAD_ALARM[i+1] = new Crestron.Logos.SplusObjects.DigitalInput( LOAD_ALARM__DigitalInput__ + i, LOAD_ALARM__DigitalInput__, this );
        m_DigitalInputList.Add( LOAD_ALARM__DigitalInput__ + i, LOAD_ALARM[i+1] );
    }
    
    SIGNAL_CLIPPING = new InOutArray<DigitalInput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        SIGNAL_CLIPPING[i+1] = new Crestron.Logos.SplusObjects.DigitalInput( SIGNAL_CLIPPING__DigitalInput__ + i, SIGNAL_CLIPPING__DigitalInput__, this );
        m_DigitalInputList.Add( SIGNAL_CLIPPING__DigitalInput__ + i, SIGNAL_CLIPPING[i+1] );
    }
    
    INPUT_STATUS = new InOutArray<AnalogOutput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        // Output element i+1 gets analog join i. For example, INPUT_STATUS[8] is join 7.
        INPUT_STATUS[i+1] = new Crestron.Logos.SplusObjects.AnalogOutput( INPUT_STATUS__AnalogSerialOutput__ + i, this );
        m_AnalogOutputList.Add( INPUT_STATUS__AnalogSerialOutput__ + i, INPUT_STATUS[i+1] );
    }
    
    
    // All eight elements of an array share one handler method. That handler tells channels apart
    // only through the modified index it reads.
    for( uint i = 0; i < 8; i++ )
        SIGNAL_PRESENCE[i+1].OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( SIGNAL_PRESENCE_OnPush_0, false ) );
        
    for( uint i = 0; i < 8; i++ )
        SIGNAL_CLIPPING[i+1].OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( SIGNAL_CLIPPING_OnPush_1, false ) );
        
    for( uint i = 0; i < 8; i++ )
        LOAD_ALARM[i+1].OnDigitalPush.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( LOAD_ALARM_OnPush_2, false ) );
        
    for( uint i = 0; i < 8; i++ )
        SIGNAL_CLIPPING[i+1].OnDigitalRelease.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( SIGNAL_CLIPPING_OnRelease_3, false ) );
        
    for( uint i = 0; i < 8; i++ )
        SIGNAL_PRESENCE[i+1].OnDigitalRelease.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( SIGNAL_PRESENCE_OnRelease_4, false ) );
        
    for( uint i = 0; i < 8; i++ )
        LOAD_ALARM[i+1].OnDigitalRelease.Add( new Crestron.Logos.SplusObjects.InputChangeHandlerWrapper( LOAD_ALARM_OnRelease_5, false ) );
        
    
    // The NVRAM structure declares no members. It is populated and then assigned to the base NVRAM
    // property.
    _SplusNVRAM.PopulateCustomAttributeList( true );
    
    NVRAM = _SplusNVRAM;
    
}

public override void LogosSimplSharpInitialize()
{
    
    
}

/// <summary>
/// Passes the instance name, reference ID and string encoding straight to the base constructor.
/// </summary>
public UserModuleClass_GALDARIX ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}


/// <summary>
/// Returns 1 when obj is null and 0 otherwise, giving an integer result instead of a bool.
/// </summary>
public int IsNull (  object obj ) 
    {
    return (Functions.BoolToInt( obj == null )) ; 
    }
    
    [SplusStructAttribute(-1, true, false)]
    public class SplusNVRAM : SplusStructureBase
    {
    
        public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
        
    }
    
    
    /// <summary>
    /// Event wrapper whose Reset, Set and Wait return 1 for true and 0 for false instead of a bool.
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
    /// Mutex wrapper that reports WaitForMutex as 1 or 0 instead of a bool.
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
