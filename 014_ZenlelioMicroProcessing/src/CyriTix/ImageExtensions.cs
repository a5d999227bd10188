/*
 * Extension helpers for image documents. They join a document with further documents along one
 * dimension by running the Concatenate function inline, and they test whether a DFT subset's size
 * fits a transfer function's size. They also find the box that holds the pixels above a threshold.
 * For a 3D image the box is built slice by slice: each z-slice's inscribing rectangle is computed,
 * every non-empty slice widens the z range from front to back, and its rectangle is unioned into
 * one XY rectangle. The parallel overload splits the slices into contiguous strata across threads
 * and guards the shared front, back and rect with a lock.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Zenlelio.Micro.Document;
using CyriTix.Primitives;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro;

namespace CyriTix
{
    public static partial class ImageExtensions
    {
        /// <summary>
        /// Concatenates to a reference image and keeps the input data.
        /// </summary>
        /// <param name="thisDocument">This Document.</param>
        /// <param name="dimension">The dimension.</param>
        /// <param name="others">The others.</param>
        /// <returns></returns>
        public static ImageDocument ConcatenateSubblocks(this ImageDocument thisDocument, ImageDimension dimension, params ImageDocument[] others)
        {
            // The job manager does not see this function, input data is kept, and the inputs are
            // not forced to uniformity; thisDocument is the first input and the others follow in
            // the order given.
            var function = new Zenlelio.Micro.Processing.Concatenate
            {
                IsJobmanagerVisible = false,
                ConcatenateDimension = dimension,
                KeepInputData = true,
                ForceToUniformity = false,
                Input1 = thisDocument
            };

            foreach(var document in others)
            {
                function.InputCollection.Add(document);
            }


            // A new Output document is allocated on every call and is the one returned to the
            // caller.
            function.Output = new ImageDocument();

            // Executing inline here!
            function.Execute();
            // Failures are detected through LastError. When it is set, the function is passed to
            // ProcessingExceptionHelper under the operation name; otherwise the output is
            // returned.
            if(function.LastError != null)
            {
                ProcessingExceptionHelper.ThrowIfFaulted("ConcatenateSubblocks", function);
            }

            return (ImageDocument)function.Output;
        }

        /// <summary>
        /// For a polar PSF type, the DFT's X size is converted to a spatial width, optionally with
        /// complex expansion. The polar width is then taken from the larger of that width and
        /// SizeY, and it must equal the transfer function's SizeX, while the DFT's SizeZ must equal
        /// the transfer function's SizeY, so the axes shift by one. For other types, all three
        /// sizes must match exactly.
        /// </summary>
        public static bool Matches(this SubsetBounds dftBounds, PsfTypes psfType, SubsetBounds transferFunctionBounds, bool usesComplexExpansion = false)
        {
            if (PSFTypeHelper.IsPolar(psfType))
            {
                var dftSpatialWidth = PSFTypeHelper.GetSpatialWidth(psfType, dftBounds.SizeX, usesComplexExpansion);
                var polarWidth = PSFTypeHelper.GetPolarWidth(psfType, System.Math.Max(dftSpatialWidth, dftBounds.SizeY));
                if (polarWidth != transferFunctionBounds.SizeX || dftBounds.SizeZ != transferFunctionBounds.SizeY)
                    return false;
            }
            else if (dftBounds.SizeX != transferFunctionBounds.SizeX
                || dftBounds.SizeY != transferFunctionBounds.SizeY
                || dftBounds.SizeZ != transferFunctionBounds.SizeZ)
                return false;

            return true;
        }

        /// <summary>
        /// Returns the 3d bounding box within which the quantity of pixels greater than a threshold is maximized.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="threshold">The threshold.</param>
        public static Int32Box InscribingBox(this Image3d image, float threshold)
        {
            var depth = image.Depth;

            // front starts at depth and back at 0 as sentinels, so the first non-empty slice sets
            // both. If no slice is non-empty, they stay at these values.
            var front = depth;
            var back = 0;
            var rect = Int32Rect.Empty;

            // The image data stays locked for the whole slice scan.
            using (var r = new ImageDataLock(image))
            {
                for (var k = 0; k < depth; k++)
                {
                    var rectK = image[k].InscribingRectangle(threshold);
                    if (rectK.IsEmpty)
                        continue;

                    if (k < front)
                        front = k;

                    if (k > back)
                        back = k;

                    // The XY extent becomes the union of every non-empty slice's rectangle, so it
                    // covers all such slices and not just one of them.
                    rect = rectK.Union(rect);
                }
            }

            // This test catches the case where no slice was non-empty, and a depth of 0.
            if ((front == depth && back == 0)
                || (back >= depth))
                return Int32Box.Empty;

            // Example: if slices 2 to 5 of 8 are non-empty, front is 2 and back is 5, giving a box
            // starting at z 2 with depth 4.
            return new Int32Box(rect.X, rect.Y, front, rect.Width, rect.Height, back - front + 1);
        }

        /// <summary>
        /// Returns the 3d bounding box within which the quantity of pixels greater than a threshold is maximized.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="threshold">The threshold.</param>
        /// <param name="threadCount"></param>
        /// <param name="site"></param>
        public static Int32Box InscribingBox(this Image3d image, float threshold, int threadCount, FunctionExecuteSite site = null)
        {
            var lockObj = new object();

            var depth = image.Depth;

            var front = depth;
            var back = 0;
            var rect = Int32Rect.Empty;

            using(var r = new ImageDataLock(image))
            {
                // The thread count is capped at the processor count.
                var numThreads = System.Math.Min(threadCount, Environment.ProcessorCount);

                // Integer division gives each thread an equal stratum, and the last thread also
                // takes the remainder. Example: depth 10 with 4 threads gives a stratum size of 2,
                // so the ranges are 0-2, 2-4, 4-6 and 6-10.
                var stratumSize = depth / numThreads;

                Parallel.For(0, numThreads, (i, loopState) =>
                {
                    var start = i * stratumSize;
                    var end = ((i == (numThreads - 1)) ? depth : start + stratumSize);
                    for (var k = start; k < end; k++)
                    {
                        // Cancellation is checked before every slice. Break ends the loop without
                        // an exception, so a cancelled run still returns a box built from the
                        // slices processed so far.
                        if(site != null && site.CancellationPending)
                        {
                            loopState.Break();
                            return;
                        }

                        // The rectangle is computed outside the lock so slices are processed in
                        // parallel. Min, max and union give the same result in any order.
                        var rectK = image[k].InscribingRectangle(threshold);
                        if(rectK.IsEmpty)
                            continue;

                        lock(lockObj)
                        {
                            if(k < front)
                                front = k;

                            if(k > back)
                                back = k;

                            rect = rectK.Union(rect);
                        }
                    }
                });
            }

            if((front == depth && back == 0)
                || (back >= depth))
                return Int32Box.Empty;

            return new Int32Box(rect.X, rect.Y, front, rect.Width, rect.Height, back - front + 1);
        }

        /// <summary>
        /// Returns the 2d bounding box within which the quantity of pixels greater than a threshold is maximized.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="threshold">The threshold.</param>
        public static Int32Box InscribingBox(this Image2d image, float threshold)
        {
            // A 2D image maps to a single slice at z 0 with depth 1. An empty rectangle is copied
            // through as it is, not turned into Int32Box.Empty.
            var rect = image.InscribingRectangle(threshold);
            return new Int32Box(rect.X, rect.Y, 0, rect.Width, rect.Height, 1);
        }
    }
}
