/*
 * Computes sharpness continuously from the live image, one calculation at a time. After Start,
 * every change notification from the live image starts an asynchronous ApoTomeSharpnessFunction,
 * unless a calculation is still running. Notifications that arrive during a calculation are
 * dropped, not queued. When a calculation completes, its acquisition time, sharpness value and
 * profile are raised through SharpnessValueAvailable, and the next notification can start a new
 * one.
 */
using Zenlelio.Micro.Document;
using CyriTix;
using System;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Class for successively acquiring images while the apotome remains locked
    /// and calculating the sharpness for the specified ROI at the same time.
    /// </summary>
    public class ApoTomeGridFocusSniffer
    {
        #region Private Fields

        /// <summary>
        /// True from the start of a sharpness calculation until its completion handler runs.
        /// </summary>
        private bool locked;
        private LiveImageDocument liveImageDocument;
        private ApoTomeWizardDevices devices;
        private Zenlelio.Micro.ApoTomeGridOrientation effectiveImageGratingOrientation;
        private Double liveGratingPeriod;
        /// <summary>
        /// Counts every change notification, including dropped ones, starting from 1.
        /// </summary>
        private int imageNumber = 1;
        private Zenlelio.Micro.Acquisition.Wizards.ApoTomeSharpnessFunction sharpnessFunction;

        #endregion Private Fields

        #region Constructors

        public ApoTomeGridFocusSniffer(LiveImageDocument liveImageDocument, ApoTomeWizardDevices devices, Zenlelio.Micro.ApoTomeGridOrientation effectiveImageGratingOrientation, Double liveGratingPeriod)
        {
            this.liveImageDocument = liveImageDocument;
            this.devices = devices;
            this.effectiveImageGratingOrientation = effectiveImageGratingOrientation;
            this.liveGratingPeriod = liveGratingPeriod;
            this.imageNumber = 1;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Fires when a new sharpness value is available
        /// </summary>
        public event EventHandler<ApoTomeGridFocusEventArgs> SharpnessValueAvailable;

        #endregion Events

        #region Public Properties

        /// <summary>
        /// Gets or sets the ROI which is used to calculate the sharpness.
        /// Coordinates must fit current live image size.
        /// </summary>
        public System.Windows.Int32Rect FocusRoi { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Reads live images and calculates sharpness
        /// </summary>
        public void Start()
        {
            // Pair each Start with Stop; calculations already running still complete and raise
            // their event after Stop.
            this.liveImageDocument.DataChanged += this.LiveImageDocument_DataChanged;
        }

        /// <summary>
        /// Deattaches handlers
        /// </summary>
        public void Stop()
        {
            this.liveImageDocument.DataChanged -= this.LiveImageDocument_DataChanged;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Acquisition loop in progress
        /// </summary>
        private void LiveImageDocument_DataChanged(object sender, EventArgs e)
        {
            // All change notifications count here, whatever their hints.
            ++imageNumber;
            // A calculation is running, so this frame is dropped.
            if (this.locked)
            {
                return;
            }

            this.locked = true;

            // use current live image
            ImageDocument imageToCheck = this.liveImageDocument;

            // setup sharpness calculation
            this.sharpnessFunction = new ApoTomeSharpnessFunction();
            this.sharpnessFunction.LiveImageDocument = imageToCheck;
            this.sharpnessFunction.FocusRoi = this.FocusRoi;
            this.sharpnessFunction.ApoTomeHardwareDevice = this.devices.ApoTomeHardware;
            this.sharpnessFunction.CameraDevice = this.devices.Camera;
            this.sharpnessFunction.LiveGratingPeriod = this.liveGratingPeriod;
            this.sharpnessFunction.EffectiveImageGratingOrientation = this.effectiveImageGratingOrientation;

            // start successive calculation as fast as possible
            this.sharpnessFunction.Completed += this.SharpnessFunction_Completed;
            // Runs asynchronously, so this handler returns immediately and frames arriving
            // meanwhile hit the locked check.
            this.sharpnessFunction.ExecuteAsync();
        }

        /// <summary>
        /// Detaches from the finished function and raises its results. Only after the event
        /// handlers return is locked cleared, so subscribers run before the next calculation can
        /// start.
        /// </summary>
        private void SharpnessFunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            this.sharpnessFunction.Completed -= this.SharpnessFunction_Completed;

            // send back calculation result
            if (this.SharpnessValueAvailable != null)
            {
                // Unlike the scan function, this passes the acquisition time as the first
                // constructor argument.
                ApoTomeGridFocusEventArgs args = new ApoTomeGridFocusEventArgs(this.sharpnessFunction.AcquisitionTime, this.sharpnessFunction.SharpnessValue, this.sharpnessFunction.Profile);
                this.SharpnessValueAvailable(this, args);
            }

            // unlock for next round
            this.locked = false;
        }

        #endregion Private Methods
    }
}
