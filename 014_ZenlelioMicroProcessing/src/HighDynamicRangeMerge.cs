/*
 * Exposes the HDR merge as a processing function. Every setting property forwards into a single
 * HighDynamicRangeMerge3d held in hdr3D, so that instance carries all the state, and Execute3d
 * runs it on each block. The constructor tiles by slices and chooses the third processing
 * dimension. The nested enums name the bias modes and output pixel types that the primitive
 * stores.
 */
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// This ImageProcessingFunction corrects offset and calculates the camera response curve.
    /// </summary>
    [Function("HDRMerge")]
    public class HighDynamicRangeMerge : MultiDimensionalIPFunction1In1Out
    {
        /// <summary>
        /// This instance is created with the object and never replaced, so settings made through
        /// the properties persist across runs and are shared by all blocks.
        /// </summary>
        private Processing.Primitives.HighDynamicRangeMerge3d hdr3D = new Processing.Primitives.HighDynamicRangeMerge3d();
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the HighDynamicRangeMerge class.
        /// </summary>
        public HighDynamicRangeMerge()
        {
            TileMode = Image2dTileMode.Slices;
            BlockMode = Image3dTileMode.Slices;
            Dimension3rd = ThirdProcessingDimension.TProcessZDim;

            // The 0 to 100 range mirrors the clamp in HighDynamicRangeMerge3d.CameraRangeLimit, so
            // any value outside it is clamped anyway when set.
            Metadata.Add(new FunctionPropertyMetadata("CameraRangeLimit", new RangeMetadata(0, 100, 1)));
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the bias image.
        /// </summary>
        public Image2d BiasImage { get; set; }

        /// <summary>
        /// Sets and gets the exposure time of each slice.
        /// </summary>
        [FunctionProperty]
        public double[] ExposureTimes
        {
            get { return hdr3D.ExposureTimes; }
            // Reads and writes go straight to the array reference in hdr3D, and no separate copy
            // is kept here.
            set { hdr3D.ExposureTimes = value; }
        }

        /// <summary>
        /// Sets and gets the exposure factors of each slice.
        /// </summary>
        [FunctionProperty]
        public double[] ExposureFactors
        {
            get { return hdr3D.ExposureFactors; }
            set { hdr3D.ExposureFactors = value; }
        }

        /// <summary>
        /// Sets and gets the bias mode.
        /// </summary>
        [FunctionProperty]
        public HighDynamicRangeMerge.HdrBiasMode BiasMode
        {
            get { return hdr3D.BiasMode; }
            set { hdr3D.BiasMode = value; }
        }

        /// <summary>
        /// Sets and gets the input bias.
        /// </summary>
        [FunctionProperty]
        public ushort InputBias
        {
            get { return hdr3D.InputBias; }
            set { hdr3D.InputBias = value; }
        }

        /// <summary>
        /// Sets and gets the camera range limit.
        /// </summary>
        [FunctionProperty]
        public double CameraRangeLimit
        {
            get { return hdr3D.CameraRangeLimit; }
            set { hdr3D.CameraRangeLimit = value; }
        }

        /// <summary>
        /// Sets and gets the output pixel type.
        /// </summary>
        [FunctionProperty]
        public HighDynamicRangeMerge.HdrOutputPixelType OutputPixelType
        {
            get { return hdr3D.OutputPixelType; }
            set { hdr3D.OutputPixelType = value; }
        }

        /// <summary>
        /// Sets and gets the output bias.
        /// </summary>
        [FunctionProperty]
        public ushort OutputBias
        {
            get { return hdr3D.OutputBias; }
            set { hdr3D.OutputBias = value; }
        }

        /// <summary>
        /// InputTag and FloatType are the defaults set in HighDynamicRangeMerge3d.
        /// </summary>
        public enum HdrBiasMode { BiasValue, InputMinimum, InputTag, BiasImage, ZeroValue };
        public enum HdrOutputPixelType { InputType, ByteType, WordType, FloatType };

        #endregion

        #region Protected Methods
        /// <summary>
        /// This returns a newly built primitive that has only its field defaults; it is not hdr3D,
        /// so property values set on this function are not on it.
        /// </summary>
        protected override CyriTix.Primitives.ImageProcessingPrimitive GetPrimitive()
        {
            return new HighDynamicRangeMerge3d();
        }

        protected override void Execute3d(Image3d input3d, Image3d output3d, BlockContext tileContext)
        {
            // Every block runs through the same hdr3D, so all blocks use one shared set of
            // settings.
            hdr3D.Execute(input3d, output3d);
        }
        #endregion
    }
}
