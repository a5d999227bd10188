/*
 * FuseDimensions (absent; a projection with the standard definitions of ProjectionMethod): the
 * dimensions (other than X, Y and M) in which the document holds more than one plane while the
 * reference bounds hold at most one are projected to a single plane with the given method
 * (maximum, minimum or average per pixel and channel). The result keeps the document's other
 * dimensions and its metadata. When no dimension needs fusing, the document itself is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
    public static class ImageDocumentFuseDimensionsExtensions
    {
        public static ImageDocument FuseDimensions(this ImageDocument document, SubsetBounds reference, ProjectionMethod method)
        {
            SubsetBounds bounds = document.Bounds;
            var fused = new List<ImageDimension>();
            foreach (ImageDimension dimension in bounds.GetContainedDimensions(false, false))
            {
                // A dimension counts as held only if the reference is non-null, valid in that
                // dimension and larger than 1 there. With a null reference, every dimension with
                // more than one plane is fused.
                bool referenceHolds = reference != null && reference.GetValid(dimension) && reference.GetSize(dimension) > 1;
                if (bounds.GetSize(dimension) > 1 && !referenceHolds)
                {
                    fused.Add(dimension);
                }
            }

            if (fused.Count == 0)
            {
                // The caller receives the same instance, not a copy.
                return document;
            }

            // The bounds are cloned so the document's own bounds stay unchanged. Each fused
            // dimension keeps its start and shrinks to size 1.
            SubsetBounds outputBounds = bounds.Clone();
            foreach (ImageDimension dimension in fused)
            {
                outputBounds.SetSize(dimension, 1);
            }

            var output = new ImageDocument();
            output.Initialize(document.PixelType, outputBounds);
            output.SetMetadata(document.Metadata.Clone());

            // Work is done in float whatever the document's type, and the conversion back happens
            // in CopyPixelsFromArray.
            PixelType workType = document.PixelType.GetIsColor() ? PixelType.Bgr96Float : PixelType.Gray32Float;
            int channels = workType == PixelType.Bgr96Float ? 3 : 1;
            ImageAccessor source = document.CreateAccessor();
            foreach (ImageAccessor outputPlane in output.CreateAccessor().Split2d())
            {
                // Each output plane's bounds are widened along the fused dimensions to the
                // document's full range. For example, if Z has size 5 and is fused while T is
                // kept, the output plane at one T reads the 5 Z planes at that T.
                SubsetBounds sourceBounds = outputPlane.Bounds.Clone();
                foreach (ImageDimension dimension in fused)
                {
                    sourceBounds.SetStart(dimension, bounds.GetStart(dimension));
                    sourceBounds.SetSize(dimension, bounds.GetSize(dimension));
                }

                // The array length is pixels times channels, and the same layout is used for each
                // source plane.
                int length = outputPlane.Bounds.SizeX * outputPlane.Bounds.SizeY * channels;
                var result = new float[length];
                // One buffer is reused for every source plane.
                var plane = new float[length];
                int count = 0;
                foreach (ImageAccessor sourcePlane in source.CreateAccessor(sourceBounds).Split2d())
                {
                    sourcePlane.CopyPixelsToArray(plane, workType);
                    for (int i = 0; i < length; i++)
                    {
                        // The first plane seeds the result, so the maximum and minimum start from
                        // real values rather than from 0.
                        if (count == 0)
                        {
                            result[i] = plane[i];
                        }
                        else if (method == ProjectionMethod.Maximum)
                        {
                            result[i] = Math.Max(result[i], plane[i]);
                        }
                        else if (method == ProjectionMethod.Minimum)
                        {
                            result[i] = Math.Min(result[i], plane[i]);
                        }
                        else
                        {
                            // Any method other than Maximum or Minimum takes this summing path and
                            // is averaged below.
                            result[i] += plane[i];
                        }
                    }

                    count++;
                }

                // The sum is divided by the number of planes, for example 4 planes summing to 40
                // give 10. With a single plane the value is already the mean, so the division is
                // skipped.
                if (method != ProjectionMethod.Maximum && method != ProjectionMethod.Minimum && count > 1)
                {
                    for (int i = 0; i < length; i++)
                    {
                        result[i] /= count;
                    }
                }

                outputPlane.CopyPixelsFromArray(result, workType);
            }

            return output;
        }
    }
}
