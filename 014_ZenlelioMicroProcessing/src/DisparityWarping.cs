/*
 * Warps an input image by a displacement field, one tile at a time. PreExecuteOverride checks both
 * inputs and picks the processing dimension from the disparity image's DFT metadata, which also
 * fixes the pixel type the disparity must have. ExecuteImageAccessor2dArray keeps the input image
 * accessor in a field and hands only the disparity to the base tiling. Each Execute2d call
 * therefore receives a disparity tile, reads the matching enlarged region of the input through
 * that field, and passes both to DisparityWarping2d. The field has to be set before tiling starts.
 */
namespace Zenlelio.Micro.Processing
{
    using System.Windows;

    using CyriTix;
    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    using CyriTix.Primitives;

    [Function("DisparityWarping", "Generates a local region based disparity map")]
    public class DisparityWarping : ImageProcessingFunction
    {
        private ImageAccessor inputImageAccessor;

        /// <summary>
        /// Input slot 0 is the image to warp and slot 1 is the disparity field, and one output is
        /// produced. Cubic interpolation is the default.
        /// </summary>
        public DisparityWarping()
        {
            Interpolation = Interpolation.Cubic;
            InputImages.Add(new ImageDocument());
            InputImages.Add(new ImageDocument());
            OutputImages.Add(new ImageDocument());

            Metadata.Add(new FunctionPropertyMetadata("Interpolation"));
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input
        {
            get { return InputImages.GetItemSafe(0); }
            set { InputImages.SetItemSafe(0, value); }
        }
        
        /// <summary>Gets or sets the disparity image which need to be a multi dimensional image.</summary>
        /// <value>The disparity.</value>
        [FunctionProperty(FunctionPropertyCategories.InputImage)]
        public IImage Disparity
        {
            get { return InputImages.GetItemSafe(1); }
            set { InputImages.SetItemSafe(1, value); }
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public IImage Output
        {
            get { return OutputImages.GetItemSafe(0); }
            set { OutputImages.SetItemSafe(0, value); }
        }

        [FunctionProperty]
        public Interpolation Interpolation { get; set; }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Pixel-type support is whatever the 2D worker accepts, checked on a throwaway
            // instance.
            return new DisparityWarping2d().SupportsInputPixelType(pixelType);
        }

        protected override void PreExecuteOverride()
        {
            if (Input == null)
            {
                throw ProcessingExceptionHelper.MissingInput(Name, 0);
            }

            var input = Input as ImageDocument;
            if (input == null)
            {
                throw ProcessingExceptionHelper.UnsupportedInputType(Name, Input.GetType(), 0);
            }

            if (Disparity == null)
            {
                throw ProcessingExceptionHelper.MissingInput(Name, 1);
            }

            var disparity = Disparity as ImageDocument;
            if (disparity == null)
            {
                throw ProcessingExceptionHelper.UnsupportedInputType(Name, Disparity.GetType(), 1);
            }

            // When the DFT metadata names a third dimension, it becomes the processing dimension.
            // Unless it is IndexA, it must also exist in the input bounds. Otherwise IndexA is
            // used.
            if (disparity.Metadata.Information.Processing.HasDFT
                && disparity.Metadata.Information.Processing.DFT.HasThirdDimension)
            {
                ProcessingDimension = (ImageDimension)disparity.Metadata.Information.Processing.DFT.ThirdDimension.Value;
                if (ProcessingDimension != ImageDimension.IndexA && !input.Bounds.Contains(ProcessingDimension))
                {
                    // Dimension not match with each apart.
                    throw new ImageProcessingInputException(1, Name, Localizer.Instance.GetString("ImageProcessingException_InconsistentInputImages", "Input images do not correspond"));
                }
            }
            else
            {
                ProcessingDimension = ImageDimension.IndexA;
            }

            // IndexA requires a Point2d32f disparity, and any other processing dimension requires
            // Point3d32f.
            if ((ProcessingDimension == ImageDimension.IndexA && disparity.PixelType != PixelType.Gray64ComplexFloat)
                || (ProcessingDimension != ImageDimension.IndexA && disparity.PixelType != PixelType.Bgr96Float))
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(
                    Name,
                    disparity.PixelType,
                    1,
                    Localizer.Instance.GetString("FunctionProperty_Disparity", "Disparity Image"));
            }

            // The tile mode is assigned only after every input check has passed, and before the
            // base pre-execution runs.
            TileMode = Image2dTileMode.CreateNew;
            base.PreExecuteOverride();
        }

        protected override void ExecuteImageAccessor2dArray(
            ImageAccessor[] inputImageAccessorArray,
            ImageAccessor[] outputImageAccessorArray)
        {
            // Execute2d reads the input image only through this field, because only the disparity
            // accessor is passed on to the base tiling.
            inputImageAccessor = inputImageAccessorArray[0];
            base.ExecuteImageAccessor2dArray(new[] { inputImageAccessorArray[1] }, outputImageAccessorArray);
        }

        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            var disparityWarping2d = new DisparityWarping2d
                            {
                                Interpolation = Interpolation,
                                TileContext = tileContext
                            };

            // This is the input region that the current disparity tile needs, as worked out by the
            // 2D worker.
            var inputRect = DisparityWarping2d.GetInputRect(inputs2d[0], tileContext);

            // Enlarge border for interpolation.
            inputRect.X -= 1;
            inputRect.Y -= 1;
            inputRect.Width += 2;
            inputRect.Height += 2;
            // The rectangle grows by one pixel per side, so (10, 10, 50, 50) becomes (9, 9, 52,
            // 52). It is then clipped so it stays inside the input bounds.
            inputRect = inputRect.Intersect(tileContext.InputBoundingRect);

            // Prepare disparity field without offset.
            disparityWarping2d.InputRect = inputRect;

            // Bug no clear noinitialize border will cause tile boundary mismatch.
            using (var input2d = new Image2d(inputRect.Width, inputRect.Height, inputImageAccessor.PixelType, new Image2dBorder(5)))
            {
                // Prepare input image.
                input2d.Clear(0);
                // Copies the rectangle from the input accessor in the input's pixel type, with
                // Border mode also covering the 5-pixel surround.
                input2d.InitializeFrom(
                    inputImageAccessor,
                    inputRect,
                    new Image2dBorder(5),
                    Image2dInitializeModes.Border | Image2dInitializeModes.Raw,
                    inputImageAccessor.PixelType);

                // The output tile takes the disparity tile's size but the input image's pixel
                // type.
                outputs2d[0].Initialize(inputs2d[0].Width, inputs2d[0].Height, input2d.PixelType);
                // ExecuteSite is attached only for this call and cleared right after it, so the
                // worker keeps no reference once the tile is done.
                disparityWarping2d.ExecuteSite = ExecuteSite;
                disparityWarping2d.Execute(input2d, inputs2d[0], outputs2d[0]);
                disparityWarping2d.ExecuteSite = null;
            }
        }
    }
}
