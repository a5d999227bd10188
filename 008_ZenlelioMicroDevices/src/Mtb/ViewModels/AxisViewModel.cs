/*
 * Wraps an Axis device for binding. The target setters write to the device and call ApplyDevice
 * only when the value actually changes. Each move or calibration command works as a toggle: the
 * first call starts an asynchronous hardware function, and a call while it is still pending
 * cancels it. The function's Completed handler clears the stored reference so the next call can
 * start again. Header shows the actual position and is refreshed whenever the device reports an
 * ActualPosition change.
 */
using System;
using Zenlelio.Micro.Devices.ViewModels;



namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    public abstract class AxisViewModel : LightPathDeviceViewModel
    {

        /// <summary>
        /// Each field holds the function that is currently pending, or null when idle. It is set
        /// only by its command method and cleared only by its Completed handler.
        /// </summary>
        private HardwareFunction moveToHomeFunction;
        private HardwareFunction moveToWorkFunction;
        private HardwareFunction moveToLoadFunction;
        private HardwareFunction autoCalibrationFunction;
        private HardwareFunction manualCalibrationFunction;
        private HardwareFunction resetMeasurementOriginFunction;


        #region Public Properties

        /// <summary>
        /// Hides the base Device with an Axis cast. Reading it throws InvalidCastException if the
        /// base holds a device of a different type.
        /// </summary>
        public new Axis Device
        {
            get { return ( Axis ) base.Device; }
            set { base.Device = value; }
        }

        public override string Header
        {
            // For example, an ActualPosition of 12.5 gives "12.50 µm"; the decimal separator
            // follows the current culture.
            get { return string.Format ( "{0:F2} µm", ActualPosition ); }
        }


        public AxisConfiguration Configuration
        {
            get { return Device.Configuration; }
        }


        /// <summary>
        /// These two are plain auto properties with no link to the device; subclasses may override
        /// them.
        /// </summary>
        public virtual double SpeedMagnitude
        {
            get;
            set;
        }


        public virtual Boolean IsHighSpeed
        {
            get;
            set;
        }


        /// <summary>
        /// Transfer the position of axis from destop to mtb.
        /// </summary>
        public double Position
        {
            get { return Device.Position; }
            set
            {
                // The exact double comparison skips ApplyDevice when a binding writes back the
                // same value.
                if ( Device.Position != value )
                {
                    Device.Position = value;
                    // Passes false here, while the Speed setter passes true.
                    base.ApplyDevice ( false );
                }
            }
        }

        /// <summary>
        /// Read out of MTB axis position
        /// </summary>
        public double ActualPosition
        {
            // Read back from the device, so it can differ from the value last written to Position.
            get { return Device.ActualPosition; }
        }


        public double ActualMeasurementPosition
        {
            get { return Device.ActualMeasurementPosition; }
        }


        /// <summary>
        /// Transfer the speed of axis from destop to mtb.
        /// </summary>
        public double Speed
        {
            get { return Device.Speed; }
            set
            {
                if ( Device.Speed != value )
                {
                    Device.Speed = value;
                    base.ApplyDevice ( true );
                }
            }
        }

        /// <summary>
        /// Transfer if axis is precise from destop to mtb.
        /// </summary>
        public Boolean IsPrecise
        {
            get { return Device.IsPrecise; }
            set
            {
                if ( Device.IsPrecise != value )
                {
                    Device.IsPrecise = value;
                    base.ApplyDevice ( false );
                }
            }
        }


        /// <summary>
        /// Transfer if axis handwheel deactivated from desktop to mtb.
        /// </summary>
        public Boolean IsHandwheelDeactivated
        {
            get { return Device.IsHandwheelDeactivated; }
            set
            {
                if ( Device.IsHandwheelDeactivated != value )
                {
                    Device.IsHandwheelDeactivated = value;
                    base.ApplyDevice ( false );
                }
            }
        }


        /// <summary>
        /// Read out of mtb is handwheel deactivated.
        /// </summary>
        public Boolean ActualIsHandwheelDeactivated
        {
            get { return Device.ActualIsHandwheelDeactivated; }
        }


        #endregion Public Properties


        #region Public Methods

        /// <summary>
        /// The handler is subscribed before ExecuteAsync so completion is never missed. Cancel does
        /// not clear the field; only the Completed handler does, so calls keep cancelling until
        /// completion is raised.
        /// </summary>
        public void MoveAxisToHome ()
        {
            if ( moveToHomeFunction == null )
            {
                ( moveToHomeFunction = Device.Home () ).Completed += MoveToHomeFunction_Completed;
                moveToHomeFunction.ExecuteAsync ();
            }
            else
            {
                moveToHomeFunction.Cancel ();
            }
        }


        public void MoveAxisToWork ()
        {
            if ( moveToWorkFunction == null )
            {
                ( moveToWorkFunction = Device.Work () ).Completed += MoveToWorkFunction_Completed;
                moveToWorkFunction.ExecuteAsync ();
            }
            else
            {
                moveToWorkFunction.Cancel ();
            }
        }


        public void MoveAxisToLoad ()
        {
            if ( moveToLoadFunction == null )
            {
                ( moveToLoadFunction = Device.Load () ).Completed += MoveToLoadFunction_Completed;
                moveToLoadFunction.ExecuteAsync ();
            }
            else
            {
                moveToLoadFunction.Cancel ();
            }
        }


        public void StartAxisAutoCalibration ()
        {
            if ( autoCalibrationFunction == null )
            {
                ( autoCalibrationFunction = Device.AutoCalibrate () ).Completed += AutoCalibrationFunction_Completed;
                autoCalibrationFunction.ExecuteAsync ();
            }
            else
            {
                autoCalibrationFunction.Cancel ();
            }
        }


        public void StartAxisManualCalibration ()
        {
            if ( manualCalibrationFunction == null )
            {
                ( manualCalibrationFunction = Device.ManualCalibrate () ).Completed += ManualCalibrationFunction_Completed;
                manualCalibrationFunction.ExecuteAsync ();
            }
            else
            {
                manualCalibrationFunction.Cancel ();
            }
        }


        public void ResetAxis ()
        {
            if ( resetMeasurementOriginFunction == null )
            {
                ( resetMeasurementOriginFunction = Device.Reset () ).Completed += ResetMeasurementOriginFunction_Completed;
                resetMeasurementOriginFunction.ExecuteAsync ();
            }
            else
            {
                resetMeasurementOriginFunction.Cancel ();
            }
        }


        /// <summary>
        /// Calls the device directly without touching the pending-function fields; those clear only
        /// when their functions complete.
        /// </summary>
        public void StopAxis ()
        {
            Device.Stop ();
        }

        #endregion Public Methods


        /// <summary>
        /// The base handling runs first. Header is derived from ActualPosition, so it gets its own
        /// change notification, matched with an ordinal comparison.
        /// </summary>
        protected override void Device_PropertyChanged ( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            base.Device_PropertyChanged ( sender, e );

            if ( e.PropertyName.Equals ( "ActualPosition", StringComparison.Ordinal ) )
            {
                OnPropertyChanged ( "Header" ); // Refresh Header
            }
        }

        #region Handler

        /// <summary>
        /// Each handler detaches itself through the field rather than through sender, then nulls
        /// the field so the matching command starts a new function next time.
        /// </summary>
        private void MoveToHomeFunction_Completed ( object sender, FunctionCompletedEventArgs e )
        {
            moveToHomeFunction.Completed -= MoveToHomeFunction_Completed;
            moveToHomeFunction = null;
        }


        private void MoveToWorkFunction_Completed ( object sender, FunctionCompletedEventArgs e )
        {
            moveToWorkFunction.Completed -= MoveToWorkFunction_Completed;
            moveToWorkFunction = null;
        }


        private void MoveToLoadFunction_Completed ( object sender, FunctionCompletedEventArgs e )
        {
            moveToLoadFunction.Completed -= MoveToLoadFunction_Completed;
            moveToLoadFunction = null;
        }


        private void AutoCalibrationFunction_Completed ( object sender, FunctionCompletedEventArgs e )
        {
            autoCalibrationFunction.Completed -= AutoCalibrationFunction_Completed;
            autoCalibrationFunction = null;
        }


        private void ManualCalibrationFunction_Completed ( object sender, FunctionCompletedEventArgs e )
        {
            manualCalibrationFunction.Completed -= ManualCalibrationFunction_Completed;
            manualCalibrationFunction = null;
        }


        private void ResetMeasurementOriginFunction_Completed ( object sender, FunctionCompletedEventArgs e )
        {
            resetMeasurementOriginFunction.Completed -= ResetMeasurementOriginFunction_Completed;
            resetMeasurementOriginFunction = null;
        }


        #endregion Handler
    }
}
