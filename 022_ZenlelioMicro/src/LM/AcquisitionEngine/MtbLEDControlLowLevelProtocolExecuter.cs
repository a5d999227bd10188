/*
 * Drives the LED control during an experiment and, in fast acquisition, runs it from a hardware
 * trigger ring buffer fed through a fixed trigger port. During setup, CreateTasks stores every
 * parameter group with its experiment state and builds a task list from the Colibri.xml template
 * only when the experiment state changes. Start then fills the ring buffer with all stored groups
 * at once. A pause records the buffer pointer and stops buffer mode, and a resume refills the
 * buffer from the same stored list and restores the pointer. Stop ends buffer mode, and other
 * trigger modes defer to the base class throughout.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolExecuter( typeof( MtbLEDControl ) )]
    public class MtbLEDControlLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        #region Fields

        private static readonly ILog2 log = Log4NetWrapper.GetLogger( typeof( MtbLEDControlLowLevelProtocolExecuter ) );
        /// <summary>
        /// Trigger input name that is substituted into the template and used to reset the trigger
        /// buffer on construction.
        /// </summary>
        private const string TriggerPortName = "DG4 Strobe Colibri Increment";
        /// <summary>
        /// Experiment state of the last command that produced a task list. It is cleared at each
        /// new setup, so the first command of a setup always builds one.
        /// </summary>
        private ExperimentStateData lowLevelLastExperimentStateData = null;
        // ringBufferPositionBeforePaused is initialised by max value.
        // Because clipping ringBufferPosition will not work.
        private byte ringBufferPositionBeforePaused = byte.MaxValue ;
        #endregion

        #region Constructor

        public MtbLEDControlLowLevelProtocolExecuter( IHardwareComponent component )
            : base( component )
        {
            // The template is loaded once per executer. If it is null, fast-acquisition commands
            // still store their parameters but yield no task list.
            this.ProtocolTemplate = LowLevelProtocolExecuterBase.GetTemplateFromFile( "Colibri.xml", this.Component );

            MtbLEDControl.ResetTriggerBuffer( TriggerPortName );
        }

        #endregion

        #region Properties

        protected TemplateProvider ProtocolTemplate { get; private set; }

        private MtbLEDControl MtbLEDControl
        {
            get { return Component as MtbLEDControl; }
        }
        #endregion
        
        #region IHardwareComponentExecuter member
        
        public override void BeginSetup( ExperimentTriggerMode triggerMode )
        {
            log.DebugFormat( this.ToString() + "BeginSetup( triggerMode:{0} )", triggerMode );
            
            // A repeated BeginSetup returns early, so it does not clear the last experiment state
            // of a setup already under way.
            if ( this.CurrentState == ExecuterState.BeginSetup )
            {
                return;
            }

            base.BeginSetup( triggerMode );
            this.lowLevelLastExperimentStateData = null;
        }
        
        public override Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolTaskList CreateTasks( HighLevelProtocolCommandBase command, params object[] data )
        {
            if ( !this.IsStateOkForCreateTask )
            {
                log.Error( this.ToString() + "CreateTasks(): Component must not be called if currentState == " + this.CurrentState );
                throw new NotSupportedException();
            }

            Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolTaskList taskList = null;

            ParameterCollection parameters = null;

            // Pause, resume and interaction-marker commands go to the base class in every trigger
            // mode and never reach the parameter store.
            if ( command is HighLevelProtocolPauseRingbufferMode || command is HighLevelProtocolResumeRingbufferMode || command is HighLevelProtocolInteractionMarker)
            {
                return base.CreateTasks( command, data );
            }

            if ( command is HighLevelProtocolApplyParameters )
            {
                parameters = ( command as HighLevelProtocolApplyParameters ).Parameters;
            }

            // Only HighLevelProtocolApplyParameters carries parameters. Any other command, or one
            // whose parameters are null, yields no tasks.
            if ( parameters == null )
            {
                return null;
            }

            if ( command.ExperimentState == null )
            {
                return null;
            }

            if ( this.TriggerMode == ExperimentTriggerMode.FastAcquisition )
            {
                // While the ring buffer is paused, no parameters are stored. The list refilled on
                // resume is therefore the one the saved pointer referred to.
                if ( this.SetupIsInRingBufferPauseMode )
                {
                    return base.CreateTasks( command, data );
                }
                
                // Save parameters
                this.Parameters.Add( new LowLevelProtocolParameterEntry( new ParameterCollectionGroup( parameters ), command.ExperimentState ) );

                // Parameters are stored for every command, duplicates included. A command whose
                // experiment state equals the last one returns null here, so the hardware gets one
                // task list per state change while the ring buffer still gets one entry per
                // command.
                if ( this.lowLevelLastExperimentStateData != null && this.lowLevelLastExperimentStateData.IsCurrentEqual( command.ExperimentState ) == true )
                {
                    return taskList;
                }
                this.lowLevelLastExperimentStateData = command.ExperimentState;
                
                if ( this.ProtocolTemplate != null )
                {
                    // Yields the enum type name and value, for example
                    // ExperimentTriggerMode.FastAcquisition. The template of that name has its
                    // ComponentId and Colibri.TriggerIn tokens replaced before the XML is parsed
                    // into tasks. If the template is not found, null is returned.
                    string templateName = TriggerMode.GetType().Name + "." + TriggerMode.ToString();

                    List<Tuple<string, string>> tokenList = new List<Tuple<string, string>>();
                    string tokenString = string.Empty;

                    tokenList.Add( new Tuple<string, string>( "ComponentId", Component.ComponentId ) );
                    tokenList.Add( new Tuple<string, string>( "Colibri.TriggerIn", TriggerPortName ) );

                    // Note that fast acquisition per definition does not support camera switching
                    if ( this.ProtocolTemplate.GetTemplate( templateName, tokenList, out tokenString ) == true )
                    {
                        taskList = new Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol.LowLevelProtocolTaskList();
                        taskList.LoadFromXmlString( tokenString );
                    }
                }
            }
            else
            {
                return base.CreateTasks( command, data );
            }

            return taskList;
        }

        public override bool EndSetup()
        {
            log.DebugFormat( this.ToString() + "EndSetup()" );

            if ( this.CurrentState == ExecuterState.SetupDone )
            {
                return true;
            }
            return base.EndSetup();
        }

        public override bool Start( out string description )
        {
            log.DebugFormat( this.ToString() + "Start()" );

            description = string.Empty;
            if ( this.CurrentState == ExecuterState.Started )
            {
                // A second Start reports success only if no error or fatal error has been
                // recorded, so an earlier failure stays visible to later callers.
                if ( this.Information.Level == UserInformationType.Error || this.Information.Level == UserInformationType.FatalError )
                {
                    return false;
                }
                
                return true;
            }
            
            if ( base.Start( out description ) == false )
            {
                this.Information.AddInformation( UserInformationType.FatalError, description );

                return false;
            }

            // The ring buffer is filled with all parameter groups stored during setup. A failure
            // is recorded as fatal and fails the start.
            if ( this.TriggerMode == ExperimentTriggerMode.FastAcquisition && this.MtbLEDControl.StartTriggerBufferMode( this.Parameters.GetParameterCollectionGroupList() ) == false )
            {
                description = "Problem with filling the ring buffer.";
                this.Information.AddInformation( UserInformationType.FatalError, description );
                return false;
            }
            
            return true;
        }

        public override bool ExecuteFastMessage( string dataKey, string data )
        {
            return base.ExecuteFastMessage( dataKey, data );
        }

        public override bool Stop()
        {
            log.DebugFormat( this.ToString() + "Stop()" );

            if ( this.CurrentState == ExecuterState.Stopped )
            {
                return true;
            }

            // Buffer mode runs only in fast acquisition, so only then is it stopped before the
            // base class stops.
            if ( this.TriggerMode == ExperimentTriggerMode.FastAcquisition )
            {
                this.MtbLEDControl.StopTriggerBufferMode();
            }

            return base.Stop();
        }

        public override bool PauseRingbufferMode( ExperimentStateData experimentState )
        {
            if ( log.IsDebugEnabled == true )
            {
                log.Debug( this.ToString() + "PauseRingbufferMode()" );
            }
            
            base.PauseRingbufferMode( experimentState );

            this.ringBufferPositionBeforePaused = this.MtbLEDControl.GetTriggerBufferPointer();

            if ( this.TriggerMode == ExperimentTriggerMode.FastAcquisition )
            {
                this.MtbLEDControl.StopTriggerBufferMode();
            }

            return true;
        }
        
        public override bool ResumeRingbufferMode( ExperimentStateData experimentState )
        {
            if ( log.IsDebugEnabled == true )
            {
                log.Debug( this.ToString() + "ResumeRingbufferMode()" );
            }

            // The buffer is refilled first and the pointer set after it. If filling fails, the
            // pointer is not restored and the base resume is skipped.
            if ( this.TriggerMode == ExperimentTriggerMode.FastAcquisition && this.MtbLEDControl.StartTriggerBufferMode( this.Parameters.GetParameterCollectionGroupList() ) == false )
            {
                log.Error( "ResumeRingbufferMode(): Problem with filling the ring buffer." );
                return false;
            }

            this.MtbLEDControl.SetTriggerBufferPointer( this.ringBufferPositionBeforePaused );

            base.ResumeRingbufferMode( experimentState );
            
            return true;
        }

        #endregion
    }
}
