/*
 * Registers class-level command bindings with ApplicationCommandManager, pairing each command with
 * an Executed handler and, where the command can be disabled, a CanExecute handler. The live,
 * snap, exposure, white balance, focus and experiment commands all go through
 * DispatchToCurrentTabItemContext. It reads the current item of the left tool area, resolves the
 * experiment view model named by that item's DataContext string from ObjectNamespaceDictionary,
 * and then either acts on it or sets CanExecute from its state. Wizard and window commands call
 * ApplicationContext directly, gated by checks on DeviceManager, Microscope, the active
 * HardwareAllocator context or ScanManager. Initialize must run before any of these commands is
 * raised, and the static handlers share no state except the global singletons they query.
 */
using Zenlelio.Micro.Application;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    /// <summary>
    /// Holds no state of its own: every handler is static and reads application singletons when WPF
    /// raises or queries the command, so each answer reflects the hardware and UI state at that
    /// moment.
    /// </summary>
    internal class AcquisitionCommandHandlers
    {
        /// <summary>
        /// Must be called before the commands are used; until then none of them has a handler from
        /// this class.
        /// </summary>
        internal void Initialize()
        {
            // The three autofocus commands get no CanExecute handler here. They act directly on
            // the SoftwareAutofocus device rather than on the current tab's view model.
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.RunAutofocus, new ExecutedRoutedEventHandler(RunAutofocusExecuted));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.StopAutoFocus, new ExecutedRoutedEventHandler(StopAutoFocusExecuted));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ShowWindowAutofocus, new ExecutedRoutedEventHandler(ShowWindowAutofocusExecuted));

            // Each global acquisition command pairs an Executed handler that passes an action mode
            // with a CanExecute handler that passes the matching CanExecute mode to the same
            // dispatcher, so the enable rule and the action always look at the same view model.
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.GlobalStartLive, new ExecutedRoutedEventHandler(GlobalStartLiveExecuted), new CanExecuteRoutedEventHandler(GlobalStartLiveCanExecute));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.GlobalStartSnap, new ExecutedRoutedEventHandler(GlobalStartSnapExecuted), new CanExecuteRoutedEventHandler(GlobalStartSnapCanExecute));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.GlobalSetExposure, new ExecutedRoutedEventHandler(GlobalSetExposureExecuted), new CanExecuteRoutedEventHandler(GlobalSetExposureCanExecute));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.GlobalSetWhiteBalance, new ExecutedRoutedEventHandler(GlobalSetWhiteBalanceExecuted), new CanExecuteRoutedEventHandler(GlobalSetWhiteBalanceCanExecute));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.GlobalFindFocus, new ExecutedRoutedEventHandler(GlobalFindFocusExecuted), new CanExecuteRoutedEventHandler(GlobalFindFocusCanExecute));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ApplyHardwareSettingFromParameter, new ExecutedRoutedEventHandler(ApplyHardwareSettingFromParameterExecuted), new CanExecuteRoutedEventHandler(ApplyHardwareSettingFromParameterCanExecute));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ShowWindowValidationRulesManager, new ExecutedRoutedEventHandler(ToolsValidationRulesManagerExecuted));

            // Experiment start, stop, pause and continue are handled only by the transacted
            // experiment view model; when the immediate view model is current, the dispatcher
            // leaves them disabled.
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.StartExperiment, new ExecutedRoutedEventHandler(StartExperimentExecuted), new CanExecuteRoutedEventHandler(StartExperimentCanExecute));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.StopExperiment, new ExecutedRoutedEventHandler(StopExperimentExecuted), new CanExecuteRoutedEventHandler(StopExperimentCanExecute));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.PauseExperiment, new ExecutedRoutedEventHandler(PauseExperimentExecuted), new CanExecuteRoutedEventHandler(PauseExperimentCanExecute));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ContinueExperiment, new ExecutedRoutedEventHandler(ContinueExperimentExecuted), new CanExecuteRoutedEventHandler(ContinueExperimentCanExecute));

            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ShowBatchProcessing, (x, y) => { ApplicationContext.ShowWindow("BatchProcessing"); }, (x, y) => y.CanExecute = false);
            // Execution is a lambda that opens the wizard by name, while enablement depends on
            // whether a dual camera is available.
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ShowDualCameraCalibrationWizard, (x, y) => ApplicationContext.Current.ShowWizard("DualCameraCalibration"), new CanExecuteRoutedEventHandler(ShowDualCameraCalibrationWizardCanExecute));

            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ShowVivaTomeCalibrationWizard, new ExecutedRoutedEventHandler(ShowVivaTomeCalibrationWizardExecuted), new CanExecuteRoutedEventHandler(ShowVivaTomeCalibrationWizardCanExecute));
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ShowVivaTomeWizard, new ExecutedRoutedEventHandler(ShowVivaTomeWizardExecuted), new CanExecuteRoutedEventHandler(ShowVivaTomeWizardCanExecute));
            // Quick calibration reuses the VivaTome calibration wizard's CanExecute handler, so
            // both are enabled under exactly the same condition.
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ShowWindowVivaTomeQuickCalibration, new ExecutedRoutedEventHandler(VivaTomeQuickCalibrationExecuted), new CanExecuteRoutedEventHandler(ShowVivaTomeCalibrationWizardCanExecute));

            // ApoTome related binding
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ShowApoTomeFocusWizard, new ExecutedRoutedEventHandler(ShowApoTomeFocusWizardExecuted), new CanExecuteRoutedEventHandler(ShowApoTomeFocusWizardCanExecute));
            // The phase wizard is enabled only in the Immediate context, whereas the focus wizard
            // also allows Acquisition; see the two CanExecute handlers below.
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ShowApoTomePhaseWizard, new ExecutedRoutedEventHandler(ShowApoTomePhaseWizardExecuted), new CanExecuteRoutedEventHandler(ShowApoTomePhaseWizardCanExecute));

            // Enabled only for the slide-scan application with an initialized, idle ScanManager.
            ApplicationCommandManager.RegisterClassCommandBinding(ExtendedCommands.ShowWindowAxioScanCalibrationWizard, new ExecutedRoutedEventHandler(ShowWindowAxioScanCalibrationWizardExecuted), new CanExecuteRoutedEventHandler(ShowWindowAxioScanCalibrationWizardCanExecute));
        }

        /// <summary>
        /// One method serves both querying and acting, chosen by dispatchMode. Action modes are
        /// called with e null and must never touch e; CanExecute modes pass the WPF args and write
        /// the answer into e.CanExecute. The target is whichever experiment view model the current
        /// left tool area item names in its DataContext string.
        /// </summary>
        private static void DispatchToCurrentTabItemContext(ExperimentDispatchMode dispatchMode, CanExecuteRoutedEventArgs e)
        {
            // Disabling first means any path that finds no view model, or no matching case, leaves
            // the command disabled. The null check is what lets the Executed handlers pass null.
            if (e != null)
            {
                e.CanExecute = false;
            }

            // The selected item of the left tool area decides which experiment view model receives
            // the command, so the same global command acts on whichever tab is open.
            var currentEntry = ConfigurationManager.Instance.UIConfiguration.LeftToolArea.CurrentItem;
            // With no selected item or an empty DataContext name there is nothing to dispatch to;
            // a CanExecute query then stays disabled.
            if (currentEntry == null || string.IsNullOrEmpty(currentEntry.DataContext as string))
            {
                return;
            }

            // The lookup returns non-null only when the DataContext string is exactly the
            // immediate view model's key. So for any one call, at most one of this block and the
            // transacted block below runs.
            var immediateExperimentViewModel = TryGetImmediateExperimentViewModel(currentEntry.DataContext as string);
            if (immediateExperimentViewModel != null)
            {
                // The immediate view model handles only the live, snap, exposure, white balance
                // and focus modes. Experiment modes match no case here, leaving CanExecute false.
                switch (dispatchMode)
                {
                    // Live works as a toggle: the same command starts live view when it is off and
                    // stops it when it is on.
                    case ExperimentDispatchMode.StartLive:
                        if (!immediateExperimentViewModel.IsLiveRunning)
                        {
                            immediateExperimentViewModel.StartLive();
                        }
                        else
                        {
                            immediateExperimentViewModel.StopLive();
                        }
                        break;
                    case ExperimentDispatchMode.StartSnap:
                        // Snap does not toggle; a second press while a snap is running does
                        // nothing.
                        if (!immediateExperimentViewModel.IsSnapRunning)
                        {
                            immediateExperimentViewModel.StartSnap();
                        }

                        break;
                    case ExperimentDispatchMode.SetExposure:
                        // Auto exposure toggles in the same way as live: start when idle, stop
                        // when running.
                        if (!immediateExperimentViewModel.IsAutoExposureRunning)
                        {
                            immediateExperimentViewModel.StartAutoExposure();
                        }
                        else
                        {
                            immediateExperimentViewModel.StopAutoExposure();
                        }

                        break;
                    case ExperimentDispatchMode.SetWhiteBalance:
                        // White balance is a one-shot call on the active camera view model, with
                        // no running state to check.
                        immediateExperimentViewModel.ActiveCameraViewModel.SetWhiteBalanceAutomatic();

                        break;
                    case ExperimentDispatchMode.FindFocus:
                        if (!immediateExperimentViewModel.IsAutofocusRunning)
                        {
                            immediateExperimentViewModel.StartAutoFocus();
                        }
                        else
                        {
                            immediateExperimentViewModel.StopAutoFocus();
                        }

                        break;
                    // Live is always enabled once an immediate view model is found, because the
                    // one command serves as both start and stop.
                    case ExperimentDispatchMode.CanExecuteLive:
                        e.CanExecute = true;
                        break;
                    case ExperimentDispatchMode.CanExecuteSnap:
                        // Matches the StartSnap action: the command is disabled while a snap runs,
                        // so it is never enabled when pressing it would do nothing.
                        if (!immediateExperimentViewModel.IsSnapRunning)
                        {
                            e.CanExecute = true;
                        }

                        break;
                    case ExperimentDispatchMode.CanExecuteSetExposure:
                        // Here the active camera's auto-exposure capability decides, whereas the
                        // transacted branch always enables exposure.
                        e.CanExecute = immediateExperimentViewModel.ActiveCameraViewModel.IsAutoExposureEnabled;
                        break;
                    case ExperimentDispatchMode.CanExecuteSetWhiteBalance:
                        e.CanExecute = immediateExperimentViewModel.ActiveCameraViewModel.IsWhiteBalanceEnabled;
                        break;
                    case ExperimentDispatchMode.CanExecuteFindFocus:
                        // Focus is enabled exactly when the autofocus control is visible, which
                        // covers both starting and stopping it.
                        e.CanExecute = immediateExperimentViewModel.IsAutofocusVisible;
                        break;

                }
            }

            // Looked up independently of the immediate view model. Because the key comparison is
            // exact, this returns null whenever the immediate one was found.
            var transactedExperimentViewModel = TryGetTransactedExperimentViewModel(currentEntry.DataContext as string);
            if (transactedExperimentViewModel != null)
            {
                switch (dispatchMode)
                {
                    case ExperimentDispatchMode.StartLive:
                        if (!transactedExperimentViewModel.IsLiveRunning)
                        {
                            transactedExperimentViewModel.StartLive();
                        }
                        else
                        {
                            transactedExperimentViewModel.StopLive();
                        }
                        break;
                    case ExperimentDispatchMode.StartSnap:
                        // With the panorama view open, snap becomes a tile acquisition on the
                        // panorama view model instead of a normal snap, and IsSnapRunning is not
                        // consulted.
                        if (transactedExperimentViewModel.PanoramaViewModel.IsPanoramaViewOpen)
                        {
                            // If the panorama does not allow acquisition, the command does
                            // nothing.
                            if (transactedExperimentViewModel.PanoramaViewModel.IsImageAcquisitionAllowed())
                            {
                                transactedExperimentViewModel.PanoramaViewModel.StartTileImageAcquisition();
                            }
                        }
                        else if (!transactedExperimentViewModel.IsSnapRunning)
                        {
                            transactedExperimentViewModel.StartSnap();
                        }
                        break;
                    case ExperimentDispatchMode.SetExposure:
                        if (!transactedExperimentViewModel.IsAutoExposureRunning)
                        {
                            transactedExperimentViewModel.StartAutoExposure();
                        }
                        else
                        {
                            transactedExperimentViewModel.StopAutoExposure();
                        }
                        break;
                    case ExperimentDispatchMode.SetWhiteBalance:
                        // The transacted branch reaches the camera through
                        // AcquisitionModeViewModel.SelectedCameraViewModel rather than
                        // ActiveCameraViewModel.
                        transactedExperimentViewModel.AcquisitionModeViewModel.SelectedCameraViewModel.SetWhiteBalanceAutomatic();
                        break;
                    case ExperimentDispatchMode.FindFocus:
                        if (!transactedExperimentViewModel.IsAutofocusRunning)
                        {
                            transactedExperimentViewModel.StartAutoFocus();
                        }
                        else
                        {
                            transactedExperimentViewModel.StopAutoFocus();
                        }
                        break;
                    case ExperimentDispatchMode.CanExecuteLive:
                        e.CanExecute = true;
                        break;
                    case ExperimentDispatchMode.CanExecuteSnap:
                        // Mirrors the StartSnap action exactly. The command is enabled only when
                        // pressing it would do something: the panorama is open and allows
                        // acquisition, or the panorama is closed and no snap is running.
                        if (transactedExperimentViewModel.PanoramaViewModel.IsPanoramaViewOpen)
                        {
                            if (transactedExperimentViewModel.PanoramaViewModel.IsImageAcquisitionAllowed())
                            {
                                e.CanExecute = true;
                            }
                        }
                        else if (!transactedExperimentViewModel.IsSnapRunning)
                        {
                            e.CanExecute = true;
                        }
                        break;
                    case ExperimentDispatchMode.CanExecuteSetExposure:
                        e.CanExecute = true;
                        break;
                    case ExperimentDispatchMode.CanExecuteSetWhiteBalance:
                        // White balance follows the availability flag of the selected camera, not
                        // an enabled flag as in the immediate branch.
                        e.CanExecute = transactedExperimentViewModel.AcquisitionModeViewModel.SelectedCameraViewModel.IsWhiteBalanceAvailable;
                        break;
                    case ExperimentDispatchMode.CanExecuteFindFocus:
                        e.CanExecute = transactedExperimentViewModel.IsAutofocusVisible;
                        break;
                    case ExperimentDispatchMode.StartExperiment:
                        // Called without rechecking the start conditions; the command reaches this
                        // point only after CanExecuteStartExperiment has enabled it.
                        transactedExperimentViewModel.StartExperiment();
                        break;
                    case ExperimentDispatchMode.CanExecuteStartExperiment:
                        // Start is allowed only when every kind of run is idle (experiment,
                        // continuous, snap, panorama, preview scan, interval validation), start
                        // has not already been clicked, at least one dimension is activated and
                        // the view model is initialized. For example, an initialized view model
                        // with a dimension active but a snap in progress yields false until the
                        // snap ends.
                        e.CanExecute = !transactedExperimentViewModel.IsExperimentRunning && !transactedExperimentViewModel.IsContinuousRunning &&
                            !transactedExperimentViewModel.IsSnapRunning && !transactedExperimentViewModel.IsPanoramaRunning && !transactedExperimentViewModel.IsPreviewScanRunning &&
                            !transactedExperimentViewModel.IsStartExperimentClicked && !transactedExperimentViewModel.IsIntervalValidationRunning &&
                            transactedExperimentViewModel.IsAnyDimensionActivated && transactedExperimentViewModel.IsInitialized;
                        break;

                    case ExperimentDispatchMode.StopExperiment:
                        // Stop, pause and continue recheck their condition before acting, even
                        // though CanExecute already did, so a button state that lags behind cannot
                        // issue a call in the wrong state.
                        if (transactedExperimentViewModel.IsExperimentRunning)
                        {
                            transactedExperimentViewModel.StopExperiment();
                        }
                        break;
                    case ExperimentDispatchMode.CanExecuteStopExperiment:
                        e.CanExecute = transactedExperimentViewModel.IsExperimentRunning;
                        break;

                    case ExperimentDispatchMode.PauseExperiment:
                        // Pause needs a running, unpaused experiment, while continue below needs a
                        // running, paused one, so the two are never enabled together.
                        if (transactedExperimentViewModel.IsExperimentRunning && !transactedExperimentViewModel.IsExperimentPaused)
                        {
                            transactedExperimentViewModel.PauseExperiment();
                        }
                        break;
                    case ExperimentDispatchMode.CanExecutePauseExperiment:
                        // Same condition as the pause action, so the enabled state always matches
                        // whether pause would act.
                        e.CanExecute = transactedExperimentViewModel.IsExperimentRunning && !transactedExperimentViewModel.IsExperimentPaused;
                        break;

                    case ExperimentDispatchMode.ContinueExperiment:
                        if (transactedExperimentViewModel.IsExperimentRunning && transactedExperimentViewModel.IsExperimentPaused)
                        {
                            transactedExperimentViewModel.ContinueExperiment();
                        }
                        break;
                    case ExperimentDispatchMode.CanExecuteContinueExperiment:
                        // Same condition as the continue action; after a pause, this becomes true
                        // and the pause query becomes false.
                        e.CanExecute = transactedExperimentViewModel.IsExperimentRunning && transactedExperimentViewModel.IsExperimentPaused;
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves the view model from the dictionary entry with the same name. That entry must be
        /// an ObjectDataProvider whose Data holds the view model. Returns null for a different
        /// DataContext name, a missing entry, an entry of another type, or Data of another type.
        /// </summary>
        private static ImmediateExperimentViewModel TryGetImmediateExperimentViewModel(string dataContextString)
        {
            if (dataContextString == "ImmediateExperimentViewModel")
            {
                object immediateExperimentViewModelDataProvider = null;
                ObjectNamespaceDictionary.Instance.TryGetValue("ImmediateExperimentViewModel", out immediateExperimentViewModelDataProvider);
                if (immediateExperimentViewModelDataProvider != null)
                {
                    var mainViewModelDataProviderAsDataProvider = immediateExperimentViewModelDataProvider as ObjectDataProvider;
                    if (mainViewModelDataProviderAsDataProvider != null)
                    {
                        return mainViewModelDataProviderAsDataProvider.Data as ImmediateExperimentViewModel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same resolution as the immediate lookup, for the TransactedExperimentViewModel key;
        /// every failure yields null, which the dispatcher treats as having no target.
        /// </summary>
        private static TransactedExperimentViewModel TryGetTransactedExperimentViewModel(string dataContextString)
        {
            if (dataContextString == "TransactedExperimentViewModel")
            {
                object transactedExperimentViewModelDataProvider = null;
                ObjectNamespaceDictionary.Instance.TryGetValue("TransactedExperimentViewModel", out transactedExperimentViewModelDataProvider);
                if (transactedExperimentViewModelDataProvider != null)
                {
                    var mainViewModelDataProviderAsDataProvider = transactedExperimentViewModelDataProvider as ObjectDataProvider;
                    if (mainViewModelDataProviderAsDataProvider != null)
                    {
                        return mainViewModelDataProviderAsDataProvider.Data as TransactedExperimentViewModel;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Enabled only when a device manager is available and the active hardware context exists
        /// with Id Immediate; a missing context disables the command.
        /// </summary>
        private static void ApplyHardwareSettingFromParameterCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool isEnabled = ApplicationContext.Current.IsDeviceManagerAvailable;
            if (isEnabled)
            {
                HardwareContext activeContext = Zenlelio.Micro.Devices.HardwareAllocator.Instance.ActiveContext;
                isEnabled = (activeContext != null) && (activeContext.Id == "Immediate");
            }
            e.CanExecute = isEnabled;
        }

        /// <summary>
        /// Applies persisted hardware context config (Object and Camera settings) 
        /// </summary>
        private static void ApplyHardwareSettingFromParameterExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be a string. Any other type becomes null here, and the
            // method returns without applying anything.
            string hardwareSetting = e.Parameter as string;
            if (!ApplicationContext.Current.IsDeviceManagerAvailable || string.IsNullOrEmpty(hardwareSetting))
            {
                return;
            }
            // Splits on the pipe without removing empty entries, so "A|" yields two entries, the
            // second empty. Entries whose extension matches neither setting type are ignored.
            string[] parameters = hardwareSetting.Split(new string[] { "|" }, StringSplitOptions.None);
            if (parameters == null || parameters.Length < 1)
            {
                return;
            }

            string settingFile = null;
            string objectSettingFile = null;
            // Each entry is classified by its extension, compared case-sensitively with the two
            // known extensions. If several entries share an extension, the last one wins: for
            // "A|B" where both end in the hardware setting extension, settingFile becomes B.
            foreach (string settingString in parameters)
            {
                var ext = System.IO.Path.GetExtension(settingString);
                if (ext == Micro.Devices.HardwareSetting.Extension)
                {
                    settingFile = settingString;
                }
                else if (ext == Micro.Devices.Cameras.CameraSetting.Extension)
                {
                    objectSettingFile = settingString;
                }
            }

            // Either file name is still null when no entry carried its extension; both values are
            // passed on as found.
            Micro.Devices.DeviceManager.Instance.ApplySettings(settingFile, objectSettingFile);
        }

        private static void RunAutofocusExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Looks up the SoftwareAutofocus device by location on the current microscope. If
            // there is no microscope, or the device is missing or of another type, the command
            // does nothing.
            SoftwareAutofocus fokusDevice = null;
            if (Microscope.Instance != null)
            {
                fokusDevice = Microscope.Instance.GetDeviceByLocation("SoftwareAutofocus") as SoftwareAutofocus;
            }
            if (fokusDevice != null)
            {
                fokusDevice.StartAutofocus();
            }
        }

        /// <summary>
        /// stop autofocus
        /// </summary>
        private static void StopAutoFocusExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Same lookup as RunAutofocusExecuted, so stop always addresses the device that start
            // used.
            SoftwareAutofocus fokusDevice = null;
            if (Microscope.Instance != null)
            {
                fokusDevice = Microscope.Instance.GetDeviceByLocation("SoftwareAutofocus") as SoftwareAutofocus;
            }
            if (fokusDevice != null)
            {
                fokusDevice.StopAutofocus();
            }
        }

        private static void ShowWindowAutofocusExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the autofocus tool window by name; no CanExecute handler is bound, so it is
            // not gated on hardware state here.
            ApplicationContext.ShowWindow("AutofocusWindow");
        }

        /// <summary>
        /// Sets CanExecute only when the microscope is initialized and present. Otherwise
        /// e.CanExecute is left untouched at its default of false unless another handler set it.
        /// </summary>
        private static void ShowDualCameraCalibrationWizardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Micro.Devices.DeviceManager deviceManager = Micro.Devices.DeviceManager.Instance;
            if (deviceManager.IsMicroscopeInitialized && Micro.Devices.Microscope.Instance != null)
            {
                e.CanExecute = MultiImagingDeviceHelper.Instance.IsDualCameraAvailable;
            }
        }

        #region VivaTome

        /// <summary>
        /// If the microscope is initialized and device VivaTome exists, then command is enabled.
        /// </summary>
        private static void ShowVivaTomeCalibrationWizardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Micro.Devices.DeviceManager deviceManager = Micro.Devices.DeviceManager.Instance;
            Micro.Devices.Microscope microscope = Micro.Devices.Microscope.Instance;

            // This handler also gates the quick calibration window, which is bound to it in
            // Initialize.
            e.CanExecute = deviceManager.IsMicroscopeInitialized && microscope != null && microscope.HasDevice("VivaTome");
        }

        private static void ShowVivaTomeWizardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Micro.Devices.DeviceManager deviceManager = Micro.Devices.DeviceManager.Instance;
            Micro.Devices.Microscope microscope = Micro.Devices.Microscope.Instance;

            // Adds a context rule to the calibration condition: the active hardware context must
            // exist and have Id Immediate or Acquisition.
            e.CanExecute = deviceManager.IsMicroscopeInitialized && microscope != null && microscope.HasDevice("VivaTome")
                           && Zenlelio.Micro.Devices.HardwareAllocator.Instance.ActiveContext != null
                           && (Zenlelio.Micro.Devices.HardwareAllocator.Instance.ActiveContext.Id == "Immediate" || Zenlelio.Micro.Devices.HardwareAllocator.Instance.ActiveContext.Id == "Acquisition");

        }

        private static void ShowVivaTomeCalibrationWizardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Opened as a wizard through ApplicationContext.Current, while quick calibration below
            // is opened as a window through the static ShowWindow.
            ApplicationContext.Current.ShowWizard("VivaTomeCalibration");
        }

        private static void ShowVivaTomeWizardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationContext.Current.ShowWizard("VivaTome");
        }

        private static void VivaTomeQuickCalibrationExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Shares its enabled condition with the calibration wizard.
            ApplicationContext.ShowWindow("VivaTomeQuickCalibration");
        }

        #endregion

        #region Apoptome

        private static void ShowApoTomeFocusWizardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationContext.Current.ShowWizard("ApoTomeFocus");
        }

        private static void ShowApoTomePhaseWizardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationContext.Current.ShowWizard("ApoTomePhase");
        }

        private static void ShowApoTomeFocusWizardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Micro.Devices.DeviceManager deviceManager = Micro.Devices.DeviceManager.Instance;
            Micro.Devices.Microscope microscope = Micro.Devices.Microscope.Instance;
            // Enablement first needs an initialized microscope with an ApoTome device; the active
            // context is read only after that check passes, and must be Immediate or Acquisition.
            bool enable = deviceManager.IsMicroscopeInitialized && microscope != null && microscope.HasDevice("ApoTome");

            if (enable)
            {
                HardwareContext context = HardwareAllocator.Instance.ActiveContext;
                enable = context != null && (context.Id == "Immediate" || context.Id == "Acquisition");
            }

            e.CanExecute = enable;
        }

        private static void ShowApoTomePhaseWizardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            Micro.Devices.DeviceManager deviceManager = Micro.Devices.DeviceManager.Instance;
            Micro.Devices.Microscope microscope = Micro.Devices.Microscope.Instance;
            bool enable = deviceManager.IsMicroscopeInitialized && microscope != null && microscope.HasDevice("ApoTome");

            if (enable)
            {
                HardwareContext context = HardwareAllocator.Instance.ActiveContext;
                // Stricter than the focus wizard: only the Immediate context enables the phase
                // wizard.
                enable = context != null && context.Id == "Immediate";
            }

            e.CanExecute = enable;
        }

        #endregion

        #region Axioscan

        private static void ShowWindowAxioScanCalibrationWizardCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Starts disabled and returns early at each failed condition, so CanExecute becomes
            // true only after all three checks pass.
            e.CanExecute = false;
            // The exact runtime type must be SlideScanApplication; a subclass of it fails this
            // comparison.
            if (ApplicationTypeManager.Instance.EnabledApplication == null || ApplicationTypeManager.Instance.EnabledApplication.GetType() != typeof(Micro.Application.SlideScanApplication))
            {
                return;
            }

            if (!Micro.Acquisition.ScanManager.Instance.IsInitialized)
            {
                return;
            }

            // A running scan or preview scan disables the calibration wizard.
            if (Micro.Acquisition.ScanManager.Instance.IsScanRunning || Micro.Acquisition.ScanManager.Instance.IsPreviewScanRunning)
            {
                return;
            }

            e.CanExecute = true;
        }

        private static void ShowWindowAxioScanCalibrationWizardExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationContext.Current.ShowWizard("SlideScannerCalibration", null);
        }
	    #endregion

        #region AcquisitionGlobalCommands

        private static void GlobalStartLiveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Action handlers pass null for e; the dispatcher reads e only in CanExecute modes.
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.StartLive, null);
        }

        private static void GlobalStartLiveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // CanExecute handlers pass their args so the dispatcher can write the result into
            // them.
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.CanExecuteLive, e);
        }

        private static void GlobalStartSnapExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.StartSnap, null);
        }

        private static void GlobalStartSnapCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.CanExecuteSnap, e);
        }

        private static void GlobalSetExposureExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.SetExposure, null);
        }

        private static void GlobalSetExposureCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.CanExecuteSetExposure, e);
        }

        private static void GlobalSetWhiteBalanceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.SetWhiteBalance, null);
        }

        private static void GlobalSetWhiteBalanceCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.CanExecuteSetWhiteBalance, e);
        }

        private static void GlobalFindFocusExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.FindFocus, null);
        }

        private static void GlobalFindFocusCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.CanExecuteFindFocus, e);
        }

        private static void StartExperimentExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Experiment commands take effect only when the transacted view model is current; with
            // the immediate one they are neither enabled nor acted on.
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.StartExperiment, null);
        }

        private static void StartExperimentCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.CanExecuteStartExperiment, e);
        }

        private static void StopExperimentExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.StopExperiment, null);
        }

        private static void StopExperimentCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.CanExecuteStopExperiment, e);
        }

        private static void PauseExperimentExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.PauseExperiment, null);
        }

        private static void PauseExperimentCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.CanExecutePauseExperiment, e);
        }

        private static void ContinueExperimentExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.ContinueExperiment, null);
        }

        private static void ContinueExperimentCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            DispatchToCurrentTabItemContext(ExperimentDispatchMode.CanExecuteContinueExperiment, e);
        }
        
		/// <summary>
        /// Handler to execute validation rules manager
        /// </summary>
        private static void ToolsValidationRulesManagerExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens the validation rules manager window by name; no CanExecute handler is bound
            // for this command.
            ApplicationContext.ShowWindow("ValidationRulesManager");
        }

        #endregion
        
        /// <summary>
        /// Each action mode has a CanExecute counterpart, and the dispatcher tells them apart only
        /// by switch case. A new command needs a case in each view model block it should reach;
        /// otherwise it stays disabled and does nothing.
        /// </summary>
        private enum ExperimentDispatchMode
        {
            StartLive,
            StartSnap,
            SetExposure,
            SetWhiteBalance,
            FindFocus,
            CanExecuteLive,
            CanExecuteSetExposure,
            CanExecuteSetWhiteBalance,
            CanExecuteSnap,
            CanExecuteFindFocus,
            StartExperiment,
            CanExecuteStartExperiment,
            StopExperiment,
            CanExecuteStopExperiment,
            PauseExperiment,
            CanExecutePauseExperiment,
            ContinueExperiment,
            CanExecuteContinueExperiment
        }
    }
}
