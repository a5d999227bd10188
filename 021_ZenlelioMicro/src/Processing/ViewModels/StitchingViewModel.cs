/*
 * Keeps a settings panel in step with a Stitching function. Parameter getters read Function, and
 * setters write through a dynamic proxy. StitchingMode is shown as three flags (Inplace, Fusion,
 * ShadingCorrection) and rebuilt from them whenever one changes. When the function's Input or the
 * input image's dimension layout changes, the panel rebuilds three things in order: the
 * off-principal-plane dimension entries, the position selectors copied from the 2D viewer or the
 * image bounds, and a cloned display setting. Any selector position or channel selection then
 * recomputes PrincipalStitchingPlane as a single-plane subset of the input bounds. Batch interface
 * members forward to the function through a shared XML helper, and undo/redo run as asynchronous
 * functions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.ViewModels;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Processing.ViewModels;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Processing.ViewModels
{
    #region StitchingViewModel
    [DataContextEntry("StitchingViewModel")]
    public partial class StitchingViewModel : ExtendedViewModelBase, IBatchableFunctionViewModel
    {
        #region SupportBatchableFunction
        /// <summary>
        /// The batch context lives on the stitching function itself, so CanNonAutomaticShading
        /// follows it through the "BatchContext" case handled in OnObservedObjectPropertyChanged.
        /// </summary>
        IBatchInfoBlock IBatchableFunction.BatchContext
        {
            get { return BatchableFunction.BatchContext; }
            set { BatchableFunction.BatchContext = value; }
        }

        IConsistencyInfo IBatchableFunction.ConsistencyInfo
        {
            get { return BatchableFunction.ConsistencyInfo; }
            set { BatchableFunction.ConsistencyInfo = value; }
        }

        /// <summary>
        /// The same object as Function, seen through the batch interface; every explicit batch
        /// member in this region forwards to it.
        /// </summary>
        private IBatchableFunction BatchableFunction
        {
            get { return Function; }
        }

        #region IBatchableFunctionViewModel Members

        /// <summary>
        /// Resets parameters on the wrapped function view model and raises no notifications of its
        /// own here.
        /// </summary>
        public void ResetFunctionParameters()
        {
            functionViewModel.ResetParameters();
        }

        #endregion 

        IConsistencyInfo IBatchableFunction.CheckConsistency()
       {
           return BatchableFunction.CheckConsistency();
       }

       FunctionBase IGetFunction.GetFunction()
       {
           return Function;
       }

       /// <summary>
       /// Passes the function view model's OnFunctionPropertyValueChanged as the callback, so the
       /// merged values are reported through the same path as edits made in the panel.
       /// </summary>
       bool IBatchableFunction.MergeAndApplyParameters(IXStorage parameters)
       {
           return BatchXmlHelper.MergeAndApplyParameters(parameters, BatchableFunction, functionViewModel.OnFunctionPropertyValueChanged);
       }

       /// <summary>
       /// Index 0 is assumed to exist; a function view model with no inputs would throw here.
       /// </summary>
       void IBatchableFunctionViewModel.SetInput(ImageDocument image)
       {
           // Set the standard function input for "Image"
           FunctionViewModel.Inputs[0].Document = image;
       }

       void IXPersistable.LoadFromXml(IXStorage st)
       {
           // Loading uses the same property-changed callback as merging, while saving below only
           // reads the function and needs none.
           BatchXmlHelper.LoadFromXml(st, BatchableFunction, functionViewModel.OnFunctionPropertyValueChanged);
       }

       void IXPersistable.SaveToXml(IXStorage st)
       {
           BatchXmlHelper.SaveToXml(st, BatchableFunction);
       }

        #endregion SupportBatchableFunction

        /// <summary>
        /// Chains to the constructor taking a FunctionViewModel, handing it one created for batch
        /// use.
        /// </summary>
        public StitchingViewModel() : this(FunctionViewModel.CreateBatchFunctionViewModel()) { }

        /// <summary>
        /// Fallback returned by Function whenever the function view model's function is not a
        /// Stitching, so Function never yields null.
        /// </summary>
        [NotNull]
        readonly Stitching stitchingFunction;

        /// <summary>
        /// All parameter setters write through this object while getters read Function. Member
        /// access on a dynamic is bound at run time, so a misspelled member name fails only when
        /// that line executes.
        /// </summary>
        readonly dynamic functionProxy;

        /// <summary>
        /// Panel-only text for the last overlap estimate; it is not sent to the function.
        /// </summary>
        string overlapString;
        /// <summary>
        /// These three flags are the panel's view of Function.StitchingMode, kept consistent by the
        /// two conversion methods below.
        /// </summary>
        bool fusion;
        bool shadingCorrection;
        bool inplace;

        /// <summary>
        /// Dimension list recorded at the last image update; InputImage_DataChanged compares
        /// against it to decide whether a full rebuild is needed.
        /// </summary>
        ImageDimension[] oldBounds;

        /// <summary>
        /// The wrapped DataChanged handler last registered on the input image, kept so that it can
        /// be removed.
        /// </summary>
        EventHandler<EventArgs> inputImageDataChangedHandler;

        readonly MetadataListItemCollection shadingOptionsListItemCollection;

        /// <summary>
        /// Decides ShadingCorrectionIsAutomatic, which is true only for AutomaticShading.
        /// </summary>
        ShadingOptions shadingOption;

        readonly FunctionViewModel functionViewModel;

        /// <summary>
        /// Holds the clone chosen in UpdateDisplaySettings; its channel selection supplies the
        /// channel of the principal plane.
        /// </summary>
        DisplaySetting displaySetting;

        /// <summary>
        /// One position selector per dimension other than C, M and B; the selectors' current
        /// indexes fix the principal plane, and the collection can be looked up by the dimension's
        /// name string.
        /// </summary>
        readonly ImageDimensionViewCollection selectImageDimensionCollection;

        /// <summary>
        /// One entry per dimension with more than one plane that can be stitched off the principal
        /// plane; each entry's mode is mirrored into the function's OffPrincipalPlaneStitchModes.
        /// </summary>
        readonly ObservableKeyedCollection<ImageDimension, SelectableDimension> stitchIndividuallyDimensions;

        public FunctionViewModel FunctionViewModel
        {
            get { return functionViewModel; }
        }
        
        #region Input

        public ImageDimensionViewCollection SelectImageDimensionCollection
        {
            get { return selectImageDimensionCollection; }
        }

        #endregion Input

        #region Properties

        public bool IsEnabled
        {
            get { return Image != null; }
        }

        public bool HaveImage2dView
        {
            // True when a 2D viewer exists for the image, or, for a wrapper, for its wrapped
            // document, because GetImage2dView unwraps.
            get
            {
                Image2dViewModel image2dView = GetImage2dView(Image);
                return image2dView != null ? true : false;
            }
        }

        public bool IsMultidimensional
        {
            get
            {
                // Null image counts as not multidimensional, which also avoids reading Bounds on
                // null.
                if (Image == null)
                    return false;

                // Counts the dimensions that do not matter (M or a single plane) and reports
                // whether any remain; for example, with M of size 20, Z of size 1 and T of size 5,
                // two are counted and T remains, so the result is true.
                ImageDimension[] dimensions = Image.Bounds.GetContainedDimensions();
                int ignoredCount = 0;
                foreach(var dimension in dimensions)
                {
                    if ((dimension == ImageDimension.M) || (Image.Bounds.GetSize(dimension) <= 1))
                        ignoredCount++;
                }
                return (dimensions.Length - ignoredCount > 0);
            }
        }

        public ICollection StitchIndividuallyDimensions
        {
            get { return stitchIndividuallyDimensions; }
        }

        #region DisplaySetting

        public DisplaySetting DisplaySetting
        {
            get { return displaySetting; }
            // The order matters: the old setting is released first, null is replaced by a fresh
            // instance so DisplaySetting is never null afterwards, the principal plane is
            // recomputed from the new channel selection, the new setting is pushed to every entry,
            // and only then is it observed. Observing it is how SelectedChannel changes reach
            // OnObservedObjectPropertyChanged.
            private set
            {
                if (displaySetting != value)
                {
                    // Unsubscribe old display setting
                    StopListening(displaySetting);

                    displaySetting = value ?? new DisplaySetting();

                    UpdatePrincipalStitchingPlane();

                    foreach (var dim in stitchIndividuallyDimensions)
                    {
                        dim.DisplaySetting = displaySetting;
                    }
                    // Start listening to new display setting
                    StartListening(displaySetting);
                    OnPropertyChanged("DisplaySetting");
                }
            }
        }

        #endregion DisplaySetting

        #region Function Parameters

        public bool DoDebugging
        {
            // These parameter setters raise nothing themselves; the notification comes back from
            // the function's own change event, which the default case in
            // OnObservedObjectPropertyChanged re-raises under the same name.
            get { return Function.DoDebugging; }
            set { functionProxy.DoDebugging = value; }
        }

        public int MinimalMovingOverlap
        {
            get { return Function.MinimalMovingOverlap; }
            set { functionProxy.MinimalMovingOverlap = value; }
        }

        public int MaximalShift
        {
            get { return Function.MaximalShift; }
            // The vector is written straight to Function, not through the proxy, and uses the
            // value on both axes; 50 becomes (50, 50).
            set 
            {
                functionProxy.MaximalShift = value;
                Function.MaximalShiftVector = new Vector(new double[] {value, value});
            }
        }

        public int PaddingPercentage
        {
            get { return Function.PaddingPercentage; }
            set { functionProxy.PaddingPercentage = value; }
        }

        // In order for Back/Forward Navigation to take StitchingComparer into account
        public StitchingComparer StitchingComparer
        {
            // Unlike the other parameters, this one raises its own notification right after the
            // write.
            get { return Function.StitchingComparer; }
            set 
            { 
                functionProxy.StitchingComparer = value;
                OnPropertyChanged("StitchingComparer");
            }
        }

        public bool BasicOptimizer
        {
            // Reads true for either standard mode, but writing true always selects
            // IndependentStitchingStandard and false selects None, so setting true while the fast
            // standard mode is active replaces it. The change reaches bindings because
            // OnPropertyChanged turns "StitchingOverlaps" into "BasicOptimizer".
            get { return Function.StitchingOverlaps == StitchingOverlapMode.IndependentStitchingFastStandard
                || Function.StitchingOverlaps == StitchingOverlapMode.IndependentStitchingStandard; }
            set
            {
                functionProxy.StitchingOverlaps = value ? StitchingOverlapMode.IndependentStitchingStandard : StitchingOverlapMode.None;
            }
        }

        public bool DoSobel
        {
            get { return Function.DoSobel; }
            set { functionProxy.DoSobel = value; }
        }

        public bool Inplace
        {
            get { return inplace; }
            set
            {
                // The equality guard ends the round trip: writing the mode raises "StitchingMode",
                // which sets the flags again, and an unchanged flag stops there.
                if (inplace != value)
                {
                    inplace = value;
                    UpdateStitchingModeFromFusionShadeInplace();
                    OnPropertyChanged("Inplace");
                }
            }
        }

        public bool Fusion
        {
            get { return fusion; }
            set
            {
                if (fusion != value)
                {
                    fusion = value;
                    UpdateStitchingModeFromFusionShadeInplace();
                    OnPropertyChanged("Fusion");
                }
            }
        }

        public MetadataListItemCollection ShadingOptionsListItemCollection
        {
            get { return shadingOptionsListItemCollection; }
        }

        public bool ShadingCorrection
        {
            get { return shadingCorrection; }
            set
            {
                if (shadingCorrection != value)
                {
                    shadingCorrection = value;
                    UpdateStitchingModeFromFusionShadeInplace();
                    OnPropertyChanged("ShadingCorrection");
                }
            }
        }

        public ShadingOptions ShadingOption
        {
            get { return shadingOption; }
            set
            {
                // Goes through the same mode rebuild because that method also sets
                // ShadingCorrectionIsAutomatic from this option.
                if (shadingOption != value)
                {
                    shadingOption = value;
                    UpdateStitchingModeFromFusionShadeInplace();
                    OnPropertyChanged("ShadingOption");
                }
            }
        }

        public double SearchDepthTile2
        {
            get { return Function.SearchDepthTile2; }
            set { functionProxy.SearchDepthTile2 = value; }
        }

        public double SearchDepthTile1
        {
            get { return Function.SearchDepthTile1; }
            set { functionProxy.SearchDepthTile1 = value; }
        }

        public double ConfidenceThreshold
        {
            get { return Function.ConfidenceThreshold; }
            set { functionProxy.ConfidenceThreshold = value; }
        }

        public bool CanNonAutomaticShading
        {
            // Non-automatic shading is offered only outside batch runs, that is, while the
            // function has no batch context.
            get { return BatchableFunction.BatchContext == null; }
        }

        #endregion Function Parameters

        #region Extended properties

        public ImageDocument Image
        {
            // Null until an input is set, which disables the panel through IsEnabled and makes
            // most update methods do nothing.
            get { return Function.Input; }
        }

        #endregion Extended properties

        [NotNull]
        public Stitching Function
        {
            // Prefers the function owned by the function view model and falls back to the
            // stitchingFunction field when that function is not a Stitching.
            get { return FunctionViewModel.Function as Stitching ?? stitchingFunction; }
        }

        public string OverlapString
        {
            get 
            {
                return overlapString;
            }
            set 
            {
                // Only a different string raises the notification; UpdatesOnNewImage clears it for
                // each new image.
                if (value != overlapString)
                {
                    overlapString = value;
                    OnPropertyChanged("OverlapString");
                }
            }
        }

        #endregion Properties

        #region Commands

        public void EstimateOverlap()
        {
                // Appends " %" to the estimate's string form, so an estimate of 12 shows as "12
                // %".
                OverlapString = Function.EstimateOverlap() + " %";
        }


        public void UndoStitching()
        {
            // The undo function gets locked documents and a pyramid, then starts asynchronously;
            // this method returns before the undo completes and observes no failure.
            UndoStitching undo = Function.GetUndo();
            new GeneralizedFunctionBuilder(undo).WithLockedDocuments().WithPyramid().GetFunction().ExecuteAsync();
        }

        public void RedoStitching()
        {
            // Mirrors UndoStitching, using the function's redo object.
            RedoStitching redo = Function.GetRedo();
            new GeneralizedFunctionBuilder(redo).WithLockedDocuments().WithPyramid().GetFunction().ExecuteAsync();
        }

        #endregion Commands

        public void ResetProcessingFunction()
        {
            // Initialization
            RememberMissedEventsWhileFrozen = false;
            // Events are frozen, with RememberMissedEventsWhileFrozen turned off, so the many
            // property changes below raise no notifications one by one. The finally block
            // unfreezes, invalidates the proxy and raises an empty property name, which WPF treats
            // as every property changed.
            FreezeEvents(true);
            try
            {
                // Viewer state and dimension entries are rebuilt before the defaults so the
                // principal plane and the off-plane modes refer to the current image.
                GetCurrentImageAccessor();
                UpdateReferencedDimensions();

                // The mode is reset first and the flags are rebuilt from it at once, so the
                // panel's flags never disagree with the restored mode. Each cast assumes the
                // metadata default has exactly that type; a mismatch throws InvalidCastException,
                // and the finally block still unfreezes events.
                functionProxy.StitchingMode = (StitchingMode)Function.Metadata["StitchingMode"].DefaultValue;
                UpdateFusionShadeInplaceFromStitchingMode();
                DoSobel = (bool)Function.Metadata["DoSobel"].DefaultValue;

                SearchDepthTile2 = (double)Function.Metadata["SearchDepthTile2"].DefaultValue;
                SearchDepthTile1 = (double)Function.Metadata["SearchDepthTile1"].DefaultValue;
                MaximalShift = (int)Function.Metadata["MaximalShift"].DefaultValue;
                PaddingPercentage = (int)Function.Metadata["PaddingPercentage"].DefaultValue;
                ConfidenceThreshold = (double)Function.Metadata["ConfidenceThreshold"].DefaultValue;
                MinimalMovingOverlap = (int)Function.Metadata["MinimalMovingOverlap"].DefaultValue;
                StitchingComparer = (StitchingComparer)Function.Metadata["StitchingComparer"].DefaultValue;
                functionProxy.StitchingOverlaps = (StitchingOverlapMode)Function.Metadata["StitchingOverlaps"].DefaultValue;
            }
            finally
            {
                FreezeEvents(false);
                functionProxy.Invalidate();
                OnPropertyChanged(String.Empty);
            }
        }

        #region Live play interval update

        public void GetCurrentViewerPositionCommand(Object parameter)
        {
            // Only the parameter "C" does anything, and it re-reads the display setting; any other
            // value or a non-string is ignored. Each off-plane entry gets this method as its
            // command.
            String tmp = parameter as String;
            if(tmp != null && tmp.Equals("C"))
                UpdateDisplaySettings();
        }

        /// <summary>
        /// An image document has been selected / must happen after selecting a new function or image
        /// </summary>
        public void GetCurrentImageAccessor()
        {
            // Only the 2d viewer has to update
            UpdateSelectImageDimensions();

            // Runs after the selectors are rebuilt because the DisplaySetting setter recomputes
            // the principal plane from them.
            UpdateDisplaySettings();

            OnPropertyChanged("SelectImageDimensionCollection");
        }

        #endregion Live play interval update conv.

        #region PropertyChanged

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // "StitchingOverlaps" is swallowed and raised as "BasicOptimizer" instead, so bindings
            // never see a "StitchingOverlaps" notification from this view model.
            switch (e.PropertyName)
            {
                case "StitchingOverlaps":
                    OnPropertyChanged("BasicOptimizer");
                    break;
                default:
                    base.OnPropertyChanged(e);
                    break;
            }
        }

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles two sources: the stitching function and the current display setting; changes
            // from any other observed object only reach the base class.
            base.OnObservedObjectPropertyChanged(sender, e);

            Stitching function = Function;

            if (sender == function)
            {
                switch (e.PropertyName)
                {
                    case "Input":
                        // Rebuilds the entries, selectors and display setting for the new input
                        // before the image's DataChanged handler is registered.
                        UpdatesOnNewImage();

                        var inputImage = Image;
                        if (inputImage != null)
                        {
                            // Notification for ImageDocument - bounds or metadata changes

                            // 1. Make sure that there is only one event handler
                            inputImage.DataChanged -= this.inputImageDataChangedHandler;
                            // 1. register after update the StitchingFunction!
                            //    => Avoid notify via OnPropertyChanged('Input') while processing
                            this.inputImageDataChangedHandler = WeakEventHandler.Wrap<EventArgs>(InputImage_DataChanged, eh => inputImage.DataChanged -= eh);
                            inputImage.DataChanged += this.inputImageDataChangedHandler;
                            // Note: inputImage is the only input document, don't need to update on other metadata changes
                        }

                        break;
                    case "StitchingMode":
                        // Keeps the three flags in line when the mode is changed from outside the
                        // panel, for example by merged batch parameters.
                        UpdateFusionShadeInplaceFromStitchingMode();
                        break;
                    case "BatchContext":
                        OnPropertyChanged("CanNonAutomaticShading");
                        break;
                    case "NormalizationMode":
                        // A normalization change is reported as "BasicComparer", which bindings
                        // rely on for that name.
                        OnPropertyChanged("BasicComparer");
                        break;
                    case "PrincipalStitchingPlane":
                        // The plane or the off-plane modes may be set on the function directly, so
                        // the panel is rebuilt from the function in these two cases.
                        UpdateViewOfPrincipalStitchingPlane();
                        break;
                    case "OffPrincipalPlaneStitchModes":
                        UpdateViewOfOffPrincipalPlaneStitchMode();
                        break;
                    default:
                        OnPropertyChanged(e);
                        break;
                }
            }
            else if (sender == DisplaySetting)
            {
                switch (e.PropertyName)
                {
                    case "SelectedChannel":
                        // A channel picked in the display setting becomes the channel of the
                        // principal plane.
                        UpdatePrincipalStitchingPlane();
                        break;
                }
            }
        }

        private void UpdateViewOfPrincipalStitchingPlane()
        {
            // Works the opposite way to UpdatePrincipalStitchingPlane: it shows a plane already
            // stored on the function. Nothing happens while no plane is set.
            if (Function.PrincipalStitchingPlane == null)
                return;

            if (Image != null)
            {
                // StartC is used directly as an index into Channels, so it is checked against the
                // channel count before selecting.
                int channelIndex = Function.PrincipalStitchingPlane.StartC;
                if (displaySetting.Channels.Count > channelIndex && displaySetting.Channels.Count > 0)
                {
                    DisplaySetting.Channels[channelIndex].IsSelected = true;
                }

                SubsetBounds sb = Function.PrincipalStitchingPlane;


                // Old selectors are detached before the clear so their handlers stop reacting.
                foreach (var dim in selectImageDimensionCollection)
                {
                    Detach(dim);
                }
                selectImageDimensionCollection.Clear();
                foreach (ImageDimension dimension in Image.Bounds.GetContainedDimensions())
                {
                    switch (dimension)
                    {
                        case ImageDimension.C:
                            continue;
                        case ImageDimension.M:
                            continue;
                        default:
                            if (dimension == ImageDimension.B) continue;
                            if (sb.GetValid(dimension))
                            {
                                // The position is set before Attach subscribes, so the handler
                                // that recomputes the plane does not run while the stored plane is
                                // being shown.
                                ImageDimensionView dim = new ImageDimensionView(dimension, Image.Bounds.GetStart(dimension), Image.Bounds.GetSize(dimension));
                                dim.CurrentIndex = sb.GetStart(dimension);

                                Attach(dim);
                                selectImageDimensionCollection.Add(dim);
                                // Change also in stitchIndividuallyDimensions
                                foreach (var d in stitchIndividuallyDimensions)
                                {
                                    if (d.ImageDimension == dimension)
                                        d.ImageDimensionView = dim;
                                }
                            }
                            else
                            {
                                // Dimensions the stored plane does not mark as valid start at
                                // index 0.
                                var dim = new ImageDimensionView(dimension, Image.Bounds.GetStart(dimension), Image.Bounds.GetSize(dimension));
                                dim.CurrentIndex = 0;
                                Attach(dim);
                                selectImageDimensionCollection.Add(dim);
                                foreach (var d in stitchIndividuallyDimensions)
                                {
                                    if (d.ImageDimension == dimension)
                                        d.ImageDimensionView = dim;
                                }

                            }
                            break;
                    }
                }
            }
        }

        private void UpdateViewOfOffPrincipalPlaneStitchMode()
        {
                // Entries are detached before the clear; the final Attach resets the function's
                // modes from the rebuilt list.
                Detach(stitchIndividuallyDimensions);
                stitchIndividuallyDimensions.Clear();

                if (Image != null)
                {
                    foreach (ImageDimension id in Image.Bounds.GetContainedDimensions())
                    {
                        if (Image.Bounds.GetSize(id) > 1)
                        {
                            OffPrincipalPlaneStitchMode stitchMode = OffPrincipalPlaneStitchMode.ByReference;
                            // Only dimensions that have an entry in the function's map and more
                            // than one plane get an entry here; other dimensions are left out.
                            bool isContainedId = Function.OffPrincipalPlaneStitchModes.TryGetValue(id, out stitchMode);
                            if (isContainedId)
                            {
                                var osd = new SelectableDimension();
                                // Initialize with metaData
                                osd.ImageDimension = id;
                                osd.IsSelectable = true;
                                // The selector collection is looked up by the dimension's name
                                // string, so an entry is linked only to a selector that already
                                // exists.
                                if (selectImageDimensionCollection.Contains(id.ToString()))
                                {
                                    osd.ImageDimensionView = selectImageDimensionCollection[id.ToString()];
                                }
                                // General overwrites properties 
                                // => don't depend on data changed, but information is stored in this layer too
                                osd.CanStitchMultiple = Stitching.CanStitchMultiple(id);
                                // Dimensions that cannot be stitched in multiples are forced to
                                // Independent before the stored mode is considered.
                                if (!osd.CanStitchMultiple)
                                {
                                    osd.OffPrincipalPlaneStitchMode = OffPrincipalPlaneStitchMode.Independent;
                                }
                                if (id == ImageDimension.C)
                                {
                                    osd.DisplaySetting = DisplaySetting;
                                }
                                osd.CanByReference = Stitching.CanStitchByReference(id);
                                // A stored ByReference is applied only where the dimension allows
                                // it; otherwise the entry keeps the mode it already has. Any other
                                // stored mode is taken as is.
                                if (stitchMode == OffPrincipalPlaneStitchMode.ByReference && osd.CanByReference)
                                {
                                    osd.OffPrincipalPlaneStitchMode = stitchMode;
                                }
                                else if (stitchMode != OffPrincipalPlaneStitchMode.ByReference)
                                {
                                    osd.OffPrincipalPlaneStitchMode = stitchMode;
                                }

                                // Each entry's "current position" command runs
                                // GetCurrentViewerPositionCommand.
                                osd.GetCurrentPositionCommand = new RelayCommand(GetCurrentViewerPositionCommand);
                                stitchIndividuallyDimensions.Add(osd);
                            }
                        }
                    }
                }

                // Attach clears the function's modes and writes back each entry's mode, so the map
                // ends up equal to the entries.
                Attach(stitchIndividuallyDimensions);
            }

        void UpdateFusionShadeInplaceFromStitchingMode()
        {
            // Exact inverse of UpdateStitchingModeFromFusionShadeInplace, so every mode listed
            // here maps back to itself. Each flag setter writes the mode again, so the function
            // passes through intermediate modes while the three assignments run; the last one
            // restores the starting mode. Modes not listed leave the flags unchanged.
            switch (Function.StitchingMode)
            {
                case StitchingMode.Inplace:
                    Inplace = true;
                    Fusion = false;
                    ShadingCorrection = false;
                    break;

                case StitchingMode.Fusion:
                    Inplace = false;
                    Fusion = false;
                    ShadingCorrection = false;
                    break;

                case StitchingMode.FusionAndShadingCorrection:
                    Inplace = false;
                    Fusion = false;
                    ShadingCorrection = true;
                    break;

                case StitchingMode.FusionShadingCorrection:
                    Inplace = false;
                    Fusion = true;
                    ShadingCorrection = true;
                    break;

                case StitchingMode.ShadingCorrection:
                    Inplace = false;
                    Fusion = true;
                    ShadingCorrection = false;
                    break;
            }
        }

        void UpdateStitchingModeFromFusionShadeInplace()
        {
            // Inplace wins regardless of the other two flags; the remaining four combinations each
            // map to one mode.
            if (Inplace == true)
                functionProxy.StitchingMode = StitchingMode.Inplace;
            else if (Inplace == false && Fusion == false && ShadingCorrection == false)
                functionProxy.StitchingMode = StitchingMode.Fusion;
            else if (Inplace == false && Fusion == false && ShadingCorrection == true)
                functionProxy.StitchingMode = StitchingMode.FusionAndShadingCorrection;
            else if (Inplace == false && Fusion == true && ShadingCorrection == true)
                functionProxy.StitchingMode = StitchingMode.FusionShadingCorrection;
            else if (Inplace == false && Fusion == true && ShadingCorrection == false)
                functionProxy.StitchingMode = StitchingMode.ShadingCorrection;
            else
            {
                functionProxy.StitchingMode = StitchingMode.Inplace;
                UpdateStitchingModeFromFusionShadeInplace();
            }

            // Written on every call, so a change to ShadingOption alone also updates the function.
            functionProxy.ShadingCorrectionIsAutomatic = (ShadingOption == ShadingOptions.AutomaticShading);
        }

        [System.Diagnostics.Conditional("NEVER_THIS_IS_DONE_BY_STITCHING_UPDATEMETADATA")]
        void UpdateOutputVisibilityAndCanInplaceFromStitchingMode()
        {
            switch (Function.StitchingMode)
            {
                case StitchingMode.Inplace:
                    Function.Metadata["Output"].Visibility = System.Windows.Visibility.Collapsed;
                    break;

                case StitchingMode.Fusion:
                    Function.Metadata["Output"].Visibility = System.Windows.Visibility.Visible;
                    break;

                case StitchingMode.FusionAndShadingCorrection:
                    Function.Metadata["Output"].Visibility = System.Windows.Visibility.Visible;
                    break;

                case StitchingMode.FusionShadingCorrection:
                    Function.Metadata["Output"].Visibility = System.Windows.Visibility.Visible;
                    break;

                case StitchingMode.ShadingCorrection:
                    Function.Metadata["Output"].Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }

        #endregion PropertyChanged

        #region EventHandler ImageDocument

        // Update on changed Bounds or Metadata
        // Metadata: Update on DisplaySetting.SelectedChannel to update _stitchingFunction#PrincipalStitchingPlane
        // Bounds: Update DisplaySettings just for new Bounds
        private void InputImage_DataChanged(object sender, EventArgs eventArgs)
        {
            DataChangedEventArgs e = eventArgs as DataChangedEventArgs ?? new DataChangedEventArgs(DataChangeHints.All);
            // Is stitching Mode changed? Only valid/invalid?
            if (oldBounds != null)
            {
                // The dimension lists are compared by position, so only a different set or order
                // of dimensions triggers a full rebuild. Size changes within the same dimensions
                // skip it and only refresh the display setting below.
                ImageDimension[] dims = Image.Bounds.GetContainedDimensions();
                if (dims.Length != oldBounds.Length)
                {
                    UpdatesOnNewImage();
                }
                else
                {
                    for (int i = 0; i < dims.Length; i++)
                    {
                        if (dims[i] != oldBounds[i])
                        {
                            UpdatesOnNewImage();
                            break;
                        }
                    }
                }
            }
            else
                UpdatesOnNewImage();

            // Test, if all channels are valid and available => otherwise select first available
            int oldSelectedChannel = 0;
            // Remembers the last channel that is both selected and available, defaulting to 0 when
            // none is.
            ChannelSettingCollection csc = DisplaySetting.Channels;
            for (int i = 0; i < csc.Count; i++)
            {
                if (csc[i].IsSelected && csc[i].IsAvailable)
                    oldSelectedChannel = i;
            }
            // Refreshes the display setting even when no rebuild happened, so changed channel
            // availability is applied.
            UpdateDisplaySettings();
            // The remembered index is checked against the collection's count and reselected only
            // when that channel is available.
            if (oldSelectedChannel < csc.Count && csc[oldSelectedChannel].IsAvailable)
                csc[oldSelectedChannel].IsSelected = true;
        }

        /// <summary>
        /// Called when a new image is selected or its metadata are changed 
        /// </summary>
        void UpdatesOnNewImage()
        {
            if (Image != null)
            {
                // The dimension list is stored for the next DataChanged comparison, and the
                // viewer-change hook is registered for the image's container.
                oldBounds = Image.Bounds.GetContainedDimensions();
                RequeryCommandsOnViewerChange(Image);
            }

            // The order matters: entries first, then selectors, which rebind the entries' views,
            // then the display setting, whose setter pushes itself to the entries and recomputes
            // the plane.
            UpdateReferencedDimensions();
            UpdateSelectImageDimensions();
            UpdateDisplaySettings();

            // Any earlier overlap estimate belonged to the previous image, so it is cleared.
            OverlapString = String.Empty;

            OnPropertyChanged("IsEnabled");
            OnPropertyChanged("Image");
            OnPropertyChanged("IsMultidimensional");
            OnPropertyChanged("IsMultiChannel");
        }
        #endregion EventHandler ImageDocument

        private static void RequeryCommandsOnViewerChange(ImageDocument imageDocument)
        {
            // Unsubscribe-then-subscribe leaves at most one handler per container. The handler is
            // static, so the subscription holds no reference to this view model.
            DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(imageDocument);
            if (container != null)
            {
                container.ViewInfos.CurrentItemChanged -= OnViewerChanged;
                container.ViewInfos.CurrentItemChanged += OnViewerChanged;
            }
        }

        private static void OnViewerChanged(object sender, EventArgs e)
        {
            // Makes WPF re-query CanExecute of all commands, which re-evaluates the get-view
            // button's enabled state when the current view changes.
            CommandManager.InvalidateRequerySuggested();
        }

        #region Update on image changed

        private void UpdateReferencedDimensions()
        {
            // Handlers must come off before the clear, because afterwards the old entries are no
            // longer reachable.
            Detach(stitchIndividuallyDimensions);
            stitchIndividuallyDimensions.Clear();

            if (Image != null)
            {
                foreach (ImageDimension id in Image.Bounds.GetContainedDimensions())
                {
                    // Default entries: dimensions that can be stitched in multiples and have more
                    // than one plane. The mode is ByReference where allowed and AllIndependent
                    // otherwise.
                    if (Stitching.CanStitchMultiple(id) && Image.Bounds.GetSize(id) > 1)
                    {
                        var selectable = new SelectableDimension();
                        selectable.ImageDimension = id;
                        selectable.IsSelectable = true;
                        selectable.CanByReference = Stitching.CanStitchByReference(id);
                        selectable.OffPrincipalPlaneStitchMode = selectable.CanByReference
                            ? OffPrincipalPlaneStitchMode.ByReference
                            : OffPrincipalPlaneStitchMode.AllIndependent;
                        stitchIndividuallyDimensions.Add(selectable);
                    }
                }
            }

            Attach(stitchIndividuallyDimensions);
        }

        private void Attach(IEnumerable<SelectableDimension> selectableDimensions)
        {
            // Clearing first keeps modes for dimensions that are no longer listed from staying on
            // the function.
            Function.ClearSetOffPrincipalPlaneStitchModes();
            foreach (var selectable in selectableDimensions)
            {
                Attach(selectable);
                // Each entry's current mode is written immediately, so the function is in step
                // even before the user edits anything.
                Function.SetOffPrincipalPlaneStitchMode(selectable.ImageDimension, selectable.OffPrincipalPlaneStitchMode);
            }
        }

        private void Attach(SelectableDimension selectableDimension)
        {
            selectableDimension.PropertyChanged += OnSelectableDimensionPropertyChanged;
        }

        private void OnSelectableDimensionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SelectableDimension selectable = (SelectableDimension)sender;
            // Only mode changes are forwarded; other entry property changes do not touch the
            // function.
            if (e.PropertyName == "OffPrincipalPlaneStitchMode")
            {
                Function.SetOffPrincipalPlaneStitchMode(selectable.ImageDimension, selectable.OffPrincipalPlaneStitchMode);
            }
        }

        private void Detach(IEnumerable<SelectableDimension> selectableDimensions)
        {
            // Must run on the old entries before their collection is cleared, mirroring Attach.
            foreach (var selectable in selectableDimensions)
            {
                Detach(selectable);
            }
        }

        private void Detach(SelectableDimension selectableDimension)
        {
            selectableDimension.PropertyChanged -= OnSelectableDimensionPropertyChanged;
        }

        // Update DisplaySettings
        /// <summary>
        /// Keep DisplaySettings up to date after image selection
        /// 1. Image WrappedDocument#DisplaySetting.Channels are invalid?
        /// 2. Channels selections => only selected available?
        /// 3. Image document is adapted by changes in MetadataNodeStore##Apply('T') etc.
        /// </summary>
        private void UpdateDisplaySettings()
        {
            // Stays null when there is no image; DisplaySetting is then left unchanged, but the
            // notifications below are still raised.
            DisplaySetting newDisplaySetting = null;

            if (Image != null)
            {
                // Search, if there is an 2dView bound to the selected image 
                // to get its display settings, if possible
                Image2dViewModel viewer = GetImage2dView(Image);
                ImageDocumentWrapper wrappedDocument = Image as ImageDocumentWrapper;
                // A wrapper takes the wrapped document's metadata setting even when a 2D viewer
                // exists; otherwise the viewer's setting wins over the image's metadata. Each
                // source is cloned before use.
                if (viewer != null && wrappedDocument == null)
                {
                    newDisplaySetting = viewer.DisplaySetting.Clone();
                }
                else if (wrappedDocument!=null)
                {
                    newDisplaySetting = wrappedDocument.WrappedDocument.Metadata.DisplaySetting.Clone();
                }
                else if (Image != null)
                {
                    newDisplaySetting = Image.Metadata.DisplaySetting.Clone();
                }
            }

            if (newDisplaySetting != null)
            {
                UpdateDisplaySettings(newDisplaySetting);
            }

            // Trigger also: radioButtonMode_Checked - Stitching.PrincipalStitchingPlane not playEnabled?
            OnPropertyChanged("DisplaySetting");
            OnPropertyChanged("HaveImage2dView");
            OnPropertyChanged("SubsetString");
        }

        private void UpdateDisplaySettings(DisplaySetting newDisplaySetting)
        {
            ImageDocument imageDocument = functionProxy.Input;

            if (imageDocument != null && newDisplaySetting != null)
            {
                // The channel range comes from the input's own bounds; for StartC 2 and SizeC 3 it
                // is 2 to 4, and indexes are absolute positions in Channels, so the setting must
                // have at least maxC + 1 entries.
                int minC = imageDocument.Bounds.StartC;
                int maxC = imageDocument.Bounds.StartC + imageDocument.Bounds.SizeC - 1;

                int oldSelectedChannelIndex = -1;
                if (imageDocument is ImageDocumentWrapper) // Changes selected channel index => must be corrected
                {
                    // For a wrapper, channels outside the range are made unavailable and
                    // unselected, channels inside are made available, and the first channel of the
                    // range is selected.
                    newDisplaySetting.Channels[minC].IsAvailable = true;
                    newDisplaySetting.Channels[minC].IsSelected = true;

                    for (var i = 0; i < newDisplaySetting.Channels.Count; i++)
                    {
                        if (i < minC || i > maxC)
                        {
                            newDisplaySetting.Channels[i].IsAvailable = false;
                            newDisplaySetting.Channels[i].IsSelected = false;
                        }
                        else
                        {
                            newDisplaySetting.Channels[i].IsAvailable = true;
                        }
                    }
                    // Get information, which channel is selected
                    for (var i = 0; i < ((ImageDocumentWrapper)imageDocument).WrappedDocument.Metadata.DisplaySetting.Channels.Count; i++)
                    {
                        if (((ImageDocumentWrapper)imageDocument).WrappedDocument.Metadata.DisplaySetting.Channels[i].IsSelected && newDisplaySetting.Channels[i].IsAvailable)
                        {
                            oldSelectedChannelIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a wrapper, the earlier selection comes from the image's metadata
                    // setting, not from the viewer's.
                    for (var i = 0; i < imageDocument.Metadata.DisplaySetting.Channels.Count; i++)
                    {
                        if (imageDocument.Metadata.DisplaySetting.Channels[i].IsSelected && newDisplaySetting.Channels[i].IsAvailable)
                        {
                            oldSelectedChannelIndex = i;
                            break;
                        }
                    }
                }


                // With no match, or a match outside the range, the first channel of the range is
                // used; in the 2 to 4 example that is channel 2.
                if (oldSelectedChannelIndex == -1 || oldSelectedChannelIndex < minC || oldSelectedChannelIndex > maxC)
                {
                    oldSelectedChannelIndex = minC;
                }

                // Merging is turned off and one channel selected, so the principal plane always
                // has a single channel to pick.
                newDisplaySetting.MergeChannels = false;

                newDisplaySetting.Channels[oldSelectedChannelIndex].IsSelected = true;
            }

            // Update the display setting of the 2d view
            DisplaySetting = newDisplaySetting;
        }

        /// <summary>
        /// Synchronize the visibility of the selectImageDimension data with the current image
        /// </summary>
        private void UpdateSelectImageDimensions()
        {
            // Nothing changes without an image, so the previous selectors stay in place.
            if (Image != null)
            {
                Image2dViewModel viewer = GetImage2dView(Image);

                SubsetBounds sb = Image.Bounds;

                // viewer is the 2d view of the selected document => the same bounds
                if (viewer != null)
                {
                    foreach (var olddim in selectImageDimensionCollection)
                    {
                        Detach(olddim);
                    }

                    selectImageDimensionCollection.Clear();
                    foreach (ImageDimensionView dim in viewer.Dimensions)
                    {
                        ImageDimension id = dim.Dimension;

                        switch (id)
                        {

                            case ImageDimension.C:
                                break;
                            case ImageDimension.M:
                                break;

                            // With a viewer, C, M, B and single-plane dimensions get no selector,
                            // and each new selector copies the viewer's position with play
                            // disabled.
                            default:
                                // Not correct regarding multidim (size 1 in multidim?!)
                                if (id != ImageDimension.B && sb.GetSize(id) > 1)
                                {
                                    var _dim = new ImageDimensionView(id, sb.GetStart(id), sb.GetSize(id));
                                    // Current is set after Attach here, so each selector's
                                    // position change can already recompute the principal plane.
                                    Attach(_dim);
                                    _dim.Current = dim.Current;
                                    _dim.IsPlayEnabled = false;
                                    selectImageDimensionCollection.Add(_dim);
                                }
                                break;
                        }
                        // Change also in stitchIndividuallyDimensions
                        foreach (var d in stitchIndividuallyDimensions)
                        {
                            // Entries are linked to the viewer's own dimension views, not to the
                            // copies, and this happens even for dimensions skipped above.
                            if (d.ImageDimension == id)
                                d.ImageDimensionView = dim;
                        }
                    }
                }
                else
                {
                    foreach (var olddim in selectImageDimensionCollection)
                    {
                        Detach(olddim);
                    }
                    // No Image 2d view => reproduce underlying image document
                    selectImageDimensionCollection.Clear();
                    // Without a viewer, every contained dimension except C, M and B gets a
                    // selector, whatever its size, starting at Current 1.
                    foreach (ImageDimension id in sb.GetContainedDimensions())
                    {
                        switch (id)
                        {
                            case ImageDimension.C:
                                continue;
                            case ImageDimension.M:
                                continue;
                            default:
                                if (id == ImageDimension.B) continue;
                                ImageDimensionView dim = new ImageDimensionView(id, sb.GetStart(id), sb.GetSize(id));
                                dim.Current = 1;
                                Attach(dim);
                                selectImageDimensionCollection.Add(dim);
                                // Change also in stitchIndividuallyDimensions
                                foreach (var d in stitchIndividuallyDimensions)
                                {
                                    if (d.ImageDimension == id)
                                        d.ImageDimensionView = dim;
                                }
                                break;

                        }
                    }
                }
                // Raised only when an image exists, because the viewer lookup depends on it.
                OnPropertyChanged("HaveImage2dView");
            }
        }

        private void Attach(ImageDimensionView selectImageDimension)
        {
            // The three subscriptions must stay paired with Detach, or replaced selectors would
            // keep calling into this view model.
            selectImageDimension.PropertyChanged += SelectImageDimension_PropertyChanged;
            selectImageDimension.GetViewButtonClicked += SelectImageDimension_GetViewButtonClicked;
            selectImageDimension.GetViewButtonCanExecute += SelectImageDimension_GetViewButtonCanExecute;
        }

        private void Detach(ImageDimensionView imageDimensionView)
        {
            imageDimensionView.PropertyChanged -= SelectImageDimension_PropertyChanged;
            imageDimensionView.GetViewButtonClicked -= SelectImageDimension_GetViewButtonClicked;
            imageDimensionView.GetViewButtonCanExecute -= SelectImageDimension_GetViewButtonCanExecute;
        }

        private void SelectImageDimension_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only position changes recompute the plane; other selector property changes are
            // ignored.
            if (e.PropertyName.Equals("Current"))
                UpdatePrincipalStitchingPlane();
        }

        private void UpdatePrincipalStitchingPlane()
        {
            // The local shadows the Image property but holds the same input; with no input, the
            // plane is left as it is.
            ImageDocument Image = Function.Input;
            if (Image != null)
            {
                SubsetBounds bounds = Image.Bounds;

                Function.PrincipalStitchingPlane = GetPrincipalStitchingPlane(Image.Bounds);
            }
        }

        private SubsetBounds GetPrincipalStitchingPlane(SubsetBounds bounds1)
        {
            // Works on a clone of the bounds. Each selector sets size 1 at its current index, the
            // first channel that is selected and available becomes StartC with SizeC 1, and any
            // other dimension still larger than one keeps its start and drops to size 1, except M,
            // which keeps all its planes.
            SubsetBounds principalBounds = bounds1.Clone();
            foreach (ImageDimensionView current in selectImageDimensionCollection)
            {
                principalBounds.SetSize(current.Dimension, 1);
                principalBounds.SetStart(current.Dimension, current.CurrentIndex);
            }

            // Must choose C
            if (DisplaySetting != null && DisplaySetting.Channels != null)
            {
                // For example, with Z selected at 4, T at 2 and channel 1 selected and available,
                // the result has Z at 4, T at 2 and C at 1, each of size 1, while M of size 20
                // stays 20. If no channel qualifies, C keeps its start and is reduced by the final
                // loop.
                for (int i = 0; i < DisplaySetting.Channels.Count; i++)
                {
                    if (DisplaySetting.Channels[i].IsSelected && DisplaySetting.Channels[i].IsAvailable)
                    {
                        principalBounds.SizeC = 1;
                        principalBounds.StartC = i;
                        break;
                    }
                }
            }

            foreach (ImageDimension key in principalBounds.GetContainedDimensions())
            {
                if (principalBounds.GetSize(key) > 1)
                {
                    if (key != ImageDimension.M)
                    {
                        principalBounds.SetSize(key, 1);
                    }
                }
            }
            return principalBounds;
        }

        private void SelectImageDimension_GetViewButtonClicked(object sender, ImageDimensionViewEventArgs e)
        {
            // Copies the 2D viewer's current position for the clicked dimension into every
            // matching selector; that position change then recomputes the principal plane through
            // SelectImageDimension_PropertyChanged.
            ImageDimension id = e.ImageDimension;
            if (Image != null)
            {
                Image2dViewModel viewer = GetImage2dView(Image);
                if (viewer != null)
                {
                    foreach (ImageDimensionView current in viewer.Dimensions)
                    {
                        if (current.Dimension == id)
                        {
                            foreach (var current2 in selectImageDimensionCollection)
                            {
                                if (current2.Dimension == id)
                                {
                                    current2.Current = current.Current;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void SelectImageDimension_GetViewButtonCanExecute(object sender, ImageDimensionViewCanExecuteEventArgs e)
        {
            // Starts disabled and becomes enabled only when the active document viewer is a 2D
            // view whose Data equals the input image.
            e.CanExecute = false;
            if (Image != null)
            {
                Image2dViewModel image2dViewModel = DocumentContainerArea.Instance.CurrentDocumentViewer as Image2dViewModel;
                if (image2dViewModel != null)
                {
                    e.CanExecute = image2dViewModel.Data == Image;
                }
            }
        }
        #endregion Update on image changed

        #region Get Image2dView
        Image2dViewModel GetImage2dView(ImageDocument document)
        {
            // Returns the first 2D view registered in the document's container. Without an
            // application context, a container or such a view, it unwraps a wrapper and repeats on
            // the wrapped document until a viewer is found or a non-wrapper is reached. A null
            // document yields null.
            Image2dViewModel viewer = null;
            if (document != null)
            {
                // See how it is done in ImageViewModel#Image2dViewModel
                // This method returns the first match, but any could be used because
                // they share the same display setting    
                if(ApplicationContext.Current != null)
                {
                    DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(document);
                    if (container != null)
                    {
                        ViewInfo viewInfo = container.ViewInfos[typeof(Image2dViewModel)];
                        if (viewInfo != null)
                        {
                            viewer = viewInfo.Viewer as Image2dViewModel;
                        }
                    }
                }


                // Else, check, if image is a ImageDocumentWrapper, if wrapped document has 2dView
                if(viewer == null)
                {
                    ImageDocumentWrapper wrap = document as ImageDocumentWrapper;
                    if (wrap != null)
                    {
                        ImageDocument wrapped = wrap.WrappedDocument;
                        return GetImage2dView(wrapped);
                    }
                }
            }
            return viewer;
        }
        #endregion Get Image2dView
    }
    #endregion StitchingViewModel
}
