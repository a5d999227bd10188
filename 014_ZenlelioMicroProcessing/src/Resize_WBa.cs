/*
 * Resizes an image by the Zoom factor, which defaults to 2. The output size is the input size
 * times Zoom, rounded and clamped to the range 1 to 100000, and it keeps the input's pixel type
 * and a copy of its metadata. For each output tile, PreExecute2d derives the input rectangle by
 * dividing the tile's position and size by Zoom. Only Float, UInt16 and UByte input is accepted.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    [Function("Resize_WBa")]
    public class Resize_WBa : ImageProcessingFunction1In1Out
    {
        private double zoom = 2.0;
        public Resize_WBa()
        {
            TileMode = Image2dTileMode.UseOverlap;
        }
        
        public double Zoom
        {
            get { return zoom; }
            set { zoom = value; }
        }

        protected override void PreExecute2d(TileContext tileContext)
        {
            base.PreExecute2d(tileContext);
            int x, y, w, h;

            // Start positions are truncated, while sizes are rounded. For example, an output tile
            // at X=301, W=256 with zoom 2 reads from x=150 with w=128.
            x = (int)(tileContext.OutputRect.X / zoom);
            y = (int)(tileContext.OutputRect.Y / zoom);
            w = (int)(tileContext.OutputRect.Width / zoom + 0.5);
            h = (int)(tileContext.OutputRect.Height / zoom + 0.5);
            // Large zooms can round a size down to 0. For example, width 1 at zoom 4 gives
            // (int)0.75 = 0, which is raised to 1.
            if (w <= 0)
                w = 1;
            if (h <= 0) 
                h = 1;
            tileContext.InputRect = new Int32Rect(x, y, w, h);
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            var outputBounds = inputImageDocument.Bounds.Clone();
            // Rounded to the nearest pixel. For example, 1001 × 2 gives 2002, and 3 × 0.5 gives 2.
            outputBounds.SizeX = (int)(outputBounds.SizeX * zoom + 0.5);
            outputBounds.SizeY = (int)(outputBounds.SizeY * zoom + 0.5);
            // Each output dimension is kept between 1 and 100000 pixels.
            outputBounds.SizeX = Math.Max(Math.Min(outputBounds.SizeX, 100000), 1);
            outputBounds.SizeY = Math.Max(Math.Min(outputBounds.SizeY, 100000), 1);
            outputImageDocument.Initialize(inputImageDocument.PixelType, outputBounds);
            outputImageDocument.SetMetadata(inputImageDocument.Metadata.Clone());
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
			switch (pixelType)
            {
                case PixelType.Gray32Float:
                case PixelType.Gray16:
                case PixelType.Gray8:
					return true;
				default:
					return false;
			}
        }
    }
}
