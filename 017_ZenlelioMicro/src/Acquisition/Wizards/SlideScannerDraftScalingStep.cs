/*
 * Calibrates the scan camera against a round calibration target by moving the stage along two
 * sides of a square and tracking the circle's centroid in snapped images, which gives the pixel
 * scale per axis, the camera rotation and the sign of each stage axis. MeasureCenterXY is the
 * shared measuring routine. After DoDraftScaling records a start point, GetEnd and CalcScale must
 * run in that order, because each reads and overwrites the start and end fields left by the
 * previous snap. After MoveToCenter centres the circle, a final measurement compares the circle's
 * size with its known diameter, replaces the scales with diameter-based values, and stores
 * exposure, intensity and circle position in the shared OpticArray and DraftScaling objects.
 * BeginStepCore and EndStepCore bracket the step: they attach and detach property-change
 * forwarding and restore or save device state.
 */
namespace Zenlelio.Micro.Acquisition.Wizards
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro.Analyzing.Apl;
    using Zenlelio.Micro.Analyzing.Measurement;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Application.Wizards;
    using Zenlelio.Micro.Cameras.Primitives;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using CyriTix.Primitives;

    /// <summary>
    /// Represents the step that could run draft scaling.
    /// </summary>
    internal class SlideScannerDraftScalingStep : SlideScannerWizardStep
    {
        #region Constants and Fields

        /// <summary>
        /// Image height in pixels. It stays at -1 until MeasureCenterXY has processed an image;
        /// MoveToCenter uses it with imgWidth to find the image centre.
        /// </summary>
        private double imgHeight = -1;

        private double imgWidth = -1;
        /// <summary>
        /// Stage travel for each leg of the scaling square, set in BeginStepCore as 750 divided by
        /// the lowest magnification; for example, a lowest magnification of 2.5 gives 300.
        /// </summary>
        private double scaleMoveDistance;

        /// <summary>
        /// Circle centroid before a stage move. xStart, yStart, xEnd and yEnd are overwritten by
        /// each measurement in DoDraftScaling, GetEnd and CalcScale, so those methods depend on
        /// running in that order.
        /// </summary>
        private double xStart;

        private double xEnd;

        private double yStart;

        private double yEnd;

        private double initialMagnification;

        private RelayCommand draftScalingCommand;

        #endregion
        #region Constructors

        public SlideScannerDraftScalingStep(SlideScannerCalibrationWizard parentWizard, Type control, string title) 
            : base(parentWizard, control, title)
        {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Rotation for display, rounded to three decimals; changes reach bindings through
        /// OpticArray_PropertyChanged.
        /// </summary>
        public double RotationDeg
        {
            get
            {
                return Math.Round(this.OpticArray.RotationDeg, 3);
            }
        }

        /// <summary>
        /// Gets RunDraftScalingCalibrationCommand.
        /// </summary>
        public ICommand RunDraftScalingCalibrationCommand
        {
            get
            {
                // Created on first access and reused afterwards, so every binding sees the same
                // command instance.
                this.draftScalingCommand = this.draftScalingCommand ?? this.MakeSaveRunCommand((x) => this.RunDraftScalingCalibration(), null);
                return this.draftScalingCommand;
            }
        }

        public double ScaleX
        {
            get
            {
                // Rounded to five decimals for display, while the stored value keeps the six
                // decimals set by GetEnd, CalcScale or DoDraftScaling.
                return Math.Round(DraftScaling.ScaleX, 5);
            }
        }

        public double ScaleY
        {
            get
            {
                return Math.Round(DraftScaling.ScaleY, 5);
            }
        }
     
        #endregion
       

        #region Properties

        protected override bool HavePrerequisites
        {
            get
            {
                // The step is only available once the geometry slide has been set up.
                return this.OpticArray.HaveGeomSlide;
            }
        }

        internal CalibrationPoint FirstCalPoint 
        {
            get
            {
                return this.Wizard.FirstCalPoint;
            }
        }

        /// <summary>
        /// Forwards ScaleX and ScaleY change notifications from DraftScaling under the same names,
        /// so views bound to this step's rounded properties refresh. It is attached in
        /// BeginStepCore and detached in EndStepCore.
        /// </summary>
        private void Draftscaling_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ScaleX":
                    this.OnPropertyChanged(e);
                    break;
                case "ScaleY":
                    this.OnPropertyChanged(e);
                    break;
            }
        }

        private void OpticArray_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "RotationDeg":
                    this.OnPropertyChanged(e);
                    break;
            }
        }

        /// <summary>
        /// Move object to image center
        /// </summary>
        public void MoveToCenter()
        {
            // precondition: scale is known
            // calculate the displacement between image center and object center
            // perform relative stage movements to move object to image center
            string message = "Move object to image center";
            // Relies on the DraftScaling scales and OpticArray.Rotation already set by GetEnd and
            // CalcScale. The measurement below runs in mode 1, so the centroid and the image
            // centre are both in scaled units rather than pixels.
            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, message, SlideScannerWizardHelper.MessageType.Info);

            double scX = DraftScaling.ScaleX;
            double scY = DraftScaling.ScaleY;
            double angle = OpticArray.Rotation;

            // Stop Live
            if (this.Wizard.ScanCamera.LiveSpeed != 0)
            {
                // Live mode is stopped before snapping, and the short wait after it lets the
                // camera settle.
                this.Wizard.ScanCamera.LiveSpeed = 0;
            }


            SlideScannerWizardHelper.Wait(100);

            // Take snap and find object center
            this.Wizard.SnapImage(false);
            this.MeasureCenterXY(this.Devices.SnapScan(), this.CameraImageDocument, 1, out double xC, out double yC, out double dPix, out double xscale, out double yscale);

            // Offset from the object to the image centre, found by converting the pixel size of
            // the last measured image with the current scale; imgWidth and imgHeight are refreshed
            // by the MeasureCenterXY call just above.
            double xDiff = (imgWidth * scX / 2) - xC;
            double yDiff = (imgHeight * scY / 2) - yC;

            // distance of object from image center
            double distperdeg = Math.Sqrt((xDiff * xDiff) + (yDiff * yDiff));

            // object position
            double ang = yDiff / xDiff;
            // Turns the offset into polar form and adds the camera rotation so the move is
            // expressed in stage axes. Example: xDiff 30 and yDiff 40 give distance 50 and
            // atan(4/3) of about 0.927, so with rotation 0, ang1 is about 0.644, whose sine and
            // cosine are 0.6 and 0.8, giving 30 and 40 back unchanged.
            double ang1 = (Math.PI / 2) - (Math.Atan(ang)) + angle; // radians
            double xDiff1 = distperdeg * Math.Sin(ang1);
            double yDiff1 = distperdeg * Math.Cos(ang1);

            double movex;
            double movey;
            // Atan only returns angles between -π/2 and π/2, so the sign of xDiff chooses the
            // half-plane of the move by flipping the direction factors.
            if (xDiff < 0)
            {
                movex = (xDiff1 * -this.OpticArray.DirX);
                movey = (yDiff1 * -this.DirY);
            }
            else
            {
                movex = (xDiff1 * this.DirX);
                movey = (yDiff1 * this.DirY);
            }

            // This is a relative move; the resulting position is checked by the mode 2 measurement
            // in DoDraftScaling, not here.
            this.Devices.MoveRel(movex, movey);
        }
        #endregion

        #region Protected Methods

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // Navigation is blocked while devices are being set up and is reopened at the end of
            // the method.
            this.CanMoveToNextStep = false;
            this.CanMoveToPreviousStep = false;

            this.initialMagnification = Devices.GetLowestMagnification();
           
            this.scaleMoveDistance = 750 / this.initialMagnification;

            string message = "Run Draft Scaling";
            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, message, SlideScannerWizardHelper.MessageType.TestOK);
          
          
            this.SelectedCamera = this.Devices.ScanCamera;

            base.BeginStepCore(stepOptions);

            message = Localizer.Instance.GetString("SlideScannerCalibrationWizard_SlideInPlace", "Please ensure calibration slide is in place");
            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, message, SlideScannerWizardHelper.MessageType.Info);

            // The status reflects whether a draft scaling result is already stored, not whether it
            // was run in this session.
            if (this.OpticArray.HaveDraftScaling)
            {
                this.StatusColor = Brushes.Green;
                message = Localizer.Instance.GetString("SlideScannerWizardStep_StatusExecutd", "{0} has been executed");
                this.StatusMessage = string.Format(message, this.Title);
            }
            else
            {
                this.StatusColor = Brushes.Yellow;
                message = Localizer.Instance.GetString("SlideScannerWizardStep_StatusNotExecutd", "{0} has not been executed");
                this.StatusMessage = string.Format(message, this.Title);
            }


            if (this.Devices.IsPollux == true)
            {
                Devices.MoveToScanPosition(this.OpticArray.GeomSlide, false, false);
            }


            // When a circle centre is stored from an earlier run, the saved exposure, lamp
            // intensity and focus are restored and the stage returns there before the user starts.
            if (this.OpticArray.CircleCenter != null)
            {
                this.Devices.SetExposure(this.SelectedCamera, this.DraftScaling.DraftExposure, false);
                this.Devices.SetLampIntensity(this.Devices.TlLamp, this.DraftScaling.DraftIntensity, false);
                this.Devices.SetFocus(this.OpticArray[0].FocusPosition, false);
                this.Devices.MoveAbs(Wizard.OpticArray.CircleCenter.Value, false);
            }


            Wizard.ActivateCameraImage(this.SelectedCamera, true);

            // These handlers are subscribed here and removed in EndStepCore. Each Begin must be
            // matched by an End; otherwise the handlers are attached twice and notifications are
            // forwarded twice.
            this.DraftScaling.PropertyChanged += this.Draftscaling_PropertyChanged;
            this.OpticArray.PropertyChanged += this.OpticArray_PropertyChanged;

            // Set Pollux positions
            if (this.Devices.IsPollux == true)
            {
                Devices.MoveToScanPosition(this.OpticArray.GeomSlide, false, false);
            }




            this.Devices.SetReflectorToTranmittedLight(true);
            this.Devices.Stage.SpeedX = 0;
            this.Devices.Stage.SpeedY = 0;
            this.Devices.Stage.Apply();
            SlideScannerWizardHelper.Wait(30);

            if (this.OpticArray.HaveDraftScaling == true)
            {
                message = "Draft Scaling";
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, message, SlideScannerWizardHelper.MessageType.TestOK);
            }
            else
            {
                message = "Run Draft Scaling";
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, message, SlideScannerWizardHelper.MessageType.Info);
            }
            // Moving on is allowed only when a draft scaling result exists.
            this.CanMoveToNextStep = this.OpticArray.HaveDraftScaling;
            this.CanMoveToPreviousStep = true;
        }


        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
          
            // Saves the current focus as the objective's focus and the current position as ScanP1
            // whatever the step's result, and always marks draft scaling as adjusted.
            this.OpticArray[0].FocusPosition = this.Devices.GetFocusPosition();
            this.OpticArray.ScanP1 = this.Devices.GetXYPosition();
            this.OpticArray[0].IsDraftScalingAdjusted = true;
           
            // Detaches the handlers attached in BeginStepCore before the base class ends the step.
            this.DraftScaling.PropertyChanged -= this.Draftscaling_PropertyChanged;
            this.OpticArray.PropertyChanged -= this.OpticArray_PropertyChanged;

            base.EndStepCore(stepOptions);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Second leg of the scaling square. After GetEnd has moved the stage by scaleMoveDistance
        /// in Y, this measures the circle in pixels, sets DirY from the sign of the Y shift and
        /// derives ScaleY as travel over pixel shift. Example: a travel of 300 with a shift from
        /// (1000, 400) to (1000, 1000) gives hyp 600 and ScaleY 0.5, and ydiff -600 sets DirY to 1.
        /// A mode 1 measurement then redraws the marker using the new scale.
        /// </summary>
        private void CalcScale()
        {
            this.MeasureCenterXY(this.Devices.SnapScan(), this.CameraImageDocument, 0, out this.xEnd, out this.yEnd, out double xscale, out double yscale, out double dia);
            double xdiff = this.xStart - this.xEnd;
            double ydiff = this.yStart - this.yEnd;
            
            OpticArray.DirY = ydiff > 0 ? -1 : 1;

            double hyp = 0;
            if ((Math.Abs(xdiff) > 0) | (Math.Abs(ydiff) > 0))
            {
                hyp = Math.Sqrt(((this.xStart - this.xEnd) * (this.xStart - this.xEnd)) + ((this.yStart - this.yEnd) * (this.yStart - this.yEnd)));
            }

            double dist = scaleMoveDistance;
            this.DraftScaling.ScaleY = Math.Round(dist / hyp, 6);

            SlideScannerWizardHelper.RemoveAllAnnotations(this.CameraImageDocument);
            // check again
            this.MeasureCenterXY(this.Devices.SnapScan(), this.CameraImageDocument, 1, out this.xEnd, out this.yEnd, out xscale, out yscale, out dia);
            SlideScannerWizardHelper.Wait(250);
        }

        private bool CheckForStageEvents()
        {
            double xpos = this.Devices.Stage.ActualPositionX;
            double ypos = this.Devices.Stage.ActualPositionY;
            this.Devices.Stage.SpeedX = 20;
            this.Devices.Stage.SpeedY = 20;
            this.Devices.Stage.Apply();
            SlideScannerWizardHelper.Wait(333);
            this.Devices.Stage.ResynchronizeActualParameters();
            this.Devices.Stage.SpeedX = 0;
            this.Devices.Stage.SpeedY = 0;
            this.Devices.Stage.Apply();
            SlideScannerWizardHelper.Wait(30);
            double xnew = this.Devices.Stage.ActualPositionX;
            double ynew = this.Devices.Stage.ActualPositionY;
            if ((xpos != xnew) && (ypos != ynew))
            {
                return true;
            }
            else
            {
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "### Can't detect Stage movement. Check connection ! ###", SlideScannerWizardHelper.MessageType.TestNotOk);
                SlideScannerWizardHelper.Wait(300);
                return false;
            }
        }
        /// <summary>
        /// Runs the square path: from a start point offset by half the travel, one X leg (GetEnd)
        /// and one Y leg (CalcScale) yield scale, rotation and directions. The circle is then
        /// centred and measured in mode 2, whose diameter-based scales replace the move-based ones.
        /// Returns true only when that measurement passes and both DirX and DirY are -1; the result
        /// is stored in HaveDraftScaling and HaveCircleCenter.
        /// </summary>
        private bool DoDraftScaling()
        {
            // Starting half the travel back in X and Y puts both legs symmetric about the starting
            // position.
            this.Devices.MoveRel(-this.scaleMoveDistance / 2, -this.scaleMoveDistance / 2);
            bool result = this.MeasureCenterXY(this.Devices.SnapScan(), this.CameraImageDocument, 0, out this.xStart, out this.yStart, out double dia, out double xscale, out double yscale);
            if (result == false)
            {
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Error measuring Image", SlideScannerWizardHelper.MessageType.TestNotOk);
                return false;
            }
            this.Devices.MoveRel(scaleMoveDistance, 0);
            GetEnd();
            this.CalcScale();

            if (SlideScannerWizardHelper.Cancel)
            {
                return false;
            }

            // center slide
            this.MoveToCenter();
            result = true;

            // Mode 2 checks the measured size against the known diameter and returns scales
            // derived from that diameter, which are stored below in place of the values from the
            // moves.
            result = this.MeasureCenterXY(this.Devices.SnapScan(), this.CameraImageDocument, 2, out this.xStart, out this.yStart, out dia, out xscale, out yscale);
            // restart live on Scan Camera
            this.Devices.ScanCamera.StartLive();

            if (result == true)
            {
                // store circle Center as initial Center
                double x = this.Devices.Stage.ActualPositionX;
                double y = this.Devices.Stage.ActualPositionY;
                // Stores the centred stage position as the circle centre that BeginStepCore
                // returns to on the next visit.
                this.OpticArray.CircleCenter = new Vector(x, y);
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Draft scaling ", SlideScannerWizardHelper.MessageType.TestOK);




                // store the scaling x and y as measured scale
                this.DraftScaling.DraftExposure = this.SelectedCamera.ExposureTime;
                // Exposure and lamp intensity are saved so that BeginStepCore can restore the same
                // imaging conditions.
                this.DraftScaling.DraftIntensity = this.Devices.GetIntensity(this.Devices.TlLamp);
                double x1 = Math.Round(xscale, 6);
                double y1 = Math.Round(yscale, 6);
                this.DraftScaling.ScaleX = x1;
                this.DraftScaling.ScaleY = y1;

                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Draft scaling OK ", SlideScannerWizardHelper.MessageType.TestOK);



                this.Wizard.ActivateDraftScaling();



                Vector pos = this.Devices.GetXYPosition();

                this.OpticArray.CircleCenterX = pos.X;
                this.OpticArray.CircleCenterY = pos.Y;
            }
            else
            {
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Draft scaling Not OK", SlideScannerWizardHelper.MessageType.TestNotOk);
            }

            // Both direction factors must be -1 for the step to pass. DirX comes from GetEnd and
            // DirY from CalcScale, and a failure here overrides a successful measurement.
            if (this.DirX != -1)
            {
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Camera Orientation Vertical is Not OK", SlideScannerWizardHelper.MessageType.TestNotOk);
                result = false;
            }
          
            if (this.DirY != -1)
            {
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Camera Orientation Horizontal is Not OK", SlideScannerWizardHelper.MessageType.TestNotOk);
                result = false;
            }

            this.OpticArray.HaveDraftScaling = result;
            this.OpticArray.HaveCircleCenter = result;
            return result;
        }
        /// <summary>
        /// First leg. Measures the circle after the X move, sets DirX from the sign of the X shift,
        /// sets ScaleX as travel over pixel distance and sets the rotation as the arctangent of the
        /// Y drift over the X shift. It then re-measures the current point as the new start and
        /// moves the stage by the travel in Y for CalcScale. Example: a shift from (400, 1000) to
        /// (1000, 1006) gives xdiff -600 and ydiff -6, so DirX is 1 and the rotation is atan(0.01),
        /// about 0.01 radians; hyp is about 600, so a travel of 300 gives a ScaleX of about 0.5.
        /// </summary>
        private void GetEnd()
        {
            // locate end point
            this.MeasureCenterXY(this.Devices.SnapScan(), this.CameraImageDocument, 0, out this.xEnd, out this.yEnd, out double xscale, out double yscale, out double dia);
            double xdiff = this.xStart - this.xEnd;
            double ydiff = this.yStart - this.yEnd;

            OpticArray.DirX = xdiff > 0 ? -1 : 1;

            double hyp = 0;
            if ((Math.Abs(xdiff) > 0) | (Math.Abs(ydiff) > 0))
            {
                hyp = Math.Sqrt(((this.xStart - this.xEnd) * (this.xStart - this.xEnd)) + ((this.yStart - this.yEnd) * (this.yStart - this.yEnd)));
            }

            double dist = scaleMoveDistance;

            this.DraftScaling.ScaleX = Math.Round(dist / hyp, 6);

            double angle = Math.Round(Math.Atan(ydiff / xdiff), 4);
            this.OpticArray.Rotation = angle;

            // recapture
            this.MeasureCenterXY(this.Devices.SnapScan(), this.CameraImageDocument, 0, out this.xStart,out this.yStart, out xscale, out yscale, out dia);
            this.Devices.MoveRel(0, scaleMoveDistance);
        }


        /// <summary>
        /// Measure the x and y of circle center in image
        /// </summary>
        private bool MeasureCenterXY(ImageDocument inImage, ImageDocument outImage, int mode, out double xC, out double yC, out double dPix, out double scX, out double scY)
        {
            // Returns false, with xC and yC at 0, dPix at -1 and both scales at 0, when there is
            // no image or no region qualifies. Mode 0 measures in pixels and mode 1 in
            // DraftScaling units; mode 2 also checks the scale against the calibration diameter.
            string message = "Measure objext center";
            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, message, SlideScannerWizardHelper.MessageType.Info);

            bool result = false;
            xC = 0;
            yC = 0;
            dPix = -1;
            scX = 0;
            scY = 0;

            if (inImage == null)
            {
                return false;
            }

            // Only the first component of the split image is analysed as grey.
            ImageAccessorCollection accs = inImage.CreateAccessor().Split2d();
            ImageAccessor accgray = accs[0];

            Analyzer2dData analyzerData = new Analyzer2dData();

            analyzerData.SetImageSize(accgray, 15);
            Image2d gray = analyzerData.AddImage("imGrey", accgray, ImageComponent.Gray);

            Analyzer2dFunctions analyzerFunction = new Analyzer2dFunctions(analyzerData);
            Functions2dImageToRegions imageToRegion = analyzerFunction.FunctionsImageToRegions;
            Functions2dImageToImage imageToImage = analyzerFunction.FunctionsImageToImage;

            // A 3-pixel median filter smooths the image before thresholding, so isolated pixel
            // noise has less effect on the region boundaries.
            imageToImage.Median(gray, gray, 3);
            Regions2d edgesreg = analyzerData.AddRegions("regs", 2);

            Region2d imageframe = new Region2d();
            imageframe.SetRectangle(0, 0, gray.Width, gray.Height);
            Measure2dIntensity mi = new Measure2dIntensity(gray);
            mi.Region = imageframe;

            double min = mi.IntensityMinimum();
            double max = mi.IntensityMaximum();
            // The threshold lies halfway between the darkest and brightest pixel; for example, a
            // minimum of 20 and a maximum of 220 give 120.
            double thres = (((max - min) / 2) + min);
            imageToRegion.SplitBinary(gray, edgesreg, 0, thres);
            // The image size in pixels is recorded here for later use by MoveToCenter.
            imgHeight = gray.Height;
            imgWidth = gray.Width;

            Measure2dGeometric geom = analyzerData.Measure.Geometric;
            // The first region that passes all checks is used, and the loop stops there.
            for (int i = 0; i < edgesreg.Count; i++)
            {
                Region2d reg = edgesreg[i];
                if (geom.Frame.IsInsideImage(reg))
                {
                    // calc geom parameter
                    if (mode == 0)
                    {
                        // measure in pixel
                        geom.ScaleX = 1;
                        geom.ScaleY = 1;
                    }
                    else
                    {
                        // measure in "µm"
                        geom.ScaleX = this.DraftScaling.ScaleX;
                        geom.ScaleY = this.DraftScaling.ScaleY;
                    }

                    geom.Region = reg;
                    double area = geom.Area1();
                    double convarea = geom.AreaConvex1();
                    double areaf = geom.AreaF1();
                    double xc = geom.CenterX();
                    double yc = geom.CenterY();
                    double cx = geom.CenterX1();
                    double cy = geom.CenterY1();
                    double xdia = geom.DiameterMartinX();
                    double ydia = geom.DiameterMartinY();
                    double perimeter = geom.PerimeterConvex1();
                    // Radius and diameter come from a circle of equal area; they are used for
                    // drawing and returned as dPix.
                    double radius = Math.Sqrt(areaf / Math.PI);
                    double Diameter = 2 * radius;
                    // Roundness is 4πA/P², which is 1 for a perfect circle; a square gives π/4,
                    // about 0.785, and is rejected by the 0.8 limit.
                    double roundness = (4 * area * Math.PI) / (perimeter * perimeter);
                    double diam = this.FirstCalPoint.Diameter;

                    // Besides size and roundness, the region must fill more than 90% of its convex
                    // hull, which rejects notched or crescent shapes.
                    if ((area > 500) & (area > 20000) & (area > (0.9 * convarea)) & (roundness > 0.8))

                    {
                        // Each scale is the known calibration diameter divided by the Martin
                        // diameter along that axis; for example, a diameter of 1000 over 2000
                        // gives 0.5.
                        scX = diam / xdia;
                        scY = diam / ydia;
                        // draw circle
                        SlideScannerWizardHelper.RemoveAllAnnotations(outImage);
                        SlideScannerWizardHelper.DrawCircle(outImage, "circle", cx, cy, Diameter, Diameter, false, Brushes.Lime, LineDrawStyle.Solid, 4);
                        SlideScannerWizardHelper.DrawCenterX(outImage, "x" + i, cx, cy, 80, Brushes.Red, 2);
                        SlideScannerWizardHelper.DrawCenterY(outImage, "y" + i, cx, cy, 80, Brushes.Red, 2);
                        xC = xc;
                        yC = yc;
                        dPix = Diameter;
                        result = true;
                        if (mode == 2)
                        {
                            //checking if it is within the tolerance
                            double actualheight = geom.BoundHeight1() * this.DraftScaling.ScaleY;
                            double actualwidth = geom.BoundWidth1() * this.DraftScaling.ScaleX;
                            double differencex = (diam - actualwidth) / 10;
                            double differencey = (diam - actualheight) / 10;
                            string message1 = string.Empty;
                            string message2 = "  error in X: " + differencex.ToString("0.00") + "%   error in Y: " + differencey.ToString("0.00") + "%";
                            if ((Math.Abs(differencex) > 1) | (Math.Abs(differencey) > 1))
                            {
                                message1 = "Scaling not OK :";
                                this.StatusMessage = message1 + message2;
                                this.StatusColor = Brushes.OrangeRed;
                                // The circle is redrawn in red over the green one to mark the
                                // failure.
                                SlideScannerWizardHelper.DrawCircle(outImage, "circle", cx, cy, Diameter, Diameter, false, Brushes.Red, LineDrawStyle.Solid, 4);
                                result = false;
                                break;
                            }
                            else
                            {
                                message1 = "Scaling is OK :";
                                this.StatusMessage = message1 + message2;
                                this.StatusColor = Brushes.LawnGreen;
                                break;
                            }
                        }
                        break;
                    }
                }
            }

            // Analysis objects are released after the loop, including when it exits early through
            // break.
            gray.Dispose();
            analyzerData.Dispose();
            accgray.Dispose();
            accs.Dispose();
            return result;
        }


        /// <summary>
        /// Prepares the light path, focus and optics, then runs DoDraftScaling. It returns false on
        /// cancel or when fine autofocus fails, and these early exits leave the stored scaling
        /// flags untouched.
        /// </summary>
        private bool RunDraftScalingCalibration()
        {
            this.Devices.MoveToScanPosition(this.OpticArray.GeomSlide, false, false);


            this.Devices.SetFilter1Position(1);
            this.Devices.SetFilter2Position(1);

            if (this.Devices.IsPollux == true)
            {
                this.Devices.SetLampIntensity(this.Devices.TlLamp, this.FirstCalPoint.AssumedIntensityHitachi, false);
                this.Devices.SetFocus(this.FirstCalPoint.AssumedFocus, false);
                this.Devices.SetShutter(this.Devices.TLShutter, false);
                this.Devices.TlLamp.UpdateLightPath(LightPathType.Si200);
            }
            else
            {
                this.Devices.SetExposure(20, true);
                this.Devices.SetLampIntensity(this.Devices.TlLamp, 4, true);
            }

            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Draft scaling", SlideScannerWizardHelper.MessageType.Info);

            // Cancel is checked after this call and again after focusing, so a cancel requested in
            // the meantime stops the run before the scaling moves.
            this.Wizard.CalibrateOpticalSetting(0, false);
            
            if (SlideScannerWizardHelper.Cancel)
            {
                return false;
            }

            // A coarse autofocus runs first so the fine search starts near focus; the fine result
            // decides whether the step continues.
            this.Devices.RunAutofocusDraft();
            bool result = this.Devices.RunAutofocusFine(1.01);

            // The focus position is saved even when fine autofocus fails, and IsFocusAdjusted
            // records the outcome.
            this.OpticArray[0].FocusPosition = this.Devices.Focus.ActualPosition;
            this.OpticArray[0].IsFocusAdjusted = result;

            if (result == false)
            {
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, "Can't find focus position", SlideScannerWizardHelper.MessageType.TestNotOk);
                return false;
            }

            if (SlideScannerWizardHelper.Cancel)
            {
                return false;
            }

            result = this.DoDraftScaling();
           
            return result;
        }
        #endregion
    }
}
