/*
 * Measures how far the camera image is turned against the stage axes. It finds a large round
 * target, centres it, shifts the stage along X and reads how far the target's centre drifts in Y.
 * MoveToCenter and DoDraftScaling drive the stage from centres found by MeasureCenterXY, while
 * MeasureImageL finds the target for CheckCameraRotation and then on every tick of a 200 ms
 * DispatcherTimer. The measuring methods share state through fields: image size, target width, the
 * start centre, the sideways shift and the scale factors, so centring and the shift must run
 * before the timer's readings mean anything. The angle is stored on OpticArray, and its change
 * notification sets the pass or fail status and whether the wizard may move on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.ComponentModel;
using System.Xml.Linq;
using System.Windows.Threading;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Graphics;
using ICSharpCode.AvalonEdit.Document;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using System.Xml.Serialization;
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Wizard step that runs the camera-rotation check and exposes its angle, command and camera
    /// selection for binding.
    /// </summary>
    internal class SlideScannerCameraRotationStep : SlideScannerWizardStep
    {
        #region private fields

        /// <summary>
        /// Lock object that RotationTimer_Tick takes with Monitor.TryEnter, so a tick is skipped
        /// while another measurement holds it.
        /// </summary>
        private object isRunning = new object();

        DateTime lastLiveImage;

        /// <summary>
        /// Height and width in pixels of the last image analysed. Every measuring call overwrites
        /// them, and MoveToCenter and CheckCameraRotation read them afterwards to find the image
        /// centre.
        /// </summary>
        private double imgHeight = 0;
        private double imgWidth = 0;
        /// <summary>
        /// Signed pixel distance of the sideways shift made in CheckCameraRotation. While it is
        /// zero, MeasureImageL finds the target but computes no angle.
        /// </summary>
        private double movedLeft = 0d;
        /// <summary>
        /// Bounding width of the last target found, used for the length of the first red guide
        /// line.
        /// </summary>
        private double objectWidth=0d;
        private RelayCommand runRotationCalibrationCommand;

        /// <summary>
        /// Target centre in pixels, measured just before the sideways shift; each later reading is
        /// compared with it to get the angle.
        /// </summary>
        double xStart;
        double yStart;

        /// <summary>
        /// Fires every 200 ms once CheckCameraRotation has drawn its overlay. It is stopped on
        /// cancel, on a camera change and at the end of the step.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer;
        /// <summary>
        /// Scale factors set by RunRotationCalibration before the check starts and applied to the
        /// geometric measurements in MeasureImageL.
        /// </summary>
        double rotScaleX;
        double rotScaleY;

        string cameraName;
        #endregion

  

        internal SlideScannerCameraRotationStep(SlideScannerCalibrationWizard parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
       
        }

        #region public / internal Methods

        /// <summary>
        /// The getter always reads the name from SelectedCamera and caches it in cameraName; the
        /// setter keeps no value and only raises the change notification.
        /// </summary>
        public string CameraName
        {
            get {
                return cameraName = ((Device)SelectedCamera).Name;
             
            }
            set
            {

                OnPropertyChanged("CameraName");
            }
        }
        /// <summary>
        /// Reads and writes the wizard's shared camera. Setting a different camera stops the live
        /// timer, clears overlays, moves to ScanP1 and refocuses when draft scaling exists, then
        /// sets lamp and exposure for that camera and restarts live view. Assigning the camera
        /// already selected does nothing.
        /// </summary>
        public override Camera SelectedCamera
        {
            get {
                return Wizard.SelectedCamera;
            }

            set
            {
                if (Wizard.SelectedCamera != value)
                {
                    // The live reading is stopped first, so no tick measures an image from the
                    // camera being replaced.
                    if (timer != null)
                    {
                        timer.Stop();
                        timer.Tick -= new EventHandler(RotationTimer_Tick);
                    }

                    // Assigned before the lighting branches, because they read SelectedCamera back
                    // from the wizard.
                    Wizard.SelectedCamera = value;

                    if (OpticArray.HaveDraftScaling)
                    {
                        Devices.MoveAbs(OpticArray.ScanP1.X, OpticArray.ScanP1.Y, false);
                        Devices.SetFocus(OpticArray[0].FocusPosition, false);
                    }
                    SlideScannerWizardHelper.RemoveAllAnnotations(CameraImageDocument);
                   

                    // Three lighting presets. The scan camera gets the draft intensity and
                    // exposure, the camera matched by the fixed name gets intensity 1.0 with
                    // exposure 10, and every other camera gets 1.0 and 1.0. Each change is
                    // followed by a pause, and parameters are resynchronised after live view
                    // starts.
                    if (((Device)SelectedCamera).Name == ((Device)Devices.ScanCamera).Name)
                    {
                        Devices.SetLampIntensity(Devices.TlLamp, DraftScaling.DraftIntensity, false);
                        SlideScannerWizardHelper.Wait(300);
                        Devices.SetExposure(SelectedCamera, DraftScaling.DraftExposure, false);
                        SlideScannerWizardHelper.Wait(300);
                        SelectedCamera.StartLive();
                        SlideScannerWizardHelper.Wait(30);
                        ((Device)SelectedCamera).ResynchronizeActualParameters();
                        SlideScannerWizardHelper.Wait(30);
                        Wizard.ActivateCameraImage(SelectedCamera, true);
                    }
                    else if (((Device)SelectedCamera).Name == "Hamamatsu Camera")
                    {
                        Devices.SetLampIntensity(Devices.TlLamp, 1.0, false);
                        SlideScannerWizardHelper.Wait(300);
                        Devices.SetExposure(SelectedCamera, 10, false);
                        SlideScannerWizardHelper.Wait(300);
                        SelectedCamera.StartLive();
                        SlideScannerWizardHelper.Wait(30);
                        ((Device)SelectedCamera).ResynchronizeActualParameters();
                        SlideScannerWizardHelper.Wait(30);
                        Wizard.ActivateCameraImage(SelectedCamera, true);
                    }

                    else
                    {
                        Devices.SetLampIntensity(Devices.TlLamp, 1.0, false);
                        SlideScannerWizardHelper.Wait(300);
                        Devices.SetExposure(SelectedCamera, 1.0, false);
                        SlideScannerWizardHelper.Wait(300);
                        SelectedCamera.StartLive();
                        SlideScannerWizardHelper.Wait(30);
                        ((Device)SelectedCamera).ResynchronizeActualParameters();
                        SlideScannerWizardHelper.Wait(30);
                        Wizard.ActivateCameraImage(SelectedCamera, true);
                    }


                }
            }
        }


        /// <summary>
        /// Angle from OpticArray rounded to three decimals for display. MeasureImageL raises its
        /// change notification whenever it stores a new angle.
        /// </summary>
        public double RotationDeg
        {
            get { return Math.Round(OpticArray.RotationDeg, 3); }
        }

        /// <summary>
        /// Created once on first access and reused, so every binding sees the same command
        /// instance.
        /// </summary>
        public ICommand RunRotationCalibrationCommand
        {
            get
            {
                if (runRotationCalibrationCommand == null)
                    runRotationCalibrationCommand = MakeSaveRunCommand(c => RunRotationCalibration(), null);
                return runRotationCalibrationCommand;
            }
        }

        /// <summary>
        /// The step is only available after draft scaling has been done.
        /// </summary>
        protected override bool HavePrerequisites
        {
            get { return OpticArray.HaveDraftScaling; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// On cancel, stops and detaches the timer so no further ticks arrive. Otherwise it
        /// measures the current image in Rotation mode, which updates the angle and its overlay;
        /// the outputs are not used here.
        /// </summary>
        void RotationTimer_Tick(object sender, EventArgs e)
        {
            if (SlideScannerWizardHelper.Cancel == true)
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer.Tick -= new EventHandler(RotationTimer_Tick);
                }
                return;
            }




            // TryEnter does not wait: if the lock is held, this tick is skipped rather than
            // queued.
            if (Monitor.TryEnter(isRunning))
            {
                try
                {
                    double xCenterPixel;
                    double yCenterPixel;
                    double diam;
                    MeasureImageL(CameraImageDocument, CameraImageDocument, LiveMeasureMode.Rotation, out xCenterPixel, out yCenterPixel, out diam);
                }
                finally
                {
                    Monitor.Exit(isRunning);
                }
            }
        }




        /// <summary>
        /// Centres the target, records its centre as the start point, shifts the stage sideways and
        /// draws the reference overlay, then starts the timer that reads the angle live. border is
        /// the gap in pixels kept between the shifted target and the image edge; dirX sets which
        /// way the stage moves for a positive pixel shift.
        /// </summary>
        internal void CheckCameraRotation(double scalingX, double scalingY, double border, int dirX, int dirY, double phi)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(RotationTimer_Tick);
            }
            MoveToCenter(scalingX, scalingY, phi, dirX, dirY);
            
            Wizard.ActivateCameraImage(SelectedCamera, true);

            
            double xC;

            movedLeft = 0d;
            // The third output is the target's equal-area diameter in pixels, and it stays 0 if no
            // round target was found.
            MeasureImageL(CameraImageDocument, CameraImageDocument, LiveMeasureMode.CenterWithoutAnnotations,
                        out xStart, out yStart, out xC);

                    SlideScannerWizardHelper.RemoveAllAnnotations(CameraImageDocument);
                    // ScanCamera's LiveSpeed is forced to 0 before the shift.
                    if (Devices.ScanCamera.LiveSpeed != 0)
                    {
                        Devices.ScanCamera.LiveSpeed = 0;
                    }


            Vector xy = Devices.GetXYPosition();
            int width = CameraImageDocument.Bounds.SizeX;

            // Pixel shift that leaves border pixels between the target's edge and the image side.
            // Example: width 2048, diameter 400, border 50 and dirX 1 give 1024 - 200 - 50 = 774
            // pixels, so the stage moves by -774 times scalingX. width / 2 is integer division,
            // because width is an int.
            movedLeft = (((width / 2) - (xC / 2) - border) * dirX);
            double xmm = -movedLeft * scalingX;
            Devices.MoveAbs(xy.X + xmm, xy.Y, false);


            // Red guides: a short thick marker along the centre row, a line from the left edge to
            // the centre, and two full-width lines one radius above and below the centre row. A
            // target whose centre stays on the centre row while it moves shows no rotation.
            SlideScannerWizardHelper.DrawLine(CameraImageDocument, "CameraRotationLine0", 0, imgHeight / 2, 50 + objectWidth / 2, imgHeight / 2, 5, string.Empty, Brushes.Red, 48);
  
            SlideScannerWizardHelper.DrawLine(CameraImageDocument, "CameraRotationLine1",0, imgHeight / 2, width/2, imgHeight / 2,1, " ", Brushes.Red, 48);
           
            SlideScannerWizardHelper.DrawLine(CameraImageDocument, "CameraRotationLine2", 0, imgHeight / 2 - xC / 2, width, imgHeight / 2 - xC / 2, 1, " ", Brushes.Red, 48);
  
            SlideScannerWizardHelper.DrawLine(CameraImageDocument, "CameraRotationLine3", 0, imgHeight / 2 + xC / 2, width, imgHeight / 2 + xC / 2,1, " ", Brushes.Red, 48);

            

            // The angle scale has 91 ticks from -45 to 45 degrees on an arc of radius border1
            // around the image centre. The arc opens to the left of centre because the cosine is
            // subtracted. Ticks start at border1 - 40 and reach 20 further inward at every tenth
            // degree and 10 at every fifth.
            Double x0,x1, y0,y1;
            double border1 = (width / 2)-50 - xC / 2- 50;
            double border2 = border1 - 40;
            double rad = 0;
          

            for (int i = -45; i <= 45; i=i+1)
            {
                // Degrees to radians: i = 30 gives 0.5236.
                rad = (2*Math.PI / 360) * i;

                // Integer division equals real division only for multiples. For i = 20 both give
                // 2, so the tick grows by 20. For i = 15 the tenths test fails (1 versus 1.5) but
                // 15 / 5 gives 3 = 3.0, so it grows by 10.
                if (i / 10 == i / 10.0)
                    border2 = border2 - 20;
                else if (i / 5 == i / 5.0)
                    border2 = border2 - 10;

                
                x0 = width/2-border2 * Math.Cos(rad);
                y0 = imgHeight/2 - border2 * Math.Sin(rad);

                x1 = width / 2 - border1 * Math.Cos(rad);
                y1 = imgHeight / 2 - border1 * Math.Sin(rad);



                // Appending 2 keeps tick names apart from label names, for example tick "102" and
                // label "10" for i = 10.
                SlideScannerWizardHelper.DrawLine(CameraImageDocument, i.ToString()+2, x0, y0, x1, y1, 1, " ", Brushes.LawnGreen, 48);

               if (i / 10 == i / 10.0)
                    SlideScannerWizardHelper.DrawText(CameraImageDocument, i.ToString(), x0, y0- 30, 30, Brushes.LawnGreen, Brushes.Transparent, i.ToString());


                // Resets the inner radius for the next tick, since the lengthening above changed
                // it.
                border2 = border1 - 40;
            }


            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, "Check Camera rotation", SlideScannerWizardHelper.MessageType.Info);

            // Each live reading then runs on the UI dispatcher every 200 ms through
            // RotationTimer_Tick.
            timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Tick += new EventHandler(RotationTimer_Tick);
            timer.Start();
        }



        /// <summary>
        /// Finds the first region that is accepted as inside the image, large and round, and
        /// reports its centre and equal-area diameter in pixels; all outputs stay 0 when none
        /// qualifies. In Rotation mode, once a sideways shift has been made, it also stores the
        /// angle and draws the live overlay. In CenterWithoutAnnotations mode it clears the
        /// overlays.
        /// </summary>
        internal void MeasureImageL(ImageDocument inImage, ImageDocument outImage, LiveMeasureMode mode,
                                        out double xCenterPixel, out double yCenterPixel, out double diamPix)
        {
            xCenterPixel = 0; ;
            yCenterPixel = 0; ;
            diamPix = 0;

            // Only the first accessor from Split2d is analysed.
            ImageAccessorCollection imageAccessors = inImage.CreateAccessor().Split2d();
            ImageAccessor accessor0 = imageAccessors[0];
            Analyzer2dData analyzerData = new Analyzer2dData();
            analyzerData.SetImageSize(accessor0, 0);

            Image2d imGrey = analyzerData.AddImage("imGrey", accessor0, ImageComponent.Gray);
            Analyzer2dFunctions analyzerFunctions = new Analyzer2dFunctions(analyzerData);

            Functions2dImageToRegions analyzer2DimageToRegionsFunctions = analyzerFunctions.FunctionsImageToRegions;
            Functions2dRegionsToImage analyzer2DRegionsToImageFunctions = analyzerFunctions.FunctionsRegionsToImage;

            Regions2d objectRegion2D;
            objectRegion2D = analyzerData.AddRegions("regs", 2);

            Region2d border2 = new Region2d();
            border2.SetRectangle(0, 0, imGrey.Width, imGrey.Height);


            //Measure min max on image

            Measure2dIntensity analyzer2DMeasureIntensityFunctions = new Measure2dIntensity();
            analyzer2DMeasureIntensityFunctions.Image = imGrey;
            analyzer2DMeasureIntensityFunctions.Region = border2;

            double minInt = analyzer2DMeasureIntensityFunctions.IntensityMinimum();
            double maxInt = analyzer2DMeasureIntensityFunctions.IntensityMaximum();
            // Threshold halfway between the darkest and brightest pixel: min 20 and max 220 give
            // 120.
            double scl = ((maxInt - minInt) / 2) + minInt;

            analyzer2DimageToRegionsFunctions.SplitBinary(imGrey, objectRegion2D, 0, Convert.ToInt32(scl));

            analyzer2DRegionsToImageFunctions.LabelRegions(objectRegion2D, imGrey, 12000.0);

            Measure2dGeometric analyzer2DmeasureGeometricFunctions = analyzerData.Measure.Geometric;

            // Stored for CheckCameraRotation, which places its overlay from these sizes.
            imgHeight = imGrey.Height;
            imgWidth = imGrey.Width;

            for (int idx = 0; idx < objectRegion2D.Count; idx++)
            {
                Region2d rectangularRegion = objectRegion2D[idx];

                // Only regions that Frame.IsInsideImage accepts are considered.
                if (analyzer2DmeasureGeometricFunctions.Frame.IsInsideImage(rectangularRegion))
                {

                    // The scales set before the check are applied to the measurements below.
                    analyzer2DmeasureGeometricFunctions.ScaleX = rotScaleX;
                    analyzer2DmeasureGeometricFunctions.ScaleY = rotScaleY;
                    analyzer2DmeasureGeometricFunctions.Region = rectangularRegion;

                    double area = analyzer2DmeasureGeometricFunctions.Area1();
                    analyzer2DmeasureGeometricFunctions.Area();
                    double convexArea = analyzer2DmeasureGeometricFunctions.AreaConvex1();
                    analyzer2DmeasureGeometricFunctions.Roundness();
                    analyzer2DmeasureGeometricFunctions.CenterX();
                    analyzer2DmeasureGeometricFunctions.CenterY();
                    double xCenter1 = analyzer2DmeasureGeometricFunctions.CenterX1();
                    double yCenter1 = analyzer2DmeasureGeometricFunctions.CenterY1();
                    double width = analyzer2DmeasureGeometricFunctions.BoundWidth1();
                    double height = analyzer2DmeasureGeometricFunctions.BoundHeight1();
                    double rectPerimeter = analyzer2DmeasureGeometricFunctions.PerimeterConvex1();
                    // Roundness from the convex perimeter, 4πA/P², which is 1 for a perfect
                    // circle. Radius 100 gives A 31416 and P 628.3, so the value is about 1.0. A
                    // square gives about 0.785 and fails the 0.9 limit.
                    double roundness2 = 4 * area * Math.PI / (rectPerimeter * rectPerimeter);
                  
                    // Accepts only a region with area above 20000 that fills over 90 percent of
                    // its convex hull and has roundness above 0.9.
                    if ((area > 20000) && ((area > 0.9 * convexArea) && (roundness2 > 0.9)))
                    {

                        // Diameter of a circle with the convex area: 31416 gives 2·√10000 = 200.
                        diamPix = 2 * Math.Sqrt(analyzer2DmeasureGeometricFunctions.AreaConvex1() / Math.PI);



                        // Angle from the start centre to the current centre. Example: start (1024,
                        // 768) and now (250, 760) give dx 774, dy 8, and Atan gives 0.01034
                        // radians. Math.Atan folds the result into ±π/2, so the sign of dx does
                        // not flip the angle, and a dx of 0 gives ±π/2.
                        if (movedLeft != 0)
                        {
                            var dy = yStart - yCenter1;
                            var dx = xStart - xCenter1;

                            OpticArray.Rotation = Math.Atan(dy / dx);
                            OnPropertyChanged("RotationDeg");
                        }

                        if (mode == LiveMeasureMode.Rotation)
                        {
                           // Colour and text follow OpticArray.RotationDeg, and the line runs from
                           // the image centre to the target centre.
                           var linecolor= RotationToColor(OpticArray.RotationDeg);

                            string txt = (OpticArray.RotationDeg).ToString("##0.00")+" degree";
                           SlideScannerWizardHelper.DrawLine(outImage, "rot", imGrey.Width / 2d, imGrey.Height / 2, xCenter1, yCenter1, 1, txt, linecolor, 48);

                            SlideScannerWizardHelper.DrawCircle(outImage, "circle", xCenter1, yCenter1, width, height, false, linecolor, 
                                                                                    LineDrawStyle.Solid, 2);
                        }
                        
                        else   if (mode == LiveMeasureMode.CenterWithoutAnnotations)
                        {
                            SlideScannerWizardHelper.RemoveAllAnnotations(outImage);
                        

                        }

                        objectWidth = width;
                        xCenterPixel = xCenter1;
                        yCenterPixel = yCenter1;
                        // Stops at the first match, so when there are several round targets the
                        // earliest region in the list wins.
                        break;
                    }
                }
            }

            // Analysis objects are released from the last created to the first.
            imGrey.Dispose();
            analyzerData.Dispose();
            accessor0.Dispose();
            imageAccessors.Dispose();
        }

        /// <summary>
        /// Moves the stage so the round target lands at the image centre. It measures the centre,
        /// takes its offset from the image centre in scaled units, turns that offset by the stage
        /// rotation and applies dirX and dirY to map image direction to stage direction. It then
        /// measures once more to refresh the overlay and the image size fields.
        /// </summary>
        internal void MoveToCenter(double scaleX, double scaleY, double stageRot, int dirX, int dirY)
        {
            string msg = "Move object to center";
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, msg, SlideScannerWizardHelper.MessageType.Info);

            if (SelectedCamera.LiveSpeed != 0)
            {
                SelectedCamera.LiveSpeed = 0;
            }
            // 100 ms pause after the LiveSpeed change, before acquiring.
            SlideScannerWizardHelper.Wait(100);

            double xC;
            double yC;
            MeasureCenterXY(SlideScannerWizardHelper.AquireImage(SelectedCamera), CameraImageDocument, 1, scaleX, scaleY, out xC, out yC);

            // Offset from the image centre to the target. The image size is multiplied by the
            // scale, so xC and yC are taken in scaled units, and imgWidth and imgHeight come from
            // the measurement just made. If no target was found, xC and yC stay 0 and the offset
            // points at the image origin.
            double len1 = imgWidth * scaleX / 2 - xC;
            double len2 = imgHeight * scaleY / 2 - yC;

            double len = Math.Sqrt(len1 * len1 + len2 * len2);
            double riseYX = len2 / len1;

            // Direction of the offset plus the stage rotation. With stageRot 0, the sine and
            // cosine below give |len1| and len2·sign(len1), and the len1 < 0 branch restores the
            // sign Math.Atan drops, so the move is len1·dirX, len2·dirY. Example: a 2000×1000
            // image at scale 0.5 with the target at (400, 300) gives len1 100, len2 -50 and phi
            // 2.034, so the stage moves 100·dirX and -50·dirY.
            double phi = Math.PI / 2 - Math.Atan(riseYX) + stageRot;



            var lenY = len * Math.Sin(phi);
            var lenX = len * Math.Cos(phi);

            Double xmove;
            Double ymove;

            if (len1 < 0)
            {
                xmove = lenY * -dirX;
                ymove = lenX * -dirY;
            }
            else
            {
                xmove = lenY * dirX;
                ymove = lenX * dirY;
            }

            Devices.MoveRel(xmove, ymove);

            // This second measurement redraws the circle and cross at the new position and
            // refreshes the image size fields; its centre outputs are not used.
            MeasureCenterXY(SlideScannerWizardHelper.AquireImage(SelectedCamera), CameraImageDocument, 1, scaleX, scaleY, out xC, out yC);

            return;

            
        }

        /// <summary>
        /// Same target search as MeasureImageL, but with the caller's scales. Every qualifying
        /// region overwrites the outputs, so the last match wins, and the centres come from CenterX
        /// and CenterY. In mode 1 it clears the overlay and draws a circle and a cross at the
        /// target. Outputs are 0 when nothing qualifies, and the lock on this instance is held
        /// while measuring.
        /// </summary>
        private void MeasureCenterXY(ImageDocument inImage, ImageDocument outImage, int mode, double scaleX, double scaleY,
                                     out double xC, out double yC)
        {
            string msg = "Measure center";
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, msg, SlideScannerWizardHelper.MessageType.Info);

            System.Threading.Monitor.Enter(this);

            xC = 0;
            yC = 0;

            // The is test is false only for null, since the parameter's type is already
            // ImageDocument.
            if (inImage is ImageDocument)
            {
                ImageAccessorCollection imageAccessors = inImage.CreateAccessor().Split2d();
                ImageAccessor accessor0 = imageAccessors[0];
                Analyzer2dData analyzerData = new Analyzer2dData();
                analyzerData.SetImageSize(accessor0, 0);

                Image2d imGrey = analyzerData.AddImage("imGrey", accessor0, ImageComponent.Gray);
                Analyzer2dFunctions analyzerFunctions = new Analyzer2dFunctions(analyzerData);

                Functions2dImageToRegions analyzer2DimageToRegionsFunctions = analyzerFunctions.FunctionsImageToRegions;

                Regions2d objectRegion2D;
                objectRegion2D = analyzerData.AddRegions("regs", 2);

                Region2d border2 = new Region2d();
                border2.SetRectangle(0, 0, imGrey.Width, imGrey.Height);


                //Measure min max on image

                Measure2dIntensity analyzer2DMeasureIntensityFunctions = new Measure2dIntensity();
                analyzer2DMeasureIntensityFunctions.Image = imGrey;
                analyzer2DMeasureIntensityFunctions.Region = border2;

                double minInt = analyzer2DMeasureIntensityFunctions.IntensityMinimum();
                double maxInt = analyzer2DMeasureIntensityFunctions.IntensityMaximum();
                double scl = ((maxInt - minInt) / 2) + minInt;

                analyzer2DimageToRegionsFunctions.SplitBinary(imGrey, objectRegion2D, 0, Convert.ToInt32(scl));

                Measure2dGeometric analyzer2DmeasureGeometricFunctions = analyzerData.Measure.Geometric;

                imgHeight = imGrey.Height;
                imgWidth = imGrey.Width;

                for (int idx = 0; idx < objectRegion2D.Count; idx++)
                {
                    Region2d rectangularRegion = objectRegion2D[idx];

                    if (analyzer2DmeasureGeometricFunctions.Frame.IsInsideImage(rectangularRegion))
                    {

                        analyzer2DmeasureGeometricFunctions.ScaleX = scaleX;
                        analyzer2DmeasureGeometricFunctions.ScaleY = scaleY;
                        analyzer2DmeasureGeometricFunctions.Region = rectangularRegion;

                        double area = analyzer2DmeasureGeometricFunctions.Area1();
                        double convexArea = analyzer2DmeasureGeometricFunctions.AreaConvex1();
                        double convexArea2 = analyzer2DmeasureGeometricFunctions.AreaF1();
                        double xCenter = analyzer2DmeasureGeometricFunctions.CenterX();
                        double yCenter = analyzer2DmeasureGeometricFunctions.CenterY();
                        double xCenter1 = analyzer2DmeasureGeometricFunctions.CenterX1();
                        double yCenter1 = analyzer2DmeasureGeometricFunctions.CenterY1();
                        double width = analyzer2DmeasureGeometricFunctions.BoundWidth1();
                        double height = analyzer2DmeasureGeometricFunctions.BoundHeight1();
                        double rectPerimeter = analyzer2DmeasureGeometricFunctions.PerimeterConvex1();
                        // Radius of a circle with area AreaF1; the circle below is drawn with
                        // twice this value, as a diameter.
                        double diamPix = Math.Sqrt(convexArea2 / Math.PI);

                        double roundness2 = 4 * area * Math.PI / (rectPerimeter * rectPerimeter);
                        // Same acceptance rule as in MeasureImageL, written with non-short-circuit
                        // operators.
                        if ((area > 20000) & ((area > 0.9 * convexArea) & (roundness2 > 0.9)))
                        {

                            // Only mode 1 draws; any other mode measures silently.
                            if (mode == 1)
                            {
                                var color= System.Windows.Media.Brushes.Lime;

                                SlideScannerWizardHelper.RemoveAllAnnotations(outImage);

                                SlideScannerWizardHelper.DrawCircle(outImage, "circle",xCenter1, yCenter1, diamPix*2, diamPix*2,false, color, LineDrawStyle.Solid, 4);
                                SlideScannerWizardHelper.DrawCenterX(outImage, "x", xCenter1, yCenter1, 80, System.Windows.Media.Brushes.Red, 2);
                                SlideScannerWizardHelper.DrawCenterY(outImage, "y", xCenter1, yCenter1, 80, System.Windows.Media.Brushes.Red, 2);
                            }

                            objectWidth = width;





                            // There is no break, so a later qualifying region replaces these
                            // values.
                            xC = xCenter;
                            yC = yCenter;



                        }
                    }
                }
                imGrey.Dispose();
                analyzerData.Dispose();
                accessor0.Dispose();
                imageAccessors.Dispose();

            }

            System.Threading.Monitor.Exit(this);

        }


       


       


        #endregion

        #region base overrides

        /// <summary>
        /// Selects the scan camera, whose setter applies lighting and live view, and runs the base
        /// start. It then sets the light path to TlLamp and the scan camera. When draft scaling
        /// exists, it applies the draft exposure, intensity and focus and moves to the stored
        /// circle centre. Any timer from an earlier run is stopped.
        /// </summary>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            SelectedCamera = Devices.ScanCamera;
            SelectedCamera.StartLive();


            base.BeginStepCore(stepOptions);
            
            
            // The stage first goes to the slide's scan position only when Devices.IsPollux is
            // true.
            if (Devices.IsPollux)
            {
                Devices.MoveToScanPosition(OpticArray.GeomSlide, true, false);
            }


            Devices.SetLightPathToDevice(Devices.TlLamp, false);
            Devices.SetLightPathToDevice(Devices.ScanCamera, false);

            if (OpticArray.HaveDraftScaling)
            {

                Devices.SetExposure(SelectedCamera, DraftScaling.DraftExposure, false);
                Devices.SetLampIntensity(Devices.TlLamp, DraftScaling.DraftIntensity, false);
                Devices.SetFocus(OpticArray[0].FocusPosition, false);
                Devices.MoveAbs(Wizard.OpticArray.CircleCenterX, Wizard.OpticArray.CircleCenterY, false);
            }


        


            isRunning = false;
            // Draft exposure and intensity are set again directly, whether or not draft scaling
            // exists.
            SelectedCamera.ExposureTime = DraftScaling.DraftExposure;
            Devices.TlLamp.Intensity = DraftScaling.DraftIntensity;

            if (timer != null)
            { timer.Stop(); }

        }

        /// <summary>
        /// Detaches the property-change handlers, stops and drops the timer, and clears overlays on
        /// both the live and the camera image. It then switches back to the scan camera and returns
        /// the stage to the circle centre before the base end runs.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            Scaling.PropertyChanged -= Scaling_PropertyChanged;
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= new EventHandler(RotationTimer_Tick);
                // Setting timer to null makes the null checks elsewhere skip it.
                timer = null;
            }

            OpticArray.PropertyChanged -= OpticArray_PropertyChanged;
            SlideScannerWizardHelper.RemoveAllAnnotations(SelectedCamera.LiveImageDocument);
            SlideScannerWizardHelper.RemoveAllAnnotations(CameraImageDocument);


            // Through the SelectedCamera setter, lighting is re-applied only when the camera
            // actually changes.
            SelectedCamera = Devices.ScanCamera;
            Devices.MoveAbs(Wizard.OpticArray.CircleCenterX, Wizard.OpticArray.CircleCenterY, false);
            base.EndStepCore(stepOptions);
        }


        #endregion


        #region PropertyChanged Methods
        /// <summary>
        /// Sets the step result whenever the angle changes. A magnitude below 0.5 degrees passes
        /// and allows the next step; anything else fails and blocks it, so 0.592 fails and -0.3
        /// passes. The event is then forwarded so bindings to RotationDeg update. Other property
        /// names are ignored.
        /// </summary>
        void OpticArray_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "RotationDeg":
                    if (Math.Abs(OpticArray.RotationDeg) < 0.5)
                    {

                        StatusMessage = "Rotation Calibration Ok";
                        StatusColor = Brushes.LawnGreen;
                        CanMoveToNextStep = true;
                    }
                    else
                    {
                        StatusMessage = "Rotation Calibration Not Ok";
                        StatusColor = Brushes.OrangeRed;
                        CanMoveToNextStep = false;
                    }
                    OnPropertyChanged(e);
                    break;

            }
        }


        #endregion
        #region Helper Methods


        /// <summary>
        /// Maps the angle's magnitude to a colour band: below 0.1 green, below 0.2 yellow-green,
        /// below 0.4 yellow, below 0.6 orange, otherwise red. Example: -0.3 becomes 0.3 and gives
        /// yellow. The orange band spans the 0.5 pass limit, so orange can appear with either
        /// result.
        /// </summary>
        SolidColorBrush RotationToColor(double deg)
        {
            deg = Math.Abs(deg);

            if (deg < 0.1)
            {
                return Brushes.LawnGreen;
            }
            if (deg < 0.2)
            {
                return Brushes.YellowGreen;
            }
            if (deg < 0.4)
            {
                return Brushes.Yellow;
            }
            if (deg <0.6)
            {
                return Brushes.Orange;
            }
            else
            {

                return Brushes.Red;
            }



        }


        #endregion
   
        #region Commands

        /// <summary>
        /// Runs the check for the selected camera and always returns true. For a camera other than
        /// the scan camera, it sets lighting, restarts live view, measures scale and direction with
        /// DoDraftScaling at magnification 2.5, centres the target and checks with a 200-pixel
        /// border. For the scan camera, it uses the stored Scaling, DirX, DirY and
        /// OpticArray.Rotation with a 50-pixel border.
        /// </summary>
        bool RunRotationCalibration()
        {

            string msg = "Check camera rotation";
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, msg, SlideScannerWizardHelper.MessageType.Info);

            // The stage returns to the stored circle centre first, for either camera.
            Devices.MoveAbs(OpticArray.CircleCenterX, OpticArray.CircleCenterY, false);

            Wizard.ActivateCameraImage(SelectedCamera, true);

            // Cameras are compared by device name.
            if (((Device)SelectedCamera).Name != ((Device)Devices.ScanCamera).Name)
            {
                if (((Device)SelectedCamera).Name == "Hamamatsu Camera")
                {
                    Devices.SetLampIntensity(Devices.TlLamp, Wizard.FirstCalPoint.AssumedIntensityHamamatsu, false);
                    SlideScannerWizardHelper.Wait(300);
                    Devices.SetExposure(SelectedCamera, 10, false);
                    SlideScannerWizardHelper.Wait(300);
                }
                else
                {
                    Devices.SetLampIntensity(Devices.TlLamp, 2.5, false);
                    SlideScannerWizardHelper.Wait(300);
                    Devices.SetExposure(SelectedCamera, 2, false);
                    SlideScannerWizardHelper.Wait(300);
                }

                Devices.StartLive(SelectedCamera);
                SlideScannerWizardHelper.Wait(30);
                ((Device)SelectedCamera).ResynchronizeActualParameters();
                SlideScannerWizardHelper.Wait(30);
                Wizard.ActivateCameraImage(SelectedCamera, true);


                double scalingX = -1;
                double scalingY = -1;
                int dirX = 0;
                int dirY = 0;
                double phi = -1;

                // Magnification 2.5 gives a test move of 300 stage units.
                DoDraftScaling(2.5, 1.0, 1.0, out scalingX, out scalingY, out dirX, out dirY, out phi);
                // On this path centring runs here and again at the start of CheckCameraRotation.
                MoveToCenter(scalingX, scalingY, phi, dirX, dirY);

                // rotScaleX and rotScaleY must be set before CheckCameraRotation starts the timer,
                // because each tick's MeasureImageL applies them.
                rotScaleX = scalingX;
                rotScaleY = scalingY;
                CheckCameraRotation(scalingX, scalingY, 200, dirX, dirY, phi);
                return true;
            }

            // For the scan camera with a known circle centre, the stage is moved there again.
            if (OpticArray.HaveCircleCenter && SelectedCamera == Devices.ScanCamera)
            {
                Devices.MoveAbs(OpticArray.CircleCenterX, OpticArray.CircleCenterY, false);
            }

            rotScaleX = Scaling.ScaleX;
            rotScaleY = Scaling.ScaleY;
            CheckCameraRotation(Scaling.ScaleX, Scaling.ScaleY, 50, DirX, DirY, OpticArray.Rotation);
            return true;

        }


        /// <summary>
        /// Stage move used for draft scaling, inversely proportional to magnification: 2.5 gives
        /// 300, 5 gives 150 and 10 gives 75.
        /// </summary>
        private double CalculateScaleMoveDistance(double magnification)
        {
            var scale = magnification / 2.5;

            return 300 / scale;
        }

        /// <summary>
        /// Estimates stage units per pixel and stage direction by moving the stage and measuring
        /// the target's pixel shift, passing scales of 1. It first steps back half the distance in
        /// X and Y, then moves +dary in X and +dary in Y, measuring after each move. The stage
        /// therefore ends half a step past its start on both axes.
        /// </summary>
        private void DoDraftScaling(double magnification, double dscX, double dscY,
            out double scaleX, out double scaleY, out int DirectionX, out int DirectionY, out Double phi)
        {

            string msg = "Draft scaling";
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, msg, SlideScannerWizardHelper.MessageType.Info);


            double dary = CalculateScaleMoveDistance(magnification);
            int MeasureMode = 1;

            Devices.MoveRel(-dary / 2, -dary / 2);

            double cxold;
            double cyold;
            MeasureCenterXY(SlideScannerWizardHelper.AquireImage(SelectedCamera), CameraImageDocument, MeasureMode, 1, 1, out cxold, out cyold);

            Devices.MoveRel(dary, 0);
            double cxd;
            double cyd;
            MeasureCenterXY(SlideScannerWizardHelper.AquireImage(SelectedCamera), CameraImageDocument, MeasureMode, 1, 1, out cxd, out cyd);

            double dx = cxold - cxd;
            double dy = cyold - cyd;



            // If the target's x falls when the stage moves +X, the direction is -1; otherwise it
            // is 1, and a zero shift also gives 1.
            if (dx > 0)
            {
                DirectionX = -1;
            }
            else
            {
                DirectionX = 1;
            }
            double moved = 0;



            // Pixel length of the shift. It stays 0 if the target did not move, which makes the
            // scale below infinite.
            if (Math.Abs(dx) > 0 | Math.Abs(dy) > 0)
                moved = Math.Sqrt((cxold - cxd) * (cxold - cxd) + (cyold - cyd) * (cyold - cyd));

            double durx = dary;

            // Example: a 300-unit move and a 600-pixel shift give 0.5 units per pixel.
            scaleX = durx / moved;

            // Angle of the X shift in the image, returned as the stage rotation that MoveToCenter
            // later uses; a dy of 0 gives 0.
            phi = Math.Atan(dy / dx);



            // The next move starts from the last measured position, so only the Y move's shift is
            // measured.
            cxold = cxd;
            cyold = cyd;

            Devices.MoveRel(0, dary);

            MeasureCenterXY(SlideScannerWizardHelper.AquireImage(SelectedCamera), CameraImageDocument, MeasureMode, 1, 1, out cxd, out cyd);

            dx = cxold - cxd;
            dy = cyold - cyd;

            if (dy > 0)
                DirectionY = -1;
            else
                DirectionY = 1;

            moved = 0;



            if (Math.Abs(dx) > 0 | Math.Abs(dy) > 0)
                moved = Math.Sqrt((cxold - cxd) * (cxold - cxd) + (cyold - cyd) * (cyold - cyd));

            double dury = dary;

            // Same ratio for Y: dary divided by the pixel shift of the Y move.
            scaleY = dury / moved;


        }


        #endregion



        /// <summary>
        /// Forwards Scaling's changes as this step's own property changes.
        /// </summary>
        private void Scaling_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e);
        }
    }
}
