/*
 * Pads a 3D stack in Z with slices of constant value and later cuts it back to its original
 * bounds. GetVolumeExpansionMargins works out how many planes to add below and above from the
 * adapted PSF bounds, or from the PSF itself for vector PSFs. CreateVolumeExpansion adds filled
 * sub-blocks at those Z positions, one per M index. RemoveVolumeExpansion takes the padded result
 * and the unpadded image and keeps only the blocks inside the unpadded image's bounds, so both
 * calls must use the same stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    public static partial class IterativeHelpers
    {



        /// <summary>
        /// Sort key for sub-blocks, their starting Z, used to put the padded collection in depth
        /// order.
        /// </summary>
        static int ix(ImageSubBlock x)
        { return x.Bounds.StartZ; }

        public static Image3dBorder GetVolumeExpansionMargins(ImageAccessor image, IImage psf, bool useVarianceDetection)
        {
            int extra;
            int vbottom = 0, vtop = 0;
            // sampling factor of emitter shouldn't be taken into account since out of scope of psf anyway...
            PsfDimension dim = PSFAdaptationHelper.DetectDimension(image);
            // Only the second of the adapted bounds is used. extra is how many planes it is deeper
            // than the image, and is never negative: a depth of 40 against 32 planes gives 8.
            SubsetBounds[] wanted = PSFAdaptationHelper.GetAdaptedBounds(psf, image, PsfTypes.Detection | PsfTypes.Illumination, dim, true, false);
            SubsetBounds psfWideBounds = wanted[1];
            extra = Math.Max(0, psfWideBounds.SizeZ - image.Bounds.SizeZ);

            // Fallback for vector PSFs whose adapted bounds are not deeper than the image. It uses
            // the PSF's own Z size, or its Y size when the PSF is not a Z stack, and subtracts the
            // image depth only when that size is larger. A size of 50 against 32 planes gives 18,
            // while a size of 20 stays 20.
            if (extra == 0 && dim == PsfDimension.VectorPSF)
            {
                // use psf for volume expansion
                extra = psf.Bounds.IsZStack ? psf.Bounds.SizeZ : psf.Bounds.SizeY;
                if (extra > image.Bounds.SizeZ)
                    extra -= image.Bounds.SizeZ;
            }
            if (useVarianceDetection)
            {
                double m = double.MaxValue, M = 0;
                List<double> vars = new List<double>();
                // Each 2D plane is scored by the largest variance among its histograms, and the
                // lowest and highest scores are tracked.
                var imagearrays = image.Split2d();
                foreach (var item in imagearrays)
                {
                    double v = 0;
                    var hists = item.GetHistogram(StatisticsEvaluationMode.AllOneChannel);
                    foreach (var hist in hists)
                        v = Math.Max(v, hist.Variance);
                    vars.Add(v);
                    m = Math.Min(m, v);
                    M = Math.Max(M, v);
                }
                int i;
                for (i = 0; i < imagearrays.Count; i++)
                    vars[i] -= m;
                double range = M - m;
                // The threshold rises with i: half the range at i=0, about 0.82 at i=1 and about
                // 0.93 at i=2. The scan stops at the first plane from the bottom whose shifted
                // variance is at or below it, and never goes past extra or the image depth.
                for (i = 0; i < Math.Min(extra, image.Bounds.SizeZ); i++)
                {
                    double thres = 1.0 - 0.5 / Math.Exp(i);
                    if (vars[i] <= thres * range)
                    {// first from bottom, extend at least
                        break;
                    }
                }
                vbottom = Math.Min(extra, i);
                for (i = 0; i < Math.Min(extra, image.Bounds.SizeZ); i++)
                {
                    double thres = 1.0 - 0.5 / Math.Exp(i);
                    if (vars[image.Bounds.SizeZ - 1 - i] <= thres * range)
                    {// first from top, extend at least
                        break;
                    }
                }
                vtop = Math.Min(extra, i);
            }
            // Without variance detection, a positive extra is split between bottom and top, with the
            // odd plane going on top: 7 gives 3 below and 4 above.
            if (!useVarianceDetection && extra > 0)
            {
                vbottom = extra >> 1;
                vtop = extra - vbottom;
            }
            return new Image3dBorder(0, 0, vbottom, 0, 0, vtop);
        }

        /// <summary>
        /// Gives every M index the same fill value by building an array of SizeM copies.
        /// </summary>
        public static ImageAccessor CreateVolumeExpansion(ImageAccessor image, Image3dBorder margin, double fillValue)
        {
            double[] fillers = new double[image.Bounds.SizeM];
            for (int i = 0; i < fillers.Length; i++)
                fillers[i] = fillValue;
            return CreateVolumeExpansion(image, margin, fillers);
        }

        public static ImageAccessor CreateVolumeExpansion(ImageAccessor image, Image3dBorder margin, double[] fillValueArray)
        {
            var subs = image.GetSubBlocks(image.Bounds);
            SubsetBounds newb = image.Bounds.Clone();
            SubsetBounds xbb = image.Bounds.Clone();
            // One-plane template with the image's full X/Y extent, moved along Z for each added
            // plane.
            xbb.SizeZ = 1;

            // Front planes go at Z -1, -2 and so on, which takes the stack as starting at Z 0. A
            // front margin of 2 adds planes at -1 and -2.
            for (int i = 1; i <= margin.front; i++)
            {
                xbb.StartZ = -i;
                SubsetBounds bb = xbb.Clone();
                bb.SizeM = 1;
                for (int em = 0; em < xbb.SizeM; em++)
                {
                    // With several M indices, each filler block copies the X/Y extent of the first
                    // existing sub-block with that M, so every channel is padded at its own size.
                    if (xbb.SizeM > 1)
                    {
                        bb.StartM = em;
                        var st = subs.GetSubset(new SubsetBounds() { StartM = em, SizeM = 1 });
                        var xx = st[0].Bounds;
                        bb.StartX = xx.StartX;
                        bb.StartY = xx.StartY;
                        bb.SizeX = xx.SizeX;
                        bb.SizeY = xx.SizeY;
                    }
                    else
                        bb = xbb;
                    var subF = new ImageSubBlock();
                    subF.Initialize(image.PixelType, bb);
                    // Fill values are narrowed to float, and fillValueArray needs at least SizeM
                    // entries.
                    subF.Fill((float)fillValueArray[em]);
                    subs.Add(subF);
                }
                // The result bounds are widened to include the plane just added.
                newb.Union(xbb);
            }
            for (int i = 0; i < margin.back; i++)
            {
                // Back planes go at SizeZ, SizeZ+1 and so on: with 10 planes and a back margin of
                // 3 they are 10, 11 and 12.
                xbb.StartZ = image.Bounds.SizeZ + i;
                SubsetBounds bb = xbb.Clone();
                bb.SizeM = 1;
                for (int em = 0; em < xbb.SizeM; em++)
                {
                    if (xbb.SizeM > 1)
                    {
                        bb.StartM = em;
                        var st = subs.GetSubset(new SubsetBounds() { StartM = em, SizeM = 1 });
                        var xx = st[0].Bounds;
                        bb.StartX = xx.StartX;
                        bb.StartY = xx.StartY;
                        bb.SizeX = xx.SizeX;
                        bb.SizeY = xx.SizeY;
                    }
                    else
                        bb = xbb;
                    var subF = new ImageSubBlock();
                    subF.Initialize(image.PixelType, bb);
                    subF.Fill((float)fillValueArray[em]);
                    subs.Add(subF);
                }
                newb.Union(xbb);
            }
            ImageSubBlockCollection subsBlocks = new ImageSubBlockCollection();
            // Sorting by start Z lists the front padding, the original planes and the back padding
            // in depth order.
            subsBlocks.Add(subs.OrderBy(ix));
            return new ImageAccessor(subsBlocks, newb);
        }

        /// <summary>
        /// Undoes padding by keeping only the sub-blocks of the padded image inside reference's
        /// bounds and giving the result those bounds, so reference should be the unpadded image.
        /// </summary>
        public static ImageAccessor RemoveVolumeExpansion(ImageAccessor image, ImageAccessor reference)
        {
            var subs = image.GetSubBlocks(null);
            var xreference = subs.GetSubset(reference.Bounds);
            return new ImageAccessor(xreference, reference.Bounds);
        }
    }
}
