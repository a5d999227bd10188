/*
 * Added (absent from the first commit): the bridge between the quick calibration window's view
 * model and VivaTomeQuickCalibrationFunction. Initialize finds the VivaTome, its camera and the
 * optional HXP 120 shutter, and the stored VivaTome calibration whose fluorescent chart image and
 * center line the quick calibration reuses; what is missing is reported as a failed
 * Initialization step (VivaTomeQuickCalibrationException). StartCalibration runs the function
 * asynchronously and hands on its step results; when it completes successfully, its new
 * calibration image is stored with the same chart (as the calibration wizard stores one), and
 * CalibrationCompleted tells whether it succeeded. CancelCalibration cancels a running calibration.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;

    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.VivaTome;

    public class VivaTomeQuickCalibrationFunctionWrapper
    {
        private readonly object runLock = new object();

        private VivaTomeQuickCalibrationFunction function;

        private VivatomeCalibration previousCalibration;

        private bool isRunning;

        /// <summary>
        /// Raised once per run when it has ended; the data tells whether it succeeded.
        /// </summary>
        public event EventHandler<EventArgs<bool>> CalibrationCompleted;

        /// <summary>
        /// Raised when a step of the running calibration has ended.
        /// </summary>
        public event EventHandler<VivaTomeQuickCalibrationStepCompletedEventArgs> CalibrationStepCompleted;

        /// <summary>
        /// Prepares a calibration run. Does nothing while a run is going on.
        /// </summary>
        /// <exception cref="VivaTomeQuickCalibrationException">A device or the previous calibration is missing (step Initialization).</exception>
        public void Initialize()
        {
            lock (this.runLock)
            {
                if (this.isRunning)
                {
                    return;
                }
            }

            this.Release();

            Camera camera;
            VivaTomeHardware vivaTome;
            try
            {
                camera = VivaTomeWizardHelpers.GetVivaTomeCamera();
                vivaTome = VivaTomeWizardHelpers.GetVivaTomeDevice();
            }
            catch (VivaTomeCalibrationLocalizedException e)
            {
                throw new VivaTomeQuickCalibrationException(VivaTomeQuickCalibrationStep.Initialization, e.Message);
            }

            HXP120Shutter shutter = VivaTomeWizardHelpers.GetHXP120Shutter();

            VivatomeCalibration calibration = CalibrationManager.Instance.GetCalibrationFor<VivatomeCalibration>();
            if (calibration == null || calibration.FluorescentChartImage == null)
            {
                if (calibration != null)
                {
                    calibration.Dispose();
                }

                throw new VivaTomeQuickCalibrationException(
                    VivaTomeQuickCalibrationStep.Initialization,
                    Localizer.Instance.GetString("VivaTomeQuickCalibration_ErrorNoPreviousCalibration", "No previous calibration data found."));
            }

            try
            {
                this.function = new VivaTomeQuickCalibrationFunction(camera, vivaTome, shutter, calibration.FluorescentChartImage, calibration.CalibrationImage.GetCenterLinePosition());
            }
            catch (ArgumentException e)
            {
                calibration.Dispose();
                throw new VivaTomeQuickCalibrationException(VivaTomeQuickCalibrationStep.Initialization, e.Message);
            }

            this.previousCalibration = calibration;
        }

        /// <summary>
        /// Starts the prepared calibration.
        /// </summary>
        /// <exception cref="InvalidOperationException">Not initialized, or a run is going on.</exception>
        public void StartCalibration()
        {
            lock (this.runLock)
            {
                if (this.function == null)
                {
                    throw new InvalidOperationException(Localizer.Instance.GetString("VivaTomeQuickCalibration_ErrorNotInitialized", "The calibration is not initialized."));
                }

                if (this.isRunning)
                {
                    throw new InvalidOperationException(Localizer.Instance.GetString("VivaTomeQuickCalibration_ErrorAlreadyRunning", "A calibration is already running."));
                }

                this.isRunning = true;
            }

            this.function.CalibrationStepCompleted += this.Function_CalibrationStepCompleted;
            this.function.Completed += this.Function_Completed;
            if (!this.function.ExecuteAsync())
            {
                this.Detach();
                lock (this.runLock)
                {
                    this.isRunning = false;
                }

                throw new InvalidOperationException(Localizer.Instance.GetString("VivaTomeQuickCalibration_ErrorAlreadyRunning", "A calibration is already running."));
            }
        }

        /// <summary>
        /// Cancels the running calibration; its completion follows through CalibrationCompleted.
        /// </summary>
        /// <exception cref="InvalidOperationException">No calibration is running.</exception>
        public void CancelCalibration()
        {
            lock (this.runLock)
            {
                if (!this.isRunning || this.function == null)
                {
                    throw new InvalidOperationException(Localizer.Instance.GetString("VivaTomeQuickCalibration_ErrorNotRunning", "No calibration is running."));
                }
            }

            this.function.Cancel();
        }

        private void Function_CalibrationStepCompleted(object sender, VivaTomeQuickCalibrationStepCompletedEventArgs e)
        {
            EventHandler<VivaTomeQuickCalibrationStepCompletedEventArgs> handler = this.CalibrationStepCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void Function_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.Detach();

            bool successful = !e.Cancelled && e.Error == null && this.function.CalibrationImage != null;
            if (successful)
            {
                this.StoreCalibration();
            }

            this.Release();
            lock (this.runLock)
            {
                this.isRunning = false;
            }

            EventHandler<EventArgs<bool>> handler = this.CalibrationCompleted;
            if (handler != null)
            {
                handler(this, new EventArgs<bool>(successful));
            }
        }

        /// <summary>
        /// Stores the new calibration image with the chart it was made from, as the newest
        /// VivaTome calibration.
        /// </summary>
        private void StoreCalibration()
        {
            using (VivatomeCalibration newCalibration = new VivatomeCalibration()
            {
                CalibrationImage = this.function.CalibrationImage,
                FluorescentChartImage = this.function.FluorescentChartImage
            })
            {
                newCalibration.RefreshComponentIdAndPropertyListFromCurrent();
                CalibrationManager.Instance.AddCalibration(newCalibration);
            }
        }

        private void Detach()
        {
            this.function.CalibrationStepCompleted -= this.Function_CalibrationStepCompleted;
            this.function.Completed -= this.Function_Completed;
        }

        /// <summary>
        /// Drops the prepared function (with its calibration image) and the previous calibration
        /// (with its chart image).
        /// </summary>
        private void Release()
        {
            if (this.function != null)
            {
                if (this.function.CalibrationImage != null)
                {
                    this.function.CalibrationImage.Dispose();
                }

                this.function.Dispose();
                this.function = null;
            }

            if (this.previousCalibration != null)
            {
                this.previousCalibration.Dispose();
                this.previousCalibration = null;
            }
        }
    }
}
