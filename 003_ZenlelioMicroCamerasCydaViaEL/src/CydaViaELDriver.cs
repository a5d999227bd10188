/*
 * Drives a uc480 color camera. The constructor opens the device, refuses it unless its EEPROM data
 * match the expected identifier, and hooks the frame events. InitializeCore then publishes frame,
 * binning, gain, pixel clock, exposure and white balance parameters with their ranges. Before each
 * acquisition, ValidateParameters and ValidateGeometry snap frames to a 4-pixel grid under
 * binning, and SetupCamera writes only the settings that changed. Frames are signalled from the
 * camera's event thread through frameEvent and the active memory id in imageBuffer, then copied
 * row by row into the caller's image, where per-channel lookup tables apply the software share of
 * the white balance. The nested controller splits white balance between hardware gains and those
 * tables, and searches for an automatic balance by snapping images until the channel means agree.
 */
namespace Zenlelio.Micro.Cameras.CydaViaEL
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Runtime.ExceptionServices;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using Zenlelio.Micro.Cameras;
  using Zenlelio.Micro.Cameras.CydaViaEL;
  using Zenlelio.Micro.Cameras.CydaViaEL.Cameras.CydaViaEL;
  using Zenlelio.Micro.Cameras.Primitives;
  using Zenlelio.Micro.Devices;
  using Zenlelio.Micro.Diagnostics;
  using Zenlelio.Micro.Interfaces;
  using CyriTix;
  using Zenlelio.Micro.LM;
  using Zenlelio.Micro.Utilities;
  using Zenlelio.Micro.Win32;

  using uc480;
  using Defines = uc480.Defines;

  internal class CydaViaELDriver : BasicCamera
  {
    /// <summary>
    /// Immutable record of the exposure time, frame rate and pixel clock that
    /// SetExposureTime(double) left on the device. SetExposureTime(CameraParameterCollection)
    /// copies all three back into the parameters, so callers see the values actually applied rather
    /// than the ones requested.
    /// </summary>
    private class ExposureSettings
    {
      public double ExposureTime
      {
        get;
        private set;
      }

      public double Framerate
      {
        get;
        private set;
      }

      public int PixelClock
      {
        get;
        private set;
      }

      public ExposureSettings(double exposureTime, double frameRate, int pixelClock)
      {
        this.ExposureTime = exposureTime;
        this.Framerate = frameRate;
        this.PixelClock = pixelClock;
      }
    }

    /// <summary>
    /// Exposure limits found by QueryGlobalSpeedRanges. The minimum comes from the fastest pixel
    /// clock and frame rate; the maximum comes from the slowest, capped by the configured
    /// MaximumExposureTime.
    /// </summary>
    private struct SpeedRanges
    {
      public double MinExposureTime;
      public double MaxExposureTime;
    }

    /// <summary>
    /// Controls the automatic white balance.
    /// </summary>
    private class AutoWhiteBalanceController
    {
      /// <summary>
      /// Owning driver. As a nested class, the controller calls the driver's private members
      /// directly: camera, cameraParameters, the white balance presets, ValidateParameters,
      /// PrepareForAcquisition and GetSnapImageCore.
      /// </summary>
      private CydaViaELDriver cydaViaELDriver;

      private bool freezeHardwareGains = true;

      public AutoWhiteBalanceController(CydaViaELDriver cydaViaELDriver)
      {
        this.cydaViaELDriver = cydaViaELDriver;
      }

      /// <summary>
      /// Both checks are needed. A collection without a color mode parameter counts as not RGB, so
      /// the hardware balance search returns at once for it.
      /// </summary>
      private bool IsColorModeRgb(CameraParameterCollection parameters)
      {
        return (parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode);
      }

      /// <summary>
      /// Finds hardware white balance gains by feedback. Each pass writes the working gains, snaps
      /// an image through MeasureRGBMeans and derives new gains from the channel means, for at most
      /// LOOPMAX passes. The pass with the smallest spread between channels is kept. With
      /// doFineTuning, one more snap corrects those gains by the remaining channel ratios. All
      /// measuring runs on a clone; only the final assignment to parameters.WhiteBalance changes
      /// the caller's collection.
      /// </summary>
      public void ComputeWhiteBalanceInFrameHW(CameraParameterCollection parameters, Rect imageROI, bool doFineTuning)
      {
        if (!this.IsColorModeRgb(parameters))
        {
          return;
        }

        // A second bridge over the same camera handle the driver uses. Its reads and writes reach
        // the same device gains and color correction state as the driver's cached
        // cameraParameters.
        ParameterBridge cameraParameters = new ParameterBridge(this.cydaViaELDriver.camera);

        // Measurements use a clone with zero white balance offset and zero saturation.
        // AdjustHardware therefore computes a temperature of 0 * 1000 + 5000 = 5000 while
        // snapping, and SetupCamera writes saturation 0 + 1.0. The caller's own offset and
        // saturation stay untouched.
        CameraParameterCollection workingParameters = parameters.Clone();

        workingParameters.WhiteBalance = cameraParameters.WhiteBalanceValues;
        workingParameters.WhiteBalanceOffset = 0d;
        workingParameters.ColorSaturation = 0.0d;
        // Color correction is switched off for the measuring passes. The previous state is
        // restored after the loop, before the fine-tuning snap.
        bool isColorCorrectionEnabled = cameraParameters.IsColorCorrectionEnabled;
        cameraParameters.IsColorCorrectionEnabled = false;

        // The best gains start as the current hardware values. If every pass is too dark, these
        // are what the method writes back to parameters.
        double wbestRed = workingParameters.WhiteBalance.Red;
        double wbestGreen = workingParameters.WhiteBalance.Green;
        double wbestBlue = workingParameters.WhiteBalance.Blue;

        double rFound = 0, gFound = 0, bFound = 0;
        // Each pairwise difference divided by the gray mean is at most 3, because |R − G| ≤ R + G
        // ≤ 3 × gray. So h stays below 9, and the first bright pass always replaces this starting
        // value of 300.
        double hbest = 300;

        bool autoit = true;

        const int LOOPMAX = 10;

        int loop = 0;
        // j records the pass whose gains were kept; it is used only in the final log line.
        int j = 0;
        // loop is declared outside the for statement so that afterwards it shows whether the
        // convergence break ended the search (loop < LOOPMAX) or all passes ran.
        for (; loop < LOOPMAX; ++loop)
        {
          // Writing and then reading back makes the working gains equal to what the device
          // accepted. The gains recorded as prew below are therefore the ones that produced the
          // measured image.
          cameraParameters.WhiteBalanceValues = workingParameters.WhiteBalance;
          workingParameters.WhiteBalance = cameraParameters.WhiteBalanceValues;

          // The snap goes through PrepareForAcquisition. SetupCamera and AdjustHardware therefore
          // apply the clone's white balance according to the AWB mode before the image is taken.
          AutoWhiteBalanceController.RGBValues meanValues = this.MeasureRGBMeans(workingParameters, imageROI, autoit);

          // A channel mean of 2 or less, on the 0 to 255 scale of the 8-bit data, is too dark to
          // give a usable ratio. Later divisions by the green or gray mean would also become
          // unstable. Such a pass restarts from a calibrated preset instead of deriving new gains.
          if (meanValues.RGB.Any(value => value <= 2.0))
          {
            CydaViaELDriver.log.DebugFormat("CydaViaEL WhiteBalance:\tRGBMean WBValue(Low):\t{0:F2}\t{1:F2}\t{2:F2}\tH={3:F2}\n", meanValues.Red, meanValues.Green, meanValues.Blue, meanValues.Gray);
            // All-zero means also come back from MeasureRGBMeans when the region misses the image.
            // The method then logs every working parameter and returns without changing
            // parameters.WhiteBalance.
            if (meanValues.RGB.All(value => value <= 0.0))
            {
              cameraParameters.IsColorCorrectionEnabled = isColorCorrectionEnabled;
              StringBuilder sb = new StringBuilder();
              foreach (var param in workingParameters)
              {
                sb.AppendLine(string.Format("{0} : {1}", param.Name, param.Value));
              }

              log.DebugFormat("CydaViaEL WhiteBalance:\tBlack Image:\n{0}", sb.ToString());

              return;
            }

            // A dark blue channel selects the 3200k preset; otherwise the 5500k preset is used.
            // Writing the preset and reading it back stores the device-accepted values in the
            // preset field, so later fallbacks reuse exactly what the camera holds.
            if (meanValues.Blue <= 2.0)
            {
              this.cydaViaELDriver.cameraParameters.WhiteBalanceValues = this.cydaViaELDriver.WhiteBalancePreset3200k;
              this.cydaViaELDriver.WhiteBalancePreset3200k = this.cydaViaELDriver.cameraParameters.WhiteBalanceValues;
            }
            else
            {
              this.cydaViaELDriver.cameraParameters.WhiteBalanceValues = this.cydaViaELDriver.WhiteBalancePreset5500k;
              this.cydaViaELDriver.WhiteBalancePreset5500k = this.cydaViaELDriver.cameraParameters.WhiteBalanceValues;
            }

            workingParameters.WhiteBalance = this.cydaViaELDriver.cameraParameters.WhiteBalanceValues;
          }
          else
          {
            // prew keeps the gains that produced this measurement. They are the candidate to keep,
            // and the next gains are derived from them.
            var prew = new CameraWhiteBalanceValues(workingParameters.WhiteBalance.Red, workingParameters.WhiteBalance.Green, workingParameters.WhiteBalance.Blue);

            // Each pairwise difference is divided by the gray mean, which makes the spread
            // independent of brightness. Example: means R 110, G 100, B 90 give gray 100, rg 0.1,
            // rb 0.2, gb 0.1 and h 0.4.
            var prediv = 1 / meanValues.Gray;

            var rg = prediv * Math.Abs(meanValues.Red - meanValues.Green);
            var rb = prediv * Math.Abs(meanValues.Red - meanValues.Blue);
            var gb = prediv * Math.Abs(meanValues.Green - meanValues.Blue);

            var h = rg + rb + gb;

            // Keeps the gains with the smallest spread h seen so far, together with the means they
            // produced.
            if (hbest > h)
            {
              hbest = h;
              wbestRed = prew.Red;
              wbestGreen = prew.Green;
              wbestBlue = prew.Blue;
              rFound = meanValues.Red;
              gFound = meanValues.Green;
              bFound = meanValues.Blue;
              j = loop;
              CydaViaELDriver.log.DebugFormat("CydaViaEL WhiteBalance:\t{0}: RGBMean WBValue(Best):\t{1:F2}\t{2:F2}\t{3:F2}\tH={4:F2}\n", loop, rFound, gFound, bFound, gFound);
            }
            else
            {
              CydaViaELDriver.log.DebugFormat("CydaViaEL WhiteBalance:\t{0}: RGBMean WBValue(Test):\t{1:F2}\t{2:F2}\t{3:F2}\tH={4:F2}\n", loop, meanValues.Red, meanValues.Green, meanValues.Blue, meanValues.Gray);
            }

            // -- Check Diff.
            const double TOL = 0.030;
            // The search has converged when every pairwise difference is below 3 % of the gray
            // mean. In the example above, rg 0.1 exceeds 0.030, so the loop goes on. On
            // convergence the current gains are kept, even if an earlier pass had a lower h.
            bool check = (rg < TOL && rb < TOL && gb < TOL);
            CydaViaELDriver.log.DebugFormat("CydaViaEL WhiteBalance:\tCheck WBValue:\t{0:F3}\t{1:F3}\t{2:F3}\t(< {3:F2} {4})\n", rg, rb, gb, TOL, check ? "!!" : "??");

            if (check)
            {
              wbestRed = prew.Red;
              wbestGreen = prew.Green;
              wbestBlue = prew.Blue;
              j = loop;
              break;
            }

            // New gains are the previous gains scaled by each channel's mean relative to green,
            // then divided by the largest so that the biggest gain is 1. Green exceeds 2 here, so
            // the division is defined. Example: means 110, 100, 90 with gains 1, 1, 1 become 1.1,
            // 1, 0.9; dividing by 1.1 gives 1, 0.909, 0.818.
            meanValues.Normalize(meanValues.Green);

            meanValues.Red *= prew.Red;
            meanValues.Green *= prew.Green;
            meanValues.Blue *= prew.Blue;

            var div = 1 / Math.Max(meanValues.Red, Math.Max(meanValues.Green, meanValues.Blue));

            workingParameters.WhiteBalance = new CameraWhiteBalanceValues(div * meanValues.Red, div * meanValues.Green, div * meanValues.Blue);
          }
        }

        // loop is below LOOPMAX only after the convergence break. Ten passes without convergence
        // still keep the gains with the smallest spread.
        if (loop < LOOPMAX)
        {
          CydaViaELDriver.log.DebugFormat("CydaViaEL WhiteBalance:\tWBValue found:\tLoops = {0}\n", loop + 1);
        }
        else
        {
          CydaViaELDriver.log.DebugFormat("CydaViaEL WhiteBalance:\t***HardWare WBValue not adjustable!\n");
        }

        CydaViaELDriver.log.DebugFormat("CydaViaEL WhiteBalance:\tFound in loop = {0}   WBValue(Found):\t{1:F2}\t{2:F2}\t{3:F2}\n", j, rFound, gFound, bFound);

        /////
        //// set WhiteBalanceGain to Software
        /////
        cameraParameters.IsColorCorrectionEnabled = isColorCorrectionEnabled;

        // Fine tuning is requested only in the combined hardware and software mode. It writes the
        // best gains once more and measures with color correction restored. Each best gain is then
        // multiplied by its channel's remaining ratio to green and rescaled so the largest is 1.
        // Example: best gains 1, 0.9, 0.8 with means 104, 100, 96 become 1.04, 0.9, 0.768, then 1,
        // 0.865, 0.738.
        if (doFineTuning)
        {
          double redValue2find = wbestRed;
          double greenValue2find = wbestGreen;
          double blueValue2find = wbestBlue;

          var  value2find = new CameraWhiteBalanceValues(redValue2find, greenValue2find, blueValue2find);
          workingParameters.WhiteBalance = value2find;

          // The gains are written through the driver's cached bridge and read back, so the
          // measurement uses device-accepted values. value2find keeps the requested gains for the
          // comparison after the snap.
          this.cydaViaELDriver.cameraParameters.WhiteBalanceValues = workingParameters.WhiteBalance;

          // second pass with stright color correction
          workingParameters.WhiteBalance = this.cydaViaELDriver.cameraParameters.WhiteBalanceValues;

          /////
          //// final estimation of WhiteBalance
          ////
          autoit = true;
          /////
          /////
          var meanValues = this.MeasureRGBMeans(workingParameters, imageROI, autoit);
          var rx = meanValues.Red;
          var gx = meanValues.Green;
          var bx = meanValues.Blue;
          var gs = meanValues.Gray;

          CydaViaELDriver.log.DebugFormat("CydaViaEL WhiteBalance:\tRGBMean WBValue(HWBest):\t{0:F2}\t{1:F2}\t{2:F2}\tH={3:F2}\n", rx, gx, bx, gs);
          rx /= gx; bx /= gx; gx = 1.0;
          wbestRed *= rx; wbestGreen *= gx; wbestBlue *= bx;
          var divxx = 1 / Math.Max(wbestRed, Math.Max(wbestGreen, wbestBlue));
          wbestRed *= divxx; wbestGreen *= divxx; wbestBlue *= divxx;

          // the colorcorrection is withdrawn if parameters are changed
          var hardwareGainsAfterCalculation = cameraParameters.WhiteBalanceValues;
          // Compares the hardware gains after the measurement with the requested ones. A
          // difference is only logged and does not change the result.
          if (value2find.Red != hardwareGainsAfterCalculation.Red ||
              value2find.Green != hardwareGainsAfterCalculation.Green ||
              value2find.Blue != hardwareGainsAfterCalculation.Blue)
          {
            CydaViaELDriver.log.DebugFormat("CydaViaEL WhiteBalance:\t***WBValue(HWBest) changes***\n");
          }
        }

        /////
        //// set WhiteBalance
        ////
        parameters.WhiteBalance = new CameraWhiteBalanceValues(wbestRed, wbestGreen, wbestBlue);
      }

      /// <summary>
      /// Measures the RGB means of the image area.
      /// </summary>
      private AutoWhiteBalanceController.RGBValues MeasureRGBMeans(CameraParameterCollection parameters, Rect roi, bool freezeHardwareGains)
      {
        // The clone is handled like a normal snapshot. ValidateParameters settles the frame and
        // pixel type before the stream is prepared from them, and the settings are pushed to the
        // device before the snap. ConversionAndColorProcessing throws if the stream size differs
        // from the device ROI, so this order has to hold.
        this.cydaViaELDriver.ValidateParameters(parameters);

        using (var image = new CameraImageStream())
        {
          this.cydaViaELDriver.InitializeCameraStream(image, parameters, false);

          this.freezeHardwareGains = freezeHardwareGains;

          /////////////////////////////////////////////////////
          //// no WhiteBalance Gains !!
          ////

          this.cydaViaELDriver.PrepareForAcquisition(parameters, false);

          this.cydaViaELDriver.GetSnapImageCore(image, parameters);

          // An empty roi means the whole image. Otherwise the roi is cut to the image bounds. The
          // image is rotated into the requested orientation before clipping, so the roi is applied
          // in oriented image coordinates.
          if (!roi.IsEmpty)
          {
            image.RealizeOrientation(parameters.ImageOrientation);
            roi = Rect.Intersect(roi, new Rect(0.0, 0.0, image.Width, image.Height));

            // A region lying wholly outside the image returns all-zero means. The caller treats
            // this as a black image and ends its search.
            if (roi.Equals(Rect.Empty))
            {
              return AutoWhiteBalanceController.RGBValues.Empty();
            }

            image.ClipRect((int)roi.Left, (int)roi.Top, (int)roi.Width, (int)roi.Height);
          }

          var meanRgbValues = AutoWhiteBalanceController.RGBValues.Empty();

          double sumR = 0, sumG = 0, sumB = 0;
          image.GetPixelSumRGB(ref sumR, ref sumG, ref sumB);
          // Means are taken over every pixel of the image, clipped or not. For example, a red sum
          // of 1,000,000 over a 100 x 100 region gives a red mean of 100. Gray is the plain
          // average of the three channel means.
          var pixelSum = image.Width * image.Height;
          meanRgbValues.Red = sumR / pixelSum;
          meanRgbValues.Green = sumG / pixelSum;
          meanRgbValues.Blue = sumB / pixelSum;
          meanRgbValues.Gray = (meanRgbValues.Red + meanRgbValues.Green + meanRgbValues.Blue) / 3;

          return meanRgbValues;
        }
      }

      /// <summary>
      /// Adjust the hardware settings of the CydaViaEL to set white balance parameters.
      /// </summary>
      /// <param name="parameters">The parameters of the camera driver that should be applied first</param>
      /// <param name="cameraHardware">The settings of the CydaVia connection</param>
      /// <returns>The software white balance parameters.</returns>
      public WhiteBalanceParameters AdjustHardware(CameraParameterCollection parameters, ParameterBridge cameraHardware)
      {
        // Called from SetupCamera on every acquisition setup. It splits parameters.WhiteBalance,
        // shifted by the white balance offset, into device gains on cameraHardware and a returned
        // pair of software factors. The AWB mode parameter decides the split.
        WhiteBalanceParameters result;

        WhiteBalanceUsages mode = (WhiteBalanceUsages)PropertyConverter.GetInt32FromString(parameters.Value(CydaViaELDriver.AWBModeParameterKey), 0);
        // The offset maps linearly to the temperature handed to AdjustForTemperature: offset 0.5
        // gives 5500, offset −1.8 gives 3200.
        double temperature = (parameters.WhiteBalanceOffset * 1000 + 5000);
        CameraWhiteBalanceValues wb = parameters.WhiteBalance.AdjustForTemperature(temperature);

        if (mode == WhiteBalanceUsages.OnlySoftware)
        {
          double red = wb.Red;
          double green = wb.Green;
          double blue = wb.Blue;

          // Software factors are the inverses of red and blue relative to green, with green fixed
          // at 1. Example: white balance 0.5, 1, 0.25 gives a red factor of 2 and a blue factor of
          // 4. The WhiteBalanceParameters constructor takes blue first.
          red /= green;
          blue /= green;

          red = 1 / red;
          blue = 1 / blue;

          result = new WhiteBalanceParameters(blue, red);

          // In software-only mode the hardware runs at unit gains with color correction on, so the
          // whole balance happens in the lookup tables of ConversionAndColorProcessing.
          cameraHardware.IsColorCorrectionEnabled = true;
          cameraHardware.WhiteBalanceValues = new CameraWhiteBalanceValues(1.0, 1.0, 1.0);
        }
        else if (mode == WhiteBalanceUsages.CombinedHardwareSoftware)
        {
          // The hardware takes the part it can reproduce. Each gain is scaled by 100 and snapped
          // to the nearest factor the device offers, then written and read back.
          IDSGainFactors hwGainslidewithoutcc = IDSGainFactors.FromWhiteBalanceValues(wb);

          int hardwareGainRedHysteresis = cameraHardware.GetNearestGainFactor(100 * hwGainslidewithoutcc.Red, false);
          int hardwareGainGreenHysteresis = cameraHardware.GetNearestGainFactor(100 * hwGainslidewithoutcc.Green, false);
          int hardwareGainBlueHysteresis = cameraHardware.GetNearestGainFactor(100 * hwGainslidewithoutcc.Blue, false);

          cameraHardware.WhiteBalanceValues = new CameraWhiteBalanceValues(hardwareGainRedHysteresis, hardwareGainGreenHysteresis, hardwareGainBlueHysteresis);
          var hwGainsAfterCalculation = cameraHardware.WhiteBalanceValues;

          // Software factors cover the rest: the requested values divided by the read-back
          // hardware gains, then inverted relative to green as in the software-only branch.
          // Example: requested red 1.0 with hardware red read back as 0.8 leaves 1.25 for
          // software, before the green normalization.
          var whiteBalanceForSoftwareGains = new CameraWhiteBalanceValues(wb.Red / hwGainsAfterCalculation.Red, wb.Green / hwGainsAfterCalculation.Green, wb.Blue / hwGainsAfterCalculation.Blue);

          double red = whiteBalanceForSoftwareGains.Red;
          double green = whiteBalanceForSoftwareGains.Green;
          double blue = whiteBalanceForSoftwareGains.Blue;

          red /= green;
          blue /= green;

          red = 1 / red;
          blue = 1 / blue;

          result = new WhiteBalanceParameters(blue, red);
        }
        else
        {
          // Hardware-only modes leave both software factors at 1, so ConversionAndColorProcessing
          // skips the lookup tables. Color correction stays on except in
          // OnlyHardwareWithoutColorCorrection.
          result = new WhiteBalanceParameters(1.0, 1.0);

          cameraHardware.WhiteBalanceValues = wb;
          cameraHardware.IsColorCorrectionEnabled = !(mode == WhiteBalanceUsages.OnlyHardwareWithoutColorCorrection);
        }

        return result;
      }

      /// <summary>
      /// A mutable struct of channel means. Because it is a value type, Normalize and the channel
      /// multiplications in ComputeWhiteBalanceInFrameHW act on that method's local copy.
      /// </summary>
      private struct RGBValues
      {
        public double Red;
        public double Green;
        public double Blue;
        public double Gray;

        /// <summary>
        /// Yields the three color channels without Gray; the dark-image and black-image checks use
        /// it.
        /// </summary>
        public IEnumerable<double> RGB
        {
          get
          {
            return new[] { Red, Green, Blue };
          }
        }

        public RGBValues(double red, double green, double blue, double gray)
        {
          Red = red;
          Green = green;
          Blue = blue;
          Gray = gray;
        }

        public static AutoWhiteBalanceController.RGBValues Empty()
        {
          return new AutoWhiteBalanceController.RGBValues(0, 0, 0, 0);
        }

        /// <summary>
        /// Divides the color channels by val and leaves Gray unchanged. The controller passes the
        /// green mean, so green becomes 1.
        /// </summary>
        public void Normalize(double val)
        {
          Red /= val;
          Green /= val;
          Blue /= val;
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
          return string.Format("Red = {0}; Green = {1}; Blue = {2}; Gray = {3}", Red.ToString(), Green.ToString(), Blue.ToString(), Gray.ToString());
        }
      }
    }

    public delegate string CheckOperationResultDelegate(string context, Defines.Status result, bool doesThrowException, string userData);

    /// <summary>
    /// Command key registered in AddCommands and matched case-insensitively in PerformNamedTask.
    /// </summary>
    public static readonly string GetCameraGainsCommandKey = "GetCameraGains";

    /// <summary>
    /// Static logger shared by all instances and the nested controller; SetLogger replaces it for
    /// every driver at once.
    /// </summary>
    private static ILog2 log = Log4NetWrapper.GetLogger(typeof(CydaViaELDriver));

    /// <summary>
    /// Keys of the driver-specific parameters created in InitializeCore. AWBMode holds a
    /// WhiteBalanceUsages value as an integer string, read by GetAutoWhiteBalanceMode and
    /// AdjustHardware.
    /// </summary>
    private const string PixelClockParameterKey = "PixelClock";
    private const string MasterGainParameterKey = "MasterGain";
    private const string RedGainParameterKey = "RedGain";
    private const string GreenGainParameterKey = "GreenGain";
    private const string BlueGainParameterKey = "BlueGain";
    private const string GainBoostParameterKey = "GainBoost";
    private const string AWBModeParameterKey = "AWBMode";

    private const double DesiredFrameRate = 0;

    /// <summary>
    /// The constructor closes and rejects any camera whose EEPROM data differ from this string.
    /// </summary>
    private const string ValidEEPROMIdentifyer = "Zenlelio-MI";

    /// <summary>
    /// The image memory buffer
    /// </summary>
    private readonly ImageBuffer imageBuffer;
    /// <summary>
    /// Event to signal, that the streaming has filled the image memory buffer
    /// </summary>
    private readonly ManualResetEvent frameEvent;

    /// <summary>
    /// Counter for displayed live images, which should be dropped out since AFs are still running.
    /// </summary>
    private int dropLiveFrames = 1;

    /// <summary>
    /// The camera
    /// </summary>
    private uc480.Camera camera;

    /// <summary>
    /// The current ROI
    /// </summary>
    private Rect currentFrame = new Rect();

    /// <summary>
    /// The list of binning values
    /// </summary>
    private List<Size> binningValues;

    /// <summary>
    /// The list of binning modes
    /// </summary>
    private List<Int32> binningModes;

    /// <summary>
    /// The desired binning
    /// </summary>
    private Int32 desiredBinning = 0;

    /// <summary>
    /// Cached parameters of the camera for fast acces.
    /// </summary>
    private ParameterBridge cameraParameters;
    	    
    /// <summary>
    /// The software white balance parameters, shared between threads.
    /// </summary>
    //// ReSharper disable once InconsistentNaming
    private WhiteBalanceParameters softwareWhiteBalanceParameters = new WhiteBalanceParameters(1.0, 1.0);

    /// <summary>
    /// The auto white balance controller.
    /// </summary>
    private readonly AutoWhiteBalanceController autoWhiteBalanceController;

    /// <summary>
    /// The invariant camera gains (3200k) determined by calibration.
    /// </summary>
    private CameraWhiteBalanceValues WhiteBalancePreset3200k = new CameraWhiteBalanceValues(1.0, 1.0, 1.0);

    /// <summary>
    /// The invariant camera gains (5500k) determined by calibration.
    /// </summary>
    private CameraWhiteBalanceValues WhiteBalancePreset5500k = new CameraWhiteBalanceValues(1.0, 1.0, 1.0);

    /// <summary>
    /// The geometry object
    /// </summary>
    private CameraGeometry cameraGeometry;

    /// <summary>
    /// The geometric frame last validated in ValidateParameters for live or snapping.
    /// </summary>
    private Rect lastValidatedFrame = new Rect(0.0, 0.0, 0.0, 0.0);

    /// <summary>
    /// The image orientation last validated in ValidateParameters for live or snapping.
    /// </summary>
    private ImageOrientation lastValidatedImageOrientation = ImageOrientation.Rotate;

    /// <summary>
    /// The storage place for an exception which may get thrown in the streaming thread
    /// </summary>
    private ConcurrentQueue<ExceptionDispatchInfo> frameEventExceptions;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="CydaViaELDriver"/> class.
    /// </summary>
    /// <param name="api">The api.</param>
    /// <param name="id">The id.</param>
    public CydaViaELDriver(CameraManager api, int id)
      : base(api, id)
    {
      // The queue exists before the frame handler is subscribed, because the handler stores its
      // exceptions there.
      this.frameEventExceptions = new ConcurrentQueue<ExceptionDispatchInfo>();
      this.camera = new uc480.Camera();
      // The device is opened with id + 1, so driver id 0 opens camera 1. A failing Init throws
      // through CheckResult.
      this.CheckResult("Init camera", this.camera.Init(id + 1, IntPtr.Zero));
      this.cameraParameters = new ParameterBridge(this.camera);

      this.frameEvent = new ManualResetEvent(false);

      // The unique name joins the manager name and the serial number. The display name gains a
      // suffix only for later cameras; for example, id 1 appends " #2".
      this.UniqueName = string.Format("{0}_S{1}", api.Name, this.cameraParameters.SerialNumber);
      this.DisplayName = "Cydavia 105 color";
      if (id > 0)
      {
        this.DisplayName += string.Format(" #{0}", id + 1);
      }

      // A camera with non-matching EEPROM data is closed and its fields are cleared before the
      // exception is thrown, so no device handle stays open for a refused model.
      if (this.cameraParameters.EEPROMData != ValidEEPROMIdentifyer)
      {
        this.CheckResult("Exit camera", this.camera.Exit());
        this.cameraParameters = null;
        this.camera = null;

        log.ErrorFormat("CydaViaEL is unsupported model.");
        throw new TypeInitializationException("Cydavia 105 color driver", new Exception("Unsupported camera model."));
      }

      // The image buffer is created only after the model check, and it reports device failures
      // through this driver's CheckResult.
      this.imageBuffer = new ImageBuffer(this.camera, this.CheckResult);

      // Frame events feed frameEvent and the active memory id that GetSnapImageCore and
      // GetLiveImageCore wait on and read.
      this.camera.EventFrame += this.OnFrameEvent;
      this.camera.EventCaptureStatus += this.OnCaptureStatusEvent;

      this.StartUp();

      this.autoWhiteBalanceController = new AutoWhiteBalanceController(this);
    }
    
    /// <summary>
    /// Sets the logger interface.
    /// </summary>
    /// <param name="newLog">The new log interface.</param>
    public override void SetLogger(ILog2 newLog)
    {
      log = newLog;
    }

    /// <summary>
    /// Determines whether the current camera parameters support continuous acquisition.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <returns>
    ///   <c>true</c> if [is continuous acquisition available] [the specified parameters]; otherwise, <c>false</c>.
    /// </returns>
    public override bool IsContinuousAcquisitionAvailable(ParameterCollection parameters)
    {
      return false;
    }

    /// <summary>
    /// Get the next snap image from the camera.
    /// </summary>
    /// <param name="image">The snapped image.</param>
    /// <param name="parameters">The camera parameters.</param>
    public override void GetSnapImageCore(CameraImageStream image, CameraParameterCollection parameters)
    {
      // The capture status is cleared and the software trigger set, so the Freeze call below
      // captures exactly one frame on request.
      this.camera.Information.ResetCaptureStatus();
      this.camera.Trigger.Set(Defines.TriggerMode.Software);

      ExceptionDispatchInfo exceptionFromStreamingThread;
      // A failure recorded on the camera's event thread is rethrown here, on the caller's thread,
      // with its original stack. Only one queued exception is raised per call.
      if (!this.frameEventExceptions.IsEmpty && this.frameEventExceptions.TryDequeue(out exceptionFromStreamingThread))
      {
        exceptionFromStreamingThread.Throw();
      }
      log.DebugFormat(this.Name + ".GetSnapImageCore()");

      // Buffer 0 is marked active and the event is cleared before Freeze. The wait below can
      // therefore be satisfied only by the frame this call requests, whose memory OnFrameEvent
      // then records.
      this.imageBuffer.SetActiveImageMemId(0, true);
      this.frameEvent.Reset();
      this.camera.Acquisition.Freeze();
      const int ImageTransformationTimeout = 10000;
      // Waits up to 10000 ms for OnFrameEvent. The event is cleared again right after, so the next
      // acquisition starts unsignalled.
      if (!this.frameEvent.WaitOne(ImageTransformationTimeout))
      {
        throw new TimeoutException("No frame received from the camera within the timeout.");
      }
      this.frameEvent.Reset();
      // The memory id recorded by OnFrameEvent locates the frame. Its pitch and address let the
      // copy walk the rows in the device's layout.
      Int32 memId = this.imageBuffer.GetActiveImageMemId();
      Int32 pitch;
      this.CheckResult("GetImageMemPitch", this.camera.Memory.GetPitch(memId, out pitch));
      IntPtr cameraImage;
      this.CheckResult("GetAdress", this.camera.Memory.ToIntPtr(memId, out cameraImage));

      this.ConversionAndColorProcessing(parameters, image, cameraImage, pitch);

      // Stamps the time only when the conversion has not already set one.
      if (!image.AcquisitionTime.HasValue)
      {
        image.AcquisitionTime = DateTime.Now;
      }
    }

    /// <summary>
    /// Gets the current live image from the camera.
    /// </summary>
    /// <param name="image">The use live image.</param>
    /// <param name="parameters">The camera parameters.</param>
    public override void GetLiveImageCore(CameraImageStream image, CameraParameterCollection parameters)
    {
      ExceptionDispatchInfo exceptionFromStreamingThread;
      // Live capture is stopped before a streaming failure is rethrown, so the device stops
      // filling memory that no caller will collect.
      if (!this.frameEventExceptions.IsEmpty && this.frameEventExceptions.TryDequeue(out exceptionFromStreamingThread))
      {
        this.StopLive(parameters);
        exceptionFromStreamingThread.Throw();
      }

      // Each pass waits for one frame, and dropLiveFrames counts frames to discard first. With a
      // count of 1, the loop waits twice, decrements the count to 0 and returns the second frame.
      // Later calls with the count at 0 return the next frame.
      while (true)
      {
        const int ImageTransformationTimeout = 10000;
        this.frameEvent.WaitOne(ImageTransformationTimeout);
        this.frameEvent.Reset();

        if (this.dropLiveFrames <= 0)
        {
          break;
        }

        --this.dropLiveFrames;
      }

      int memId;
      // CheckResult throws on any failure status by default and returns null on success, so this
      // branch runs whenever GetActive succeeded. memId is then replaced by the id OnFrameEvent
      // stored in the image buffer.
      string result = this.CheckResult("GetActiveMem", this.camera.Memory.GetActive(out memId));
      if (result == null)
      {
        memId = this.imageBuffer.GetActiveImageMemId();
        // The memory stays locked while its rows are copied, so the running capture does not reuse
        // it mid-copy. It is unlocked afterwards.
        this.camera.Memory.Lock(memId);

        try
        {
          IntPtr cameraImage;
          int pitch;
          this.CheckResult("GetImageMemPitch", this.camera.Memory.GetPitch(memId, out pitch));
          this.CheckResult("GetAdress", this.camera.Memory.ToIntPtr(memId, out cameraImage));

          this.ConversionAndColorProcessing(parameters, image, cameraImage, pitch);
        }
        finally
        {
          this.camera.Memory.Unlock(memId);
        }
      }

      if (!image.AcquisitionTime.HasValue)
      {
        image.AcquisitionTime = DateTime.Now;
      }
    }

    /// <summary>
    /// Disconnects this instance.
    /// </summary>
    protected override void Disconnect()
    {
      // Acquisition is stopped before the image memory is freed and the device closed. The frame
      // handler is detached before Exit and before camera is cleared.
      log.DebugFormat(this.Name + ".Disconnect()");

      this.camera.Acquisition.Stop();
      this.imageBuffer.Free();

      this.camera.EventFrame -= this.OnFrameEvent;

      this.camera.Exit();
      this.camera = null;

      base.Disconnect();
    }

    /// <summary>
    /// Add additional commands which are supported by this camera driver.
    /// </summary>
    /// <param name="commands">The commands.</param>
    protected override void AddCommands(CameraCommands commands)
    {
      base.AddCommands(commands);

      // Adds automatic and interactive white balance, plus GetCameraGains, to the base commands.
      commands.AddCommand(CameraCommands.SetWhiteBalanceAutomaticCommandKey);
      commands.AddCommand(CameraCommands.SetWhiteBalanceInteractiveCommandKey);
      commands.AddCommand(CydaViaELDriver.GetCameraGainsCommandKey);
    }

    protected override void PerformNamedTask(string taskName, CameraParameterCollection parameters)
    {
      // Only GetCameraGains is handled: it copies the gains currently on the device into
      // parameters.WhiteBalance. Any other task name does nothing here.
      if (taskName.ToLowerInvariant() == CydaViaELDriver.GetCameraGainsCommandKey.ToLowerInvariant())
      {
        parameters.WhiteBalance = this.cameraParameters.WhiteBalanceValues;
      }
    }

    /// <summary>
    /// Sets the white balance parameters (interactive mode july 2013)
    /// </summary>
    /// <param name="parameters">The parameters with the white balance parameters to set.</param>
    protected override void SetWhiteBalanceInteractive(CameraParameterCollection parameters)
    {
      // Monochrome mode has no white balance to set.
      if (parameters.ColorMode == CameraParameterCollection.BWColorMode)
      {
        return;
      }

      log.Debug(this.Name + " SetWhiteBalanceInteractive()");

      // A 10 x 10 region centred on the measurement point is built; for example, point (200, 150)
      // gives (195, 145, 10, 10). A copy of the geometry treats it as a camera frame and reads
      // back the image frame, so the driver's own geometry is left unchanged.
      var measurementPoint = parameters.WhiteBalanceMeasurementPoint;
      // the measurement point is in same orientation as the gui
      var roi = new Rect(measurementPoint.X - 5, measurementPoint.Y - 5, 10, 10);
      // now we search the image frame to get the roi for the software.
      roi =
        new CameraGeometry(this.cameraGeometry) { CameraFrame = roi }.ImageFrame;

      // The region is reduced to binned pixels and snapped down to the 4-pixel grid. With binning
      // 1, (195, 145, 10, 10) becomes (192, 144, 8, 8), before the device's minimum frame size is
      // enforced.
      roi = this.ValidateFramesize(roi, (int)this.binningValues[parameters.BinningListItem].Width, (int)this.binningValues[parameters.BinningListItem].Height);

      // Software-only mode uses ComputeWhiteBalanceInFrame. Every hardware mode uses the
      // controller, with fine tuning only in the combined mode.
      WhiteBalanceUsages whiteBalanceMode = this.GetAutoWhiteBalanceMode(parameters);
      switch (whiteBalanceMode)
      {
        case WhiteBalanceUsages.OnlySoftware:
          this.ComputeWhiteBalanceInFrame(parameters, roi);
          break;
        default:
          this.autoWhiteBalanceController.ComputeWhiteBalanceInFrameHW(parameters, roi, whiteBalanceMode == WhiteBalanceUsages.CombinedHardwareSoftware);
          break;
      }
    }

    /// <summary>
    /// Sets the automatic white balance (Oktober 2013)
    /// </summary>
    /// <param name="parameters">The parameters with the white balance parameters to set.</param>    
    protected override void SetWhiteBalanceAutomatic(CameraParameterCollection parameters)
    {
      if (parameters.ColorMode == CameraParameterCollection.BWColorMode)
      {
        return;
      }

      log.Debug(this.Name + " SetWhiteBalanceAutomatic()");

      // Same split as the interactive mode, but the whole image is measured (Rect.Empty).
      WhiteBalanceUsages whiteBalanceMode = this.GetAutoWhiteBalanceMode(parameters);
      switch (whiteBalanceMode)
      {
        case WhiteBalanceUsages.OnlySoftware:
          this.ComputeWhiteBalanceInFrame(parameters, Rect.Empty);
          break;
        default:
          this.autoWhiteBalanceController.ComputeWhiteBalanceInFrameHW(parameters, Rect.Empty, whiteBalanceMode == WhiteBalanceUsages.CombinedHardwareSoftware);
          break;
      }
    }

    protected WhiteBalanceUsages GetAutoWhiteBalanceMode(CameraParameterCollection parameters)
    {
      // AWBMode stores the enum as an integer string, so parsing it back yields the
      // WhiteBalanceUsages value directly.
      return (WhiteBalanceUsages)PropertyConverter.GetInt32FromString(parameters.Value(AWBModeParameterKey), 0);
    }

    protected override void InitializeCore(CameraParameterCollection parameters)
    {
      log.DebugFormat(this.Name + ".Initialize()");

      base.InitializeCore(parameters);


      // Features this camera does not offer are hidden. Only 8-bit data are delivered, both for
      // snapshots and live images.
      parameters.HasHDRBits = false;
      parameters.HasImageCount = false;
      parameters.HasSnapMode = false;
      parameters.HasBrightness = false;
      parameters.HasContrast = false;
      parameters.HasGamma = false;

      parameters.LiveValidBits = parameters.ValidBits = 8;

      // In DIB display mode the frames stay in image memory, from which the driver copies them
      // itself.
      this.CheckResult("SetDisplayMode", this.camera.Display.Mode.Set(Defines.DisplayMode.DiB));

      parameters.CameraPixelDistances = cameraParameters.PixelSize;
      parameters.ImagePixelDistances = cameraParameters.PixelSize;

      // All frames start at the full sensor. The auto exposure frame stays empty until one is set.
      parameters.HasFrame = true;
      parameters.IsFrameEnabled = true;
      parameters.MaxFrame = new Rect(0, 0, cameraParameters.MaxFrame.Width, cameraParameters.MaxFrame.Height);
      parameters.Frame = parameters.MaxFrame;
      parameters.ImageFrame = parameters.Frame;
      parameters.MaxLiveImageFrame = parameters.MaxFrame;
      parameters.LiveImageFrame = parameters.Frame;
      parameters.AutoExposureFrame = Rect.Empty;

      // The three lists are parallel. BinningListItem selects the label, the subsampling mode and
      // the factor used everywhere else; for example, item 1 gives "2x2", Binning2X and Size(2,
      // 2).
      this.binningModes = new List<Int32>();
      this.binningValues = new List<Size>();
      CameraItemCollection availableBinningList = new CameraItemCollection();

      availableBinningList.Add(new CameraItem(availableBinningList.Count, "1x1"));
      this.binningModes.Add((Int32)Defines.SubSamplingMode.BinningDisable);
      this.binningValues.Add(new Size(1, 1));

      availableBinningList.Add(new CameraItem(availableBinningList.Count, "2x2"));
      this.binningModes.Add((Int32)Defines.SubSamplingMode.Binning2X);
      this.binningValues.Add(new Size(2, 2));

      availableBinningList.Add(new CameraItem(availableBinningList.Count, "4x4"));
      this.binningModes.Add((Int32)Defines.SubSamplingMode.Binning4X);
      this.binningValues.Add(new Size(4, 4));

      parameters.HasBinningList = true;
      parameters.BinningListItems = availableBinningList;
      parameters.IsBinningListEnabled = true;

      // no Flip supported besides image orientation
      var availableImageOrientations = parameters.ListItems(CameraParameterCollection.ImageOrientationParameterKey);
      // Orientation entries with an index above 3 are removed, leaving the first four.
      availableImageOrientations.Remove(item => item.Index > 3);
      parameters.SetListItems(CameraParameterCollection.ImageOrientationParameterKey, availableImageOrientations);

      // The geometry maps between sensor and image coordinates from sensor size, orientations,
      // binning and pixel size. SetFrame then writes the initial frame to the device through it.
      this.cameraGeometry = new CameraGeometry(cameraParameters.MaxFrame.Width, cameraParameters.MaxFrame.Height);
      this.cameraGeometry.ImageOrientation = parameters.ImageOrientation;
      this.cameraGeometry.CameraOrientation = parameters.CameraOrientation;
      this.cameraGeometry.ImageFrame = parameters.Frame;
      this.cameraGeometry.ImageSubFrame = parameters.AutoExposureFrame;
      this.cameraGeometry.CameraBinning = new Size(this.binningValues[parameters.BinningListItem].Width, this.binningValues[parameters.BinningListItem].Height);
      this.cameraGeometry.CameraPixelSize = parameters.CameraPixelDistances;
      parameters.Frame = this.SetFrame(parameters.Frame, parameters.MaxFrame);

      // Runs before the pixel clock parameter is created, because it reprograms pixel clock and
      // frame rate. That parameter then reports the clock left behind.
      var speedRangeParameters = this.UpdateSpeedRangeParameters(parameters);
      
      // The items use WhiteBalanceUsages values as their indices, so the stored AWBMode value
      // converts straight back to the enum.
      CameraItemCollection whiteBalanceModeLabels = new CameraItemCollection();
      whiteBalanceModeLabels.Add(new CameraItem((int)WhiteBalanceUsages.OnlyHardware, "Hardware"));
      whiteBalanceModeLabels.Add(new CameraItem((int)WhiteBalanceUsages.OnlySoftware, "Software"));
      whiteBalanceModeLabels.Add(new CameraItem((int)WhiteBalanceUsages.CombinedHardwareSoftware, "HardwareSoftware"));
      whiteBalanceModeLabels.Add(new CameraItem((int)WhiteBalanceUsages.OnlyHardwareWithoutColorCorrection, "HardwareWithoutColorCorrection"));

      CameraParameterCollection.CreateStandardParameter(parameters, AWBModeParameterKey, 0, whiteBalanceModeLabels);
      parameters.SetMode(AWBModeParameterKey, ParameterMode.Linked);
      parameters.SetLabelInSection(AWBModeParameterKey, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("AWB_Modes", "AutoWhiteBalance Modes"));
      parameters.SetGuiHint(AWBModeParameterKey, GuiHintType.Enum);
      parameters.SetEnabled(AWBModeParameterKey, true);

      // Pixel clock in whole MHz steps between the device's minimum and maximum, defaulting to the
      // maximum.
      int maxPixelClock = cameraParameters.MaxPixelClock;
      {
        CameraParameterCollection.CreateStandardParameter(parameters, PixelClockParameterKey, maxPixelClock);
        parameters.SetType(PixelClockParameterKey, ParameterType.Integer);
        parameters.SetMode(PixelClockParameterKey, ParameterMode.Linked);
        parameters.SetLabelInSection(PixelClockParameterKey, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_PixelClock(MHz)", "Pixel clock (MHz)"));
        parameters.SetGuiHint(PixelClockParameterKey, GuiHintType.Integer);
        parameters.SetMinimum(PixelClockParameterKey, PropertyConverter.GetInvariantStringFromInt32(cameraParameters.MinPixelClock));
        parameters.SetMaximum(PixelClockParameterKey, PropertyConverter.GetInvariantStringFromInt32(maxPixelClock));
        parameters.SetIncrement(PixelClockParameterKey, PropertyConverter.GetInvariantStringFromInt32(1));
        parameters.SetEnabled(PixelClockParameterKey, true);
        parameters.SetDefaultValue(PixelClockParameterKey, PropertyConverter.GetInvariantStringFromInt32(maxPixelClock));
        parameters.SetValue(PixelClockParameterKey, PropertyConverter.GetInvariantStringFromInt32(this.cameraParameters.PixelClock));
      }

      // Deactivate all Hardware gains
      this.camera.Gain.Hardware.Factor.SetBlue(100);
      // Factor 100 equals 1.0 under the conversion i / 100.0 below, so the color gains start
      // neutral before their parameters read them back.
      this.camera.Gain.Hardware.Factor.SetRed(100);
      this.camera.Gain.Hardware.Factor.SetGreen(100);

      // Device gain factors are integers in hundredths: 100 becomes 1.0 and 250 becomes 2.5.
      Func<int, double> factorInt2factorDouble = i => i / 100.0;

      /////
      //// GLOBAL
      ////
      {
        CameraParameterCollection.CreateStandardParameter(parameters, MasterGainParameterKey, 0);
        parameters.SetType(MasterGainParameterKey, ParameterType.Double);
        parameters.SetMode(MasterGainParameterKey, ParameterMode.Linked);
        parameters.SetLabelInSection(MasterGainParameterKey, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_Master_Gain", "Master Gain"));
        parameters.SetGuiHint(MasterGainParameterKey, GuiHintType.Integer);
        parameters.SetMinimum(MasterGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(1.0));
        // Master gain runs from 1.0 to 4.220 + 4.0 * 2.0 = 12.22, in steps of 0.1.
        parameters.SetMaximum(MasterGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(4.220 + 4.0 * 2.0));
        parameters.SetIncrement(MasterGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(0.1));
        parameters.SetEnabled(MasterGainParameterKey, true);
        parameters.SetDefaultValue(MasterGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(1.0));
        int value;
        this.camera.Gain.Hardware.Factor.GetMaster(out value);
        parameters.SetValue(MasterGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(factorInt2factorDouble(value)));
      }

      {
        CameraParameterCollection.CreateStandardParameter(parameters, RedGainParameterKey, 0);
        parameters.SetType(RedGainParameterKey, ParameterType.Double);
        parameters.SetMode(RedGainParameterKey, ParameterMode.Linked);
        parameters.SetLabelInSection(RedGainParameterKey, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_Red_Gain", "Red Gain"));
        parameters.SetGuiHint(RedGainParameterKey, GuiHintType.Integer);
        parameters.SetMinimum(RedGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(1.0));
        // Color gains run from 1.0 to 5.8. Default and current values come from the device in
        // hundredths.
        parameters.SetMaximum(RedGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(5.8));
        parameters.SetIncrement(RedGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(0.1));
        parameters.SetEnabled(RedGainParameterKey, true);
        int value;
        this.camera.Gain.Hardware.Factor.GetDefaultRed(out value);
        parameters.SetDefaultValue(RedGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(factorInt2factorDouble(value)));
        this.camera.Gain.Hardware.Factor.GetRed(out value);
        parameters.SetValue(RedGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(factorInt2factorDouble(value)));
      }

      {
        CameraParameterCollection.CreateStandardParameter(parameters, GreenGainParameterKey, 0);
        parameters.SetType(GreenGainParameterKey, ParameterType.Double);
        parameters.SetMode(GreenGainParameterKey, ParameterMode.Linked);
        parameters.SetLabelInSection(GreenGainParameterKey, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_Green_Gain", "Green Gain"));
        parameters.SetGuiHint(GreenGainParameterKey, GuiHintType.Integer);
        parameters.SetMinimum(GreenGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(1.0));
        parameters.SetMaximum(GreenGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(5.8));
        parameters.SetIncrement(GreenGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(0.1));
        parameters.SetEnabled(GreenGainParameterKey, true);
        int value;
        this.camera.Gain.Hardware.Factor.GetDefaultGreen(out value);
        parameters.SetDefaultValue(GreenGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(factorInt2factorDouble(value)));
        this.camera.Gain.Hardware.Factor.GetGreen(out value);
        parameters.SetValue(GreenGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(factorInt2factorDouble(value)));
      }

      {
        CameraParameterCollection.CreateStandardParameter(parameters, BlueGainParameterKey, 0);
        parameters.SetType(BlueGainParameterKey, ParameterType.Double);
        parameters.SetMode(BlueGainParameterKey, ParameterMode.Linked);
        parameters.SetLabelInSection(BlueGainParameterKey, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_Blue_Gain", "Blue Gain"));
        parameters.SetGuiHint(BlueGainParameterKey, GuiHintType.Integer);
        parameters.SetMinimum(BlueGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(1.0));
        parameters.SetMaximum(BlueGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(5.8));
        parameters.SetIncrement(BlueGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(0.1));
        parameters.SetEnabled(BlueGainParameterKey, true);

        int value;
        this.camera.Gain.Hardware.Factor.GetDefaultBlue(out value);
        parameters.SetDefaultValue(BlueGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(factorInt2factorDouble(value)));
        this.camera.Gain.Hardware.Factor.GetBlue(out value);
        parameters.SetValue(BlueGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(factorInt2factorDouble(value)));
      }

      {
        CameraParameterCollection.CreateStandardParameter(parameters, GainBoostParameterKey, 0);
        parameters.SetType(GainBoostParameterKey, ParameterType.Boolean);
        // Gain boost is marked Local, unlike the Linked gains. SetupCamera writes it to the device
        // when it changes.
        parameters.SetMode(GainBoostParameterKey, ParameterMode.Local);
        parameters.SetLabelInSection(GainBoostParameterKey, CameraParameterCollection.AcquireSectionKey(), Localizer.Instance.GetString("CameraControl_Gain_Boost", "Gain Boost"));
        parameters.SetGuiHint(GainBoostParameterKey, GuiHintType.Boolean);
        parameters.SetEnabled(GainBoostParameterKey, true);
        parameters.SetDefaultValue(GainBoostParameterKey, PropertyConverter.GetInvariantStringFromBoolean(false));
        bool value;
        this.camera.Gain.Hardware.Boost.GetEnable(out value);
        parameters.SetValue(GainBoostParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value));
      }

      // Exposure starts at the minimum of the queried range.
      parameters.MinExposureTime = speedRangeParameters.MinExposureTime;
      parameters.MaxExposureTime = speedRangeParameters.MaxExposureTime;
      parameters.ExposureTime = parameters.MinExposureTime;

      // Items 0 to 4 stand for 1x to 5x. SetupCamera adds 1 to the index before writing it as the
      // device gain.
      var gainList = new CameraItemCollection();
      gainList.Add(new CameraItem(gainList.Count, "1x"));
      gainList.Add(new CameraItem(gainList.Count, "2x"));
      gainList.Add(new CameraItem(gainList.Count, "3x"));
      gainList.Add(new CameraItem(gainList.Count, "4x"));
      gainList.Add(new CameraItem(gainList.Count, "5x"));
      parameters.HasAnalogGainModeList = true;
      parameters.AnalogGainModeListItems = gainList;
      parameters.IsAnalogGainModeListEnabled = true;

      // Color parameters appear only when the sensor supports RGB. Saturation runs from −1 to 1
      // and is written as 0 to 2; white balance comes with calibrations, an offset and a color
      // mode.
      if (cameraParameters.HasRgbMode)
      {
        parameters.LiveValidBits = parameters.ValidBits = 8;

        parameters.HasColorSaturation = true;
        parameters.IsColorSaturationEnabled = true;
        parameters.MinColorSaturation = -1.0;
        parameters.MaxColorSaturation = 1.0;
        parameters.ColorSaturationIncrement = 0.2;
        parameters.DefaultColorSaturation = 0.0;

        parameters.HasWhiteBalance = true;
        parameters.IsWhiteBalanceEnabled = true;
        CameraWhiteBalanceCalibrations calibs = new CameraWhiteBalanceCalibrations();
        calibs.Add("3200K", new CameraWhiteBalanceValues(0.94722047792888, 1.0, 0.48690660662247));
        // The presets are kept apart from the calibration list. The automatic search falls back to
        // them on dark images and overwrites them with the values the device accepted.
        this.WhiteBalancePreset3200k = new CameraWhiteBalanceValues(0.94722047792888, 1.0, 0.48690660662247);
        calibs.Add("5500K", new CameraWhiteBalanceValues(0.62657004317365, 1.0, 0.55448148303058));
        this.WhiteBalancePreset5500k = new CameraWhiteBalanceValues(0.62657004317365, 1.0, 0.55448148303058);
        parameters.WhiteBalanceCalibrations = calibs;
        parameters.WhiteBalance = calibs.Values[0];

        parameters.HasWhiteBalanceOffset = true;
        parameters.IsWhiteBalanceOffsetEnabled = true;

        parameters.HasColorMode = true;
        parameters.IsColorModeEnabled = true;
        parameters.ColorMode = CameraParameterCollection.RGBColorMode;
      }

      parameters.HasLostFrames = true;
      parameters.LostFrames = 0;

      // The camera's own software automatics are disabled, so exposure, gain, frame rate and white
      // balance change only through this driver.
      this.CheckResult("Disable AutoShutter (Software)", this.camera.AutoFeatures.Software.SetEnableAutoShutter(false));
      this.CheckResult("Disable AutoGain (Software)", this.camera.AutoFeatures.Software.SetEnableAutoGain(false));
      this.CheckResult("Disable AutoFrameRate (Software)", this.camera.AutoFeatures.Software.SetEnableAutoFramerate(false));
      this.CheckResult("Disable AutoWhiteBalance (Software)", this.camera.AutoFeatures.Software.SetEnableAutoWhiteBalance(false));
      this.CheckResult("Disable AutoBrightness (Software)", this.camera.AutoFeatures.Software.SetEnableAutoBrightnessOnce(false));
      this.CheckResult("Disable AutoWhiteBalanceOnce (Software)", this.camera.AutoFeatures.Software.SetEnableAutoWhitebalanceOnce(false));

      this.camera.AutoFeatures.Software.SetAutoWhitebalanceOffset(0, 0);
      this.camera.AutoFeatures.Software.SetAutoWhitebalanceGainRange(0, 100, 1);
      this.camera.AutoFeatures.Software.SetAutoWhitebalanceHysteresis(4);
      this.camera.AutoFeatures.Software.SetAutoWhitebalanceSkipframes(4);
      this.camera.AutoFeatures.Software.SetAutoWhitebalanceSpeed(100);

      parameters.HasImageOrientation = true;
      parameters.HasCameraOrientation = false;

      base.ValidateDoubleRange(parameters, CameraParameterCollection.ExposureTimeParameterKey);

      parameters.SetAvailable(CameraParameterCollection.CameraPixelAccuracyParameterKey, true);
      // With 8 valid bits, the accuracy is 1 / 256 and the maximum pixel value is 255.
      parameters.CameraPixelAccuracy = 1.0 / (1 << parameters.ValidBits);
      parameters.SetAvailable(CameraParameterCollection.CameraPixelMaximumParameterKey, true);
      parameters.CameraPixelMaximum = (1 << parameters.ValidBits) - 1;
      parameters.SetAvailable(CameraParameterCollection.CameraPixelMinimumParameterKey, true);
      parameters.CameraPixelMinimum = 0;

      this.imageBuffer.AllocateMemory();

      this.SetToDefaultState(parameters);
    }

    /// <summary>
    /// Set the exposure time from the base driver, which might need an adapted drop frames count to set it in a live session.
    /// </summary>
    /// <param name="liveExposureTime">The live exposure time.</param>
    protected override void SetLiveExposureTime(double liveExposureTime)
    {
      // SetExposureTime(double) writes nothing when the new time is within one exposure increment
      // of the current one. The drop request with 5 is made either way.
      this.SetExposureTime(liveExposureTime);
      this.DropFramesForAutoLive(5);
    }

    /// <summary>
    /// Starts the live.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    protected override void StartLiveCore(CameraParameterCollection parameters)
    {
      base.StartLiveCore(parameters);
      // With auto exposure enabled, live frames are triggered by software; otherwise the sensor
      // runs continuously. Capture then streams into memory starting from id 0.
      if (parameters.IsAutoExposureEnabled)
      {
        this.CheckResult("SetTrigger", this.camera.Trigger.Set(Defines.TriggerMode.Software));
      }
      else
      {
        this.CheckResult("SetTrigger", this.camera.Trigger.Set(Defines.TriggerMode.Continuous));
      }

      this.imageBuffer.SetActiveImageMemId(0, true);
      this.frameEvent.Reset();
      this.CheckResult("Capture", this.camera.Acquisition.Capture());
      // Lost-frame counting restarts with each live session.
      parameters.LostFrames = 0;
    }

    /// <summary>
    /// Stops the live.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    protected override void StopLiveCore(CameraParameterCollection parameters)
    {
      // Setting frameEvent after stopping wakes any GetLiveImageCore call still waiting for a
      // frame.
      this.CheckResult("StopCapture", this.camera.Acquisition.Stop());
      this.imageBuffer.SetActiveImageMemId(0, false);
      this.frameEvent.Set();
    }

    /// <summary>
    /// Get the live exposure scaling factor.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <returns>
    /// The exposure scaling factor.
    /// </returns>
    protected override double GetLiveExposureScaling(CameraParameterCollection parameters)
    {
      return 1.0;
    }

    /// <summary>
    /// Prepares the camera for acquisition.
    /// </summary>
    /// <param name="parameters">The camera parameters.</param>
    /// <param name="forLive">if set to <c>true</c> prepare for live.</param>
    protected override void PrepareForAcquisition(CameraParameterCollection parameters, bool forLive)
    {
      // All device writes for an acquisition happen in SetupCamera.
      this.SetupCamera(parameters, forLive);
    }

    /// <summary>
    /// Validate the parameters.
    /// </summary>
    /// <param name="parameters">The parameter collection.</param>
    protected override void ValidateParameters(CameraParameterCollection parameters)
    {
      log.DebugFormat(this.Name + ".ValidateParameters()");

      var pixelSize = this.cameraParameters.PixelSize;
      parameters.CameraPixelDistances = pixelSize;

      // RGB images are 24-bit R8G8B8 and everything else is 8-bit grey; ValidBits is 8 either way.
      var isRGB = (parameters.HasColorMode && parameters.ColorMode == CameraParameterCollection.RGBColorMode);
      if (isRGB)
      {
        parameters.ImagePixelType = PixelType.Bgr24;
        parameters.LiveImagePixelType = parameters.ImagePixelType;
        parameters.LiveValidBits = parameters.ValidBits = 8;
      }
      else
      {
        parameters.ImagePixelType = PixelType.Gray8;
        parameters.LiveImagePixelType = parameters.ImagePixelType;
        parameters.LiveValidBits = parameters.ValidBits = 8;
      }

      parameters.CameraPixelType = parameters.ImagePixelType;

      var cameraBinning = this.binningValues[parameters.BinningListItem];
      this.cameraGeometry.CameraBinning = cameraBinning;

      // Image pixel spacing is the sensor pitch times the binning factor, turned into image
      // orientation. For example, 2 x 2 binning doubles both distances.
      var camImagePixelSize = new Size(pixelSize.Width * cameraBinning.Width, pixelSize.Height * cameraBinning.Height);
      parameters.ImagePixelDistances = this.FromCameraToImageOrientation(parameters, camImagePixelSize);

      parameters.ImagePixelAccuracy = 1.0 / (1 << parameters.ValidBits);
      if (parameters.Contains(CameraParameterCollection.BinningParameterKey))
      {
        parameters.Binning = cameraBinning;
      }

      this.ValidateGeometry(parameters);
      this.ValidateAutoExposureFrame(parameters);

      base.ValidateDoubleRange(parameters, CameraParameterCollection.ExposureTimeParameterKey);

      parameters.SetAvailable(CameraParameterCollection.CameraPixelAccuracyParameterKey, true);
      parameters.CameraPixelAccuracy = 1.0 / (1 << parameters.ValidBits);
      parameters.SetAvailable(CameraParameterCollection.CameraPixelMaximumParameterKey, true);
      parameters.CameraPixelMaximum = (1 << parameters.ValidBits) - 1;
      parameters.SetAvailable(CameraParameterCollection.CameraPixelMinimumParameterKey, true);
      parameters.CameraPixelMinimum = 0;
    }

    /// <summary>
    /// Validates the geometry.
    /// </summary>
    /// <param name="parameters">The parameter collection to validate.</param>
    private void ValidateGeometry(CameraParameterCollection parameters)
    {
      if (!ImageOrientationHelper.IsImageOrientationValid(parameters.ImageOrientation))
      {
        log.ErrorFormat("{0}.ValidateGeometry - invalid image orientation {1}, set to Original", this.UniqueName, (uint)this.cameraGeometry.ImageOrientation);
        parameters.ImageOrientation = ImageOrientation.Original;
      }

      // Both are compared with the last validated values. The initial zero-size lastValidatedFrame
      // makes the first call see a changed frame unless the frame has zero size too.
      bool frameChanged = parameters.Frame != this.lastValidatedFrame;
      bool orientationChanged = parameters.ImageOrientation != this.lastValidatedImageOrientation;

      // When only the frame changed, the geometry takes the current orientation first, so the
      // frame is read in it. When the orientation changed as well, the geometry keeps the previous
      // one until after the frame has been converted below.
      if (frameChanged && !orientationChanged)
      {
        this.cameraGeometry.ImageOrientation = parameters.ImageOrientation;
      }

      var maxImageFrameFromGeometry = this.cameraGeometry.ImageMaxFrame;

      // An empty frame means the frame the geometry currently holds.
      if (parameters.Frame == Rect.Empty)
      {
        parameters.Frame = this.cameraGeometry.ImageFrame;
      }

      // Adding 0.5 and truncating rounds non-negative coordinates to the nearest pixel: 10.6
      // becomes 11 and 10.4 becomes 10.
      var imageFrame = parameters.Frame;
      imageFrame.X = (int)(imageFrame.X + 0.5);
      imageFrame.Y = (int)(imageFrame.Y + 0.5);
      imageFrame.Width = (int)(imageFrame.Width + 0.5);
      imageFrame.Height = (int)(imageFrame.Height + 0.5);

      // The frame is cut to the maximum image frame. If nothing usable remains, for example for a
      // frame lying completely outside, the full maximum frame is used.
      if (imageFrame != Rect.Empty)
      {
        imageFrame.Intersect(maxImageFrameFromGeometry);

        if (imageFrame.IsEmpty || imageFrame.Width == 0 || imageFrame.Height == 0)
        {
          imageFrame = maxImageFrameFromGeometry;
          log.DebugFormat("{0}.ValidateGeometry - invalid frame replaced with {1}", this.UniqueName, imageFrame);
        }
      }

      // A copy of the geometry converts the image frame to sensor coordinates, and
      // ValidateFramesize aligns those to the 4-pixel grid. The result is stored in the real
      // geometry and read back as the image frame.
      CameraGeometry geo = new CameraGeometry(this.cameraGeometry) { ImageFrame = imageFrame };
      var camFrame = geo.CameraFrame;
      camFrame = this.ValidateFramesize(camFrame);
      this.ValidateMaxFramesize();

      this.cameraGeometry.CameraFrame = camFrame;
      this.cameraGeometry.CameraOrientation = parameters.CameraOrientation;
      this.cameraGeometry.ImageOrientation = parameters.ImageOrientation;

      parameters.Frame = this.cameraGeometry.ImageFrame;

      // Recording the stored frame and orientation lets the next call tell whether anything
      // changed.
      this.lastValidatedFrame = parameters.Frame;
      this.lastValidatedImageOrientation = parameters.ImageOrientation;

      // always get full max frame from geo class, because binning has been applied in camera properties.
      parameters.MaxFrame = this.cameraGeometry.ImageMaxFrame;

      // The published ImageFrame and MaxImageFrame are in binned pixels, while Frame stays in
      // unbinned image coordinates. For example, with 2 x 2 binning a 1000-pixel-wide frame
      // becomes 500 wide.
      int bx = (int)this.binningValues[parameters.BinningListItem].Width;
      int by = (int)this.binningValues[parameters.BinningListItem].Height;

      Rect imageFramex = parameters.Frame;
      parameters.ImageFrame = this.ValidateFramesize(imageFramex, bx, by);
      Rect maxFramex = parameters.MaxFrame;
      parameters.MaxImageFrame = this.ValidateMaxFramesize(bx, by, maxFramex);

      var img_pixelsize = this.cameraGeometry.ImagePixelSize;
      img_pixelsize.Width *= bx;
      img_pixelsize.Height *= by;
      parameters.ImagePixelDistances = img_pixelsize;

      // The live settings mirror the snapshot settings exactly.
      parameters.LiveFrame = parameters.Frame;
      parameters.LiveImageByteSize = parameters.ImageByteSize;
      parameters.LiveImagePixelDistances = parameters.ImagePixelDistances;
      parameters.LiveImageFrame = parameters.ImageFrame;
      parameters.MaxLiveImageFrame = parameters.MaxImageFrame;
      parameters.LiveValidBits = parameters.ValidBits;

      // A non-empty auto exposure frame is passed through the geometry so that it is clipped the
      // same way. Its default becomes the full image frame.
      if (parameters.AutoExposureFrame != Rect.Empty)
      {
        this.cameraGeometry.ImageSubFrame = parameters.AutoExposureFrame;
        parameters.AutoExposureFrame = this.cameraGeometry.ImageSubFrame;
        parameters.SetDefaultValue(CameraParameterCollection.AutoExposureFrameParameterKey, PropertyConverter.GetInvariantStringFromRect(this.cameraGeometry.ImageMaxFrame));
      }
    }

    /// <summary>
    /// Rounds the full frame up to a multiple of 4 × binning and expresses it in binned pixels.
    /// Example for width 2590 with 2 x 2 binning: the step is 8, (2590 + 7) / 8 = 324, 324 × 8 =
    /// 2592, and 2592 / 2 = 1296. Without a maxFrame argument the device's MaxFrame is used.
    /// </summary>
    private Rect ValidateMaxFramesize(int bx = 1, int by = 1, Rect? maxFrame = null)
    {
      const int ClassX = 4;
      const int ClassY = 4; 

      int stepX = bx * ClassX;
      int stepY = by * ClassY;

      System.Drawing.Rectangle frame;

      if (maxFrame.HasValue)
      {
        frame = new System.Drawing.Rectangle((int)maxFrame.Value.Left, (int)maxFrame.Value.Top, (int)maxFrame.Value.Width, (int)maxFrame.Value.Height);
      }
      else
      {
        frame = this.cameraParameters.MaxFrame;
      }

      int width = (frame.Width + stepX - 1) / stepX * stepX / bx;
      int height = (frame.Height + stepY - 1) / stepY * stepY / by;

      return new Rect(0, 0, width, height);
    }

    /// <summary>
    /// Converts a frame to binned pixels and keeps its origin inside the binned maximum, trimming
    /// width and height to fit. It then rounds all four values down to multiples of 4 and clamps
    /// the size between the device's minimum and maximum frame. Example with binning 1: (10, 10,
    /// 101, 50) becomes (8, 8, 100, 48) before the clamp.
    /// </summary>
    private Rect ValidateFramesize(Rect originalFrame, int bx = 1, int by = 1)
    {
      var maxFrame = this.ValidateMaxFramesize(bx, by);

      var x = Math.Min((int)maxFrame.Width - 1, (int)originalFrame.Left / bx);
      var y = Math.Min((int)maxFrame.Height - 1, (int)originalFrame.Top / by);
      var width = Math.Min((int)maxFrame.Width - x, (int)originalFrame.Width / bx);
      var height = Math.Min((int)maxFrame.Height - y, (int)originalFrame.Height / by);

      // adapt to restrictions
      const int ClassX = 4;
      const int ClassY = 4;

      width = width - (width % ClassX);
      height = height - (height % ClassY);
      x = x - (x % ClassX);
      y = y - (y % ClassY);

      System.Drawing.Rectangle validatedFrame = new System.Drawing.Rectangle(x, y, width, height);
      validatedFrame.Width = Math.Max(this.cameraParameters.MinFrame.Width, validatedFrame.Width);
      validatedFrame.Width = Math.Min(this.cameraParameters.MaxFrame.Width, validatedFrame.Width);

      validatedFrame.Height = Math.Max(this.cameraParameters.MinFrame.Height, validatedFrame.Height);
      validatedFrame.Height = Math.Min(this.cameraParameters.MaxFrame.Height, validatedFrame.Height);

      return new Rect(validatedFrame.X, validatedFrame.Y, validatedFrame.Width, validatedFrame.Height);
    }

    /// <summary>
    /// Converts the image from IDS format to Zenlelio format. Additionally realizes software white balance, if needed.
    /// </summary>
    /// <param name="parameters">The parameters the are currently applied.</param>
    /// <param name="image">The destination image.</param>
    /// <param name="cameraImage">The source image of the IDS camera.</param>
    /// <param name="cameraImagePitch">The line pitch of the source image.</param>
    private unsafe void ConversionAndColorProcessing(CameraParameterCollection parameters, CameraImageStream image, IntPtr cameraImage, int cameraImagePitch)
    {
      // cache camera frame once
      Rect frame = this.cameraParameters.ROI;
      // If the image differs from the current device ROI by a pixel or more, acquisition stops and
      // an exception is thrown, because the row copy below assumes both have the same size.
      if (Math.Abs(frame.Width - image.Width) >= 1.0 || Math.Abs(frame.Height - image.Height) >= 1.0)
      {
        this.camera.Acquisition.Stop();
        throw new Exception(string.Format("Acquisition error, Image size mismatch. Expected image size: {0}, {1}. Actual image size: {2}, {3}", image.Width, image.Height, frame.Width, frame.Height));
      }

      // both images are expected to have the same stride, so we can copy scanline by scanline
      if (image.Stride != cameraImagePitch)
      {
        // Differing strides also stop acquisition. With equal strides, each row can be copied as a
        // single block.
        this.camera.Acquisition.Stop();
        throw new Exception(string.Format("Acquisition error, unexpected stride. Expected stride: {0}. Actual stride: {1}", image.Stride, cameraImagePitch));
      }

      using (var imageData = image.DataHandle)
      {
        byte* destPtr = (byte*)imageData.ImageData;
        byte* srcPtr = (byte*)cameraImage;

        // scanline-wise copy!
        int height = image.Height;
        int stride = image.Stride;

        Stopwatch sw = new Stopwatch();
        sw.Start();

        // Copies height rows of stride bytes each. The source pointer advances by the device
        // pitch, which equals stride here.
        for (int y = 0; y < height; ++y)
        {
          NativeMethods.memcpy((IntPtr)destPtr, (IntPtr)srcPtr, stride);

          destPtr += stride;
          srcPtr += cameraImagePitch;
        }

        sw.Stop();

        var isRGB = parameters.ColorMode == CameraParameterCollection.RGBColorMode;
        var whiteBalanceMode = this.GetAutoWhiteBalanceMode(parameters);
        // Lookup tables are applied only in software and combined modes, only to RGB images, and
        // only when a factor differs from 1 by at least 1e-6. Factors of 1.0 and 1.0 skip the
        // pass.
        if (whiteBalanceMode == WhiteBalanceUsages.OnlySoftware || whiteBalanceMode == WhiteBalanceUsages.CombinedHardwareSoftware)
        {
          if (isRGB)
          {
            var shouldProcess = !(Math.Abs(this.softwareWhiteBalanceParameters.RedFactor - 1.0) < 1e-6 && Math.Abs(this.softwareWhiteBalanceParameters.BlueFactor - 1.0) < 1e-6);

            if (shouldProcess)
            {
              log.DebugFormat("copy image in {0} ms", sw.ElapsedMilliseconds);

              sw = new Stopwatch();
              sw.Start();
              destPtr = (byte*)imageData.ImageData;
              // from light spectrum to human perceived => B -> G -> R

              int segmentCount = Environment.ProcessorCount >= 4 ? 4 : Environment.ProcessorCount;
              // Rows are split into up to four segments processed in parallel; segment i covers
              // rows i × height / n up to (i + 1) × height / n. With height 1944 and four
              // segments, the ranges are 0–486, 486–972, 972–1458 and 1458–1944. The ranges are
              // disjoint, so no two tasks touch the same byte.
              var tasks = new System.Threading.Tasks.Task[segmentCount];

              for (int i = 0; i < tasks.Count(); ++i)
              {
                // i1 copies the loop variable, so each lambda uses its own segment index rather
                // than the final value of i.
                int i1 = i;
                tasks[i] = System.Threading.Tasks.Task.Factory.StartNew(() => this.ProcessSegment(destPtr, stride, (int)((double)(i1 + 0) / segmentCount * height), (int)((double)(i1 + 1) / segmentCount * height), this.softwareWhiteBalanceParameters.BlueLUT, this.softwareWhiteBalanceParameters.RedLUT));
              }

              // Waits for all segments, so the image is complete before it returns to the caller.
              System.Threading.Tasks.Task.WaitAll(tasks);

              log.DebugFormat("applied white balance in {0} ms, blue factor: {1}, red factor: {2}", sw.ElapsedMilliseconds, this.softwareWhiteBalanceParameters.BlueFactor, this.softwareWhiteBalanceParameters.RedFactor);
            }
          }
        }
      }
    }

    /// <summary>
    /// Remaps bytes in place, row by row. Byte 0 of each 3-byte group goes through the blue table
    /// and byte 2 through the red table; byte 1, green, stays unchanged. This matches the
    /// BGR8Packed format set in SetupCamera. The bound x &lt; stride − 2 keeps x + 2 inside the
    /// row, and any padding bytes up to the stride are remapped too.
    /// </summary>
    private unsafe void ProcessSegment(byte* imgData, int stride, int fromInclusive, int toExclusive, byte[] blueLUT, byte[] redLUT)
    {
      for (int y = fromInclusive; y < toExclusive; ++y)
      {
        byte* line = imgData + y * stride;

        // (RGB, RGB, RGB), one pixel per 3 bytes, stride possibly larger than 3 * width due to padding.
        for (int x = 0; x < stride - 2; x += 3)
        {
          // B (the last image) is cool, so let him go first
          line[x] = blueLUT[line[x]];
          line[x + 2] = redLUT[line[x + 2]];
        }
      }
    }

    /// <summary>
    /// Check the result for a camera operation.
    /// </summary>
    /// <param name="op">The comment describing the operation performed.</param>
    /// <param name="result">The result code from the camera.</param>
    /// <param name="doesThrowException">if set to <c>true [throw exception in case of an error]</c>.</param>
    /// <param name="userData">Additional data capture for bad operations.</param>
    /// <returns>Returns an error message if any.</returns>
    /// <exception cref="System.Exception">If the result code indicates an error and the exception throwing is enabled.</exception>
    /// <remarks>If the result code is anything else than Success, it is logged as an error.</remarks>
    private string CheckResult(string op, Defines.Status result, bool doesThrowException = true, string userData = "")
    {
      // Returns the message from the static overload. When that overload throws, a running
      // acquisition is stopped and its memory freed, and the exception then propagates unchanged
      // through throw.
      try
      {
        var msg = CydaViaELDriver.CheckResult(this.camera, op, result, doesThrowException, userData);
        if (!string.IsNullOrWhiteSpace(msg))
        {
          log.Error(msg);
        }

        return msg;
      }
      catch (Exception)
      {
        bool isBusy;
        this.camera.Acquisition.HasStarted(out isBusy);
        if (isBusy)
        {
          this.camera.Acquisition.Stop();
          this.imageBuffer.Free();
        }

        throw;
      }
    }

    /// <summary>
    /// Success yields null. Any other status is combined with the device's last error code and
    /// message; the result is thrown, or returned when doesThrowException is false. The \\n in the
    /// format is a literal backslash and n, not a line break.
    /// </summary>
    private static string CheckResult(uc480.Camera camera, string context, Defines.Status result, bool doesThrowException = true, string userData = "")
    {
      if (result != Defines.Status.Success)
      {
        int lastErrorCode;
        string lastErrorMessage;
        camera.Information.GetLastError(out lastErrorCode, out lastErrorMessage);
        string s = string.Format("CydaViaEL operation failed in {0}. Status {3}, Error {1} - {2}\\n{4}", context, lastErrorCode, lastErrorMessage, result, userData);
        if (doesThrowException)
        {
          throw new Exception(s);
        }
        else
        {
          return s;
        }
      }

      return null;
    }

    /// <summary>
    /// Called when a new frame arrives.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">Event args.</param>
    private void OnFrameEvent(object sender, EventArgs e)
    {
      // Runs on the camera's event thread. It records which memory received the frame and sets
      // frameEvent for the waiting acquisition call. Exceptions cannot propagate from here, so
      // they are queued as ExceptionDispatchInfo; GetSnapImageCore or GetLiveImageCore rethrows
      // them with their original stack.
      try
      {
        int memId;
        this.camera.Memory.GetActive(out memId);
        this.imageBuffer.SetActiveImageMemId(memId, true);
  
        this.frameEvent.Set();
        Thread.Sleep(1);
      }
      catch (Exception exception)
      {
        ExceptionDispatchInfo exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
        this.frameEventExceptions.Enqueue(exceptionDispatchInfo);
      }
    }

    /// <summary>
    /// Called when a capture status event arrived.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">Event args.</param>
    private void OnCaptureStatusEvent(object sender, EventArgs e)
    {
      log.DebugFormat("CaptureStatus event");
    }

    /// <summary>
    /// Queries the global speed ranges.
    /// </summary>
    private SpeedRanges QueryGlobalSpeedRanges()
    {
      // cache needed values

      double initialExposureTime;
      // The current exposure is saved because the probing below changes pixel clock and frame
      // rate, and with them the exposure. It is restored at the end.
      this.CheckResult("GetExposureTime", this.camera.Timing.Exposure.Get(out initialExposureTime));

      SpeedRanges ranges = new SpeedRanges();

      // min speed settings
      this.cameraParameters.PixelClock = this.cameraParameters.MinPixelClock;

      double newFrameRate;
      double min, max, intv;
      // These outputs are the frame time range. At the minimum pixel clock, rate 1 / max selects
      // the longest frame time, and the exposure maximum read next becomes the upper limit.
      this.CheckResult("GetFrameTimeRange", this.camera.Timing.Framerate.GetFrameTimeRange(out min, out max, out intv));
      this.CheckResult("SetFrameRate", this.camera.Timing.Framerate.Set(1.0 / max, out newFrameRate));

      // calc exposure time

      double exposureMin, exposureMax, exposureIntv;
      this.CheckResult("GetExposureRange", this.camera.Timing.Exposure.GetRange(out exposureMin, out exposureMax, out exposureIntv));

      // max speed settings
      this.cameraParameters.PixelClock = this.cameraParameters.MaxPixelClock;

      // At the maximum pixel clock, rate 1 / min selects the shortest frame time, which gives the
      // smallest exposure the camera can take.
      this.CheckResult("GetFrameTimeRange", this.camera.Timing.Framerate.GetFrameTimeRange(out min, out max, out intv));
      this.CheckResult("SetFrameRate", this.camera.Timing.Framerate.Set(1.0 / min, out newFrameRate));

      // calc exposure time

      double exposuretimeMin, exposuretimeMax, exposuretimeIntv;
      this.CheckResult("GetExposureRange", this.camera.Timing.Exposure.GetRange(out exposuretimeMin, out exposuretimeMax, out exposuretimeIntv));

      ranges.MinExposureTime = exposuretimeMin;

      // The upper limit is the smaller of the device maximum and the model's MaximumExposureTime
      // setting, which is 600000 unless configured. A device maximum of 2000 gives 2000.
      const double DefaultMaximumExposureTime = 600000;
      double maximumExposureTime = InitializationSettings.Instance.GetValue(this.Model, "MaximumExposureTime", DefaultMaximumExposureTime);
      ranges.MaxExposureTime = Math.Min(maximumExposureTime, exposureMax);

      // set maximum framerate
      this.camera.Timing.Framerate.Set(DesiredFrameRate, out newFrameRate);
      log.DebugFormat("QueryGlobalSpeedRanges: desired framerate: {0}, actual {1}", DesiredFrameRate, newFrameRate);

      // Restoring goes through SetExposureTime(double), which leaves the device untouched when the
      // saved time is within one increment of the current one.
      this.SetExposureTime(initialExposureTime);

      return ranges;
    }

    /// <summary>
    /// Updates the speed range parameters.
    /// </summary>
    /// <param name="parameters">Camera parameters.</param>
    /// <returns>The supported exposure time range.</returns>
    private SpeedRanges UpdateSpeedRangeParameters(CameraParameterCollection parameters)
    {
      SpeedRanges ranges = this.QueryGlobalSpeedRanges();

      // Publishes the range with a 0.001 increment and returns it to InitializeCore.
      parameters.IsExposureTimeEnabled = true;
      parameters.ExposureTimeIncrement = 0.001;
      parameters.MinExposureTime = ranges.MinExposureTime;
      parameters.MaxExposureTime = ranges.MaxExposureTime;

      return ranges;
    }

    /// <summary>
    /// Sets the frame.
    /// </summary>
    /// <param name="frame">The new frame</param>
    /// <param name="maxFrame">The max frame</param>
    /// <returns>Returns the validated new frame</returns>
    private Rect SetFrame(Rect frame, Rect maxFrame)
    {
      try
      {
        // A temporary geometry of maxFrame size, with the current orientations, converts the image
        // frame to a sensor ROI. After writing, the ROI is read back. Both the driver's geometry
        // and the returned image frame follow that read-back ROI, not the requested one.
        CameraGeometry tmpGeo = new CameraGeometry((int)maxFrame.Width, (int)maxFrame.Height)
        {
          CameraOrientation = this.cameraGeometry.CameraOrientation,
          ImageOrientation = this.cameraGeometry.ImageOrientation,
          ImageFrame = frame
        };

        this.cameraParameters.ROI = tmpGeo.CameraFrame;

        tmpGeo.CameraFrame = this.cameraParameters.ROI;
        this.cameraGeometry.CameraFrame = this.cameraParameters.ROI;

        return tmpGeo.ImageFrame;
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Determines if the given value for the parameter has changed after subtracting small absolute or relative errors for doubles.
    /// In addition, when cacheNewValue is true and the value changed, the cached entry gets updated. 
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="parameterKey">The parameter key.</param>
    /// <param name="cacheNewValue">Cache the new value or not.</param>
    private bool IsParameterValueNew(CameraParameterCollection parameters, string parameterKey, bool cacheNewValue)
    {
      // Caching the new value makes later calls report the same value as unchanged, so SetupCamera
      // writes each changed setting only once.
      var isNewValue = base.IsParameterValueNew(parameters, parameterKey);
      if (isNewValue)
      {
        if (cacheNewValue)
        {
          this.CacheParameter(parameterKey, parameters.Value(parameterKey));
        }
      }

      return isNewValue;
    }

    /// <summary>
    /// Sets the camera to the specified frame
    /// </summary>
    /// <param name="parameters">The parameters with the current frame.</param>
    /// <param name="forLive">The for live.</param>
    private void SetupCamera(CameraParameterCollection parameters, bool forLive)
    {
      // Checks every relevant parameter against its cached value, caching new ones, and then
      // writes only what changed. White balance and pixel format are written on every call.
      bool frameChanged = false;

      // The pixel clock is only cached here; SetExposureTime chooses the device clock itself.
      if (parameters.IsAvailable(PixelClockParameterKey))
      {
        this.IsParameterValueNew(parameters, PixelClockParameterKey, true);
      }

      var isBinningNew = this.IsParameterValueNew(parameters, CameraParameterCollection.BinningListParameterKey, true);
 
      var isFrameNew = this.IsParameterValueNew(parameters, CameraParameterCollection.FrameParameterKey, true);
      var isCameraOrientationNew = this.IsParameterValueNew(parameters, CameraParameterCollection.CameraOrientationParameterKey, true);
      var isImageOrientationNew = this.IsParameterValueNew(parameters, CameraParameterCollection.ImageOrientationParameterKey, true);

      var isExposureTimeNew = this.IsParameterValueNew(parameters, CameraParameterCollection.ExposureTimeParameterKey, true);
      var isColorSaturationNew = this.IsParameterValueNew(parameters, CameraParameterCollection.ColorSaturationParameterKey, true);
      var isBoostNew = this.IsParameterValueNew(parameters, GainBoostParameterKey, true);
      var isGainModeListNew = this.IsParameterValueNew(parameters, CameraParameterCollection.AnalogGainModeListParameterKey, true);
      var isColorModeNew = this.IsParameterValueNew(parameters, CameraParameterCollection.ColorModeParameterKey, true);
      var isWhiteBalanceOffsetNew = this.IsParameterValueNew(parameters, CameraParameterCollection.WhiteBalanceOffsetParameterKey, true);
      // The white balance value is cached only when the offset did not change; AdjustHardware
      // applies both in any case.
      if (!isWhiteBalanceOffsetNew)
      {
        this.IsParameterValueNew(parameters, CameraParameterCollection.WhiteBalanceParameterKey, true);
      }

      bool recalculateExposure = isExposureTimeNew;
      // Color mode, binning and frame change the image size or format, so they trigger new image
      // memory below.
      bool recreateImageBuffer = isColorModeNew || isBinningNew || isFrameNew;
      // Any geometry change writes the binning, then the frame through SetFrame. It also forces
      // the exposure to be set again and the speed ranges to be queried again.
      if (isBinningNew || isFrameNew || isCameraOrientationNew || isImageOrientationNew)
      {
        int binningItemIndex = parameters.BinningListItem;

        this.cameraParameters.Binning = this.binningValues[binningItemIndex];
        this.cameraGeometry.CameraBinning = this.cameraParameters.Binning;

        parameters.ImageFrame = this.SetFrame(parameters.ImageFrame, parameters.MaxImageFrame);
        frameChanged = true;
        recalculateExposure = true;
      }

      if (isExposureTimeNew || frameChanged)
      {
        this.SetExposureTime(parameters);
      }

      if (isColorSaturationNew)
      {
        // The saturation parameter range −1 to 1 is written as 0 to 2; for example, 0 becomes 1.0.
        this.cameraParameters.Saturation = parameters.ColorSaturation + 1.0;
      }

      if (isBoostNew)
      {
        this.CheckResult("SetBoost", this.camera.Gain.Hardware.Boost.SetEnable(PropertyConverter.GetBooleanFromString(parameters.Value(GainBoostParameterKey), false)));
      }

      if (isGainModeListNew)
      {
        var analogGainIndex = parameters.AnalogGainModeListItem;

        // List index 0 to 4 is written as gain 1 to 5.
        analogGainIndex = analogGainIndex + 1;

        this.cameraParameters.Gain = analogGainIndex;
      }

      // Runs on every setup, so each acquisition reapplies the hardware gains. It also replaces
      // the software factors that ConversionAndColorProcessing reads.
      this.softwareWhiteBalanceParameters = this.autoWhiteBalanceController.AdjustHardware(parameters, this.cameraParameters);

      // this driver is optimized for memory management because his parent
      // class provides a much higher process speed (a factor of 12.5 approximately) then the CameraImageStream.FromBgr24 method
      var colorConvertMode = Defines.ColorConvertMode.Software5X5;
      // RGB output uses BGR8Packed, with blue in byte 0, which is the layout ProcessSegment
      // expects; anything else uses Mono8.
      var colorMode = parameters.ColorMode == CameraParameterCollection.RGBColorMode ? Defines.ColorMode.BGR8Packed : Defines.ColorMode.Mono8;

      this.CheckResult("SetPixelFormat", this.camera.PixelFormat.Set(colorMode));
      this.CheckResult("SetColorConverter", this.camera.Color.Converter.Set(colorMode, colorConvertMode));

      // Memory is reallocated only after the pixel format and converter have been set for this
      // acquisition.
      if (recreateImageBuffer)
      {
        this.imageBuffer.Free();

        this.imageBuffer.AllocateMemory();
      }

      // Exposure ranges are queried again after exposure or geometry changes. The values the
      // device actually holds are read back last, so the parameters reflect them.
      if (recalculateExposure)
      {
        this.UpdateSpeedRangeParameters(parameters);
      }

      // query actual settings
      this.GetActualCameraTimings(parameters);
    }

    /// <summary>
    /// Converts a pixel type to a IDS color mode structure.
    /// </summary>
    /// <param name="pixelType">The pixelType.</param>
    /// <returns>the converted ids color mode.</returns>
    private Defines.ColorMode PixelTypeToColorMode(PixelType pixelType)
    {
      // Maps pixel types to uc480 color modes. R8G8B8 pairs with BGR8Packed in both directions,
      // and unknown types fall back to Mono8.
      switch (pixelType)
      {
        case PixelType.Gray16:
          return Defines.ColorMode.Mono12;

        case PixelType.Bgr24:
          return Defines.ColorMode.BGR8Packed;

        case PixelType.Bgr48:
          return Defines.ColorMode.BGR10Packed;

        default:
          return Defines.ColorMode.Mono8;
      }
    }

    /// <summary>
    /// Converts a IDS color mode structure to a pixel type.
    /// </summary>
    /// <param name="colorMode">The color mode.</param>
    /// <returns>the converted pixel type.</returns>
    private PixelType ColorModeToPixelType(Defines.ColorMode colorMode)
    {
      // Mono12 and Mono16 both map to Grey16, and unknown modes become Grey8. A Grey16 round trip
      // therefore ends at Mono12.
      switch (colorMode)
      {
        case Defines.ColorMode.Mono12:
        case Defines.ColorMode.Mono16:
          return PixelType.Gray16;

        case Defines.ColorMode.BGR8Packed:
          return PixelType.Bgr24;

        case Defines.ColorMode.BGR10Packed:
          return PixelType.Bgr48;

        default:
          return PixelType.Gray8;
      }
    }

    /// <summary>
    /// Sets the camera to the given exposure time
    /// </summary>
    /// <param name="parameters">The parameters with the exposure time.</param>
    private void SetExposureTime(CameraParameterCollection parameters)
    {
      // A null result means the requested time was within one increment of the current one and
      // nothing was written, so the parameters stay as they are.
      var result = this.SetExposureTime(parameters.ExposureTime);
      if (result != null)
      {
        parameters.ExposureTime = result.ExposureTime;
        parameters.FrameRate = result.Framerate;
        parameters.SetValue(PixelClockParameterKey, PropertyConverter.GetInvariantStringFromInt32(result.PixelClock));
      }
    }

    private ExposureSettings SetExposureTime(double exposureTime)
    {
      var value = exposureTime;

      // Requests closer to the current exposure than the device's increment are ignored. With an
      // increment of 0.01, a change from 10.000 to 10.005 does nothing.
      if (Math.Abs(value - this.cameraParameters.ExposureTime) < this.cameraParameters.ExposureTimeInc)
      {
        return null;
      }

      log.DebugFormat("{0} - start setting exposure time", DateTime.Now);

      int minPixelClock;
      int maxPixelClock;
      int selectedPixelClock;
      this.CheckResult("GetPixelClockRange", this.camera.Timing.PixelClock.GetRange(out minPixelClock, out maxPixelClock, out selectedPixelClock));

      // set maximum pixelclock, so that the minimum framerate is as big as possible
      this.cameraParameters.PixelClock = this.cameraParameters.MaxPixelClock;

      // With the clock at its maximum, the highest frame rate is set. The exposure range read next
      // is the starting point for the checks below.
      uc480.Types.Range<double> frameRateRange;
      this.CheckResult("GetFrameranges", this.camera.Timing.Framerate.GetFrameRateRange(out frameRateRange));

      // seems to be the maximum default framerate
      this.CheckResult("SetMaxFrames", this.camera.Timing.Framerate.Set(frameRateRange.Maximum));

      double exposureMin;
      double exposureMax;
      double exposuretimeInterval;
      this.CheckResult("GetExposureRange", this.camera.Timing.Exposure.GetRange(out exposureMin, out exposureMax, out exposuretimeInterval));

      double framerate;
      this.CheckResult("GetFramerate", this.camera.Timing.Framerate.Get(out framerate));

      // if the minimum exposure time is larger as requested, we accept the minimum
      if (value < exposureMin)
      {
        // Requests below the minimum are raised to it.
        value = exposureMin;
      }

      // for larger exposure times we can decrease our framerate
      else if (value > exposureMax)
      {
        // get current minimum framerate possible
        double minimumFramerate;
        double maximumFramerate;
        double framerateInterval;
        this.CheckResult("GetFrameTimeRange", this.camera.Timing.Framerate.GetFrameTimeRange(out minimumFramerate, out maximumFramerate, out framerateInterval));

        // Despite their names, minimumFramerate and maximumFramerate hold the frame time range.
        // Multiplying the longest frame time by 1000 puts it in exposure units, so this branch
        // handles exposures longer than even the slowest frame rate allows.
        if (value > maximumFramerate * 1000)
        {
          var frameRate = 1.0 / maximumFramerate;

          this.CheckResult("SetFrameRate", this.camera.Timing.Framerate.Set(frameRate, out framerate));

          // retdo exposurerange...
          this.CheckResult("GetExposureRange", this.camera.Timing.Exposure.GetRange(out exposureMin, out exposureMax, out exposuretimeInterval));

          // scale the shutter time...
          double shutterScaleTime = (exposureMax / value);
          // The pixel clock is reduced by the ratio of reachable to requested exposure and kept
          // within its range. Example: maximum clock 80, exposureMax 1000 and value 4000 give 80 ×
          // 0.25 = 20. The slowest frame rate is then set again for the new clock.
          int scaledPixelClock = (int) Math.Min(maxPixelClock, Math.Max(minPixelClock, (maxPixelClock * shutterScaleTime)));

          this.cameraParameters.PixelClock = scaledPixelClock;


          this.CheckResult("GetFrameTimeRange", this.camera.Timing.Framerate.GetFrameTimeRange(out minimumFramerate, out maximumFramerate, out framerateInterval));

          frameRate = 1.0 / maximumFramerate;

          this.CheckResult("SetFrameRate", this.camera.Timing.Framerate.Set(frameRate, out framerate));
        }
        else
        {
          // increase the framerate by reason of the shift in the way of shutter time / framerate relation!
          double shutterScaleTime = (exposureMax / value);
          // Otherwise the frame rate is scaled by exposureMax / value and read back as the device
          // accepted it. Example: 30 fps with exposureMax 30 and value 60 gives 15 fps.
          double newFramerate = framerate * shutterScaleTime;
          this.cameraParameters.Framerate = newFramerate;
          framerate = this.cameraParameters.Framerate;
        }
      }

      // The pixel clock reported is whatever the branches above left on the device.
      var pixelClock = this.cameraParameters.PixelClock;

      this.CheckResult("GetFrameranges", this.camera.Timing.Framerate.GetFrameRateRange(out frameRateRange));
      this.CheckResult("GetExposureRange", this.camera.Timing.Exposure.GetRange(out exposureMin, out exposureMax, out exposuretimeInterval));
      string debugContents = string.Format(
        "PixelClock: {0} Mhz.\\nFramerate: {1}({2}-{3})\\nExposureTime: {4}({5}-{6})\\nTarget ExposureTime: {7}",
        pixelClock,
        framerate, frameRateRange.Minimum, frameRateRange.Maximum,
        this.cameraParameters.ExposureTime, exposureMin, exposureMax,
        value);

      this.cameraParameters.ExposureTime = value;

      log.DebugFormat("--------------- AUTOEXPOSURE DEBUG ---------------: {3} - SetExposureTime: exposure {2}, desired framerate: {0}, actual {1}", DesiredFrameRate, this.cameraParameters.ExposureTime, exposureTime, DateTime.Now);
      log.DebugFormat("{3} - SetExposureTime: exposure {2}, desired framerate: {0}, actual {1}", DesiredFrameRate, this.cameraParameters.ExposureTime, exposureTime, DateTime.Now);

      return new ExposureSettings(this.cameraParameters.ExposureTime, framerate, pixelClock);
    }

    /// <summary>
    /// Gets the actual camera timings.
    /// </summary>
    /// <param name="parameters">The parameters to assign the values.</param>
    private void GetActualCameraTimings(CameraParameterCollection parameters)
    {
      double actualExposureTime;
      // Reads exposure, frame rate and pixel clock back from the device, so the parameters show
      // the values in effect after the device's own rounding.
      this.CheckResult("GetActualExposure", this.camera.Timing.Exposure.Get(out actualExposureTime));
      parameters.ExposureTime = actualExposureTime;

      double actualFramerate;
      this.CheckResult("GetActualFramerate", this.camera.Timing.Framerate.Get(out actualFramerate));
      parameters.FrameRate = actualFramerate;

      int actualPixelclock = cameraParameters.PixelClock;
      parameters.SetValue(PixelClockParameterKey, PropertyConverter.GetInvariantStringFromInt32(actualPixelclock));
    }
  }
}
