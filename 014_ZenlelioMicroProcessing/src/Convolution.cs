/*
 * Filters an image with a PSF in Fourier space as a tiled processing function with three input
 * slots (image, PSF as given, adapted PSF) and one output. ExecuteCore first runs a PSF adaptation
 * sub-function and, when any channel asks for it, a cross-validation sub-function that supplies
 * the regularization parameter. It then derives the padding margins from the adapted PSF size and
 * hands over to the base execution. The base execution's tile and block callbacks build a fresh
 * Convolution2d or Convolution3d primitive on every call from shared fields: pass number,
 * transform kind, zero frequency, margins and running normalization extremes. The pass number
 * decides where input is clipped and when normalization is skipped. Most settings are stored per
 * channel and read through MultiChannelParameterIndex, so any code that walks the channels must
 * put that index back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using static System.Math;
using Convolution2d = Zenlelio.Micro.Processing.Primitives.Convolution2d;
using Convolution3d = Zenlelio.Micro.Processing.Primitives.Convolution3d;


namespace Zenlelio.Micro.Processing
{
	/// <summary>
    /// Class for computing the result image of a convolution of an arbitrary input image with a PSF image.
    /// </summary>
	[Function("Convolution", "Performs a general, arbitrary space invariant convolution/correlation in non-circulant Fourier space.")]
    public partial class Convolution : ImageProcessingFunction, IDynamicMetadata, ITileMemoryOptimizer
    {
        /// <summary>
        /// Default for RegularizationParameter, inside the 0.0001 to 0.1 range that the
        /// constructor's metadata gives that property.
        /// </summary>
        private const double DefaultBeta = 0.00178;

        /// <summary>
        /// Created at the start of each ExecuteCore run and cleared in its finally block; it runs
        /// the sub-functions with a progress weight and merges their progress in GetProgressInfo.
        /// </summary>
        private FunctionComposer composer;
        private ChangePixelType chgPixelType;
        /// <summary>
        /// Adapts the PSF to the input image; its output is routed into input slot 2.
        /// RunPSFAdaptation rebuilds it whenever it is missing or its split mode no longer matches
        /// this function's.
        /// </summary>
        private PSFAdaptation psfAdapter;
        /// <summary>
        /// Built only when some channel uses GCV, on top of the same adapter; while it exists and
        /// UseGCV is on, RegularizationParameter returns its per-channel result instead of the
        /// stored value.
        /// </summary>
        private GCV gcv;
        /// <summary>
        /// Per-side padding sizes plus the border mode exposed by Padding; the sizes are recomputed
        /// on every run from the adapted PSF size and become the primitives' borders.
        /// </summary>
        private Image3dBorder margin;
        /// <summary>
        /// Offset that the clipping in the final 2d pass (3) or 3d pass (5) adds to the input
        /// position; it is empty when margin content is shown, so nothing is skipped then.
        /// </summary>
        private Image3dBorder deltaMargin;
        private ProcessingDimensions currentTilingDimension;
        /// <summary>
        /// Handed to every primitive; it also decides whether tiling follows the input or the
        /// output bounds.
        /// </summary>
        private FourierTransformMode currentProcessingKind;
        /// <summary>
        /// Pixel type given to every output tile and block.
        /// </summary>
        private PixelType currentPixelType;
        /// <summary>
        /// Zero-frequency value of the transfer function; primitives scale by its reciprocal, so a
        /// value of 4 gives a DftScale of 0.25. GetPixelValue rejects values that are missing or
        /// not real.
        /// </summary>
        private Gray64ComplexFloatPixel currentZeroFrequency;
        /// <summary>
        /// Used as the transfer function of a 2d tile only when the tile inputs carry none; while
        /// it is set, the primitive treats the transfer function as polar.
        /// </summary>
        private Image2d polarSliceTfImage;
        /// <summary>
        /// The 3d counterpart of polarSliceTfImage, used the same way by Execute3d.
        /// </summary>
        private Image3d polarTfImage;
        private PixelType outputPixelType;
        private PsfDimension dimension;
        /// <summary>
        /// Running extremes collected from every tile's primitive with Max and Min, then passed
        /// into each later primitive, so normalization sees the range of all tiles processed so
        /// far.
        /// </summary>
        private float normMax;
        private float normMin;
        /// <summary>
        /// Pass number of the current run: 0 before any pass. CurrentMessage reads it for progress
        /// text, and the primitive builders and clipping code act on passes 3 to 6.
        /// </summary>
        private int currentPass;
        private bool showMarginContent;
        /// <summary>
        /// Set by SetOutputPixelType so that PreExecuteOverride keeps the chosen output type;
        /// cleared whenever Input changes.
        /// </summary>
        private bool forcedOutputPixelType;
        /// <summary>
        /// True after an input change and false once Dimension changes, so UpdateMetadata
        /// auto-detects the dimension only until some dimension has been set.
        /// </summary>
        private bool allowDimensionUpdate;
        /// <summary>
        /// String form of a new image document with trailing digits and colons stripped;
        /// GetParameterValues uses it as a prefix to spot parameter values that refer to a
        /// document.
        /// </summary>
        private readonly string docString = new ImageDocument().ToString().TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ':');
        /// <summary>
        /// Stored by SetMemoryLoad.
        /// </summary>
        private double memoryLoad = 1.0d;
        /// <summary>
        /// Makes Execute3d route the pass-5 result through a temporary block.
        /// </summary>
        private bool useProxy;
        private double globalWeights;

        #region Constructors...

        /// <summary>
        /// Constructor.
        /// </summary>
        public Convolution()
        {
            // Slot 0 holds the image, slot 1 the PSF as given and slot 2 the adapted PSF, which
            // PsfAdapter and RunPSFAdaptation connect to the adapter's output.
            InputImages.Add(new ImageDocument());
            InputImages.Add(new ImageDocument());
            InputImages.Add(new ImageDocument());
            OutputImages.Add(new ImageDocument());

            RunCoreLoopOnIntersectedBounds = false;
            CanRoiProcessing = false;

            // DFT Window
            Metadata.Add(new FunctionPropertyMetadata(
                "Window", MetadataListItemCollection.ForEnum(typeof(DftWindowMode)), DftWindowMode.Rectangular, ShowAllMode.ShowAlways));

            // Each setting is registered as metadata, and the property then takes that metadata's
            // default, so the metadata holds the initial values.
            Window = Metadata["Window"].GetDefaultValue<DftWindowMode>();

            // Dimension
            MetadataListItemCollection dimensionList = new MetadataListItemCollection(PsfDimension.Transverse, @"@PSFDimension_Transverse|Transverse", PsfDimension.AxialXZSection, @"@PSFDimension_AxialXZSection|Axial X-Z section", PsfDimension.AxialZYSection, @"@PSFDimension_AxialZYSection|Axial Z-Y section");
            Metadata.Add(new FunctionPropertyMetadata("Dimension", dimensionList, PsfDimension.Bead, ShowAllMode.ShowAlways));
            // Dimension's setter runs OnDimensionChanged whenever the value differs from the
            // field, which turns automatic dimension detection off until Input is set.
            Dimension = Metadata["Dimension"].GetDefaultValue<PsfDimension>();

            // PSF padding
            Metadata.Add(new FunctionPropertyMetadata("Padding", MetadataListItemCollection.ForEnum(typeof(ConvolutionBorder)), ConvolutionBorder.ApodizingMean));
            Padding = Metadata["Padding"].GetDefaultValue<ConvolutionBorder>();

            // Operand
            Metadata.Add(new FunctionPropertyMetadata("Operand", MetadataListItemCollection.ForEnum(typeof(ConvolutionOperand)), ConvolutionOperand.Psf));
            Operand = Metadata["Operand"].GetDefaultValue<ConvolutionOperand>();

            // Normalization
            MetadataListItemCollection normalizeModes = new MetadataListItemCollection(NormalizeMode.Clip, @"@Normalization_Clip|Clip", NormalizeMode.Auto, @"@Normalization_Auto|Auto");

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Normalization", normalizeModes, NormalizeMode.Clip));
            Normalization = Metadata["Normalization"].GetDefaultValue<NormalizeMode>();

            // Regularization
            MetadataListItemCollection regularizationModes = new MetadataListItemCollection(Regularization.ZeroOrder, @"@Regularization_ZeroOrder|G-difference", Regularization.FirstOrder, @"@Regularization_FirstOrder|Goods roughness");

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Regularization", regularizationModes, Regularization.ZeroOrder));
            Regularization = Metadata["Regularization"].GetDefaultValue<Regularization>();

            // RegularizationParameter
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("RegularizationParameter", new RangeMetadata(0.0001, 0.1, 0.001, 0.01), DefaultBeta));
            RegularizationParameter = Metadata["RegularizationParameter"].GetDefaultValue<double>();

            // UseGCV
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("UseGCV", null, false));
            UseGCV = Metadata["UseGCV"].GetDefaultValue<bool>();

            // ExecutionOption
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ExecutionOption", MetadataListItemCollection.ForEnum(typeof(DcvExecutionOption)), DcvExecutionOption.Execute));
            ExecutionOption = Metadata["ExecutionOption"].GetDefaultValue<DcvExecutionOption>();
            // ExecutionOption is kept per channel but hidden; ChangeDisplaySetting resets display
            // ranges only for channels where it is Execute.
            Metadata["ExecutionOption"].Visibility = Visibility.Collapsed;

            MaxThreadCount = Environment.ProcessorCount;

            // Applies the visibility rules to the defaults just set; with the default Psf operand
            // the regularization fields start hidden.
            UpdateConvolutionUI();            
        }

        #endregion Constructors...

        #region Properties...

        /// <summary>
        /// The input image.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input 
        {
            get
            {
                return InputImages.GetItemSafe(0);
            }
            set
            {
                // SetItemSafe's result gates the side effects: only when it reports true is a
                // forced output type dropped and dimension detection re-enabled.
                if (InputImages.SetItemSafe(0, value))
                {
                    forcedOutputPixelType = false;
                    OnInputChanged();
                }
            }
        }

        /// <summary>
        /// The PSF image.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.InputImage)]
        public IImage PSF
        {
            get
            {
                return InputImages.GetItemSafe(1);
            }
            set
            {
                // Setting the PSF neither clears a forced output type nor re-enables dimension
                // detection; only Input does that.
                InputImages.SetItemSafe(1, value);                
            }
        }

        /// <summary>
        /// The output image.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get
            {
                return OutputImages.GetItemSafe(0);
            }
            set
            {
                OutputImages.SetItemSafe(0, value);
            }
        }

        /// <summary>
        /// Regularization type.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public Regularization Regularization 
        { 
            get 
            { 
                // Reflection gives the accessor name, such as "get_Regularization", and
                // Substring(4) strips the "get_" or "set_" prefix to leave "Regularization", the
                // key of the value stored for the current channel index; the other per-channel
                // properties use the same pattern.
                return (Regularization)GetCurrentChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4)); 
            }
            set 
            {
                SetCurrentChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Regularization parameter.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public double RegularizationParameter 
        { 
            get
            {
                // With GCV on for the current channel and a GCV function present, the value comes
                // from GCV's result for the channel at MultiChannelParameterIndex; the setter
                // still writes only this function's stored value.
                if (UseGCV && gcv != null)
                {
                    return (double)gcv.GetChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4), MultiChannelParameterIndex);
                }
                else
                {
                    return (double)GetCurrentChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4)); 
                }
            }
            set 
            {
                SetCurrentChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Use generalized cross-validation.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public bool UseGCV 
        { 
            get 
            { 
                return (bool)GetCurrentChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4)); 
            }
            set 
            {
                SetCurrentChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4), value); 
            }
        }

        /// <summary>
        /// Normalization mode.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public NormalizeMode Normalization
        {
            get
            {
                return (NormalizeMode)GetCurrentChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4));
            }
            set
            {
                SetCurrentChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4), value);
            }
        }

        /// <summary>
        /// Execution mode.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public DcvExecutionOption ExecutionOption
        {
            get
            {
                return (DcvExecutionOption)GetCurrentChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4));
            }
            set
            {
                SetCurrentChannelParameterValue(MethodBase.GetCurrentMethod().Name.Substring(4), value);
            }
        }

        /// <summary>
        /// Processing dimension.
        /// </summary>
        [FunctionProperty]
        public PsfDimension Dimension
        {
            get
            {
                return dimension;
            }
            set
            {
                // Equal values are ignored, so OnDimensionChanged runs only on a real change.
                if (dimension != value)
                {
                    dimension = value;
                    OnDimensionChanged();
                }
            }
        }

        /// <summary>
        /// Convolution operand.
        /// </summary>
        [FunctionProperty]
        public ConvolutionOperand Operand
        {
            get;
            set;
        }

        /// <summary>
        /// Defines the padding behavior.
        /// </summary>
        [FunctionProperty]
        public ConvolutionBorder Padding
        {
            get
            {
                // Padding lives in margin's Mode, so the margin sizes recomputed in
                // RunPSFAdaptation do not change the mode set here.
                return ToConvolutionBorder(margin.Mode);
            }
            set
            {
                margin.Mode = ToBorderMode(value);
            }
        }

        /// <summary>
        /// DFT Window
        /// </summary>
        [FunctionProperty]
        public DftWindowMode Window
        {
            get;
            set;
        }


        #endregion Properties...

        #region Convenient properties...

        /// <summary>
        /// Margin image.
        /// </summary>
        public Image3dBorder Margin
        {
            get
            {
                return margin;
            }
        }

        /// <summary>
        /// Margin option for PSF.
        /// </summary>
        public PSFAdaptation PsfAdapter
        {
            get 
            { 
                if (psfAdapter == null)
                {
                    // Created lazily with the same flags that RunPSFAdaptation uses when it builds
                    // one.
                    psfAdapter = new PSFAdaptation { IsJobmanagerVisible = IsJobmanagerVisible, UseDirtyHandling = UseDirtyHandling };
                }

                return psfAdapter;
            }
            set
            {
                psfAdapter = value;

                if (psfAdapter != null)
                {
                    psfAdapter.IsJobmanagerVisible = IsJobmanagerVisible;
                    // Assigning an adapter routes its output into input slot 2; assigning null
                    // leaves slot 2 as it was.
                    InputImages[2] = psfAdapter.Output;
                }        
            }
        }

        /// <summary>
        /// Generalized cross-validation.
        /// </summary>
        public GCV Gcv
        {
            get 
            {
                if (gcv == null)
                {
                    // StartListening lets OnObservedObjectPropertyChanged re-raise GCV's property
                    // changes as this function's own.
                    gcv = new GCV(PsfAdapter) { IsJobmanagerVisible = IsJobmanagerVisible };
                    StartListening(gcv);
                }

                return gcv;
            }
        }

        /// <summary>
        /// Show margin content.
        /// </summary>
        public bool ShowMarginContent
        {
            get { return showMarginContent; }
            set { showMarginContent = value; }
        }

        public bool DisableSubblockProxy { get; set; }

        private bool UseGCVinAnyChannel
        {
            get
            {
                // Visits each channel by moving the shared MultiChannelParameterIndex and ORs
                // their UseGCV values, then restores the index so callers still read the channel
                // they had selected; with no channels the result is false.
                bool result = false;

                int p = MultiChannelParameterIndex;

                for (int i = 0; i < MultiChannelCount; i++)
                {
                    MultiChannelParameterIndex = i;
                    result |= UseGCV;
                }

                MultiChannelParameterIndex = p;

                return result;
            }
        }

        #endregion Convenient properties...

        private string CurrentMessage
        {
            get
            {
                // ExecuteCore sets the pass to 0, so the progress message stays null until the
                // passes begin.
                if (currentPass == 0)
                {
                    return null;
                }

                // The total is 3 passes for XY processing and 5 for stacks, plus one for Auto
                // normalization with tiling; a tiled stack with Auto at pass 2 reads "Convolution,
                // Pass 2/6...".
                int pass = ProcessingDimension == ImageDimension.None ? 3 : 5;

                if (Normalization == NormalizeMode.Auto && UseTiling)
                {
                    pass++;
                }

                string message = null;

                // The PSF, adjoint and autocorrelation operands share the convolution label; an
                // operand not listed leaves message null, which string.Format renders as empty
                // text.
                switch (Operand)
                {
                    case ConvolutionOperand.Psf:
                    case ConvolutionOperand.PsfAdjoint:
                    case ConvolutionOperand.PsfAutoCorrelation:
                        message = Localizer.Instance.GetString("ConvolutionOperand_Convolution", "Convolution");
                        break;
                    case ConvolutionOperand.PhaseCorrelation:
                        message = Localizer.Instance.GetString("ConvolutionOperand_Correlation", "Correlation");
                        break;
                    case ConvolutionOperand.PsfInverse:
                        message = Localizer.Instance.GetString("ConvolutionOperand_InverseFilter", "InverseFilter");
                        break;
                }

                return string.Format("{0}, Pass {1}/{2}...", message, currentPass, pass);
            }
        }

        #region Protected methods...

        protected virtual void OnDimensionChanged()
        {
            // Once a dimension is set, whether by the user or by UpdateMetadata's detection, no
            // further automatic detection happens until Input changes again.
            allowDimensionUpdate = false;

            // Only sub-functions that already exist are updated here; RunPSFAdaptation assigns
            // Dimension to both before each run anyway.
            if (gcv != null)
            {
                gcv.Dimension = Dimension;
            }

            if (psfAdapter != null)
            {
                psfAdapter.Dimension = Dimension;
            }
        }

        protected virtual void OnInputChanged()
        {
            allowDimensionUpdate = true;
        }

        #endregion #region Protected methods...

        #region Overriden methods...

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards property changes of observed objects, such as the GCV registered through
            // StartListening, so listeners of this function are notified.
            base.OnObservedObjectPropertyChanged(sender, e);
            OnPropertyChanged(e);
        }

        protected override void PreExecuteOverride()
        {
            ImageDocument document =  Input as ImageDocument;

            // Only an ImageDocument is accepted here, while RunPSFAdaptation also accepts an
            // accessor whose container is a document.
            if (document == null)
            {
                 throw ProcessingExceptionHelper.MissingInput(Name);
            }

            // A bead PSF processes the whole stack; every other dimension processes XY planes.
            ProcessingDimension = Dimension == PsfDimension.Bead ? ImageDimension.Z : ImageDimension.None;

            // output pixelType

            if (!forcedOutputPixelType)
            {
                // Unless a type was forced, complex operands turn a non-complex input type into
                // Bgr192ComplexFloat for color or Gray64ComplexFloat otherwise; the early return
                // keeps the input type from overwriting that choice.
                if (HasComplexOperands && !Input.PixelType.IsComplex())
                {
                    outputPixelType = Input.PixelType.GetIsColor() ? PixelType.Bgr192ComplexFloat : PixelType.Gray64ComplexFloat;
                    return;
                }

                // Otherwise the output takes the input's pixel type.
                outputPixelType = Input.PixelType;
            }
        }

        /// <summary>
        /// Core method.
        /// </summary>
        protected override void ExecuteCore()
        {
            // Save block size.... initially, 
            int bs = TileSize;

            // The composer and pixel type changer are built for this run only and dropped in the
            // finally block, so a failed run leaves neither behind.
            composer = new FunctionComposer(this);

            chgPixelType = new ChangePixelType { IsJobmanagerVisible = false };

            ProgressMessage = Localizer.Instance.GetString("ConvolutionOperand_Convolution", "Convolution...");

            try
            {
                // Reset before anything else so the progress text stays empty until the passes
                // start; PSF adaptation gets 0.3 of the progress, split in half per sub-function
                // when GCV also runs.
                currentPass = 0;
                normMax = normMin = default(float);
                RunPSFAdaptation(0.3);
                base.ExecuteCore();
            }
            finally
            {
                composer = null;
                chgPixelType = null;
                ProgressMessage = string.Empty;
                // Restores the tile size saved at the start, even when a pass throws, so no tile
                // size set during the run outlives it.
                TileSize = bs;
            }
        }

        protected override void ChangeDisplaySetting(DisplaySetting displaySetting)
        {
            base.ChangeDisplaySetting(displaySetting);

            // Only channels present in both this function and the display setting are visited.
            int channels = Min(MultiChannelCount, displaySetting.Channels.Count);

            int p = MultiChannelParameterIndex;

            for (int i = 0; i < channels; i++)
            {
                MultiChannelParameterIndex = i;

                // For channels with Auto normalization and a real execution, the display range is
                // reset to 0 to 1.
                if (Normalization == NormalizeMode.Auto && ExecutionOption == DcvExecutionOption.Execute)
                {
                    displaySetting.Channels[i].Reset(0, 1);
                }
            }

            // The index is put back to the channel selected before the loop.
            MultiChannelParameterIndex = p;
        }

        #region Tiling...

        /// <summary>
        /// Get input accessors.
        /// </summary>
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // The requested split mode is ignored; input accessors are always requested with no
            // split.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.ByDimensionality);
        }

        /// <summary>
        /// Get output accessors.
        /// </summary>
        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // Output accessors likewise always use no split, whatever mode was asked for.
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.ByDimensionality);
        }


        #endregion Tiling...

        #endregion Overriden methods...

        #region TiledProcessing 2d...

        protected override void PreExecute2d(TileContext tileContext)
        {
            // A primitive built from the current margin and pass adjusts the tile rectangles
            // before any clipping is applied.
            Get2dPrimitive().TransformTileContext(tileContext);
        
            // Clip...
            if (currentPass == 3)
            {
                // In the final 2d pass, X starts at 0 and Y skips the top margin: a top margin of
                // 16 moves Y from 0 to 16. With margin content shown, deltaMargin is empty and
                // only X is reset.
                tileContext.InputRect = new Int32Rect(0, tileContext.InputRect.Y + deltaMargin.Top, tileContext.InputRect.Width, tileContext.InputRect.Height);
            }

            base.PreExecute2d(tileContext);
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {            
            Convolution2d primitive = Get2dPrimitive();

            // The output tile matches the output rectangle, uses the current pixel type and
            // carries the primitive's margin.
            outputs2d[0].Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, currentPixelType, primitive.OutputMargin);

            // A transfer function passed as the second tile input takes precedence; otherwise the
            // polar slice image is used, and polar handling is on whenever that image exists.
            primitive.TransferFunction = inputs2d.Length > 1 ? inputs2d[1] : polarSliceTfImage;
            primitive.TFIsPolar = polarSliceTfImage != null;

            primitive.TileContext = tileContext;
            // ExecuteSite is attached only while Execute runs and detached afterwards.
            primitive.ExecuteSite = ExecuteSite;

            primitive.Execute(inputs2d[0], outputs2d[0]);

            primitive.ExecuteSite = null;

            // Merges this tile's extremes into the running range, which the next primitive
            // receives through NormMax and NormMin.
            normMax = Max(normMax, primitive.NormMax);
            normMin = Min(normMin, primitive.NormMin);
        }

        #endregion TiledProcessing 2d...

        #region TiledProcessing 3d...

        protected override void PreExecute3d(BlockContext blockContext)
        {
            Get3dPrimitive().TransformBlockContext(blockContext);
            
            // Clip...
            if (currentPass == 5)
            {
                // In the final 3d pass, X restarts at 0 while Y and Z skip the top and front
                // margins, as in the 2d pass-3 case.
                blockContext.InputBox = new Int32Box(0, blockContext.InputBox.Y + deltaMargin.Top, blockContext.InputBox.Z + deltaMargin.Front, blockContext.InputBox.Width, blockContext.InputBox.Height, blockContext.InputBox.Depth);
            }
            
            base.PreExecute3d(blockContext);
        }

        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            Convolution3d primitive = Get3dPrimitive();

            // In pass 5 with the proxy on, the primitive writes into a temporary block;
            // InitializeFrom with SetSlices copies that block's slices into the output before the
            // using block disposes it.
            if (useProxy && currentPass == 5)
            {
                using (Image3d image3d = new Image3d(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, currentPixelType, primitive.OutputMargin))
                {
                    primitive.BlockContext = blockContext;
                    primitive.ExecuteSite = ExecuteSite;

                    primitive.Execute(inputs3d[0], image3d);

                    primitive.ExecuteSite = null;

                    outputs3d[0].InitializeFrom(image3d, Image3dInitializeModes.SetSlices);
                }
            }
            else
            {
                // Without the proxy the primitive writes directly into the output block, choosing
                // its transfer function the same way as the 2d path.
                outputs3d[0].Initialize(blockContext.OutputBox.Width, blockContext.OutputBox.Height, blockContext.OutputBox.Depth, currentPixelType, primitive.OutputMargin);

                primitive.TransferFunction = inputs3d.Length > 1 ? inputs3d[1] : polarTfImage;
                primitive.TFIsPolar = polarTfImage != null;

                primitive.BlockContext = blockContext;
                primitive.ExecuteSite = ExecuteSite;

                primitive.Execute(inputs3d[0], outputs3d[0]);

                primitive.ExecuteSite = null;
            }

            normMax = Max(normMax, primitive.NormMax);
            normMin = Min(normMin, primitive.NormMin);
        }

        #endregion TiledProcessing 3d...

        #region Allow for FFTW optimization...

        protected override Int32Rect GetTilingReference2d(Int32Rect inputBoundingRectangle, Int32Rect outputBoundingRectangle)
        {
            Int32Rect rect;

            // Inverse transforms (Fourier to image domain) tile by the output bounds and forward
            // transforms by the input bounds, so tiles always follow the image-domain side.
            if (currentProcessingKind == FourierTransformMode.ComplexToReal || 
                currentProcessingKind == FourierTransformMode.ComplexToComplexInverse)
            {
                rect = outputBoundingRectangle;
            }
            else
            {
                rect = inputBoundingRectangle;
            }

            return rect;
        }

        protected override Int32Box GetTilingReference3d(Int32Box inputBoundingBox, Int32Box outputBoundingBox)
        {
            Int32Box box;

            // Same rule as the 2d case, applied to boxes.
            if (currentProcessingKind == FourierTransformMode.ComplexToReal ||
                currentProcessingKind == FourierTransformMode.ComplexToComplexInverse)
            {
                box = outputBoundingBox;
            }
            else
            {
                box = inputBoundingBox;
            }

            return box;
        }

        protected override Image2dBorder GetBorder2d()
        {
            // The border comes from a primitive built from the current margin and pass, so it
            // changes when either changes.
            return Get2dPrimitive().GetBorder2d();
        }

        protected override Image3dBorder GetBorder3d()
        {
            return Get3dPrimitive().GetBorder3d();
        }


        #endregion Allow for FFTW optimization...

        #region Parameter values...

        /// <summary>
        /// Replaces image document references in the parameter values by a readable description.
        /// </summary>
        protected override string[] GetParameterValues()
        {
            string[] values = base.GetParameterValues();

            for (int i = 0; i < values.Length; i++)
            {
                // A value starting with the document prefix names a document. The part before the
                // first '@' is compared with each input and output document's string form, and on
                // a match the value becomes a label, that document's bounds and the text from '@'
                // onwards.
                if (values[i].StartsWith(docString))
                {
                    string documentName = string.Empty;
                    int separator = values[i].IndexOfAny(new char[] { '@' });

                    if (separator > 0)
                    {
                        documentName = values[i].Substring(0, separator);
                    }

                    foreach (IImage image in InputImages)
                    {
                        ImageDocument document = image as ImageDocument;

                        if (document != null && documentName == document.ToString())
                        {
                            string rest = values[i].Substring(separator);

                            // Input documents whose subtype is PSF are labeled PSF; all other
                            // input documents are labeled Input.
                            if (document.DocumentSubType == "PSF")
                            {
                                values[i] = string.Concat("PSF ", document.Bounds, rest);
                            }
                            else
                            {
                                values[i] = string.Concat("Input ", document.Bounds, rest);
                            }
                        }
                    }

                    foreach (IImage image in OutputImages)
                    {
                        ImageDocument document = image as ImageDocument;

                        if (document != null && documentName == document.ToString())
                        {
                            string rest = values[i].Substring(separator);
                            values[i] = string.Concat("Output ", document.Bounds, rest);
                        }
                    }
                }
            }

            // Sorting gives the list a fixed order, whatever order the base returned.
            Array.Sort(values);

            return values;
        }

        #endregion Parameter values...

         #region Sub-functions...

        /// <summary>
        /// Runs the PSF adaptation and, if required, the generalized cross-validation.
        /// </summary>
        /// <param name="weight">Progress weight of the sub-functions.</param>
        private void RunPSFAdaptation(double weight)
        {
            // Input may be a document or an accessor over one; either way a document is needed for
            // its bounds.
            ImageDocument document = Input as ImageDocument;

            ImageAccessor accessor;

            if (document == null)
            {
                accessor = Input as ImageAccessor;

                if (accessor != null)
                {
                    document = accessor.Container as ImageDocument;
                }
            }

            if (document == null)
            {
                throw ProcessingExceptionHelper.MissingInput(Name);
            }

            // When GCV runs, the progress weight is split between the two sub-functions: 0.3
            // becomes 0.15 each.
            weight = UseGCVinAnyChannel ? weight / 2 : weight;
            
            // In mosaic mode the margins are measured against the first mosaic tile, otherwise
            // against the whole document.
            SubsetBounds subsetBounds = ImageAccessorSplitMode == ImageSubsetSplitMode.BySubBlocks ? PSFAdaptationHelper.GetBoundsOfFirstMosaicTile(document) : document.Bounds;

            // An adapter is reused across runs unless its split mode no longer matches this
            // function's.
            if (psfAdapter == null || psfAdapter.ImageAccessorSplitMode != ImageAccessorSplitMode)
            {
                psfAdapter = new PSFAdaptation { IsJobmanagerVisible = IsJobmanagerVisible, UseDirtyHandling = UseDirtyHandling };
            }

            // Locking the adapter keeps its setup, its run and the GCV run, which shares that
            // adapter, from overlapping with other users of the same object.
            lock (psfAdapter)
            {
                if (UseGCVinAnyChannel)
                {
                    // GCV is rebuilt on the same condition, wrapping the current adapter.
                    if (gcv == null || gcv.ImageAccessorSplitMode != ImageAccessorSplitMode)
                    {
                        gcv = new GCV(psfAdapter) { IsJobmanagerVisible = IsJobmanagerVisible };
                        StartListening(gcv);
                    }
                }

                psfAdapter.ImageAccessorSplitMode = ImageAccessorSplitMode;
                psfAdapter.Input = PSFAdaptationHelper.GetForcedPSFImage(PSF);
                psfAdapter.ReferenceImage = Input;
                psfAdapter.Output = InputImages[2];
                psfAdapter.Dimension = Dimension;
                // A circularization margin is added for every border mode except zero padding.
                psfAdapter.AddCircularizationMargin = !(margin.Mode == BorderMode.Zero);

                psfAdapter.SetDftSuggestedDestinationPsfType();

                composer.ExecuteSubFunction(psfAdapter,weight);

                // Any status other than success aborts the run before margins are derived from the
                // adapter's bounds.
                if (psfAdapter.CompletionStatus != CompletionStatus.Normal)
                {
                    throw new Exception("PSF adapter did not finish");
                }

                // Each margin pair splits the size difference between the adapted PSF and the
                // image, with left, top and front taking the lower half: sizes 1101 and 1000 give
                // Left 50 and Right 51. Max(0, ...) yields 0 when the adapted size is smaller.
                SubsetBounds destinationBounds = psfAdapter.CartesianDestinationBounds;

                // assign output margin for current execution...
                margin.Left = Max(0, (destinationBounds.SizeX - subsetBounds.SizeX) / 2);
                margin.Right = Max(0, destinationBounds.SizeX - subsetBounds.SizeX - margin.Left);
                margin.Top = Max(0, (destinationBounds.SizeY - subsetBounds.SizeY) / 2);
                margin.Bottom = Max(0, destinationBounds.SizeY - subsetBounds.SizeY - margin.Top);
                margin.Front = Max(0, (destinationBounds.SizeZ - subsetBounds.SizeZ) / 2);
                margin.Back = Max(0, destinationBounds.SizeZ - subsetBounds.SizeZ - margin.Front);
                // Starts empty, so no clipping offset applies when margin content is shown.
                deltaMargin = Image3dBorder.Empty;

                // clip margin still to obtain output of standard size..
                if (!showMarginContent)
                {
                    // With margin content hidden, the clipping offset takes the margin sizes with
                    // left and right zeroed; the pass-3 and pass-5 clipping resets X to 0 and uses
                    // only Top and Front.
                    deltaMargin = margin;
                    deltaMargin.left = deltaMargin.right = 0;
                }

                if (UseGCVinAnyChannel)
                {
                    gcv.Input = Input;
                    gcv.PSF = PSF;

                    // Copies each channel's Regularization setting so GCV evaluates the same
                    // regularization type that the channel will use.
                    CopyMultiChannelParameter("Regularization", this, gcv);

                    gcv.Dimension = Dimension;
                    gcv.ImageAccessorSplitMode = ImageAccessorSplitMode;

                    // GCV runs after the adapter has finished, with the same progress weight.
                    composer.ExecuteSubFunction(gcv, weight);
                }
            }

            // Ends with the base class's pre-execution step, not this class's override.
            base.PreExecuteOverride();
        }

        #endregion Sub-functions...

        #region Private methods...

        private Convolution2d Get2dPrimitive()
        {
            // For display purpose we want to claim back margin.
            Image3dBorder showContent = margin;

            // When margin content is shown, the final 2d pass uses an empty border so the margin
            // region stays in the output.
            if(showMarginContent && currentPass == 3)
            {
                showContent = new Image3dBorder();
            }

            // Each call builds a new primitive from the current fields: DftScale is the reciprocal
            // of the zero frequency, and normalization is off in pass 4, the extra 2d pass that
            // CurrentMessage counts for Auto normalization with tiling. The cast maps
            // NormalizeMode to FTNormalization by underlying value.
            Convolution2d primitive = new Convolution2d(showContent.BorderSlice)
            {
                // Dft...
                ProcessingDimension = ProcessingDimensions.XY,
                TilingDimension = currentTilingDimension,
                ProcessingKind = currentProcessingKind,

                Operand = Operand,
                DftScale = new Gray64ComplexFloatPixel(1f) / currentZeroFrequency,
                Regularization = Regularization,
                Window = Window,
                RegularizationParameter = (float)RegularizationParameter,
                Normalization = currentPass == 4 ? FTNormalization.None : (FTNormalization)Normalization,
                NormMax = normMax,
                NormMin = normMin
            };

            return primitive;
        }

        private Convolution3d Get3dPrimitive()
        {
            // For display purpose we may want to claim back margin.
            Image3dBorder showContent = margin;

            // When margin content is shown, the final 3d pass uses an empty border so the margin
            // region stays in the output.
            if (showMarginContent && currentPass == 5)
            {
                showContent = new Image3dBorder();
            }

            // Built like the 2d primitive, but with the full 3d margin, and with normalization off
            // in pass 6, the extra 3d pass counted for Auto normalization with tiling.
            Convolution3d primitive = new Convolution3d(showContent)
            {
                // Dft...
                ProcessingDimension = ProcessingDimensions.XYZ,
                TilingDimension = currentTilingDimension,
                ProcessingKind = currentProcessingKind,

                Operand = Operand,
                DftScale = new Gray64ComplexFloatPixel(1f) / currentZeroFrequency,
                Regularization = Regularization,
                Window = Window,
                RegularizationParameter = (float)RegularizationParameter,
                Normalization = currentPass == 6 ? FTNormalization.None : (FTNormalization)Normalization,
                NormMax = normMax,
                NormMin = normMin
            };

            return primitive;
        }

        private void SetZeroFrequency(object pixel)
        {
            // Validates the zero-frequency pixel and stores it; a non-real value passes only when
            // an operand is complex.
            currentZeroFrequency = Convolution.GetPixelValue(pixel, HasComplexOperands, Name);
        }

        /// <summary>
        /// GetFourierTransformMode Method
        /// </summary>
        private FourierTransformMode GetProcessingKind(bool isInverse)
        {
            // Picks the transform direction's mode according to whether the current operands are
            // complex.
            return Convolution.GetDFTProcessingKind(isInverse, HasComplexOperands);
        }

        private int GetOptimalBlockSize(ImageAccessor input, ImageAccessor input2, ImageAccessor output)
        {
            // Wraps single accessors into arrays for the base overload.
            return GetOptimalBlockSize(new ImageAccessor[] { input, input2 }, new ImageAccessor[] { output });
        }

        private int GetOptimalBlockSize(ImageAccessor input, ImageAccessor output)
        {
            return GetOptimalBlockSize(new ImageAccessor[] { input }, new ImageAccessor[] { output });
        }

        private bool HasComplexOperands
        {
            get
            {
                // Evaluated from the current Input and PSF on every read.
                return HasComplexOperand(Input,PSF);     
            }
        }

        private void UpdateConvolutionUI()
        {
            // mask hidden properties...
            if (Operand == ConvolutionOperand.PsfInverse)
            {
                // Regularization settings are shown only for inverse filtering, the one operand
                // that uses them.
                Metadata["Regularization"].Visibility = Visibility.Visible;
                Metadata["RegularizationParameter"].Visibility = Visibility.Visible;
                Metadata["UseGCV"].Visibility = Visibility.Visible;
            }
            else
            {
                Metadata["Regularization"].Visibility = Visibility.Collapsed;
                Metadata["RegularizationParameter"].Visibility = Visibility.Collapsed;
                Metadata["UseGCV"].Visibility = Visibility.Collapsed;
            }

            if (Dimension != PsfDimension.Bead && Dimension != PsfDimension.Auto && Operand != ConvolutionOperand.PhaseCorrelation)
            {
                // Dimension is shown only when it is neither Bead nor Auto and the operand is not
                // phase correlation.
                Metadata["Dimension"].Visibility = Visibility.Visible;
            }
            else
            {
                Metadata["Dimension"].Visibility = Visibility.Collapsed;
            }
        }

        #endregion Private methods...

        #region Public static methods...

        public static bool HasComplexOperand(IImage input, IImage psf)
        {
            PsfTypes psfType = PSFAdaptationHelper.CheckPSF(psf);

            // A complex input is enough on its own; the PSF counts only when it is flagged as
            // complex Fourier data and also stored in a complex pixel type.
            return input.PixelType.IsComplex() || (((psfType & PsfTypes.ComplexFourier) != 0) && psf.PixelType.IsComplex());
        }

        public static  Gray64ComplexFloatPixel GetPixelValue(object pixel, bool hasComplexOperands = false, string errName = "DFT")
        {
            if (pixel is Gray64ComplexFloatPixel)
            {
                Gray64ComplexFloatPixel pel = (Gray64ComplexFloatPixel)pixel;

                // An imaginary part above 1e-15 in magnitude means the zero frequency is not real,
                // which is allowed only with complex operands.
                if (Abs(pel.Imaginary) > 1e-15 && !hasComplexOperands)
                {
                    throw ProcessingExceptionHelper.AlgorithmicProblem(errName, "Zero frequency was not real (check for proper processing dimension).");
                }
                
                return pel;
            }
            else
            {
                // Complex color pixels are rejected; any other value, including null, is reported
                // as a zero frequency that was not found.
                if (pixel is Bgr192ComplexFloatPixel)
                {
                    throw ProcessingExceptionHelper.AlgorithmicProblem(errName, "RGB kernels are currently not supported.");
                }

                throw ProcessingExceptionHelper.AlgorithmicProblem(errName, "Zero frequency was not found (check for proper processing dimension).");
            }
        }

        /// <summary>
        /// GetFourierTransformMode Method
        /// </summary>
        /// <param name="isInverse">True for the inverse transform.</param>
        /// <param name="hasComplexOperands">True if any operand is complex.</param>
        /// <returns>The Fourier transform mode.</returns>
        public static FourierTransformMode GetDFTProcessingKind(bool isInverse, bool hasComplexOperands = false)
        {
            // Forward real data maps to ForwardRealToHermitian and forward complex data to
            // ForwardComplex; inverse maps to InverseHermitianToReal or InverseComplex the same
            // way.
            if (!isInverse)
            {
                if (!hasComplexOperands)
                {
                    return FourierTransformMode.RealToComplex;
                }
                else
                {
                    return FourierTransformMode.ComplexToComplex;
                }
            }
            else
            {
                if (!hasComplexOperands)
                {
                    return FourierTransformMode.ComplexToReal;
                }
                else
                {
                    return FourierTransformMode.ComplexToComplexInverse;
                }
            }
        }

        #endregion Public static methods...

        #region IDynamicMetadata Implements

        public virtual void UpdateMetadata()
        {
            // Detection runs only after an input change; if the detected value differs,
            // OnDimensionChanged turns detection off until the next input change.
            if (allowDimensionUpdate)
            {
                Dimension = PSFAdaptationHelper.DetectDimension(Input);
            }

            UpdateConvolutionUI();
        }

        #endregion IDynamicMetadata Implementation...

        #region ITileMemoryOptimizer Implementation...

        public void SetOutputPixelType(PixelType pixelType)
        {
            // The forced type stays in effect until Input is set again.
            outputPixelType = pixelType;
            forcedOutputPixelType = true;
        }

        public void ModifyBlockContext(BlockContext blockContext)
        {
            // Applies the same block adjustment and pass-5 clipping that the 3d tile loop applies.
            PreExecute3d(blockContext);
        }

        public Image3dTileCollection Get3dTileCollection(Int32Box inpBox, Int32Box outBox, int voxelSize)
        {
            // The tiles span the tiling reference box from the origin, using the input or output
            // box according to the transform direction.
            Int32Box tilingRef = GetTilingReference3d(inpBox, outBox);

            return new Image3dTileCollection(BlockMode, 0, 0, 0, tilingRef.Width, tilingRef.Height, tilingRef.Depth, voxelSize);
        }

        public void SetMemoryLoad(double memoryLoad)
        {
            this.memoryLoad = memoryLoad;
        }

        #endregion ITileMemoryOptimizer Implementation...

        #region Basic ImageProcessingFunction Support...

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Support is decided by a 2d primitive built from the current settings.
            Convolution2d primitive = Get2dPrimitive();
            return primitive.SupportsInputPixelType(pixelType);
        }

        #endregion Basic ImageProcessingFunction Support...

        #region Multi-Channel Support...

        public override bool HasMultiChannelPropertiesOverride()
        {
            // Settings are stored per channel, so the multi-channel properties are always
            // reported.
            return true;
        }

        #endregion Multi-Channel support...

        #region Progress Reporting Support...

        public override ProgressInfo GetProgressInfo()
        {
            // Update Progress-Message...
            ProgressMessage = CurrentMessage;
            // Update Progress-Value
            FunctionComposer c = composer;
            // The composer was copied to a local so that the null check and the call use the same
            // reference, even if ExecuteCore's finally block clears the field in between. During a
            // run it merges sub-function progress into the base progress.
            ProgressInfo i = base.GetProgressInfo();
            return c != null ? c.GetProgressInfo(i) : i;

        }

        #endregion Progress Reporting Support...
    }
}
