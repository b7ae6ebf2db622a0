/*
 * Drives an 8-by-8 grid of digital outputs that join speakers to primary groups. The grid is
 * recomputed from eight primary-group inputs each time the UPDATE input is pushed. UPDATE_OnPush_0
 * calls UPDATESPEAKERGROUPS, which walks the groups in order and sets each output through
 * JOINSPEAKER or DISCONNECTSPEAKER. Those two pick the speaker's output array by number and write
 * 1 or 0 at the group's index. LogosSplusInitialize must run first, because it builds every signal
 * array and attaches the handlers. The group inputs' own handlers do no work, so a change to a
 * group input shows on the outputs only after the next UPDATE push.
 */
using System;
using Crestron.SimplSharp;
using Crestron.Logos.SplusLibrary;
using Crestron.Logos.SplusObjects;

namespace UserModule_VELSAZA
{
    /// <summary>
    /// Holds one UPDATE input, eight primary-group inputs and eight output arrays. There is one
    /// output array per speaker, and each is indexed 1 to 8 by group.
    /// </summary>
    public class UserModuleClass_VELSAZA : SplusObject
    {
        static CCriticalSection g_criticalSection = new CCriticalSection();

        /// <summary>
        /// Clears speaker SPEAKER's output for group PRIMARY: SPEAKER picks the array and PRIMARY
        /// the index within it. For example, (3, 2) sets SPEAKERJOIN_3[2] to 0. A SPEAKER outside 1
        /// to 8 matches no branch and writes nothing.
        /// </summary>
        private void DISCONNECTSPEAKER ( SplusExecutionContext __context__, ushort SPEAKER, ushort PRIMARY )
        {
        __context__.SourceCodeLine = 96;
        if ( Functions.TestForTrue ( SPEAKER == 1 ) )
        {
            __context__.SourceCodeLine = 100;
            SPEAKERJOIN_1[PRIMARY].Value = 0;
        }
        else
        {
            if ( Functions.TestForTrue ( SPEAKER == 2 ) )
            {
                __context__.SourceCodeLine = 104;
                SPEAKERJOIN_2[PRIMARY].Value = 0;
            }
            else
            {
                if ( Functions.TestForTrue ( SPEAKER == 3 ) )
                {
                    __context__.SourceCodeLine = 108;
                    SPEAKERJOIN_3[PRIMARY].Value = 0;
                }
                else
                {
                    if ( Functions.TestForTrue ( SPEAKER == 4 ) )
                    {
                        __context__.SourceCodeLine = 113;
                        SPEAKERJOIN_4[PRIMARY].Value = 0;
                    }
                    else
                    {
                        if ( Functions.TestForTrue ( SPEAKER == 5 ) )
                        {
                            __context__.SourceCodeLine = 117;
                            SPEAKERJOIN_5[PRIMARY].Value = 0;
                        }
                        else
                        {
                            if ( Functions.TestForTrue ( SPEAKER == 6 ) )
                            {
                                __context__.SourceCodeLine = 121;
                                SPEAKERJOIN_6[PRIMARY].Value = 0;
                            }
                            else
                            {
                                if ( Functions.TestForTrue ( SPEAKER == 7 ) )
                                {
                                    __context__.SourceCodeLine = 125;
                                    SPEAKERJOIN_7[PRIMARY].Value = 0;
                                }
                                else
                                {
                                    if ( Functions.TestForTrue ( SPEAKER == 8 ) )
                                    {
                                        __context__.SourceCodeLine = 129;
                                        SPEAKERJOIN_8[PRIMARY].Value = 0;
                                    }

                                }

                            }

                        }

                    }

                }

            }

        }
        }

        /// <summary>
        /// Mirrors DISCONNECTSPEAKER but writes 1 instead of 0. It uses the same speaker-to-array
        /// mapping and also writes nothing for speakers outside 1 to 8.
        /// </summary>
        private void JOINSPEAKER ( SplusExecutionContext __context__, ushort SPEAKER, ushort PRIMARY )
        {
        __context__.SourceCodeLine = 140;
        if ( Functions.TestForTrue ( SPEAKER == 1 ) )
        {
            __context__.SourceCodeLine = 144;
            SPEAKERJOIN_1[PRIMARY].Value = 1;
        }
        else
        {
            if ( Functions.TestForTrue ( SPEAKER == 2 ) )
            {
                __context__.SourceCodeLine = 148;
                SPEAKERJOIN_2[PRIMARY].Value = 1;
            }
            else
            {
                if ( Functions.TestForTrue ( SPEAKER == 3 ) )
                {
                    __context__.SourceCodeLine = 152;
                    SPEAKERJOIN_3[PRIMARY].Value = 1;
                }
                else
                {
                    if ( Functions.TestForTrue ( SPEAKER == 4 ) )
                    {
                        __context__.SourceCodeLine = 157;
                        SPEAKERJOIN_4[PRIMARY].Value = 1;
                    }
                    else
                    {
                        if ( Functions.TestForTrue ( SPEAKER == 5 ) )
                        {
                            __context__.SourceCodeLine = 161;
                            SPEAKERJOIN_5[PRIMARY].Value = 1;
                        }
                        else
                        {
                            if ( Functions.TestForTrue ( SPEAKER == 6 ) )
                            {
                                __context__.SourceCodeLine = 165;
                                SPEAKERJOIN_6[PRIMARY].Value = 1;
                            }
                            else
                            {
                                if ( Functions.TestForTrue ( SPEAKER == 7 ) )
                                {
                                    __context__.SourceCodeLine = 169;
                                    SPEAKERJOIN_7[PRIMARY].Value = 1;
                                }
                                else
                                {
                                    if ( Functions.TestForTrue ( SPEAKER == 8 ) )
                                    {
                                        __context__.SourceCodeLine = 173;
                                        SPEAKERJOIN_8[PRIMARY].Value = 1;
                                    }

                                }

                            }

                        }

                    }

                }

            }

        }
        }

        void UPDATESPEAKERGROUPS ( SplusExecutionContext __context__ ) 
            { 
            ushort I = 0;
            ushort J = 0;
            // Latches to 1 once a later primary is met while scanning group I, after which every
            // further speaker is cut from group I. It is reset to 0 for each active group.
            ushort DECOUPLEPLAYBACK = 0;
            
            
            __context__.SourceCodeLine = 185;
            ushort __FN_FORSTART_VAL__1 = (ushort) ( 1 ) ;
            ushort __FN_FOREND_VAL__1 = (ushort)( 8 ) ;
            int __FN_FORSTEP_VAL__1 = (int)( 1 ) ;
            for ( I  = __FN_FORSTART_VAL__1; (__FN_FORSTEP_VAL__1 > 0)  ? ( (I >= __FN_FORSTART_VAL__1) && (I <= __FN_FOREND_VAL__1) ) : ( (I <= __FN_FORSTART_VAL__1) && (I >= __FN_FOREND_VAL__1) ) ; I  += (ushort)__FN_FORSTEP_VAL__1) 
                { 
                __context__.SourceCodeLine = 188;
                if ( Functions.TestForTrue  ( Functions.BoolToInt ( SPEAKERPRIMARYGROUPS[ I ] .Value == 1)  )) 
                    { 
                    
                    __context__.SourceCodeLine = 191;
                    JOINSPEAKER (  __context__ , (ushort)( I ), (ushort)( I )) ; 
                    __context__.SourceCodeLine = 193;
                    DECOUPLEPLAYBACK = (ushort)( 0 ) ; 
                    
                    __context__.SourceCodeLine = 195;
                    ushort __FN_FORSTART_VAL__2 = (ushort) ( ( I + 1 ) ) ;
                    ushort __FN_FOREND_VAL__2 = (ushort)( 8 ) ;
                    int __FN_FORSTEP_VAL__2 = (int)( 1 ) ;
                    for ( J  = __FN_FORSTART_VAL__2; (__FN_FORSTEP_VAL__2 > 0)  ? ( (J >= __FN_FORSTART_VAL__2) && (J <= __FN_FOREND_VAL__2) ) : ( (J <= __FN_FORSTART_VAL__2) && (J >= __FN_FOREND_VAL__2) ) ; J  += (ushort)__FN_FORSTEP_VAL__2) 
                        { 
                        __context__.SourceCodeLine = 199;
                        // True when J is itself a primary, which ends group I's run, or when the
                        // run has already ended on an earlier J.
                        if ( Functions.TestForTrue  ( Functions.BoolToInt ( Functions.TestForTrue ( Functions.BoolToInt (SPEAKERPRIMARYGROUPS[ J ] .Value == 1)) || Functions.TestForTrue ( Functions.BoolToInt (DECOUPLEPLAYBACK == 1)) ))  ) 
                            { 
                            __context__.SourceCodeLine = 212;
                            DISCONNECTSPEAKER (  __context__ , (ushort)( J ), (ushort)( I )) ; 
                            __context__.SourceCodeLine = 214;
                            DECOUPLEPLAYBACK = (ushort)( 1 ) ; 
                            }
                        
                        else 
                            { 
                            __context__.SourceCodeLine = 220;
                            JOINSPEAKER (  __context__ , (ushort)( J ), (ushort)( I )) ; 
                            } 
                        
                        }
                    
                    }
                    
                
                else 
                    {
                    __context__.SourceCodeLine = 230;
                    ushort __FN_FORSTART_VAL__3 = (ushort) ( I ) ;
                    ushort __FN_FOREND_VAL__3 = (ushort)( 8 ) ;
                    int __FN_FORSTEP_VAL__3 = (int)( 1 ) ;
                    for ( J  = __FN_FORSTART_VAL__3; (__FN_FORSTEP_VAL__3 > 0)  ? ( (J >= __FN_FORSTART_VAL__3) && (J <= __FN_FOREND_VAL__3) ) : ( (J <= __FN_FORSTART_VAL__3) && (J >= __FN_FOREND_VAL__3) ) ; J  += (ushort)__FN_FORSTEP_VAL__3) 
                        { 
                        DISCONNECTSPEAKER (  __context__ , (ushort)( J ), (ushort)( I )) ; 
                        }
                    }
                
                }
            
            
            }
            
        /// <summary>
        /// Runs the full recomputation on each UPDATE push. Any exception goes to
        /// ObjectCatchHandler, and ObjectFinallyHandler runs whether or not one was thrown.
        /// </summary>
        object UPDATE_OnPush_0 ( Object __EventInfo__ )
        
            { 
            SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
            try
            {
                SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
                
                __context__.SourceCodeLine = 242;
                UPDATESPEAKERGROUPS (  __context__  ) ; 
                
                
            }
            catch(Exception e) { ObjectCatchHandler(e); }
            finally { ObjectFinallyHandler( __SignalEventArg__ ); }
            return this;
            
        }
        
    /// <summary>
    /// Starts the execution context for a group-input push and does nothing else, so pushing a
    /// group input changes no output by itself.
    /// </summary>
    object SPEAKERPRIMARYGROUPS_OnPush_1 ( Object __EventInfo__ )
    
        { 
        SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
        try
        {
            SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
            
            
            
        }
        catch(Exception e) { ObjectCatchHandler(e); }
        finally { ObjectFinallyHandler( __SignalEventArg__ ); }
        return this;
        
    }
    
/// <summary>
/// Like the push handler, a group-input release only starts the execution context and leaves all
/// outputs as they are.
/// </summary>
object SPEAKERPRIMARYGROUPS_OnRelease_2 ( Object __EventInfo__ )

    { 
    SignalEventArgs __SignalEventArg__ = (SignalEventArgs)__EventInfo__;
    try
    {
        SplusExecutionContext __context__ = SplusThreadStartCode(__SignalEventArg__);
        
        
        
    }
    catch(Exception e) { ObjectCatchHandler(e); }
    finally { ObjectFinallyHandler( __SignalEventArg__ ); }
    return this;
    
}

/// <summary>
/// Builds every signal before attaching any handler, since the handler loops index into
/// SPEAKERPRIMARYGROUPS entries created here.
/// </summary>
public override void LogosSplusInitialize()
{
    _SplusNVRAM = new SplusNVRAM( this );
    
    UPDATE = new DigitalInput( UPDATE__DigitalInput__, this );
    m_DigitalInputList.Add( UPDATE__DigitalInput__, UPDATE );
    
    SPEAKERPRIMARYGROUPS = new InOutArray<DigitalInput>( 8, this );
    // The arrays are 1-based, so loop counter i fills slot i+1 and registers it under offset 1 +
    // i. This gives the group inputs offsets 1 to 8, after UPDATE's 0.
    for( uint i = 0; i < 8; i++ )
    {
        SPEAKERPRIMARYGROUPS[i+1] = new DigitalInput( SPEAKERPRIMARYGROUPS__DigitalInput__ + i, SPEAKERPRIMARYGROUPS__DigitalInput__, this );
        m_DigitalInputList.Add( SPEAKERPRIMARYGROUPS__DigitalInput__ + i, SPEAKERPRIMARYGROUPS[i+1] );
    }
    
    // Each speaker's outputs take eight consecutive offsets from its constant. For example,
    // SPEAKERJOIN_3[2] is registered at 16 + 1 = 17.
    SPEAKERJOIN_1 = new InOutArray<DigitalOutput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        SPEAKERJOIN_1[i+1] = new DigitalOutput( SPEAKERJOIN_1__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( SPEAKERJOIN_1__DigitalOutput__ + i, SPEAKERJOIN_1[i+1] );
    }
    
    SPEAKERJOIN_2 = new InOutArray<DigitalOutput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        SPEAKERJOIN_2[i+1] = new DigitalOutput( SPEAKERJOIN_2__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( SPEAKERJOIN_2__DigitalOutput__ + i, SPEAKERJOIN_2[i+1] );
    }
    
    SPEAKERJOIN_3 = new InOutArray<DigitalOutput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        SPEAKERJOIN_3[i+1] = new DigitalOutput( SPEAKERJOIN_3__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( SPEAKERJOIN_3__DigitalOutput__ + i, SPEAKERJOIN_3[i+1] );
    }
    
    SPEAKERJOIN_4 = new InOutArray<DigitalOutput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        SPEAKERJOIN_4[i+1] = new DigitalOutput( SPEAKERJOIN_4__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( SPEAKERJOIN_4__DigitalOutput__ + i, SPEAKERJOIN_4[i+1] );
    }
    
    SPEAKERJOIN_5 = new InOutArray<DigitalOutput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        SPEAKERJOIN_5[i+1] = new DigitalOutput( SPEAKERJOIN_5__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( SPEAKERJOIN_5__DigitalOutput__ + i, SPEAKERJOIN_5[i+1] );
    }
    
    SPEAKERJOIN_6 = new InOutArray<DigitalOutput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        SPEAKERJOIN_6[i+1] = new DigitalOutput( SPEAKERJOIN_6__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( SPEAKERJOIN_6__DigitalOutput__ + i, SPEAKERJOIN_6[i+1] );
    }
    
    SPEAKERJOIN_7 = new InOutArray<DigitalOutput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        SPEAKERJOIN_7[i+1] = new DigitalOutput( SPEAKERJOIN_7__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( SPEAKERJOIN_7__DigitalOutput__ + i, SPEAKERJOIN_7[i+1] );
    }
    
    SPEAKERJOIN_8 = new InOutArray<DigitalOutput>( 8, this );
    for( uint i = 0; i < 8; i++ )
    {
        SPEAKERJOIN_8[i+1] = new DigitalOutput( SPEAKERJOIN_8__DigitalOutput__ + i, this );
        m_DigitalOutputList.Add( SPEAKERJOIN_8__DigitalOutput__ + i, SPEAKERJOIN_8[i+1] );
    }
    
    
    // All eight group inputs share a single push handler and a single release handler; only UPDATE
    // has one that does work.
    UPDATE.OnDigitalPush.Add( new InputChangeHandlerWrapper( UPDATE_OnPush_0, false ) );
    for( uint i = 0; i < 8; i++ )
        SPEAKERPRIMARYGROUPS[i+1].OnDigitalPush.Add( new InputChangeHandlerWrapper( SPEAKERPRIMARYGROUPS_OnPush_1, false ) );
        
    for( uint i = 0; i < 8; i++ )
        SPEAKERPRIMARYGROUPS[i+1].OnDigitalRelease.Add( new InputChangeHandlerWrapper( SPEAKERPRIMARYGROUPS_OnRelease_2, false ) );
        
    
    _SplusNVRAM.PopulateCustomAttributeList( true );
    
    NVRAM = _SplusNVRAM;
    
}

public override void LogosSimplSharpInitialize()
{
    
    
}

/// <summary>
/// Passes the instance name, reference ID and string encoding unchanged to the base constructor.
/// </summary>
public UserModuleClass_VELSAZA ( string InstanceName, string ReferenceID, Crestron.Logos.SplusObjects.CrestronStringEncoding nEncodingType ) : base( InstanceName, ReferenceID, nEncodingType ) {}




/// <summary>
/// Returns 1 for null and 0 otherwise, giving an integer rather than a bool.
/// </summary>
public int IsNull( object obj ){ return (obj == null) ? 1 : 0; }




/// <summary>
/// UPDATE takes input offset 0, and the group inputs take offsets 1 to 8, counted from 1.
/// </summary>
const uint UPDATE__DigitalInput__ = 0;
const uint SPEAKERPRIMARYGROUPS__DigitalInput__ = 1;
/// <summary>
/// Output offsets step by 8, so speaker k's outputs occupy (k-1)*8 to (k-1)*8+7. Across all eight
/// speakers this covers offsets 0 to 63.
/// </summary>
const uint SPEAKERJOIN_1__DigitalOutput__ = 0;
const uint SPEAKERJOIN_2__DigitalOutput__ = 8;
const uint SPEAKERJOIN_3__DigitalOutput__ = 16;
const uint SPEAKERJOIN_4__DigitalOutput__ = 24;
const uint SPEAKERJOIN_5__DigitalOutput__ = 32;
const uint SPEAKERJOIN_6__DigitalOutput__ = 40;
const uint SPEAKERJOIN_7__DigitalOutput__ = 48;
const uint SPEAKERJOIN_8__DigitalOutput__ = 56;

[SplusStructAttribute(-1, true, false)]
public class SplusNVRAM : SplusStructureBase
{

    public SplusNVRAM( SplusObject __caller__ ) : base( __caller__ ) {}
    
}

/// <summary>
/// Assigned in LogosSplusInitialize and then also exposed through NVRAM.
/// </summary>
SplusNVRAM _SplusNVRAM = null;

DigitalInput UPDATE;
InOutArray<DigitalInput> SPEAKERPRIMARYGROUPS;
InOutArray<DigitalOutput> SPEAKERJOIN_1;
InOutArray<DigitalOutput> SPEAKERJOIN_2;
InOutArray<DigitalOutput> SPEAKERJOIN_3;
InOutArray<DigitalOutput> SPEAKERJOIN_4;
InOutArray<DigitalOutput> SPEAKERJOIN_5;
InOutArray<DigitalOutput> SPEAKERJOIN_6;
InOutArray<DigitalOutput> SPEAKERJOIN_7;
InOutArray<DigitalOutput> SPEAKERJOIN_8;
/// <summary>
/// Wraps CEvent so that Reset, Set and Wait report their bool result as 1 or 0.
/// </summary>
public class __CEvent__ : CEvent
{
    /// <summary>
    /// Method To Set Custom Event Handler.
    /// Use += operator to add a custom handler, -= to remove
    /// Example :
    /// someEventObject.OnEvent += new EventHandler(someEventObject_OnEvent);
    /// </summary>
    public __CEvent__() {}
    
    /// <summary>
    /// Method To release resources used by Custom Event
    /// </summary>
    public void Close()
    {
        base.Close();
    }
    /// <summary>
    /// Method To Reset Manual Event to Unsignaled State
    /// </summary>
    public int Reset()
    {
        return base.Reset() ? 1 : 0;
    }
    
    /// <summary>
    /// Method To Set Manual Event to Signaled State
    /// One or more waiting threads can proceed
    /// </summary>
    public int Set()
    {
        return base.Set() ? 1 : 0;
    }
    
    /// <summary>
    /// Method to block any calling thread until this event is Set()
    /// </summary>
    public int Wait(int timeOutInMs)
    {
        // Yields 1 when base.Wait returns true for the given timeout in milliseconds, and 0
        // otherwise.
        return base.Wait(timeOutInMs) ? 1 : 0;
    }
    
}

/// <summary>
/// Wraps CMutex so that WaitForMutex reports its bool result as 1 or 0; Close and ReleaseMutex pass
/// straight to the base.
/// </summary>
public class __CMutex__ : CMutex
{
    /// <summary>
    /// Creates a mutex object.
    /// </summary>
    public __CMutex__() {}
    
    /// <summary>
    /// Method To release resources used by the mutex
    /// </summary>
    public void Close()
    {
        base.Close();
    }
    /// <summary>
    /// Releases a Mutex object once.
    /// </summary>
    public void ReleaseMutex()
    {
        base.ReleaseMutex();
    }
    
    /// <summary>
    /// Blocks the current thread until the current WaitHandle receives a signal.
    /// </summary>
    public int WaitForMutex()
    {
        return base.WaitForMutex() ? 1 : 0;
    }
    
}

}
}
