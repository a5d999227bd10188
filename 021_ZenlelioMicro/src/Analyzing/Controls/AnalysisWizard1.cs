/*
 * Runs an image-analysis wizard over the image and setting passed in a WizardParameter through
 * CustomData. InitializeCore checks the parameter, builds two document containers from one UI
 * template (an analysis view and a split view), pushes wizard layers onto the analysis viewer's
 * overlay and builds the step list from the setting's analysis steps. All steps share one lazily
 * created ClassViewModel built from the viewers, mask and setting. Finish and cancel both go
 * through MyExit, which restores the image's modified flag and disposes the viewer, while
 * PopOverlay restores the overlay; in teach mode changed settings are saved or the user is asked.
 */
using System;
using System.Linq;
using System.Windows;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.UI.Configuration;
using Zenlelio.Micro.ViewModels;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Registers the wizard under the name AnalysisWizard1, the same string used as the document
    /// template key in CreateViewers and InitializeDocumentContainer.
    /// </summary>
    [WizardAttribute("AnalysisWizard1")]
    public class AnalysisWizard1 : WizardBase
    {
        /// <summary>
        /// Set from WizardParameter.ImageAnalysisSetting in InitializeCore; steps reach it through
        /// the ImageAnalysisSetting property.
        /// </summary>
        private Regions.ImageAnalysisSetting imageAnalysisSetting;
        /// <summary>
        /// Created on first read of ClassViewModel and then kept for the life of the wizard.
        /// </summary>
        private ClassViewModel classViewModel;

        /// <summary>
        /// Container currently shown; it points at either the default or the split container below,
        /// both built by CreateViewers over the same image.
        /// </summary>
        private DocumentContainer documentContainer;
        private DocumentContainer documentContainerDefault;
        private DocumentContainer documentContainerSplit;

        /// <summary>
        /// Holds the overlay layer state saved by PushOverlay so that PopOverlay can put it back.
        /// </summary>
        private WizardEntryLayerState wizardEntryLayerState = new WizardEntryLayerState();

        /// <summary>
        /// Image's IsModified value captured before the wizard creates its viewers; MyExit and the
        /// Cancel answer write it back, so the image ends with the flag it had on entry.
        /// </summary>
        private bool isDocumentModifiedOld;

        /// <summary>
        /// Clone of the setting taken in InitializeCore before any step runs.
        /// </summary>
        private Regions.ImageAnalysisSetting imageAnalysisSettingOld;
        /// <summary>
        /// Cleared at the start of InitializeCore and set once a setting has been supplied; MyExit
        /// resets the analyzer result only when it is set, and the Yes answer in ValidateCancelCore
        /// writes the file only when it is not set.
        /// </summary>
        private bool externalImageAnalysisSetting;

        /// <summary>
        /// Analysis view of the default container; MyExit and PopOverlay set it to null, so code
        /// that runs after the wizard ends must check for null.
        /// </summary>
        private ImageAnalysis2dView viewer;

        public ImageDocument imageDocument;

        /// <summary>
        /// Split view of the split container; CreateViewers gives it its two arranged documents.
        /// </summary>
        private MultiImageSplitViewModel splitViewer;

        /// <summary>
        /// Filled from the wizard parameter only when the script needs an external mask; otherwise
        /// it stays null.
        /// </summary>
        public ImageDocument maskImageDocument;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisWizard1" /> class.
        /// </summary>
        public AnalysisWizard1() : base(typeof(AnalysisWizardMainControl1), Localizer.Instance.GetString("ImageAnalysisWizard_Title", "AnalysisWizard"))
        {
            HelpId = "9000";
        }

        public ImageAnalysis2dView Viewer
        {
            get { return this.viewer; }
            set { this.viewer = value; }
        }

        public MultiImageSplitViewModel SplitViewer
        {
            get { return this.splitViewer; }
            set { this.splitViewer = value; }
        }

        public DocumentContainer DocumentContainer
        {
            get
            {
                return this.documentContainer;
            }
            set
            {
                this.documentContainer = value;
                this.OnPropertyChanged("DocumentContainer");
            }
        }

        /// <summary>
        /// Reads through DocumentContainer, which is null until CreateViewers has run.
        /// </summary>
        public ViewInfoCollection ViewInfos
        {
            get
            {
                return this.DocumentContainer.ViewInfos;
            }
        }

        public ClassViewModel ClassViewModel
        {
            get
            {
                // Built once, from the viewers, mask, setting and teach flag as they stand on
                // first access; later changes to those members, such as MyExit clearing Viewer,
                // are not passed on to it.
                if (this.classViewModel == null)
                {
                    this.classViewModel = new ClassViewModel(this.WizardParameter.ImageDocument, this.MaskImageDocument, this.Viewer, this.SplitViewer, this.ImageAnalysisSetting, this.WizardParameter.IsTeach);
                }

                return this.classViewModel;
            }
        }

        private ImageDocument MaskImageDocument
        {
            get { return maskImageDocument; }
            set { maskImageDocument = value; }
        }

        /// <summary>
        /// Null when CustomData is not a WizardParameter, in which case InitializeCore aborts.
        /// </summary>
        internal WizardParameter WizardParameter
        {
            get { return this.CustomData as WizardParameter; }
        }

        internal Regions.ImageAnalysisSetting ImageAnalysisSetting
        {
            get { return this.imageAnalysisSetting; }
            set
            {
                this.imageAnalysisSetting = value;
                this.OnPropertyChanged("ImageAnalysisSetting");
            }
        }

        /// <summary>
        /// Builds the default and split containers from two clones of the AnalysisWizard1 template
        /// and returns false when the first view of either is not of the expected viewer type.
        /// </summary>
        internal bool CreateViewers()
        {
            UIDocumentWindowTemplate docTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["AnalysisWizard1"];

            UIDocumentWindowTemplate docTemplateDefault = docTemplate.Clone() as UIDocumentWindowTemplate;
            UIDocumentWindowTemplate docTemplateSplit = docTemplate.Clone() as UIDocumentWindowTemplate;
            // The template needs at least two views: the default copy drops the second and the
            // split copy drops the first, so each container ends with one view at index 0.
            // Example: views [A, B] give default [A] and split [B].
            docTemplateDefault.Panes.RemoveAt(1);
            docTemplateSplit.Panes.RemoveAt(0);
            this.documentContainerDefault = new DocumentContainer(this.WizardParameter.ImageDocument, docTemplateDefault);
            this.documentContainerSplit = new DocumentContainer(this.WizardParameter.ImageDocument, docTemplateSplit);

            // default
            this.DocumentContainer = this.documentContainerDefault;

            // The default container is already selected at this point, so it stays selected even
            // when a type check here returns false.
            this.Viewer = this.DocumentContainer.ViewInfos[0].Viewer as ImageAnalysis2dView;
            if (this.Viewer == null)
            {
                return false;
            }

            this.SplitViewer = this.documentContainerSplit.ViewInfos[0].Viewer as MultiImageSplitViewModel;
            if (this.SplitViewer == null)
            {
                return false;
            }
            this.SplitViewer.AreDimensionsSynchronized = false;
            // The split view shows the wizard image at position 0,0 and a new 100 by 100 image
            // named Smooth, with the same pixel type, at position 0,1; each arranged document gets
            // its own viewer before the collection is assigned.
            ArrangedDocument arrangedDocument = new ArrangedDocument(this.WizardParameter.ImageDocument, 0, 0);
            ImageDocument i1 = new ImageDocument(WizardParameter.ImageDocument.PixelType, 100, 100);
            i1.Name = "Smooth";
            ArrangedDocument arrangedDocument2 = new ArrangedDocument(i1, 0, 1);
            arrangedDocument.Viewer = ArrangedDocumentHelper.CreateViewerForArrangedDocument(arrangedDocument);
            arrangedDocument2.Viewer = ArrangedDocumentHelper.CreateViewerForArrangedDocument(arrangedDocument2);
            ArrangedDocumentCollection arrangedDocumentCollection = new ArrangedDocumentCollection();
            arrangedDocumentCollection.Add(arrangedDocument);
            arrangedDocumentCollection.Add(arrangedDocument2);
            this.SplitViewer.ArrangedDocuments = arrangedDocumentCollection;
            return true;
        }

        /// <summary>
        /// Both switches assume CreateViewers has run; before that the target containers are null.
        /// </summary>
        internal void SetImageAnalysisViewer()
        {
            this.DocumentContainer = this.documentContainerDefault;
        }
        internal void SetImageSplitViewer()
        {
            this.DocumentContainer = this.documentContainerSplit;
        }

        /// <summary>
        /// Order matters: parameter and setting are checked, the setting is cloned, the container
        /// and overlay are set up, the steps are built, and only then is the modification count
        /// recorded, so anything changed while building steps does not count as a user change.
        /// Every failure returns an Abort result with a message.
        /// </summary>
        protected override InitializeWizardResult InitializeCore()
        {
            bool success = true;
            this.externalImageAnalysisSetting = false;

            if (this.WizardParameter == null)
            {
                return new InitializeWizardResult(WizardCallerHint.Abort, "WizardParameter must be provided");
            }

            this.ImageAnalysisSetting = this.WizardParameter.ImageAnalysisSetting;

            if (this.ImageAnalysisSetting == null)
            {
                return new InitializeWizardResult(WizardCallerHint.Abort, "ImageAnalysisSetting must be provided");
            }
            this.imageAnalysisSettingOld = this.imageAnalysisSetting.Clone() as Regions.ImageAnalysisSetting;
            this.externalImageAnalysisSetting = true;

            string message = string.Empty;

            try
            {
                // A missing mask or template raises InvalidOperationException, which becomes an
                // Abort with its message; other failures return false with the message filled in
                // by the callee, which stays empty when the overlay is missing.
                success = this.InitializeDocumentContainer(ref message);
            }
            catch (InvalidOperationException ex)
            {
                return new InitializeWizardResult(WizardCallerHint.Abort, ex.Message);
            }

            if (!success)
            {
                return new InitializeWizardResult(WizardCallerHint.Abort, message);
            }

            this.InitializeWizardSteps();

            // Baseline for change detection: Finish and Cancel compare ModificationCount with this
            // value and call SetModified when they differ.
            this.ImageAnalysisSetting.LastModificationCount = this.ImageAnalysisSetting.ModificationCount;

            return new InitializeWizardResult();
        }

        /// <summary>
        /// MyExit runs first, so the viewer is disposed and Viewer is null before the setting is
        /// read. In teach mode a setting without a file gets WizardResult.SaveYes and returns before
        /// MustExecute is set, and one with a file is written back when modified; outside teach
        /// mode nothing is saved.
        /// </summary>
        protected override Zenlelio.Micro.Application.Wizards.FinishWizardResult FinishWizardCore()
        {
            this.MyExit();

            var imageAnalysisSetting = this.ClassViewModel.ImageAnalysisSetting;

            // The overlay is popped here only on the early returns; OnWizardClosing also pops it.
            if (imageAnalysisSetting == null)
            {
                this.PopOverlay();
                return new FinishWizardResult();
            }

            if (imageAnalysisSetting.LastModificationCount != imageAnalysisSetting.ModificationCount)
            {
                imageAnalysisSetting.SetModified();
            }

            // Save modification only if teach mode
            if (this.WizardParameter.IsTeach)
            {
                if (imageAnalysisSetting.FileInfo == null)
                {
                    this.PopOverlay();
                    this.WizardParameter.WizardResult = WizardResult.SaveYes;
                    return new FinishWizardResult();
                }

                if (imageAnalysisSetting.IsModified)
                {
                    string saveSettingsFileName = imageAnalysisSetting.FileInfo.Name;
                    // The path is rebuilt from the file's own directory and name, so the file is
                    // overwritten in place; IsModified is then cleared so later checks see no
                    // pending change.
                    string saveSettingsPathName = imageAnalysisSetting.FileInfo.Directory + "\\" + saveSettingsFileName;
                    imageAnalysisSetting.SaveToXmlFile("ImageAnalysisSetting", saveSettingsPathName);
                    imageAnalysisSetting.IsModified = false;
                }
            }

            // Set on every path except the two early returns above.
            this.WizardParameter.MustExecute = true;

            return new FinishWizardResult();
        }

        /// <summary>
        /// Returns false only when the user answers Cancel in the save prompt; every other path
        /// returns true, all but the default case after MyExit.
        /// </summary>
        protected override bool ValidateCancelCore()
        {
            base.ValidateCancelCore();

            AnalysisWizardStepFrame frame;

            var imageAnalysisSetting = this.ClassViewModel.ImageAnalysisSetting;

            // Outside teach mode, or without a setting, no prompt is shown and the wizard exits at
            // once.
            if (!this.WizardParameter.IsTeach)
            {
                this.MyExit();
                return true;
            }

            if (imageAnalysisSetting == null)
            {
                this.MyExit();
                return true;
            }

            // Same change check as in FinishWizardCore; only a setting that ends up modified leads
            // to the prompt.
            if (imageAnalysisSetting.LastModificationCount != imageAnalysisSetting.ModificationCount)
            {
                imageAnalysisSetting.SetModified();
            }

            if (!imageAnalysisSetting.IsModified)
            {
                this.MyExit();
                return true;
            }

            MessageBoxResult messageBoxResult;
            string message;
            string title;

            // Stays empty when the setting has no file; the Yes branch only uses it when FileInfo
            // is set.
            string filename = string.Empty;
            // New dialog
            if (imageAnalysisSetting.FileInfo != null)
            {
                filename = imageAnalysisSetting.FileInfo.Name;
                message = "Do you want to save changes you made to " + filename + "?";
                title = ApplicationInfo.Instance.Title;
            }
            else
            {
                message = "Do you want to save changes you made ?";
                title = ApplicationInfo.Instance.Title;
            }

            // Yes is the default button of the prompt.
            messageBoxResult = ExtendedMessageBox.Show(System.Windows.Application.Current.MainWindow, message, title, MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);

            switch (messageBoxResult)
            {
                // Cancel only puts the image's modified flag back to its value on entry; MyExit is
                // not called, so the viewer and overlay stay as they are.
                case MessageBoxResult.Cancel:
                    this.WizardParameter.WizardResult = WizardResult.Cancel;

                    if (isDocumentModifiedOld)
                    {
                        this.WizardParameter.ImageDocument.IsModified = true;
                    }
                    else
                    {
                        this.WizardParameter.ImageDocument.IsModified = false;
                    }

                    return false;

                // No finalizes the current step, releases the viewer and clears the setting's
                // modified flag without writing anything.
                case MessageBoxResult.No:
                    this.WizardParameter.WizardResult = WizardResult.SaveNo;

                    frame = this.CurrentStep as AnalysisWizardStepFrame;
                    if (frame != null)
                    {
                        frame.FinalizeInternally();
                    }

                    this.MyExit();
                    imageAnalysisSetting.IsModified = false;
                    return true;

                // Yes records Save as the result and finalizes the current step before the save
                // check below.
                case MessageBoxResult.Yes:
                    this.WizardParameter.WizardResult = WizardResult.SaveYes;

                    frame = this.CurrentStep as AnalysisWizardStepFrame;
                    if (frame != null)
                    {
                        frame.FinalizeInternally();
                    }

                    // The file is written only when the setting was not supplied from outside; in
                    // that case the modified flag is cleared whether or not a file exists.
                    if (!this.externalImageAnalysisSetting)
                    {
                        if (imageAnalysisSetting.FileInfo != null)
                        {
                            string saveSettingsPathName = imageAnalysisSetting.FileInfo.Directory + "\\" + filename;
                            imageAnalysisSetting.SaveToXmlFile("ImageAnalysisSetting", saveSettingsPathName);
                        }

                        imageAnalysisSetting.IsModified = false;
                    }

                    this.MyExit();
                    return true;

                // Any other result returns true without calling MyExit.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Runs on every close, restoring the overlay layers and releasing the shared view model's
        /// data.
        /// </summary>
        protected override void OnWizardClosing(WizardCloseOptions closeOptions)
        {
            PopOverlay();
        }

        /// <summary>
        /// Builds a fatal user message, wraps it in the localized ImageProcessingException_AtImage
        /// format, which is plain {0} by default, and adds it to the local event log.
        /// </summary>
        private static void ShowMessage()
        {
            UserInformation message = new UserInformation();
            message.MessageType = UserInformationType.FatalError;
            string msg = "Please load an image to start the wizard!";
            string title = "Analysis Wizard";
            message.Title = title;
            msg = string.Format(Localizer.CurrentUICulture, Localizer.Instance.GetString("ImageProcessingException_AtImage", "{0}"), msg);
            message.Message = msg;
            LocalEventLog.Instance.Add(message);
        }

        /// <summary>
        /// Prepares the image and views for the wizard; returns false with a message for an
        /// unusable image or missing viewer, and throws InvalidOperationException for a missing
        /// mask or template.
        /// </summary>
        private bool InitializeDocumentContainer(ref string message)
        {
            this.WizardParameter.ImageDocument = this.WizardParameter.ImageDocument;

            // A mask is fetched only when the script needs an external one; otherwise
            // MaskImageDocument keeps its current value.
            if (this.WizardParameter.ImageAnalysisSetting.ScriptDescription.NeedExternalMask)
            {
                this.MaskImageDocument = this.WizardParameter.MaskImageDocument;
                if (this.MaskImageDocument == null)
                {
                    throw new InvalidOperationException("Need external mask image.");
                }
            }

            // check image
            if (!this.CheckImage(this.WizardParameter.ImageDocument, ref message))
            {
                return false;
            }

            // check UIConfiguration
            if (!ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates.Contains("AnalysisWizard1"))
            {
                throw new InvalidOperationException("There is not AnalysisWizard1 entry in UIConfiguration.");
            }

            // Captured before CreateViewers, so it holds the value from before the wizard touches
            // the image.
            this.isDocumentModifiedOld = this.WizardParameter.ImageDocument.IsModified;

            // create document container for AnalysisWizard1
            bool success = this.CreateViewers();
            if (!success)
            {
                message = string.Format("Need an ImageAnalysis2dViewer!");
                return false;
            }
            this.SetImageAnalysisViewer();

            // check the overlay layer
            if (this.Viewer.Overlay == null)
            {
                // A missing overlay ends setup here, before PushOverlay would use it, and message
                // keeps the value passed in.
                return false;
            }

            // delete all existing regions in the analysis wizard
            if (this.WizardParameter.IsTeach)
            {
                this.Viewer.RemoveRegions();
            }

            this.Viewer.IsNavigatorVisible = false;

            // deactivate local result within analysis wizard
            this.Viewer.AnalyzerResult = null;
            this.Viewer.LocalAnalyzerResult = false;

            // delete all existing regions in the analysis wizard
            if (this.WizardParameter.IsTeach)
            {
                this.Viewer.RemoveRegions();
            }

            // open override layers
            this.PushOverlay();

            // Avoid unnecessary save information
            this.WizardParameter.ImageDocument.MeasurementDataValid = true;

            return true;
        }

        /// <summary>
        /// Accepts only a single-block document whose DocumentType is Image; a null document gets
        /// the same message as a non-image one.
        /// </summary>
        private bool CheckImage(ImageDocument imageDocument, ref string message)
        {
            if (imageDocument == null || imageDocument.DocumentType != "Image")
            {
                message = Localizer.Instance.GetString("ImageAnalysisWizard_RunImageCheck", "Please load an image to start");
                return false;
            }

            if (imageDocument.Bounds.IsMultiBlock)
            {
                message = Localizer.Instance.GetString("ImageAnalysisWizard_RunImageMultiBlockCheck", "Please load a non multi block image to start");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Saves the overlay state before changing anything so PopOverlay can undo it; automatic
        /// active-layer selection is turned off so the Edit layer chosen here stays active.
        /// </summary>
        private void PushOverlay()
        {
            this.Viewer.Overlay.IsActiveLayerAutomaticSet = false;
            this.wizardEntryLayerState.Push(this.Viewer.Overlay);

            // The document behind the viewer's current image accessor is marked as having valid
            // measurement data, as InitializeDocumentContainer does for the wizard image.
            ImageAccessor accessor = this.Viewer.CurrentImageAccessor;
            ImageDocument imageDocument = accessor.Container as ImageDocument;
            imageDocument.MeasurementDataValid = true;

            // Regions gets the zoomable, visible, user-visible and snappable flags; Edit becomes
            // the active layer.
            GraphicLayer resultLayer = this.Viewer.Overlay.Layers.EnsureLayer("Regions");
            resultLayer.LayerFlags = GraphicLayerFlags.Zoomable | GraphicLayerFlags.Visible | GraphicLayerFlags.Visible | GraphicLayerFlags.Snappable;

            GraphicLayer editLayer = this.Viewer.Overlay.Layers.EnsureLayer("Edit");
            editLayer.LayerFlags = GraphicLayerFlags.Zoomable | GraphicLayerFlags.Visible;
            this.Viewer.Overlay.ActiveLayer = editLayer;

            // Offers rectangle, circle and polygon shapes for drawing under the Edit layer's
            // usage.
            this.Viewer.Overlay.AddShapeCategory(editLayer.Usage, "RectangleGraphics", "Rectangle");
            this.Viewer.Overlay.AddShapeCategory(editLayer.Usage, "CircleGraphics", "Circle");
            this.Viewer.Overlay.AddShapeCategory(editLayer.Usage, "PolygonGraphics", "Polygon");
        }

        /// <summary>
        /// Undoes PushOverlay and releases the shared view model; data is disposed as template data
        /// in teach mode, and a missing wizard parameter counts as non-teach. Reading
        /// ClassViewModel here creates it if nothing has done so yet.
        /// </summary>
        private void PopOverlay()
        {
            this.wizardEntryLayerState.Pop();
            this.ClassViewModel.DeactivateBase();
            this.Viewer = null;

            bool isTemplate = false;

            if (this.WizardParameter != null)
            {
                if (this.WizardParameter.IsTeach)
                {
                    isTemplate = true;
                }
            }

            this.ClassViewModel.DisposeData(isTemplate);
        }

        /// <summary>
        /// Adds one page per analysis step, in the setting's step order, for every type marked with
        /// AnalysisWizardStepAttribute whose Name equals the step's Name; if no such types are
        /// found, no pages are added.
        /// </summary>
        private void InitializeWizardSteps()
        {
            this.IsFinishEnabled = true;
            Regions.ImageAnalysisSetting imageAnalysisSetting = this.WizardParameter.ImageAnalysisSetting;

            TypesCollection analysisWizardSteps = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(AnalysisWizardStepAttribute));
            if (analysisWizardSteps == null)
            {
                return;
            }

            AnalysisWizardStepBase lastStep = null;
            var analysisStepCollection = imageAnalysisSetting.AnalysisStepCollection;

            // In teach mode every analysis step with a matching step type gets a page, with no
            // filtering.
            if (this.WizardParameter.IsTeach)
            {
                foreach (var analysisStep in analysisStepCollection)
                {
                    string title = string.Empty;

                    foreach (TypeInformation analysisWizardStepInfo in analysisWizardSteps.Values)
                    {
                        var analysisWizardStepAttribute = analysisWizardStepInfo.Attribute as AnalysisWizardStepAttribute;
                        Type stepControlType = analysisWizardStepAttribute.ControlType;

                        if (analysisWizardStepAttribute.Name == analysisStep.Name)
                        {
                            string key = string.Format("ImageAnalysisWizard_Step{0}", analysisWizardStepAttribute.Name);
                            string title1 = Localizer.Instance.GetString(key, analysisWizardStepAttribute.Name);
                            AnalysisWizardStepBase step = (AnalysisWizardStepBase)analysisWizardStepInfo.CreateInstance(this, stepControlType, title1);
                            this.AddStep(step);
                            lastStep = step;
                        }
                    }
                }
            }
            else
            {
                // Outside teach mode only interactive steps get pages, after the filters below;
                // break leaves only the switch, while continue skips the analysis step.
                bool doInitSegmentation = true;

                foreach (var analysisStep in analysisStepCollection)
                {
                    switch (analysisStep.Name)
                    {
                        // HasInteractiveStep follows the last Interactive step seen: true when it
                        // is interactive, otherwise false and the step is skipped.
                        case "Interactive":
                            this.WizardParameter.HasInteractiveStep = true;
                            if (analysisStep.IsInteractive)
                            {
                                break;
                            }

                            this.WizardParameter.HasInteractiveStep = false;

                            continue;
                        // A Segmentation step that need not execute turns off every Condition step
                        // after it in the collection. Example: [Segmentation with MustExecute
                        // false, Condition, Class], both latter interactive: Condition is skipped,
                        // and Class gets a page and becomes the last step.
                        case "Segmentation":
                            {
                                if (!analysisStep.MustExecute)
                                {
                                    doInitSegmentation = false;
                                }
                            }

                            break;
                        case "Condition":
                            if (!doInitSegmentation)
                            {
                                continue;
                            }

                            break;
                        default:
                            break;
                    }

                    if (analysisStep.IsInteractive)
                    {
                        string title = string.Empty;

                        foreach (TypeInformation analysisWizardStepInformation in analysisWizardSteps.Values)
                        {
                            var analysisWizardStepAttribute = analysisWizardStepInformation.Attribute as AnalysisWizardStepAttribute;
                            Type stepControlType = analysisWizardStepAttribute.ControlType;

                            if (analysisWizardStepAttribute.Name == analysisStep.Name)
                            {
                                string key = string.Format("ImageAnalysisWizard_Step{0}", analysisWizardStepAttribute.Name);
                                string title2 = Localizer.Instance.GetString(key, analysisWizardStepAttribute.Name);
                                AnalysisWizardStepBase step = (AnalysisWizardStepBase)analysisWizardStepInformation.CreateInstance(this, stepControlType, title2);
                                this.AddStep(step);
                                lastStep = step;
                            }
                        }
                    }
                }
            }

            // The last page added is flagged so its step can set the Finish state; with no pages
            // nothing is flagged.
            if (lastStep != null)
            {
                lastStep.IsLastStep = true;
            }
        }

        /// <summary>
        /// In teach mode with a supplied setting the image's analyzer result is reset; then, if the
        /// image still has a document container and the viewer exists, table creation is turned
        /// back on, the modified flag restored, and the viewer disposed and cleared. A second call
        /// finds Viewer null and only repeats the reset.
        /// </summary>
        private void MyExit()
        {
            if (this.WizardParameter.ImageDocument == null)
            {
                return;
            }

            if (this.externalImageAnalysisSetting && this.WizardParameter.IsTeach)
            {
                Analyzer2dPersister.ResetAnalyzer2dResult(this.WizardParameter.ImageDocument);
            }

            // If the image is not in any document container the method returns here, and the
            // viewer is neither disposed nor cleared.
            DocumentContainer documentContainer = DocumentContainerArea.Instance.ContainerFromDocument(this.WizardParameter.ImageDocument);
            if (documentContainer == null)
            {
                return;
            }

            if (this.Viewer != null)
            {
                this.Viewer.CreateTablesEnabled = true;

                if (isDocumentModifiedOld)
                    this.WizardParameter.ImageDocument.IsModified = true;
                else
                    this.WizardParameter.ImageDocument.IsModified = false;

                this.Viewer.IsNavigatorVisible = false;
                this.Viewer.Dispose();
                this.Viewer = null;
            }
        }

        /// <summary>
        /// Works on the application's current document, not the wizard's image: turns off auto
        /// zoom, limits zoom to minzoom through 20, applies zoom only when positive, moves the
        /// viewport to (x, y) and shows the navigator. It does nothing without a current image
        /// document, container or 2D viewer.
        /// </summary>
        public static void TestZoom(int x, int y, double zoom, double minzoom)
        {
            var docu = DocumentContainerArea.Instance.CurrentDocument as ImageDocument;
            if (docu == null)
                return;

            var container = DocumentContainerArea.Instance.CurrentDocumentContainer;
            if (container == null)
                return;

            var baseViewer = container.ViewInfos[0].Viewer as Image2dViewModel;
            if (baseViewer == null)
                return;

            var point = new Point(x, y);

            baseViewer.IsAutoZoom = false;
            baseViewer.SetZoomRange(minzoom, 20);
            if (zoom > 0)
                baseViewer.Zoom = zoom;
            // The origin is first set one pixel up and left of the target, so the final assignment
            // always differs from the value just set.
            baseViewer.ViewportOrigin = new Point(x - 1, y - 1);
            baseViewer.ViewportOrigin = point;

            baseViewer.IsNavigatorVisible = true;
        }
    }
}
