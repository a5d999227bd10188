/*
 * Internal test of fill and border handling when a region is copied out of an image. It crops a
 * region of the input's first sub-block, starting 50 pixels right and 10 pixels down, and copies
 * it into a 2D image padded with a black border to twice its width and three times its height. The
 * padded image is then written as a Mono16U sub-block into a new document in the debugger
 * container area, which is refreshed. Inputs that are not image documents produce nothing.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Test for stitching and border calculation for Fill and Border!
    /// </summary>
    [Function("BorderTestStitching", "Strange Fill Border behaviour.")]
    internal class BorderTestStitching : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Abstract method where the main part of processing is done.
        /// </summary>
        protected override void ExecuteCore()
        {
            // we only jump in here for ImageDocuments
            if (this.Input is ImageDocument)
            {
                ImageDocument doc = this.Input as ImageDocument;
                // The input document must have at least one sub-block, because index 0 is read
                // directly.
                var sub = doc.SubBlocks[0];
                SubsetBounds b1 = sub.Bounds.Clone();

                // For a block at 0,0 of size 200×100, this requests 50,10 with size 400×25, which
                // the intersection then limits to the block's bounds.
                SubsetBounds b = new SubsetBounds(b1.StartX + 50, b1.StartY + 10, b1.SizeX * 2, b1.SizeY / 4);

                b.Intersect(b1);

                // zoom factor of image
                int zw = 2 * b.SizeX;
                int zh = 3 * b.SizeY;
                // border needed for zoomed image
                Image2dBorder border2 = new Image2dBorder();
                // Half of the extra width goes left and the rest goes right, so the border always
                // adds up to zw minus the width; for a 150×25 region, zw is 300 and the left and
                // right borders are 75 each, while zh is 75 and the top and bottom are 25 each.
                border2.Left = Math.Max(0, (zw - b.SizeX) / 2);
                border2.Right = Math.Max(0, zw - b.SizeX - border2.Left);
                border2.Top = Math.Max(0, (zh - b.SizeY) / 2);
                // The bottom border takes the remainder after the top, so an odd extra height puts
                // the extra row at the bottom, just as the right border does for width.
                border2.Bottom = Math.Max(0, zh - b.SizeY - border2.Top);
                border2.Mode = BorderMode.Zero;

                // new 2d image
                var img2 = new Image2d();
                // init size and pixel type, copy data and apply border as needed
                img2.InitializeFrom(sub, new Int32Rect(b.StartX, b.StartY, b.SizeX, b.SizeY), border2, true);

            // create a new image doc in the container
            ImageDocument imgDoc = ImageDebugger.AddImageDocumentToContainerArea();

                ImageDocument stitchedDoc = imgDoc;
                if (stitchedDoc != null)
                {
                    Image2dBorder stitchedBorder = img2.Border;
                    // Inflating makes Width and Height include the border, so the new sub-block
                    // gets the full padded size; the matching deflate afterwards restores the
                    // reported size.
                    img2.InflateSize(stitchedBorder);// adjust to the size it reports to be.... 
                    // create a new sub image
                    ImageSubBlock subBlock = new ImageSubBlock();
                    // set PixelType and size
                    subBlock.Initialize(PixelType.Gray16, img2.Width, img2.Height);
                    // copy data as needed
                    img2.CopyPixelsToSubBlock(subBlock, new Int32Rect(0,0, img2.Width, img2.Height));
                    // The sub-block is placed in channel 0, and its pixel type is always Mono16U,
                    // whatever the source type.
                    subBlock.Bounds.StartC = 0; // complex images can have more
                    // add to image document
                    stitchedDoc.SubBlocks.Add(subBlock);
                    // since we used border processing for the source image, we must undo the border
                    // or the reported size is different than the real size of the data.
                    img2.DeflateSize(stitchedBorder);
                    
                    // The refresh follows the addition of the sub-block and the deflate, so the
                    // document is shown with its new content.
                    ImageDebugger.RefreshImageDocument(stitchedDoc);
                }
            }

        }
    }
}
