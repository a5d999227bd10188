/*
 * Drives the calibration wizard. InitializeCore connects the hardware through
 * VivaTomeWizardDevices, wraps the camera's live image in a document container, puts the center
 * line in the middle of the frame and registers four steps in order. ShowCalibrationOverlays adds
 * a movable vertical line and a grid to the image view. A drag of the line writes back into
 * CenterLinePosition, and that setter in turn repositions both overlays. The position is kept in
 * absolute camera coordinates and converted to frame-relative ones by subtracting the frame's left
 * edge. AutomaticRun walks the registered steps without user input and then finishes the wizard.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.UI.Configuration;

#endregion

namespace Zenlelio.Micro.Acquisition.Wizards
{
    [Wizard("VivaTome")]
    public class VivaTomeWizard : WizardBase
    {
        #region Constants

        /// <summary>
        /// Key looked up in the UI configuration's document templates during InitializeCore; if it
        /// is absent, initialization aborts.
        /// </summary>
        private const string DocumentTemplateName = "VivaTomeCalibration";
        /// <summary>
        /// Line and grid live on separate fixed layers picked by usage, so HideCalibrationOverlays
        /// can find each layer again through EnsureLayer with the same usage.
        /// </summary>
        private const GraphicLayerUsage CenterLineUsage = GraphicLayerUsage.InfoHigh;
        private const GraphicLayerUsage CenterGridUsage = GraphicLayerUsage.Default;
        /// <summary>
        /// Layer flags; they are OR-ed into the layer's existing flags, so flags already set on
        /// that layer are kept.
        /// </summary>
        private const GraphicLayerFlags CenterLineLayerFlags = GraphicLayerFlags.ElementsNoCreate | GraphicLayerFlags.ElementsNoResize | GraphicLayerFlags.ElementsNoRemove | GraphicLayerFlags.ElementsNoRotate | GraphicLayerFlags.NoPersist;
        private const GraphicLayerFlags CenterGridLayerFlags = GraphicLayerFlags.ElementsNoAction;
        #endregion

        #region Fields

        /// <summary>
        /// Created up front so Devices is never null, but its device fields stay empty until
        /// InitializeCore calls Initialize.
        /// </summary>
        private VivaTomeWizardDevices devices = new VivaTomeWizardDevices();

        private LiveImageDocument liveImageDocument;
        private DocumentContainer documentContainer;
        private UIDocumentWindowTemplate documentTemplate;

        /// <summary>
        /// Taken from the document container in InitializeCore; ShowCalibrationOverlays
        /// dereferences it, so it must run only after initialization succeeded.
        /// </summary>
        private Image2dViewModel image2dView;
        /// <summary>
        /// Both overlay fields are null except between ShowCalibrationOverlays and
        /// HideCalibrationOverlays; the CenterLinePosition setter checks them before touching them.
        /// </summary>
        private FixedOrientationLineGraphics centerLineGraphics;
        private RasterGraphics centerGridGraphics;

        private VivaTomeHardwareSetupStep hardwareSetupStep;
        private VivaTomeSplitChannelAlignmentStep splitChannelAlignmentStep;
        private VivaTomeShadingCorrectionStep shadingCorrectionStep;
        private VivaTomeFactorCalculationStep factorCalculationStep;

        private ParameterCollectionGroup calibrationParameters;

        /// <summary>
        /// Absolute camera x coordinate of the line, including the frame rectangle's Left offset.
        /// </summary>
        private double centerLinePosition;

        private ImageDocument patternImage;
        private ImageDocument fluorescenceImage;
        #endregion

        #region Constructor

        public VivaTomeWizard()
            : base(typeof(VivaTomeWizardMainControl), "VivaTome Wizard")
        {
        }

        #endregion

        #region Properties

        public LiveImageDocument LiveImageDocument
        {
            get { return liveImageDocument; }
        }

        public DocumentContainer DocumentContainer
        {
            get { return documentContainer; }
        }

        /// <summary>
        /// Gets the devices used by the VivaTome wizard.
        /// </summary>
        public VivaTomeWizardDevices Devices
        {
            get { return devices; }
        }

        public ParameterCollectionGroup CalibrationParameters
        {
            get { return calibrationParameters; }
            set { calibrationParameters = value; }
        }

        /// <summary>
        /// Gets or sets the position of the center line.
        /// </summary>
        public double CenterLinePosition
        {
            get { return centerLinePosition; }

            set
            {
                // Assigning the current value does nothing: no notification is raised and the
                // overlays are not touched.
                if (centerLinePosition != value)
                {
                    centerLinePosition = value;
                    OnPropertyChanged("CenterLinePosition");

                    if (centerLineGraphics != null)
                    {
                        // Bounding box and line length are refreshed from the camera frame on
                        // every change, so a frame size that changed since the overlays were
                        // created is picked up here.
                        Rect frameRectangle = this.Devices.Camera.FrameRectangle;
                        centerLineGraphics.BoundingBox = new Rect(0, 0, frameRectangle.Width, frameRectangle.Height);
                        centerLineGraphics.X1 = this.GetRelativePosition(centerLinePosition);
                        centerLineGraphics.LineLength = frameRectangle.Height;
                    }
                    if (centerGridGraphics != null)
                    {
                        Rect frameRectangle = this.Devices.Camera.FrameRectangle;
                        centerGridGraphics.Width = frameRectangle.Width;
                        centerGridGraphics.Height = frameRectangle.Height;
                        // Anchors the grid horizontally at the line position, keeping its columns
                        // aligned with the center line.
                        centerGridGraphics.LockingPositionX = this.GetRelativePosition(centerLinePosition);
                    }
                }
            }
        }

        public ImageDocument PatternImage
        {
            get { return patternImage; }
            set { patternImage = value; }
        }

        public ImageDocument FluorescenceImage
        {
            get { return fluorescenceImage; }
            set { fluorescenceImage = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Creates the line and grid and adds them to the image view. It needs image2dView and the
        /// camera, so it is only usable after InitializeCore succeeded.
        /// </summary>
        public void ShowCalibrationOverlays()
        {
            centerLineGraphics = new FixedOrientationLineGraphics();
            // The line starts at the frame-relative position: with the frame's Left at 100 and
            // centerLinePosition 612, it is drawn at x = 512.
            Point center = new Point(this.GetRelativePosition(centerLinePosition), 0);
            double width = this.Devices.Camera.FrameRectangle.Width;
            double height = this.Devices.Camera.FrameRectangle.Height;
            Orientation orientation = Orientation.Vertical;
            centerLineGraphics.Init(center, height, orientation);
            centerLineGraphics.BoundingBox = new Rect(0, 0, width, height);
            centerLineGraphics.Stroke = Brushes.Green;
            centerLineGraphics.StrokeThickness = 0;
            centerLineGraphics.HairlineThickness = 1;
            centerLineGraphics.Opacity = 1.0;
            centerLineGraphics.IsProtected = false;
            // This subscription lets a drag of the line update CenterLinePosition;
            // HideCalibrationOverlays removes the handler again.
            centerLineGraphics.PropertyChanged += this.CenterLineGraphic_PropertyChanged;

            GraphicLayer fixedLayer = image2dView.Overlay.FixedLayers.EnsureLayer(CenterLineUsage);
            fixedLayer.Active = true;
            fixedLayer.Elements.Add(centerLineGraphics);
            fixedLayer.LayerFlags |= CenterLineLayerFlags;

            // Making the line's layer active, turning off automatic layer selection and selecting
            // the line makes the line the element the view works on.
            image2dView.Overlay.ActiveLayer = fixedLayer;
            image2dView.Overlay.IsActiveLayerAutomaticSet = false;
            image2dView.Overlay.SelectedElements.Clear();
            image2dView.Overlay.SelectedElements.Add(centerLineGraphics);


            Rect rect = this.Devices.Camera.FrameRectangle;
            centerGridGraphics = new RasterGraphics();
            centerGridGraphics.SetRectangle(0, 0, rect.Width, rect.Height);
            centerGridGraphics.RasterWidth = 50;
            centerGridGraphics.RasterHeight = 50;
            // Locks the grid to the same frame-relative x as the line.
            centerGridGraphics.LockingPosition = new Point(this.GetRelativePosition(centerLinePosition), 0);
            centerGridGraphics.Stroke = Brushes.Gray;
            centerGridGraphics.StrokeThickness = 0;
            centerGridGraphics.HairlineThickness = 4;
            centerGridGraphics.Opacity = 0.8;
            centerGridGraphics.IsProtected = false;

            GraphicLayer fixedLayer2 = image2dView.Overlay.FixedLayers.EnsureLayer(CenterGridUsage);
            fixedLayer2.Elements.Add(centerGridGraphics);
            fixedLayer2.LayerFlags |= CenterGridLayerFlags;
            // Unlike the line's layer, the grid's layer is left inactive.
            fixedLayer2.Active = false;
        }

        /// <summary>
        /// Undoes ShowCalibrationOverlays by unhooking the line handler, removing both elements
        /// from their layers and clearing the fields. With no overlays shown it does nothing.
        /// </summary>
        public void HideCalibrationOverlays()
        {
            if (centerLineGraphics != null)
            {
                centerLineGraphics.PropertyChanged -= new PropertyChangedEventHandler(CenterLineGraphic_PropertyChanged);

                if (image2dView != null)
                {
                    GraphicLayer fixedLayer = image2dView.Overlay.FixedLayers.EnsureLayer(CenterLineUsage);
                    fixedLayer.Elements.Remove(centerLineGraphics);
                }
                centerLineGraphics = null;
            }
            if (centerGridGraphics != null)
            {
                if (image2dView != null)
                {
                    GraphicLayer fixedLayer2 = image2dView.Overlay.FixedLayers.EnsureLayer(CenterGridUsage);
                    fixedLayer2.Elements.Remove(centerGridGraphics);
                }
                centerGridGraphics = null;
            }
        }

        /// <summary>
        /// Converts an absolute camera x to a frame-relative one: 612 with Left 100 gives 512.
        /// GetAbsolutePosition is its inverse.
        /// </summary>
        public double GetRelativePosition(double absolutePosition)
        {
            return absolutePosition - this.Devices.Camera.FrameRectangle.Left;
        }

        public double GetAbsolutePosition(double relativePosition)
        {
            return relativePosition + this.Devices.Camera.FrameRectangle.Left;
        }

        /// <summary>
        /// Puts the line in the middle of the frame: width 1024 and Left 100 give relative 512 and
        /// absolute 612.
        /// </summary>
        public void ResetCenterLine()
        {
            Rect frameRectangle = this.Devices.Camera.FrameRectangle;
            double relativePosition = frameRectangle.Width / 2;
            double position = this.GetAbsolutePosition(relativePosition);
            this.CenterLinePosition = position;
        }

        /// <summary>
        /// Runs the steps from the current one onward without user input. Returns false with a
        /// message when Next is disabled (the wizard is then cancelled), when a step reports
        /// failure (the wizard stays open) or when an exception is thrown; on success the message
        /// is empty.
        /// </summary>
        public bool AutomaticRun(out string message)
        {
            // If the current step is not a VivaTomeWizardStep, the loop is skipped and the wizard
            // is finished at once.
            VivaTomeWizardStep step = this.CurrentStep as VivaTomeWizardStep;
            try
            {
                while (step != null)
                {
                    // Checked before every step, so a step that leaves Next disabled stops the run
                    // and cancels the wizard.
                    if (!this.IsNextEnabled)
                    {
                        message = "ERROR: automated steps must be movable after initialization.";
                        this.CancelWizard();
                        return false;
                    }
                    // The last enabled step is never handed to OnAutomatedStep; reaching it ends
                    // the loop, and FinishWizard runs.
                    if (step.IsLastEnabledStep)
                    {
                        break;
                    }
                    string stepMessage;
                    bool done = this.OnAutomatedStep(step, out stepMessage);
                    if (!done)
                    {
                        message = string.Format("ERROR: step {0} failed: {1}", step.Title, stepMessage);
                        return false;
                    }
                    // The current step is read again after moving on; a step of another type
                    // becomes null and ends the loop.
                    this.MoveToNextStep();
                    step = this.CurrentStep as VivaTomeWizardStep;
                }
                this.FinishWizard();
            }
            catch (Exception exception)
            {
                message = string.Format("ERROR: step {0} threw an exteption: {1}", step != null ? step.Title : string.Empty, exception.Message);
                return false;
            }
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Order matters: devices come first because the live image document and frame rectangle
        /// come from the camera, then template, container and view, then the center line and steps.
        /// Any missing piece returns AbortionRequired before any step is added.
        /// </summary>
        protected override InitializeWizardResult InitializeCore()
        {
            Console.WriteLine("Initializing VivaTome Wizard");
            InitializeWizardResult result = devices.Initialize();
            // Only an abortion hint stops here; the NoAbortionRequired result from a repeated
            // Initialize call lets initialization go on.
            if (result.CallerHint == WizardCallerHint.AbortionRequired)
            {
                return result;
            }

            liveImageDocument = this.Devices.Camera.LiveImageDocument;
            if (liveImageDocument == null)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, "Live image document could not be obtained.");
            }

            // Find the document template.
            try
            {
                // A missing key raises KeyNotFoundException, which is turned into an abortion
                // result below.
                this.documentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates[VivaTomeWizard.DocumentTemplateName];
            }
            catch (KeyNotFoundException)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, "Document template could not be obtained.");
            }
            documentContainer = new DocumentContainer(liveImageDocument, documentTemplate);

            // The as cast yields null when the registered viewer is not an Image2dViewModel, which
            // the next check turns into an abortion.
            this.image2dView = documentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer as Image2dViewModel;
            if (image2dView == null)
            {
                return new InitializeWizardResult(WizardCallerHint.AbortionRequired, "Image view could not be obtained.");
            }
            image2dView.Overlay.LayersSource = GraphicLayersSource.All;

            // This local shadows the field and holds the relative middle, so width 1024 gives 512;
            // the setter stores the absolute value.
            double centerLinePosition = this.Devices.Camera.FrameRectangle.Width / 2;
            this.CenterLinePosition = this.GetAbsolutePosition(centerLinePosition);

            // Steps are added in the order the wizard walks them; the channel setup and dual
            // channel alignment steps that OnAutomatedStep can handle are not added here.
            hardwareSetupStep = new VivaTomeHardwareSetupStep(this);
            this.AddStep(hardwareSetupStep);

            splitChannelAlignmentStep = new VivaTomeSplitChannelAlignmentStep(this);
            this.AddStep(splitChannelAlignmentStep);

            shadingCorrectionStep = new VivaTomeShadingCorrectionStep(this);
            this.AddStep(shadingCorrectionStep);

            factorCalculationStep = new VivaTomeFactorCalculationStep(this);
            this.AddStep(factorCalculationStep);

            return new InitializeWizardResult();
        }

        /// <summary>
        /// Handle line position change.
        /// </summary>
        private void CenterLineGraphic_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only X1 changes move the line; other property changes on the graphic are ignored. X1
            // is taken as frame-relative and converted to absolute.
            if (e.PropertyName == "X1")
            {
                this.CenterLinePosition = this.GetAbsolutePosition(centerLineGraphics.X1);
            }
        }

        /// <summary>
        /// Dispatches on the step's runtime type. The checks run in order, so a type that matches
        /// several branches takes the first one.
        /// </summary>
        private bool OnAutomatedStep(VivaTomeWizardStep step, out string message)
        {
            if (step is VivaTomeHardwareSetupStep)
            {
                return OnHardwareSetupStep(step as VivaTomeHardwareSetupStep, out message);
            }
            else if (step is VivaTomeChannelSetupStep)
            {
                return OnChannelSetupStep(step as VivaTomeChannelSetupStep, out message);
            }
            else if (step is VivaTomeSplitChannelAlignmentStep)
            {
                return OnSplitChannelAlignmentStep(step as VivaTomeSplitChannelAlignmentStep, out message);
            }
            else if (step is VivaTomeDualChannelAlignmentStep)
            {
                return OnDualChannelAlignmentStep(step as VivaTomeDualChannelAlignmentStep, out message);
            }
            else if (step is VivaTomeShadingCorrectionStep)
            {
                return OnShadingCorrectionStep(step as VivaTomeShadingCorrectionStep, out message);
            }
            else if (step is VivaTomeFactorCalculationStep)
            {
                return OnFactorCalculationStep(step as VivaTomeFactorCalculationStep, out message);
            }
            else
            {
                // Any other step type fails the automatic run with this message.
                message = string.Format("ERROR: unknown step {0} cannot be handled automatically.", step.Title);
                return false;
            }
        }

        /// <summary>
        /// This handler and the five below all return success with an empty message and do nothing
        /// to their step, so an automatic run only moves through the steps.
        /// </summary>
        private bool OnHardwareSetupStep(VivaTomeHardwareSetupStep step, out string message)
        {
            //This step does not require any interaction
            message = string.Empty;
            return true;
        }

        private bool OnChannelSetupStep(VivaTomeChannelSetupStep step, out string message)
        {
            //Channel Setup is disabled
            message = string.Empty;
            return true;
        }

        private bool OnSplitChannelAlignmentStep(VivaTomeSplitChannelAlignmentStep step, out string message)
        {
            //This step does not require any interaction
            message = string.Empty;
            return true;
        }

        private bool OnDualChannelAlignmentStep(VivaTomeDualChannelAlignmentStep step, out string message)
        {
            //Dual Channel Alignment is disabled
            message = string.Empty;
            return true;
        }

        private bool OnShadingCorrectionStep(VivaTomeShadingCorrectionStep step, out string message)
        {
            //This step does not require any interaction
            message = string.Empty;
            return true;
        }

        private bool OnFactorCalculationStep(VivaTomeFactorCalculationStep step, out string message)
        {
            //This step does not require any interaction
            message = string.Empty;
            return true;
        }
        #endregion
    }
}
