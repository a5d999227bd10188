/*
 * Builds a composite of image tiles and writes it, rotated, into a destination image on a worker
 * task. CreateRenderTask starts Render5 on the thread pool. Render5 asks RenderTileComposite for
 * an unrotated canvas sized to the rounded-up destination ROI, rotates that canvas into an equally
 * sized buffer, then copies the buffer into the destination at an integer offset.
 * RenderTileComposite fills the background and draws the tiles in ascending M order through
 * RenderSubBlock, reusing one Copy2dOffseted whose offsets are reset for each tile. When an
 * ImageSubBlock cannot be wrapped as a proxy Image2d, its pixels pass through an owned temporary
 * copy instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Helps to compose an image out of multiple small subblocks.
    /// </summary>
    /// <remarks>Currently used by Snapshot Render and LSM rotate. Since "blackBackGround" was introduced in lsm 4.1, but snapshot needs white, while lsm needs black, there is this boolean argument in the methods.
    /// Since both moduls (snapshot and lsm) are composing tile images, it would maybe be good to implemnt it in the instrument (globally).</remarks>
    internal static class TileCompositor
    {
        /// <summary>
        /// Creates a render task (which you need to start by yourself), which performs a rendering of the sub blocks into the dest image.
        /// The rendering is performed on a new Image2d buffer and finally copied into the dest image. We need 2 images here, because the ROI can be got from a render settings frame with half pixel dimensions in it,
        /// which would lead to wrong calculations.
        /// </summary>
        /// <param name="rect">Is the destination ROI on raw tile coordinates (destRoiRaw).</param>
        /// <param name="rectDestRoi">Is the destination ROI on container coorinates (destRoiRoundUp).</param>
        /// <param name="angle">The angle of the rotation operation in degrees.</param>
        /// <param name="offsetX">Is the x value of the upper left corner of destRoi in its container coordinates.</param>
        /// <param name="offsetY">Is the y value of the upper left corner of destRoi in its container coordinates.</param>
        /// <param name="dest">The destination image</param>
        /// <param name="subBlocks">The subBlocks (with RotatedRect), which should be rendered into the destRoi.</param>
        /// <param name="blackBackGround">Determines if the background shall be black instead of white. In Snapshot we set our user interface default to white (blackBackGround=false), in LSM we set our default to black (blackBackGround=true).</param>
        /// <param name="interpolation">Sets the interpolation mode for subpixel interpolation.</param>
        /// <param name="edgeSmoothing">Sets if we perform edge smoothing.</param>
        /// <returns></returns>
        public static Task CreateRenderTask(Rectangle rect, System.Windows.Rect rectDestRoi, double angle, double offsetX, double offsetY, ImageSubBlock dest, IList<Tuple<RotatedRect, ImageSubBlock>> subBlocks, bool blackBackGround, Interpolation interpolation, bool edgeSmoothing)
        {
            // Rendering runs inside StartNew, so errors raised while rendering appear on the
            // returned task. The catch below only reacts to an ArgumentException thrown
            // synchronously, such as one from CreateProxy.
            try
            {
                // On success the render writes through the proxy into dest, so unlike the fallback
                // path no copy back follows.
                Image2d destImage2d = Image2d.CreateProxy(dest);
                return CreateRenderTask(rect, rectDestRoi, angle, offsetX, offsetY, destImage2d, subBlocks, blackBackGround, interpolation, edgeSmoothing);
            }
            catch (ArgumentException /*argumentException*/)
            {
                // Something went wrong during proxy image creation. Let´s fallback to copy. We could probably check the real error, but it does not make sense.
                Image2d destImage2d = new Image2d(dest.PixelBounds.SizeX, dest.PixelBounds.SizeY, dest.PixelType);
                // The returned task is the continuation. Callers waiting on it therefore wait
                // until the pixels are back in dest and the temporary buffer has been disposed.
                return CreateRenderTask(rect, rectDestRoi, angle, offsetX, offsetY, destImage2d, subBlocks, blackBackGround, interpolation, edgeSmoothing).ContinueWith(task =>
                {
                    // The raw buffer pointer is only taken between BeginAccess and EndAccess, the
                    // same bracketing that Copy2dOffseted.Execute uses.
                    destImage2d.BeginAccess();
                    try
                    {
                        task.GetAwaiter().GetResult();
                        // The temporary has the same size and pixel type as dest, so copying the
                        // full rectangle from the top-left corner lines the two up pixel for
                        // pixel.
                        dest.CopyPixelsFromBuffer(new SubsetBounds(0, 0, dest.PixelBounds.SizeX, dest.PixelBounds.SizeY), new Int32Rect(0, 0, dest.PixelBounds.SizeX, dest.PixelBounds.SizeY), destImage2d.GetDataBufferAtOffset(), destImage2d.GetBytesPerLine() * destImage2d.Height, destImage2d.GetBytesPerLine(), destImage2d.PixelType, Int32Rect.Empty, Int32Rect.Empty, BoundsOrigin.TopLeft);
                    }
                    finally
                    {
                        destImage2d.EndAccess();
                        // The temporary is owned here, so it is disposed once its pixels have been
                        // copied out.
                        destImage2d.Dispose();
                    }
                });
            }
        }
        /// <summary>
        /// Creates a render task (which you need to start by yourself), which performs a rendering of the sub blocks into the dest image.
        /// The rendering is performed on a new Image2d buffer and finally copied into the dest image. We need 2 images here, because the ROI can be got from a render settings frame with half pixel dimensions in it,
        /// which would lead to wrong calculations.
        /// </summary>
        /// <param name="rect">Is the destination ROI on raw tile coordinates (destRoiRaw).</param>
        /// <param name="rectDestRoi">Is the destination ROI on container coorinates (destRoiRoundUp).</param>
        /// <param name="angle">The angle of the rotation operation in degrees.</param>
        /// <param name="offsetX">Is the x value of the upper left corner of destRoi in its container coordinates.</param>
        /// <param name="offsetY">Is the y value of the upper left corner of destRoi in its container coordinates.</param>
        /// <param name="dest">The destination image</param>
        /// <param name="subBlocks">The subBlocks (with RotatedRect), which should be rendered into the destRoi.</param>
        /// <param name="blackBackGround">Determines if the background shall be black instead of white. In Snapshot we set our user interface default to white (blackBackGround=false), in LSM we set our default to black (blackBackGround=true).</param>
        /// <param name="interpolation">Sets the interpolation mode for subpixel interpolation.</param>
        /// <param name="edgeSmoothing">Sets if we perform edge smoothing.</param>
        /// <returns></returns>
        public static Task CreateRenderTask(Rectangle rect, Rect rectDestRoi, double angle, double offsetX, double offsetY, Image2d dest, IList<Tuple<RotatedRect, ImageSubBlock>> subBlocks, bool blackBackGround, Interpolation interpolation, bool edgeSmoothing)
        {
            // StartNew already schedules the work, so the task is queued or running by the time it
            // is returned.
            return Task.Factory.StartNew(() => Render5(rect, rectDestRoi, angle, offsetX, offsetY, dest, subBlocks, blackBackGround, interpolation, edgeSmoothing));
        }

        /// <summary>
        /// </summary>
        /// <param name="rect">Is the destination ROI on raw tile coordinates (destRoiRaw).</param>
        /// <param name="rectDestRoi">Is the destination ROI on container coorinates (destRoiRoundUp).</param>
        /// <param name="angle">The angle of the rotation operation in degrees.</param>
        /// <param name="offsetX">Is the x value of the upper left corner of destRoi in its container coordinates.</param>
        /// <param name="offsetY">Is the y value of the upper left corner of destRoi in its container coordinates.</param>
        /// <param name="dest">The destination image</param>
        /// <param name="subBlocks">The subBlocks (with RotatedRect), which should be rendered into the destRoi.</param>
        /// <param name="blackBackGround">Determines if the background shall be black instead of white. In Snapshot we set our user interface default to white (blackBackGround=false), in LSM we set our default to black (blackBackGround=true).</param>
        /// <param name="interpolation">Sets the interpolation mode for subpixel interpolation.</param>
        /// <param name="edgeSmoothing">Sets if we perform edge smoothing.</param>
        public static void Render5(Rectangle rect, Rect rectDestRoi, double angle, double offsetX, double offsetY, Image2d dest, IList<Tuple<RotatedRect, ImageSubBlock>> subBlocks, bool blackBackGround, Interpolation interpolation, bool edgeSmoothing)
        {
            // First throws InvalidOperationException on an empty list, so at least one tile is
            // required. The rotation buffer takes this tile's pixel type.
            PixelType pixelType = subBlocks.First().Item2.PixelType; // All images have to have the same PixelType.
            Image2d unrotatedComposite = RenderTileComposite(subBlocks.Select(s => s.Item2), rectDestRoi.ToRectangleRoundUp(), blackBackGround, true /* sortByM */);

            // The rotated buffer has the same width and height as the composite, so content
            // rotated past its edges does not fit into it.
            Image2d rotatedTileBuffer = new Image2d(unrotatedComposite.Width, unrotatedComposite.Height, pixelType);
            RotateCenter.Execute(unrotatedComposite, rotatedTileBuffer, -angle, interpolation, edgeSmoothing);
            unrotatedComposite.Dispose();

            // Convert.ToInt32 rounds to the nearest integer with ties going to even, so an offset
            // of 2.5 becomes 2 and 3.5 becomes 4. A cast would truncate both toward zero instead.
            Copy2dOffseted copy2DOffseted = new Copy2dOffseted { OffsetX = System.Convert.ToInt32(offsetX), OffsetY = System.Convert.ToInt32(offsetY) };
            // Copy2dOffseted clips to the overlap, so a negative offset or a buffer larger than
            // dest copies only the part that lands inside dest.
            copy2DOffseted.Execute(rotatedTileBuffer, dest);
            rotatedTileBuffer.Dispose();
        }

        /// <summary>
        /// Composites an image out of subBlocks, whereas the initial image size is a given destRoi in raw tile coordinates..
        /// </summary>
        /// <param name="subBlocks">The sub blocks, which should be inserted into one destRoi.</param>
        /// <param name="destRoiInteger">The destination rectangle, which determines the output size.</param>
        /// <param name="blackBackGround">Determines if the background shall be black instead of white. In Snapshot we set our user interface default to white (blackBackGround=false), in LSM we set our default to black (blackBackGround=true).</param>
        /// <param name="sortByM">Determines whether moves the lower m-image tiles to the background before compositing in order to get a better perspective for large z-stacks.</param>
        /// <returns>A rendered version of the given sub blocks.</returns>
        private static Image2d RenderTileComposite(IEnumerable<ImageSubBlock> subBlocks, Rectangle destRoiInteger, bool blackBackGround, bool sortByM)
        {
            // The canvas pixel type comes from the first tile. A later tile of another type makes
            // Copy2dOffseted throw ArgumentException.
            PixelType pixelType = subBlocks.First().PixelType;
            Image2d destImage2d = new Image2d(destRoiInteger.Width, destRoiInteger.Height, pixelType, blackBackGround);
            if (!blackBackGround)
            {
                // For a white background every pixel is set to the largest value PixelHelper
                // reports for this type. The black case relies only on the constructor call above.
                destImage2d.Clear((float)PixelHelper.GetMaxValue(pixelType));
            }

            Copy2dOffseted copy2DOffseted = new Copy2dOffseted();
            IEnumerable<ImageSubBlock> subBlockSorted;
            if (sortByM)
            {
                // OrderBy is stable and deferred: tiles with equal StartM keep their input order,
                // and the sort runs when the foreach starts. Each later copy overwrites earlier
                // pixels, so tiles with higher M end up on top.
                subBlockSorted = subBlocks.OrderBy(s => s.Bounds.StartM);
            }
            else
            {
                subBlockSorted = subBlocks;
            }

            foreach (ImageSubBlock imageSubBlock in subBlockSorted)
            {
                // Offsets are tile positions relative to the ROI corner. For example, StartX 1200
                // with ROI Left 1000 gives OffsetX 200. A tile lying left of or above the ROI gets
                // a negative offset, which Copy2dOffseted clips.
                copy2DOffseted.OffsetX = imageSubBlock.Bounds.StartX - destRoiInteger.Left;
                copy2DOffseted.OffsetY = imageSubBlock.Bounds.StartY - destRoiInteger.Top;
                // The same Copy2dOffseted instance is reused for every tile, so its offsets must
                // be set before each call.
                RenderSubBlock(imageSubBlock, destImage2d, copy2DOffseted);
            }

            return destImage2d;
        }

        /// <summary>
        /// Copies a sub block on a destination image2d with the right offset values.
        /// Dependent on the given Imagesubblock the rendering will be done using image proxy or memcopies.
        /// </summary>
        /// <param name="imageSubBlock">The subblock, which should be rendered.</param>
        /// <param name="destImage2d">The destination image, where the sub block image should be copied to.</param>
        /// <param name="copy2dOffseted">The primitive for the actual rendering with the right copy primitive.</param>
        private static void RenderSubBlock(ImageSubBlock imageSubBlock, Image2d destImage2d, Copy2dOffseted copy2dOffseted)
        {
            // Proxy images are not disposed here. Only the copy created in the catch is owned, and
            // it is disposed below.
            Image2d sourceImage2d;
            bool useCopyVersion = false;
            try
            {
                // We could create a proxy for the FileChannel and the SharedMemory implementation of SubImageBlock. Let´s try it.
                sourceImage2d = Image2d.CreateProxy(imageSubBlock);
            }
            catch (ArgumentException /*argumentException*/)
            {
                // Something went wrong during proxy image creation. Let´s fallback to copy. We could probably check the real error, but it does not make sense.
                sourceImage2d = new Image2d(imageSubBlock.PixelBounds.SizeX, imageSubBlock.PixelBounds.SizeY, imageSubBlock.PixelType);
                // The buffer pointer is used only between BeginAccess and EndAccess. Access is
                // closed again before Copy2dOffseted.Execute opens its own.
                sourceImage2d.BeginAccess();

                // The whole tile is copied from its top-left corner into the new buffer, which has
                // exactly the tile's size and pixel type.
                imageSubBlock.CopyPixelsToBuffer(new SubsetBounds(0, 0, imageSubBlock.PixelBounds.SizeX, imageSubBlock.PixelBounds.SizeY), new Int32Rect(0, 0, imageSubBlock.PixelBounds.SizeX, imageSubBlock.PixelBounds.SizeY), sourceImage2d.GetDataBufferAtOffset(), sourceImage2d.GetBytesPerLine() * sourceImage2d.Height, sourceImage2d.GetBytesPerLine(), sourceImage2d.PixelType, Int32Rect.Empty, Int32Rect.Empty, null, BoundsOrigin.TopLeft);

                sourceImage2d.EndAccess();
                // Marks the image as owned, which selects the branch that disposes it.
                useCopyVersion = true;
            }

            if (!useCopyVersion)
            {
                copy2dOffseted.Execute(sourceImage2d, destImage2d);
            }
            else
            {
                // The finally block disposes the owned copy even when the copy throws, for example
                // on a pixel type mismatch.
                try
                {
                    copy2dOffseted.Execute(sourceImage2d, destImage2d);
                }
                finally
                {
                    // IMPORTANT! If we had to create the Image2d ourselves, we also have to dispose it!!!
                    sourceImage2d.Dispose();
                }
            }
        }
    }
}
