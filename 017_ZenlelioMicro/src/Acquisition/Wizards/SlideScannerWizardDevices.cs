/*
 * Drives the microscope hardware for a slide-scanner calibration wizard. Initialize allocates a
 * hardware context, then finds the cameras, stage, focus, changers, lamps and LEDs and stores them
 * in the properties every other method reads, so it must run first. Most setters follow one
 * pattern: resynchronize when target and actual disagree, clamp to the configured range, skip when
 * already there, attach HardwareSettled, apply, and, unless async, block in
 * SlideScannerWizardHelper.WaitOnFinished for a timeout in seconds. Longer jobs run through
 * ExecuteFunction or SoftwareAutofocus, whose completion handlers fill shared fields. Every
 * autofocus preset calls RunAutofocusMSC with its own settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// IHardwareContextDelegate is implemented explicitly further down. The instance passes itself
    /// to its own HardwareContext in Initialize, so that context can ask it before handing the
    /// hardware over.
    /// </summary>
    public class SlideScannerWizardDevices : IDisposable, IHardwareContextDelegate
    {
        static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(SlideScannerWizardDevices));

        /// <summary>
        /// Used both as the Id of the HardwareContext created in Initialize and as the key passed
        /// to HardwareAllocator.Activate, so both places refer to the same context.
        /// </summary>
        const string HardwareContextId = "SlideScannerCalibrationWizard";

        /// <summary>
        /// These three locations are matched as substrings of each imaging device's ComponentId in
        /// InitializeCameras, not compared for equality.
        /// </summary>
        const string PreviewCameraLocation = "CameraUnmounted0";
        const string FluoCameraLocation = "MTBCamera_MTBCameraPortChanger_Left";
        const string ScanCameraLocation = "MTBCamera_MTBCameraPortChanger_Front";

        /// <summary>
        /// Written by autoFocus_Completed and read by RunAutofocus and RunAutofocusMSC once their
        /// wait returns. It holds the arguments of the most recent completed run.
        /// </summary>
        AutofocusFinishedEventArgs autofocusFinished;
        /// <summary>
        /// Created in Initialize before InitializeDevices runs, so the SetObjective call made there
        /// can already use it. Cleared on Dispose.
        /// </summary>
        CondensorApertureHelper condensorApertureHelper; // also contains the ring mirror helper at the moment
        HardwareContext hardwarContext;
        /// <summary>
        /// Adjust values saved by SetCamerasAutoAdjust, one per camera in AvailableCameras order.
        /// ResetCamerasAutoAdjust restores them by index. Starts as an empty list.
        /// </summary>
        List<double> oldAutoExposureAdjusts = new List<double>();
        /// <summary>
        /// Camera most recently handed to StartLive. IsLiveActive and StopLive work only on this
        /// reference.
        /// </summary>
        Camera liveCamera;
        /// <summary>
        /// Guard that limits SetLedIntensity to a single nested retry when an LED does not report
        /// its new intensity.
        /// </summary>
        bool setLedAgain;

        public SlideScannerWizardDevices()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With calledExplicitly false nothing is released. The explicit path disconnects the
        /// condenser, TL lamp, objective changer and both filter changers that exist, drops the
        /// autofocus result and aperture helper, and disposes the hardware context.
        /// </summary>
        protected virtual void Dispose(bool calledExplicitly)
        {
            if (calledExplicitly)
            {
                if (Condenser != null)
                {
                    Condenser.Disconnect();
                }
                if (TlLamp != null)
                {
                    TlLamp.Disconnect();
                }
                if (ObjectiveChanger != null)
                {
                    ObjectiveChanger.Disconnect();
                }
                if (Filter1 != null)
                {
                    Filter1.Disconnect();
                }

                if (Filter2 != null)
                {
                    Filter2.Disconnect();
                }

                autofocusFinished = null;
                condensorApertureHelper = null;

                if (hardwarContext != null)
                {
                    hardwarContext.Dispose();
                }
            }
        }

        /// <summary>
        /// Assigned only by SetObjective, so it stays null until Initialize has called it through
        /// InitializeDevices.
        /// </summary>
        public ObjectiveConfiguration CurrentObjective
        {
            get;
            private set;
        }

        /// <summary>
        /// Rebuilt from the device manager on every access and filtered to Camera instances. Each
        /// read pays for a new list, and its order is whatever ImagingDevices yields.
        /// </summary>
        public IList<Camera> AvailableCameras
        {
            get
            {
                return AcquisitionDeviceManager.Instance.ImagingDevices.OfType<Camera>().ToList();
            }
        }

        public Condenser Condenser
        {
            get;
            private set;
        }

        public TransmittedLightFilterChanger1 Filter1
        {
            get;
            private set;
        }
        public TransmittedLightFilterChanger1 Filter2
        {
            get;
            private set;
        }

        public Focus Focus
        {
            get;
            private set;
        }

        public bool IsLiveActive
        {
            get
            {
                return liveCamera != null;
            }
        }

        /// <summary>
        /// Set in Initialize from the microscope name. It switches camera assignment, condenser
        /// moves, slide-loader moves, the autofocus search ranges and which missing devices abort
        /// initialization.
        /// </summary>
        public bool IsPollux
        {
            get;
            private set;
        }

        public Lamp TlLamp
        { 
            get;
            private set;
        }

        public MicroscopeManager MicManager
        {
            get;
            private set;
        }

        public ObjectiveChanger ObjectiveChanger
        {
            get;
            private set;
        }

        public Camera PreviewCamera
        {
            get;
            private set;
        }

        public Camera ScanCamera
        {
            get;
            private set;
        }

        public Camera FluoCamera
        {
            get;
            private set;
        }

        public Lamp PreviewLampRl
        {
            get;
            private set;
        }

        public Lamp PreviewLampTl
        {
            get;
            private set;
        }

        public Colibri Colibri
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled by InitializeLamps with the LEDs found at MTBLED1 to MTBLED4, in that order. It
        /// is null until then.
        /// </summary>
        public List<FluorescenceLED> FlouLeds
        {
            get;
            private set;
        }

        public HXP120VLamp HxpLamp
        {
            get;
            private set;
        }

        public HXP120Shutter HxpShutter
        {
            get;
            private set;
        }

        public ReflectorChanger Reflector
        {
            get;
            private set;
        }

        public ExcitationFilterChanger ExcitationWheel
        {
            get;
            private set;
        }

        public BeamsplitterChanger BeamsplitterWheel
        {
            get;
            private set;
        }

        public EmissionFilterChanger EmissionWheel
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds whichever of the reflector, second reflector, emission, excitation and
        /// beamsplitter changers InitializeReflectors found, in that order.
        /// </summary>
        public ICollection<Changer> ReflectorChangers
        {
            get;
            private set;
        }

        /// <summary>
        /// Lazily yields every configured element of every changer in ReflectorChangers, changer by
        /// changer. Enumerating before Initialize fails because the collection is still null.
        /// </summary>
        public IEnumerable<ChangerElementConfiguration> ReflectorItems()
        {
            foreach (var changer in ReflectorChangers)
            {
                foreach (var item in changer.Configuration.ChangerElements)
                {
                    yield return item;
                  }
        }
    }

        public SlideScanner SlideScanner
        {
            get;
            private set;
        }

        public Stage Stage
        {
            get;
            private set;
        }

        public Shutter TLShutter
        {
            get;
            private set;
        }

        #region slideloader

        /// <summary>
        /// Moves the stage synchronously to a fixed position. It returns that same vector, not a
        /// read-back of where the stage ended up.
        /// </summary>
        internal Vector FindFluoSlideCenter()
        {
            //this position is not correct. We dont have a 2 Slide holder at the moment. So go to slide 0 on the right side
            var center = new Vector(-37272, 11576);
            MoveAbs(center);
            return center;
        }

        #endregion

        #region ANTIBLEACH 

        /// <summary>
        /// RecursiveLightPathSetter fills paramgroup with the settings that route light to device.
        /// When it adds nothing, no request is sent. Otherwise the group travels as a service
        /// request through ExecuteFunction. That call honours the cancel flag and, unless async,
        /// blocks for up to the default timeout of 15.
        /// </summary>
        public void SetLightPathToDevice(LightPathDevice device, bool async = false)
        {
            var paramgroup = new ParameterCollectionGroup();
            LightPathHelper.RecursiveLightPathSetter(device, string.Empty, paramgroup);
            if (paramgroup.Count > 0)
            {
                var serviceRequest = new ServiceRequest("SlideScannerWizardDevices", "ApplyParameterCollectionsSync", paramgroup);
                var hardwareFunction = new HardwareFunction(serviceRequest);
                ExecuteFunction("SetLightPath", hardwareFunction, async);
            }
        }

        /// <summary>
        /// Gets the name of the optic.
        /// </summary>
        /// <param name="pos">Position. If 0 current position is used</param>
        public string GetOpticName(int pos = 0)
        {
            // Any value of zero or below means the objective currently in place. Positions are
            // 1-based while ChangerElements is indexed from 0, so position 3 reads element 2. The
            // element list order must therefore match the positions.
            if (pos <= 0)
            {
                pos = ObjectiveChanger.Position;
            }
            var obj = ObjectiveChanger.Configuration.ChangerElements[pos - 1] as ObjectiveConfiguration;
            return obj.Name;
        }


        /// <summary>
        /// Gets the pollux localizer string parfocal corrections.
        /// The string format is 
        /// magnification,paffocal,parcentral;
        /// until all magnifications are corrected
        /// </summary>
        public string GetParFocalParcentralValues()
        {
            var parfocalParcentralString = string.Empty;
            // Refreshed first so the string reflects the hardware rather than a cached value. An
            // empty string comes back when the manager component or the parameter is absent.
            MicManager.ResynchronizeActualParameters();
            var groupToSearch = MicManager.ActualParameterGroup;
            var mm = groupToSearch.Find(ComponentIds.MicroscopeManager);
            if (mm != null)
            {
                var parameter = mm.Find("ParfocalParcentralValues");
                if (parameter != null)
                {
                    parfocalParcentralString = parameter.Value;
                }
            }
            return parfocalParcentralString;
        }

        #endregion

        #region Lamp settings and wait functions

        /// <summary>
        /// Reads the lamp's actual intensity after a resync and a 500 wait, adds increment and
        /// passes the sum to SetLampIntensity, which clamps it. For example, actual 95 plus 10 with
        /// a maximum of 100 ends at 100. Negative increments lower it down to the minimum. Without
        /// a TL lamp nothing happens.
        /// </summary>
        public void IncreaseLampIntensity(double increment)
        {
            if (TlLamp != null)
            {
                TlLamp.ResynchronizeActualParameters();
                SlideScannerWizardHelper.Wait(500);
                var newIntensity = TlLamp.ActualIntensity + increment;
                SetLampIntensity(TlLamp, newIntensity); // async = false
            }
        }

        public void SetApertureStop(double pos, bool async = false)
        {
            // Acts only when the requested stop differs from the actual one by more than the
            // configured tolerance. With a tolerance of 0.5, a request of 10.5 at an actual 10.2
            // does nothing.
            if (Condenser != null && Math.Abs(Condenser.ActualApertureStopValue - pos) > Condenser.Configuration.MaxDeviationApertureStop)
            {
                // Synchronize manually because sibyl is not reliable in detecting the busy status in some cases
                if (Math.Abs(Condenser.ActualApertureStopValue - Condenser.ApertureStopValue) > Condenser.Configuration.MaxDeviationApertureStop)
                {
                    Condenser.Resynchronize();
                }
                // Set value
                Condenser.ActualApertureStopValueSettled += HardwareSettled;
                Condenser.ApertureStopValue = pos;
                Condenser.Apply();

                // Blocks until HardwareSettled signals or 10 seconds pass. With async the handler
                // is detached straight away below, so no settle signal is awaited at all.
                if (!async)
                {
                    SlideScannerWizardHelper.WaitOnFinished("aperture stop", 10);
                }

                if (Condenser != null)
                {
                    Condenser.ActualApertureStopValueSettled -= HardwareSettled;
                    // Synchronize manually
                    if (Math.Abs(Condenser.ActualApertureStopValue - Condenser.ApertureStopValue) > Condenser.Configuration.MaxDeviationApertureStop)
                    {
                        Condenser.Resynchronize();
                    }
                }
            }
            // Runs in every case, including when nothing had to move.
            DispatcherHelper.DoEvents();
        }

        /// <summary>
        /// Returns the read-back intensity of a Lamp or a FluorescenceLED, and 0 for any other
        /// device type or null.
        /// </summary>
        public double GetIntensity(LightPathDevice lampOrLed)
        {
            if (lampOrLed is Lamp)
            {
                return (lampOrLed as Lamp).ActualIntensity;
            }
            if (lampOrLed is FluorescenceLED)
            {
                return (lampOrLed as FluorescenceLED).ActualIntensity;
            }
            return 0;
        }

        /// <summary>
        /// An intensity of -1 stands for the device's configured maximum. An HXP120VLamp first
        /// switches the Colibri controller to HXP mode and opens HxpShutter by passing isClosed
        /// false. The type checks are separate statements, so it then also takes whichever branch
        /// below matches its type. LEDs go through SetSingleLed, which switches every other LED
        /// off.
        /// </summary>
        public void SetIntensity(LightPathDevice lampOrLed, double intensity, bool async = false)
        {
            if (lampOrLed is HXP120VLamp)
            {
                SetColibriMode(ColibriMode.HXP, async);
                SetShutter(HxpShutter, false);
            }
            if (lampOrLed is Lamp)
            {
                if (intensity == -1)
                {
                    intensity = (lampOrLed as Lamp).Configuration.MaxPosition;
                }
                SetLampIntensity(lampOrLed as Lamp, intensity, async);
            }
            else if (lampOrLed is FluorescenceLED)
            {
                if (intensity == -1)
                {
                    intensity = (lampOrLed as FluorescenceLED).Configuration.MaxPosition;
                }
                SetSingleLed(lampOrLed as FluorescenceLED, intensity, async);
            }
        }

        public void SetLampIntensity([NotNull] Lamp lamp, double intensity, bool async = false)
        {
            log.Info($"Set Lamp {lamp} intensity : {intensity}");
            // The parameter is marked NotNull, but a null lamp is still tolerated: it is logged
            // above and then ignored.
            if (lamp == null)
            {
                return;
            }
            // Resynchronizes when target and actual differ by more than two step widths. With step
            // 1, target 50 and actual 47 trigger it, while 49 does not.
            if (Math.Abs(lamp.ActualIntensity - lamp.Intensity) > 2 * lamp.Configuration.StepWidth)
            {
                lamp.Resynchronize();
            }

            // Out-of-range requests are clamped. With range 0 to 100, a request of 120 becomes 100
            // and -5 becomes 0.
            if (intensity > lamp.Configuration.MaxPosition)
            {
                log.Info($"Lamp position {intensity} is out of range");
                intensity = lamp.Configuration.MaxPosition;
            }
            if (intensity < lamp.Configuration.MinPosition)
            {
                log.Info($"Lamp position {intensity} is out of range");
                intensity = lamp.Configuration.MinPosition;
            }

            // Sends only when the clamped value differs from the actual intensity. The comparison
            // is exact.
            if (intensity != lamp.ActualIntensity)
            {
                var parameter = new Parameter("Intensity", intensity)
                {
                    IsActivated = true
                };

                // The activated Intensity parameter is wrapped in a collection keyed by this
                // lamp's ComponentId and then in a group, the shape HardwareSetting takes.
                var groupToSet = new ParameterCollection(lamp.ComponentId)
                {
                    parameter
                };

                var paramGroup = new ParameterCollectionGroup
                {
                    groupToSet
                };

                var hardwareSetting = new HardwareSetting(paramGroup);
                hardwareSetting.Name = "SetLampIntensity";
                // Async sends and returns at once. Otherwise ApplyToServiceSync is called with 500
                // as its wait argument. No settled event is awaited here, unlike the changers.
                if (async)
                {
                    hardwareSetting.ApplyToService();
                }
                else
                {
                    hardwareSetting.ApplyToServiceSync(500);
                }
            }
        }

        #region TLLamp

        /// <summary>
        /// Changes and applies the lamp mode only when the actual mode differs. Without a Colibri
        /// device nothing happens. Sync mode passes 200 as the wait argument.
        /// </summary>
        private void SetColibriMode(ColibriMode mode, bool async = false)
        {
            if(Colibri != null)
            {
                if(Colibri.ActualLampMode != mode)
                {
                    Colibri.LampMode = mode;
                    if (async)
                    {
                        Colibri.Apply();
                    }
                    else
                    {
                        Colibri.ApplySync(200);
                    }
                }
            }
        }
        #endregion

        #region FluoLamps

        /// <summary>
        /// Sets every other LED to 0, switches the controller to LED mode and sets the TL lamp to 0
        /// before the chosen LED is set, so only one source remains lit. A null led leaves all LEDs
        /// and the TL lamp off. FlouLeds is assigned by InitializeLamps, so Initialize must run
        /// first.
        /// </summary>
        public void SetSingleLed(FluorescenceLED led, double intensity, bool async = false)
        {
            log.Info($"Set single Led {led} intensity : {intensity}");
            foreach (var f in FlouLeds)
            {
                if (f != led)
                {
                    SetLedIntensity(f, 0, async);
                }
            }
            SetColibriMode(ColibriMode.LED, async);
            SetLampIntensity(TlLamp, 0, async);

            if (led != null)
            {
                // This second mode switch is always synchronous, whatever async says.
                SetColibriMode(ColibriMode.LED);
                SetLedIntensity(led, intensity, async);
            }
        }

        public void SetLedIntensity([NotNull] FluorescenceLED led, double intensity, bool async = false)
        {
            log.Info($"Set Led intensity : {intensity}");
            if (led == null)
            {
                return;
            }
            // Resynchronizes and pauses briefly when target and actual differ by more than two
            // step widths.
            if (Math.Abs(led.ActualIntensity - led.Intensity) > 2 * led.Configuration.StepWidth)
            {
                led.Resynchronize();
                SlideScannerWizardHelper.Wait(10);
            }

            // Clamped like the lamp, but an out-of-range request is logged as an error.
            if (intensity > led.Configuration.MaxPosition)
            {
                log.Error($"Led position {intensity} is out of range");
                intensity = led.Configuration.MaxPosition;
            }
            if (intensity < led.Configuration.MinPosition)
            {
                log.Error($"Led position {intensity} is out of range");
                intensity = led.Configuration.MinPosition;
            }
            // Changes smaller than one step width are skipped. With step 1, actual 20 and a
            // request of 20.6, nothing is sent.
            if (Math.Abs(intensity - led.ActualIntensity) < led.Configuration.StepWidth)
            {
                return; // nothing todo
            }

            // assume that the LED is enabled at intensity > 0 and disabled otherwise.

            var intensityParam = new Parameter("Intensity", intensity) { IsActivated = true };
            // Sending IsEnabled with Intensity means a request of 0 also disables the LED, and any
            // positive value enables it.
            var isEnabledParam = new Parameter("IsEnabled", intensity > 0) { IsActivated = true };

            var ledParams = new ParameterCollection(led.ComponentId)
            {
                intensityParam, 
                isEnabledParam 
            };

            var paramGroup = new ParameterCollectionGroup
            {
                ledParams
            };

            var hardwareSetting = new HardwareSetting(paramGroup);
            hardwareSetting.Name = "SetLedIntensity";
            if (async)
            {
                 hardwareSetting.ApplyToService();
            }
            else
            {
                hardwareSetting.ApplyToServiceSync(250);
            }

            // Polls up to 10 times with a 50 wait each and stops once the read-back is within 1 of
            // the request. Afterwards i holds the number of failed polls. Success on the third
            // poll leaves i at 2, and no success leaves it at 10.
            if (!async)
            {
                // poll the actual value until it is stable
                int i = 0;
                for (; i < 10; i++)
                {
                    led.ResynchronizeActualParameters();
                    SlideScannerWizardHelper.Wait(50);
                    if (Math.Abs(led.ActualIntensity - intensity) < 1)
                    {
                        break;
                    }
                }
                // After 10 failed polls the whole set is repeated once, synchronously. setLedAgain
                // stops that nested call from retrying again, so at most two attempts are made.
                if (i == 10 && !setLedAgain)
                {
                    setLedAgain = true;
                    SetLedIntensity(led, intensity);
                    log.Error("Led did not report status change");
                    setLedAgain = false;
                }
                // Logged when more than four polls were needed, or when the read-back never
                // matched.
                if (i > 3)
                {
                    log.Info("Waiting for Led to report status change...");
                }

            }
            // Cleared on every exit, including async calls and the return from a nested retry, so
            // the next call may retry again.
            setLedAgain = false;
        }

        #endregion

        #endregion

        #region Others

        /// <summary>
        /// Walks objective positions 1 to count and takes the first whose magnification matches
        /// within float.Epsilon, which is in effect an exact match: 10 matches 10 but not 10.0001.
        /// It moves there without ring aperture contrast and returns the position. It returns -1
        /// when nothing matches or there is no objective changer.
        /// </summary>
        public int SetMagnificationAndContrast(double magnification, bool async = false)
        {
            log.Error($"Set magnification and contrast : {magnification}");
            // searching position for magnification in objectives
            if (ObjectiveChanger != null)
            {
                int count = ObjectiveChanger.Configuration.ChangerElements.Count;
                for (int i = 1; i <= count; i++)
                {
                    double mag = GetMagnification(i);

                    if (Math.Abs(mag - magnification) < float.Epsilon)
                    {
                        SetObjective(i, false, async);
                        return i;
                    }
                }
            }
            DispatcherHelper.DoEvents();

            return -1;
        }

        /// <summary>
        /// Each silent-mode flag copies its correction flag, so enabling parfocal correction also
        /// enables parfocal silent mode. The light and contrast modes are sent as their enum names.
        /// </summary>
        public void SetMicManagerModes(bool parfocal, bool parcentral, LightManagerModes lmMode, ContrastManagerModes cmMode)
        {
            log.DebugFormat("SetParfocalParcentralMode {0} {1} lm:{2} cm:{3}", parfocal, parcentral, lmMode, cmMode);
            var parfocal4micman = new Parameter("IsParfocalCorrection", parfocal);
            var silent4micman = new Parameter("IsParfocalCorrectionSilentMode", parfocal);
            var parcentral4micman = new Parameter("IsParcentralCorrection", parcentral);
            var silent4micparcentral = new Parameter("IsParcentralCorrectionSilentMode", parcentral);
            var lightmode = new Parameter("LightManagerMode", lmMode.ToString());
            var contrastmode = new Parameter("ContrastManagerMode", cmMode.ToString());

            var micmanmaster = new ParameterCollection(ComponentIds.MicroscopeManager) { parfocal4micman, silent4micman, parcentral4micman, silent4micparcentral, lightmode, contrastmode };

            // enable them all
            foreach (var p in micmanmaster)
            {
                p.IsActivated = true;
            }

            var masterGroup = new ParameterCollectionGroup { micmanmaster };
            var hardwareMicManager = new HardwareSetting(masterGroup)
            {
                Name = "SetMicManager"
            };

            // Sent without waiting for the hardware, and the setting object is disposed
            // immediately afterwards.
            hardwareMicManager.ApplyToService();
            hardwareMicManager.Dispose();
        }

        /// <summary>
        /// Writes the string unchanged, in the format GetParFocalParcentralValues reads back.
        /// Nothing is validated, and the call does not wait for the hardware.
        /// </summary>
        public void SetParFocalParcentralValues(string parfocalParcentralString)
        {
            log.DebugFormat("Writing calibration to mtb: {0}", parfocalParcentralString);

            var micman = new ParameterCollection(ComponentIds.MicroscopeManager);
            var parameter = new Parameter("ParfocalParcentralValues", parfocalParcentralString) { IsActivated = true };

            micman.Add(parameter);

            var group = new ParameterCollectionGroup { micman } ;
            var hardware = new HardwareSetting(group)
            {
                Name = "SetParfocParcent"
            };

            hardware.ApplyToService();
            hardware.Dispose();
        }

        /// <summary>
        /// Passes async through to SetExposure, so with the default false it waits for the preview
        /// camera like any synchronous exposure change.
        /// </summary>
        public void SetPreviewExposureAsync(double exposure, bool async = false)
        {
            log.Info($"Set previev exposure : {exposure}");
            SetExposure(PreviewCamera, exposure, async); // do not wait, because otherwise we will block the hardware controller and block the live image
        }

        internal void SetCondensorPosition(int pos, bool async = false)
        {
            // Acts only on Pollux systems that have a condenser. It follows the same resync,
            // settle-wait of 10 seconds and resync-afterwards sequence as SetApertureStop, but
            // compares integer contrast changer positions.
            if (Condenser != null && IsPollux)
            {
                log.Info($"Set condensor position : {pos}");
                // Synchronize manually because sibyl is not reliable in detecting the busy status in some cases
                if (Condenser.ContrastChangerPosition != Condenser.ContrastChangerActualPosition)
                {
                    Condenser.Resynchronize();
                }
                if (pos != Condenser.ContrastChangerActualPosition)
                {
                    Condenser.ContrastChangerActualPositionSettled += HardwareSettled;
                    Condenser.ContrastChangerPosition = pos;
                    Condenser.Apply();

                    if (!async)
                    {
                        SlideScannerWizardHelper.WaitOnFinished("condensor", 10);
                    }

                    if (Condenser != null)
                    {
                        Condenser.ContrastChangerActualPositionSettled -= HardwareSettled;
                        // Synchronize manually
                        if (Condenser.ContrastChangerPosition != Condenser.ContrastChangerActualPosition)
                        {
                            Condenser.Resynchronize();
                        }
                    }
                }
            }
            DispatcherHelper.DoEvents();
        }

        #endregion

        #region Camera functions

        public ImageDocument SnapPreview()
        {
            log.Info("Snap preview");
            return SlideScannerWizardHelper.AquireImage(PreviewCamera);
        }

        public ImageDocument SnapScan()
        {
            log.Info("Snap scan");
            return SlideScannerWizardHelper.AquireImage(ScanCamera);
        }

        public void SetCameraToFullFrame(Camera camera)
        {
            // Only cameras reporting an available frame are changed. The new frame starts at 0,0
            // with the full width and height of MaxFrameRect and is applied without waiting.
            if (camera.IsFrameAvailable)
            {
                log.Info("Set camera to full frame");
                var maxFrame = camera.MaxFrameRect;
                camera.FrameRectangle = new Rect(0, 0, maxFrame.Width, maxFrame.Height);
                camera.Apply();
            }
        }

        /// <summary>
        /// Returns false for a null camera. It also returns false when, after a synchronous apply
        /// with 5000 as wait argument, the read-back exposure differs by more than 0.5. A request
        /// of 20 read back as 20.4 passes, while 21 fails, and callers can retry on false. The
        /// async path and an unchanged value return true without any read-back.
        /// </summary>
        public bool SetExposure(Camera camera, double exposure, bool async = false)
        {
            if (camera == null)
            {
                return false;
            }

            // Exact comparison, so even a tiny difference triggers a write.
            if (camera.ExposureTime != exposure)
            {
                log.DebugFormat("Set {0} exposure to {1}", camera.Name, exposure);
                camera.ExposureTime = exposure;
                if (!async)
                {
                    // wait until the parameter got through
                    camera.ApplySync(5000);
                    
                    camera.ResynchronizeActualParameters();
                    var actualExposure = camera.ExposureTime;
                    if (Math.Abs(actualExposure - exposure) > 0.5)
                    {
                        log.ErrorFormat("{0} didn't report exposure time. Should be {1}, reports {2}. Try again", camera.Name, exposure, actualExposure);
                        return false; // try it again
                    }
                }
                else
                {
                    camera.Apply();
                }
            }
            else
            {
                log.DebugFormat("{0} already at exposure {1}", camera.Name, exposure);
            }
            DispatcherHelper.DoEvents();
            return true;
        }

        /// <summary>
        /// Shortcut for the scan camera. The success flag of the camera overload is dropped.
        /// </summary>
        public void SetExposure(double exposure, bool async = false)
        {
            log.Info(" Set exposure scancamera ");
            SetExposure(ScanCamera, exposure, async);
        }

        /// <summary>
        /// Writes the rate as a string into the camera's FrameRateTarget target parameter and
        /// applies it synchronously with 30 as wait argument. Cameras without that parameter are
        /// left unchanged. Called from StartLive and Initialize with 8.
        /// </summary>
        internal static void SetLiveFramerateLimit(Camera camera, int framesPerSecond)
        {
            log.Info($"Set live framerate  {camera.Name} : {framesPerSecond}");
            var paramToSet = camera.TargetParameterGroup.Find(camera.ComponentId, "FrameRateTarget");

            if (paramToSet != null)
            {
                paramToSet.Value = framesPerSecond.ToString();
                camera.ApplySync(30);
            }
        }

        /// <summary>
        /// Sends the numeric value of orientation, not its name, through an activated
        /// ImageOrientation parameter and waits synchronously with 250. It does nothing when the
        /// camera has no such parameter.
        /// </summary>
        static void SetCameraFrameOrientation(Camera camera, ImageOrientation orientation)
        {
            log.Info($"Set camera orientation {camera.Name} : {orientation.ToString()}");
            var paramToSet = camera.TargetParameterGroup.Find(camera.ComponentId, "ImageOrientation");

            if (paramToSet != null)
            {
                paramToSet.Value = ((int)orientation).ToString();
                paramToSet.IsActivated = true;
                var parameterCollection = new ParameterCollection(camera.ComponentId) { paramToSet };
                var parameterGroup = new ParameterCollectionGroup { parameterCollection };
                var hardwareSetting = new HardwareSetting(parameterGroup);
                hardwareSetting.Name = "SetCameraFrameOrientation";
                hardwareSetting.ApplyToServiceSync(250);
            }
        }

        /// <summary>
        /// Runs the camera's exposure-time function through ExecuteFunction with a timeout of 100,
        /// far longer than the default 15.
        /// </summary>
        internal void CalculateExposureTime(Camera camera)
        {
            log.Info($"Calculate exposuretime {camera?.Name}");
            if (camera != null)
            {
                var func = camera.CalculateExposureTimeFunction();
                ExecuteFunction("exposure time", func, false, 100);
            }
            else
            {
                DispatcherHelper.DoEvents();
            }
        }

        /// <summary>
        /// Writes a notice onto the live image, then runs the camera's shading-reference function
        /// with a timeout of 20.
        /// </summary>
        internal void CalculateShadingReference(Camera camera)
        {
            var msg = "Calculate Shading Reference";
            log.Info($"Calculate Shading Reference {camera?.Name}");
            if (camera != null)
            {
                SlideScannerWizardHelper.MessageToImage(camera.LiveImageDocument, msg, SlideScannerWizardHelper.MessageType.Info);
                var func = camera.DefineShadingReferenceFunction();
                ExecuteFunction("Shading Reference", func, false, 20);
            }
            else
            {
                DispatcherHelper.DoEvents();
            }
        }

        /// <summary>
        /// Only ShadingReference calibrations are registered with the calibration manager, with
        /// true as the second argument. Any other calibration type is ignored.
        /// </summary>
        internal static void AddCalibrationData(CalibrationBase calibration)
        {
            var shading = calibration as ShadingReference;
            if (shading != null)
            {
                Zenlelio.Micro.Devices.CalibrationManager.Instance.AddCalibration(calibration, true);
            }
        }

        /// <summary>
        /// Runs automatic white balance only on cameras that support it, with the default timeout.
        /// Otherwise it only pumps the dispatcher.
        /// </summary>
        internal void CalcWhiteBalance(Camera camera)
        {
            var msg = "Calculate Whitebalance";
            SlideScannerWizardHelper.MessageToImage(camera?.LiveImageDocument, msg, SlideScannerWizardHelper.MessageType.Info);
            log.Info($"Calculate Whitebalance  {camera?.Name}");
            if ((camera != null) && camera.IsWhiteBalanceAvailable)
            {
                var func = camera.SetWhiteBalanceAutomaticFunction();
                ExecuteFunction("white balance", func);
            }
            else
            {
                DispatcherHelper.DoEvents();
            }
        }

        /// <summary>
        /// Resets white balance directly on the camera, without a function object or a completion
        /// wait.
        /// </summary>
        internal void ResetWhiteBalance(Camera camera)
        {
            var msg = "Reset Whitebalance";
            SlideScannerWizardHelper.MessageToImage(camera?.LiveImageDocument, msg, SlideScannerWizardHelper.MessageType.Info);
            log.Info($"Reset Whitebalance {camera?.Name}");
            if ((camera != null) && camera.IsWhiteBalanceAvailable)
            {
                camera.ResetWhiteBalance();
            }
            else
            {
                DispatcherHelper.DoEvents();
            }
        }

        /// <summary>
        /// Does the same as CalcWhiteBalance for PreviewCamera, except that the notice is drawn
        /// only after the function has finished.
        /// </summary>
        internal void CalcWhiteBalancePreview()
        {
            log.Info("Calculate Whitebalance Preview ");
            if ((PreviewCamera != null) && PreviewCamera.IsWhiteBalanceAvailable)
            {
                var func = PreviewCamera.SetWhiteBalanceAutomaticFunction();
                ExecuteFunction("white balance", func);
                var msg = "Calculate Whitebalance";
                SlideScannerWizardHelper.MessageToImage(PreviewCamera.LiveImageDocument, msg, SlideScannerWizardHelper.MessageType.Info);
            }
            else
            {
                DispatcherHelper.DoEvents();
            }
        }

        internal void ExecuteShadingReference()
        {
        }

        /// <summary>
        /// Executes the function and waits for completion
        /// </summary>
        /// <param name="func">The function to execute</param>
        /// <param name="async">If true, don't wait for finish</param>
        internal void ExecuteFunction(string name, FunctionBase func, bool async = false, int timeout = 15)
        {
            // When the wizard's cancel flag is set, the function is never started and the caller
            // gets a silent no-op.
            if (SlideScannerWizardHelper.Cancel)
            {
                return;
            }
            if (!async)
            {
                // Removing before adding keeps exactly one subscription, even when the same
                // function object is executed again.
                func.Completed -= function_Completed;
                func.Completed += function_Completed;
            }
            // Started asynchronously in both modes. Sync mode then blocks in
            // WaitOnFunctionFinished until function_Completed signals or the timeout expires, and
            // detaches the handler afterwards.
            func.ExecuteAsync();
            if (!async)
            {
                SlideScannerWizardHelper.WaitOnFunctionFinished(name, func, timeout);
                func.Completed -= function_Completed;
            }
            DispatcherHelper.DoEvents();
        }

        /// <summary>
        /// Restores the Adjust values by index in the order SetCamerasAutoAdjust saved them. The
        /// camera list must therefore have the same count and order between the two calls.
        /// </summary>
        internal void ResetCamerasAutoAdjust()
        {
            var cameras = AvailableCameras;
            if (oldAutoExposureAdjusts == null || oldAutoExposureAdjusts.Count != cameras.Count)
            {
                return;
            }
            for (var i = 0; i < cameras.Count; i++)
            {
                cameras[i].Adjust = oldAutoExposureAdjusts[i];
            }
        }

        /// <summary>
        /// Saves each camera's Adjust, then sets every camera to percent, for example 50 for all.
        /// The saved list replaces any previously saved one.
        /// </summary>
        internal void SetCamerasAutoAdjust(double percent)
        {
            var oldAdjusts = new List<double>();
            foreach (var cam in AvailableCameras)
            {
                oldAdjusts.Add(cam.Adjust);
                cam.Adjust = percent;
            }
            if (oldAutoExposureAdjusts != null)
            {
                oldAutoExposureAdjusts = oldAdjusts;
            }

        }

        /// <summary>
        /// Records the camera even when it is null or already live, so IsLiveActive follows the
        /// latest call. A camera that is not yet live gets an 8 frames-per-second limit before live
        /// starts.
        /// </summary>
        internal void StartLive([NotNull] Camera camera)
        {
            liveCamera = camera;
            if (camera != null && !camera.IsLiveRunning)
            {
                SetLiveFramerateLimit(camera, 8);
                camera.StartLive();
            }
        }

        /// <summary>
        /// Stops the recorded camera if it is live and forgets it. reportError only adds warnings
        /// when there is nothing to stop.
        /// </summary>
        internal void StopLive(bool reportError = false)
        {
            if (liveCamera != null)
            {
                if (liveCamera.IsLiveRunning)
                {
                    liveCamera.StopLive();
                }
                else if (reportError)
                {
                    log.WarnFormat("Camera {0} not live", liveCamera.Name);
                }
                liveCamera = null;
            }
            else
            {
                if (reportError)
                {
                    log.Warn("No live camera active");
                }
            }
        }


        #endregion

        #region moving

        public double GetFocusPosition()
        {
            // Returns the read-back position after a refresh, or -1 when no focus drive exists.
            if (Focus != null)
            {
                Focus.ResynchronizeActualParameters();
                SlideScannerWizardHelper.Wait(10); // value sometimes zero without delay.
                var tmp = Focus.ActualPosition;
                return (tmp);
            }
            return -1;
        }

        public Vector GetXYPosition()
        {
            // Reads both axes after a single refresh and a 10 wait. The result (-1, -1) stands for
            // "no stage".
            if (Stage != null)
            {
                Stage.ResynchronizeActualParameters();
                SlideScannerWizardHelper.Wait(10);
                var x = Stage.ActualPositionX;
                var y = Stage.ActualPositionY;
                return (new Vector(x, y));
            }
            return new Vector(-1, -1);
        }

        public void MoveAbs(Vector pos, bool async = false)
        {
            if (Stage != null)
            {
                SlideScannerWizardHelper.MoveAbs(Stage, pos.X, pos.Y, async);
            }
        }

        public void MoveAbs(double xPos, double yPos, bool async = false)
        {
            log.Info($" Move stage to  x:{xPos} y :{yPos} ");
            if (Stage != null)
            {
                SlideScannerWizardHelper.MoveAbs(Stage, xPos, yPos, async);
            }
        }

        /// <summary>
        /// Builds the target from the stage's target positions after resynchronizing, not from its
        /// actual ones. Target x 1000 plus 250 gives 1250. When both distances are zero, nothing
        /// moves.
        /// </summary>
        public void MoveRel(double xDistance, double yDistance)
        {
            log.Info($" Move stage relativ delta x:{xDistance}delta y :{yDistance} ");
            if (Stage != null)
            {
                Stage.Resynchronize();
                Stage.ResynchronizeActualParameters();
                SlideScannerWizardHelper.Wait(0);

                if (Math.Abs(xDistance) > double.Epsilon || Math.Abs(yDistance) > double.Epsilon)
                {
                    var posx = Stage.PositionX;
                    var posy = Stage.PositionY;

                    var newPosX = posx + xDistance;
                    var newPosY = posy + yDistance;

                    MoveAbs(newPosX, newPosY);
                }
                else
                {
                    DispatcherHelper.DoEvents();
                }
            }
        }

        public void SetFocus(double pos, bool async = false)
        {
            // Clamps pos to the focus range and moves only when it differs from the actual
            // position by more than float.Epsilon. Unless async, it waits up to 15 seconds for
            // settling. The actual value is refreshed in every case, so later reads see the new
            // position.
            log.Info($" Set focus z:{pos}");
            if (Focus != null)
            {
                if (pos > Focus.Configuration.MaxPosition)
                {
                    log.Error($"Focus position {pos} is out of range");
                    pos = Focus.Configuration.MaxPosition;
                }
                if (pos < Focus.Configuration.MinPosition)
                {
                    log.Error($"Focus position {pos} is out of range");
                    pos = Focus.Configuration.MinPosition;
                }
                if (Math.Abs(Focus.ActualPosition - pos) > float.Epsilon)
                {
                    Focus.ActualPositionSettled += HardwareSettled;
                    Focus.Position = pos;
                    Focus.Apply();
                    if (!async)
                    {
                        SlideScannerWizardHelper.WaitOnFinished("focus", 15); //intendet longer than 5 secs
                    }

                    if (Focus != null)
                    {
                        Focus.ActualPositionSettled -= HardwareSettled;
                    }
                }
                Focus.ResynchronizeActualParameters();
            }
            SlideScannerWizardHelper.Wait(0);
        }

        /// <summary>
        /// Adds distance to the resynchronized target position and hands the sum to SetFocus, which
        /// clamps it. Target 1200 plus -50 sends 1150. Unlike SetFocus, this method needs Focus to
        /// exist.
        /// </summary>
        public void SetFocusRel(double distance)
        {
            log.Info($" Set focus relativ delta z:{distance}");
            Focus.Resynchronize();
            if (Math.Abs(distance) > double.Epsilon)
            {
                var pos = Focus.Position + distance;
                SetFocus(pos);
            }
        }


        internal void MoveToPreviewPosition(Tuple<int, int> pos, bool async = false)
        {
            // Pollux only, and a null pos does nothing. Reflected preview light is switched off
            // and transmitted preview light set to 100, clamped by SetLampIntensity, both
            // synchronously. Only then does the slide loader move pos into the default preview
            // stage.
            if (!IsPollux)
            {
                return;
            }
            if (pos != null)
            {
                log.Info($"Move to preview position : {pos}");
                SetLampIntensity(PreviewLampRl, 0);
                SetLampIntensity(PreviewLampTl, 100);
                SlideScannerWizardHelper.MoveSlideLoader(SlideScanner, pos, previewPosition: true, async: async);
            }
        }

        internal void MoveToScanPosition(Tuple<int, int> pos, bool keepLight = false, bool async = false)
        {
            // Pollux only, and a null pos does nothing. Both preview lamps go off before the move
            // unless keepLight is set. The slide loader then moves pos without the default preview
            // stage.
            if (!IsPollux)
            { return; }

            if (pos != null)
            {
                log.Info($"Move to scan position : {pos}");
                if (!keepLight)
                {
                    SetLampIntensity(PreviewLampRl, 0);
                    SetLampIntensity(PreviewLampTl, 0);
                }
                SlideScannerWizardHelper.MoveSlideLoader(SlideScanner, pos, previewPosition: false, async: async);
            }
        }
        #endregion

        #region autofocus

        /// <summary>
        /// Starts live on camera and configures a SoftwareAutofocus with an intensity sharpness
        /// measure, then blocks until autoFocus_Completed signals or the wait expires. Returns
        /// false when the cancel flag is set, on timeout, or when no focus was found. A not-found
        /// that was not cancelled is also reported in the event log and on the live image. message
        /// needs a {0} slot for the magnification.
        /// </summary>
        internal bool RunAutofocus(Camera camera, string message, PredefinedStepsizes step, SearchingMode mode, SearchRangeType range, SearchStrategy strategy, double peakHeight = 1.005)
        {
            log.Info($"Run autofocus : {camera}");
            if (SlideScannerWizardHelper.Cancel)
            {
                return false;
            }
            StartLive(camera);

            var obj = ObjectiveChanger.CurrentChangerItem as ObjectiveConfiguration;
            SlideScannerWizardHelper.MessageToImage(camera.LiveImageDocument, string.Format(message, obj.Magnification), SlideScannerWizardHelper.MessageType.Info);

            var na = obj.NumericalAperture;

            var mySoftwareAutofocus = new SoftwareAutofocus();
            mySoftwareAutofocus.ResetParameters();
            var metricSet = new AutofocusSharpnessMeasureSet();
            metricSet.SharpnessMeasureList.Add(new SharpnessMeasure { ScoreType = ScoreType.Mean, Parameters = { 1.0 } });
            mySoftwareAutofocus.AutofocusParameters.SharpnessMeasureSet = metricSet;
            mySoftwareAutofocus.AutofocusParameters.ActiveCamera = camera.ComponentId;

            // Depth of focus is 0.78 / NA². NA 0.5 gives 0.78 / 0.25 = 3.12.
            var depthOfField = 0.78 / (na * na);
            mySoftwareAutofocus.AutofocusParameters.PredefinedStepsize = step;
            mySoftwareAutofocus.AutofocusParameters.DepthOfFocus = depthOfField;
            mySoftwareAutofocus.AutofocusParameters.SearchingMode = mode;
            mySoftwareAutofocus.AutofocusParameters.SearchStrategy = strategy;

            mySoftwareAutofocus.AutofocusParameters.IsAutomaticRange = false;
            mySoftwareAutofocus.AutofocusParameters.InitialDirection = 1;
            mySoftwareAutofocus.AutofocusParameters.IsDebugModeEnabled = false;
            // On Pollux, RelativeToSafety uses fixed limits of 5000 (upper) and 3000 (lower), and
            // any other range type uses a relative range of 1000. Other systems ignore range and
            // search a relative 6000 around the actual position, with limits of +3000 and -3000.
            if (IsPollux)
            {
                mySoftwareAutofocus.AutofocusParameters.SearchRangeType = range;
                if (range == SearchRangeType.RelativeToSafety)
                {
                    mySoftwareAutofocus.AutofocusParameters.UpperLimit = 5000;
                    mySoftwareAutofocus.AutofocusParameters.LowerLimit = 3000;
                }
                else
                {
                    mySoftwareAutofocus.AutofocusParameters.RelativeSearchRange = 1000;
                }
            }
            else
            {
                mySoftwareAutofocus.AutofocusParameters.SearchRangeType = SearchRangeType.RelativeToActual;
                mySoftwareAutofocus.AutofocusParameters.RelativeSearchRange = 6000;
                mySoftwareAutofocus.AutofocusParameters.UpperLimit = 3000;
                mySoftwareAutofocus.AutofocusParameters.LowerLimit = -3000;
            }

            // Below 1.0 the autofocus keeps its default maximizer settings. From 1.0 up, an XML
            // entry sets the minimum relative peak height, a noise ratio of 1.5 and a background
            // ratio of 1.06. Numbers use the invariant culture, so a decimal comma can never reach
            // the XML.
            if (peakHeight >= 1.0)
            {
                var snr = strategy == SearchStrategy.ExhaustiveSearch ? 1.5 : 1.5;
                var contrxt = XStorage.Parse($@"<ConfigurationSetEntry Key=""InternalMaximizerParameters"">
      <Value>
        <InternalMaximizerParametersSet>
          <MaximizerParameters SearchStrategy=""{strategy.ToString()}"">
            <MinimumRelativePeakHeight>{peakHeight.ToString(CultureInfo.InvariantCulture)}</MinimumRelativePeakHeight>
            <MinimumSignalToNoiseRatio>{snr.ToString(CultureInfo.InvariantCulture)}</MinimumSignalToNoiseRatio>
             <MinimumSignalToBackgroundRatio>1.06</MinimumSignalToBackgroundRatio>
          </MaximizerParameters>
        </InternalMaximizerParametersSet>
      </Value>
    </ConfigurationSetEntry>");
                mySoftwareAutofocus.AutofocusParameters.InternalMaximizerParameters = contrxt.LoadElementData<ConfigurationSetEntry>();
            }

            // The handler is attached before StartAutofocus, so the completion signal cannot be
            // missed. Exhaustive search gets 60 seconds and every other strategy 40.
            mySoftwareAutofocus.Completed += autoFocus_Completed;
            mySoftwareAutofocus.StartAutofocus();

            var waitSeconds = strategy == SearchStrategy.ExhaustiveSearch ? 60 : 40;
            var ok = SlideScannerWizardHelper.WaitOnFinished("auto focus", waitSeconds);

            mySoftwareAutofocus.Completed -= autoFocus_Completed;

            SlideScannerWizardHelper.RemoveAllAnnotations(camera.LiveImageDocument);

            if (!ok)
            {
                log.Error("Autofocus encountered a timeout.");
                return false;
            }
            // Only a stored result whose FocusFound is false leads to false here. A cancelled run
            // returns false without reporting an error.
            if (autofocusFinished != null && !autofocusFinished.FocusFound)
            {
                if (!autofocusFinished.IsCanceled)
                {
                    var userError = new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("Autofocus_Error_Title", "Autofocus Error"), autofocusFinished.Error);
                    LocalEventLog.Instance.Add(userError);
                    SlideScannerWizardHelper.MessageToImage(camera.LiveImageDocument, Localizer.Instance.GetString("Autofocus_Error_Title", "Autofocus Error"), SlideScannerWizardHelper.MessageType.TestNotOk);
                }
                return false;
            }
            // Refreshes the actual focus value and pauses briefly, so later position reads see
            // where autofocus left the drive.
            Focus.ResynchronizeActualParameters();
            SlideScannerWizardHelper.Wait(100);
            return true;
        }

        /// <summary>
        /// Optionally tries fine first. If that is skipped or fails, it runs draft and then fine.
        /// It returns only the last fine result, and the draft outcome itself is ignored.
        /// </summary>
        internal bool RunAutofocusSafe(bool tryFineFirst = false)
        {
            var retVal = false;
            if (tryFineFirst)
            {
                retVal = RunAutofocusFine();
            }

            if (!retVal)
            {
                RunAutofocusDraft();
                retVal = RunAutofocusFine();
            }
            return retVal;
        }

        /// <summary>
        /// Scan-camera variant of RunAutofocus. It uses edge sharpness, a search range derived from
        /// the objective's working distance, and a depth of focus scaled by factor. The return
        /// rules are the same, with an 80 second wait.
        /// </summary>
        internal bool RunAutofocusMSC(string message, PredefinedStepsizes step, SearchRangeType range, SearchingMode mode, SearchStrategy strategy, double peakHeight, double signalToNoise, double factor, double frame)
        {
            log.Info($"Run autofocus ");
            if (SlideScannerWizardHelper.Cancel)
            {
                return false;
            }
            // The actual z is captured before anything moves. It is used only for RelativeToActual
            // limits.
            var zPosition = Focus.ActualPosition;

            if (!ScanCamera.IsLiveRunning)
            {
                StartLive(ScanCamera);
            }

            var obj = ObjectiveChanger.CurrentChangerItem as ObjectiveConfiguration;
            // Ninety per cent of the working distance. The search then spans 0.8 of that, so a
            // working distance of 2 gives 1.8 and a range of 1.44.
            var safeDistance = obj.WorkingDistance * 0.9;
            SlideScannerWizardHelper.MessageToImage(ScanCamera.LiveImageDocument, string.Format(message, obj.Magnification), SlideScannerWizardHelper.MessageType.Info);

            var na = obj.NumericalAperture;

            var mySoftwareAutofocus = new SoftwareAutofocus();
            mySoftwareAutofocus.ResetParameters();

            // Any frame other than exactly 1 becomes 0.5, giving a centred square with a side of
            // half the image height, in normalized coordinates. For 1500 x 1000, he and we are
            // 500, top 250 and left 500, so the region is (0.333, 0.25, 0.333, 0.5). A dotted
            // yellow rectangle marks it until RemoveAllAnnotations clears it.
            if (1 != frame) // no full frame, but we have extremly tilted slides for x50 ojective and need the slide to get in focus draw new region to looks for in focus
            {
                frame = 0.50; //AF is really bad on slides if we donot use the center of the image.
                var imageRect = ScanCamera.ImageRectangle;
                var h = imageRect.Size.Height;
                var w = ScanCamera.ImageRectangle.Size.Width;
                var he = frame * h;
                var we = he;
                var top = (h - he) / 2;
                var left = (w - we) / 2;
                var autofocusROI = new Rect(left / w, top / h, we / w, he / h);
                mySoftwareAutofocus.AutofocusParameters.AutofocusRegion = autofocusROI;
                mySoftwareAutofocus.AutofocusParameters.UseAcquisitionROI = false;
                SlideScannerWizardHelper.DrawRect(ScanCamera.LiveImageDocument, "Frame", left, top, we, he, "", Brushes.Yellow, LineDrawStyle.Dot, 5);
            }

            var metricSet = new AutofocusSharpnessMeasureSet();
            metricSet.SharpnessMeasureList.Add(new SharpnessMeasure { ScoreType = ScoreType.SimpleEdgeMeasure });
            mySoftwareAutofocus.AutofocusParameters.SharpnessMeasureSet = metricSet;
            mySoftwareAutofocus.AutofocusParameters.ActiveCamera = ScanCamera.ComponentId;

            // With factor 2 and NA 0.8, the depth of focus is 2 × 0.78 / 0.64 = 2.4375.
            var depthOfField = factor * (0.78 / (na * na));
            mySoftwareAutofocus.AutofocusParameters.DepthOfFocus = depthOfField;
            mySoftwareAutofocus.AutofocusParameters.PredefinedStepsize = step;

            mySoftwareAutofocus.AutofocusParameters.SearchRangeType = range;
            mySoftwareAutofocus.AutofocusParameters.SearchingMode = mode;
            mySoftwareAutofocus.AutofocusParameters.SearchStrategy = strategy;

            mySoftwareAutofocus.AutofocusParameters.IsAutomaticRange = false;
            mySoftwareAutofocus.AutofocusParameters.InitialDirection = 1;
            mySoftwareAutofocus.AutofocusParameters.IsDebugModeEnabled = false;

            mySoftwareAutofocus.AutofocusParameters.SearchRangeType = range;
            // RelativeToActual gets absolute limits around the captured z: z 1000 with working
            // distance 2 gives 998.56 to 1001.44. Every other range type, including the
            // RelativeToSafety that all presets here pass, sets only RelativeSearchRange.
            if (range == SearchRangeType.RelativeToActual)
            {
                mySoftwareAutofocus.AutofocusParameters.UpperLimit = zPosition + 0.8 * safeDistance;
                mySoftwareAutofocus.AutofocusParameters.LowerLimit = zPosition - 0.8 * safeDistance;
            }
            else
            {
                mySoftwareAutofocus.AutofocusParameters.RelativeSearchRange = 0.8 * safeDistance;
            }
            // The same maximizer override as in RunAutofocus, but with the caller's
            // signal-to-noise value. A peakHeight below 1.0 keeps the defaults.
            if (peakHeight >= 1.0)
            {
                var contrxt = XStorage.Parse($@"<ConfigurationSetEntry Key=""InternalMaximizerParameters"">
      <Value>
        <InternalMaximizerParametersSet>
          <MaximizerParameters SearchStrategy=""{strategy.ToString()}"">
            <MinimumRelativePeakHeight>{peakHeight.ToString(CultureInfo.InvariantCulture)}</MinimumRelativePeakHeight>
            <MinimumSignalToNoiseRatio>{signalToNoise.ToString(CultureInfo.InvariantCulture)}</MinimumSignalToNoiseRatio>
             <MinimumSignalToBackgroundRatio>1.06</MinimumSignalToBackgroundRatio>
          </MaximizerParameters>
        </InternalMaximizerParametersSet>
      </Value>
    </ConfigurationSetEntry>");
                mySoftwareAutofocus.AutofocusParameters.InternalMaximizerParameters = contrxt.LoadElementData<ConfigurationSetEntry>();
            }

            mySoftwareAutofocus.Completed += autoFocus_Completed;
            mySoftwareAutofocus.StartAutofocus();
            var waitSeconds = 80;
            var ok = SlideScannerWizardHelper.WaitOnFinished("auto focus", waitSeconds);

            mySoftwareAutofocus.Completed -= autoFocus_Completed;

            SlideScannerWizardHelper.RemoveAllAnnotations(ScanCamera.LiveImageDocument);

            if (!ok)
            {
                log.Error("Autofocus encountered a timeout.");
                return false;
            }

            if (autofocusFinished != null && !autofocusFinished.FocusFound)
            {
                if (!autofocusFinished.IsCanceled)
                {
                    var userError = new UserInformation(UserInformationType.Error, Localizer.Instance.GetString("Autofocus_Error_Title", "Autofocus Error"), autofocusFinished.Error);
                    LocalEventLog.Instance.Add(userError);
                    SlideScannerWizardHelper.MessageToImage(ScanCamera.LiveImageDocument, Localizer.Instance.GetString("Autofocus_Error_Title", "Autofocus Error"), SlideScannerWizardHelper.MessageType.TestNotOk);
                }
                return false;
            }
            Focus.ResynchronizeActualParameters();
            SlideScannerWizardHelper.Wait(100);
            return true;
        }

        /// <summary>
        /// Uses the fine step, first maximum, accurate search, noise ratio 1.5, depth factor 2 and
        /// the full frame. peakHeight defaults to 1.01.
        /// </summary>
        internal bool RunAutofocusFine(double peakHeight = 1.01)
        {
            return RunAutofocusMSC("Fine Autofocus: {0}x", PredefinedStepsizes.Fine, //step
                 SearchRangeType.RelativeToSafety, SearchingMode.FirstMaximum, SearchStrategy.AccurateSearch,
                peakHeight, 1.5, 2, 1); // factor 2 statt 1
        }

        /// <summary>
        /// Coarser and wider than fine: draft step, absolute maximum found by exhaustive search,
        /// peak threshold 1.1 and depth factor 4.
        /// </summary>
        internal bool RunAutofocusDraft()
        {
            return RunAutofocusMSC("Draft Autofocus: {0}x", PredefinedStepsizes.Draft, //step
                SearchRangeType.RelativeToSafety, SearchingMode.AbsoluteMaximum, SearchStrategy.ExhaustiveSearch,
                1.1, 1.5, 4, 1); // factor 4 statt 3
        }


        /// <summary>
        /// Identical to RunAutofocusDraft except that it uses accurate instead of exhaustive
        /// search.
        /// </summary>
        internal bool RunAutofocusDraftMSC()
        {
            return RunAutofocusMSC("Running draft Autofocus: {0}x", PredefinedStepsizes.Draft, //step
                SearchRangeType.RelativeToSafety, SearchingMode.AbsoluteMaximum, SearchStrategy.AccurateSearch,
                1.1, 1.5, 4, 1); // factor 4 statt 3
        }

        /// <summary>
        /// Draft step, absolute maximum, accurate search, a lower peak threshold of 1.05 and depth
        /// factor 3.
        /// </summary>
        internal bool RunAutofocusDraftCircle()
        {
            return RunAutofocusMSC("Running draft  Autofocus: {0}x", PredefinedStepsizes.Draft, //step
                SearchRangeType.RelativeToSafety, SearchingMode.AbsoluteMaximum, SearchStrategy.AccurateSearch,
                1.05, 1.5, 3, 1);
        }

        /// <summary>
        /// Draft step with first maximum, the highest peak threshold of 1.15 and the largest depth
        /// factor, 5.
        /// </summary>
        internal bool RunAutofocusScaleMSC()
        {
            return RunAutofocusMSC("Running fine Autofocus: {0}x", PredefinedStepsizes.Draft, //step
                SearchRangeType.RelativeToSafety, SearchingMode.FirstMaximum, SearchStrategy.AccurateSearch,
                1.15, 1.5, 5, 1);
        }

        /// <summary>
        /// Pollux passes 0.3, but RunAutofocusMSC turns any value other than 1 into a centred 0.5
        /// region. Other systems use the full frame. It uses the NearestCoarse step, peak 1.005 and
        /// factor 2.
        /// </summary>
        internal bool RunAutofocusFineMSCFrame()
        {
            var frame = 1.0;
            if (IsPollux) // use only center of the slides, because the edges are tilted and out of focus
            {
                frame = 0.3;
            }
            var ret = RunAutofocusMSC("Running fine Autofocus: {0}x", PredefinedStepsizes.NearestCoarse, //step
                    SearchRangeType.RelativeToSafety, SearchingMode.FirstMaximum, SearchStrategy.AccurateSearch,
                   1.005, 1.5, 2, frame); // factor 2 statt 1
            return ret;
        }
        /// <summary>
        /// Like RunAutofocusFineMSCFrame on the full frame, with the lowest peak threshold of all
        /// presets, 1.001.
        /// </summary>
        internal bool RunAutofocusFineMSC()
        {
            return RunAutofocusMSC("Running Fine Autofocus: {0}x", PredefinedStepsizes.NearestCoarse, //step
                    SearchRangeType.RelativeToSafety, SearchingMode.FirstMaximum, SearchStrategy.AccurateSearch,
                    1.001, 1.5, 2, 1); // factor 2 statt 1
        }

        /// <summary>
        /// Exhaustive search for the absolute maximum on the draft step, with peak 1.005 and depth
        /// factor 1.5.
        /// </summary>
        internal bool RunAutofocusHCTMSCExtrem()
        {
            return RunAutofocusMSC("Running Exhaustive Autofocus: {0}x", PredefinedStepsizes.Draft, //step
                    SearchRangeType.RelativeToSafety, SearchingMode.AbsoluteMaximum, SearchStrategy.ExhaustiveSearch,
                    1.005, 1.5, 1.5, 1);
        }

        /// <summary>
        /// Identical to RunAutofocusHCTMSCExtrem except that it uses accurate instead of exhaustive
        /// search.
        /// </summary>
        internal bool RunAutofocusHCTMSC()
        {
            return RunAutofocusMSC("Running draft Autofocus: {0}x", PredefinedStepsizes.Draft, //step
                    SearchRangeType.RelativeToSafety, SearchingMode.AbsoluteMaximum, SearchStrategy.AccurateSearch,
                    1.005, 1.5, 1.5, 1);
        }

        /// <summary>
        /// Fine step, first maximum, a noise threshold of 1 and an unscaled depth of focus (factor
        /// 1).
        /// </summary>
        internal bool RunAutofocusFineHCTMSC()
        {
            return RunAutofocusMSC("Running fine Autofocus: {0}x", PredefinedStepsizes.Fine, //step
                    SearchRangeType.RelativeToSafety, SearchingMode.FirstMaximum, SearchStrategy.AccurateSearch,
                    1.005, 1, 1, 1);
        }

        #endregion

        #region progressreport

        /// <summary>
        /// Starts from 1000 and keeps the smallest positive magnification, so objectives of 5, 10
        /// and 20 give 5. The starting 1000 comes back when no element has a positive
        /// magnification.
        /// </summary>
        public double GetLowestMagnification()
        {
            var count = ObjectiveChanger.Configuration.ChangerElements.Count;
            double retVal = 1000;
            for (var i = 0; i < count; i++)
            {
                var obj = ObjectiveChanger.Configuration.ChangerElements[i] as ObjectiveConfiguration;
                if (obj.Magnification > 0 && obj.Magnification < retVal)
                {
                    retVal = obj.Magnification;
                }
            }
            log.Info($"Get lowest magnifiucation : {retVal}");
            return retVal;
        }

        /// <summary>
        /// Same position rule as GetOpticName: zero or less means the current objective, and
        /// position n reads element n-1.
        /// </summary>
        public double GetMagnification(int pos = 0)
        {
            if (pos <= 0)
            {
                pos = ObjectiveChanger.Position;
            }
            var obj = ObjectiveChanger.Configuration.ChangerElements[pos - 1] as ObjectiveConfiguration;
            log.Info($"Get magnifiucation : {obj.Magnification}");
            return obj.Magnification;
        }

        /// <summary>
        /// For each changer, moves to the first position from 1 to MaxPosition that has no
        /// configured element or an element of type NoElement. With elements at 1 and 2 and nothing
        /// at 3, it picks 3. A changer with every position occupied is left where it is.
        /// </summary>
        public void SetReflectorToTranmittedLight(bool async = false)
        {
            log.Info(" Set reflector to  transmitted light ");
            var changersSet = 0;
            foreach (var changer in ReflectorChangers)
            {
                for (var position = 1; position <= changer.Configuration.MaxPosition; position++)
                {
                    var reflEl = changer.Configuration.ChangerElements.FirstOrDefault(e => e.Position == position);
                    if (reflEl == null || reflEl.Type == ChangerElementType.NoElement) //There might be some gaps in the enumeration that are not reported in the configuration
                    {
                        this.SetChanger(changer.Name, changer, position, async);
                        changersSet++;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by objectives, filters and reflectors. It resynchronizes when target and actual
        /// differ, then clamps: with a maximum of 6, a request of 8 gives 6. It moves only when the
        /// clamped position differs from the actual one and waits up to 15 seconds unless async,
        /// then detaches and resynchronizes again. A null changer only pumps the dispatcher.
        /// </summary>
        public void SetChanger(string name, Changer changer, int position, bool async = false)
        {
            if (changer != null)
            {
                log.Info($"Set {name} position {position} ");
                if (changer.ActualPosition != changer.Position)
                {
                    changer.Resynchronize();
                }
                if (position > changer.Configuration.MaxPosition)
                {
                    log.Info($"{name} position {position} is out of range");
                    position = changer.Configuration.MaxPosition;
                }
                if (position < changer.Configuration.MinPosition)
                {
                    log.Info($"{name} position {position} is out of range");
                    position = changer.Configuration.MinPosition;
                }
                if (position != changer.ActualPosition)
                {
                    changer.ActualPositionSettled += HardwareSettled;
                    changer.Position = position;
                    changer.Apply();
                    if (!async)
                    {
                        SlideScannerWizardHelper.WaitOnFinished(name, 15);
                    }

                    if (changer != null)
                    {
                        changer.ActualPositionSettled -= HardwareSettled;
                        // Synchronize manually
                        if (changer.ActualPosition != changer.Position)
                        {
                            changer.Resynchronize();
                        }
                    }
                }
            }
            DispatcherHelper.DoEvents();
        }

        /// <summary>
        /// Always synchronous. A missing Filter1 only pumps the dispatcher.
        /// </summary>
        public void SetFilter1Position(int pos)
        {
            log.Info($"Set Filter 1  position : {pos} ");
            this.SetChanger("filter1", Filter1, pos);
        }

        public void SetFilter2Position(int pos)
        {
            log.Info($"Set Filter 2  position : {pos} ");
            this.SetChanger("filter2", Filter2, pos);
        }

        /// <summary>
        /// Moves the nosepiece only. CurrentObjective and the condenser are left unchanged.
        /// </summary>
        public void SetObjectiveWithoutCondensor(int position, bool async = false)
        {
            log.Info($"Set objectiv position : {position} ");
            this.SetChanger("objective", ObjectiveChanger, position, async);
        }
        /// <summary>
        /// After the move, CurrentObjective is looked up by Position, so a position with no
        /// configured element throws. The condenser position comes from the helper for that
        /// magnification and useRingApertureContrast. It takes effect only on Pollux, through
        /// SetCondensorPosition.
        /// </summary>
        public void SetObjective(int position, bool useRingApertureContrast = false, bool async = false)
        {
            log.Info($"Set objectiv position : {position} ");
            SetChanger("objective", ObjectiveChanger, position, async);
            CurrentObjective = ObjectiveChanger.Configuration.ChangerElements.First<ChangerElementConfiguration>(e => e.Position == position) as ObjectiveConfiguration;
            if (condensorApertureHelper != null)
            {
                int condensorPos = condensorApertureHelper.GetNeededCondensorPosition4Aperture(CurrentObjective.Magnification, useRingApertureContrast);
                SetCondensorPosition(condensorPos, async);
            }
        }

        /// <summary>
        /// Same sequence as SetChanger, applied to the closed state. It always waits up to 5
        /// seconds, because there is no async option.
        /// </summary>
        public void SetShutter(Shutter shutter, bool isClosed)
        {
            if (shutter != null)
            {
                log.Info($"Set shutter closed: {isClosed} ");
                if (shutter.ActualIsClosed != shutter.IsClosed)
                {
                    shutter.Resynchronize();
                }
                if (isClosed != shutter.ActualIsClosed)
                {
                    shutter.ActualIsClosedSettled += HardwareSettled;
                    shutter.IsClosed = isClosed;
                    shutter.Apply();
                    SlideScannerWizardHelper.WaitOnFinished(shutter.Name, 5);
                    if (shutter != null)
                    {
                        shutter.ActualIsClosedSettled -= HardwareSettled;
                        // Synchronize manually
                        if (shutter.ActualIsClosed != shutter.IsClosed)
                        {
                            shutter.Resynchronize();
                        }
                    }
                }
            }
            DispatcherHelper.DoEvents();
        }

        void IHardwareContextDelegate.ActiveStateChanged(bool newState)
        {
        }

        /// <summary>
        /// Always lets the context hand the hardware to another context.
        /// </summary>
        bool IHardwareContextDelegate.CanReleaseTo(HardwareContext newContext)
        {
            return true;
        }
        #endregion

        #region events

        /// <summary>
        /// Stores the arguments for the waiting autofocus method before signalling, so the value is
        /// already in place when the wait returns.
        /// </summary>
        private void autoFocus_Completed(object sender, AutofocusFinishedEventArgs e)
        {
            if (e != null && !String.IsNullOrWhiteSpace(e.Error))
            {
                log.ErrorFormat("Autofocus error: {0}", e.Error);
            }
            else
            {
                log.Info(string.Format("Autofocus completed successfully"));
                log.Debug(string.Format("Autofocus completed successfully"));
            }
            autofocusFinished = e;
            SlideScannerWizardHelper.NotifyFinished();
        }

        private void camera_ActualParameterValid(object sender, EventArgs e)
        {
            log.Info("Camera actual parameter valid");
            SlideScannerWizardHelper.NotifyCameraFinished();
        }


        private void camerafunction_Completed(object sender, FunctionCompletedEventArgs e)
        {
            log.Info("CameraFunction completed");
            SlideScannerWizardHelper.NotifyCameraFinished();
        }

        /// <summary>
        /// Attached by ExecuteFunction for synchronous calls. Its signal ends
        /// WaitOnFunctionFinished.
        /// </summary>
        private void function_Completed(object sender, FunctionCompletedEventArgs e)
        {
            log.Info("Function completed");
            SlideScannerWizardHelper.NotifyFunctionFinished();
        }

        /// <summary>
        /// Shared handler for every device's settled event, so all synchronous device waits rely on
        /// this one signal.
        /// </summary>
        void HardwareSettled(object sender, EventArgs e)
        {
            log.Info("Hardware settled");
            SlideScannerWizardHelper.NotifyFinished();
        }

        #endregion

        #region initialize

        /// <summary>
        /// Order matters. The aperture helper exists before InitializeDevices calls SetObjective,
        /// IsPollux is known before cameras are assigned, and the scan camera fallback precedes the
        /// framerate limit. Each step returns null on success, and a non-null result replaces the
        /// earlier one, so the last failure wins. Failures, including a failed allocation, do not
        /// stop the later steps.
        /// </summary>
        internal InitializeWizardResult Initialize()
        {
            InitializeWizardResult initializeResult = null;

            condensorApertureHelper = new CondensorApertureHelper();

            SlideScannerWizardHelper.Wait(0);

            hardwarContext = new HardwareContext(false, this);
            hardwarContext.Id = HardwareContextId;
            if (!HardwareAllocator.Instance.Activate(HardwareContextId))
            {
                initializeResult = new InitializeWizardResult(WizardCallerHint.Abort, "The hardware can currently not be allocated by the wizard. It may be in use by another process. Please stop it first.");
            }
            // A substring test on the microscope name decides every Pollux-specific branch in this
            // class.
            IsPollux = Microscope.Instance.Name.Contains("Axio Scan");

            initializeResult = InitializeCameras() ?? initializeResult;

            // no extra scan camera
            if (ScanCamera == null && !IsPollux)
            {
                log.Info("The scan camera is not available, using preview camera instead");
                ScanCamera = PreviewCamera;
            }

            // default framerate to safe lamp and camera.
            if (ScanCamera != null)
            {
                SetLiveFramerateLimit(ScanCamera, 8);
            }

            initializeResult = InitializeDevices() ?? initializeResult;

            // Reflectors 
            initializeResult = InitializeReflectors() ?? initializeResult;

            // Lamps
            initializeResult = InitializeLamps() ?? initializeResult;

            // A missing microscope manager aborts initialization only on non-Pollux systems.
            MicManager = Microscope.Instance.GetDeviceByLocation("MTBMicroscopeManager") as MicroscopeManager;
            if (MicManager == null && !IsPollux)
            {
                log.Info("No microscope Manager found");
                initializeResult = new InitializeWizardResult(WizardCallerHint.Abort, "No microscope Manager found");
            }

            return initializeResult;
        }

        /// <summary>
        /// Assigns cameras by location substring, and a later matching device overwrites an earlier
        /// one. On non-Pollux systems the device at the preview location becomes ScanCamera, so the
        /// preview branch only applies on Pollux. A second fixed substring also counts as a
        /// fluorescence camera.
        /// </summary>
        private InitializeWizardResult InitializeCameras()
        {
            InitializeWizardResult initializeResult = null;

            // Cameras
            var cams = AcquisitionDeviceManager.Instance.ImagingDevices;

            foreach (var camera in cams.OfType<Camera>())
            {
                var loc = camera.ComponentId;

                if (!IsPollux && loc.Contains(PreviewCameraLocation))
                {
                    ScanCamera = camera;
                }
                else
                if (loc.Contains(PreviewCameraLocation))
                {
                    PreviewCamera = camera;
                }
                else
                if (loc.Contains(ScanCameraLocation))
                {
                    ScanCamera = camera;
                }
                else
                if (loc.Contains(FluoCameraLocation) || loc.Contains("HDCam"))
                {
                    FluoCamera = camera;
                }
            }

            // The scan camera is connected, taken out of trigger mode and applied. On Pollux it
            // also gets an orientation chosen by its name.
            if (ScanCamera != null)
            {
                ScanCamera.ConnectComplete();
                // generic cams are not in trigger mode at the beginning
                ScanCamera.IsTrigger = false;
                ScanCamera.Apply();

                if (IsPollux)
                {
                    if (ScanCamera.Name == "AxiCamIC Scan")
                    {
                        SetCameraFrameOrientation(ScanCamera, ImageOrientation.Flip);
                        // Scan camera is suspect to the 180 degree flipping trap too
                    }
                    else
                    {
                        SetCameraFrameOrientation(ScanCamera, ImageOrientation.Original);
                    }
                }

                // log camera settings
                foreach (var cameraitem in ScanCamera.TriggerModes)
                {
                    log.Debug(cameraitem);
                }
            }
            else
            {
                log.ErrorFormat("InitializeHardware(): The scan camera with location '{0}' was not found. Using the preview scan camera.", ScanCameraLocation);
                if (ScanCamera == null)
                {
                    initializeResult = new InitializeWizardResult(WizardCallerHint.Abort, "The scan camera is not available. Please ensure that this camera is mounted correctly.");
                }
            }

            if (PreviewCamera != null)
            {
                PreviewCamera.ConnectComplete();

                if (IsPollux)
                {
                    SetCameraFrameOrientation(PreviewCamera, ImageOrientation.Original);
                }
            }
            else
            {
                log.Error("PreviewCamera not found");
                initializeResult = new InitializeWizardResult(WizardCallerHint.Abort, "The preview scan camera is not available. Please ensure that this camera is mounted correctly.");
            }

            // Non-Pollux systems without a fluorescence camera reuse the scan camera.
            if (!IsPollux && FluoCamera == null)
            {
                log.Info("No pollux and no fluorescence camera found, using scan camera instead");
                FluoCamera = ScanCamera;
            }
            if (FluoCamera != null)
            {
                FluoCamera.ConnectComplete();
                // generic cams are not in trigger mode at the beginning
                FluoCamera.IsTrigger = false;
                FluoCamera.Apply();
            }
            return initializeResult;
        }

        /// <summary>
        /// Stage, focus, preview lamps and TL shutter are looked up by location, while
        /// ObjectiveChanger, Condenser and TlLamp are constructed directly. Only a missing stage
        /// yields an abort result. Everything else that is missing is only logged.
        /// </summary>
        private InitializeWizardResult InitializeDevices()
        {
            InitializeWizardResult initializeResult = null;
            SlideScanner = ScanManager.Instance.SlideScanner;
            if (SlideScanner == null)
            {
                log.Error("No SlideScanner found");  
            }
            // Slide stage
            Stage = Microscope.Instance.GetDeviceByLocation("MTBStage") as Stage;
            if (Stage != null)
            {
                Stage.ConnectComplete();
            }
            else
            {
                log.Error("No Stage found");
                initializeResult = new InitializeWizardResult(WizardCallerHint.Abort, "No Stage found");
            }

            // Z
            Focus = Microscope.Instance.GetDeviceByLocation("MTBFocus") as Focus;
            if (Focus != null)
            {
                Focus.ConnectComplete();
            }
            else
            {
                log.Error("No Focus found");
            }
            // Objective changer
            ObjectiveChanger = new ObjectiveChanger();
            if (ObjectiveChanger != null)
            {
                ObjectiveChanger.ConnectComplete();
                // Re-applies the current position asynchronously to fill CurrentObjective. The
                // position equals the actual one, so nothing moves. Condenser is assigned just
                // below, so on the first run the condenser step inside SetObjective finds no
                // condenser and does nothing.
                SetObjective(ObjectiveChanger.ActualPosition, async: true);
            }
            else
            {
                log.Error("No ObjectiveChanger found");
            }

            // Condenser
            Condenser = new Condenser();
            if (Condenser != null)
            {
                Condenser.ConnectComplete();
            }
            else
            {
                log.Error("No Condenser found");
            }

            // Lamps
            TlLamp = new TransmittedLightLamp();
            if (TlLamp != null)
            {
                TlLamp.ConnectComplete();
            }
            else
            {
                log.ErrorFormat("No Lamp found");
            }

            PreviewLampRl = Microscope.Instance.GetDeviceByLocation("MTBRLPrescanLamp") as Lamp;
            if (PreviewLampRl != null)
            {
                PreviewLampRl.ConnectComplete();
            }
            else
            {
                log.Error("No RLPreviewLamp found");
            }

            PreviewLampTl = Microscope.Instance.GetDeviceByLocation("MTBTLPrescanLamp") as Lamp;
            if (PreviewLampTl != null)
            {
                PreviewLampTl.ConnectComplete();
            }
            else
            {
                log.Error("No PreviewLampTl found");
            }

            TLShutter = Microscope.Instance.GetDeviceByLocation("MTBTLShutter") as Shutter;
            if (TLShutter != null)
            {
                TLShutter.ConnectComplete();
            }
            else
            {
                log.Debug("No TL Shutter found");
            }
            return initializeResult;
        }

        /// <summary>
        /// Collects whichever of the five changers exist. An empty list is only logged, and the
        /// result is always null.
        /// </summary>
        private InitializeWizardResult InitializeReflectors()
        {
            var cl = new List<Changer>();
            InitializeWizardResult initializeResult = null;
            Reflector = Microscope.Instance.GetDeviceByLocation("MTBReflectorChanger") as ReflectorChanger;
            if (Reflector != null)
            {
                cl.Add(Reflector);
            }

            var reflector2 = Microscope.Instance.GetDeviceByLocation("MTBReflectorChanger2") as ReflectorChanger;
            if (reflector2 != null)
            {
                cl.Add(reflector2);
            }

            EmissionWheel = Microscope.Instance.GetDeviceByLocation("MTBEmissionFilterChanger") as EmissionFilterChanger;
            if (EmissionWheel != null)
            {
                cl.Add(EmissionWheel);
            }
            // Ex Wheel
            ExcitationWheel = Microscope.Instance.GetDeviceByLocation("MTBExcitationFilterChanger") as ExcitationFilterChanger;
            if (ExcitationWheel != null)
            {
                cl.Add(ExcitationWheel);
            }

            // Beamsplitter
            BeamsplitterWheel = Microscope.Instance.GetDeviceByLocation("MTBBeamsplitterChanger") as BeamsplitterChanger;
            if (BeamsplitterWheel != null)
            {
                cl.Add(BeamsplitterWheel);
            }

            ReflectorChangers = cl;

            if (ReflectorChangers.Count == 0)
            {
                log.Error("No Reflector elements found. Check configuration");
            }
            return initializeResult;
        }

        /// <summary>
        /// Collects LEDs 1 to 4 in order, skipping missing ones, then connects and refreshes each.
        /// The HXP lamp, its shutter and the Colibri controller are optional. Always returns null.
        /// </summary>
        private InitializeWizardResult InitializeLamps()
        {
            var leds = new List<FluorescenceLED>();
            InitializeWizardResult initializeResult = null;
            var fluoLed1 = Microscope.Instance.GetDeviceByLocation("MTBLED1") as FluorescenceLED;
            if (fluoLed1 != null)
            {
                leds.Add(fluoLed1);
            }
            var fluoLed2 = Microscope.Instance.GetDeviceByLocation("MTBLED2") as FluorescenceLED;
            if (fluoLed2 != null)
            {
                leds.Add(fluoLed2);
            }
            var fluoLed3 = Microscope.Instance.GetDeviceByLocation("MTBLED3") as FluorescenceLED;
            if (fluoLed3 != null)
            {
                leds.Add(fluoLed3);
            }
            var fluoLed4 = Microscope.Instance.GetDeviceByLocation("MTBLED4") as FluorescenceLED;
            if (fluoLed4 != null)
            {
                leds.Add(fluoLed4);
            }
            FlouLeds = leds;
            foreach (var led in FlouLeds)
            {
                led.ConnectComplete();
                led.ResynchronizeActualParameters();
            }

            // HXP
            HxpLamp = Microscope.Instance.GetDeviceByLocation("MTBHXPLamp") as HXP120VLamp;
            if (HxpLamp != null)
            {
                HxpLamp.ConnectComplete();
                HxpLamp.ResynchronizeActualParameters();
            }

            // Shutter for HXP
            HxpShutter = Microscope.Instance.GetDeviceByLocation("MTBHXP120Shutter") as HXP120Shutter;
            if (HxpShutter != null)
            {
                HxpShutter.ConnectComplete();
                HxpShutter.ResynchronizeActualParameters();
            }

            // Colibri
            Colibri = Microscope.Instance.GetDeviceByLocation("MTBFLLEDController") as Colibri;
            if (Colibri != null)
            {
                Colibri.ConnectComplete();
                Colibri.ResynchronizeActualParameters();
            }

            return initializeResult;
        }

        #endregion
    }
}
