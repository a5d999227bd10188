/*
 * Finds every usable combination of fluorescence calibration slide, filter position and light
 * source, lets the user store one clean stage position per slide, and then records a shading
 * reference image for each kept combination under every objective. BeginStepCore builds and ranks
 * the combinations through the nested Collect iterators, and RunFindCleanPositionCommand walks
 * through the slides one button press at a time. RunFluoshadingCommand then loops over objectives
 * and settings and uses AdjustLightAndSetting, the same method the SelectedSetting setter uses.
 * The shared state is the settings list, which is re-sorted several times, together with
 * currentSlide and the stored ShadingPos of each slide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Acquisition;
using System.IO;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class SlideScannerFluoShadingStep : SlideScannerWizardStep
    {
        /// <summary>
        /// Target brightness passed to Wizard.AdjustLampIntensity when the lamp intensity is
        /// adjusted for a shading reference.
        /// </summary>
        private const double shadingIntensity = 0.6;

        RelayCommand findCleanPositionCommand;
        RelayCommand fluoshadingCommand;

        /// <summary>
        /// Working list of combinations; its order changes between the default sort, the score sort
        /// and the slide-then-reflector sort, and both the slide walk and the recording loop follow
        /// whatever order it has at that moment.
        /// </summary>
        public FluoCalibSettingList settings;
        /// <summary>
        /// Snapshot built from settings before SelectBestSettings prunes it; only this list is
        /// written to the XML file.
        /// </summary>
        public FluoCalibSettingList allGeneratedSettings;
        /// <summary>
        /// Slide whose position the next press of the define button will store; null once every
        /// present slide in settings has a ShadingPos.
        /// </summary>
        private FluoCalibSlide currentSlide;
        private string cleanButtonMessage;

        public SlideScannerFluoShadingStep(SlideScannerCalibrationWizard parentWizard, Type control, string title)
            : base(parentWizard, control, title)
        {
            // The define button stays enabled until RunFindCleanPositionCommand runs out of slides
            // without a position.
            IsDefineEnabled = true;
            IsEnabled = Devices.FluoCamera != null;
            cleanButtonSetMessage = Localizer.Instance.GetString("SlideScannerFluoShadingStep_SetMessage", "Set current position for shading correction");
            cleanButtonSetMessageLong = Localizer.Instance.GetString("SlideScannerFluoShadingStep_SetMessageLong", "Press button above to define current position for shading correction");
            cleanButtonMoveMessage = Localizer.Instance.GetString("SlideScannerFluoShadingStep_MoveMessage", "Move to a clean position for shading correction");
            cleanButtonFinishMessage = Localizer.Instance.GetString("SlideScannerFluoShadingStep_FinishMessage", "All slides have a shading reference position");
            cleanButtonMessage = cleanButtonSetMessage;

            CanMoveToNextStep = true;
            settingNames = new MetadataListItemCollection();
        }

#region Bindings
        private MetadataListItemCollection settingNames;

        public MetadataListItemCollection SettingNames
        {
            get { return settingNames; }
            protected set
            {
                settingNames = value;
                RaisePropertyChanged("SettingNames");
            }
        }

        private FluoCalibSetting selectedSetting;

        /// <summary>
        /// Assigning a different setting drives the hardware through AdjustLightAndSetting before
        /// the change is announced; assigning null only stores it, because AdjustLightAndSetting
        /// returns at once on null.
        /// </summary>
        public virtual FluoCalibSetting SelectedSetting
        {
            get { return selectedSetting; }
            set
            {
                if (selectedSetting != value)
                {
                    selectedSetting = value;
                    AdjustLightAndSetting(value);
                    RaisePropertyChanged("SelectedSetting");
                }
            }
        }

        /// <summary>
        /// Created once on first access; MakeSaveRunCommand wraps the bool-returning method as the
        /// command body.
        /// </summary>
        public ICommand RunRunFindCleanPositionCommand
        {
            get
            {
                if (findCleanPositionCommand == null)
                {
                    findCleanPositionCommand =
                        MakeSaveRunCommand(c => RunFindCleanPositionCommand());
                }

                return findCleanPositionCommand;
            }
        }

        public ICommand RunFluoShadingCommand
        {
            get
            {
                if (fluoshadingCommand == null)
                {
                    fluoshadingCommand =
                        MakeSaveRunCommand(c => RunFluoshadingCommand());
                }

                return fluoshadingCommand;
            }
        }

        private string cleanButtonSetMessage;
        private string cleanButtonSetMessageLong;
        private string cleanButtonMoveMessage;
        private string cleanButtonFinishMessage;

        public string CleanButtonMessage
        {
            get { return cleanButtonMessage; }
            set { cleanButtonMessage = value; OnPropertyChanged("CleanButtonMessage"); }
        }


        /// <summary>
        /// Reads and writes the wizard's camera, so the choice made here is shared with the other
        /// steps of the wizard.
        /// </summary>
        public override Camera SelectedCamera
        {
            get
            {
                return Wizard.SelectedCamera;
            }

            set
            {
                Wizard.SelectedCamera = value;
                OnPropertyChanged("SelectedCamera");
            }
        }

        private bool isDefineEnabled;
        public bool IsDefineEnabled
        {
            get
            {
                return isDefineEnabled;
            }
            private set
            {
                isDefineEnabled = value;
                RaisePropertyChanged("IsDefineEnabled");
            }
        }
        #endregion

#region Wizard logic

        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
            // Forward navigation stays blocked while the devices are prepared and the settings are
            // generated; it is released at the end of the method.
            CanMoveToNextStep = false;
            IsRunning = true;
            Devices.ScanCamera.StopLive();

            SelectedCamera = Devices.FluoCamera;
            Devices.SetExposure(
                SelectedCamera,
                2,
                false);
            Devices.SetLampIntensity(Devices.TlLamp, 2, false);
            Wizard.ActivateCameraImage(SelectedCamera, true);
            base.BeginStepCore(stepOptions);
            CanMoveToPreviousStep = true;
            CanMoveToNextStep = Devices.FluoCamera == null;
            IsRunning = true;
            // Starts at the objective picked by FindMagnification from the 2.5, 5 and 10
            // candidates, the same low objective RunFluoshadingCommand returns to.
            Devices.SetObjective(OpticArray[Wizard.FindMagnification(2.5, 5, 10)].ObjectivePosition, true, true);

            // collect all slide position, filter, intensity and exposure data
            GenerateValidSettings();
            // Re-sorts by score and flags the pruned settings, then builds the dropdown from the
            // first five kept ones, so the flags are set before the file is written below.
            SelectBestSettings();

            // The generated-settings file sits in the local application data folder and receives
            // the full, unpruned list, sorted by reflector and then by score.
            allGeneratedSettings.Sort(FluoCalibSetting.CompareByReflectorThenScore);
            var appFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData);
            var fileName = Path.Combine(appFolder, "Generated Fluo Settings.xml");
            allGeneratedSettings.SaveToXmlFile("GeneratedSettings", fileName);
            // sort by calibration slide to move only once for each slide
            settings.Sort();

            // center slide at halogen light
            if (settings.Count > 0)
            {
                // The stage is centred on the first slide whenever at least one setting exists;
                // with no setting the stage stays where it is.
                var slide = settings[0].Slide;
                Devices.MoveToScanPosition(slide.LoaderPosition, false, false);
                Devices.FindFluoSlideCenter();
            }

            // The shading reference flag is switched off before live images are used for exposure,
            // so the images shown here are not treated as a reference.
            if (Devices.FluoCamera != null)
            {
                Devices.FluoCamera.IsShadingReference = false;
                Devices.FluoCamera.Apply();
            }
            Devices.SetLampIntensity(Devices.TlLamp, 2.5, false);
            // Runs the camera's automatic exposure function under the "exposure time" label with a
            // limit of 15.
            Devices.ExecuteFunction("exposure time", Devices.FluoCamera.CalculateExposureTimeFunction(), false, 15);
            // Picks the first present slide in the new slide order that has no shading position,
            // so the first press of the define button stores the current stage position for that
            // slide.
            currentSlide = FindNextSlideWithoutShadingPosition();
            // update wizard UI
            CanMoveToPreviousStep = true;
            CanMoveToNextStep = true;
            IsRunning = false;
        }

        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // The base step ends first; the device cleanup then moves the stage back to the
            // geometry slide and returns the light path to the scan camera and transmitted light.
            base.EndStepCore(stepOptions);

            // clean up devices
            Devices.MoveToScanPosition(OpticArray.GeomSlide, false, false);
            // Passing null with intensity 0 switches off the single fluorescence LED chosen by an
            // earlier setting.
            Devices.SetSingleLed(null, 0, true);
            Devices.SetLightPathToDevice(Devices.ScanCamera, false);
            Devices.SetLightPathToDevice(Devices.TlLamp, false);
            Devices.SetReflectorToTranmittedLight(true);
            Devices.FluoCamera.IsShadingReference = false;
            Devices.FluoCamera.StopLive();
            Devices.FluoCamera.Apply();
        }

        #endregion

#region Step Handling

        /// <summary>
        /// Walks settings rather than the slide list, so a slide is found through its first setting
        /// in the current sort order. Returns null when settings is empty, when no slide is
        /// present, or when every present slide already has a position.
        /// </summary>
        private FluoCalibSlide FindNextSlideWithoutShadingPosition()
        {
            foreach (var s in settings)
            {
                if (s.Slide.IsPresent && s.Slide.ShadingPos == null)
                {
                    return s.Slide;
                }
            }

            return null;
        }

        /// <summary>
        /// Each press first stores the current stage X/Y for the slide in progress and then moves
        /// to the next slide that lacks a position. It returns true only after the last slide has
        /// been given a position.
        /// </summary>
        private bool RunFindCleanPositionCommand()
        {
            if (currentSlide != null)
            {
                // The position is taken from where the user left the stage, not from where this
                // method moved it.
                currentSlide.ShadingPos = new Vector(Devices.Stage.ActualPositionX, Devices.Stage.ActualPositionY);
            }
            currentSlide = FindNextSlideWithoutShadingPosition();

            if (currentSlide == null)
            {
                CleanButtonMessage = cleanButtonFinishMessage;
                StatusMessage = cleanButtonFinishMessage;
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, cleanButtonFinishMessage, SlideScannerWizardHelper.MessageType.Info);
                IsDefineEnabled = false;
                return true;
            }
            else
            {
                Devices.MoveToScanPosition(currentSlide.LoaderPosition, false, false);
                // A slide reached through FindNextSlideWithoutShadingPosition has no ShadingPos
                // yet, so this moves to its CenterPos.
                Devices.MoveAbs(currentSlide.ShadingPos ?? currentSlide.CenterPos, false);
                Devices.CalculateExposureTime(Devices.FluoCamera);
                // After the exposure is measured at the centre, the stage is shifted 500 along X,
                // so the user starts looking beside the centre rather than on it.
                Devices.MoveRel(500, 0);
                CleanButtonMessage = cleanButtonSetMessage;
                SlideScannerWizardHelper.MessageToImage(CameraImageDocument, cleanButtonMoveMessage, SlideScannerWizardHelper.MessageType.Info);
                StatusMessage = cleanButtonSetMessageLong;
                // False keeps the define workflow open for the next slide.
                return false;
            }
        }

        /// <summary>
        /// Moves to the slide's shading position, applies the setting, fixes the exposure target
        /// and then sets or adjusts the lamp. If the adjustment fails it falls back to auto
        /// exposure. At 10x and above it stores the resulting camera exposure in s.Exposure, and
        /// the intensity rule reads that value again on later calls.
        /// </summary>
        private void AdjustLightAndSetting(FluoCalibSetting s)
        {
            if (s == null)
            {
                return;
            }

            // IsRunning is restored at the end, so a call from inside RunFluoshadingCommand or
            // BeginStepCore leaves the caller's busy state as it was.
            var oldIsRunning = IsRunning;
            IsRunning = true;

            var lamp = s.Lamp;
            var isHxp = lamp != null ? (lamp.Name.Contains("HXP")) : false;
            // Both lamp branches use the same 2000 target.
            Double exposureTime = isHxp ? 2000.0 : 2000.0;

            if (s.Slide != null && s.Slide.ShadingPos != null)
            {
                Devices.MoveAbs(s.Slide.ShadingPos.Value, false);
            }

            // set exposure
            // if we had exposure time, we need to set that first, because it influences maximum led lightning
            int i;
            // Up to three rounds, each trying target+i/1000 and then target−i/1000 with 100 waits
            // between tries: round 0 tries 2000 twice, round 1 tries 2000.001 and 1999.999, and
            // round 2 tries 2000.002 and 1999.998. The loop stops at the first call that returns
            // true.
            for (i = 0; i < 3; i++)
            {
                if (Devices.SetExposure(SelectedCamera, exposureTime + (i / 1000.0), false))
                {
                    break;
                }
                SlideScannerWizardHelper.Wait(100);
                if (Devices.SetExposure(SelectedCamera, exposureTime - (i / 1000.0), false))
                {
                    break;
                }
                SlideScannerWizardHelper.Wait(100);
            }

            // The filter and lamp selection of the setting is applied only after the exposure has
            // been set.
            s.RealizeSetting(Devices);

            // set lamp intensity
            // if not adjusted the intensity has to be changed
            var lampIntensityMaximal = false;
            // The transmitted-light lamp always gets intensity 2 and skips the maximal rule;
            // lampIntensityMaximal stays false for it, so it still goes through
            // AdjustLampIntensity.
            if (s.Lamp == Devices.TlLamp)
            {
                Devices.SetIntensity(s.Lamp, 2, false);
            }
            else
            {
                // Full power is used when the stored exposure exceeds 1.5×2000 = 3000 or the
                // objective is outside 10x–20x. For example, 10x with a stored 2500 gets
                // 53.10526316, 10x with 3500 gets 100, and 40x always gets 100.
                lampIntensityMaximal = s.Exposure != null && s.Exposure > exposureTime * 1.5;
                lampIntensityMaximal |= Devices.CurrentObjective.Magnification > 20;
                lampIntensityMaximal |= Devices.CurrentObjective.Magnification < 10;
                if (lampIntensityMaximal)
                {
                    Devices.SetIntensity(s.Lamp, 100, false);
                }
                else
                {
                    Devices.SetIntensity(s.Lamp, 53.10526316, false);
                }
            }

            // The waits give the camera time to settle before its reported exposure is read back
            // and checked against the 2000 target within 0.1.
            SlideScannerWizardHelper.Wait(300);
            SelectedCamera.ResynchronizeActualParameters();
            SlideScannerWizardHelper.Wait(30);
            var exposure = SelectedCamera.ExposureTime;
            if (Math.Abs(exposure - exposureTime) > 0.1)
            {
                Log.ErrorFormat("Camera didn't report exposure time, but {0} and not {1}", exposure, exposureTime);
            }

            // adjust lamp intensity
            var adjusted = false;
            // At full power no adjustment is tried, so adjusted stays false and the auto exposure
            // branch below always runs.
            if (!lampIntensityMaximal)
            {
                adjusted = Wizard.AdjustLampIntensity(SelectedCamera, s.Lamp, shadingIntensity);
            }

            // Auto exposure takes over when the lamp cannot reach the 0.6 target, leaving the
            // camera at whatever exposure it finds.
            if (!adjusted)
            {
                SlideScannerCalibrationWizard.log.DebugFormat("FluoShading: AdjustLampIntensity failed, start auto exposure");
                SlideScannerWizardHelper.Wait(200);
                Devices.ExecuteFunction("exposure time", SelectedCamera.CalculateExposureTimeFunction(), false, 15);
                SlideScannerWizardHelper.Wait(200);
                var autoExposureTime = SelectedCamera.ExposureTime;
                SlideScannerCalibrationWizard.log.DebugFormat("FluoShading: using {0} exposure", autoExposureTime);
            }

            // Exposures are stored only at 10x and above, so lower objectives never change the
            // value the 3000 rule and the recording loop compare against.
            if(Devices.CurrentObjective.Magnification >= 10)
            {
                s.Exposure = SelectedCamera.ExposureTime;
            }
            SlideScannerWizardHelper.RemoveAllAnnotations(CameraImageDocument);
            IsRunning = oldIsRunning;
        }

        /// <summary>
        /// Iterates over every objective in OpticArray order, skipping entries with no
        /// magnification, and within each objective over every non-removed setting sorted by slide
        /// and reflector. For each one it adjusts the light, skips settings whose exposure is too
        /// long, and otherwise records a shading reference with the slide list's shading strength.
        /// Returns false as soon as Cancel is seen and true after the low objective and brightfield
        /// setting are restored.
        /// </summary>
        public bool RunFluoshadingCommand()
        {
            Devices.SetLightPathToDevice(Devices.FluoCamera, false);
            Devices.SetObjective(OpticArray[Wizard.FindMagnification(2.5, 5, 10)].ObjectivePosition, true, false);
            // Slides without a user-defined position get the fixed fallback, so
            // AdjustLightAndSetting can move to a ShadingPos for every setting.
            EnsureAllSettingsHavePosition();
            // Grouping by slide and then by reflector keeps stage moves and filter changes between
            // neighbouring settings to a minimum.
            settings.Sort(FluoCalibSetting.CompareBySlideThenReflector);

            foreach (var o in OpticArray)
            {
                if (SlideScannerWizardHelper.Cancel)
                {
                    return false;
                }

                var opticMag = o.Magnification;
                // Entries with zero or negative magnification are skipped.
                if (opticMag <= 0)
                {
                    continue;
                }

                if (o.IsFocusAdjusted)
                {
                    Devices.SetFocus(o.FocusPosition, false);
                }

                // The condenser is set separately to position 1, with the second argument true,
                // unlike the objective call.
                Devices.SetObjectiveWithoutCondensor(o.ObjectivePosition, false);
                Devices.SetCondensorPosition(1, true);

                // The calibration callback is attached only for the duration of this objective's
                // recordings and detached after the inner loop.
                SelectedCamera.AddCalibrationMethod = SlideScannerWizardDevices.AddCalibrationData;

                foreach (var s in settings)
                {
                    // Settings flagged during an earlier objective are left out of all later
                    // objectives.
                    if (s.IsRemoved)
                    {
                        continue;
                    }

                    if (SlideScannerWizardHelper.Cancel)
                    {
                        SelectedCamera.AddCalibrationMethod = null;
                        return false;
                    }

                    var message = s.ToString();
                    SlideScannerWizardHelper.MessageToImage(CameraImageDocument, message, SlideScannerWizardHelper.MessageType.Info);
                    Log.Debug(message);
                    // The reflector shading mode is set and the reference flag cleared before the
                    // light is adjusted, and again afterwards because the adjustment reapplies
                    // camera parameters.
                    Devices.FluoCamera.ShadingWithReflector = true;
                    Devices.FluoCamera.IsShadingReference = false;
                    Devices.FluoCamera.Apply();
                    AdjustLightAndSetting(s);
                    Devices.FluoCamera.ShadingWithReflector = true;
                    Devices.FluoCamera.IsShadingReference = false;
                    Devices.FluoCamera.Apply();
                    SlideScannerWizardHelper.MessageToImage(CameraImageDocument, message, SlideScannerWizardHelper.MessageType.Info);
                    // At 10x or more an exposure of 10000 or longer removes the setting for every
                    // later objective, and because 10000 > 9500 the check below also skips
                    // recording it now.
                    if (opticMag >= 10 && s.Exposure != null && s.Exposure >= 10000)
                    {
                        s.IsRemoved = true;
                    }

                    // Exposures above 9500 are not recorded. The HXP shutter gets the same
                    // SetShutter(..., true) call as after a recording.
                    if (s.Exposure != null && s.Exposure > 9500)
                    {
                        if (s.Lamp.Name.Contains("HXP"))
                        {
                            Devices.SetShutter(Devices.HxpShutter, true);
                        }

                        continue;
                    }

                    if (SlideScannerWizardHelper.Cancel)
                    {
                        SelectedCamera.AddCalibrationMethod = null;
                        return false;
                    }

                    // The lamp intensity reached by the adjustment is stored in the setting
                    // alongside its exposure.
                    s.Intensity = Devices.GetIntensity(s.Lamp);
                    SlideScannerWizardHelper.Wait(300);

                    Double? oldStrength = null;
                    // If the camera has a ShadingStrength parameter, its value is replaced by the
                    // slide list's strength only while the reference is taken and put back
                    // afterwards.
                    var shadingParameter = SelectedCamera.TargetParameterGroup.Find(
                        SelectedCamera.ComponentId,
                        "ShadingStrength");
                    if (shadingParameter != null)
                    {
                        oldStrength = shadingParameter.ToDoubleValue();
                        shadingParameter.SetValue(Wizard.FluoSlideList.ShadingStrength);
                        SelectedCamera.ApplySync();
                    }
                    // The limit grows with exposure: max(exposure/1000×5, 3) truncated to int, so
                    // 2000 gives 10, 2500 gives 12 and 400 gives 3.
                    Devices.ExecuteFunction("shading reference", SelectedCamera.DefineShadingReferenceFunction(), false, (int)Math.Max((SelectedCamera.ExposureTime / 1000) * 5, 3));
                    // oldStrength is set only when the parameter was found, so restoring it cannot
                    // touch a missing parameter.
                    if (oldStrength != null)
                    {
                        shadingParameter.SetValue(oldStrength.Value);
                        SelectedCamera.ApplySync();
                    }
                    if (s.Lamp.Name.Contains("HXP"))
                    {
                        Devices.SetShutter(Devices.HxpShutter, true);
                    }

                    // Live view is restarted with the reference flag off, so the next setting's
                    // adjustment does not produce a reference.
                    SelectedCamera.IsShadingReference = false;
                    SelectedCamera.Apply();
                    SelectedCamera.StartLive();
                }

                SelectedCamera.AddCalibrationMethod = null;
            }

            // After all objectives the low objective from the start of the step is selected again.
            Devices.SetObjective(OpticArray[Wizard.FindMagnification(2.5, 5, 10)].ObjectivePosition, false, true);
            // Entry 0 of SettingNames is the Brightfield item that SelectBestSettings adds first,
            // so the step ends in brightfield.
            var best = SettingNames[0].Value as FluoCalibSetting;
            best.RealizeSetting(Devices);
            // The setter calls AdjustLightAndSetting only if the value differs from the current
            // one; the explicit notification at the end refreshes the binding either way.
            SelectedSetting = best;
            Devices.SetSingleLed(null, 0, false);
            Devices.SetLampIntensity(Devices.HxpLamp, 0, false);
            Devices.SetShutter(Devices.HxpShutter, true);
            RaisePropertyChanged("SelectedSetting");
            return true;
        }

        /// <summary>
        /// Gives every setting's slide a fixed stage vector when it has no shading position,
        /// including slides the user never visited.
        /// </summary>
        private void EnsureAllSettingsHavePosition()
        {
            foreach (var s in settings)
            {
                if (s.Slide.ShadingPos == null)
                {
                    s.Slide.ShadingPos = new Vector(-37272, 11576);
                }
            }
        }

        /// <summary>
        /// Replaces the working list with a fresh enumeration and builds the snapshot list from it.
        /// </summary>
        public void GenerateValidSettings()
        {
            settings = CollectAllSettings();
            // The snapshot is made before any pruning, so it holds every valid combination.
            allGeneratedSettings = new FluoCalibSettingList(settings);
        }

        /// <summary>
        /// Builds the list shown to the user: a brightfield entry first, then up to five
        /// fluorescence settings. Before the list is built, settings is re-sorted by score
        /// ignoring the lamp and pruned, so only the best remaining settings are shown.
        /// </summary>
        public void SelectBestSettings()
        {
            var settingNames = new MetadataListItemCollection();

            // The brightfield setting is created from the devices and exists only in the displayed
            // list, not in settings.
            var brightField = FluoCalibSetting.CreateBrightfiledSetting(Devices);
            settingNames.Add(new MetadataListItem(brightField, "Brightfield"));

            settings.Sort(FluoCalibSetting.CompareWithScoreIgnoreLamp);

            // Pruning uses the lamp-insensitive comparison and the message format supplied here
            // for the settings it drops.
            var kept = settings.RemoveNotUniqueByScore(FluoCalibSetting.CompareIgnoreLamp, "slide worse than {0}");

            // At most five entries are taken; with fewer settings all of them are listed, and with
            // none only Brightfield is shown.
            for (var i = 0; i < Math.Min(5, kept.Count); i++)
            {
                var s = kept[i];
                string item;
                // Reflector changer position 0 marks a wheel setup, labelled by the three wheel
                // positions, for example "Fluorescence 2/1/3 : <lamp name>"; otherwise only the
                // changer position is shown, for example "Fluorescence 4 : <lamp name>".
                if (s.ReflectorChangerPos == 0)
                {
                    item = string.Format("Fluorescence {0}/{1}/{2} : {3}", 
                        s.ExcitationWheelPos, 
                        s.BeamsplitterWheelPos, 
                        s.EmissionWheelPos, 
                        s.Lamp.Name);
                }
                else
                {
                    item = string.Format("Fluorescence {0} : {1}", s.ReflectorChangerPos, s.Lamp.Name);
                }

                settingNames.Add(new MetadataListItem(s, item));
            }

            SettingNames = settingNames;
            // Selecting brightfield here moves the hardware to it through the SelectedSetting
            // setter.
            SelectedSetting = brightField;
        }

        /// <summary>The settings.</summary>
        /// <returns>The <see cref="FluoCalibSettingList"/>.</returns>
        private FluoCalibSettingList CollectAllSettings()
        {
            // The static instanceCount is reset before a new enumeration starts.
            FluoCalibSetting.instanceCount = 0;

            var collected = new FluoCalibSettingList();

            var setting = new FluoCalibSetting();

            // All iterators yield the same mutable FluoCalibSetting instance, changed in place
            // between yields, so each valid state must be cloned before the enumerator advances;
            // adding s itself would store one object many times.
            foreach (var s in CollectPollux(setting))
            {
                if (s.IsValidConfiguration())
                {
                    collected.Add(s.Clone());
                }
            }

            // Default sort order of the generated list.
            collected.Sort();
            return collected;
        }

        /// <summary>
        /// Adds every element configured at the given changer position to the setting and returns
        /// true if at least one add succeeded. A position with no configured element returns false.
        /// </summary>
        private bool CollectChangerElements(FluoCalibSetting setting, Changer changer, int position)
        {
            var add = false;
            foreach (var element in AllChangerConfigurations(changer, position))
            {
                // The non-short-circuit |= calls AddFilterElement for every element, even after
                // one has already succeeded.
                add |= setting.AddFilterElement(element);
            }

            return add;
        }

        /// <summary>
        /// Nests slides × reflector states × light sources. For example, 2 fluorescence slides, a
        /// 5-position reflector where every position adds an element, 3 LEDs and an HXP lamp give
        /// 2×5×4 = 40 yielded states before validity filtering.
        /// </summary>
        private IEnumerable<FluoCalibSetting> CollectPollux(FluoCalibSetting setting)
        {
            foreach (var s in CollectSlides(setting))
            {
                foreach (var r in CollectPolluxReflector(s))
                {
                    foreach (var i in CollectPolluxImumination(r))
                    {
                        yield return i;
                    }
                }
            }
        }

        /// <summary>
        /// Yields once per fluorescence LED and then once more for the HXP lamp if one is present;
        /// with neither, the reflector state produces nothing.
        /// </summary>
        private IEnumerable<FluoCalibSetting> CollectPolluxImumination(FluoCalibSetting setting)
        {
            foreach (var led in Devices.FlouLeds)
            {
                setting.AddLed(led);
                yield return setting;
            }

            if (Devices.HxpLamp != null)
            {
                setting.AddOtherLamp(Devices.HxpLamp);
                yield return setting;
            }
        }

        /// <summary>
        /// A single reflector changer takes precedence; the three filter wheels are used only when
        /// no reflector device exists.
        /// </summary>
        private IEnumerable<FluoCalibSetting> CollectPolluxReflector(FluoCalibSetting setting)
        {
            if (Devices.Reflector != null)
            {
                setting.IsCombinedReflector = true;
                foreach (var sr in CollectSingleReflector(setting, Devices.Reflector))
                {
                    yield return sr;
                }
            }
            else
            {
                setting.IsCombinedReflector = false;
                foreach (var mr in CollectMultiReflector(setting, Devices.ExcitationWheel, Devices.BeamsplitterWheel, Devices.EmissionWheel))
                {
                    yield return mr;
                }
            }
        }

        /// <summary>
        /// Positions run from 1 up to and including MaxPosition; positions where no element could
        /// be added yield nothing.
        /// </summary>
        private IEnumerable<FluoCalibSetting> CollectSingleReflector(FluoCalibSetting setting, Changer reflector)
        {
            var cnt = reflector.Configuration.MaxPosition;

            for (var p = 1; p <= cnt; p++)
            {
                var success = CollectChangerElements(setting, reflector, p);
                if (success)
                {
                    yield return setting;
                }
            }
        }

        /// <summary>
        /// Yields only when all three wheels exist, one state per excitation/splitter/emission
        /// triple where every position added an element. Inner wheels are not scanned for an
        /// excitation or splitter position that added nothing.
        /// </summary>
        private IEnumerable<FluoCalibSetting> CollectMultiReflector(FluoCalibSetting setting, Changer excitation, Changer splitter, Changer emission)
        {
            if (excitation != null && splitter != null && emission != null)
            {
                var cntExcitation = excitation.Configuration.MaxPosition;
                var cntSplitter = splitter.Configuration.MaxPosition;
                var cntEmission = emission.Configuration.MaxPosition;

                for (var pE = 1; pE <= cntExcitation; pE++)
                {
                    var addExcitation = CollectChangerElements(setting, excitation, pE);
                    if (!addExcitation)
                    {
                        continue;
                    }

                    for (var pS = 1; pS <= cntSplitter; pS++)
                    {
                        var addSplitter = CollectChangerElements(setting, splitter, pS);
                        if (!addSplitter)
                        {
                            continue;
                        }

                        for (var pEm = 1; pEm <= cntEmission; pEm++)
                        {
                            var addEmission = CollectChangerElements(setting, emission, pEm);
                            if (addEmission)
                            {
                                yield return setting;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A position can match several configured elements or none; each matching element is
        /// yielded.
        /// </summary>
        private IEnumerable<ChangerElementConfiguration> AllChangerConfigurations(Changer changer, int position)
        {
            foreach (var element in changer.Configuration.ChangerElements)
            {
                if (element.Position == position)
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Only slides that are present and flagged as fluorescence slides produce states.
        /// </summary>
        private IEnumerable<FluoCalibSetting> CollectSlides(FluoCalibSetting setting)
        {
            foreach (var slide in AllSlides())
            {
                if (slide.IsPresent && slide.IsFLuoSlide)
                {
                    setting.AddSlide(slide);
                    yield return setting;
                }
            }
        }

        /// <summary>
        /// Reads the slide list from the wizard cast to SlideScannerCalibrationWizard.
        /// </summary>
        private IEnumerable<FluoCalibSlide> AllSlides()
        {
            foreach (var slide in Wizard.FluoSlideList)
            {
                yield return slide;
            }
        }

#endregion

    }
}
