/*
 * Drives the camera page of the scan profile wizard: automatic exposure, exposure followed by
 * white balance, and choice of a color profile. The buttons start background threads. After each
 * lamp change these threads read the live image histogram and adjust the flash pulse duration,
 * then the intensity, until the tolerant histogram maximum lies in a band just below overexposure.
 * The threads share several fields of this control: the live-data flag guarded by liveSync and set
 * by the live document's DataChanged handler, the white balance completion event, and
 * maxLampDuration, which each run overwrites. The combined routine runs the exposure routine, then
 * white balance, then the exposure routine again, strictly one after the other.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;

    using Microsoft.Win32;

    using Zenlelio.Micro.Acquisition.Wizards;

    using Zenlelio.Micro;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Devices.Cameras;
    using Zenlelio.Micro.Devices.Cameras.ViewModels;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.View;
    using Zenlelio.Micro.Acquisition.ViewModels;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Interaction logic for WizardCameraControl.xaml
    /// </summary>
    public partial class ScanProfileWizardCameraControl : ExtendedUserControl
    {
        #region Constants and Fields

        /// <summary>
        /// synchrone auto white balance on
        /// </summary>
        private readonly System.Threading.AutoResetEvent whiteBalanceAutomaticCompleted = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// The _log.
        /// </summary>
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileWizardCameraControl));

        /// <summary>
        /// The live sync object
        /// </summary>
        private object liveSync = new object();

        /// <summary>
        /// The live data changed flag
        /// </summary>
        private bool liveDataChanged = false;

        /// <summary>
        /// The tolerance when calculating intensities
        /// </summary>
        private float tolerance = 2;

        /// <summary>
        /// The big to small change factor when calculating intensities
        /// </summary>
        private double smallChangeFactor = 0.2;

        /// <summary>
        /// The timeout when waiting for next live image
        /// </summary>
        private int liveTimeout = 1000;

        /// <summary>
        /// The time in milliseconds to wait the camera to settle
        /// </summary>
        private int settleTime = 500;

        /// <summary>
        /// Minimum lamp puls intesity
        /// </summary>
        private double minLampIntensity = 5.0;

        /// <summary>
        /// Maximum lamp pulse intensity
        /// </summary>
        private double maxLampIntensity = 300.0;

        /// <summary>
        /// Step size for lamp intensity
        /// </summary>
        private double stepLampIntensity = 1.0;

        /// <summary>
        /// Minimum lamp puls duration
        /// </summary>
        private int minLampDuration = 2;

        /// <summary>
        /// Lower lamp pulse duration
        /// </summary>
        private int lowLampDuration = 10;

        /// <summary>
        /// Maximum lamp pulse duration
        /// </summary>
        private int maxLampDuration = 100;

        /// <summary>
        /// Step size for lamp duration
        /// </summary>
        private int stepLampDuration = 1;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanProfileWizardCameraControl"/> class.
        /// </summary>
        public ScanProfileWizardCameraControl()
        {
            this.InitializeComponent();
            // Registers with the ObjectObserver singleton on every construction, with no
            // TrackUIElements check.
            ObjectObserver.Instance.Register(this);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Handles the Click event of the ButtonAutoExposure control.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="eventArgs">
        /// The event arguments.
        /// </param>
        private void ButtonAutoExposureClick(object sender, RoutedEventArgs eventArgs)
        {
            // The DataContext must be the ScanProfileWizard; with any other context the click does
            // nothing.
            ScanProfileWizard wizard = this.DataContext as ScanProfileWizard;

            if (wizard != null)
            {
                // Set here on the UI thread and cleared by AutoExposureThread on every exit path,
                // so it stays true for the whole measurement.
                wizard.IsAutoExposureActive = true;
                wizard.ShowProgress(Localizer.Instance.GetString("ScanProfileWizardCameraControl_AutoExposureProgress", "Measure is running ..."));
                // A separate thread keeps the UI thread free while the routine sleeps and polls
                // for frames; IsBackground means the process does not wait for it on exit; the
                // wizard is passed as the start argument.
                Thread thread = new Thread(this.AutoExposureThread);
                thread.Name = "ScanProfileWizard AutoExposure";
                thread.IsBackground = true;
                thread.Priority = ThreadPriority.Normal;
                thread.Start(wizard);
            }
        }

        /// <summary>
        /// The AutoExposure thread
        /// </summary>
        /// <param name="start">
        /// The wizard instance
        /// </param>
        private void AutoExposureThread(object start)
        {
            // Every early exit below clears IsAutoExposureActive and hides the progress shown by
            // the button handler.
            ScanProfileWizard wizard = start as ScanProfileWizard;

            if (wizard != null)
            {
                if (wizard.CameraScan == null)
                {
                    log.Error("AutoExposureThread - scan camera is null");
                    wizard.IsAutoExposureActive = false;
                    wizard.HideProgress();
                    return;
                }

                Camera cameraScan = wizard.CameraScan;
                // Live mode is required because the loop waits for a new live frame after each
                // lamp change; without it every wait would time out.
                if (!cameraScan.IsLiveRunning)
                {
                    log.Error("AutoExposureThread - scan camera is not in live mode");
                    wizard.IsAutoExposureActive = false;
                    wizard.HideProgress();
                    return;
                }

                CameraViewModel cameraVm = wizard.CameraViewModel;
                double exposureTime = cameraVm.ExposureTime;

                FocusMapViewModel focusMapVm = wizard.FocusMapViewModel;
                double intensity = focusMapVm.TLFlashIntensity;
                double duration = focusMapVm.LampPulseDuration;

                //// in minimum we have to adjust duration -> maximum is exposure time of camera
                //// if exposure time of camera is smaller than current duration we have to adjust exposure time of camera
                maxLampDuration = (int)(exposureTime * 1000);

                ImageDocument document = wizard.CameraScan.LiveImageDocument;

                if (document == null)
                {
                    log.Error("AutoExposureThread - live document is null");
                    wizard.IsAutoExposureActive = false;
                    wizard.HideProgress();
                    return;
                }

                if (document.Metadata == null || document.Metadata.DisplaySetting == null)
                {
                    log.Error("AutoExposureThread - can't get access to display setting");
                    wizard.IsAutoExposureActive = false;
                    wizard.HideProgress();
                    return;
                }

                DisplaySetting displaySetting = document.Metadata.DisplaySetting;
                // Subscribed before the loop so WaitForNextLiveImage can detect new frames; the
                // finally below removes the handler on every exit, including the returns inside
                // the loop.
                document.DataChanged += this.LiveDocument_DataChanged;
                try
                {
                    // The search starts with the flash at full intensity and tunes duration first;
                    // intensity is only changed after duration has reached its lower limit.
                    double currentIntensity = maxLampIntensity;
                    focusMapVm.TLFlashIntensity = currentIntensity;
                    double currentDuration = duration;
                    // Clamps into [minLampDuration, maxLampDuration], where the upper bound was
                    // just set to exposure time times 1000; e.g. exposure time 0.04 gives 40, so a
                    // stored duration of 60 starts at 40.
                    this.ValidateDuration(ref currentDuration);
                    focusMapVm.LampPulseDuration = (int)currentDuration;

                    // True while duration is tuned at fixed intensity; false once tuning has moved
                    // to intensity, with duration held just above its minimum.
                    bool increaseDuration = true;
                    try
                    {
                        // lastMax and lastCalculatedValue hold the first of two samples (histogram
                        // maximum and the lamp value that produced it) for linear interpolation;
                        // fastSettigDone means such a sample is held, and a coarse step in another
                        // branch clears it.
                        int lastMax = 0;
                        double lastCalculatedValue = 0.0;
                        bool fastSettigDone = false;
                        // At most 20 frames are evaluated, and a frame timeout also uses up a try;
                        // each try waits settleTime plus up to liveTimeout, so a run takes up to
                        // about 30 seconds.
                        int tryCount = 20;
                        while (tryCount-- > 0)
                        {
                            if (!this.SkipToNextLiveImage())
                            {
                                log.Warn("AutoExposureThread - timeout skipping to next live image");
                                continue;
                            }

                            // Uses the histogram of the display setting's selected channel,
                            // refreshed for the frame that was just awaited.
                            ChannelHistogram displayHistogram = displaySetting.SelectedChannel.Histogram;
                            if (displayHistogram == null)
                            {
                                log.Error("AutoExposureThread - channel histogram is null");
                                wizard.IsAutoExposureActive = false;
                                wizard.HideProgress();
                                return;
                            }

                            if (!displayHistogram.UpdateCompleted)
                            {
                                log.Error("AutoExposureThread - histogram not updated");
                                wizard.IsAutoExposureActive = false;
                                wizard.HideProgress();
                                return;
                            }

                            float[][] histogramData = displayHistogram.SafeComponentData;
                            float componentSum = displayHistogram.ComponentDataSum;
                            if (histogramData == null)
                            {
                                log.Error("AutoExposureThread - no component data");
                                wizard.IsAutoExposureActive = false;
                                wizard.HideProgress();
                                return;
                            }

                            // Thresholds scale with the bin count: 256 bins give overexposed at
                            // 243, underexposed below 25, minValue 231 and midValue 128, so a
                            // result is accepted when the tolerant maximum lies in [231, 243).
                            int maxSteps = histogramData[0].Length;
                            int overexposedThreshold = (int)(maxSteps * 0.95);
                            int underexposedThreshold = maxSteps / 10;
                            int minValue = maxSteps - underexposedThreshold;
                            int midValue = maxSteps / 2;
                            // curMin starts above every bin and curMax below every bin, so the
                            // Min/Max merge over channels takes the first real values.
                            int curMin = maxSteps;
                            int curMax = -1;

                            // With three component arrays the widest range over all channels is
                            // used, so the brightest channel decides the exposure; with any other
                            // count only the first array is used.
                            if (histogramData.Length == 3)
                            {
                                for (int i = 0; i < 3; i++)
                                {
                                    int min = maxSteps;
                                    int max = -1;
                                    GetTolerantMinMax(histogramData[i], componentSum, out min, out max);
                                    curMin = Math.Min(curMin, min);
                                    curMax = Math.Max(curMax, max);
                                }
                            }
                            else
                            {
                                GetTolerantMinMax(histogramData[0], componentSum, out curMin, out curMax);
                            }

                            // Overexposed: the pulse is shortened by one step; once it reaches
                            // minLampDuration, duration stays just above the minimum and tuning
                            // continues by lowering intensity, and a fresh two-point sample is
                            // needed.
                            if (curMax >= overexposedThreshold)
                            {
                                // overexposed
                                if (increaseDuration)
                                {
                                    this.DecreaseDuration(ref currentDuration);
                                    // E.g. a stepped duration of 2.4 truncates to 2, which equals
                                    // minLampDuration, so duration becomes 3 and the intensity
                                    // phase begins.
                                    if ((int)currentDuration <= this.minLampDuration)
                                    {
                                        currentDuration = this.minLampDuration + stepLampDuration;
                                        increaseDuration = false;
                                        fastSettigDone = false;
                                    }

                                    focusMapVm.LampPulseDuration = (int)currentDuration;
                                }
                                else
                                {
                                    this.DecreaseIntensity(ref currentIntensity);
                                    // Intensity cannot go below minLampIntensity, so the routine
                                    // stops with the flash at that minimum even if the frame is
                                    // still overexposed.
                                    if (currentIntensity < this.minLampIntensity)
                                    {
                                        focusMapVm.TLFlashIntensity = this.minLampIntensity;

                                        log.ErrorFormat("AutoExposureThread - [overexposed] max {0}, intensity set to {1:F2}, ", curMax, minLampIntensity);
                                        wizard.IsAutoExposureActive = false;
                                        wizard.HideProgress();
                                        return;
                                    }

                                    focusMapVm.TLFlashIntensity = currentIntensity;
                                }

                                fastSettigDone = false;
                            }
                            else if (curMax < overexposedThreshold)
                            {
                                // Inside [minValue, overexposedThreshold) the lamp values already
                                // applied are kept and the routine ends.
                                if (curMax >= minValue)
                                {
                                    // OK
                                    wizard.IsAutoExposureActive = false;
                                    wizard.HideProgress();
                                    return;
                                }
                                else if (curMax < underexposedThreshold)
                                {
                                    // underexposed
                                    if (increaseDuration)
                                    {
                                        // Underexposed during the duration phase: the pulse is
                                        // lengthened; if that exceeds maxLampDuration, duration is
                                        // set to that limit and the routine stops.
                                        this.IncreaseDuration(ref currentDuration);
                                        if ((int)currentDuration > maxLampDuration)
                                        {
                                            focusMapVm.LampPulseDuration = maxLampDuration;
                                            log.ErrorFormat("AutoExposureThread - [underexposed] min {0} duration set to {1}", curMin, maxLampDuration);
                                            wizard.IsAutoExposureActive = false;
                                            wizard.HideProgress();
                                            return;
                                        }

                                        focusMapVm.LampPulseDuration = (int)currentDuration;
                                    }
                                    else
                                    {
                                        // In the intensity phase an underexposed frame ends the
                                        // run without any change.
                                        log.ErrorFormat("AutoExposureThread - [underexposed] min {0} duration {0}, intensity {1:F2}", (int)currentDuration, currentIntensity);
                                        wizard.IsAutoExposureActive = false;
                                        wizard.HideProgress();
                                        return;
                                    }

                                    fastSettigDone = false;
                                }
                                else
                                {
                                    // Between the underexposed band and the target band, two
                                    // frames are used: first a coarse step from the current value,
                                    // then a secant through both (value, curMax) samples,
                                    // extrapolated to minValue.
                                    if (increaseDuration)
                                    {
                                        if (fastSettigDone)
                                        {
                                            // Equal maxima would make the slope's denominator
                                            // zero, so another coarse step is taken instead and
                                            // the loop moves straight to the next frame.
                                            if (lastMax == curMax)
                                            {
                                                if (curMax > midValue)
                                                {
                                                    this.DecreaseDuration(ref currentDuration);
                                                }
                                                else
                                                {
                                                    this.IncreaseDuration(ref currentDuration);
                                                }

                                                focusMapVm.LampPulseDuration = (int)currentDuration;
                                                continue;
                                            }
                                            else
                                            {
                                                // Slope in lamp units per histogram bin. Example
                                                // with 256 bins: duration 20 gave max 100 and 24
                                                // gave max 120, so m = (20-24)/(100-120) = 0.2 and
                                                // the new duration is 20 + (231-100)*0.2 = 46.2,
                                                // then clamped to [minLampDuration,
                                                // maxLampDuration]. The first sample is not
                                                // replaced, so later frames interpolate from it and
                                                // the newest sample.
                                                double m = (lastCalculatedValue - currentDuration) / (lastMax - curMax);
                                                currentDuration = lastCalculatedValue + (minValue - lastMax) * m;
                                                currentDuration = Math.Max(this.minLampDuration, Math.Min(this.maxLampDuration, currentDuration));

                                                // If reaching the target needs lowLampDuration (10)
                                                // or less, duration is raised by one step and tuning
                                                // moves to intensity, which restarts the two-sample
                                                // measurement.
                                                if (currentDuration <= lowLampDuration)
                                                {
                                                    currentDuration += stepLampDuration;
                                                    increaseDuration = false;
                                                    fastSettigDone = false;
                                                }

                                                focusMapVm.LampPulseDuration = (int)currentDuration;
                                            }
                                        }
                                        else
                                        {
                                            // First sample: this frame's maximum and lamp value
                                            // are stored, then a step toward the middle of the
                                            // histogram yields a second, different sample.
                                            fastSettigDone = true;
                                            lastMax = curMax;
                                            lastCalculatedValue = currentDuration;

                                            if (curMax > midValue)
                                            {
                                                this.DecreaseDuration(ref currentDuration);
                                            }
                                            else
                                            {
                                                this.IncreaseDuration(ref currentDuration);
                                            }
                                        }

                                        // Applies whichever duration the branches above produced;
                                        // the view model takes the value truncated to an integer.
                                        focusMapVm.LampPulseDuration = (int)currentDuration;
                                    }
                                    else
                                    {
                                        // Same two-sample procedure for intensity, except that the
                                        // interpolated intensity is applied and the run ends
                                        // without checking another frame.
                                        if (fastSettigDone)
                                        {
                                            if (lastMax == curMax)
                                            {
                                                if (curMax > midValue)
                                                {
                                                    this.DecreaseIntensity(ref currentIntensity);
                                                }
                                                else
                                                {
                                                    this.IncreaseIntensity(ref currentIntensity);
                                                }

                                                focusMapVm.TLFlashIntensity = currentIntensity;
                                                continue;
                                            }
                                            else
                                            {
                                                double m = (lastCalculatedValue - currentIntensity) / (lastMax - curMax);
                                                currentIntensity = lastCalculatedValue + (minValue - lastMax) * m;
                                                currentIntensity = Math.Max(this.minLampIntensity, Math.Min(this.maxLampIntensity, currentIntensity));
                                                focusMapVm.TLFlashIntensity = currentIntensity;

                                                wizard.IsAutoExposureActive = false;
                                                wizard.HideProgress();
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            fastSettigDone = true;
                                            lastMax = curMax;
                                            lastCalculatedValue = currentIntensity;

                                            if (curMax > midValue)
                                            {
                                                this.DecreaseIntensity(ref currentIntensity);
                                            }
                                            else
                                            {
                                                this.IncreaseIntensity(ref currentIntensity);
                                            }
                                        }

                                        focusMapVm.TLFlashIntensity = currentIntensity;
                                    }
                                }
                            }
                        }

                        // Reached only when all 20 tries pass without the target band or a stop
                        // condition; the last applied lamp values remain.
                        log.Warn("AutoExposureThread - try limit reached");

                        wizard.IsAutoExposureActive = false;
                        wizard.HideProgress();
                        return;
                    }
                    finally
                    {
                        // Removing the handler in finally keeps repeated runs from stacking
                        // subscriptions on the same live document.
                        document.DataChanged -= this.LiveDocument_DataChanged;
                    }
                }
                catch (Exception excep)
                {
                    // Exceptions are logged and swallowed so the background thread cannot end the
                    // process; the lines below still clear the active flag and the progress.
                    log.ErrorFormat("AutoExposureThread - ignored exception {0}", excep.Message);
                }

                wizard.IsAutoExposureActive = false;
                wizard.HideProgress();
            }
        }

        /// <summary>
        /// Validates the duration
        /// </summary>
        /// <param name="duration">The lamp duration input/output</param>
        private void ValidateDuration(ref double duration)
        {
            // The upper bound depends on the exposure time read at the start of
            // AutoExposureThread.
            duration = Math.Max(this.minLampDuration, Math.Min(this.maxLampDuration, duration));
        }

        /// <summary>
        /// Increases the lamp duration by a small amount
        /// </summary>
        /// <param name="duration">The lamp duration input/output</param>
        private void IncreaseDuration(ref double duration)
        {
            // Step is 20% of the current value but at least stepLampDuration, e.g. 30 becomes 36
            // and 3 becomes 4; the result is not clamped, and callers check the limits.
            var add = Math.Max(stepLampDuration, duration * this.smallChangeFactor);
            duration += add;
        }

        /// <summary>
        /// Decreases the lamp duration by a small amount
        /// </summary>
        /// <param name="duration">The lamp duration input/output</param>
        private void DecreaseDuration(ref double duration)
        {
            // Same proportional step downward, e.g. 30 becomes 24 and 4 becomes 3; it can fall
            // below minLampDuration, which the overexposed branch checks.
            var sub = Math.Max(stepLampDuration, duration * this.smallChangeFactor);
            duration -= sub;
        }

        /// <summary>
        /// Validates the intensity
        /// </summary>
        /// <param name="intensity">The lamp intensity input/output</param>
        private void ValidateIntensity(ref double intensity)
        {
            intensity = Math.Max(this.minLampIntensity, Math.Min(this.maxLampIntensity, intensity));
        }

        /// <summary>
        /// Increases the lamp intensity by a small amount
        /// </summary>
        /// <param name="intensity">The lamp intensity input/output</param>
        private void IncreaseIntensity(ref double intensity)
        {
            // Intensity steps are 20% with a floor of stepLampIntensity, e.g. 100 becomes 120 and
            // 4 becomes 5.
            var add = Math.Max(this.stepLampIntensity, intensity * this.smallChangeFactor);
            intensity += add;
        }

        /// <summary>
        /// Decreases the lamp intensity by a small amount
        /// </summary>
        /// <param name="intensity">The lamp intensity input/output</param>
        private void DecreaseIntensity(ref double intensity)
        {
            // E.g. 300 becomes 240 and 5 becomes 4, which the overexposed branch catches as below
            // minLampIntensity.
            var sub = Math.Max(this.stepLampIntensity, intensity * this.smallChangeFactor);
            intensity -= sub;
        }

        /// <summary>
        /// Gets the tolerant array min and max index
        /// </summary>
        /// <param name="array">the array</param>
        /// <param name="arraySum">total sum of array elements</param>
        /// <param name="min">the tolerant minimum index</param>
        /// <param name="max">the tolerant maximum index</param>
        private void GetTolerantMinMax(float[] array, float arraySum, out int min, out int max)
        {
            // The cut-off is tolerance percent (2) of the total count, so the darkest and
            // brightest 2% of pixels are ignored; e.g. a total of 10000 gives 200, and max is the
            // first index, counting down from the top, where the summed counts reach 200.
            float ptol = (this.tolerance * arraySum) / 100.0f;
            int count = array.Length;
            // If the cut-off is never reached, min stays count-1 and max stays 0; with arraySum 0
            // the first bin already meets the zero cut-off, which gives min 0 and max count-1.
            min = count - 1;
            double sum = 0.0;
            for (int index = 0; index < count; index++)
            {
                sum += array[index];
                if (sum >= ptol)
                {
                    min = index;
                    break;
                }
            }

            max = 0;
            sum = 0.0;
            for (int index = count - 1; index >= 0; index--)
            {
                sum += array[index];
                if (sum >= ptol)
                {
                    max = index;
                    break;
                }
            }
        }

        /// <summary>
        /// Waits for next live image activities after delay
        /// </summary>
        /// <returns>true if skipping image was successful</returns>
        private bool SkipToNextLiveImage()
        {
            // Sleeping first lets frames taken with the new lamp settings arrive; a frame captured
            // before the change would still show the old exposure.
            System.Threading.Thread.Sleep(settleTime);

            if (!this.WaitForNextLiveImage(this.liveTimeout))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Waits for next live image data update event
        /// </summary>
        /// <param name="timeout">The timeout in milliseconds</param>
        /// <returns>true if an event was detected</returns>
        private bool WaitForNextLiveImage(int timeout)
        {
            lock (this.liveSync)
            {
                // Clearing the flag before polling means only a DataChanged raised after this
                // point counts.
                this.liveDataChanged = false;
            }

            // Polls in 10 ms steps, so a 1000 ms timeout gives 100 checks, and a frame is noticed
            // up to 10 ms after it arrives.
            for (int mSec = timeout; mSec > 0; mSec -= 10)
            {
                lock (this.liveSync)
                {
                    if (this.liveDataChanged)
                    {
                        return true;
                    }
                }

                System.Threading.Thread.Sleep(10);
            }

            return false;
        }

        /// <summary>
        /// Live document data changed event
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The data changed params</param>
        private void LiveDocument_DataChanged(object sender, EventArgs e)
        {
            // Raised by the live document while AutoExposureThread is subscribed; the polling loop
            // in WaitForNextLiveImage reads the flag.
            this.liveDataChanged = true;
        }

        /// <summary>
        /// Same DataContext check and thread setup as ButtonAutoExposureClick, but this handler
        /// runs the combined exposure and white balance sequence.
        /// </summary>
        private void ButtonAutoExposureWbClick(object sender, RoutedEventArgs eventArgs)
        {
            ScanProfileWizard wizard = this.DataContext as ScanProfileWizard;

            if (wizard != null)
            {
                wizard.IsAutoExposureActive = true;
                wizard.ShowProgress(Localizer.Instance.GetString("ScanProfileWizardCameraControl_AutoExposureAndWbProgress", "Measure and auto white balance running ..."));
                Thread thread = new Thread(this.AutoExposureWbThread);
                thread.Name = "ScanProfileWizard AutoExposureWB";
                thread.IsBackground = true;
                thread.Priority = ThreadPriority.Normal;
                thread.Start(wizard);
            }
        }

        /// <summary>
        /// The camera set white balance automatic completed callback function
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CameraFunctionSetWhiteBalanceAutomaticCompleted(object sender, FunctionCompletedEventArgs e)
        {
            log.Debug("WhiteBalanceAutomaticCompleted");
            // Releases the WaitOne in AutoExposureWbThread; the auto-reset event clears itself
            // once that wait returns.
            this.whiteBalanceAutomaticCompleted.Set();
        }

        /// <summary>
        /// The auto exposure wb thread.
        /// </summary>
        /// <param name="start">
        /// The start.
        /// </param>
        private void AutoExposureWbThread(object start)
        {
            ScanProfileWizard wizard = start as ScanProfileWizard;
            if (wizard != null)
            {
                // Shading reference is switched off for the whole sequence and restored at the
                // end; white balance is reset so the first measurement starts from a reset
                // balance.
                bool initialShadingState = wizard.CameraViewModel.IsShadingReference;
                wizard.CameraViewModel.IsShadingReference = false;
                wizard.CameraViewModel.ResetWhiteBalance();

                log.Debug("Start Measure 1");
                // Runs the exposure routine on its own thread and blocks until it ends; that
                // routine calls HideProgress, so progress is shown again below.
                Thread worker1 = new Thread(this.AutoExposureThread);
                worker1.Name = "ScanProfileWizard AutoExposure";
                worker1.IsBackground = true;
                worker1.Priority = ThreadPriority.Normal;
                worker1.Start(wizard);
                worker1.Join();

                log.Debug("Start WhiteBalance");
                wizard.ShowProgress(Localizer.Instance.GetString("ScanProfileWizardCameraControl_AutoExposureAndWbProgress", "Measure and auto white balance running ..."));
                // Subscribing before the trigger ensures the completion is not missed; the wait is
                // capped at 5 seconds, and the handler is removed either way.
                wizard.CameraScan.SetWhiteBalanceAutomaticCompleted += this.CameraFunctionSetWhiteBalanceAutomaticCompleted;
                wizard.CameraViewModel.SetWhiteBalanceAutomatic();
                this.whiteBalanceAutomaticCompleted.WaitOne(5000);
                wizard.CameraScan.SetWhiteBalanceAutomaticCompleted -= this.CameraFunctionSetWhiteBalanceAutomaticCompleted;

                log.Debug("Start Measure 2");
                // A second exposure pass follows because the histogram maximum over the channels
                // can change with the new white balance.
                worker1 = new Thread(this.AutoExposureThread);
                worker1.Name = "ScanProfileWizard AutoExposure";
                worker1.IsBackground = true;
                worker1.Priority = ThreadPriority.Normal;
                worker1.Start(wizard);
                worker1.Join();

                // Restores the shading state captured before the sequence started.
                wizard.CameraViewModel.IsShadingReference = initialShadingState;
            }
        }

        private void SelectColorProfileClick(object sender, RoutedEventArgs eventArgs)
        {
            ScanProfileWizard wizard = this.DataContext as ScanProfileWizard;
            if (wizard != null)
            {
                // Opens in the application's color profiles folder and allows only one selection.
                OpenFileDialog dlg = new OpenFileDialog
                {
                    InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ColorProfiles),
                    Title = Localizer.Instance.GetString("ScanProfileWizardCameraControl_OpenColorProfileDlgTitle", "Select Color Profile"),
                    Multiselect = false
                };

                // The first filter lists .icm files and the second lists all files; the collection
                // is turned into the dialog's filter string below.
                CommonFileDialogFilterCollection filters = new CommonFileDialogFilterCollection
                {
                    new CommonFileDialogFilter(Localizer.Instance.GetString("ScanProfileWizardCameraControl_ColorProfiles", "Color Profiles"), "*.icm"),
                    new CommonFileDialogFilter(Localizer.Instance.GetString("ScanProfileWizardCameraControl_AllFiles", "All Files"), "*")
                };

                dlg.Filter = filters.ToString();
                if (dlg.ShowDialog(Application.Current.MainWindow, "DocumentPath") == true)
                {
                    // An existing file becomes the camera profile and turns applying it on; an
                    // empty name clears the profile and turns it off; any other name leaves the
                    // settings unchanged.
                    if(File.Exists(dlg.FileName))
                    {
                        wizard.CameraProfile = dlg.FileName;
                        wizard.ApplyCameraProfile = true;
                    }
                    else if (dlg.FileName == string.Empty)
                    {
                        wizard.CameraProfile = dlg.FileName;
                        wizard.ApplyCameraProfile = false;
                    }
                }
            }
        }
        #endregion
    }
}
