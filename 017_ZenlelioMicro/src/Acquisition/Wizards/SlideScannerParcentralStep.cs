/*
 * Runs a parcentral calibration for each objective of the scan camera. It snaps images, finds a
 * round target in them and drives the stage until the target sits in the image centre.
 * ParCentralAdjust walks the objectives in order and repeats MoveToCenter and MeasureCenterXY
 * until the residual offset is small. It stores each centre in OpticArray, mirrors the values into
 * bindable properties, and checks the overall spread. MeasureCenterXY records the image size in
 * shared fields, and MoveToCenter reads them to compute its move, so measuring must come before
 * moving. A separate command pushes the offset string built by OpticArray to the objective changer
 * configuration.
 */
using System;
using System.Windows.Input;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Resources;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Apl;
using System.Windows;
using System.Text;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// With this calibration step the parcentral calibration is done objective by objective 
    /// </summary>
    internal class SlideScannerParcentralStep : SlideScannerWizardStep
    {
        /// <summary>
        /// Pixel size of the last image measured by MeasureCenterXY. MoveToCenter reads it to find
        /// the image centre in scaled units, so it holds the previous image's size until the first
        /// measurement has run.
        /// </summary>
        double imgHeight;
        double imgWidth;
        /// <summary>
        /// Created lazily by the command getters below, so every read of a command property returns
        /// the same instance.
        /// </summary>
        private RelayCommand parcentralCommand;
        private RelayCommand writeToMtbCommand;
        /// <summary>
        /// The optic/delta triples hold one objective each for slots 0 to 4. The delta fields are
        /// filled in ParCentralAdjust as the offset from the last objective's centre.
        /// </summary>
        string optic0;
        double deltaX0;
        double deltaY0;
        string optic1;
        double deltaX1;
        double deltaY1;
        string optic2;
        double deltaX2;
        double deltaY2;
        string optic3;
        double deltaX3;
        double deltaY3;
        string optic4;
        double deltaX4;
        double deltaY4;
        /// <summary>
        /// Measured stage centre per objective slot. ParCentralAdjust copies these from
        /// OpticArray[i].CenterX/CenterY.
        /// </summary>
        double stageX0;
        double stageX1;
        double stageX2;
        double stageX3;
        double stageX4;
        double stageY0;
        double stageY1;
        double stageY2;
        double stageY3;
        double stageY4;

        internal SlideScannerParcentralStep(SlideScannerCalibrationWizard parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            
        }

        /// <summary>
        /// Next stays disabled while the step sets up the camera and stage. At the end it is
        /// enabled only if an earlier run left OpticArray.HaveParcentral set.
        /// </summary>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            string content = "Run parcentral calibration ";
            SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, content, SlideScannerWizardHelper.MessageType.TestOK);
            this.CanMoveToNextStep = false;
            base.BeginStepCore(stepOptions);

            // IsRunning is raised only around the move to the geometry-slide scan position, and
            // only when Devices.IsPollux is true.
            if (Devices.IsPollux)
            {
                IsRunning = true;
                Devices.MoveToScanPosition(OpticArray.GeomSlide, false, false);
                IsRunning = false;
            }

            SelectedCamera = Devices.ScanCamera;
            Wizard.ActivateCameraImage(Devices.ScanCamera, true);
            
            // ParCentralAdjust uses the same calibration position, so every run starts from the
            // same slide spot.
            MoveToCalPosition(28000, 2500);

            // Replaces the first banner with a status that reflects whether a calibration is
            // already stored: TestOK if one is, Info if not.
            if (OpticArray.HaveParcentral)
            {
                content = "Parcentral calibration ";
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, content, SlideScannerWizardHelper.MessageType.TestOK);
            }
            else
            {
                content = "Run parcentral calibration ";
                SlideScannerWizardHelper.MessageToImage(this.CameraImageDocument, content, SlideScannerWizardHelper.MessageType.Info);
            }

            this.CanMoveToNextStep = OpticArray.HaveParcentral;
            this.CanMoveToPreviousStep = true;
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {


            // After the base step ends, the stage returns to objective 0's stored centre and
            // focus. This leaves the stage where the first objective sees the target.
            base.EndStepCore(stepOptions);

            this.Devices.MoveAbs(OpticArray[0].CenterX, OpticArray[0].CenterY, false );
            this.Devices.SetFocus(OpticArray[0].FocusPosition, false);
        }

        #region parfocal/parcentral command
        /// <summary>
        /// Runs ParCentralAdjust through RunParcentralCalibration, which also updates
        /// OpticArray.HaveParcentral with the result.
        /// </summary>
        public ICommand RunParcentralCalibrationCommand
        {
            get
            {
                if (parcentralCommand == null)
                {
                    this.parcentralCommand = MakeSaveRunCommand(c => RunParcentralCalibration(), null);
                }
                return parcentralCommand;
            }
        }

        /// <summary>
        /// Builds the parfocal/parcentral string from OpticArray and sends it to the devices.
        /// Unlike the calibration, it does not check HaveParcentral first.
        /// </summary>
        public ICommand RunWriteParfocalToMtbCommand
        {
            get
            {
                if (writeToMtbCommand == null)
                {
                    this.writeToMtbCommand = MakeSaveRunCommand(c => WriteParfocalParcentralValuesToMtb(c), null);
                }
                return writeToMtbCommand;
            }
        }
        #endregion

        #region propertys

        /// <summary>
        /// These setters raise no change notification. ParCentralAdjust writes the fields and calls
        /// OnPropertyChanged itself so the bound view updates.
        /// </summary>
        public double DeltaX0 { get { return deltaX0; } set { deltaX0 = value; } }
        public double DeltaX1 { get { return deltaX1; } set { deltaX1 = value; } }
        public double DeltaY0 { get { return deltaY0; } set { deltaY0 = value; } }
        public double DeltaY1 { get { return deltaY1; } set { deltaY1 = value; } }
        public string Optic0 { get { return optic0; } set { optic0 = value; } }
        public string Optic1 { get { return optic1; } set { optic1 = value; } }
        public string Optic2 { get { return optic2; } set { optic2 = value; } }
        public double DeltaX2 { get { return deltaX2; } set { deltaX2 = value; } }
        public double DeltaY2 { get { return deltaY2; } set { deltaY2 = value; } }
        public string Optic3 { get { return optic3; } set { optic3 = value; } }
        public double DeltaX3 { get { return deltaX3; } set { deltaX3 = value; } }
        public double DeltaY3 { get { return deltaY3; } set { deltaY3 = value; } }
        public string Optic4 { get { return optic4; } set { optic4 = value; } }
        public double DeltaX4 { get { return deltaX4; } set { deltaX4 = value; } }
        public double DeltaY4 { get { return deltaY4; } set { deltaY4 = value; } }
        public double StageX0 { get { return stageX0; } set { stageX0 = value; } }
        public double StageX1 { get { return stageX1; } set { stageX1 = value; } }
        public double StageX2 { get { return stageX2; } set { stageX2 = value; } }
        public double StageX3 { get { return stageX3; } set { stageX3 = value; } }
        public double StageY0 { get { return stageY0; } set { stageY0 = value; } }
        public double StageY1 { get { return stageY1; } set { stageY1 = value; } }
        public double StageY2 { get { return stageY2; } set { stageY2 = value; } }
        public double StageY3 { get { return stageY3; } set { stageY3 = value; } }
        public double StageX4 { get { return stageX4; } set { stageX4 = value; } }
        public double StageY4 { get { return stageY4; } set { stageY4 = value; } }
        #endregion

        #region helper

        /// <summary>
        /// Takes one picture, finds the target and makes a single relative stage move toward
        /// centring it. It returns false if no target passes the filters in MeasureCenterXY, and
        /// then no move is made. The caller re-measures afterwards because one move may not be
        /// exact.
        /// </summary>
        public bool MoveToCenter(double diameter, double scaleX, double scaleY)
        {

            bool found = false;
            double nr = OpticArray.Rotation;

            // Live mode is switched off before snapping, with a short wait, so the snapped frame
            // is a still image.
            if (Wizard.ScanCamera.LiveSpeed != 0)
            {
                Wizard.ScanCamera.LiveSpeed = 0;
            }
            SlideScannerWizardHelper.Wait(100);
            Wizard.SnapImage(false);
            
            double xC;
            double yC;
            double deltaMax;
            double dx;
            double dy;

            // Mode 1 returns the target centre from CenterX()/CenterY() together with scaled
            // offsets. It also updates imgWidth/imgHeight, which the next lines need.
            found = MeasureCenterXY(Devices.SnapScan(), CameraImageDocument, 1, diameter, scaleX, scaleY, out xC, out yC, out deltaMax, out dx, out dy);

            if (found)
            {
                // Only a zero X centre is skipped, so a found target with xC equal to 0 causes no
                // move.
                if (xC != 0)
                {
                    // The offset from the image centre is in scaled units: half the pixel width
                    // times the scale, minus the target centre.
                    double offx = imgWidth * scaleX / 2 - xC;
                    double offy = imgHeight * scaleY / 2 - yC;
                    double dtr = Math.Sqrt((offx * offx) + (offy * offy));
                    double rr = offy / offx;
                    // Rotates the offset vector by OpticArray.Rotation (nr). With nr = 0 the angle
                    // math returns the offset itself: offx = 30, offy = -40 gives dtr = 50 and dph
                    // ≈ 2.498 rad, so repr = 50·sin = 30 and repu = 50·cos = -40.
                    double dph = (0.5 * Math.PI) - Math.Atan(rr) + nr;
                    double repr = (dtr * Math.Sin(dph));
                    double repu = (dtr * Math.Cos(dph));
                    double deltx;
                    double delty;
                    // Atan loses the quadrant when offx is negative, because repr then comes out
                    // as |offx|. Flipping both signs here restores the direction. DirX/DirY then
                    // map image axes to stage axes.
                    if (offx < 0)
                    {
                        deltx = repr * -DirX;
                        delty = repu * -DirY;
                    }
                    else
                    {
                        deltx = repr * DirX;
                        delty = repu * DirY;

                    }
                    Devices.MoveRel(deltx, delty);

                }
            }
            return found;
        }

        /// <summary>
        /// Calibrates every objective in OpticArray order. For each, it applies the optical
        /// setting, runs autofocus and centres the target to within 0.3 in scaled units. Then it
        /// records the stage centre and draft scaling. It returns false on cancel, on a lost
        /// target, or when the spread of centres exceeds 500 in X or Y. Objectives done before a
        /// failure keep their new centres and IsXYAdjusted flag.
        /// </summary>
        public bool ParCentralAdjust()
        {

            Devices.StartLive(Devices.ScanCamera);
            MoveToCalPosition(28000, 2500);
            double xC;
            double yC;
            // The current Scaling is taken as the scale of objective 0. Other objectives' scales
            // are derived from it through the magnification ratio.
            double scaleRefX = Scaling.ScaleX;
            double scaleRefY = Scaling.ScaleY;
            double scX = scaleRefX;
            double scY = scaleRefY;
            SlideScannerWizardHelper.Wait(200);

            // The min/max range starts at the stage position on the calibration spot, before any
            // objective is centred. That position is therefore part of the spread checked at the
            // end.
            Vector stage = Devices.GetXYPosition();
            double xmax = stage.X;
            double xmin = xmax;
            double ymax = stage.Y;
            double ymin = ymax;
 
            double referenceFactor = OpticArray[0].Magnification;
            double factor = 1;
            double deltaMax;
            double dx;
            double dy;
            double magDevider;

            bool found = false;

            for (int i = 0; i < OpticArray.Count; i++)
            {
                if (SlideScannerWizardHelper.Cancel)
                {
                    return false;
                }
                magDevider = OpticArray[i].Magnification / referenceFactor;

                Wizard.RealizeOpticalSetting(i);
                Devices.CalcWhiteBalance(Devices.ScanCamera);
                SlideScannerWizardHelper.Wait(100);

                factor = OpticArray[i].Magnification;

                // Magnifications of 10 and below use the frame autofocus variant; higher ones use
                // the plain fine autofocus.
                if (factor <= 10)
                {
                    Devices.RunAutofocusFineMSCFrame();
                }
                else
                {
                    Devices.RunAutofocusFineMSC();
                }

                scX = scaleRefX / magDevider;
                scY = scaleRefY / magDevider;

                // deltaTarget starts at 100, above the 0.3 target, so the loop always runs at
                // least once. The loop ends when the re-measured deltaMax is at most 0.3, when the
                // target is lost, or after 10 rounds.
                double deltaTarget = 100;
                double xDeltaCorect = 0;
                double yDeltaCorrect = 0;
                double dtarget = 0.3;

                int timeout = 0;

                // Expected target diameter, in the same scaled units as the geometric
                // measurements. MeasureCenterXY accepts shapes within 45 to 55.
                double diam = 50;
                while (deltaTarget > dtarget)
                {
                    found = MoveToCenter(diam, scX, scY);
                    if (!found)
                    {
                        break;
                    }
                    // Re-measures after the move. deltaTarget receives deltaMax, the larger
                    // absolute X or Y residual, and the residuals are used below to correct the
                    // recorded centre.
                    found = MeasureCenterXY(Devices.SnapScan(), CameraImageDocument, 1, diam, scX, scX, out xC, out yC, out deltaTarget, out xDeltaCorect, out yDeltaCorrect);
                    if (!found)
                    {
                        break;
                    }
                    timeout++;

                    // Reaching 10 rounds only shows the residual. found stays true, so the
                    // objective is still accepted with the last position.
                    if (timeout == 10)
                    {
                        SlideScannerWizardHelper.MessageToImage(CameraImageDocument, "Parcentral correction above target = " + deltaTarget.ToString("0.00") + " µm, target was " + dtarget.ToString("0.00"), SlideScannerWizardHelper.MessageType.TestOK);
                        break;
                    }

                }

                if (!found)
                {
                    SlideScannerWizardHelper.MessageToImage(CameraImageDocument, "Parcentral adjustment does not work , please clean Calbration Slide and run Test again !", SlideScannerWizardHelper.MessageType.Info);
                    return found;
                }

                SlideScannerWizardHelper.Wait(200);
                stage = Devices.GetXYPosition();
                // The stage position alone is not the centre. The remaining residual, mapped
                // through -DirX/-DirY, is added so the stored centre is where the target would be
                // exactly centred.
                double cx = stage.X + (xDeltaCorect) * -DirX;
                double cy = stage.Y + (yDeltaCorrect) * -DirY;
                OpticArray[i].CenterX = cx;
                OpticArray[i].CenterY = cy;
                OpticArray[i].IsXYAdjusted = true;

                // Only slots 0 to 4 have bindable properties. Objectives with a higher index are
                // still stored in OpticArray and counted in the spread, but are not shown.
                switch (i)
                {
                    case 0:
                        optic0 = OpticArray[0].Name; OnPropertyChanged("Optic0");
                        stageX0 = OpticArray[i].CenterX; OnPropertyChanged("StageX0");
                        stageY0 = OpticArray[i].CenterY; OnPropertyChanged("StageY0");
                        break;
                    case 1:
                        optic1 = OpticArray[1].Name; OnPropertyChanged("Optic1");
                        stageX1 = OpticArray[i].CenterX; OnPropertyChanged("StageX1");
                        stageY1 = OpticArray[i].CenterY; OnPropertyChanged("StageY1");
                        break;
                    case 2:
                        Optic2 = OpticArray[2].Name; OnPropertyChanged("Optic2");
                        stageX2 = OpticArray[i].CenterX; OnPropertyChanged("StageX2");
                        stageY2 = OpticArray[i].CenterY; OnPropertyChanged("StageY2");
                        break;
                    case 3:
                        Optic3 = OpticArray[3].Name; OnPropertyChanged("Optic3");
                        stageX3 = OpticArray[i].CenterX; OnPropertyChanged("StageX3");
                        stageY3 = OpticArray[i].CenterY; OnPropertyChanged("StageY3");
                        break;
                    case 4:
                        Optic4 = OpticArray[4].Name; OnPropertyChanged("Optic4");
                        stageX4 = OpticArray[i].CenterX; OnPropertyChanged("StageX4");
                        stageY4 = OpticArray[i].CenterY; OnPropertyChanged("StageY4");
                        break;

                }

                // Running bounding box of all objective centres (plus the start position) for the
                // spread check after the loop.
                if (xmax < OpticArray[i].CenterX)
                {
                    xmax = OpticArray[i].CenterX;
                }
                if (xmin > OpticArray[i].CenterX)
                {
                    xmin = OpticArray[i].CenterX;
                }
                if (ymax < OpticArray[i].CenterY)
                {
                    ymax = OpticArray[i].CenterY;
                }
                if (ymin > OpticArray[i].CenterY)
                {
                    ymin = OpticArray[i].CenterY;
                }


                // A missing DraftScaling object is created before the scales are set. Otherwise
                // the values go through the DraftScaleX/DraftScaleY properties of the existing
                // entry.
                if (OpticArray[i].DraftScaling == null)
                {
                    OpticArray[i].DraftScaling = new SlideScannerScalingData();
                    OpticArray[i].DraftScaling.ScaleX = scX;
                    OpticArray[i].DraftScaling.ScaleY = scY;
                }
                else
                {
                    OpticArray[i].DraftScaleX = scX;
                    OpticArray[i].DraftScaleY = scY;
                }


                // Clears this objective's overlays so the next objective's image starts without
                // them.
                SlideScannerWizardHelper.RemoveAllAnnotations(this.CameraImageDocument);
            }
            // The last objective in OpticArray is the reference point. Its own delta is always 0,
            // and example centres of (1012, 1995) against a reference of (1000, 2000) give a delta
            // of (12, -5).
            double sx0 = OpticArray[OpticArray.Count - 1].CenterX;
            double sy0 = OpticArray[OpticArray.Count - 1].CenterY;



            for (int i = 0; i < OpticArray.Count; i++)
            {

                SlideScannerWizardStep.Log.Info(string.Format(" Optic:{0} X:{1} Y:{2}", OpticArray[i].Name, OpticArray[i].CenterX, OpticArray[i].CenterY));

                switch (i)
                {
                    case 0:
                        deltaX0 = OpticArray[i].CenterX - sx0;
                        deltaY0 = OpticArray[i].CenterY - sy0;
                        OnPropertyChanged("DeltaX0");
                        OnPropertyChanged("DeltaY0");
                        break;
                    case 1:
                        deltaX1 = OpticArray[i].CenterX - sx0;
                        deltaY1 = OpticArray[i].CenterY - sy0;
                        OnPropertyChanged("DeltaX1");
                        OnPropertyChanged("DeltaY1");
                        break;
                    case 2:
                        deltaX2 = OpticArray[i].CenterX - sx0;
                        deltaY2 = OpticArray[i].CenterY - sy0;
                        OnPropertyChanged("DeltaX2");
                        OnPropertyChanged("DeltaY2");
                        break;
                    case 3:
                        deltaX3 = OpticArray[i].CenterX - sx0;
                        deltaY3 = OpticArray[i].CenterY - sy0;
                        OnPropertyChanged("DeltaX3");
                        OnPropertyChanged("DeltaY3");

                        break;
                    case 4:
                        deltaX4 = OpticArray[i].CenterX - sx0;
                        deltaY4 = OpticArray[i].CenterY - sy0;
                        OnPropertyChanged("DeltaX4");
                        OnPropertyChanged("DeltaY4");
                        break;

                }

            }



            // Restores objective 0's optics, white balance and stored centre so the wizard ends on
            // the first objective at the target.
            Wizard.RealizeOpticalSetting(0);
            Devices.CalcWhiteBalance(Devices.ScanCamera);
            SlideScannerWizardHelper.Wait(300);
            this.Devices.MoveAbs(OpticArray[0].CenterX, OpticArray[0].CenterY, false);

            // The spread is max minus min per axis. Example: X centres of 980 and 1600 give 620,
            // which is above 500, so the run fails even if Y is within range.
            double dmax = xmax - xmin;
            double dmay = ymax - ymin;
            string dmaxx = dmax.ToString("0.0") + " µm X-delta max ";
            string dmayy = dmay.ToString("0.0") + " µm Y-delta max ";

            if (dmax > 500 || dmay > 500)
            {
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, "Parcentral adjustment NOT OK   " + dmaxx + dmayy, SlideScannerWizardHelper.MessageType.TestNotOk);
                return false;
            }
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, "Parcentral adjustment OK   " + dmaxx + dmayy, SlideScannerWizardHelper.MessageType.TestOK);
            return true;
        }

        /// <summary>
        /// Finds the most circular bright blob of the expected size inside a centred search window.
        /// Its result is the blob centre and its offset from the image centre. Mode 1 returns
        /// CenterX()/CenterY() with offsets scaled by scX/scY; other modes return
        /// CenterX1()/CenterY1() with pixel offsets. deltaMax is set only when mode is not 2, which
        /// also gates drawing the overlays. All outputs are zero when nothing is found or the image
        /// is null.
        /// </summary>
        private bool MeasureCenterXY(ImageDocument inImage, ImageDocument outImage,  int mode, double diameter, double scX, double scY, out double xC, out double yC, out double deltaMax, out double dx, out double dy)
        {
            bool found = false;
            xC = 0;
            yC = 0;
            dx = 0;
            dy = 0;
            deltaMax = 0;
            double diamCorrect;
            
            diamCorrect = (diameter / 2) * (diameter / 2);
            SlideScannerWizardHelper.RemoveAllAnnotations(outImage);

            if (inImage != null)
            {
                // Only the first 2D plane of the snapped image is analysed, as the grey channel.
                ImageAccessorCollection imageAccessorCollection = inImage.CreateAccessor().Split2d();
                ImageAccessor accGrey = imageAccessorCollection[0];
                Analyzer2dData analyzer2dData = new Analyzer2dData();
                analyzer2dData.SetImageSize(accGrey, 15);
                Imaging.Primitives.Image2d image2d = analyzer2dData.AddImage("imGrey", accGrey, ImageComponent.Gray);

                Analyzer2dFunctions analyzer2dCmds = new Analyzer2dFunctions(analyzer2dData);
                Functions2dImageToRegions functions2dImageToRgn = analyzer2dCmds.FunctionsImageToRegions;
                Functions2dRegionsToImage functions2dRgnToImage = analyzer2dCmds.FunctionsRegionsToImage;

                Functions2dImageToImage functions2dImageToImage = analyzer2dCmds.FunctionsImageToImage;

                //  erste Sicherheit  Filter 3x3
                functions2dImageToImage.Median(image2d, image2d, 3);

                // mit Threshold alles über 50 % von WEISS als Objekt maerken
                Regions2d regions = analyzer2dData.AddRegions("regs", 2);
                Analyzing.Regions.Region2d region2d = new Analyzing.Regions.Region2d();
                region2d.SetRectangle(0, 0, image2d.Width, image2d.Height);

                Analyzing.Measurement.Measure2dIntensity measure2dIntensity = new Analyzing.Measurement.Measure2dIntensity();
                measure2dIntensity.Image = image2d;
                measure2dIntensity.Region = region2d;
                // The threshold is the midpoint between minimum and maximum intensity over the
                // whole image. Example: 20 and 221 give 120.5, which Convert.ToInt32 rounds to
                // even, giving 120.
                double valMin = measure2dIntensity.IntensityMinimum();
                double valMax = measure2dIntensity.IntensityMaximum();
                double dValue = ((valMax - valMin) / 2) + valMin;
                dValue = Convert.ToInt32(dValue);
                functions2dImageToRgn.SplitBinary(image2d, regions, 0, dValue);

                // Measurement: jetzt von allen Regions Gruppenschwerpunkt
                // messen und von möglichst kreisförmigen prüfen
                Measure2dGeometric measGeom = analyzer2dData.Measure.Geometric;

                measGeom.ScaleX = scX;
                measGeom.ScaleY = scY;
                measGeom.Frame.Width = imgWidth;
                measGeom.Frame.Height = imgHeight;
                
                // The shared size fields are updated from this image here, after measGeom.Frame
                // has already been set from the previous values.
                imgHeight = image2d.Height;
                imgWidth = image2d.Width;

                double rimSize = 450;
                // The window side in scaled units is 450 plus the expected diameter, so a diameter
                // of 50 gives 500.
                double dDia = rimSize + diameter;

                double imgWPhys = imgWidth * scX;
                double imgHPhys = imgHeight * scY;

                double bminx = 0;
                double bminy = 0;

                double bminPx = 0;
                double bminPy = 0;

                double bmaxx = 0;
                double bmaxy = 0;

                // Window side in pixels, computed with scX for both axes.
                double pminX = dDia / scX;

                // If the window would not fit into the image height, the whole image is searched
                // instead.
                if (dDia > imgHPhys)
                {
                    bmaxx = imgWidth;
                    bmaxy = imgHeight;
                    bminPx = 0;
                    bminPy = 0;
                }
                else
                {
                    // Centred window. Example: 2000 px width, scX 0.5 and dDia 500 give a physical
                    // width of 1000, a left offset of 250, bminPx 500 and width 1000 px, so x runs
                    // from 500 to 1500.
                    bminx = (imgWPhys - dDia) / 2;
                    bminy = (imgHPhys - dDia) / 2;

                    bminPx = bminx / scX;
                    bminPy = bminy / scY;

                    bmaxx = pminX;
                    bmaxy = pminX;

                }

                double sarea1Max = 0;
                double cx1Max = 0;
                double cy1Max = 0;
                double cx2Max = 0;
                double cy2Max = 0;
                double rad = 0;

                // Each region is tested against all filters. Among those that pass, the one with
                // the highest circularity wins, and on a tie the earlier one is kept.
                for (int i = 0; i < regions.Count; i++)
                {
                    if (SlideScannerWizardHelper.Cancel)
                    {
                        return found;
                    }

					var region = regions[i];
                    measGeom.Region = region;
                    double area1 = measGeom.Area1();
                    double areaConvex = measGeom.AreaConvex();
                    double xl = measGeom.BoundLeft1();
                    double yt = measGeom.BoundTop1();
                    double cr1 = measGeom.BoundTop1();
                    double cr2 = measGeom.BoundRight1();
                    
                    double areaPerimeter = measGeom.Perimeter1();
                    double ap2e = measGeom.PerimeterCrofton();

                    // Diameter of a circle with the same area as the convex hull, used for the
                    // ±10% size check.
                    double aw5d = Math.Sqrt(areaConvex / Math.PI) * 2;

                    /* IEEE TRANSACTIONS on Pattern Analysis and machine intelligence, VOL. 12, NO. 1, January 1990 */
                    double ShapeFactor = (4 * area1 * Math.PI) / (ap2e * ap2e);
                    // 4πA/P² equals 1 for a perfect circle and drops for other shapes. Candidates
                    // need more than 0.75.
                    double ShapeFactor2 = (4 * area1 * Math.PI) / (areaPerimeter * areaPerimeter);

                    // innerhalb Bounding Rect? wenn nicht, hats den Rand erwischt
                    if (area1 > 200 &&
                        xl > bminPx && yt > bminPy &&
                        cr2 < bmaxx + bminPx && cr1 < bmaxy + bminPy &&
                        ShapeFactor2 > 0.75 &&
                        aw5d < (diameter * 1.1) && aw5d > (diameter * 0.9))
                    {

                        // Radius of the equal-area circle from AreaF1, used only to draw the
                        // fitted circle.
                        double areaF1 = measGeom.AreaF1();
                        double rad2 = Math.Sqrt(areaF1 / Math.PI);
                        if (ShapeFactor2 > sarea1Max)
                        {
                            found = true;
                            sarea1Max = ShapeFactor2;
                            cx1Max = measGeom.CenterX1();
                            cy1Max = measGeom.CenterY1();
                            cx2Max = measGeom.CenterX();
                            cy2Max = measGeom.CenterY();
                            rad = rad2;
                        }
                    }

                }



                if (found)
                {

                    // A positive difX means the target lies left of the image centre, in pixels.
                    // It is converted to scaled units on the next lines.
                    double difX = (imgWidth / 2 - cx1Max);
                    double difY = (imgHeight / 2 - cy1Max);

                    double difXMy = difX * scX;
                    double difYMy = difY * scY;


                    if (mode != 2)
                    {
                        SlideScannerWizardHelper.RemoveAllAnnotations(outImage);
                        SlideScannerWizardHelper.DrawRect(outImage, "frame", bminPx, bminPy, bmaxx, bmaxy, "", Brushes.Chartreuse, LineDrawStyle.Dash, 5);
                        SlideScannerWizardHelper.DrawCenterX(outImage, "x1", cx1Max, cy1Max, 80, Brushes.Red, 2);
                        SlideScannerWizardHelper.DrawCenterY(outImage, "y1", cx1Max, cy1Max, 80, Brushes.Red, 2);
                        SlideScannerWizardHelper.DrawCircle(outImage, "Circle", cx1Max, cy1Max, rad * 2, rad * 2, false, Brushes.Lime, LineDrawStyle.Solid, 4);

                        string ne = "x Delta: " + difXMy.ToString("0.00") + " µm" + "\ny Delta: " + difYMy.ToString("0.00") + " µm";
                        // deltaMax is the larger absolute scaled offset. ParCentralAdjust's loop
                        // compares it with its 0.3 target.
                        deltaMax = Math.Max(Math.Abs(difXMy), Math.Abs(difYMy));

                        SlideScannerWizardHelper.DrawText(outImage, "txt", cx1Max+100, cy1Max+100, 48, Brushes.Red, Brushes.Transparent, ne);
                    }

                    if (mode == 1)
                    {
                        xC = cx2Max;
                        yC = cy2Max;
                        dx = difXMy;
                        dy = difYMy;
                    }
                    else
                    {
                        xC = cx1Max;
                        yC = cy1Max;
                        dx = difX;
                        dy = difY;
                    }
                }


                // The analysis objects are disposed on this path. An early return on cancel inside
                // the region loop does not reach here.
                image2d.Dispose();
                analyzer2dData.Dispose();
                accGrey.Dispose();
                imageAccessorCollection.Dispose();
            }

            return found;
        }

        private void MoveToCalPosition(double distanceX, double distanceY)
        {
            // Distances are passed through unchanged to the wizard's calibration-position move.
            Wizard.MoveToCalPosition(distanceX, distanceY);
        }


        /// <summary>
        /// Stores the outcome in OpticArray.HaveParcentral, so a failed or cancelled run clears the
        /// flag that BeginStepCore uses to enable Next.
        /// </summary>
        private bool RunParcentralCalibration()
        {
            bool found = ParCentralAdjust();

            OpticArray.HaveParcentral = found;

            return found;
        }

		#endregion

		#region util

		/// <summary>
		/// Writes one log line per objective with focus, objective position, lamp, exposure and any
		/// draft or final scaling present.
		/// </summary>
		private void ShowParfocalValues()
		{
			foreach (SlideScannerOpticalData opticalSet in OpticArray)
			{
				StringBuilder sb = new StringBuilder();

				sb.Append(opticalSet.Name)
					.Append(" Focus Pos: ")
					.Append(opticalSet.FocusPosition)
					.Append(" Objective Pos: ")
					.Append(opticalSet.ObjectivePosition)
					.Append(" Lamp Intensity: ")
					.Append(opticalSet.Intensity)
					.Append(" Camera Exposure Time: ")
					.Append(opticalSet.ExposureTime);
				if (opticalSet.DraftScaling != null)
				{
					sb.Append(" Draft X: ")
						.Append(opticalSet.DraftScaleX)
						.Append(" Draft Y: ")
						.Append(opticalSet.DraftScaleY);
				}
				if (opticalSet.Scaling != null)
				{
					sb.Append(" X: ")
						.Append(opticalSet.ScaleX)
						.Append(" Y: ")
						.Append(opticalSet.ScaleY);
				}
				Log.Info(sb.ToString());
			}
		}

		/// <summary>
		/// The span between the objective changer's max and min positions is handed to OpticArray
		/// to build the string. The string is logged before it is sent to the devices. The method
		/// always returns true, whatever the device call does.
		/// </summary>
		private bool WriteParfocalParcentralValuesToMtb(object sender)
		{
			this.OpticArray.UpdateMtbParfocalString(this.Devices.ObjectiveChanger.Configuration.MaxPosition - this.Devices.ObjectiveChanger.Configuration.MinPosition);
			//create the string to set the parfocal/parcentral values in mtb dll
			string parfocalString = this.OpticArray.MtbParfocalString;
			Log.Info("Writing parfocal/parcentral string to MTB");
			Log.Info(parfocalString);
			this.Devices.SetParFocalParcentralValues(parfocalString);
			return true;
		}

		#endregion
    }
}
