/*
 * Data context for the offset calibration page: an image view model extended with the bound
 * calibration document, visibility flags for the live image and the chart, and a running flag.
 * Replacing the document first raises CalibrationDocumentChanging while the old one is still held.
 * The chart flag is mirrored into the options visibilities under the "Calibration" key.
 */
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using System;
using System.Windows;

namespace Zenlelio.Micro.Acquisition.Controls
{
    #region public types

    [Zenlelio.Micro.Reflection.DataContextEntry("TIRFOffsetCalibrationViewModel")]
    public class TIRFOffsetCalibrationView : Image2dViewModel
    {
        #region member

        private TIRFOffsetCalibration calibrationDocument;

        /// <summary>
        /// The defaults show only the live image; the calibration view and running flags start
        /// false.
        /// </summary>
        private bool isLiveViewVisible = true;
        private bool isCalibrationViewVisible;
        private bool isCalibrationRunning;

        #endregion

        #region public properties

        /// <summary>
        /// Gets the bound document instance
        /// </summary>
        public TIRFOffsetCalibration CalibrationDocument
        {
            get { return this.calibrationDocument; }
            set
            {
                if (this.calibrationDocument != value)
                {
                    // Order matters: listeners to the changing event still see the old document,
                    // then the field is replaced and PropertyChanged follows; assigning the same
                    // instance does nothing.
                    OnCalibrationDocumentChanging();
                    this.calibrationDocument = value;
                    OnPropertyChanged("CalibrationDocument");
                }
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the live view
        /// </summary>
        public bool IsLiveViewVisible
        {
            get { return this.isLiveViewVisible; }
            set
            {
                if (this.isLiveViewVisible != value)
                {
                    this.isLiveViewVisible = value;
                    OnPropertyChanged("IsLiveViewVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the calibration view
        /// </summary>
        public bool IsCalibrationViewVisible
        {
            get { return this.isCalibrationViewVisible; }
            set
            {
                if (this.isCalibrationViewVisible != value)
                {
                    this.isCalibrationViewVisible = value;
                    // The options are updated before the change notification, so listeners
                    // reacting to IsCalibrationViewVisible see matching options; the live flag has
                    // no such side effect.
                    this.UpdateViewOptionsVisibility();
                    OnPropertyChanged("IsCalibrationViewVisible");
                }
            }
        }

        /// <summary>
        /// Gets a flag whether calibration is running
        /// </summary>
        public bool IsCalibrationRunning
        {
            get
            {
                return this.isCalibrationRunning;
            }
            internal set
            {
                if (this.isCalibrationRunning != value)
                {
                    this.isCalibrationRunning = value;
                    this.OnPropertyChanged("IsCalibrationRunning");
                }
            }
        }

        #endregion

        #region internal interface

        public void UpdateViewOptionsVisibility()
        {
            // Registers Visible or Collapsed from the current flag; it is called by the setter and
            // again by the control on load.
            this.OptionsVisibilities.RegisterDataContext("Calibration",
                this.isCalibrationViewVisible ? Visibility.Visible : Visibility.Collapsed);
        }

        #endregion

        #region implementation

        /// <summary>
        /// Event raised when active calibration document instance is changing
        /// </summary>
        internal event EventHandler<EventArgs> CalibrationDocumentChanging;
        private void OnCalibrationDocumentChanging()
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            EventHandler<EventArgs> handler = this.CalibrationDocumentChanging;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        #endregion
    }

    #endregion

}
