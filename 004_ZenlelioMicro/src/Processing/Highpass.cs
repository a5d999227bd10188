/*
 * Produces a highpass image as the input minus a lowpass-filtered copy of it, by chaining two
 * sub-functions instead of using a primitive. ExecuteCore picks a cache image that suits the input
 * type, then copies each channel's kernel size, pass count and normalization onto a Lowpass that
 * writes into the cache and a Subtraction that reads input and cache. It runs Lowpass first and
 * Subtraction second through a composer that splits the reported progress 80 to 20. The
 * normalization setting is shown only for integer pixel types.
 */
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The highpass filter is defined as the difference between the input and the Lowpass-filtered input.
    /// </summary>
    [Function("Highpass", "The highpass filter is defined as the difference between the input and the Lowpass-filtered input.")]
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    public class Highpass : MultiDimensionalIPFunction1In1Out
    {
        #region Constants & Fields

        private const string CountLiteral = "Count";
        private const string KernelSizeLiteral = "KernelSize";
        private const string NormalizationLiteral = "Normalization";


        /// <summary>
        /// Non-null only while ExecuteCore runs, so GetProgressInfo can report sub-function
        /// progress.
        /// </summary>
        private ImageProcessingFunction.FunctionComposer composer;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Highpass"/> class.
        /// </summary>
        public Highpass()
        {
            TileMode = Image2dTileMode.Region;
            BlockMode = Image3dTileMode.LookAhead;

            // Number of lowpass passes, from 1 to 100, default 1.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(CountLiteral, new RangeMetadata(1, 100, 1), 1, ShowAllMode.ShowAlways));
            // A step of 2 from 3 keeps the kernel size odd: 3, 5, 7 and so on up to 255.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(KernelSizeLiteral, new RangeMetadata(3, 255, 2), 3, ShowAllMode.ShowAlways));

            // Every NormalizeMode value is listed and Auto is the default; the setter below stores
            // any value without checking it.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata(NormalizationLiteral, MetadataListItemCollection.ForEnum(typeof(NormalizeMode), NormalizationLiteral), NormalizeMode.Auto, ShowAllMode.ShowAlways));

            // highpass filter need a whole plane, hence we cannt split the input into tiles
            ImageAccessorSplitMode = ImageSubsetSplitMode.ByPlanes;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Sets new Normalization.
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
                SetCurrentChannelParameterValue(NormalizationLiteral, value);
            }
        }

        /// <summary>
        /// Gets or sets the number of highpass passes.
        /// </summary>
        /// <value>The number of highpass passes.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int Count
        {
            get
            {
                return (int)GetCurrentChannelParameterValue(CountLiteral);
            }
            set
            {
                SetCurrentChannelParameterValue(CountLiteral, value);
            }
        }
       
        /// <summary>
        /// Specifies the kernel size to be used for lowpass filtering.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        [ScalesWith(ImageDimension.X | ImageDimension.Y | ImageDimension.Z)]
        public int KernelSize
        {
            get
            {
                return (int)GetCurrentChannelParameterValue(KernelSizeLiteral);
            }
            set
            {
                SetCurrentChannelParameterValue(KernelSizeLiteral, value);
            }
        }

      
      #endregion

        #region Overrides
        public override bool HasMultiChannelPropertiesOverride()
        {
            return true; // since normalization is multi-channelable
        }

        public override ProgressInfo GetProgressInfo()
        {
            // Read once into a local because ExecuteCore clears the field in its finally block.
            ImageProcessingFunction.FunctionComposer c = this.composer;

            ProgressInfo progress = base.GetProgressInfo();

            if (c != null)
            {
                return c.GetProgressInfo(progress);
            }

            return progress;
        }

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            UpdateNormalizationMetadata();
        }

        /// <summary>
        /// image accessorcollection, where all the processing takes place
        /// </summary>
        protected override void ExecuteCore()
        {
            this.composer = new ImageProcessingFunction.FunctionComposer(this);           

            try
            {
                // An ImageDocument input gets an empty ImageDocument as cache, an ImageAccessor
                // input a standalone accessor built from it, and any other input a null cache.
                IImage cache = (Input as ImageDocument) != null ? 
                    new ImageDocument() :
                    ((Input as ImageAccessor) != null ? ImageAccessor.CreateStandaloneInstance(Input as ImageAccessor) : null);
                                             

                // Lowpass reads the input and writes into the cache, using the same split mode and
                // third dimension as this function.
                Lowpass lp = new Lowpass()
                {
                    Input = this.Input,
                    Output = cache,
                    Dimension3rd = Dimension3rd,
                    ImageAccessorSplitMode = ImageAccessorSplitMode,                 
                };

                // Subtraction reads the original input and the lowpass cache and writes the
                // difference into this function's Output.
                Subtraction s = new Subtraction()
                {
                    Input = this.Input,
                    Input2 = cache,
                    Output = Output,
                    ImageAccessorSplitMode = ImageAccessorSplitMode,
                };

                for (int ch = 0; ch < MultiChannelCount; ch++)
                {
                    // Setting the index makes the Normalization, KernelSize and Count getters
                    // return channel ch's values, so each channel of the sub-functions gets its
                    // own settings.
                    MultiChannelParameterIndex = ch;
                    s.SetChannelParameterValue(NormalizationLiteral, Normalization, ch);
                    lp.SetChannelParameterValue(KernelSizeLiteral, KernelSize, ch);
                    // The single kernel size is copied to all Lowpass kernel parameters, so the
                    // kernel has the same size along X, Y and the third dimension.
                    lp.SetChannelParameterValue("KernelSizeX", KernelSize, ch);
                    lp.SetChannelParameterValue("KernelSizeY", KernelSize, ch);
                    lp.SetChannelParameterValue("KernelSize3rd", KernelSize, ch);
                    lp.SetChannelParameterValue(CountLiteral, Count, ch);
                }
                // Cleared to -1 once every channel has been copied.
                MultiChannelParameterIndex = -1;

                // Lowpass must finish before Subtraction reads the cache; it accounts for 80
                // percent of the reported progress.
                composer.ExecuteSubFunction(lp, .80);

                // make sure that dimension data from original data is maintained, to retain channel color settings in view
                if (cache is ImageDocument)
                {
                    // Each cache channel takes its ComponentBitCount from the input channel with
                    // the same index.
                    int cacheDim = ((ImageDocument)cache).Metadata.Information.Image.Dimensions.Channels.Count;
                    for (int i = 0; i < cacheDim; i++)
                    {
                        ((ImageDocument)cache).Metadata.Information.Image.Dimensions.Channels[i].ComponentBitCount =
                            ((ImageDocument)Input).Metadata.Information.Image.Dimensions.Channels[i].ComponentBitCount;
                    }
                }
                
                // The subtraction covers the remaining 20 percent of progress.
                composer.ExecuteSubFunction(s, .20);
            }
            finally
            {
                this.composer = null;
            }
        }

        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // No primitive is used; the Lowpass and Subtraction sub-functions do all the work.
            return null;
        }

        #endregion

        #region Private Methods

        private void UpdateNormalizationMetadata()
        {
            // The setting is visible only when there is an input with integer pixels and collapsed
            // otherwise.
            if (Input != null && PixelHelper.GetIsInteger(Input.PixelType))
            {
                Metadata[NormalizationLiteral].Visibility = Visibility.Visible;
            }
            else
            {
                Metadata[NormalizationLiteral].Visibility = Visibility.Collapsed;
            }
        }

        #endregion
    }
}
