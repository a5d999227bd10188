/*
 * Runs a live preview of the selected function on a region of the primary input image.
 * ActivatePreview finds or creates an Image2dViewModel for the first input and switches its
 * preview on. It then subscribes to the viewer's refresh requests, its IsPreviewVisible changes
 * and the input's channel display settings. A region from the viewer, a change to a function
 * parameter or a change to a channel setting flows through UpdatePreview and GetRoi into a
 * SubsetBounds, which CalculatePreviewAsync hands to PreviewTaskManager together with the function
 * and the viewer. Update moves the function subscription, restarts a running preview and
 * re-registers document-change listeners, while DeactivatePreview cancels tasks, clears caches and
 * switches viewers off.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class PreviewViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created once and reused, so that InputDocuments_CollectionChanged can remove and re-add
        /// the same listener on every input.
        /// </summary>
        private readonly WeakEventListener<DocumentChangedEventArgs> documentChangedListener;
        private readonly FunctionViewModel functionViewModel;
        /// <summary>
        /// Owns the asynchronous preview runs; DeactivatePreview cancels them and clears its
        /// caches.
        /// </summary>
        private readonly PreviewTaskManager previewTaskManager = new PreviewTaskManager();

        /// <summary>
        /// Starts true. It is pushed to the viewer on activation and on every change made while a
        /// viewer is held.
        /// </summary>
        private bool isPreviewOpaque = true;
        private bool isPreviewRunning;
        /// <summary>
        /// The function whose PropertyChanged is currently hooked. Update compares against it to
        /// detect that the function was switched.
        /// </summary>
        private FunctionBase lastFunction;
        /// <summary>
        /// Region of the last requested preview, reused when channel settings change. It is null
        /// before the first request and after deactivation.
        /// </summary>
        private SubsetBounds previewBounds;
        /// <summary>
        /// The viewer the preview was switched on in. It is kept so that DeactivatePreview can
        /// still reach it when the primary input no longer exposes it as Viewer.
        /// </summary>
        private Image2dViewModel previewImage2dView;
        /// <summary>
        /// Container created or reused for the preview when the primary input has no
        /// Image2dViewModel viewer; it is cleared on deactivation.
        /// </summary>
        private DocumentContainer previewContainer;

        public PreviewViewModel([NotNull] FunctionViewModel functionViewModel)
        {
            if (functionViewModel == null)
            {
                throw new ArgumentNullException("functionViewModel");
            }

            this.functionViewModel = functionViewModel;

            this.functionViewModel.ChildViewModelUpdateRequested +=
                WeakEventHandler.Wrap(
                    (sender, e) => this.Update(),
                    handler => functionViewModel.ChildViewModelUpdateRequested -= handler);

            this.documentChangedListener = new WeakEventListener<DocumentChangedEventArgs>(this.ProcessingViewModel_DocumentChanged);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DocumentContainer PreviewContainer
        {
            get { return this.previewContainer; }
            set { this.previewContainer = value; }
        }

        public bool IsFunctionAvailable
        {
            // ProcessingViewModel_DocumentChanged re-announces this value after every document
            // change.
            get { return this.functionViewModel.GeneralizedFunction != null; }
        }

        public bool IsPreviewOpaque
        {
            get { return this.isPreviewOpaque; }
            set
            {
                if (this.isPreviewOpaque != value)
                {
                    this.isPreviewOpaque = value;
                    // There may be no viewer yet; ActivatePreview applies the stored value when it
                    // picks one.
                    if (this.previewImage2dView != null)
                    {
                        this.previewImage2dView.IsPreviewOpaque = value;
                    }

                    this.OnPropertyChanged("IsPreviewOpaque");
                }
            }
        }

        public bool IsPreviewRunning
        {
            get { return this.isPreviewRunning; }
            set
            {
                if (this.isPreviewRunning != value)
                {
                    this.isPreviewRunning = value;
                    this.OnPropertyChanged("IsPreviewRunning");
                }
            }
        }

        public SubsetBounds PreviewBounds
        {
            get { return this.previewBounds; }
            set { this.previewBounds = value; }
        }

        public Visibility PreviewButtonVisibility
        {
            get
            {
                // Image-processing functions show the button only when CanRoiProcessing is set.
                // Any other function needs PreviewProviderAttribute declared on its own class,
                // because inherited attributes are not searched. A null function collapses the
                // button.
                FunctionBase function = this.functionViewModel.Function;
                var function2D = function as ImageProcessingFunction;
                if (function2D != null)
                {
                    if (!function2D.CanRoiProcessing)
                    {
                        return Visibility.Collapsed;
                    }

                    return Visibility.Visible;
                }
                else if (function != null && function.GetType().GetCustomAttributes(typeof(PreviewProviderAttribute), false).Any())
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        protected System.Collections.Generic.IEnumerable<DocumentDependencyContainer> InputDocuments
        {
            get { return this.functionViewModel.Inputs.Select(vm => vm.DocumentDependencyContainer); }
        }

        private DocumentDependencyContainer PrimaryInput
        {
            // The first input in FunctionViewModel.Inputs order, or null when the function has no
            // inputs.
            get { return this.InputDocuments.FirstOrDefault(); }
        }

        public void ActivatePreview()
        {
            DocumentContainer container = null;
            DocumentDependencyContainer primaryInput = this.PrimaryInput;
            ImageDocument firstImageDocument = primaryInput == null ? null : primaryInput.Document as ImageDocument;

            DocumentContainerArea dca = DocumentContainerArea.Instance;

            // A preview is set up only when every input holds an ImageDocument, so a single
            // non-image input stops activation. An empty input list is already excluded by the
            // firstImageDocument check below.
            bool allInputsAreImageViews = true;
            foreach (var inputDocumentContainer in this.InputDocuments)
            {
                if (!(inputDocumentContainer.Document is ImageDocument))
                {
                    allInputsAreImageViews = false;
                    break;
                }
            }


            if (dca != null && firstImageDocument != null)
            {
                if (allInputsAreImageViews)
                {
                    // Brings the primary input's existing container forward and selects its 2D
                    // image view, provided the container area knows the document.
                    container = dca.ContainerFromDocument(primaryInput.Document);
                    if (container != null)
                    {
                        dca.CurrentDocumentContainer = container;
                        container.ViewInfos.CurrentItem = container.ViewInfos[typeof(Image2dViewModel)];
                    }

                    // If the input has no 2D viewer, the earlier preview container is reused, or
                    // else a new container is built around the image. Either one replaces the
                    // container found above as the one that gets stored.
                    var img2DViewModel = primaryInput.Viewer as Image2dViewModel;
                    if (img2DViewModel == null)
                    {
                        if (this.previewContainer != null)
                        {
                            container = this.previewContainer;
                            img2DViewModel = this.previewContainer.ViewInfos[typeof(Image2dViewModel)].Viewer
                                as Image2dViewModel;
                        }
                        else
                        {
                            container = new DocumentContainer(firstImageDocument);
                            img2DViewModel = container.ViewInfos[typeof(Image2dViewModel)].Viewer as Image2dViewModel;
                        }
                    }

                    // This is a direct cast, so metadata of any other type throws
                    // InvalidCastException. Removing the handler before adding it keeps exactly
                    // one attached across repeated activations, because removing an absent handler
                    // does nothing.
                    var imageMetadataNodeStore = (ImageMetadataNodeStore)firstImageDocument.Metadata;
                    imageMetadataNodeStore.DisplaySetting.Channels.CollectionItemPropertyChanged -=
                        this.FirstInputImage_DisplaySetting_Channels_PropertyChanged;
                    imageMetadataNodeStore.DisplaySetting.Channels.CollectionItemPropertyChanged +=
                        this.FirstInputImage_DisplaySetting_Channels_PropertyChanged;

                    // Without a viewer the channel handler stays attached but IsPreviewRunning
                    // remains false, so channel changes start no preview.
                    if (img2DViewModel != null)
                    {
                        this.previewImage2dView = img2DViewModel;
                        this.previewContainer = container;
                        this.IsPreviewRunning = true;
                        // The same remove-then-add pattern applies to the viewer events, so
                        // repeated activation never doubles the refreshes.
                        img2DViewModel.PreviewRefreshRequested -= this.Image2dView_PreviewRefreshRequested;
                        img2DViewModel.PreviewRefreshRequested += this.Image2dView_PreviewRefreshRequested;
                        img2DViewModel.PropertyChanged -= this.Image2dView_PropertyChanged;
                        img2DViewModel.PropertyChanged += this.Image2dView_PropertyChanged;
                        img2DViewModel.IsPreviewVisible = true;
                        img2DViewModel.IsPreviewActive = true;
                        img2DViewModel.IsPreviewOpaque = this.isPreviewOpaque;
                    }
                }
            }
        }

        public void DeactivatePreview()
        {
            // Cancelling and clearing first drops any work already queued for the old region or
            // function.
            this.previewTaskManager.Cancel();
            this.previewTaskManager.ClearCaches();

            DocumentDependencyContainer primaryInput = this.PrimaryInput;
            if (primaryInput != null)
            {
                var image = primaryInput.Document as ImageDocument;
                if (image != null)
                {
                    var imageMetadataNodeStore = (ImageMetadataNodeStore)image.Metadata;
                    imageMetadataNodeStore.DisplaySetting.Channels.CollectionItemPropertyChanged -=
                        this.FirstInputImage_DisplaySetting_Channels_PropertyChanged;
                }

                // Falls back to the viewer remembered at activation when the input exposes none.
                // The input's OldViewer is also switched off, which covers a viewer replaced while
                // the preview ran.
                var img2DViewModel = primaryInput.Viewer as Image2dViewModel;
                if (img2DViewModel == null && this.previewImage2dView != null)
                {
                    img2DViewModel = this.previewImage2dView;
                }

                if (img2DViewModel != null)
                {
                    this.DeactivatePreviewOverload(img2DViewModel);
                }

                var oldImg2DViewModel = primaryInput.OldViewer as Image2dViewModel;
                if (oldImg2DViewModel != null)
                {
                    this.DeactivatePreviewOverload(oldImg2DViewModel);
                }
            }

            // These resets run even when there is no primary input, so the model always ends
            // stopped, with no region and no container.
            this.previewContainer = null;
            this.previewBounds = null;
            this.IsPreviewRunning = false;
        }

        /// <summary>
        /// Detaches only the refresh handler and switches the viewer's preview off; the
        /// PropertyChanged subscription is left in place.
        /// </summary>
        public void DeactivatePreviewOverload(Image2dViewModel image2dView)
        {
            if (image2dView != null)
            {
                image2dView.PreviewRefreshRequested -= this.Image2dView_PreviewRefreshRequested;
                image2dView.IsPreviewVisible = false;
                image2dView.IsPreviewActive = false;
            }
        }

        public void Update()
        {
            FunctionBase function = this.functionViewModel.Function;
            // A different function, or null, ends the running preview and moves the
            // PropertyChanged hook from the old function to the new one. An unchanged function
            // keeps its hook.
            if (this.lastFunction != function)
            {
                this.DeactivatePreview();

                if (this.lastFunction != null)
                {
                    this.lastFunction.PropertyChanged -= this.OnFunctionPropertyChanged;
                }

                if (function != null)
                {
                    function.PropertyChanged += this.OnFunctionPropertyChanged;
                }

                this.lastFunction = function;
            }

            // Recomputes only when a preview is running. For image-processing functions it also
            // waits until some parameter is reported modified.
            this.RestartPreviewIfChanged();
            // Re-registers the document-change listener on each input, which picks up inputs added
            // since the last update.
            this.InputDocuments_CollectionChanged();
            this.OnPropertyChanged(string.Empty);
        }

        public void UpdatePreview()
        {
            if (this.previewImage2dView != null)
            {
                // The default region is the top-left quarter. For a 1024 by 768 image this gives
                // top 0, left 0, height 384 and width 512, and odd sizes round down, so 1023 gives
                // 511.
                int halfShift = this.previewImage2dView.ImageDocumentBounds.SizeX / 2;
                int halfHeight = this.previewImage2dView.ImageDocumentBounds.SizeY / 2;
                this.UpdatePreview(0, 0, halfHeight, halfShift);
            }
        }

        public void UpdatePreview(Rect rect)
        {
            // The int casts truncate fractions, so a Left of 10.7 becomes 10.
            this.UpdatePreview((int)rect.Top, (int)rect.Left, (int)rect.Height, (int)rect.Width);
        }

        public void UpdatePreview(int top, int left, int height, int width)
        {
            // GetRoi takes width before height, hence the swapped argument order. The result is
            // stored so that channel changes can reuse it.
            this.previewBounds = this.GetRoi(top, left, width, height);
            this.CalculatePreviewAsync(this.previewBounds);
        }

        private void CalculatePreviewAsync(SubsetBounds roiBounds)
        {
            FunctionBase function = this.functionViewModel.Function;
            // With no function selected, nothing is queued.
            if (function == null)
            {
                return;
            }

            // Tells the task manager whether any input is a live image that is still being
            // updated.
            bool knownLive = this.HasLivePrimaryInputImage;

            this.previewTaskManager.CalculatePreviewAsync(function, roiBounds, this.previewImage2dView, knownLive);
        }
        protected void OnPropertyChanged(string name)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// A container counts as live only when it holds a live image that is currently updating; a
        /// finished live acquisition does not.
        /// </summary>
        private static bool IsLiveContainer(DocumentContainer container)
        {
            return
                container != null &&
                container.ContainedImageType == ImageDocumentType.Live &&
                container.IsContainedImageUpdating;
        }

        private void FirstInputImage_DisplaySetting_Channels_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            // Only the listed display properties trigger a recompute. An empty name, which means
            // all properties changed, is included, and any other name returns early.
            switch (e.PropertyName)
            {
                case "Low":
                case "High":
                case "Gamma":
                case "Weight":
                case "Color":
                case "ColorMode":
                case "PaletteName":
                case "IsSelected":
                case "SplinePoints":
                case "IsSplineMode":
                case "Name":
                case "Description":
                case "IsAutoApplyEnabled":
                case "LowerBestFitThreshold":
                case "UpperBestFitThreshold":
                case "":
                    break;
                default:
                    return;
            }

            // Important: RTF: 7468
            if (this.IsPreviewRunning && this.previewBounds != null)
            {
                // Reruns over the stored region. Before the first UpdatePreview there is no
                // region, so nothing runs.
                this.CalculatePreviewAsync(this.previewBounds);
            }
        }

        private SubsetBounds GetRoi(double top, double left, double width, double height)
        {
            // The result stays null when the primary input is missing or is not an image. With no
            // container area and no input viewer, the bounds remain a clone of the whole image.
            SubsetBounds bounds = null;
            DocumentDependencyContainer primaryInput = this.PrimaryInput;
            if (primaryInput != null)
            {
                ImageDocument image = primaryInput.Document as ImageDocument;
                if (image != null)
                {
                    bounds = image.Bounds.Clone();
                    var img2DViewModel = primaryInput.Viewer as Image2dViewModel;
                    if (img2DViewModel == null)
                    {
                        DocumentContainer container = null;
                        DocumentContainerArea dca = DocumentContainerArea.Instance;

                        if (dca != null)
                        {
                            // Viewers are looked up in this order: the input's own viewer, then
                            // the current view of the image's container, then the stored preview
                            // container, and finally a new container built for the image.
                            container = dca.ContainerFromDocument(image);
                            if (container != null)
                            {
                                img2DViewModel = container.ViewInfos.CurrentItem.Viewer as Image2dViewModel;
                            }
                            else if (this.previewContainer != null)
                            {
                                img2DViewModel = this.previewContainer.ViewInfos[typeof(Image2dViewModel)].Viewer
                                    as Image2dViewModel;
                            }
                            else
                            {
                                container = new DocumentContainer(image);
                                img2DViewModel = container.ViewInfos[typeof(Image2dViewModel)].Viewer as Image2dViewModel;
                            }
                        }
                    }

                    if (img2DViewModel != null)
                    {
                        if (img2DViewModel.ViewerPlugin != null)
                        {
                            // When a plugin provides render bounds, they replace the image bounds
                            // as the starting point.
                            bounds = ((ViewerPlugin)img2DViewModel.ViewerPlugin).GetRenderBounds(image).Clone();
                        }

                        // Each viewer dimension is pinned to its current index with size 1, so the
                        // preview covers only the displayed position. X and Y are then overwritten
                        // with the requested rectangle.
                        foreach (ImageDimensionView dim in img2DViewModel.Dimensions)
                        {
                            bounds.SetStart(dim.Dimension, dim.CurrentIndex);
                            bounds.SetSize(dim.Dimension, 1);
                        }

                        bounds.SizeX = (int)width;
                        bounds.SizeY = (int)height;
                        bounds.StartX = (int)left;
                        bounds.StartY = (int)top;
                    }
                }
            }

            return bounds;
        }

        private bool HasLivePrimaryInputImage
        {
            get
            {
                var dca = DocumentContainerArea.Instance;
                if (dca == null)
                {
                    return false;
                }

                // Checks every input, not only the first. An input without a container maps to
                // null, which IsLiveContainer rejects.
                var containers = this.InputDocuments.Select(ddc => dca.ContainerFromDocument(ddc.Document));
                return containers.Any(IsLiveContainer);
            }
        }

        private void Image2dView_PreviewRefreshRequested(
            object sender,
            PreviewUpdateEventArgs e)
        {
            // Viewer coordinates are truncated to whole pixels.
            this.UpdatePreview((int)e.Top, (int)e.Left, (int)e.Height, (int)e.Width);
        }

        private void Image2dView_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {
            // When IsPreviewVisible turns false in the viewer, the whole preview is stopped here
            // as well.
            if (e.PropertyName == "IsPreviewVisible")
            {
                var image2dView = (Image2dViewModel)sender;
                if (!image2dView.IsPreviewVisible)
                {
                    this.DeactivatePreview();
                }
            }
        }

        private void InputDocuments_CollectionChanged()
        {
            foreach (DocumentDependencyContainer document in this.InputDocuments)
            {
                if (document != null)
                {
                    // Removing before adding keeps one registration per input across repeated
                    // Update calls.
                    DocumentChangedEventManager.RemoveListener(document, this.documentChangedListener);
                    DocumentChangedEventManager.AddListener(document, this.documentChangedListener);
                }
            }
        }

        private void OnFunctionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Names starting with "@", "Input" or "Output" are ignored. Any other non-empty name
            // reruns the preview over the primary viewer's PreviewRect, provided the function is
            // not an ImageProcessingFunction or reports modified parameters, and the primary input
            // shows a 2D viewer.
            if (this.IsPreviewRunning
                && !e.PropertyName.StartsWith("@", StringComparison.Ordinal)
                && !e.PropertyName.StartsWith("Input", StringComparison.Ordinal)
                && !e.PropertyName.StartsWith("Output", StringComparison.Ordinal))
            {
                var function = sender as ImageProcessingFunction;
                DocumentDependencyContainer primary = this.PrimaryInput;
                if ((function == null || function.AreAnyParametersModified())
                    && primary != null
                    && !e.PropertyName.Equals(string.Empty))
                {
                    var viewer = primary.Viewer as Image2dViewModel;
                    if (viewer != null)
                    {
                        this.UpdatePreview(viewer.PreviewRect);
                    }
                }
            }
        }

        private void ProcessingViewModel_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // If a user has removed the document of the preview.
            if (e.OldValue != null)
            {
                var image = e.OldValue as ImageDocument;
                if (image != null)
                {
                    // The replaced image's channel handler is removed, so later display changes on
                    // that image no longer recompute.
                    var imageMetadataNodeStore = (ImageMetadataNodeStore)image.Metadata;
                    imageMetadataNodeStore.DisplaySetting.Channels.CollectionItemPropertyChanged -=
                        this.FirstInputImage_DisplaySetting_Channels_PropertyChanged;
                }
            }

            DocumentDependencyContainer primaryInput = this.PrimaryInput;
            if (primaryInput != null)
            {
                var image = primaryInput.Document as ImageDocument;
                // Stops the preview when the primary input now holds the new document or holds no
                // image. A change to another input, with an image still in the primary, leaves the
                // preview running.
                if (image == e.NewValue || image == null)
                {
                    this.DeactivatePreview();
                }
            }

            this.OnPropertyChanged("IsFunctionAvailable");
        }

        private void RestartPreviewIfChanged()
        {
            if (!this.IsPreviewRunning)
            {
                return;
            }

            DocumentDependencyContainer primaryInput = this.PrimaryInput;
            Image2dViewModel viewer;
            // Without a 2D viewer on the primary input there is no PreviewRect to rerun over.
            if (primaryInput == null || (viewer = primaryInput.Viewer as Image2dViewModel) == null)
            {
                return;
            }

            var imgProcFunction = this.functionViewModel.Function as ImageProcessingFunction;
            if (imgProcFunction == null || imgProcFunction.AreAnyParametersModified())
            {
                this.UpdatePreview(viewer.PreviewRect);
            }
        }
    }
}
