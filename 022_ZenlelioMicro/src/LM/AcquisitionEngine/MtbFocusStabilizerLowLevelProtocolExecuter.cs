/*
 * Handles focus-stabilization messages that arrive on the fast connection while an experiment
 * runs. ExecuteFastMessage flushes any unsent state through the context's controller, then
 * dispatches on the data key. Initializing or running the stabilizer is timed and written as a
 * focus action event, with the focus position read before and after. Starting or stopping periodic
 * stabilization only forwards the call. Each handled key is answered by sending the same key back
 * with empty data, and other keys go to the base class.
 */
using System;
using System.Diagnostics;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolExecuter( typeof( MtbFocusStabilizer ) )]
    public class MtbFocusStabilizerLowLevelProtocolExecuter : LowLevelProtocolExecuterBase
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger( typeof( MtbFocusStabilizerLowLevelProtocolExecuter ) );
        private static readonly ILog2 userLog = ServiceLog4NetWrapper.GetLogger( typeof( MtbFocusStabilizerLowLevelProtocolExecuter ) );

        private readonly MtbFocusStabilizer focusStabilizer;

		/// <summary>
		/// Focus axis looked up once in the constructor and used only to restore the reference
		/// position after a failed stabilization. It is null when no component with that id exists
		/// or it is not an MtbFocus, and then that restore is skipped.
		/// </summary>
		private MtbAxis focus;

        public MtbFocusStabilizerLowLevelProtocolExecuter( MtbFocusStabilizer focusStabilizer )
            : base( focusStabilizer )
        {
            this.focusStabilizer = focusStabilizer;
			this.focus = HardwareManager.Instance.HardwareComponentById( "MTBFocus" ) as MtbFocus;
        }

        #region IHardwareComponentExecuter3 member

        public override bool ExecuteFastMessage( string dataKey, string data )
        {
            // When the executer state does not allow fast messages, false is returned before any
            // hardware is touched and no reply is sent.
            if (!this.IsStateOfForFastMessage)
            {
                log.Error( this.ToString() + "ExecuteFastMessage(): Component must not be called if currentState == " + this.CurrentState );
                return false;
            }

            this.Context.Controller.SendAnyUnsentState(this.Context);

            if (dataKey == "InitDefiniteFocus")
            {
                // The event records the UTC start time and the elapsed seconds of the stabilizer
                // call alone; the position reads before and after lie outside the stopwatch.
                DateTime time = DateTime.UtcNow;
                double posPre = ( HardwareManager.Instance.HardwareComponentById( "MTBFocus" ) as MtbFocus ).GetPosition();

                Stopwatch watch = Stopwatch.StartNew();
                var success = this.focusStabilizer.InitializeOnCurrentFocusPosition();
                watch.Stop();

                FocusActionEventMetadata.FocusActionResult result = success ? FocusActionEventMetadata.FocusActionResult.Success : FocusActionEventMetadata.FocusActionResult.Failure;

                double posPost = ( HardwareManager.Instance.HardwareComponentById( "MTBFocus" ) as MtbFocus ).GetPosition();
                this.Context.Get<FocusHelper>().WriteFocusActionEvent( FocusActionEventMetadata.FocusActionType.DefiniteFocusInitialize, result, posPre, posPost, null /* no deviation */, watch.Elapsed.TotalSeconds, time, null, true );

                // A failed initialization is only logged. The reply below is still sent, so the
                // sender learns that the call completed, not that it succeeded.
                if (!success)
                {
                    log.Warn( "ExecuteFastMessage(): Initializing the definite focus on the current position failed." );
                }

                LowLevelProtocolClient.Instance.SendDataToFastConnection( this.Component.ComponentId, dataKey, string.Empty );
            }
            else if (dataKey == "RunDefiniteFocus")
            {
                DateTime time = DateTime.UtcNow;
                double posPre = ( HardwareManager.Instance.HardwareComponentById( "MTBFocus" ) as MtbFocus ).GetPosition();

                Stopwatch watch = Stopwatch.StartNew();
                var success = this.focusStabilizer.StabilizeNow();
                watch.Stop();

                FocusActionEventMetadata.FocusActionResult result = success ? FocusActionEventMetadata.FocusActionResult.Success : FocusActionEventMetadata.FocusActionResult.Failure;

                double posPost = ( HardwareManager.Instance.HardwareComponentById( "MTBFocus" ) as MtbFocus ).GetPosition();
                // A stabilization run reports the stabilizer's current deviation in micrometres,
                // whereas the initialization event passes no deviation.
                var deviation = this.focusStabilizer.Component.GetDeviation( "µm" );
                this.Context.Get<FocusHelper>().WriteFocusActionEvent( FocusActionEventMetadata.FocusActionType.DefiniteFocusStabilize, result, posPre, posPost, deviation, watch.Elapsed.TotalSeconds, time, null, true );

                // On failure with the axis in reference mode, the axis is moved back to its stored
                // reference position. Reference mode is switched off only for the move and
                // switched back on afterward, so the axis ends in reference mode as it started.
                // For example, a reference position of 1234.5678 appears as 1234.568 in the
                // warning through the F3 format.
                if ( !success && this.focus != null && this.focus.IsReferenceMode == true )
                {
                    string message = string.Format( "The focus stabilizing failed. Leaving current reference position of the focus axis device {0:F3}", this.focus.ReferencePosition );
                    log.WarnFormat( "ExecuteFastMessage(): {0}", message );
                    userLog.Warn( message );

                    this.focus.IsReferenceMode = false;
                    this.focus.SetPosition( this.focus.ReferencePosition );
                    this.focus.IsReferenceMode = true;
                }

                LowLevelProtocolClient.Instance.SendDataToFastConnection( this.Component.ComponentId, dataKey, string.Empty );
            }
            else if (dataKey == "StartPeriodicStabilizationDefiniteFocus")
            {
                this.focusStabilizer.StartPeriodicStabilization();
                LowLevelProtocolClient.Instance.SendDataToFastConnection( this.Component.ComponentId, dataKey, string.Empty );
            }
            else if (dataKey == "StopPeriodicStabilizationDefiniteFocus")
            {
                this.focusStabilizer.StopPeriodicStabilization();
                LowLevelProtocolClient.Instance.SendDataToFastConnection( this.Component.ComponentId, dataKey, string.Empty );
            }
            else
            {
                return base.ExecuteFastMessage( dataKey, data );
            }

            return true;
        }
        #endregion
    }
}
