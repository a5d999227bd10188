using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Copies an image region.
    /// </summary>
    [Function("CopyImageFlat", "This function copies an image region.")]
    public class CopyImageFlat : ImageProcessingFunction1In1Out
    {
        #region Fields

        bool needsClearing;

        #endregion

        #region Constructors

        public CopyImageFlat()
        {
            StartY = 0;
            StartX = 0;
            // Any non-positive width or height means the full input extent.
            Height = -1;
            Width = -1;
            TileMode = Image2dTileMode.Horizontal;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The width of the image rectangle to copy.
        /// </summary>
        [FunctionProperty]
        public int Width { get; set; }

        /// <summary>
        /// The height of the image rectangle to copy.
        /// </summary>
        [FunctionProperty]
        public int Height { get; set; }

        /// <summary>
        /// The x-coordinate of the left upper corner of the image rectangle to copy.
        /// </summary>
        [FunctionProperty]
        public int StartX { get; set; }

        /// <summary>
        /// The y-coordinate of the left upper corner of the image rectangle to copy.
        /// </summary>
        [FunctionProperty]
        public int StartY { get; set; }

        #endregion

        #region Methods

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Accepts exactly what Copy2d accepts.
            var copier = new Copy2d();
            return copier.SupportsInputPixelType(pixelType);
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            this.SkipChannelsOutsideWrappedRegion(inputImageDocument as ImageDocumentWrapper, outputImageDocument);

            // Cloned, so widening the output never changes the input document's bounds.
            var ob = inputImageDocument.Bounds.Clone();
            if (Width > 0)
            {
                ob.SizeX = Width;
            }
            if (Height > 0)
            {
                ob.SizeY = Height;
            }
            outputImageDocument.Initialize(inputImageDocument.PixelType, ob);
            outputImageDocument.SetMetadata(inputImageDocument.Metadata.Clone());

            // A region reaching past the input's edge leaves part of the output with no source data, so
            // tiles are zero-filled. The flag lives on the instance and is shared by every tile of
            // the run.
            if (StartX + ob.SizeX > inputImageDocument.Bounds.SizeX
                || StartY + ob.SizeY > inputImageDocument.Bounds.SizeY)
            {
                needsClearing = true;
                return;
            }
            needsClearing = false;
        }

        protected override void PreExecute2d(TileContext tileContext)
        {
            // Moves the tile into source coordinates, then clips it to the requested region.
            // Example: StartX 10, a tile at X 0 with width 100, and Width 50 give X 10 with width
            // 50.
            tileContext.InputRect = new Int32Rect(tileContext.InputRect.X + StartX, tileContext.InputRect.Y + StartY, tileContext.InputRect.Width, tileContext.InputRect.Height);
            tileContext.InputRect = tileContext.InputRect.Intersect(new Int32Rect(StartX, StartY, Width > 0 ? Width : tileContext.InputBoundingRect.Width,
                    Height > 0 ? Height : tileContext.InputBoundingRect.Height));
            base.PreExecute2d(tileContext);
        }

        protected override void Execute2d(Image2d inputImage, Image2d outputImage, TileContext tileContext)
        {
            var copier = new Copy2d();
            // Sized from the output rect, because clipping can leave the input rect smaller.
            outputImage.Initialize(tileContext.OutputRect.Width, tileContext.OutputRect.Height, inputImage.PixelType);
            if (needsClearing)
            {
                outputImage.Clear(0);
            }
            // The execute site is lent only for this copy and cleared afterwards.
            copier.ExecuteSite = this.ExecuteSite;
            copier.Execute(inputImage, outputImage);
            copier.ExecuteSite = null;
        }

        #endregion

    }
}
