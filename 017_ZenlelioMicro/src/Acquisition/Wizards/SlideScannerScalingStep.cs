/*
 * Calibrates the image scaling of every optical setting of the slide scanner by profiling a
 * calibration grid. RunScalingCalibrationCommand runs DoScaling, which applies each entry of
 * OpticArray and then calls ScalingX and ScalingY. Each of these moves the stage, autofocuses and
 * draws a line across the live image, and GetscalingFromGreyProfile samples the grey profile along
 * that line. Edgepoints, through _derivx, _findzero1 and _valid, locates the dark grid lines in
 * the profile, and their most common spacing gives units per pixel. Results within 15% of the
 * draft scale are stored on the optic and mirrored into bindable fields, and HaveScaling records
 * the outcome.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    internal class SlideScannerScalingStep : SlideScannerWizardStep
    {
        #region fields

        /// <summary>
        /// Backing field for RunScalingCalibrationCommand; it is built on first access and then
        /// reused.
        /// </summary>
        RelayCommand scalingCommand;

        /// <summary>
        /// Names of up to five optics, set by DoScaling for display. The setters raise no change
        /// notification, so DoScaling writes these fields and raises OnPropertyChanged itself.
        /// </summary>
        string optic0;
        string optic1;
        string optic2;
        string optic3;
        string optic4;

        /// <summary>
        /// Measured X and Y scales per optic index, written before the 15% check. A rejected value
        /// is therefore still shown, but it is not stored on the optic.
        /// </summary>
        double scX0;
        double scY0;
        double scX1;
        double scY1;
        double scX2;
        double scY2;
        double scX3;
        double scY3;
        double scX4;
        double scY4;

        #endregion

        #region constructors

        internal SlideScannerScalingStep(
            SlideScannerCalibrationWizard parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
        }

        #endregion

        #region properties

        public ICommand RunScalingCalibrationCommand
        {
            get
            {
                // The command is created lazily and only once, so every binding shares the same
                // instance.
                if (scalingCommand == null)
                    scalingCommand = MakeSaveRunCommand(c => RunScalingCalibration(), null);

                return scalingCommand;
            }
        }

        public string Optic0
        {
            get { return optic0; }
            set { optic0 = value; }
        }

        public string Optic1
        {
            get { return optic1; }
            set { optic1 = value; }
        }

        public string Optic2
        {
            get { return optic2; }
            set { optic2 = value; }
        }

        public string Optic3
        {
            get { return optic3; }
            set { optic3 = value; }
        }

        public string Optic4
        {
            get { return optic4; }
            set { optic4 = value; }
        }



        public double ScX0
        {
            get { return scX0; }
            set { scX0 = value; }
        }

        public double ScY0
        {
            get { return scY0; }
            set { scY0 = value; }
        }

        public double ScX1
        {
            get { return scX1; }
            set { scX1 = value; }
        }

        public double ScY1
        {

            get { return scY1; }
            set { scY1 = value; }
        }

        public double ScX2
        {
            get { return scX2; }
            set { scX2 = value; }
        }

        public double ScY2
        {
            get { return scY2; }
            set { scY2 = value; }
        }

        public double ScX3
        {
            get { return scX3; }
            set { scX3 = value; }
        }

        public double ScY3
        {
            get { return scY3; }
            set { scY3 = value; }
        }

        public double ScX4
        {
            get { return scX4; }
            set { scX4 = value; }
        }

        public double ScY4
        {
            get { return scY4; }
            set { scY4 = value; }
        }


        #endregion

        #region Methods
 
        #region derivedCalibration  

        /// <summary>
        /// finds edge points in a profile from the zero crossings of its derivatives
        /// </summary>
        public static bool Edgepoints(
            Double[] Profile
            , int profileCount
            , Boolean findPeaks
            , Boolean findPositive
            , Boolean findNegative
            , int windowsize
            , Double threshold
            , Boolean findStrongest
            , out int foundCount
            , ref double[] foundIndexes      // indexes where an edge is found   
            )
        {
            // -1 marks failure for every early return; a successful search leaves at least 1.
            foundCount = -1;
            // At least three samples are needed for the derivatives to have interior points.
            // profileCount may be smaller than the array, so only a prefix is searched.
            if (Profile == null || profileCount < 3 || profileCount > Profile.Length || windowsize < 1)
            {
                Log.Debug(@"Edge points: Bad profile");
                return false;
            }

            int pCount = profileCount;
            try
            {
                double[] Der1 = new double[pCount];
                double[] Der2 = new double[pCount];

                // The caller's buffer is reused when it is long enough, otherwise it is replaced;
                // this is why foundIndexes is passed by ref.
                if ((foundIndexes == null) || (foundIndexes.Length < pCount))
                    foundIndexes = new double[pCount];


                // The second derivative is the derivative of the first, and both use the same
                // window. _derivx returns false if the window cannot fit even after it is shrunk.
                bool blnOk = _derivx(Profile, Der1, pCount, windowsize);
                if (!blnOk) return false;

                blnOk = _derivx(Der1, Der2, pCount, windowsize);
                if (!blnOk) return false;


                // For peaks, the arguments are swapped: zero crossings of the first derivative
                // mark extrema, and the sign of the second derivative at the crossing tells a
                // maximum from a minimum. For edges, zero crossings of the second derivative mark
                // inflection points, and the first derivative gives the slope direction.
                if (findPeaks)
                    blnOk = _findzero1(Profile, Der2, Der1, windowsize, pCount, foundIndexes,
                                        out foundCount, threshold, findPeaks, findPositive, findNegative, findStrongest);
                else
                    blnOk = _findzero1(Profile, Der1, Der2, windowsize, pCount, foundIndexes,
                                        out foundCount, threshold, findPeaks, findPositive, findNegative, findStrongest);

                // _findzero1 returns true with foundCount -1 when nothing passes, so both
                // conditions are needed.
                if (blnOk && foundCount >= 1)
                    return true;


            }
            catch
            {
            }

            return false;
        }



        public bool DoScaling()
        {
            bool isOk = false;

            // Measurement overlays are enabled and the camera is set to live before the loop, so
            // the drawn profile lines and edge circles appear on the live image.
            Wizard.Image2dViewModel.Overlay.IsMeasureEnabled = true;
            Devices.StartLive(Devices.ScanCamera);

            for (int i = 0; i < OpticArray.Count; i++)
            {
                // Each optical setting is applied and white balanced before its grid is imaged.
                Wizard.RealizeOpticalSetting(i);
                Devices.CalcWhiteBalance(Devices.ScanCamera);

                SlideScannerWizardHelper.RemoveAllAnnotations(CameraImageDocument);
                // Cancellation is checked once per optic and returns at once, skipping the restore
                // steps after the loop.
                if (SlideScannerWizardHelper.Cancel) return false;

                double sc_X, sc_Y;

                // True only for even indexes, because for odd i the integer division truncates.
                // Even optics measure Y first and odd optics X first, which changes the order in
                // which the stage visits the calibration positions.
                if (i / 2 == i / 2.0)
                {
                    sc_Y = ScalingY(i);
                    sc_X = ScalingX(i);
                }
                else
                {
                    sc_X = ScalingX(i);
                    sc_Y = ScalingY(i);
                }
                SlideScannerWizardHelper.Wait(200);
                // Only indexes 0 to 4 have display fields. Optics with a higher index are measured
                // and checked, but their values are not mirrored.
                switch (i)
                {
                    case 0:
                        optic0 = OpticArray[0].Name;
                        OnPropertyChanged("Optic0");
                        scX0 = sc_X;
                        OnPropertyChanged("ScX0");
                        scY0 = sc_Y;
                        OnPropertyChanged("ScY0");
                        break;
                    case 1:
                        optic1 = OpticArray[1].Name;
                        OnPropertyChanged("Optic1");
                        scX1 = sc_X;
                        OnPropertyChanged("ScX1");
                        scY1 = sc_Y;
                        OnPropertyChanged("ScY1");
                        break;
                    case 2:
                        optic2 = OpticArray[2].Name;
                        OnPropertyChanged("Optic2");
                        scX2 = sc_X;
                        OnPropertyChanged("ScX2");
                        scY2 = sc_Y;
                        OnPropertyChanged("ScY2");
                        break;
                    case 3:
                        optic3 = OpticArray[3].Name;
                        OnPropertyChanged("Optic3");
                        scX3 = sc_X;
                        OnPropertyChanged("ScX3");
                        scY3 = sc_Y;
                        OnPropertyChanged("ScY3");
                        break;
                    case 4:
                        optic4 = OpticArray[4].Name;
                        OnPropertyChanged("Optic4");
                        OnPropertyChanged("Optic4");
                        scX4 = sc_X;
                        OnPropertyChanged("ScX4");
                        scY4 = sc_Y;
                        OnPropertyChanged("ScY4");
                        break;

                }



                // Accepts a value within 15% of the draft scale. With DraftScaleX 0.5, for
                // example, any sc_X from 0.425 to 0.575 passes. A failed measurement of -1 always
                // fails here when the draft is positive.
                if (Math.Abs(sc_X - OpticArray[i].DraftScaleX) > Math.Abs(OpticArray[i].DraftScaleX * 0.15))
                {
                    Log.Error(@"Scale X not precise enaugh");
                    sc_X = -1;
                }

                if (Math.Abs(sc_Y - OpticArray[i].DraftScaleY) > Math.Abs(OpticArray[i].DraftScaleY * 0.15))
                {
                    Log.Error(@"Scale Y not precise enaugh");
                    sc_Y = -1;
                }


                // -1 marks rejection. A passing optic gets a new SlideScannerScalingData object,
                // while a failing one keeps whatever Scaling it had before.
                if (sc_X != -1 && sc_Y != -1)
                {
                    OpticArray[i].Scaling = new SlideScannerScalingData()
                    {
                        ScaleX = sc_X,
                        ScaleY = sc_Y
                    };
                    isOk = (i == 0) || isOk;
                }
                else
                {
                    Log.ErrorFormat(@"DoScaling failed for {0}x because scaling is scX={1} scY={2}", OpticArray[i].Magnification, sc_X, sc_Y);
                    isOk = false;
                }
            }
            SlideScannerWizardHelper.Wait(300);
            SlideScannerWizardHelper.RemoveAllAnnotations(CameraImageDocument);

            // After the loop, optic 0 is restored, white balanced and moved back to the step's
            // standard calibration position.
            Wizard.RealizeOpticalSetting(0);
            Devices.CalcWhiteBalance(Devices.ScanCamera);
            Wizard.MoveToCalPosition(15000, 10000);

            if (isOk)
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, @"Geometric Scaling ok", SlideScannerWizardHelper.MessageType.TestOK);


            return isOk;
        }



        public void ShowParfocalValues()
        {
            foreach (SlideScannerOpticalData optic in OpticArray)
            {

            }
        }

        #endregion

        #region overrides

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // Forward navigation is blocked while the step sets up; it is re-enabled at the end
            // only if a scaling result already exists.
            CanMoveToNextStep = false;

            base.BeginStepCore(stepOptions);

            string _info = "Run Scaling Calibration";
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, _info, SlideScannerWizardHelper.MessageType.Info);

            // Only on this device variant is the geometry slide brought to its scan position
            // first. IsRunning is set for the duration of that move.
            if (Devices.IsPollux)
            {
                IsRunning = true;
                Devices.MoveToScanPosition(OpticArray.GeomSlide, false, false);
                IsRunning = false;
            }


            SelectedCamera = Devices.ScanCamera;
            // Exposure, lamp intensity and focus are taken from optic 0, matching the setting
            // DoScaling restores when it finishes.
            SelectedCamera.ExposureTime = OpticArray[0].ExposureTime;
            Devices.TlLamp.Intensity = OpticArray[0].Intensity;
            Wizard.ActivateCameraImage(Devices.ScanCamera, true);
            Wizard.MoveToCalPosition(15000, 10000);
            Devices.SetFocus(OpticArray[0].FocusPosition, false);

            if (OpticArray.HaveScaling)
            {
                _info = @"Scaling Calibration";
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, _info, SlideScannerWizardHelper.MessageType.TestOK);
            }
            else
            {
                _info = "Run Scaling Calibration";
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, _info, SlideScannerWizardHelper.MessageType.Info);
            }
            // HaveScaling is written by RunScalingCalibration, so a step revisited after a
            // successful run can move on without measuring again.
            CanMoveToNextStep = OpticArray.HaveScaling;
            CanMoveToPreviousStep = true;

        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            base.EndStepCore(stepOptions);

            // Leaving the step returns the stage to the calibration position and focuses using
            // optic 1's stored focus position.
            Wizard.MoveToCalPosition(15000, 10000);
            Devices.SetFocus(OpticArray[1].FocusPosition, false);
        }

        #endregion

        #region privateMethods

        /// <summary>
        /// Computes a least-squares slope over a window of nWin2 samples on each side. abl must be
        /// at least nCount long, and edge samples copy the nearest computed value.
        /// </summary>
        private static bool _derivx(double[] fun, double[] abl, int nCount, int nWin2)
        {

            // Shrinks the half window so that 2*nWin2+1 fits. For nCount 4 and nWin2 3, for
            // example, 7 > 4, so nWin2 becomes 1 and the window becomes 3.
            if ((nWin2 + nWin2 + 1) > nCount)
                nWin2 = ((nCount - 1) / 2);

            // This still fails only for tiny nCount, such as 0. In that case the input is copied
            // through unchanged and false is returned.
            if ((nWin2 + nWin2 + 1) > nCount)
            {
                fun.CopyTo(abl, 0);
                return false;
            }


            // Normaliser 0.5/sum(k^2) for k = 1..nWin2. With nWin2 2, sum = 1+4 = 5 and dfx = 0.1,
            // so abl[i] = 0.1*(-2f[i-2] - f[i-1] + f[i+1] + 2f[i+2]). A line f = k*i gives 0.1*10k
            // = k, so the slope is preserved.
            double dfx = 1.0;
            int partIndex;
            for (partIndex = 2; partIndex <= nWin2; partIndex++)
                dfx += partIndex * partIndex;
            dfx = 0.5 / dfx;

            int index = nWin2;
            for (int i = index; i <= nCount - nWin2 - 1; i++, ++index)
            {
                double dblZaehler = 0.0;
                int a = -nWin2;
                for (int j = i - nWin2; j <= i + nWin2; j++)
                {
                    dblZaehler += fun[j] * a;
                    a++;
                }
                abl[i] = dblZaehler * dfx;
            }

            // The first nWin2 and last nWin2 samples have no full window, so they repeat the first
            // and last computed slope.
            for (int i = 0; i < nWin2; i++)
                abl[i] = abl[nWin2];


            for (int i = nCount - nWin2; i < nCount; i++)
                abl[i] = abl[nCount - nWin2 - 1];

            return true;
        }

        /// <summary>
        /// Scans der2 for sign changes and interpolates each zero position. It then filters by the
        /// sign of der1 there and by _valid strength, and writes accepted fractional indexes into
        /// zeroindexes.
        /// </summary>
        private static bool _findzero1(
                    double[] fun, double[] der1, double[] der2, int windowsize, int derdim,
                    double[] zeroindexes,
                    out int nzero,
                    double th,
                    bool findPeaks,
                    bool findPositive,
                    bool findNegative,
                    bool findStrongest)
        {

            nzero = -1;
            if (fun == null || fun.Length < derdim || der1 == null || der1.Length < derdim || der2 == null || der2.Length < derdim
                || zeroindexes == null || zeroindexes.Length < derdim || windowsize < 1 || derdim < 2)
            {
                Log.Debug(@"_findzero1 failed");
                return false;
            }


            bool blnFindWithPeaks;
            bool blnFindWithIntervals;

            // Selects a sign filter on der1. With findPeaks true, findPositive false and
            // findNegative true, as GetscalingFromGreyProfile passes, blnFindWithIntervals is set.
            // That keeps only crossings where the second derivative is positive, which are profile
            // minima. When both or neither of the find flags are set, no sign filter applies.
            if (findPeaks)
            {
                blnFindWithPeaks = findNegative == false && findPositive == true;
                blnFindWithIntervals = findNegative == true && findPositive == false;
            }
            else
            {
                blnFindWithPeaks = findNegative == true && findPositive == false;
                blnFindWithIntervals = findNegative == false && findPositive == true;
            }

            int index;
            int nfound = 0;
            double strongest = 0.0;
            double strongestZero = -1.0;

            double d20 = der2[0];
            int i20 = 0;
            // When der2[0] is exactly zero, both directions are armed, so the first nonzero sample
            // of either sign counts as a crossing.
            bool goesUp2 = d20 <= 0.0;
            bool goesDn2 = d20 >= 0.0;

            for (index = 1; index < derdim; index++)
            {
                double d21 = der2[index];
                // Exact zeros are skipped, so a crossing is bracketed by the last nonzero sample
                // (i20, d20) and the current one.
                if (d21 == 0.0)
                    continue;

                if (goesUp2 == true && d21 > 0.0)
                {
                    goesDn2 = true;
                    goesUp2 = false;
                }
                else if (goesDn2 == true && d21 < 0.0)
                {
                    goesUp2 = true;
                    goesDn2 = false;
                }
                else
                {
                    // No sign change has occurred, so the bracket just advances.
                    d20 = d21;
                    i20 = index;
                    continue;
                }

                // Linear interpolation of the zero between the two samples. For example, i20 4,
                // d20 -2, index 5 and d21 2 give z = 4 + (-2)*(-1)/4 = 4.5.
                double z = i20 + d20 * (((double)i20 - index) / (d21 - d20));


                int iz1 = (int)z;
                int iz2 = iz1 + 1;

                // The filter derivative is interpolated at z the same way. Because z lies in [i20,
                // index), iz2 never exceeds index.
                double d1z = der1[iz1] + (der1[iz2] - der1[iz1]) * (z - iz1);

                d20 = d21;
                i20 = index;

                if (blnFindWithPeaks == true && d1z >= 0)
                    continue;

                if (blnFindWithIntervals == true && d1z <= 0)
                    continue;

                // goUp1 makes _valid test the profile itself (peaks) rather than the first
                // derivative. goMinus1 chooses whether a rise or a dip is measured; when both
                // signs are requested, it follows the sign of d1z.
                bool goUp1 = findPeaks;
                bool goMinus1 = findPositive;

                if (findPositive && findNegative)
                    goMinus1 = findPeaks ? (d1z < 0.0) : (d1z > 0.0);



                // A candidate is recorded only when th is positive, so a zero or negative
                // threshold yields no results.
                if (th > 0.0)
                {
                    double strength;
                    bool isValid = _valid(fun, der1, derdim, windowsize, z, goUp1, goMinus1, th, out strength);

                    if (isValid)
                    {
                        zeroindexes[nfound++] = z;

                        if (strength > strongest)
                        {
                            strongest = strength;
                            strongestZero = z;
                        }
                    }
                }
            }

            // No result still returns true, with nzero -1; Edgepoints turns this into false.
            if (nfound <= 0)
            {
                nzero = -1;
                return true;
            }

            // In this mode only the crossing with the largest strength is returned, in slot 0.
            if (findStrongest)
            {
                zeroindexes[0] = strongestZero;
                nfound = 1;
            }
            nzero = nfound;

            return true;
        }

        /// <summary>
        /// Measures how strongly the point at zindex stands out from the samples windowsize away on
        /// each side. It fails when either of those samples falls outside the first dim entries.
        /// </summary>
        private static bool _valid(
                    double[] xfun, double[] xder1, int dim, int windowsize, double zindex, bool checkPeak, bool checkPositive,
                    double th, out double strength)
        {
            double[] y = checkPeak ? xfun : xder1;

            int i = (int)zindex;
            int j = i + 1;
            int iminus = i - windowsize;
            int iplus = j + windowsize;

            if (iplus >= dim || iminus < 0)
            {
                strength = 0.0;
                return false;
            }

            // Takes the interpolated value at the fractional index and compares it with both
            // neighbours.
            double yi = y[i] + (y[j] - y[i]) * (zindex - i);
            double yMin = y[iminus];
            double yPlus = y[iplus];

            if (checkPositive)
            {
                strength = Math.Min(yi - yMin, yi - yPlus);
            }
            else
            {
                // Gives the depth of a dip. For yi 20, yMin 80 and yPlus 100, strength is min(60,
                // 80) = 60, and the weaker side decides.
                strength = Math.Min(yMin - yi, yPlus - yi);
            }

            return (strength >= th) ? true : false;
        }



        #endregion


        /// <summary>
        /// Snaps an image and profiles its first split channel along the given line. It then
        /// converts the typical spacing between dark grid lines into distUnits per sample,
        /// returning -1 on any failure.
        /// </summary>
        private double GetscalingFromGreyProfile(int opticIndex, double startX, double startY, double endX, double endY, double distUnits, double lineWidth)
        {

            string _info = "Get Edges";
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, _info, SlideScannerWizardHelper.MessageType.Info);

            double scale = -1.0;
            ImageDocument imDoc = Devices.SnapScan();
            if (imDoc != null)
            {
                ImageAccessorCollection col = imDoc.CreateAccessor().Split2d();
                ImageAccessor imGreyAcc = col[0];
                Analyzer2dData data = new Analyzer2dData();
                data.SetImageSize(imGreyAcc, 15);
                Image2d imGrey = data.AddImage(@"imGrey", imGreyAcc, ImageComponent.Gray);
                data.AddRegions(@"regs", 2);
                Region2d reg2d = new Region2d();
                reg2d.SetLine(startX, startY, endX, endY);

                Measure2dIntensity iprofile = new Measure2dIntensity();
                iprofile.Image = imGrey;
                iprofile.Region = reg2d;

                // Sample points are taken before the width is set to 15. Edge indexes from the
                // profile are later used to index these points, both for the range check and for
                // drawing.
                System.Windows.Point[] samplePoints = iprofile.Geometric.GetPolygonSample();
                iprofile.Geometric.PolygonSampleWidth = 15;

                double[] profile = iprofile.IntensityProfile();
                int pCount = profile.Length;
                double[] myEd1 = new double[pCount];
                double imin = iprofile.IntensityMinimum();
                double imax = iprofile.IntensityMaximum();
                // The minimum dip depth is a fifth of the intensity range. For example, imin 40
                // and imax 240 give a threshold of 40.
                double thresh = (imax - imin) / 5;


                int ptsFound;

                // The derivative window is twice the draft line width in samples. For example,
                // lineWidth 5 and DraftScaleX 0.5 give (int)(10*2) = 20.
                int casted = (int)(lineWidth / OpticArray[opticIndex].DraftScaleX * 2);
                bool isOk = Edgepoints(profile, pCount, true, false, true, casted, thresh, false, out ptsFound, ref myEd1);
                if (!isOk)
                {
                    Log.Error(@"Can´t find edge points");
                    return -1.0;
                }

                // At least three lines are required, giving two spacings to compare.
                if (ptsFound < 3)
                {
                    Log.Error(@"Can´t find enough edge points");
                    return -1.0;
                }

                // Edge positions are increasing, so checking the last one bounds all of them.
                double ind = myEd1[ptsFound - 1];
                if (ind >= samplePoints.Length || ind < 0.0)
                {
                    Log.Error(@"Edge out of range");
                    return -1.0;
                }


                _info = "Calculate Scaling";
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, _info, SlideScannerWizardHelper.MessageType.Info);


                double dx;
                double dsum = 0.0;
                double[] dxVals = new double[ptsFound];
                int i;
                for (i = 0; i < ptsFound - 1; i++)
                {
                    dx = myEd1[i + 1] - myEd1[i];
                    dsum += dx;
                    dxVals[i] = dx;
                }

                // Finds the most frequent truncated spacing. Each spacing is cast to int and
                // counted across dxVals, and the first value with the highest count wins.
                int intervall = 0;
                int maxcount = 0;
                for (i = 0; i < ptsFound - 1; i++)
                {
                    int val = (int)dxVals[i];
                    int count = 0;
                    for (int j = 0; j < ptsFound; j++)
                    {
                        if (val == (int)dxVals[j])
                            count++;
                    }
                    if (count > maxcount)
                    {
                        maxcount = count;
                        intervall = val;
                    }

                }

                int count1 = 0;
                double ipSum = 0.0;
                for (i = 0; i < ptsFound - 1; i++)
                {
                    dx = myEd1[i + 1] - myEd1[i];
                    // Averages only the spacings whose truncated value lies within one of the
                    // mode, which drops gaps left by a missed line. For spacings 40.2, 40.8, 39.6
                    // and 80.5, the mode is 40, the mean of the first three is 40.2, and with
                    // distUnits 100 the scale is about 2.488. The mode's own spacing always
                    // qualifies, so count1 is at least 1.
                    if ((int)dx > intervall - 2 && (int)dx < intervall + 2)
                    {
                        ipSum += dx;
                        count1++;
                    }
                }
                double ip = ipSum / count1;

                scale = distUnits / ip;

                //for display
                for (i = 0; i < ptsFound; i++)
                {
                    // Each edge's fractional index is truncated to its sample point, and a red
                    // circle is drawn there.
                    int index = (int)myEd1[i];
                    SlideScannerWizardHelper.DrawCircle(CameraImageDocument, @"Scale" + i, samplePoints[index].X, samplePoints[index].Y, 10, 10, true, Brushes.Red, LineDrawStyle.Dash, 1);
                }

            }

            return scale;
        }

        
        private bool RunScalingCalibration()
        {            
            bool isOk = DoScaling();

            // Stores the result that BeginStepCore later uses to allow forward navigation.
            OpticArray.HaveScaling = isOk;
            return isOk;
        }



        // Scaling X
        private double ScalingX(int i)
        {
            string _info = "Scaling X";
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, _info, SlideScannerWizardHelper.MessageType.Info);

            double imgHeight, imgWidth;
            double distUnits;
            double lineWidth;
            double offset;

            // mvx and mvy are this optic's centre offset from optic 0's. They are applied as a
            // relative move after reaching the calibration position.
            double centerX0 = OpticArray[0].CenterX;
            double centerY0 = OpticArray[0].CenterY;

            double mvx = OpticArray[i].CenterX - centerX0;
            double mvy = OpticArray[i].CenterY - centerY0;


            // Optics above 10x use the finer grid settings: spacing 10, line width 2, offset 22.5
            // and another calibration position. All others use 100, 5 and 45.
            if (OpticArray[i].Magnification > 10)
            {
                distUnits = 10.0;
                lineWidth = 2.0;
                offset = 22.5;
                Wizard.MoveToCalPosition(23500, 1500);
                Devices.RunAutofocusFine(1.01);
            }
            else
            {
                distUnits = 100.0;
                lineWidth = 5.0;
                offset = 45.0;
                Wizard.MoveToCalPosition(15000, 0);
                Devices.RunAutofocusFine(1.01);
            }

            Devices.MoveRel(mvx, mvy);

            imgHeight = Devices.ScanCamera.MaxImageSize.Height;
            imgWidth = Devices.ScanCamera.MaxImageSize.Width;
            double alpha = OpticArray.SlideRotation + OpticArray.Rotation;
            // The line is shifted below the image centre by offset converted to pixels. For
            // example, offset 45 and DraftScaleX 0.5 give 90 pixels.
            double delta = offset / OpticArray[i].DraftScaleX;

            double x0 = 0.0;
            // A horizontal line across the full width through the shifted centre, tilted by the
            // combined rotation in radians. For a 2000x1500 image, alpha 0.01 and delta 90, it
            // runs from y ≈ 830 to y ≈ 850.
            double y0 = imgHeight / 2 - Math.Tan(alpha) * (imgWidth / 2 - 0) + delta;
            double x1 = imgWidth - 0;
            double y1 = imgHeight / 2 + Math.Tan(alpha) * (imgWidth / 2 - 0) + delta;

            SlideScannerWizardHelper.RemoveAllAnnotations(CameraImageDocument);
            SlideScannerWizardHelper.DrawLine(CameraImageDocument, @"scalingX", x0, y0, x1, y1, 5, string.Empty,
                Brushes.Red, 48);
            SlideScannerWizardHelper.Wait(200);

            // The same end points are used for drawing and for profiling, so the displayed line is
            // the one measured.
            double scale = GetscalingFromGreyProfile(i, x0, y0, x1, y1, distUnits, lineWidth);


            return scale;

        }


        private double ScalingY(int i)
        {
            string _info = "Scaling Y";
            SlideScannerWizardHelper.MessageToImage(CameraImageDocument, _info, SlideScannerWizardHelper.MessageType.Info);

            double distUnits;
            double lineWidth;
            double offset;
            double imgHeight;
            double imgWidth;

            double centerX0 = OpticArray[0].CenterX;
            double centerY0 = OpticArray[0].CenterY;

            double mvx = OpticArray[i].CenterX - centerX0;
            double mvy = OpticArray[i].CenterY - centerY0;


            if (OpticArray[i].Magnification > 10)
            {
                distUnits = 10.0;
                lineWidth = 2.0;
                offset = 22.5;
                Wizard.MoveToCalPosition(23000, 2000);
                Devices.RunAutofocusFine(1.01);


            }
            else
            {
                distUnits = 100.0;
                lineWidth = 5.0;
                offset = 45.0;
                Wizard.MoveToCalPosition(15000, 10000);
                Devices.RunAutofocusFine(1.01);
            }

            Devices.MoveRel(mvx, mvy);



            imgHeight = Devices.ScanCamera.MaxImageSize.Height;
            imgWidth = Devices.ScanCamera.MaxImageSize.Width;
            double alpha = OpticArray.SlideRotation + OpticArray.Rotation;
            // The vertical line's shift uses DraftScaleY.
            double delta = offset / OpticArray[i].DraftScaleY;



            // The names are swapped here: y0 and y1 hold X coordinates computed from the image
            // width, and x0 and x2 hold the Y ends 0 and imgHeight. The tilt has the opposite sign
            // to ScalingX, which keeps the line perpendicular to the horizontal one.
            double x0 = 0.0;
            double y0 = imgWidth / 2 + Math.Tan(alpha) * (imgHeight / 2 - 0) + delta;
            double y1 = imgWidth / 2 - Math.Tan(alpha) * (imgHeight / 2 - 0) + delta;
            double x2 = imgHeight - 0;

            SlideScannerWizardHelper.RemoveAllAnnotations(CameraImageDocument);
            SlideScannerWizardHelper.DrawLine(CameraImageDocument, @"scalingX", y0, x0, y1, x2, 5, string.Empty,
                Brushes.Red, 48);
            SlideScannerWizardHelper.Wait(200);

            // The profile runs top to bottom through the shifted centre column.
            double scale = GetscalingFromGreyProfile(i, y0, x0, y1, x2, distUnits, lineWidth);
            SlideScannerWizardHelper.Wait(200);


            return scale;
        }

        #endregion
    }
}
