/*
 * Shows the live image next to the offset calibration chart and keeps both in step with the view
 * model and the TIRF angle device. On Loaded it looks up the angle slider, fixes the chart's x
 * axis and subscribes to the slider and the view model. After that, the slider's actual angle is
 * copied into the current calibration document, a document change clears the chart, and visibility
 * changes resize the two grid columns. Unloaded removes every subscription and disposes the live
 * image viewer.
 */
using Zenlelio.Micro.CoreControls;
using CyriTix.ViewModels;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for TIRFOffsetCalibrationControl.xaml
    /// </summary>
    [Zenlelio.Micro.Reflection.ViewControl("TIRFOffsetCalibrationControl", typeof(TIRFOffsetCalibrationView))]
    public partial class TIRFOffsetCalibrationControl : ViewControl
    {
        #region members

        /// <summary>
        /// Set on load when the angle device exists and reset on unload; a non-null value marks a
        /// load that hasn't been undone yet.
        /// </summary>
        private TIRFSlider tirfSlider;

        #endregion

        #region construction

        /// <summary>
        /// Skips InitializeComponent and passes no viewer, so the named XAML parts aren't created
        /// and CalibrationView yields null.
        /// </summary>
        public TIRFOffsetCalibrationControl()
            : base(null)
        {
            if (Diagnostics.ObjectObserver.Instance.TrackUIElements)
            {
                Diagnostics.ObjectObserver.Instance.Register(this);
            }
        }

        public TIRFOffsetCalibrationControl(TIRFOffsetCalibrationView viewer)
            : base(viewer)
        {
            InitializeComponent();

            if (Diagnostics.ObjectObserver.Instance.TrackUIElements)
            {
                Diagnostics.ObjectObserver.Instance.Register(this);
            }
        }

        #endregion

        #region public properties

        /// <summary>
        /// Expose calibration chart control for storing content in documents
        /// </summary>
        public TIRFCalibrationControl CalibrationChart
        {
            get
            {
                return this.calibrationControl;
            }
        }

        #endregion

        #region private properties

        private TIRFOffsetCalibrationView CalibrationView
        {
            get
            {
                // Null when the base Viewer is missing or is of another type.
                return this.Viewer as TIRFOffsetCalibrationView;
            }
        }

        #endregion

        #region event handling

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised again for the same control; a slider still held means the
            // earlier load wasn't undone, so the existing subscriptions stay. When no slider was
            // found this guard lets the method run again, but the remove-then-add pairs below
            // still leave one subscription each.
            if (this.tirfSlider != null)
            { // reentrancy
                return;
            }

            if (Microscope.Instance != null)
            {
                tirfSlider = Microscope.Instance.GetDeviceByLocation("MTBTIRFAngle") as TIRFSlider;
                if (tirfSlider != null)
                {
                    // The axis range of -85 to 85 is set only when the angle device is present.
                    this.calibrationControl.ChartControl.XAxisMinValue = -85d;
                    this.calibrationControl.ChartControl.XAxisMaxValue = 85d;
                    this.tirfSlider.PropertyChanged -= TIRFSlider_PropertyChanged;
                    this.tirfSlider.PropertyChanged += TIRFSlider_PropertyChanged;
                }
            }

            TIRFOffsetCalibrationView viewer = CalibrationView;
            if (viewer != null)
            {
                // Brings the options visibility in line with the current calibration flag before
                // listening for later changes.
                viewer.UpdateViewOptionsVisibility();
                viewer.PropertyChanged -= CalibrationView_PropertyChanged;
                viewer.PropertyChanged += CalibrationView_PropertyChanged;

                viewer.CalibrationDocumentChanging -= CalibrationView_CalibrationDocumentChanging;
                viewer.CalibrationDocumentChanging += CalibrationView_CalibrationDocumentChanging;
            }

        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.tirfSlider != null)
            {
                this.tirfSlider.PropertyChanged -= TIRFSlider_PropertyChanged;
            }
            this.tirfSlider = null;

            TIRFOffsetCalibrationView viewer = CalibrationView;
            if (viewer != null)
            {
                viewer.CalibrationDocumentChanging -= CalibrationView_CalibrationDocumentChanging;
                viewer.PropertyChanged -= CalibrationView_PropertyChanged;
            }

            this.liveControl.Viewer.Dispose();
        }

        private void TIRFSlider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the actual angle is forwarded; angle changes that arrive while no calibration
            // document is bound are dropped, not queued.
            if (e.PropertyName == "ActualTIRFAngle")
            {
                TIRFOffsetCalibrationView containerView = CalibrationView;
                if ((containerView != null) && (containerView.CalibrationDocument != null))
                {
                    containerView.CalibrationDocument.CurrentAngle = this.tirfSlider.ActualTIRFAngle;
                }
            }
        }

        private void CalibrationView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsLiveViewVisible":
                case "IsCalibrationViewVisible":
                    TIRFOffsetCalibrationView view = this.CalibrationView;
                    // Column widths by visibility: with both shown, the columns are two equal
                    // stars; with only the chart, an Auto image column sits beside a star chart
                    // column; with only the live image, the reverse. With neither shown the widths
                    // stay as they were. The image is then refit to its new column size.
                    if (view.IsLiveViewVisible && view.IsCalibrationViewVisible)
                    {
                        this.imageColumn.Width = new GridLength(1, GridUnitType.Star);
                        this.calibrationColumn.Width = new GridLength(1, GridUnitType.Star);
                    }
                    else if (!view.IsLiveViewVisible && view.IsCalibrationViewVisible)
                    {
                        this.imageColumn.Width = new GridLength(1, GridUnitType.Auto);
                        this.calibrationColumn.Width = new GridLength(1, GridUnitType.Star);
                    }
                    else if (view.IsLiveViewVisible && !view.IsCalibrationViewVisible)
                    {
                        this.imageColumn.Width = new GridLength(1, GridUnitType.Star);
                        this.calibrationColumn.Width = new GridLength(1, GridUnitType.Auto);
                    }
                    this.FitLiveImageToView();
                    break;
            }
        }

        private void CalibrationView_CalibrationDocumentChanging(object sender, EventArgs e)
        {
            // Raised before the view model replaces its document, so the old document's data is
            // cleared from the chart before the new one is bound.
            this.calibrationControl.ClearCalibrationChart();
        }

        #endregion

        #region private implementation   

        /// <summary>
        /// Scale and translate image to control
        /// </summary>
        private void FitLiveImageToView()
        {
            // Does nothing unless the live control's viewer is an Image2dViewModel.
            Image2dViewModel viewer = this.liveControl.Viewer as Image2dViewModel;
            if (viewer != null)
            {
                viewer.FitToView();
            }
        }

        #endregion
    }
}
