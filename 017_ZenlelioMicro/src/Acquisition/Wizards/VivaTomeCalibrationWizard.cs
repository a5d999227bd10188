/*
 * Runs a three-step calibration wizard. A VivaTomeCalibrationWizardCore, created in the
 * constructor, does the hardware and calculation work, while this class owns the UI side: the
 * image document container, the device view models, the overlay graphics handler and the two
 * commands. InitializeCore must run before the steps are used. It initializes the core, builds the
 * document container from the image the core selects, creates the graphics handler on that
 * container's 2D view, and adds the alignment, factor and calculation steps, undoing earlier
 * stages when a later one fails. Switching between the live image and a loaded test image rebuilds
 * the document container and re-attaches the graphics handler to the new view. Finishing stores a
 * new calibration built from the core's images, closing undoes the core and graphics setup, and
 * Dispose releases the view models and the core.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.VivaTome;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// This class implements the wizard for calibrating a VivaTome instrument.
    /// </summary>
    [WizardAttribute("VivaTomeCalibration")]
    public class VivaTomeCalibrationWizard : WizardBase, IDisposable
    {
        ///////////////////////////////////////////////////////////////////////
        // private fields
        ///////////////////////////////////////////////////////////////////////
        private readonly string LocalizedProgress;

        /// <summary>
        /// Set by the first Dispose(bool) call, so every later call does nothing.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Replaced, never changed in place, each time SetImageDocument gets past its template
        /// lookup; Image2dView always reads its viewer from whichever container is current.
        /// </summary>
        private DocumentContainer documentContainer;

        /// <summary>
        /// These device view models are created lazily by their property getters and released in
        /// Dispose(bool).
        /// </summary>
        private CameraViewModel cameraViewModel;
        private VivaTomeViewModel vivatomeViewModel;
        private ObjectiveViewModel objectiveViewModel;
        private HXP120ShutterViewModel hxp120ShutterViewModel;

        /// <summary>
        /// Created together in InitializeWizardSteps and set back to null in OnWizardClosing.
        /// </summary>
        private VivaTomeAlignmentCalibrationStep alignmentCalibrationStep;
        private VivaTomeFactorCalibrationStep factorCalibrationStep;
        private VivaTomeCalculationStep calculationStep;

        /// <summary>
        /// Backing field for IsRasterActivationEnabled only; the raster display state itself is
        /// kept by the core and exposed through IsRasterActivated.
        /// </summary>
        private bool isRasterActivationEnabled = false;

        private RelayCommand openFileDialogCommand;
        private RelayCommand saveCalibrationInputCommand;

        /// <summary>
        /// ReinitializeDocumentContainer can overwrite this with the value the core's
        /// SelectImageSource returns, so it reflects the source actually shown rather than the last
        /// request.
        /// </summary>
        private bool isTestImageDisplayed = false;
        /// <summary>
        /// Holds whatever GetFilePath returned, which is null after the dialog was cancelled.
        /// </summary>
        private string testImagePath;
        private bool isTestImageDisplayEnabled = false;

        /// <summary>
        /// Created on the first read of CalibrationFunctionParameters and reused afterwards, with
        /// its Function refreshed on every read.
        /// </summary>
        private FunctionViewModel calibrationFunctionViewModel;

        ///////////////////////////////////////////////////////////////////////
        // public constructors and finalizers
        ///////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public VivaTomeCalibrationWizard()
            : base(typeof(VivaTomeCalibrationMainControl), Localizer.Instance.GetString("Wizards_VivaTomeCalibration", "VivaTome Calibration Wizard"))
        {
            // Both commands ignore their parameter and only call the matching private handler.
            this.openFileDialogCommand = new RelayCommand((object arg) =>
            {
                this.OpenFileDialogCommandHandler();
            });

            this.saveCalibrationInputCommand = new RelayCommand((object arg) =>
            {
                SaveCalibrationInputCommandHandler();
            });

            // The core exists from construction until Dispose, so the null checks on WizardCore
            // elsewhere only matter after disposal.
            WizardCore = new VivaTomeCalibrationWizardCore();
            // Used as the prefix of the progress text built in WizardCore_ProgressChanged.
            LocalizedProgress = Localizer.Instance.GetString("VivaTomeCalibrationWizard_Progress", "Progress");
        }

        ///////////////////////////////////////////////////////////////////////
        // public properties
        ///////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Gets the wizard core to which all hardware and calibration
        /// functionality of this wizard is delegated.
        /// </summary>
        public VivaTomeCalibrationWizardCore WizardCore { get; private set; }

        /// <summary>
        /// Gets the document container used as the data context for the main control.
        /// </summary>
        public DocumentContainer DocumentContainer
        {
            get
            {
                return this.documentContainer;
            }

            private set
            {
                this.documentContainer = value;
                // Raised on every assignment without an equality check, which is what makes the
                // main control rebind after each container rebuild.
                OnPropertyChanged("DocumentContainer");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the options control of
        /// the main control is collapsed or expanded. (Forwarded to
        /// <see cref="WizardCore"/>).
        /// </summary>
        public bool IsOptionsControlCollapsed
        {
            get
            {
                // Returns false once the core has been disposed and released.
                return WizardCore != null && WizardCore.IsOptionsControlCollapsed;
            }

            set
            {
                // The notification is raised only when the value actually changes in the core.
                if (WizardCore != null && WizardCore.IsOptionsControlCollapsed != value)
                {
                    WizardCore.IsOptionsControlCollapsed = value;
                    OnPropertyChanged("IsOptionsControlCollapsed");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the raster/grid is currently displayed.
        /// (Forwarded to <see cref="WizardCore"/>).
        /// </summary>
        public bool IsRasterActivated
        {
            get
            {
                return WizardCore != null && WizardCore.IsRasterDisplayActivated;
            }

            set
            {
                // No notification is raised here; WizardCore_PropertyChanged forwards the core's
                // IsRasterDisplayActivated notification as IsRasterActivated, so changes made
                // inside the core reach the UI the same way.
                if (WizardCore != null && WizardCore.IsRasterDisplayActivated != value)
                {
                    WizardCore.IsRasterDisplayActivated = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the raster/grid checkbox is enabled or disabled.
        /// </summary>
        public bool IsRasterActivationEnabled
        {
            get
            {
                return this.isRasterActivationEnabled;
            }

            set
            {
                if (this.isRasterActivationEnabled != value)
                {
                    this.isRasterActivationEnabled = value;
                    OnPropertyChanged("IsRasterActivationEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the test image
        /// is displayed (instead of the live image).
        /// </summary>
        public bool IsTestImageDisplayed
        {
            get
            {
                return this.isTestImageDisplayed;
            }

            set
            {
                // Assigning the current value does nothing, which is why
                // OpenFileDialogCommandHandler clears the field first to force a rebuild.
                if (this.isTestImageDisplayed != value)
                {
                    this.isTestImageDisplayed = value;
                    // Runs before the notification so that bindings read the value left behind by
                    // ReinitializeDocumentContainer, which may differ from the value requested.
                    ReinitializeDocumentContainer();
                    OnPropertyChanged("IsTestImageDisplayed");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the test image display checkbox is enabled or disabled.
        /// </summary>
        public bool IsTestImageDisplayEnabled
        {
            get
            {
                return this.isTestImageDisplayEnabled;
            }

            set
            {
                if (this.isTestImageDisplayEnabled != value)
                {
                    this.isTestImageDisplayEnabled = value;
                    OnPropertyChanged("IsTestImageDisplayEnabled");
                }
            }
        }

        /// <summary>
        /// Gets the path of the displayed image file of the optional test image.
        /// </summary>
        public string TestImagePath
        {
            get
            {
                return this.testImagePath;
            }

            set
            {
                if (this.testImagePath != value)
                {
                    this.testImagePath = value;
                    OnPropertyChanged("TestImagePath");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether an HXP120 shutter device is available.
        /// </summary>
        public bool IsHxp120ShutterAvailable
        {
            get
            {
                // Computed on every read from the core's device; no change notification is raised
                // for it.
                return this.Hxp120Shutter != null;
            }
        }

        /// <summary>
        /// Gets the <see cref="ImageProcessingFunction"/> object that describes
        /// the calibration process. (Forwarded to <see cref="WizardCore"/>).
        /// </summary>
        public ImageProcessingFunction CalibrationFunction
        {
            get
            {
                return WizardCore != null ? WizardCore.CalibrationFunction : null;
            }
        }

        /// <summary>
        /// Gets parameter view model for <see cref="CalibrationFunction"/>.
        /// </summary>
        public object CalibrationFunctionParameters
        {
            get
            {
                // Refreshed on every read so the returned parameters follow the core's current
                // CalibrationFunction.
                this.UpdateCalibrationFunctionViewModel();
                return this.calibrationFunctionViewModel.Parameters;
            }
        }

        /// <summary>
        /// Keeps a single FunctionViewModel and only swaps its Function, so at most one view model
        /// is ever created.
        /// </summary>
        private void UpdateCalibrationFunctionViewModel()
        {
            if (this.calibrationFunctionViewModel == null)
            {
                // create new view model
                this.calibrationFunctionViewModel = new FunctionViewModel(this.CalibrationFunction, false);
            }
            else
            {
                // update existing view model
                this.calibrationFunctionViewModel.Function = this.CalibrationFunction;
            }
        }

        /// <summary>
        /// Gets the hxp120 shutter view model.
        /// </summary>
        /// <value>The hxp120 shutter view model.</value>
        public HXP120ShutterViewModel Hxp120ShutterViewModel
        {
            get
            {
                // When no shutter device is present this returns null, and creation is tried again
                // on the next read.
                if (this.hxp120ShutterViewModel == null && this.Hxp120Shutter != null)
                {
                    this.hxp120ShutterViewModel = new HXP120ShutterViewModel();
                    this.hxp120ShutterViewModel.Device = this.Hxp120Shutter;
                }

                return this.hxp120ShutterViewModel;
            }
        }

        /// <summary>
        /// Gets the camera view model.
        /// </summary>
        public CameraViewModel CameraViewModel
        {
            get
            {
                // The camera is bound at the first read; the cached view model keeps that device
                // afterwards.
                if (this.cameraViewModel == null && this.WizardCore != null)
                {
                    this.cameraViewModel = new CameraViewModel();
                    this.cameraViewModel.Device = this.WizardCore.Camera;
                }

                return this.cameraViewModel;
            }
        }

        /// <summary>
        /// Gets the objective changer view model.
        /// </summary>
        public ObjectiveViewModel ObjectiveViewModel
        {
            get
            {
                // Unlike the shutter view model, this one is created whether or not Objective is
                // null.
                if (this.objectiveViewModel == null)
                {
                    this.objectiveViewModel = new ObjectiveViewModel();
                    this.objectiveViewModel.Device = this.Objective;
                }

                return this.objectiveViewModel;
            }
        }

        /// <summary>
        /// Gets the VivaTome view model.
        /// </summary>
        public VivaTomeViewModel VivatomeViewModel
        {
            get
            {
                // Built once. The shutter, grid changer and filter changer sub-view models each
                // get a newly constructed device on which ConnectComplete is called before
                // assignment, while the main Device comes from the core.
                if (this.vivatomeViewModel == null)
                {
                    this.vivatomeViewModel = new VivaTomeViewModel();

                    VivaTomeShutter shutter = new VivaTomeShutter();
                    shutter.ConnectComplete();
                    VivaTomeShutterViewModel shutterViewModel = new VivaTomeShutterViewModel();
                    shutterViewModel.Device = shutter;
                    this.vivatomeViewModel.Shutter = shutterViewModel;

                    VivaTomeGridChanger gridChanger = new VivaTomeGridChanger();
                    gridChanger.ConnectComplete();
                    VivaTomeGridChangerViewModel gridChangerViewModel = new VivaTomeGridChangerViewModel();
                    gridChangerViewModel.Device = gridChanger;
                    this.vivatomeViewModel.GridChanger = gridChangerViewModel;

                    VivaTomeFilterChanger filterChanger = new VivaTomeFilterChanger();
                    filterChanger.ConnectComplete();
                    VivaTomeFilterChangerViewModel filterChangerViewModel = new VivaTomeFilterChangerViewModel();
                    filterChangerViewModel.Device = filterChanger;
                    this.vivatomeViewModel.FilterChanger = filterChangerViewModel;

                    // Reuses the lazily created shutter view model, which is null when the core
                    // has no such shutter.
                    this.vivatomeViewModel.HXP120Shutter = this.Hxp120ShutterViewModel;

                    // Device is assigned last, after every sub-view model is in place.
                    this.vivatomeViewModel.Device = this.VivaTome;
                }

                return this.vivatomeViewModel;
            }
        }

        /// <summary>
        /// Gets the open file dialog command.
        /// </summary>
        /// <value>The open file dialog command.</value>
        public System.Windows.Input.ICommand OpenFileDialogCommand
        {
            get
            {
                return this.openFileDialogCommand;
            }
        }

        /// <summary>
        /// Gets the command that saves the calibration input.
        /// </summary>
        /// <value>The save calibration input command.</value>
        public System.Windows.Input.ICommand SaveCalibrationInputCommand
        {
            get
            {
                return this.saveCalibrationInputCommand;
            }
        }

        /// <summary>
        /// Created in InitializeCore once the document container exists; released in
        /// OnWizardClosing or when step initialization fails.
        /// </summary>
        internal VivaTomeCalibrationWizardGraphicsHandler GraphicsHandler { get; private set; }

        /// <summary>
        /// Requires DocumentContainer to be set. It yields null when the viewer registered for
        /// Image2dViewModel is of another type.
        /// </summary>
        internal Image2dViewModel Image2dView
        {
            get
            {
                return this.DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer as Image2dViewModel;
            }
        }

        private ObjectiveChanger Objective
        {
            get
            {
                return this.WizardCore != null ? this.WizardCore.Objective : null;
            }
        }

        private HXP120Shutter Hxp120Shutter
        {
            get
            {
                return this.WizardCore != null ? this.WizardCore.Hxp120Shutter : null;
            }
        }

        private VivaTomeHardware VivaTome
        {
            get
            {
                return this.WizardCore != null ? this.WizardCore.VivaTome : null;
            }
        }

        /// <summary>
        /// Reports problems as a Warning-type UserInformation in LocalEventLog instead of showing a
        /// blocking dialog.
        /// </summary>
        internal void DisplayError(string message)
        {
            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, message));
        }

        ///////////////////////////////////////////////////////////////////////
        // public members
        ///////////////////////////////////////////////////////////////////////

        #region Protected methods
        protected override InitializeWizardResult InitializeCore()
        {
            // An Error status aborts with RemoveWizard. A Warning status is kept and reported only
            // after every later stage has succeeded.
            VivaTomeCalibrationWizardResult result = this.WizardCore.Initialize();

            if (result.Status == VivaTomeCalibrationWizardStatus.Error)
            {
                return new InitializeWizardResult(
                    hint: WizardCallerHint.RemoveWizard,
                    message: Localizer.Instance.GetStringFormat(
                        "VivaTomeCalibrationWizard_ErrorInitializationGeneral",
                        "An initialization error occurred: {0}",
                        result.Message));
            }

            // Depends on the core being initialized, because the image comes from the core's
            // SelectImageSource; on failure only the core has been set up, so only the core is
            // undone.
            if (!InitializeDocumentContainer())
            {
                if (this.WizardCore != null)
                {
                    this.WizardCore.Uninitialize();
                }


                return new InitializeWizardResult(
                    hint: WizardCallerHint.RemoveWizard,
                    message: Localizer.Instance.GetString(
                        "VivaTomeCalibrationWizard_ErrorInitializationLiveImage",
                        "The live image display could not be initialized."));
            }
            // Must follow the document container, because the handler is given the container's
            // Image2dView.
            this.GraphicsHandler = new VivaTomeCalibrationWizardGraphicsHandler(this.WizardCore, this.Image2dView);
            this.GraphicsHandler.Initialize();

            // On failure both the core and the newly created graphics handler are undone before
            // the wizard is removed.
            if (!InitializeWizardSteps())
            {
                if (this.WizardCore != null)
                {
                    this.WizardCore.Uninitialize();
                }

                if (this.GraphicsHandler != null)
                {
                    this.GraphicsHandler.Uninitialize();
                    this.GraphicsHandler = null;
                }


                return new InitializeWizardResult(
                    hint: WizardCallerHint.RemoveWizard,
                    message: Localizer.Instance.GetString(
                        "VivaTomeCalibrationWizard_ErrorInitializationWizardSteps",
                        "The wizard steps could not be initialized."));
            }


            // Unsubscribing first means a handler is never attached twice if InitializeCore runs
            // again on the same instance.
            if (this.WizardCore != null)
            {
                this.WizardCore.ProgressChanged -= WizardCore_ProgressChanged;
                this.WizardCore.PropertyChanged -= WizardCore_PropertyChanged;

                this.WizardCore.ProgressChanged += WizardCore_ProgressChanged;
                this.WizardCore.PropertyChanged += WizardCore_PropertyChanged;
            }

            // A warning from the core does not stop the wizard; the caller is asked to show its
            // message.
            if (result.Status == VivaTomeCalibrationWizardStatus.Warning)
            {
                return new InitializeWizardResult(
                    hint: WizardCallerHint.ShowMessage,
                    message: result.Message);
            }

            // A default result means initialization succeeded and there is no message.
            return new InitializeWizardResult();
        }

        /// <summary>
        /// Stores a calibration only when the core holds a valid calibration image; otherwise
        /// finishing returns without saving anything.
        /// </summary>
        protected override FinishWizardResult FinishWizardCore()
        {
            if (this.WizardCore != null && this.WizardCore.IsCalibrationImageValid)
            {
                // Any existing calibration of this type is closed before the new one is created
                // and added.
                VivatomeCalibration vivatomeCalibration =
                    CalibrationManager.Instance.GetCalibrationFor<VivatomeCalibration>();
                if (vivatomeCalibration != null)
                {
                    vivatomeCalibration.Close();
                }

                // The new calibration takes both the calibration image and the fluorescent chart
                // image from the core; the using block disposes this local instance after
                // AddCalibration has returned.
                using (VivatomeCalibration newCalibration =
                    new VivatomeCalibration()
                    {
                        CalibrationImage = this.WizardCore.CalibrationImage,
                        FluorescentChartImage = this.WizardCore.FluorescentChartImage
                    })
                {
                    // Called before AddCalibration so the stored calibration carries the current
                    // component id and property list.
                    newCalibration.RefreshComponentIdAndPropertyListFromCurrent();

                    CalibrationManager.Instance.AddCalibration(newCalibration);
                }
            }

            return new FinishWizardResult();
        }

        /// <summary>
        /// Cancel is refused whenever the base check refuses. Otherwise confirmation is asked only
        /// when a valid calibration image would be lost.
        /// </summary>
        protected override bool ValidateCancelCore()
        {
            if (!base.ValidateCancelCore())
            {
                return false;
            }

            // ask for explicit confirmation if the new calibration was not saved (i.e. added to calibration database)

            if (this.WizardCore != null && this.WizardCore.IsCalibrationImageValid)
            {
                MessageBoxResult result =
                    ExtendedMessageBox.Show(
                        Localizer.Instance.GetString("VivaTomeCalibrationWizard_MessageDiscardCalibration", "Do you really want to discard the new calibration?"),
                        Title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                // Any answer other than Yes keeps the wizard open.
                if (result != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Undoes what InitializeCore and SetImageDocument set up: it restores the range indicator,
        /// detaches from the core, uninitializes the core and graphics handler, and drops the
        /// steps.
        /// </summary>
        protected override void OnWizardClosing(WizardCloseOptions closeOptions)
        {
            base.OnWizardClosing(closeOptions);

            if (this.WizardCore != null)
            {
                // OriginalIsRangeIndicatorActive is non-null only after SetImageDocument recorded
                // it, so the display setting is restored only when it was forced on.
                if (this.WizardCore.OriginalIsRangeIndicatorActive != null && this.Image2dView != null && this.Image2dView.DisplaySetting != null)
                {
                    this.Image2dView.DisplaySetting.ShowRangeIndicator = this.WizardCore.OriginalIsRangeIndicatorActive.Value;
                }

                // Handlers are removed before Uninitialize, so progress or property changes raised
                // while the core shuts down no longer reach this wizard.
                this.WizardCore.ProgressChanged -= WizardCore_ProgressChanged;
                this.WizardCore.PropertyChanged -= WizardCore_PropertyChanged;

                this.WizardCore.Uninitialize();
            }

            if (this.GraphicsHandler != null)
            {
                this.GraphicsHandler.Uninitialize();
                this.GraphicsHandler = null;
            }

            // New step instances are created by InitializeWizardSteps if InitializeCore runs
            // again.
            this.alignmentCalibrationStep = null;
            this.factorCalibrationStep = null;
            this.calculationStep = null;
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Releases managed members through Dispose(true) and then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls are no-ops because of the disposed flag. With disposing false nothing is
        /// released and only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.cameraViewModel != null)
                    {
                        this.cameraViewModel.Dispose();
                        this.cameraViewModel = null;
                    }

                    if (this.vivatomeViewModel != null)
                    {
                        this.vivatomeViewModel.Dispose();
                        this.vivatomeViewModel = null;
                    }

                    if (this.objectiveViewModel != null)
                    {
                        this.objectiveViewModel.Dispose();
                        this.objectiveViewModel = null;
                    }

                    if (this.hxp120ShutterViewModel != null)
                    {
                        this.hxp120ShutterViewModel.Dispose();
                        this.hxp120ShutterViewModel = null;
                    }

                    // After this WizardCore is null, so the forwarding properties return false or
                    // null, and CameraViewModel and Hxp120ShutterViewModel stop creating view
                    // models.
                    if (this.WizardCore != null)
                    {
                        this.WizardCore.Dispose();
                        this.WizardCore = null;
                    }
                }

                this.disposed = true;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Shows a modal open dialog owned by the main window and returns the chosen path, or null
        /// when the dialog does not end with true.
        /// </summary>
        private static string GetFilePath()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CommonPictures);
            openFileDialog.Title = "Open Image";
            openFileDialog.Multiselect = false;
            CommonFileDialogFilterCollection filterCollection = new CommonFileDialogFilterCollection();
            FileTypeInfoPool.AddGroupedCommonFileFilters(filterCollection, FileTypeUsage.Load);
            FileTypeInfoPool.AddCommonFileFilters(filterCollection, FileTypeUsage.Load);
            // FilterIndex is one-based, so 1 preselects the first entry added to the collection
            // rather than the trailing All files entry.
            const int filterIndex = 1;
            // Appended last so any file can still be picked when no importer filter matches its
            // extension.
            CommonFileDialogFilter commonFileDialogFilter = new CommonFileDialogFilter("All files", "*.*");
            filterCollection.Add(commonFileDialogFilter);
            openFileDialog.FilterIndex = filterIndex;
            openFileDialog.Filter = filterCollection.ToString();
            bool? dialogResult = openFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow);

            if (dialogResult == true)
            {
                return openFileDialog.FileName;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null, empty or missing path. It also returns null for load failures
        /// raised as FileNotFoundException or ArgumentException, which are logged through
        /// DisplayError. Any other exception from Open reaches the caller.
        /// </summary>
        private ImageDocument OpenImage(string fileName)
        {
            // check filename exists
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
            {
                return null;
            }


            ImageDocument imageDocument = new ImageDocument();

            try
            {
                imageDocument.Open(fileName);
            }
            catch (FileNotFoundException e)
            {
                this.DisplayError("Failed to open file '" + fileName + "'.\nMessage: " + e.Message);
                return null;
            }
            catch (ArgumentException e)
            {
                this.DisplayError("Failed to open file '" + fileName + "'.\nMessage: " + e.Message);
                return null;
            }

            return imageDocument;
        }

        /// <summary>
        /// Passes false, so no test image is requested; the returned flag is not used because
        /// isTestImageDisplayed still starts as false here.
        /// </summary>
        private bool InitializeDocumentContainer()
        {
            ImageDocument image;
            this.WizardCore.SelectImageSource(false, out image);

            return SetImageDocument(image);
        }

        /// <summary>
        /// Every step constructor receives this wizard. An ArgumentException from any of them
        /// returns false before AddStep runs, so steps are never added partially.
        /// </summary>
        private bool InitializeWizardSteps()
        {
            VivaTomeCalibrationWizard thisWizard = this;

            try
            {
                this.alignmentCalibrationStep = new VivaTomeAlignmentCalibrationStep(
                    thisWizard,
                    typeof(VivaTomeAlignmentCalibrationControl),
                    Localizer.Instance.GetString("VivaTomeCalibrationWizard_Step1Title", "Camera and Pattern Alignment"));

                this.factorCalibrationStep = new VivaTomeFactorCalibrationStep(
                    thisWizard,
                    typeof(VivaTomeFactorCalibrationControl),
                    Localizer.Instance.GetString("VivaTomeCalibrationWizard_Step2Title", "Factor Calibration"));

                this.calculationStep = new VivaTomeCalculationStep(
                    thisWizard,
                    typeof(VivaTomeCalculationControl),
                    Localizer.Instance.GetString("VivaTomeCalibrationWizard_Step3Title", "Calculation"));
            }
            catch (ArgumentException)
            {
                return false;
            }

            // Steps are added only after all three were created, in the order alignment, factor
            // calibration, calculation.
            AddStep(this.alignmentCalibrationStep);
            AddStep(this.factorCalibrationStep);
            AddStep(this.calculationStep);

            return true;
        }

        /// <summary>
        /// Removes overlay graphics from the current view and swaps in the image chosen by the
        /// core. It then points the graphics handler at the new view and shows the graphics again.
        /// </summary>
        private void ReinitializeDocumentContainer()
        {
            ImageDocument image = null;

            // Removing the graphics before the container is replaced keeps them from being left on
            // the old view.
            if (this.GraphicsHandler != null)
                this.GraphicsHandler.RemoveGraphics();

            // The requested flag goes into the core and the core's answer comes back into the
            // field, so the checkbox shows the source actually in use.
            this.isTestImageDisplayed = this.WizardCore.SelectImageSource(this.isTestImageDisplayed, out image);

            SetImageDocument(image);

            if (this.GraphicsHandler != null)
            {
                this.GraphicsHandler.UpdateImageView(this.Image2dView);
                this.GraphicsHandler.ShowGraphics();
            }
        }

        /// <summary>
        /// When the dialog is cancelled, the path is null, OpenImage returns null, the core's
        /// TestImage becomes null and both display flags are left unchanged.
        /// </summary>
        private void OpenFileDialogCommandHandler()
        {
            this.TestImagePath = GetFilePath();

            ImageDocument image = this.OpenImage(this.TestImagePath);

            // Assigned even when null, so a cancelled or failed load replaces any earlier test
            // image in the core.
            this.WizardCore.TestImage = image;

            if (image != null)
            {
                // Once an image has been loaded, the checkbox for switching to it stays enabled.
                this.IsTestImageDisplayEnabled = true;

                // Rebuild the image view model from scratch.
                this.isTestImageDisplayed = false;
                // Example: if the test image was already shown, the field goes from true to false
                // and the setter then sees false to true, so ReinitializeDocumentContainer runs
                // and the newly loaded image is displayed.
                this.IsTestImageDisplayed = true;
            }
        }

        private void SaveCalibrationInputCommandHandler()
        {
            if (this.WizardCore != null)
            {
                this.WizardCore.SaveCalibrationInput();
            }
        }

        /// <summary>
        /// Returns false when there is no image, no document template named VivaTomeCalibration, or
        /// no 2D image view in the new container. On success the view's overlay layers, raster
        /// options context and range indicator are prepared for the wizard.
        /// </summary>
        private bool SetImageDocument(ImageDocument image)
        {
            if (image == null)
            {
                return false;
            }

            UIDocumentWindowTemplate documentTemplate;
            try
            {
                documentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["VivaTomeCalibration"];
            }
            catch (KeyNotFoundException)
            {
                return false;
            }

            // The container is assigned before the view check, so a false result from that check
            // still leaves the new container in place.
            this.DocumentContainer = new DocumentContainer(image, documentTemplate);

            if (this.Image2dView == null)
            {
                return false;
            }

            // Both fixed layers are ensured on every new container, since each rebuild creates a
            // fresh view.
            this.Image2dView.Overlay.FixedLayers.EnsureLayer(GraphicLayerUsage.RegionsOfInterest);
            this.Image2dView.Overlay.FixedLayers.EnsureLayer(GraphicLayerUsage.Interaction);

            // Make sure the options control of the image view is bound to this wizard.
            // (The options control will be displayed by the main control).
            this.Image2dView.OptionsDataContexts.RegisterDataContext("Raster", this);

            // Make sure the option "Show Range Indicator" is activated to allow range indicator in overlay graphics.
            if (this.WizardCore.OriginalIsRangeIndicatorActive == null && this.Image2dView.DisplaySetting != null)
            {
                // The original setting is recorded only while OriginalIsRangeIndicatorActive is
                // still null. A later container rebuild therefore cannot overwrite it with the
                // forced true, and OnWizardClosing restores it.
                this.WizardCore.OriginalIsRangeIndicatorActive = this.Image2dView.DisplaySetting != null ? this.Image2dView.DisplaySetting.ShowRangeIndicator : false;
                this.Image2dView.DisplaySetting.ShowRangeIndicator = true;
            }

            // The custom rasters must be displayed the user interaction and over all other layers.
            GraphicLayer userLayer = this.Image2dView.Overlay.Layers.EnsureLayer(GraphicLayerUsage.User3);
            userLayer.LayerFlags |= GraphicLayerFlags.Volatile;       // clean old images upon update, i.e. new drawing session
            userLayer.Active = false;                                  // not interactive
            userLayer.Visibility = Visibility.Hidden;                  // hidden

            // Create a layer above the range indicator to write the color bar (in pseudo-colored images) overlay over all.
            GraphicLayer rangeIndecatorOverlay = this.Image2dView.Overlay.Layers.EnsureLayer(GraphicLayerUsage.Misc);
            rangeIndecatorOverlay.Visibility = Visibility.Hidden;     // hidden

            return true;
        }

        /// <summary>
        /// Example: with LocalizedProgress "Progress" and ProgressPercentage 42, the shown text is
        /// "Progress: 42%"; the invariant culture keeps the number format fixed.
        /// </summary>
        private void WizardCore_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e != null)
            {
                this.ShowProgress(string.Format(CultureInfo.InvariantCulture, "{0}: {1}%", this.LocalizedProgress, e.ProgressPercentage));
            }
        }

        /// <summary>
        /// Only the core's IsRasterDisplayActivated change is forwarded, renamed to
        /// IsRasterActivated; the match is an ordinal, case-sensitive comparison, and other core
        /// properties are ignored.
        /// </summary>
        private void WizardCore_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("IsRasterDisplayActivated", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("IsRasterActivated");
            }
        }

        #endregion
    }
}
