/*
 * Builds a topographic map from a multi-dimensional image by fusing wavelet coefficients along the
 * chosen mapping direction. ExecuteCore first converts colour input to its component pixel type,
 * then runs a wavelet decomposition and splits the coefficients, the input and the output by
 * sub-blocks. For each sub-block it runs several TopoMap3d passes over every pyramid level: max
 * filtering, subband selection, binomial or majority smoothing and fused-subband composition. It
 * then reconstructs the image and either converts it directly or composes it into the output
 * through a Gray16 guidance map. Passes communicate through instance fields that GetPrimitive
 * copies into each new primitive. Every field must therefore be set before the composer call that
 * uses it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Linq;

using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Implements the TopoMap function.
    /// </summary>
    [Function("TopoMap", "Performs the creation of a topographical map out of salient intensity features of the Z,T or C dimension.")]
    [ImageProcessing(1, 1, 
        AffectedImageParts.Pixels | AffectedImageParts.ImageBounds | AffectedImageParts.ImageMetadata,
        CanProcessInPlace = false, 
        CanProcessMultiBlockImages = false,
        CanProcessRois = false, 
        IsPixelOperation = false, 
        SupportedImageTypes = SupportedImageTypes.Image2d, 
        SupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Gray16 | SupportedPixelTypes.Gray32Float | SupportedPixelTypes.Bgr24 | SupportedPixelTypes.Bgr48 | SupportedPixelTypes.Bgr96Float | SupportedPixelTypes.Bgra32,
        NativelySupportedPixelTypes = SupportedPixelTypes.Gray32Float)]
    public class TopoMap : MultiDimensionalIPFunction
    {
        #region fields

        /// <summary>
        /// The decomposition and reconstruction sub-functions are created once and reused on every
        /// run; their wavelet is kept identical by the Wavelet property.
        /// </summary>
        private WaveletDecomposition wavDecom;
        private WaveletReconstruction wavRecon;
        private ChangePixelType changePixelType;
        /// <summary>
        /// Selects the behaviour of the next TopoMap3d primitive; it is overwritten immediately
        /// before each composer call.
        /// </summary>
        private TopoMapExecutionMode pass;
        /// <summary>
        /// Non-null only inside the ComposeTopoMap pass, where a using block creates it and
        /// disposes it.
        /// </summary>
        private Image2d guidanceTopoMap;
        /// <summary>
        /// Non-null only while ExecuteCore runs; GetProgressInfo uses it to report progress from
        /// sub-functions.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;

        /// <summary>
        /// These pass parameters keep their last value until overwritten, and GetPrimitive copies
        /// all of them into every primitive regardless of the active pass.
        /// </summary>
        private int kernelSize;
        private int binomCount;
        private int topoRange;
        private int dim3rdSize;

        #endregion

        #region function properties

        /// <summary>
        /// Initializes a new instance of the <see cref="TopoMap"/> class.
        /// </summary>
        public TopoMap()
            : base()
        {
            // One input and one output document slot are created so that slot 0 exists for the
            // Input and Output properties.
            InputImages.Add(new Imaging.ImageDocument());
            OutputImages.Add(new Imaging.ImageDocument());

            // Both transforms work along z and stay hidden from the job manager; the decomposition
            // gets its own output document, which ExecuteCore reads as the coefficient image.
            wavDecom = new WaveletDecomposition { IsJobmanagerVisible = false, Dimension = ProcessingDimensions.Z, Output =  new  Imaging.ImageDocument()};
            wavRecon = new WaveletReconstruction { IsJobmanagerVisible = false, Dimension = ProcessingDimensions.Z };

            changePixelType = new ChangePixelType();

            Metadata.Add(new FunctionPropertyMetadata("Wavelet"));
            Metadata.Add(new FunctionPropertyMetadata("TopoMapMethod", new MetadataListItemCollection{
                {TopoMapAlgorithm.Wavelets,"@TopoMapMethod_Wavelets|Wavelets"},
            }, TopoMapAlgorithm.Wavelets));
            // Levels is offered from 1 to 10; UpdateMetadata lowers the maximum to whatever the
            // decomposition allows.
            Metadata.Add(new FunctionPropertyMetadata("Levels", new RangeMetadata(1, 10, 1)));

            // The inherited Dimension3rd property is relabelled as the mapping direction, the axis
            // along which features are fused.
            Metadata["Dimension3rd"].Text = Localizer.Instance.GetString("FunctionProperty_MappingDirection", "Mapping direction");

            // Wavelets is the only listed method, so the choice is hidden from the user.
            Metadata["TopoMapMethod"].Visibility = System.Windows.Visibility.Collapsed;

            // Going through the property sets the same wavelet on both decomposition and
            // reconstruction.
            Wavelet = Wavelet.Sym4;
            ImageAccessorSplitMode = ImageSubsetSplitMode.BySubBlocks;
        }

        /// <summary>
        /// Input image (real input)
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get
            { return this.InputImages.GetItemSafe(0); }
            set
            {
                // The decomposition input follows the input only when the slot actually changed;
                // ExecuteCore assigns it again before running.
                bool changed = this.InputImages.SetItemSafe(0, value);
                if (changed) {
                    wavDecom.Input = value;
                }
            }
        }

        /// <summary>
        /// Output image (real output)
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get
            { return this.OutputImages.GetItemSafe(0); }
            set
            { this.OutputImages.SetItemSafe(0, value); }
        }

        /// <summary>
        /// Gets or sets the number of wavelet pyramid levels used for fusion.
        /// </summary>
        [FunctionProperty]
        public int Levels { get; set; }

        /// <summary>
        /// Gets or sets the used wavelet that is passed to the sub-algorithms.
        /// </summary>
        [FunctionProperty]
        public Wavelet Wavelet
        {
            get
            {
                // Only the decomposition is read, which is valid because the setter always writes
                // both transforms.
                return wavDecom.Wavelet;
            }
            set
            {
                wavDecom.Wavelet = value;
                wavRecon.Wavelet = value;
            }
        }

        /// <summary>
        /// Gets or sets the topomap method that provides the 2D guidance image.
        /// </summary>
        [FunctionProperty]
        public TopoMapAlgorithm TopoMapMethod { get; set; }

        /// <summary>
        /// When true, the reconstructed fusion is converted straight into the output pixel type;
        /// when false, the output is composed from the input and reconstruction through a Gray16
        /// guidance map.
        /// </summary>
        public bool UseRawFusion { get; set; }

        #endregion

        /// <summary>
        /// ImageProcessingFunction: Updates the metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            //Discrete wavelet transform
            wavDecom.UpdateMetadata();
            wavRecon.UpdateMetadata();

            RangeMetadata levelsMeta = Metadata.GetValueMetadata<RangeMetadata>("Levels");
            RangeMetadata levelsMetaDwt = wavDecom.Metadata.GetValueMetadata<RangeMetadata>("Levels");
            // Levels cannot exceed the decomposition's limit; for example, if the DWT metadata
            // allows only 6 levels for the current input, the Levels maximum drops from 10 to 6.
            levelsMeta.Maximum = levelsMetaDwt.Maximum;
        }

        /// <summary>
        /// ImageProcessingFunction: Gets the progress info for the execution.
        /// </summary>
        public override ProgressInfo GetProgressInfo()
        {
            // The composer is copied locally because ExecuteCore sets the field to null in its
            // finally block while progress may still be polled.
            var c = this.composer;
            var progressInfo = base.GetProgressInfo();
            if (c != null) {
                return c.GetProgressInfo(progressInfo);
            }
            else {
                return progressInfo;
            }
        }

        /// <summary>
        /// ImageProcessingFunction: Executes the specified block.
        /// </summary>
        protected override void ExecuteCore()
        {
            // The try/finally guarantees the composer is released even when a sub-function or pass
            // throws.
            try {
                composer = new ImageProcessingFunction.FunctionComposer(this);

                // distribute the different functions over the progress area
                double stepProg = 1.0 / 3.0;
                // Colour input adds a conversion step, so the progress budget per major step drops
                // from a third to a quarter.
                PixelType outputPixelType = GetObjectAsImageAccessor(this.Input).PixelType;
                IImage internInput = Input;

                changePixelType.ImageAccessorSplitMode = this.ImageAccessorSplitMode;


                // The wavelet passes need a single-component type, so colour input is first
                // converted to its component pixel type and the conversion result replaces the
                // input for all later steps.
                if (PixelHelper.GetIsColor(outputPixelType)) {
                    stepProg =  1.0 / 4.0;

                    // The conversion output document is created once and reused by later runs.
                    if (changePixelType.Output == null) {
                        changePixelType.Output = new CyriTix.ImageDocument();
                    }
                    changePixelType.Input = internInput;
                    changePixelType.PixelType = PixelHelper.GetComponentPixelType(outputPixelType);

                    composer.ExecuteSubFunction(changePixelType, stepProg);

                    internInput = changePixelType.Output;
                }

                //Discrete wavelet transform
                UseTiling = true;
                wavDecom.Input = internInput;
                wavDecom.Levels = Levels;
                wavDecom.ImageAccessorSplitMode = this.ImageAccessorSplitMode;
                composer.ExecuteSubFunction(wavDecom, stepProg);

                //Fusion
                ImageAccessor waveletsMaximal = GetObjectAsImageAccessor(this.wavDecom.Output);
                // This is the decomposition's input, meaning the converted image for colour input;
                // it later feeds the ComposeTopoMap pass as the reference image.
                ImageAccessor input = GetObjectAsImageAccessor(this.wavDecom.Input);
                ImageAccessor outputT = GetObjectAsImageAccessor(this.Output);

                // split channels and time points
                var tObj = waveletsMaximal.Split3dBySubBlocks(this.ProcessingDimension);
                var tOut = outputT.Split3dBySubBlocks(this.ProcessingDimension);
                var inpImgs = input.Split3dBySubBlocks(this.ProcessingDimension);

                // Worked example: for gray input with Levels = 3 and two sub-blocks, stepProg =
                // 1/3. That gives reconProgress = 1/18 per reconstruction step and topoMapProgress
                // = (1/3)/12/2 = 1/72 per subband pass.
                double reconProgress = stepProg / 3.0 / tObj.Count;

                for (int i = 0; i < tObj.Count; i++) {
                    ImageAccessor waveletsMaximalC = tObj[i];

                    const int filterSize = 4;
                    double topoMapProgress = ((stepProg / (4 * Levels)) / tObj.Count);

                    // orig bounds without pyramid levels! 
                    var bounds = new Imaging.SubsetBounds(waveletsMaximalC.Bounds.StartX, waveletsMaximalC.Bounds.StartY, waveletsMaximalC.Bounds.SizeX, waveletsMaximalC.Bounds.SizeY);

                    // waveFuse collects the fused coefficients and topoMapInput the per-subband
                    // topography; both match the coefficient block's XY extent and pixel type.
                    var waveFuse = Imaging.ImageAccessor.CreateStandaloneInstance(bounds, waveletsMaximalC.PixelType);

                    var topoMapInput = Imaging.ImageAccessor.CreateStandaloneInstance(bounds, waveletsMaximalC.PixelType);

                    // Zero filling means the first max-filter pass starts from empty accumulators
                    // and unwritten regions contribute nothing to reconstruction.
                    waveFuse.Fill(0f);
                    topoMapInput.Fill(0f);

                    for (int scale = 0; scale < Levels; scale++) {
                        /*
                         * 	CA h0 h1 h2		CA + CD h0 h1 h2
                         *	v0 0  0  0 		0     0  0  0
                         *	v1 0  0  0	->	v0 + v1 0  0  0
                         *	v2 0  0  0		0	  0  0  0
                         */
                        var finalizeHighPassLevel = (scale == Levels - 1);
                        // (1) Maxfilter on all subbands h0 h1 h2
                        var tmp = WaveletHelper.SplitSubbands(waveFuse, scale, this.wavDecom.Dimension, true);
                        // The same subband split is applied to the fusion buffer, the topography
                        // buffer and the coefficients, so index k refers to the same subband in
                        // all three arrays.
                        var topoMapInputSubbands = WaveletHelper.SplitSubbands(topoMapInput, scale, this.wavDecom.Dimension, true);
                        var waveletsMaximalSubbands = WaveletHelper.SplitSubbands(waveletsMaximalC, scale, this.wavDecom.Dimension, true);

                        // Pass 1 reads the coefficient subbands followed by the current fused
                        // subbands, and writes the fused subbands followed by the topography
                        // subbands.
                        ImageAccessor[] waveFuseConcatSubbends = WaveletHelper.ConcatenateArrays(tmp, topoMapInputSubbands);
                        ImageAccessor[] waveletsMaximalSubbandsConcat = WaveletHelper.ConcatenateArrays(waveletsMaximalSubbands, tmp);

                        // Pass 1
                        this.BlockMode = Image3dTileMode.Block_XY;
                        // Subband passes tile in X and Y, using a kernel size of 4 for the max
                        // filter.
                        pass = TopoMapExecutionMode.SubbandMaxFilter;
                        kernelSize = filterSize;

                        composer.ExecuteImageAccessorArray(waveletsMaximalSubbandsConcat, waveFuseConcatSubbends, topoMapProgress);

                        //(2) Subband Selection Rule on all subbands h0 h1 h2 -> v2 = h2
                        pass = TopoMapExecutionMode.SubbandSelectionRule;
                        // The selection rule receives all topography subbands and the extent along
                        // the processing dimension, and writes only subband 2.
                        dim3rdSize = waveletsMaximalC.Bounds.GetSize(this.ProcessingDimension);
                        composer.ExecuteImageAccessorArray(topoMapInputSubbands, new ImageAccessor[] { topoMapInputSubbands[2] }, topoMapProgress);

                        // On the last level only, subband 2 is smoothed once with a binomial
                        // filter before composition.
                        if (finalizeHighPassLevel) {
                            // (3) BinomialFilter on v2
                            pass = TopoMapExecutionMode.SmoothBinomial;
                            binomCount = 1;
                            composer.ExecuteImageAccessorArray(new ImageAccessor[] { topoMapInputSubbands[2] }, new ImageAccessor[] { topoMapInputSubbands[2] }, reconProgress);
                        }

                        // Block_Y tiling is restored for composition and the following filter
                        // pass.
                        this.BlockMode = Image3dTileMode.Block_Y;

                        // RESTORE
                        waveletsMaximalSubbandsConcat = WaveletHelper.ConcatenateArrays(WaveletHelper.SplitSubbands(waveletsMaximalC, scale, this.wavDecom.Dimension, finalizeHighPassLevel ? false : true), new ImageAccessor[] { topoMapInputSubbands[2] });
                        waveFuseConcatSubbends =  WaveletHelper.SplitSubbands(waveFuse, scale, this.wavDecom.Dimension, finalizeHighPassLevel ? false : true);

                        // Pass 2
                        pass = TopoMapExecutionMode.ComposeSubbandFusion;


                        composer.ExecuteImageAccessorArray(waveletsMaximalSubbandsConcat, waveFuseConcatSubbends, topoMapProgress);

                        // The last level gets three binomial iterations; the other levels get a
                        // majority filter with kernel 3 over a topography range equal to the
                        // extent along the processing dimension.
                        if (finalizeHighPassLevel) {
                            // (5) BinomialFilter again
                            binomCount = 3;
                            pass = TopoMapExecutionMode.SmoothBinomial;
                        }
                        else {
                            // Majority filter
                            kernelSize = 3;
                            topoRange = waveletsMaximalSubbandsConcat[0].Bounds.GetSize(ProcessingDimension);
                            pass = TopoMapExecutionMode.MajorityFilter;
                        }

                        // The smoothing pass runs in place on topography subband 2.
                        composer.ExecuteImageAccessorArray(new ImageAccessor[] { topoMapInputSubbands[2] }, new ImageAccessor[] { topoMapInputSubbands[2] }, topoMapProgress);
                    }

                    // Inverse discrete wavelet transform
                    wavRecon.Input = waveFuse;
                    // For non-complex coefficients, GetResultImage returns waveFuse itself, so the
                    // reconstruction overwrites the fusion buffer in place.
                    wavRecon.Output = GetResultImage(waveFuse);
                    wavRecon.Levels = Levels;
                    wavRecon.ImageAccessorSplitMode = this.ImageAccessorSplitMode;
                    composer.ExecuteSubFunction(wavRecon, reconProgress);

                    var wavReconOutput = wavRecon.Output as ImageAccessor;
                    // The conversion writes directly into this sub-block's output, and the
                    // previous output document is put back so a later colour conversion still has
                    // its own target.
                    if (UseRawFusion) {
                        var oldO = changePixelType.Output;
                        changePixelType.Input = wavReconOutput;
                        changePixelType.Output = tOut[i];
                        changePixelType.PixelType = tOut[i].PixelType;
                        composer.ExecuteSubFunction(changePixelType, reconProgress);
                        changePixelType.Output = oldO;
                    }
                    else {
                        // Indirect-Topomap implementation
                        // determine guidanceTopoMap
                        pass = TopoMapExecutionMode.ComposeTopoMap;

                        // The guidance map is Gray16 with topoMapInput's size, and GetPrimitive
                        // hands it to the ComposeTopoMap primitives; the using block disposes it
                        // after the pass.
                        using (guidanceTopoMap = new Image2d()) {
                            guidanceTopoMap.InitializeFrom(topoMapInput, System.Windows.Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.AllocateOrResizeImageData, PixelType.Gray16);
                            composer.ExecuteImageAccessorArray(new[] { inpImgs[i], wavReconOutput }, new[] { tOut[i] }, reconProgress);
                        }

                        // Clearing the field prevents later primitives from receiving the already
                        // disposed image.
                        guidanceTopoMap = null;
                    }
                }
            }
            finally {
                // Once the composer is cleared, GetProgressInfo falls back to the base progress
                // alone.
                composer = null;
            }
        }

        /// <summary>
        /// This function has been overridden in order to thread just the 2D image accessors. 
        /// </summary>
        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Redirecting 2D arrays to the 3D path routes every pass through Execute3d and the
            // TopoMap3d primitive.
            ExecuteImageAccessor3dArray(inputImageAccessorArray, outputImageAccessorArray);
        }

        /// <summary>
        /// ImageProcessingFunction: Executes this instance.
        /// </summary>
        protected override void Execute3d(Image3d[] inputs3d, Image3d[] outputs3d, BlockContext blockContext)
        {
            // GetPrimitive builds the primitive from the current field values, so this block runs
            // the pass selected last in ExecuteCore.
            TopoMap3d primitive = (TopoMap3d)this.GetPrimitive();
            primitive.BlockContext = blockContext;
            primitive.ExecuteSite = this.ExecuteSite;
            primitive.Execute(inputs3d, outputs3d);
            primitive.ExecuteSite = null;
        }

        /// <summary>
        /// ImageProcessingFunction: Gets the primitive.
        /// </summary>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // The primitive snapshots the pass parameters and the guidance map at creation time.
            return new TopoMap3d() { 
                Pass = pass, BinomialIterations = binomCount, KernelSize = kernelSize, TopoRange = topoRange, 
                GuidanceTopoMap = guidanceTopoMap,
                Levels = Levels, TopoMapMethod = TopoMapMethod, Dim3rdSize = dim3rdSize,
            };
        }

        #region internal stuff

        /// <summary>
        /// Gets the result image.
        /// </summary>
        private ImageAccessor GetResultImage(ImageAccessor waveletFused)
        {
            // GetBounds takes the level count by reference, so a local copy is used and the Levels
            // property stays unchanged.
            var levels = Levels;
            if (!PixelHelper.IsComplex(waveletFused.PixelType)) {
                return waveletFused;
            }

            // Complex coefficients get a new Gray16 target whose bounds the reconstruction wavelet
            // derives from the coefficient bounds along z.
            return ImageAccessor.CreateStandaloneInstance(this.wavRecon.Wavelet.GetBounds(waveletFused.Bounds, ref levels, ProcessingDimensions.Z, false), PixelType.Gray16);
        }
        #endregion
    }
}
