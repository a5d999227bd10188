/*
 * Computes a Sobel edge filter over 2D tiles or 3D blocks, with a per-channel Normalization
 * setting chosen from Clip, Wrap, ShiftClip and Auto. ExecuteCore drives each run. When any
 * channel is Auto and the input pixels are integers, it runs the base execution twice: the first
 * pass collects each channel's lowest and highest primitive result into normMin and normMax, and
 * the second hands those limits to new primitives. ExecuteImageAccessorArray splits the accessors
 * itself and sends each subset through Executer to a FunctionComposer with a progress weight. The
 * composer calls the base accessor code, which reaches Execute2d or Execute3d per tile, and each
 * tile builds its primitive through GetPrimitive.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The calculation addresses first a <c>Sobel</c><c>X</c> and a
    /// <c>Sobel</c><c>Y</c> function where both images are added pixel by pixel.
    /// In the functions the <c>Normalization</c> parameter corresponds to the setting in the <c>Process</c> function.
    /// As a result, the parameter can be set this way <c>Normalization/&quot;Clip&quot;</c> or
    /// <c>Normalization/&quot;ShiftClip&quot;</c>. An algorithm ensures that the <c>Normalization/Auto</c> parameter
    /// <c>Sobel</c><c>X</c> and <c>Sobel</c><c>Y</c> are globally normalised. 
    /// A normalisation with the <c>Sum</c> parameter is not possible any more. If the user requires such a normalisation
    /// three <c>Sobel</c><c>X</c><c>Y</c> functions must be concatenated.
    /// </summary>
    /// <example>
    /// <see ref="CodeXClass"/>
    /// <code lang="CS" title="Usage of Sobel filter">
    /// <![CDATA[
    ///using (Sobel xFunction = new Sobel ())
    ///{
    ///    using (CompletionCallback xCallback = new CompletionCallback())
    ///    {   
    ///        xFunction.Input = this.Input;
    ///        xFunction.Output = this.Output;
    ///        xFunction.Normalization = NormalizeMode.Auto;
    ///        xFunction.Execute(xCallback ,false);
    ///        xCallback.WaitForCompletion();
    ///    }
    ///}
    /// ]]>
    /// </code>
    /// <code lang="VB" title="Usage of Sobel filter">
    /// <![CDATA[
    /// using xFunction as new Sobel
    /// using xCallback as new CompletionCallback
    ///            
    /// xFunction.Input = me.Input
    /// xFunction.Output = me.Output
    /// xFunction.Normalization = NormalizeMode.Auto
    /// xFunction.Execute (xCallback ,false)
    /// xCallback.WaitForCompletion ()
    ///            
    /// end using
    /// end using
    /// ]]>
    /// </code>
    /// </example>
    [Function("Sobel", "Performs a Sobel filter.")]
    public class Sobel : MultiDimensionalIPFunction1In1Out
    {
        #region types

        /// <summary>
        /// Key under which the per-channel normalization parameter is stored in Metadata and read
        /// back by Normalization, IsAnyChannelNormAuto, ChangeDisplaySetting and UpdateMetadata.
        /// </summary>
        private const string NormalizationLiteral = "Normalization";

        #endregion

        #region fields
        /// <summary>
        /// Progress weight of one accessor subset, set in ExecuteImageAccessorArray as one over the
        /// loop count times the number of subsets, and read by Executer.
        /// </summary>
        private double globalWeights;
        /// <summary>
        /// Set only while ExecuteCore runs and cleared in its finally block, so outside a run
        /// GetProgressInfo falls back to the base progress.
        /// </summary>
        private FunctionComposer composer;
        /// <summary>
        /// normMin and normMax hold the per-channel lowest and highest values reported by the
        /// primitives, indexed by MultiChannelParameterIndex, and are reallocated on every
        /// ExecuteCore call.
        /// </summary>
        private float[] normMin;
        private float[] normMax;
        /// <summary>
        /// 0 for the first or only pass, 1 for the second pass that applies the collected limits;
        /// GetPrimitive and ExecuteImageAccessorArray both branch on it.
        /// </summary>
        private int pass;

        #endregion fields

        #region construction

        /// <summary>
        /// Calculates the single image processors and sets the parmater values.
        /// </summary>
        public Sobel()
        {
            //Set the base values
            TileMode = TileModeDefinitions.Dim2BoundTiling256;
            BlockMode = TileModeDefinitions.Dim3TxTyTzTiling128;
            UseCPP = false;

            // Offers exactly the four modes the Normalization setter accepts; Sum is absent here
            // and refused by the setter.
            var xNormalizationList = MetadataListItemCollection.FromValueTextLocalizeTriples(
                NormalizeMode.Clip, "Clip", "Normalization_Clip",
                NormalizeMode.Wrap, "Wrap", "Normalization_Wrap",
                NormalizeMode.ShiftClip, "ShiftClip", "Normalization_ShiftClip"
                , NormalizeMode.Auto, "Auto", "Normalization_Auto"
                );

            // Registers the parameter with Clip as its default value.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(
                NormalizationLiteral,
                xNormalizationList,
                NormalizeMode.Clip,
                ShowAllMode.HideShowAll));

            // Default split mode; ExecuteImageAccessorArray ignores it and uses no split whenever
            // RoiBounds is set.
            ImageAccessorSplitMode = ImageSubsetSplitMode.SplitOverT;

        }

        #endregion construction

        #region properties

        #region public normal

        /// <summary>
        /// Passed to every Sobel2d or Sobel3d built in GetPrimitive; the constructor sets it to
        /// false.
        /// </summary>
        public bool UseCPP { get; set; }
        /// <summary>
        /// Gets or sets the normalization. Auto: The dynamic range of the target
        /// data type will be used.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public NormalizeMode Normalization
        {
            get
            {
                return (NormalizeMode)GetCurrentChannelParameterValue(NormalizationLiteral);
            }
            set
            {
                // Sum is refused with ArgumentException, so this setter never stores it for any
                // channel.
                if (value == NormalizeMode.Sum)
                {
                    throw new ArgumentException("Invalid normalization mode.");
                }
                SetCurrentChannelParameterValue(NormalizationLiteral, value);
            }
        }

        private bool IsAnyChannelNormAuto
        {
            get
            {
                // Returns true at the first Auto channel; with MultiChannelCount zero the loop
                // does not run and the result is false.
                for (int i = 0; i < this.MultiChannelCount; i++)
                {
                    NormalizeMode channelMode = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, i);
                    if (channelMode == NormalizeMode.Auto)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion public normal

        #endregion properties

        #region methods

        #region protected virtual

        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        /// <summary>
        /// Dynamically modifies functions's metadata.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            // NormalizeMode. Filter modes other than auto require integer types for normalizing to a well defined data range.
            NormalizationMetadataUpdater.Instance.UpdateMetadata(
                Metadata[NormalizationLiteral],
                Input);
        }

        /// <summary>
        /// Returns the current progress.
        /// </summary>
        /// <returns>current progress</returns>
        public override ProgressInfo GetProgressInfo()
        {
            //current function defines progress of all functions
            FunctionComposer xComposer = this.composer;
            ProgressInfo xSimpleInfo = base.GetProgressInfo();
            // Tests the local copy rather than the field, so the call below uses the reference
            // that was checked even if ExecuteCore's finally block clears the field in between.
            if (xComposer != null)
            {
                return xComposer.GetProgressInfo(xSimpleInfo);
            }
            return xSimpleInfo;
        }

        /// <inheritdoc cref="Function.ChangeDisplaySetting" />
        protected override void ChangeDisplaySetting(DisplaySetting displaySetting)
        {
            const double minValue = 0d;
            const double maxValue = 1d;
            base.ChangeDisplaySetting(displaySetting);
            for (int i = 0; i < displaySetting.Channels.Count; i++)
            {
                // Display channels beyond the data channels reuse the last channel's parameters:
                // with 3 display channels and MultiChannelCount 1, all three read index 0.
                int dataSetIndex = Math.Min(i, this.MultiChannelCount - 1);
                var normalization = (NormalizeMode)GetChannelParameterValue(NormalizationLiteral, dataSetIndex);
                var mode = (ChannelProcessingMode)GetChannelParameterValue("ChannelProcessingMode", dataSetIndex);
                // Auto channels with unchanged processing get their display mapping reset to the
                // range 0 to 1; other channels keep the mapping set by the base call.
                if ((normalization == NormalizeMode.Auto) && (mode == ChannelProcessingMode.SkipChannel))
                {
                    displaySetting.Channels[i].Reset(minValue, maxValue);
                }
            }
        }

        /// <inheritdoc />
        protected override ImageAccessorCollection[] GetInputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // Hands the base one unsplit accessor set; the split into subsets happens later in
            // ExecuteImageAccessorArray.
            return base.GetInputSubsetImageAccessors(ImageSubsetSplitMode.NoSplitImageAccessor);
        }

        /// <inheritdoc />
        protected override ImageAccessorCollection[] GetOutputSubsetImageAccessors(ImageSubsetSplitMode splitMode)
        {
            // Same as for the inputs, so input and output subsets are split the same way in
            // ExecuteImageAccessorArray.
            return base.GetOutputSubsetImageAccessors(ImageSubsetSplitMode.NoSplitImageAccessor);
        }
        
        protected override void ExecuteCore()
        {
            // Created before either pass, so progress from both passes goes through the same
            // composer.
            this.composer = new FunctionComposer(this);
            try
            {
                pass = 0; //Set to 1 if more than one pass is necessary for normalization
                normMin = new float[MultiChannelCount];
                normMax = new float[MultiChannelCount];
                // Two passes run only when some channel uses Auto on integer pixels; otherwise the
                // single call below is the only run, and normMin and normMax start at 0.
                if (IsAnyChannelNormAuto && this.Input.PixelType.GetIsInteger())
                {
                    for (int i = 0; i < normMin.Length; i++)
                    {
                        // Start values that the first Math.Min and Math.Max in Execute2d or
                        // Execute3d replace with the primitive's own values.
                        normMin[i] = float.MaxValue;
                        normMax[i] = float.MinValue;
                    }
                    // First pass: primitives run with each channel's own mode and widen normMin
                    // and normMax per channel.
                    base.ExecuteCore();
                    pass = 1;
                }
                // Runs in every case; after pass is set to 1, this is the second pass, in which
                // GetPrimitive hands the collected limits to the primitives.
                base.ExecuteCore(); 
            }
            finally
            {
                this.composer = null;
            }
        }
        
        /// <summary>
        /// Splits the image accessors into subsets and executes the Sobel calculation on each subset.
        /// </summary>
        /// <param name="inputImageAccessorArray">input image accessors</param>
        /// <param name="outputImageAccessorArray">output image accessors</param>
        protected override void ExecuteImageAccessorArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // In the second pass, channels not set to Auto return without touching their output,
            // so the output written for them in the first pass stands.
            if ((Normalization != NormalizeMode.Auto) && (pass == 1)) //if Auto then pass 1, else pass = 0
            {                
                return;
            }

            // A set RoiBounds forces one unsplit subset; otherwise the constructor's SplitOverT
            // applies.
            ImageSubsetSplitMode imageSplitMode = RoiBounds != null
                                        ? ImageSubsetSplitMode.NoSplitImageAccessor
                                        : this.ImageAccessorSplitMode;

            // Example: TotalLoopCount 4 with SplitOverT and SizeM 10 gives a weight of 1 / 40 per
            // subset; without the split it is 1 / 4.
            globalWeights = 1 / (double)(TotalLoopCount * (imageSplitMode == ImageSubsetSplitMode.SplitOverT ? inputImageAccessorArray[0].Bounds.SizeM : 1));

            ImageAccessorCollection xInputVector = inputImageAccessorArray[0].GetImageAccessorCollection(imageSplitMode, ProcessingDimension);
            ImageAccessorCollection xOutputVector = outputImageAccessorArray[0].GetImageAccessorCollection(imageSplitMode, ProcessingDimension);

            // Calls Executer once for each matching pair of input and output subsets.
            ImageExtensions.ExecuteImageAccessorCollection(xInputVector, xOutputVector, Executer);
        }

        #region subordinated calculations

        /// <inheritdoc />
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            // The output takes the input's size and pixel type as a copy before the primitive
            // writes its result into it.
            output.InitializeFrom(input, Image2dInitializeModes.All);

            Sobel2d primitive = (Sobel2d)GetPrimitive();
            // The execution site is attached only for this call and detached afterwards, so the
            // primitive holds no reference to it once the tile is done.
            primitive.ExecuteSite = this.ExecuteSite;

            #region Call primitive of Sobel
            //call primitive Sobel            
            primitive.Execute(input, output);
            #endregion

            primitive.ExecuteSite = null;

            // Folds this tile's range into the channel's running range, so across tiles normMin
            // ends at the lowest and normMax at the highest value seen.
            int parameter = MultiChannelParameterIndex;
            normMax[parameter] = Math.Max(normMax[parameter], primitive.NormMax);
            normMin[parameter] = Math.Min(normMin[parameter], primitive.NormMin);
        }

        protected override void Execute3d(Image3d input, Image3d output, BlockContext blockContext)
        {
            // Same steps as Execute2d for 3D blocks: initialise the output as a copy, run the
            // primitive with the site attached, then widen the channel's range.
            output.InitializeFrom(input, Image3dInitializeModes.All);

            Sobel3d primitive = (Sobel3d)GetPrimitive();
            primitive.ExecuteSite = this.ExecuteSite;

            #region Call primitive of Sobel
            //call primitive Sobel            
            primitive.Execute(input, output);

            #endregion

            primitive.ExecuteSite = null;

            int parameter = MultiChannelParameterIndex;
            normMax[parameter] = Math.Max(normMax[parameter], primitive.NormMax);
            normMin[parameter] = Math.Min(normMin[parameter], primitive.NormMin);
        }

        /// <inheritdoc />
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // The first pass uses the channel's chosen mode; the second pass always passes -1 cast
            // to NormalizeMode, together with the collected limits.
            var xNormalization = pass == 0 ? Normalization : (NormalizeMode)(-1);
            float xNormMax = float.MinValue;
            float xNormMin = float.MaxValue;
            int xParameter = MultiChannelParameterIndex;
            // If the channel index lies outside the arrays, the primitive gets MinValue as its
            // maximum and MaxValue as its minimum instead of collected values.
            if (xParameter >= 0 && normMax.Length > xParameter)
            {
                xNormMax = normMax[xParameter];
                xNormMin = normMin[xParameter];
            }
            // IsMultiDimensional selects the 3D primitive; otherwise the 2D primitive is built.
            if (IsMultiDimensional)
            {
                return new Sobel3d(UseCPP, xNormalization) 
                    { 
                        NormMax=xNormMax,
                        NormMin=xNormMin
                    };
            }
            else
            {
                return new Sobel2d(UseCPP, xNormalization) 
                    { 
                        NormMax = xNormMax,
                        NormMin = xNormMin
                    };
            }
        }

        private void Executer(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // A subset of an Auto channel on integer input gets half of globalWeights; any other
            // gets the full weight.
            double xWeights = Normalization == NormalizeMode.Auto && this.Input.PixelType.GetIsInteger() ? globalWeights / 2 : globalWeights;
            // The composer runs the base accessor code on this subset, which leads to Execute2d or
            // Execute3d for each tile.
            composer.ExecuteDelegateFunction(base.ExecuteImageAccessorArray, inputImageAccessorArray, outputImageAccessorArray, xWeights);
        }
        
        #endregion subordinated calculations        

        #endregion protected virtual

        #endregion methods

    }
}
