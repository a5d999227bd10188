/*
 * Calibrates the scanner's coordinate origin. It finds round reference marks by thresholding
 * camera images, centres the stage on each mark, and turns the stage positions into a slide
 * rotation, an origin in Scaling.CalX0/CalY0 and a pass/fail verdict. RunCoordsOriginCalibration
 * is the entry point behind the command: on Pollux devices it first runs ScanPreview, which
 * measures the marks and a pixel scale in a single preview image, and then it always runs
 * GetThreePositons with the scan camera. GetThreePositons calls MoveToCenter repeatedly;
 * MoveToCenter snaps an image, calls MeasureCenterXy and moves the stage by the measured offset.
 * MeasureCenterXy leaves the image size in imgWidth and imgHeight, and MoveToCenter reads them
 * right after that call. BeginStepCore subscribes to OpticArray changes and EndStepCore removes
 * the subscription, so the two must stay paired.
 */
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Keeps the measured P1–P3 stage positions in its own fields and also writes them, together
    /// with the rotation and origin, into the OpticArray and Scaling objects, which this class does
    /// not declare.
    /// </summary>
    public class SlideScannerCoordsOriginStep : SlideScannerWizardStep
    {
        #region Constants

        public const string CoordsOriginDocuments = "Cords Origin";
        public const string CoordsOriginResources = @"\en\Templates\Scan Profile Templates\";
        public const string CoordsOriginExtenstion = ".xml";
        public const string CordsOriginFilename = "PrescanCameraCalibration.xml";

        #endregion

        #region Class Fields

        private RelayCommand originCommand;
        /// <summary>
        /// Stage positions of the three marks, named after the point they hold: 0500 is P1, 1500 is
        /// P2 and 01000 is P3, as assigned in GetThreePositons. They stay -1 until that method has
        /// run.
        /// </summary>
        private double cal01000myX = -1;
        private double cal01000myY = -1;
        private double cal0500myX = -1;
        private double cal0500myY = -1;
        private double cal1500myX = -1;
        private double cal1500myY = -1;
        /// <summary>
        /// Width and height in pixels of the last image analysed by MeasureCenterXy. MoveToCenter
        /// uses them to find the image centre, so they are only meaningful after at least one
        /// measurement and are -1 before it.
        /// </summary>
        private double imgHeight = -1;
        private double imgWidth = -1;
        /// <summary>
        /// Focus position of the first OpticArray entry, recorded when the step begins.
        /// </summary>
        private double zStartPos = -1;

        #endregion

        #region Constructors

        public SlideScannerCoordsOriginStep(SlideScannerCalibrationWizard parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
        }

        #endregion

        #region Class Properties

        /// <summary>
        /// Stage X of P3, the third mark, in the µm units the status messages print.
        /// </summary>
        public double Cal01000MyX
        {
            get { return cal01000myX; }
            set { cal01000myX = value; }
        }
        public double Cal01000MyY
        {
            get { return cal01000myY; }
            set { cal01000myY = value; }
        }

        /// <summary>
        /// Stage X of P1, the first mark.
        /// </summary>
        public double Cal0500MyX
        {
            get { return cal0500myX; }
            set { cal0500myX = value; }
        }

        public double Cal0500MyY
        {
            get { return cal0500myY; }
            set { cal0500myY = value; }
        }

        /// <summary>
        /// Stage Y of P2, the second mark.
        /// </summary>
        public double Cal1500MyY
        {
            get { return cal1500myY; }
            set { cal1500myY = value; }
        }

        public double Cal1500MyX
        {
            get { return cal1500myX; }
            set { cal1500myX = value; }
        }

        /// <summary>
        /// Created on first access and cached, so every caller gets the same command instance;
        /// running it calls RunCoordsOriginCalibration.
        /// </summary>
        public System.Windows.Input.ICommand RunCoordsOriginCalibrationCommand
        {
            get { return originCommand ?? (originCommand = MakeSaveRunCommand(c => RunCoordsOriginCalibration())); }
        }

        public double ZStartPos
        {
            get { return zStartPos; }
            set { zStartPos = value; }
        }

        /// <summary>
        /// The Preview and Scan coordinate properties read OpticArray live and round to one decimal
        /// for display. They hold no state of their own, and their changes are announced only
        /// through OpticArray_PropertyChanged.
        /// </summary>
        public double PreviewX1
        {
            get { return Math.Round(Wizard.OpticArray.PreviewP1.X, 1); }
        }

        public double PreviewY1
        {
            get { return Math.Round(Wizard.OpticArray.PreviewP1.Y, 1); }
        }

        public double PreviewX2
        {
            get { return Math.Round(Wizard.OpticArray.PreviewP2.X, 1); }
        }

        public double PreviewY2
        {
            get { return Math.Round(Wizard.OpticArray.PreviewP2.Y, 1); }
        }

        public double PreviewX3
        {
            get { return Math.Round(Wizard.OpticArray.PreviewP3.X, 1); }
        }

        public double PreviewY3
        {
            get { return Math.Round(Wizard.OpticArray.PreviewP3.Y, 1); }
        }

        public double ScanX1
        {
            get { return Math.Round(Wizard.OpticArray.ScanP1.X, 1); }
        }

        public double ScanY1
        {
            get { return Math.Round(Wizard.OpticArray.ScanP1.Y, 1); }
        }

        public double ScanX2
        {
            get { return Math.Round(Wizard.OpticArray.ScanP2.X, 1); }
        }

        public double ScanY2
        {
            get { return Math.Round(Wizard.OpticArray.ScanP2.Y, 1); }
        }

        public double ScanX3
        {
            get { return Math.Round(Wizard.OpticArray.ScanP3.X, 1); }
        }

        public double ScanY3
        {
            get { return Math.Round(Wizard.OpticArray.ScanP3.Y, 1); }
        }

        /// <summary>
        /// GetThreePositons chooses which marks these are, depending on the device type, and only
        /// their Diameter is read in this class. They are null until GetThreePositons runs.
        /// </summary>
        internal CalibrationPoint FirstCalPoint { get; set; }

        internal CalibrationPoint SecondCalPoint { get; set; }

        internal CalibrationPoint ThirdCalPoint { get; set; }

        internal CalibrationPoint FourthCalPoint { get; set; }
        #endregion

        #region Event Handling

        /// <summary>
        /// Re-raises OpticArray's PropertyChanged on this step under the same name for the listed
        /// properties, so anything bound to the step sees the change; all other names are ignored.
        /// </summary>
        private void OpticArray_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "RotationDeg": OnPropertyChanged(e); break;
                case "ScanP1": OnPropertyChanged(e); break;
                case "ScanP2": OnPropertyChanged(e); break;
                case "ScanP3": OnPropertyChanged(e); break;
                case "PreviewP1": OnPropertyChanged(e); break;
                case "PreviewP2": OnPropertyChanged(e); break;
                case "PreviewP3": OnPropertyChanged(e); break;

                case "ScanX1": OnPropertyChanged(e); break;
                case "ScanY1": OnPropertyChanged(e); break;
                case "ScanX2": OnPropertyChanged(e); break;
                case "ScanY2": OnPropertyChanged(e); break;
                case "ScanX3": OnPropertyChanged(e); break;
                case "ScanY3": OnPropertyChanged(e); break;

                case "PreviewX1": OnPropertyChanged(e); break;
                case "PreviewY1": OnPropertyChanged(e); break;
                case "PreviewX2": OnPropertyChanged(e); break;
                case "PreviewY2": OnPropertyChanged(e); break;
                case "PreviewX3": OnPropertyChanged(e); break;
                case "PreviewY3": OnPropertyChanged(e); break;

            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Measures P1, P2 and P3 with the scan camera by driving the stage near each mark and
        /// centring on it, then derives the slide rotation and origin and checks the mark spacing.
        /// The outputs are the final stage positions. ok is true only when all three marks were
        /// found and both distances are within 1% of their reference. On cancel all six coordinates
        /// are NaN and ok is false.
        /// </summary>
        internal void GetThreePositons(out double x1, out double y1, out double x2, out double y2, out double x3, out double y3, out bool ok)
        {
            //               p1          ^        P3 
            // 
            //                 
            //                                P2
            ok = false;
            bool state1 = false;
            bool state2 = false;
            bool state3 = false;

            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, "Move to References (P1 - P3) ", SlideScannerWizardHelper.MessageType.Info);
            // Focus moves to the stored focus of the first optic before any image is snapped.
            Devices.SetFocus(OpticArray[0].FocusPosition, false);

            // Pollux and other devices use different mark sets, so the diameters that
            // MeasureCenterXy accepts differ between them.
            if (Devices.IsPollux)
            {
                FirstCalPoint = CalibrationPoint.Point500M;
                SecondCalPoint = CalibrationPoint.Point500M2;
                ThirdCalPoint = CalibrationPoint.Point1000M;
                FourthCalPoint = CalibrationPoint.Point1000M2;
            }
            else
            {
                FirstCalPoint = CalibrationPoint.Point500MImager;
                SecondCalPoint = CalibrationPoint.Point500M2Imager;
                ThirdCalPoint = CalibrationPoint.Point1000MImager;
                FourthCalPoint = CalibrationPoint.Point1000M2Imager;
            }

            // The first call moves the stage onto the mark once and its result is discarded; only
            // the second pass decides state1.
            MoveToCenter(FirstCalPoint.Diameter);

            state1 = MoveToCenter(FirstCalPoint.Diameter);
            // The stage position after centring is taken as the mark position. It is stored both
            // in OpticArray and in the fields behind the Cal properties.
            OpticArray.ScanP1 = Devices.GetXYPosition();
            x1 = cal0500myX = OpticArray.ScanP1.X;
            y1 = cal0500myY = OpticArray.ScanP1.Y;

            double incr = 0;
            double incrY = 0;
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, "P1 X = " + Cal0500MyX.ToString("0.0") + "µm  P1 Y = " + Cal0500MyY.ToString("0.0") + "µm", SlideScannerWizardHelper.MessageType.Info);
            SlideScannerWizardHelper.Wait(100);

            // Offset from P1 to where P2 should lie. Pollux uses fixed negative offsets; other
            // devices multiply them by DirX and DirY so the move follows the stage axis
            // directions.
            if (Devices.IsPollux)
            {
                incr = -5000;
                incrY = -15000;
            }
            else
            {
                incr = 5000 *DirX;
                incrY = 15000 *DirY;
            }

            Devices.MoveAbs(x1  + incr , y1  + incrY, false);
            MoveToCenter(SecondCalPoint.Diameter);

            state2 = MoveToCenter(SecondCalPoint.Diameter);
            OpticArray.ScanP2 = Devices.GetXYPosition();
            x2 = cal1500myX = OpticArray.ScanP2.X;
            y2 = cal1500myY = OpticArray.ScanP2.Y;

            // MinDegree is the angle of the nominal 5000:15000 offset, atan(1/3) ≈ 0.3217 rad, and
            // Degree is the same angle as measured, so an unrotated slide gives 0. Example: dx =
            // 5100 and dy = 15000 give atan(0.34) ≈ 0.3277, so SlideRotation ≈ -0.0060 rad.
            // Because absolute values are used, the sign depends only on whether the measured
            // slope is flatter or steeper than 1:3.
            double MinDegree = Math.Atan(Convert.ToDouble(1) / Convert.ToDouble(3));
            double Degree = Math.Atan(Math.Abs(x2 - x1) / Math.Abs(y2 - y1));

            OpticArray.SlideRotation = (Degree - MinDegree) * -1;

            // The origin is P1 shifted by fixed offsets and corrected with the sine of the
            // rotation, so SlideRotation must be set before these lines. With zero rotation CalX0
            // is P1.X − 12500·DirX and CalY0 is P1.Y − 2500·DirY.
            Scaling.CalX0 = cal0500myX - 12500 *DirX + (Math.Sin(OpticArray.SlideRotation) * 2500 * DirX);
            Scaling.CalY0 = cal0500myY - 2500 *DirY - (Math.Sin(OpticArray.SlideRotation) * 12500 * DirY);

            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, "P2 X = " + Cal1500MyX.ToString("0.0") + "µm  P2 Y = " + Cal1500MyY.ToString("0.0") + "µm", SlideScannerWizardHelper.MessageType.Info);
            SlideScannerWizardHelper.Wait(100);

            // On Pollux, P3 is reached by geometry. salpha is the angle of the P1→P2 line, atan(3)
            // is subtracted from it, and the stage moves 10500 back from P2 along the resulting
            // angle. Example: dx = -5000 and dy = -15000 give salpha = atan(3) and cgamma = 0, so
            // the target is (x2 − 10500, y2). Other devices go to a fixed calibration position
            // instead. Either way the measured position below overwrites x3 and y3.
            if (Devices.IsPollux)
            {
                double salpha = Math.Atan((y2 - y1) / (x2 - x1));
                double cbeta = Math.Atan(3);

                double cgamma = salpha - cbeta;

                x3 = x2 - 10500 * Math.Cos(cgamma);
                y3 = y2 - 10500 * Math.Sin(cgamma);

                Devices.MoveAbs(x3, y3, false);
            }
            else
            {
                Wizard.MoveToCalPosition(28000, 17500);
            }
            // Three centring passes for P3, of which only the last one sets state3.
            MoveToCenter(ThirdCalPoint.Diameter);
            MoveToCenter(ThirdCalPoint.Diameter);
            state3 = MoveToCenter(ThirdCalPoint.Diameter);
            OpticArray.ScanP3 = Devices.GetXYPosition();
            x3 = cal01000myX = OpticArray.ScanP3.X;
            y3 = cal01000myY = OpticArray.ScanP3.Y;

            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, "P3 X = " + Cal01000MyX.ToString("0.0") + "µm  P3 Y = " + Cal01000MyY.ToString("0.0") + "µm", SlideScannerWizardHelper.MessageType.Info);
            SlideScannerWizardHelper.Wait(100);

            // Cancel is checked only after all three marks were measured. The fields and
            // OpticArray keep the measured values, only the outputs become NaN, and no status
            // message is set.
            if (SlideScannerWizardHelper.Cancel == true)
            {
                x1 = x2 = x3 = double.NaN;
                y1 = y2 = y3 = double.NaN;
                return;
            }

            // The stage returns to P1 before the result is judged.
            Devices.MoveAbs(OpticArray.ScanP1, false);
            SlideScannerWizardHelper.Wait(100);

            SlideScannerWizardHelper.RemoveAllAnnotations(CameraImageDocument);
            // The distance check runs only when all three final centrings succeeded; any failure
            // falls through to the clean-slide message.
            if (state1 == true)
            {
                if (state2 == true)
                {
                    if (state3 == true)
                    {
                        // r is the length of the P1→P2 move, sqrt(5000² + 15000²) ≈ 15811.4, and
                        // 10500 is the P2→P3 distance used for the Pollux move. Each measured
                        // distance must lie within 1% of its reference. Example: a = 15900 gives
                        // percent1 = (15811.4 − 15900)·100/15811.4 ≈ -0.56, which passes.
                        double r = Math.Sqrt(5000.0 * 5000.0 + 15000.0 * 15000.0);
                        double diffX = Math.Abs(x1 - x2);
                        double diffY = Math.Abs(y1 - y2);
                        double a = Math.Sqrt(diffX * diffX + diffY * diffY);

                        double legth1 = 10.5 * 1000;

                        diffX = Math.Abs(x2 - x3);
                        diffY = Math.Abs(y2 - y3);
                        double b = Math.Sqrt(diffX * diffX + diffY * diffY);
                        double percentQuotient1 = r - a;
                        double percent1 = (100.0 * percentQuotient1) / r;
                        double quotient2 = legth1 - b;
                        double percent2 = (100.0 * quotient2) / legth1;
                        if (Math.Abs(percent1) > 1 | Math.Abs(percent2) > 1)
                        {
                            StatusMessage = " P1 to P3 were not exactly detected ";
                            StatusColor = Brushes.OrangeRed;
                            ok = false; return;
                        }
                        SlideScannerWizardHelper.MessageToImage(CameraImageDocument, " References (P1 - P3) were exactly detected !", SlideScannerWizardHelper.MessageType.TestOK);
                        StatusMessage = " P1 to P3 have been exactly detected ";
                        StatusColor = Brushes.LawnGreen;
                        // HaveOrigin is set only on this path, and BeginStepCore uses it to allow
                        // moving to the next step.
                        OpticArray.HaveOrigin = true;
                        ok = true; return;
                    }
                }
            }
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, " Clean Geomslide and start again ! ", SlideScannerWizardHelper.MessageType.TestNotOk);
            StatusMessage = " Clean Geomslide !";
            StatusColor = Brushes.OrangeRed;
            ok = false;
        }

        /// <summary>
        /// Snaps one scan image, finds the mark of the given diameter and moves the stage so the
        /// mark should land at the image centre, then snaps again only to draw the result (mode 1).
        /// The return value comes from the first measurement; the second measurement's result is
        /// not checked.
        /// </summary>
        internal bool MoveToCenter(double diameter)
        {
            bool ok = false;
            double scaleX = Scaling.ScaleX;
            double scaleY = Scaling.ScaleY;
            double degree = OpticArray.Rotation;

            // Live speed is forced to 0 before snapping.
            if (Wizard.ScanCamera.LiveSpeed != 0) Wizard.ScanCamera.LiveSpeed = 0;

            SlideScannerWizardHelper.Wait(100);

            double x1 = 0;
            double y1 = 0;

            // MeasureCenterXy sets the geometric scale from Scaling, so x1 and y1 are in scaled
            // units and the image centre is scaled to match. The same call sets imgWidth and
            // imgHeight before they are used below.
            ok = MeasureCenterXy(Devices.SnapScan(), CameraImageDocument, 0, diameter, out x1, out y1);
            if (ok == true)
            {
                // Worked example with scale 1 and rotation 0: a 1000×800 image with the mark at
                // (400, 300) gives diffX = 100, diffY = 100, diffBetween ≈ 141.4 and alpha = π/2 −
                // π/4 = π/4. Both components come out ≈ 100, so the stage moves by (100·DirX,
                // 100·DirY).
                double diffX = ((imgWidth * scaleX) / 2) - x1;
                double diffY = ((imgHeight * scaleY) / 2) - y1;

                double diffBetween = Math.Sqrt(diffX * diffX + diffY * diffY);

                // Atan of the ratio loses the quadrant, so the sign of diffX is restored below.
                // When diffX is 0 and diffY is not, the ratio is ±infinity and Atan gives ±π/2,
                // which still produces a pure Y move.
                double cosAlpha = diffY / diffX;

                double alpha = 90 * Math.PI / 180 - Math.Atan(cosAlpha) + degree;

                // Alpha is the complement of the image angle plus the camera rotation. The sine
                // therefore gives the X part and the cosine the Y part, which is why diffBetweenY
                // drives the X move.
                double diffBetweenY = diffBetween * Math.Sin(alpha);
                double diffBetweenX = diffBetween * Math.Cos(alpha);

                double signY = 0;
                double signX = 0;

                // For diffX < 0 both parts are negated, which restores the direction that Atan
                // dropped. DirX and DirY map image directions onto stage directions.
                if (diffX < 0)
                {
                    signX = diffBetweenY * -DirX;
                    signY = diffBetweenX * -DirY;
                }
                else
                {
                    signX = diffBetweenY * DirX;
                    signY = diffBetweenX * DirY;
                }
                Devices.MoveRel(signX, signY);
                MeasureCenterXy(Devices.SnapScan(), CameraImageDocument, 1, diameter, out x1, out y1);
            }
            return ok;
        }

        /// <summary>
        /// Blocks navigation while the cameras are set up. At the end it allows going back, and
        /// allows going forward only if an origin already exists from an earlier run.
        /// </summary>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            CanMoveToNextStep = false;
            CanMoveToPreviousStep = false;

            string message = "Calibrate coordinate plane ";
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, message, SlideScannerWizardHelper.MessageType.TestOK);

            IsRunning = true;

            zStartPos = OpticArray[0].FocusPosition;

            // On Pollux the step opens on the preview camera at full lamp intensity. Auto-exposure
            // is measured inside the blue frame, and the red dash-dot frame shows the area that
            // MeasurePreviewCenterXY searches.
            if (Devices.IsPollux)
            {
                SelectedCamera = Devices.PreviewCamera;
                Devices.SetCameraToFullFrame(SelectedCamera);

                Wizard.ActivateCameraImage(SelectedCamera, true);

                Devices.MoveToPreviewPosition(OpticArray.GeomSlide, false);
                Devices.SetLampIntensity(Devices.PreviewLampTl, 100.0, true);
                Devices.StartLive(SelectedCamera);

                int left = 950, top = 650, width = 1180, height = 600;
                SlideScannerWizardHelper.DrawRect(CameraImageDocument, "exposureframe", left, top, width, height, "", Brushes.Blue, LineDrawStyle.Dash, 4);
                Rect r = new Rect(left, top, width, height);
                SelectedCamera.AutoExposureFrameRectangle = r;
                this.Devices.CalculateExposureTime(SelectedCamera);
                OpticArray.PreviewExposure = SelectedCamera.ExposureTime;
                left = 2 * 415; top = 581; width = 2 * 520; height = 2 * 375;
                SlideScannerWizardHelper.DrawRect(CameraImageDocument, "Test2", left, top, width, height, string.Empty, Brushes.Red, LineDrawStyle.DashDot, 3);
                OpticArray.PreviewExposure = SelectedCamera.ExposureTime;
            }

            base.BeginStepCore(stepOptions);

            // Subscribed after base.BeginStepCore and removed in EndStepCore. Each begin must be
            // matched by an end, or the handler runs more than once per change.
            OpticArray.PropertyChanged += OpticArray_PropertyChanged;
            IsRunning = false;

            if (OpticArray.HaveOrigin)
            {
                message = "Coordinate Plane ";
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, message, SlideScannerWizardHelper.MessageType.TestOK);
            }
            else
            {
                message = "Calibrate Coordinate plane ";
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, message, SlideScannerWizardHelper.MessageType.Info);
            }

            CanMoveToNextStep = OpticArray.HaveOrigin;
            CanMoveToPreviousStep = true;
        }

        /// <summary>
        /// Unsubscribes first. On Pollux it then puts the scan camera back to full frame with the
        /// exposure and lamp intensity of the first OpticArray entry, moves to the scan position
        /// and restarts live view.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            base.EndStepCore(stepOptions);

            OpticArray.PropertyChanged -= OpticArray_PropertyChanged;

            if (Devices.IsPollux)
            {
                Devices.SetCameraToFullFrame(Devices.ScanCamera);

                SelectedCamera = Devices.ScanCamera;
                Devices.SetCameraToFullFrame(Devices.ScanCamera);

                Devices.SetExposure(SelectedCamera, OpticArray[0].ExposureTime, false);

                Devices.MoveToScanPosition(OpticArray.GeomSlide, false, false);
                Devices.SetLampIntensity(Devices.TlLamp, OpticArray[0].Intensity, true);

                Wizard.ActivateCameraImage(Devices.ScanCamera, true);
                Devices.StartLive(Devices.ScanCamera);
            }
        }

        /// <summary>
        /// Finds one round mark of about the given diameter in the first plane of inImage and
        /// returns its centre in scaled units through xC and yC. The image is median-filtered with
        /// size 3 and split at the mid-level between its darkest and brightest pixel; for example,
        /// Low 20 and High 220 give level 120. The first region that passes the shape test wins.
        /// With mode 1 the old annotations are replaced by a circle and a cross on outImage.
        /// </summary>
        private bool MeasureCenterXy(ImageDocument inImage, ImageDocument outImage, int mode, double diameter,
                                                    out double xC, out double yC)
        {
            bool state = false;
            xC = 0;
            yC = 0;
            // This test is also false for null, so a null image goes straight to the failure
            // message.
            if (inImage is ImageDocument)
            {
                ImageAccessorCollection coll = inImage.CreateAccessor().Split2d();
                ImageAccessor imaAc = coll[0];
                Analyzer2dData data = new Analyzer2dData();
                data.SetImageSize(imaAc, 15);
                Image2d imGrey = data.AddImage("imGrey", imaAc, ImageComponent.Gray);

                // Stored for MoveToCenter, which needs the image centre.
                imgHeight = imGrey.Height;
                imgWidth = imGrey.Width;

                Analyzer2dFunctions functions = new Analyzer2dFunctions(data);
                Functions2dImageToRegions f2dIr = functions.FunctionsImageToRegions;
                Functions2dImageToImage f2dIi = functions.FunctionsImageToImage;

                f2dIi.Median(imGrey, 3);

                Regions2d rgnsObj = data.AddRegions("regs", 2);

                Region2d region = new Region2d();
                region.SetRectangle(0, 0, imGrey.Width, imGrey.Height);
                Measure2dIntensity miScreen = new Measure2dIntensity();
                miScreen.Image = imGrey;
                miScreen.Region = region;
                double Low = miScreen.IntensityMinimum();
                double High = miScreen.IntensityMaximum();
                double level = ((High - Low) / 2) + Low;

                f2dIr.SplitBinary(imGrey, rgnsObj, 0, System.Convert.ToInt32(level));

                Measure2dGeometric gme = data.Measure.Geometric;

                for (int index = 0; index < rgnsObj.Count; index++)
                {
                    Region2d regObj = rgnsObj[index];
                    // The scale is set for every region, so CenterX, CenterY and AreaF come out in
                    // scaled units. The values ending in 1 are used only for drawing and for the
                    // roundness.
                    gme.ScaleX = Scaling.ScaleX;
                    gme.ScaleY = Scaling.ScaleY;
                    gme.Region = regObj;
                    double areaP = gme.AreaF();
                    double areaPPix = gme.Area1();
                    double areaFPix = gme.AreaF1();
                    double cX = gme.CenterX();
                    double cY = gme.CenterY();
                    double cXP = gme.CenterX1();
                    double cYP = gme.CenterY1();
                    double periC = gme.PerimeterConvex1();
                    double CircleR = Math.Sqrt(areaFPix / Math.PI);
                    
                    // protoDia is the diameter of a circle with the same area. Roundness 4πA/P²,
                    // computed with the convex perimeter, is 1 for a perfect circle and smaller
                    // for ragged shapes. A region is accepted if roundness > 0.7 and protoDia lies
                    // within ±10% of diameter, for example 450 to 550 for a diameter of 500.
                    double protoDia = 2.0 * (Math.Sqrt(areaP / Math.PI));
                    double rundheit = (4 * areaPPix * Math.PI) / (periC * periC);

                    if (rundheit > 0.7 && protoDia < diameter * 1.1 && protoDia > diameter * 0.9)
                    {
                        if (mode == 1)
                        {
                            SlideScannerWizardHelper.RemoveAllAnnotations(outImage);
                            SlideScannerWizardHelper.DrawCircle(outImage, "MeasCircle", cXP, cYP, 2 * CircleR, 2 * CircleR, false, Brushes.Lime, LineDrawStyle.Solid, 6);
                            SlideScannerWizardHelper.DrawCenterX(outImage, "x" + index.ToString(), cXP, cYP, 80, Brushes.Red, 2);
                            SlideScannerWizardHelper.DrawCenterY(outImage, "y" + index.ToString(), cXP, cYP, 80, Brushes.Red, 2);
                        }
                        xC = cX;
                        yC = cY;
                        data.Dispose();
                        coll.Dispose();
                        return true;
                    }
                }
                data.Dispose();
                coll.Dispose();
            }
            // Reached only when no region matched or the image was null; it writes the clean-slide
            // message and returns false with a zero centre.
            if (state != true)
            {
                SlideScannerWizardHelper.MessageToImage(outImage, "Clean Geometricslide !", SlideScannerWizardHelper.MessageType.TestNotOk);
                xC = 0;
                yC = 0;
            }
            return false;
        }

        /// <summary>
        /// Finds reference marks in one preview image, labels four of them by X order and derives
        /// the scale scXY from the two outermost. Returns true only when exactly four marks pass
        /// the filters and both checked distances agree within 1%. scXY stays -1 unless four marks
        /// were found.
        /// </summary>
        private bool MeasurePreviewCenterXY(ImageDocument inImage, ImageDocument outImage, out double scXY,
                                                        out Vector p1, out Vector p2, out Vector p3)
        {
            bool state = false;
            scXY = -1;
            p1 = new Vector(0.0, 0.0);
            p2 = new Vector(0.0, 0.0);
            p3 = new Vector(0.0, 0.0);

            Vector pTemp = new Vector(0.0, 0.0);

            if (inImage is ImageDocument)
            {
                ImageAccessorCollection coll = inImage.CreateAccessor().Split2d();
                ImageAccessor imaAc = coll[0];
                Analyzer2dData data = new Analyzer2dData();
                data.SetImageSize(imaAc, 15);
                Image2d imGrey = data.AddImage("imGrey", imaAc, ImageComponent.Gray);

                Analyzer2dFunctions f = new Analyzer2dFunctions(data);
                Functions2dImageToRegions i2r = f.FunctionsImageToRegions;

                Region2d reg = new Region2d();
                Regions2d rgns = new Regions2d("regs", 0);

                rgns = data.AddRegions("regs", 2);

                Region2d region = new Region2d();
                // Threshold statistics come only from the central half of the image; a 2000×1500
                // image uses the rectangle at (500, 375) of size 1000×750. The level sits a
                // quarter of the way from darkest to brightest, so Low 40 and High 200 give 80.
                region.SetRectangle(imGrey.Width / 4, imGrey.Height / 4, imGrey.Width / 2, imGrey.Height / 2);

                Measure2dIntensity miScreen = new Measure2dIntensity(imGrey);
                miScreen.Region = region;
                double Low = miScreen.IntensityMinimum();
                double High = miScreen.IntensityMaximum();
                double level = ((High - Low) / 4) + Low; 
                Log.Info(string.Format("Segmetation Low: {0} High: {1} Level: {2} ", Low, High, level));

                i2r.SplitBinary(imGrey, rgns, 0, level);

                Measure2dGeometric gme = data.Measure.Geometric;

                // A scale of 1 keeps all geometry in preview pixels.
                gme.ScaleX = 1;
                gme.ScaleY = 1;

                // Only marks whose centre lies strictly inside this rectangle count, that is X
                // between 830 and 1870 and Y between 581 and 1331. The same rectangle is drawn in
                // BeginStepCore and ScanPreview.
                int left = 2 * 415; int top = 581; int width = 2 * 520; int height = 2 * 375;
                SlideScannerWizardHelper.DrawRect(outImage, "Test", left, top, width, height, String.Empty, Brushes.Red, LineDrawStyle.DashDot, 3);

                gme.Frame.FrameMode = FrameMode.Outside;

                int ind = 0;
                double xMax = imGrey.Width;
                double xMaxMax = 0;
                // One row per region is enough, because ind never exceeds the number of regions.
                double[,] coordsTemp = new double[rgns.Count, 3];

                for (int index = 0; index < rgns.Count; index++)
                {
                    reg = rgns[index];
                    gme.Frame.FrameMode = FrameMode.Outside;
                    gme.Region = reg;

                    double cXT = gme.AcpX();
                    double cYT = gme.AcpY();

                    double cX = gme.CenterX1();
                    double cY = gme.CenterY1();

                    double areaPPix = gme.AreaConvex1();
                    double periC = gme.PerimeterConvex1();

                    double Radius = Math.Sqrt(areaPPix / Math.PI);

                    double areaPPixStd = gme.Area1();
                    double rundheit = (4 * areaPPixStd * Math.PI) / (periC * periC);

                    if (cXT > left && cYT > top && cXT < width + left && cYT < height + top)
                    {
                        double areaContour = gme.AreaConvex1();
                        // Marks must also have a convex area of 70 to 800 pixels and a roundness
                        // above 0.8.
                        if (areaContour > 70 && areaContour < 800 && rundheit > 0.8)
                        {
                            string drw = "obj" + index;
                            SlideScannerWizardHelper.DrawCircle(outImage, drw, cX, cY, Radius * 2, Radius * 2, true, Brushes.Red, LineDrawStyle.Solid, 1);
                            SlideScannerWizardHelper.DrawCenterX(outImage, "x" + ind.ToString(), cX, cY, 80, Brushes.Red, 1);
                            SlideScannerWizardHelper.DrawCenterY(outImage, "y" + ind.ToString(), cX, cY, 80, Brushes.Red, 1);

                            coordsTemp[ind, 0] = cX;
                            coordsTemp[ind, 1] = cY;
                            coordsTemp[ind, 2] = areaPPix;

                            // During the loop, p3 keeps the mark with the smallest X and pTemp the
                            // one with the largest X.
                            if (cX < xMax)
                            {
                                xMax = cX;
                                p3.X = cX;
                                p3.Y = cY;
                            }
                            if (cX > xMaxMax)
                            {
                                xMaxMax = cX;
                                pTemp.X = cX;
                                pTemp.Y = cY;
                            }
                            ind++;
                        }
                    }
                }
                // With exactly four marks, p1 becomes the largest X other than pTemp and p2 the
                // smallest X other than p3, so from left to right the order is p3, p2, p1, pTemp.
                // Example: X values 900, 1100, 1500 and 1800 give p3 = 900, p2 = 1100, p1 = 1500
                // and pTemp = 1800. A mark with exactly the same X as pTemp or p3 is skipped in
                // that search.
                if (ind == 4)
                {
                    xMaxMax = 0.0;
                    xMax = pTemp.X;
                    for (int index = 0; index < 4; index++)
                    {
                        if (coordsTemp[index, 0] != pTemp.X)
                        {
                            if (coordsTemp[index, 0] > xMaxMax)
                            {
                                xMaxMax = coordsTemp[index, 0];
                                p1.X = coordsTemp[index, 0];
                                p1.Y = coordsTemp[index, 1];
                            }
                        }
                        if (coordsTemp[index, 0] != p3.X)
                        {
                            if (coordsTemp[index, 0] < xMax)
                            {
                                xMax = coordsTemp[index, 0];
                                p2.X = coordsTemp[index, 0];
                                p2.Y = coordsTemp[index, 1];
                            }
                        }
                    }
                    SlideScannerWizardHelper.DrawText(outImage, "p1", p1.X + 25, p1.Y + 25, 60, Brushes.Green, Brushes.Transparent, "P1");
                    SlideScannerWizardHelper.DrawText(outImage, "p2", p2.X + 25, p2.Y + 25, 60, Brushes.Green, Brushes.Transparent, "P2");
                    SlideScannerWizardHelper.DrawText(outImage, "p3", p3.X + 25, p3.Y + 25, 60, Brushes.Green, Brushes.Transparent, "P3");
                    SlideScannerWizardHelper.DrawText(outImage, "p4", pTemp.X + 25, pTemp.Y + 25, 60, Brushes.Green, Brushes.Transparent, "(P4)");

                    SlideScannerWizardHelper.DrawText(outImage, "line", ((p3.X - pTemp.X) / 2) + pTemp.X, ((p3.Y - pTemp.Y) / 2) + pTemp.Y - 50, 50, Brushes.Green, Brushes.Transparent, "Scaling Reference");
                    SlideScannerWizardHelper.DrawLine(outImage, "line", p3.X, p3.Y, pTemp.X, pTemp.Y, 1, String.Empty, Brushes.Red, 48);

                    double diffX = p3.X - pTemp.X;
                    double diffY = p3.Y - pTemp.Y;
                    double refHoriz = Math.Sqrt(diffX * diffX + diffY * diffY);

                    // scXY is the reference length sqrt(30² + 1²)·1000 ≈ 30016.7 divided by the
                    // pixel distance from p3 to pTemp; for example, 1500 pixels give about 20.01
                    // units per pixel.
                    double pix = Math.Sqrt((30.0 * 30.0 + 1.0 * 1.0) * 1000 * 1000);
                    scXY = (double)pix / refHoriz;

                    // After scaling by scXY, the p3–p1 distance is checked against sqrt(15.5² +
                    // 15²)·1000 ≈ 21569.7 and the p1–p2 distance against sqrt(250)·1000 ≈ 15811.4.
                    // Either one off by more than 1% fails the check.
                    double pixVertical = Math.Sqrt((15.5 * 15.5 + 15.0 * 15.0) * 1000 * 1000);

                    double diffHorizX = Math.Abs(p3.X - p1.X);
                    double diffHorizY = Math.Abs(p3.Y - p1.Y);
                    double distanceHoriz = (Math.Sqrt(diffHorizX * diffHorizX + diffHorizY * diffHorizY) * scXY);
                    double legth1 = Math.Sqrt(250) * 1000;


                    diffHorizX = Math.Abs(p1.X - p2.X);
                    diffHorizY = Math.Abs(p1.Y - p2.Y);
                    double distanceVert = (Math.Sqrt(diffHorizX * diffHorizX + diffHorizY * diffHorizY) * scXY);

                    double quotientHoriz = pixVertical - distanceHoriz;
                    double percentHoriz = (100.0 * quotientHoriz) / pixVertical;

                    double quotientVert = legth1 - distanceVert;
                    double percentVert = (100.0 * quotientVert) / legth1;
                    if (Math.Abs(percentHoriz) > 1 | Math.Abs(percentVert) > 1)
                    {
                        state = false;
                    }
                    else
                    {
                        state = true;
                    }
                }
                else
                {
                    string message = String.Format("please clean the calibration slide !");
                    SlideScannerWizardHelper.MessageToImage(outImage, message, SlideScannerWizardHelper.MessageType.Info);
                    state = false;
                }
                // The analysis objects are disposed on both the four-mark path and the other path.
                imGrey.Dispose(); data.Dispose(); imaAc.Dispose(); coll.Dispose();
            }
            return state;
        }

        /// <summary>
        /// Runs the whole calibration from the command. On Pollux a failed preview ends the run
        /// before the scan camera is touched. Otherwise the stage moves to the scan position, the
        /// scan camera goes live and GetThreePositons decides the result; the StatusMessage and
        /// StatusColor it sets are overwritten here.
        /// </summary>
        private bool RunCoordsOriginCalibration()
        {
            bool result = true;

            if (Devices.IsPollux)
            {
                result = ScanPreview();
            }
            if (result)
            {
                if (Devices.IsPollux)
                {
                    SlideScannerWizardHelper.MessageToImage(Wizard.Image, "Preview measurement(p1-p3)", SlideScannerWizardHelper.MessageType.Info);
                    StatusMessage = "Preview measurement(p1-p3)";
                    StatusColor = Brushes.Green;
                }
                Devices.MoveToScanPosition(OpticArray.GeomSlide, false, false);
                Wizard.ActivateCameraImage(Devices.ScanCamera, true);
                Devices.ScanCamera.StartLive();
                // When draft scaling is available, the camera and lamp take the draft values and
                // the stage starts from the stored circle centre.
                if (OpticArray.HaveDraftScaling == true)
                {
                    Devices.SetExposure(Devices.ScanCamera, DraftScaling.DraftExposure, false);
                    Devices.SetLampIntensity(Devices.TlLamp, DraftScaling.DraftIntensity, false);
                    Devices.SetFocus(OpticArray[0].FocusPosition, false);
                    Devices.MoveAbs(Wizard.OpticArray.CircleCenter.Value, false);
                }
                Wizard.ActivateDraftScaling();
                // result is reset so that only GetThreePositons decides success.
                result = false;

                double x1, y1, x2, y2, x3, y3;

                GetThreePositons(out x1, out y1, out x2, out y2, out x3, out y3, out result);
                if (result)
                {
                    SlideScannerWizardHelper.MessageToImage(Wizard.Image, "Scan measurment(p1-p3) ok", SlideScannerWizardHelper.MessageType.Info);
                    StatusMessage = "Scan measurment(p1-p3) ok";
                    StatusColor = Brushes.Green;
                    // Writes the returned positions back into OpticArray; they match what
                    // GetThreePositons already stored there on this path.
                    OpticArray.ScanP1 = new Vector(x1, y1);
                    OpticArray.ScanP2 = new Vector(x2, y2);
                    OpticArray.ScanP3 = new Vector(x3, y3);
                }
                else
                {
                    SlideScannerWizardHelper.MessageToImage(Wizard.Image, "Scan measurment(p1-p3) not ok", SlideScannerWizardHelper.MessageType.TestNotOk);
                    StatusMessage = "Scan measurment(p1-p3) not ok";
                    StatusColor = Brushes.OrangeRed;
                }
            }
            else
            {
                SlideScannerWizardHelper.MessageToImage(Wizard.Image, "Preview measurement(p1-p3) not ok", SlideScannerWizardHelper.MessageType.TestNotOk);
                StatusMessage = "Preview measurement(p1-p3) not ok";
                StatusColor = Brushes.OrangeRed;
            }
            return result;
        }

        /// <summary>
        /// Captures one preview image of the calibration slide and measures it with
        /// MeasurePreviewCenterXY. The scan camera's live view is stopped first. The preview camera
        /// runs full frame at lamp intensity 100 with auto-exposure inside the blue frame and a
        /// white balance, then a single image is snapped and live view stops before the analysis.
        /// On success the scale and P1–P3 in preview pixels go into OpticArray; on failure
        /// OpticArray is left unchanged.
        /// </summary>
        private bool ScanPreview()
        {
            bool ok = false;

            if (Devices.ScanCamera.IsLiveRunning)
                Devices.ScanCamera.StopLive();

            SelectedCamera = Devices.PreviewCamera;
            Wizard.ActivateCameraImage(SelectedCamera, true);
            Devices.SetCameraToFullFrame(SelectedCamera);

            Devices.MoveToPreviewPosition(OpticArray.GeomSlide, false);
            Devices.SetLampIntensity(Devices.PreviewLampTl, 100.0, true);
            Devices.StartLive(SelectedCamera);

            int left = 950, top = 650, width = 1180, height = 600;
            SlideScannerWizardHelper.DrawRect(CameraImageDocument, "exposureframe", left, top, width, height, "", Brushes.Blue, LineDrawStyle.Dash, 4);
            Rect r = new Rect(left, top, width, height);
            SelectedCamera.AutoExposureFrameRectangle = r;
            this.Devices.CalculateExposureTime(SelectedCamera);
            OpticArray.PreviewExposure = SelectedCamera.ExposureTime;
            left = 2 * 415; top = 581; width = 2 * 520; height = 2 * 375;
            SlideScannerWizardHelper.DrawRect(CameraImageDocument, "Test2", left, top, width, height, string.Empty, Brushes.Red, LineDrawStyle.DashDot, 3);
            OpticArray.PreviewExposure = SelectedCamera.ExposureTime;
            this.Devices.CalcWhiteBalancePreview();
            SlideScannerWizardHelper.Wait(100);

            Wizard.SnapPreviewImage(true);
            Devices.PreviewCamera.StopLive();
            SlideScannerWizardHelper.Wait(100);

            SlideScannerWizardHelper.MessageToImage(Wizard.Image, "Get reference coords 1-3", SlideScannerWizardHelper.MessageType.Info);

            Vector p1;
            Vector p2;
            Vector p3;
            double scXY = 0;
            ok = MeasurePreviewCenterXY(Wizard.Image, Wizard.Image, out scXY, out p1, out p2, out p3);

            if (ok)
            {
                OpticArray.PreviewScaleXY = scXY;
                OpticArray.PreviewP1 = new Vector(p1.X, p1.Y);
                OpticArray.PreviewP2 = new Vector(p2.X, p2.Y);
                OpticArray.PreviewP3 = new Vector(p3.X, p3.Y);
            }
            return ok;
        }
        #endregion
    }
}
