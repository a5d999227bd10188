/*
 * Runs a wizard step that measures how the camera is turned against the projected grid. On entry
 * it configures and starts camera live mode, sends hardware parameters, and starts a sniffer on
 * the live image. The sniffer reports an angle, a validity flag, an error code and line and
 * rectangle positions, and each report updates the angle text, the alignment bar and, once they
 * exist, two overlay marks. A one-shot timer sequence finds a focus region and builds the overlay.
 * Leaving the step unhooks the sniffer, stops the timer and removes the overlay.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using CyriTix;
using Graphics = Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ApoTomeCameraAlignmentStep : ApoTomeWizardStep
    {
        #region Construct

        public ApoTomeCameraAlignmentStep(WizardBase parentWizard)
            : base(parentWizard, typeof(Controls.ApoTomeCameraAlignmentStepControl), Localizer.Instance.GetString("ApoTomeWizard_Step400Title", "ApoTome Camera Alignment Step"))
        {
        }
        #endregion Construct

        #region Step

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            base.BeginStepCore(stepOptions);
            // The camera document is set only when arriving by Next; going Back keeps the one
            // already in place. A NotAccepted hint ends the step with an exception before any camera or
            // hardware setting is changed.
            if (stepOptions.StepDirection == WizardStepDirection.Forward)
            {
                InitializeWizardResult result = ParentWizard.SetCameraDocument();
                if (result.CallerHint == WizardCallerHint.NotAccepted)
                {
                    throw new System.Exception("Could not set camera live document");
                }
            }
            // Clearing validity first keeps the previous pass's angle from showing before the new
            // sniffer reports.
            isCameraAngleValid = false;
            snifferError = default(ApoTomeCameraAlignmentSniffer.ApoTomeAlignmentError);
            OnPropertyChanged(nameof(this.CameraAngleText));
            ParentWizard.SetCameraAutoexposureOff();
            ParentWizard.SetCameraBinningOff();
            ParentWizard.SetCameraLiveSpeedSlow();
            ParentWizard.SetCameraMonochromeMode();
            ParentWizard.SetCameraResolutionOriginal();
            // The setters above only collect camera settings; ApplyCamera commits them, so live
            // mode starts with them in effect.
            ParentWizard.ApplyCamera();
            StartLive();
            this.Devices.ApoTomeHardware.CalibrationMode = ApoTomeCalibrationMode.ApoTome_I;
            this.Devices.ApoTomeHardware.PhasePosition = 2047;
            // Calibration mode and phase position must be assigned before the apply function is
            // built. It then runs without being awaited, so the step goes on while the parameters
            // are sent.
            ApplyParametersFunction afunction = this.Devices.ApoTomeHardware.GetApplyParametersFunction(false);
            afunction.ExecuteAsync();

            this.alignmentBarViewModel.Reset();

            ApoTomeGridOrientation applyGridOrientation = ParentWizard.GetEffectiveImageGratingOrientation();
            double applyPeriodReal = ParentWizard.GetActualLiveGratingPeriod();
            // A new sniffer is built on each entry from the live image document and the grid
            // orientation and period the wizard reports. Removing the handler before adding it
            // keeps it from being attached twice.
            sniffer = new ApoTomeCameraAlignmentSniffer(ParentWizard.LiveImageDocument, this.Devices, applyGridOrientation, applyPeriodReal);
            sniffer.AlignmentAngleAvailable -= Sniffer_AlignmentAngleAvailable;
            sniffer.AlignmentAngleAvailable += Sniffer_AlignmentAngleAvailable;
            sniffer.Start();

            // repeatTimer marks the first tick; DispatcherTimer_Tick shows the two-tick sequence.
            this.repeatTimer = true;
            this.dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            this.dispatcherTimer.Tick += DispatcherTimer_Tick;
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
            this.dispatcherTimer.Start();
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // The handler is detached before the sniffer stops, so no late report reaches it. The
            // field is cleared so the next entry starts fresh.
            if (sniffer != null)
            {
                sniffer.AlignmentAngleAvailable -= Sniffer_AlignmentAngleAvailable;
                sniffer.Stop();
                sniffer = null;
            }
            // Stopping the timer keeps a pending first tick from writing FocusRoi to the sniffer
            // field, which is now null.
            if (this.dispatcherTimer != null)
            {
                this.dispatcherTimer.Stop();
            }
            RemoveGraphics();
            base.EndStepCore(stepOptions);
        }

        #endregion

        #region data

        private ApoTomeCameraAlignmentSniffer sniffer;
        private double cameraAngle;
        private bool isCameraAngleValid;
        private ApoTomeCameraAlignmentSniffer.ApoTomeAlignmentError snifferError;

        /// <summary>
        /// Lives as long as the step and is reset on each entry. Current holds the latest valid
        /// angle, or 0 while the result is invalid.
        /// </summary>
        private ApoTomeAlignmentBarViewModel alignmentBarViewModel = new ApoTomeAlignmentBarViewModel();

        /// <summary>
        /// The overlay is moved only after CreateGraphics has built it. The line shows only for a
        /// valid result, but the search rectangle is always placed. Example: RectStart (100, 50)
        /// and RectEnd (300, 150) give left 100, top 50, width 200 and height 100.
        /// </summary>
        private void Sniffer_AlignmentAngleAvailable(object sender, ApoTomeCameraAlignmentEventArgs e)
        {
            snifferError = (ApoTomeCameraAlignmentSniffer.ApoTomeAlignmentError)e.Errorcode;
            this.cameraAngle = e.Angle;
            this.isCameraAngleValid = e.Valid;
            OnPropertyChanged(nameof(this.CameraAngleText));
            alignmentBarViewModel.Current = e.Valid ? e.Angle : 0;

            if (this.gridOrientationLine != null)
            {
                if (this.isCameraAngleValid)
                {
                    this.gridOrientationLine.X1 = e.LineStart.X;
                    this.gridOrientationLine.Y1 = e.LineStart.Y;
                    this.gridOrientationLine.X2 = e.LineEnd.X;
                    this.gridOrientationLine.Y2 = e.LineEnd.Y;
                    this.gridOrientationLine.Visibility = Visibility.Visible;
                }
                else
                {
                    this.gridOrientationLine.Visibility = Visibility.Hidden;
                }
                this.firstSearchRectangle.Left = e.RectStart.X;
                this.firstSearchRectangle.Top = e.RectStart.Y;
                this.firstSearchRectangle.Width = e.RectEnd.X - e.RectStart.X;
                this.firstSearchRectangle.Height = e.RectEnd.Y - e.RectStart.Y;
                this.firstSearchRectangle.Visibility = Visibility.Visible;
            }
        }

        private Graphics.LineGraphics gridOrientationLine;
        private Graphics.RectangleGraphics firstSearchRectangle;

        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        private bool repeatTimer;

        /// <summary>
        /// Without an image view both fields stay null, so the result handler skips the overlay.
        /// The marks start hidden and go into the fixed overlay's measurement layer, which is
        /// created if absent and left inactive.
        /// </summary>
        private void CreateGraphics()
        {
            if (ParentWizard.Image2DView != null)
            {
                this.gridOrientationLine = new Graphics.LineGraphics();
                this.gridOrientationLine.Visibility = Visibility.Hidden;
                this.gridOrientationLine.Stroke = Brushes.Lime;
                this.gridOrientationLine.StrokeThickness = 0;
                this.gridOrientationLine.HairlineThickness = 2.0;
                this.gridOrientationLine.IsProtected = false;
                this.firstSearchRectangle = new Graphics.RectangleGraphics();
                this.firstSearchRectangle.Visibility = Visibility.Hidden;
                this.firstSearchRectangle.Stroke = Brushes.Lime;
                this.firstSearchRectangle.StrokeThickness = 0;
                this.firstSearchRectangle.HairlineThickness = 2.0;
                this.firstSearchRectangle.IsProtected = false;

                Graphics.GraphicLayer gridLayer = this.ParentWizard.Image2DView.Overlay.FixedLayers.EnsureLayer(Graphics.GraphicLayerUsage.Measurement);
                gridLayer.Active = false;
                gridLayer.LayerFlags |= Graphics.GraphicLayerFlags.Editable | Graphics.GraphicLayerFlags.Visible | Graphics.GraphicLayerFlags.IsTextVisible | Graphics.GraphicLayerFlags.IsTextVisible | Graphics.GraphicLayerFlags.Move | Graphics.GraphicLayerFlags.Resizable | Graphics.GraphicLayerFlags.Select;
                gridLayer.Elements.Add(this.gridOrientationLine);
                gridLayer.Elements.Add(this.firstSearchRectangle);
            }
        }

        /// <summary>
        /// Clearing the line field stops the result handler from touching marks that are no longer
        /// in the layer.
        /// </summary>
        private void RemoveGraphics()
        {
            if (ParentWizard.Image2DView != null)
            {
                if (this.gridOrientationLine != null)
                {
                    Graphics.GraphicLayer gridLayer = this.ParentWizard.Image2DView.Overlay.FixedLayers.EnsureLayer(Graphics.GraphicLayerUsage.Measurement);
                    gridLayer.Elements.Remove(this.gridOrientationLine);
                    gridLayer.Elements.Remove(this.firstSearchRectangle);
                }
                this.gridOrientationLine = null;
            }
        }

        /// <summary>
        /// Stopping at once makes each tick run a single time. The first tick, one second after
        /// entry, clears the flag, refreshes the bar, finds the focus region, builds the overlay,
        /// passes the region to the sniffer, rearms the timer and stops live mode. The second tick
        /// restarts live mode and checks the slider, and because it does not rearm the timer the
        /// sequence ends there.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            this.dispatcherTimer.Stop();
            if (this.repeatTimer)
            {
                this.repeatTimer = false;
                alignmentBarViewModel.Refresh();
                ParentWizard.FindFocusRoi(true);
                CreateGraphics();
                sniffer.FocusRoi = ParentWizard.FocusRoi;
                this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 1);
                this.dispatcherTimer.Start();
                StopLive();
            }
            else
            {
                StartLive();
                ParentWizard.CheckAndWarnSliderReady();
            }
        }

        /// <summary>
        /// A valid angle is shown with two decimals in the current culture, so 1.237 gives 1.24.
        /// When the angle is invalid, a Contrast error code gives the localized contrast message
        /// and every other code gives a dash.
        /// </summary>
        public string CameraAngleText
        {
            get
            {


                if (this.isCameraAngleValid)
                {
                    return $"{this.cameraAngle:0.00}";
                }
                else
                {
                    if (snifferError == ApoTomeCameraAlignmentSniffer.ApoTomeAlignmentError.Contrast)
                    {
                        return Localizer.Instance.GetString("ApoTomeWizard_ErrorBadContrast", "Bad Contrast");
                    }
                    else
                    {
                        return "-";
                    }
                }
            }
        }

        public ApoTomeAlignmentBarViewModel AlignmentBarViewModel
        {
            get { return alignmentBarViewModel; }
        }
        #endregion
    }
}
