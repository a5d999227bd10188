/*
 * Defines the settings of a test-image generator function and gives them fixed defaults in the
 * constructor: a 500 by 500 image, all six counts set to 1, zero shifts, zero fill values and the
 * Default mode. Tiling, dirty handling and in-place processing are switched off. The only
 * behaviour in the class is the post-execute step. It lets the base class finish first, then tells
 * listeners of the first output image that its data changed and marks that image modified.
 */
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Function to create a image with specified deimensions.
    /// </summary>
    /// <threadsafety />
    /// <seealso cref="MyImageGeneratorMode" />
    /// <since>6.1</since>
    [Function("AImageGenerator", "MyImageGenerator function")]
    public sealed class AImageGenerator : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Additional mode depending on the image generator.
        /// </summary>
        public enum MyImageGeneratorMode
        {
            /// <summary>
            /// All Pixel will be Zero.
            /// </summary>
            Default = 0,

            /// <summary>
            /// All Pixel will set to a value.
            /// </summary>
            Fill = 1,

            /// <summary>
            /// Create a circle
            /// </summary>
            Circle = 2,

            /// <summary>
            /// Create a 45° line.
            /// </summary>
            Diagonal45 = 3,

            /// <summary>
            /// Create a 135° line.
            /// </summary>
            Diagonal135 = 5,

            /// <summary>
            /// Create a needle in the top left corner.
            /// </summary>
            Needle = 6,
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AImageGenerator"/> class.
        /// </summary>
        public AImageGenerator() : base()
        {
            // With the default sizes, the 512 by 512 tile is larger than the 500 by 500 image, so
            // a single tile would cover the whole image.
            this.TileWidth = 512;
            this.TileHeight = 512;

            this.Width = 500;
            this.Height = 500;

            this.UseTiling = false;
            this.UseDirtyHandling = false;
            this.CanProcessInplace = false;

            // Every count starts at 1, which describes a single plane in each dimension until a
            // caller changes it.
            this.CountX = 1;
            this.CountY = 1;
            this.CountZ = 1;
            this.CountC = 1;
            this.CountT = 1;
            this.CountS = 1;

            // The four shift values start at 0. FillValue, FillValueGreen and FillValueBlue are
            // not set here and keep the int default of 0, so a Fill request without explicit
            // values carries 0 for all three.
            this.TimeShift = 0;
            this.ChannelShift = 0;
            this.SceneShift = 0;

            this.GlobalShift = 0;

            Mode = MyImageGeneratorMode.Default;
        }

        /// <summary>
        /// Gets or sets the additional mode depending on the image generator.
        /// </summary>
        public MyImageGeneratorMode Mode { get; set; }

        /// <summary>
        /// Gets or sets the tile width                  
        /// </summary>
        public int TileWidth { get; set; }

        /// <summary>
        /// Gets or sets the tile height                  
        /// </summary>
        public int TileHeight { get; set; }

        /// <summary>
        /// Gets or sets the image width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the image height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets X count.
        /// </summary>
        public int CountX { get; set; }

        /// <summary>
        /// Gets or sets Y count.
        /// </summary>
        public int CountY { get; set; }

        /// <summary>
        /// Gets or sets Z count.
        /// </summary>
        public int CountZ { get; set; }

        /// <summary>
        /// Gets or sets C count.
        /// </summary>
        public int CountC { get; set; }

        /// <summary>
        /// Gets or sets T count.
        /// </summary>
        public int CountT { get; set; }

        /// <summary>
        /// Gets or sets S count.
        /// </summary>
        public int CountS { get; set; }

        /// <summary>
        /// These shift values are plain stored integers with no range check, so negative numbers
        /// are kept exactly as set.
        /// </summary>
        public int TimeShift { get; set; }

        public int ChannelShift { get; set; }

        public int SceneShift { get; set; }

        public int GlobalShift { get; set; }

        /// <summary>
        /// Gets or sets the fill value.
        /// </summary>
        /// <value>The fill value.</value>
        public int FillValue { get; set; }

        /// <summary>
        /// Gets or sets the fill value green.
        /// </summary>
        /// <value>The fill value green.</value>
        public int FillValueGreen { get; set; }

        /// <summary>
        /// Gets or sets the fill value blue.
        /// </summary>
        /// <value>The fill value blue.</value>
        public int FillValueBlue { get; set; }

        /// <summary>
        /// Performs additional actions after executing the function. <br />
        /// Applies dirty regions to output images, modifies some image metadata, et cetera.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            // The base step runs first, so its own post-processing of the outputs is complete
            // before change listeners are notified.
            base.PostExecuteOverride();

            // OutputImages[0] is cast with 'as', so an output that is not an ImageDocument is
            // skipped silently: it gets no notification and no modified flag.
            var outputImage = this.OutputImages[0] as ImageDocument;
            if (outputImage != null)
            {
                outputImage.RaiseDataChanged();
                outputImage.IsModified = true;
            }
        }
    }
}
