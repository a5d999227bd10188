using System;
using System.Collections.Generic;
using System.Linq;

namespace CyriTix
{
    /// <summary>
    /// The forms Rotate calls: the share of the document's area that sub blocks hold, and the layout
    /// of a source placed through an affine transform.
    /// </summary>
    public partial class ImageDocument
    {
        /// <summary>
        /// Gets the share (0 .. 1) of the document's X/Y area that sub blocks cover (overlaps
        /// counted once).
        /// </summary>
        /// <param name="fullResolutionOnly">Only full resolution sub blocks count (no pyramid levels).</param>
        public double DataCoverage(bool fullResolutionOnly)
        {
            SubsetBounds bounds = this.Bounds;
            double area = (double)bounds.SizeX * bounds.SizeY;
            if (area <= 0)
            {
                return 0;
            }

            // Distinct rectangles in the plane, then the area of their union over the grid of
            // their edges.
            var rects = new HashSet<Tuple<int, int, int, int>>();
            foreach (ImageSubBlock block in this.SubBlocks)
            {
                SubsetBounds b = block.Bounds;
                bool fullResolution = !block.IsScaled;
                if (fullResolutionOnly && !fullResolution)
                {
                    continue;
                }

                int x0 = Math.Max(b.StartX, bounds.StartX), x1 = Math.Min(b.StartX + b.SizeX, bounds.StartX + bounds.SizeX);
                int y0 = Math.Max(b.StartY, bounds.StartY), y1 = Math.Min(b.StartY + b.SizeY, bounds.StartY + bounds.SizeY);
                if (x1 > x0 && y1 > y0)
                {
                    rects.Add(Tuple.Create(x0, y0, x1, y1));
                }
            }

            int[] xs = rects.SelectMany(r => new[] { r.Item1, r.Item3 }).Distinct().OrderBy(v => v).ToArray();
            int[] ys = rects.SelectMany(r => new[] { r.Item2, r.Item4 }).Distinct().OrderBy(v => v).ToArray();
            double covered = 0;
            for (int i = 0; i + 1 < xs.Length; i++)
            {
                for (int j = 0; j + 1 < ys.Length; j++)
                {
                    if (rects.Any(r => r.Item1 <= xs[i] && r.Item3 >= xs[i + 1] && r.Item2 <= ys[j] && r.Item4 >= ys[j + 1]))
                    {
                        covered += (double)(xs[i + 1] - xs[i]) * (ys[j + 1] - ys[j]);
                    }
                }
            }

            return covered / area;
        }

        /// <summary>
        /// Replaces the sub blocks with empty ones of the given pixel type, one for each full
        /// resolution sub block of the source, placed where the transform puts it and cut to the
        /// given bounds. The transform maps output to input pixel positions (relative to the start
        /// of the source's bounds): its linear part in the first columns, the translation in the
        /// last; with four rows it also acts on the given third dimension. Takes a clone of the
        /// source's metadata.
        /// </summary>
        public void InitializeFrom(ImageDocument source, PixelType pixelType, SubsetBounds bounds, Zenlelio.Micro.Processing.Numerics.Matrix transformMatrix, ImageDimension dimension)
        {
            if (transformMatrix == null)
            {
                this.InitializeFrom(source, pixelType, bounds, false);
                return;
            }

            bool third = transformMatrix.Height >= 4 && dimension != ImageDimension.None && dimension != ImageDimension.X && dimension != ImageDimension.Y;
            int d = third ? 3 : 2;
            var linear = new Zenlelio.Micro.Processing.Numerics.Matrix(d, d);
            for (int r = 0; r < d; r++)
            {
                for (int c = 0; c < d; c++)
                {
                    linear[r, c] = transformMatrix[r, c];
                }
            }

            linear.Inverse();
            int t = transformMatrix.Width - 1;
            SubsetBounds origin = source.Bounds;
            ImageDimension[] axes = third ? new[] { ImageDimension.X, ImageDimension.Y, dimension } : new[] { ImageDimension.X, ImageDimension.Y };

            this.DisposeSubBlocks();
            foreach (ImageSubBlock sourceBlock in source.SubBlocks)
            {
                if (sourceBlock.IsScaled)
                {
                    continue;
                }

                SubsetBounds blockBounds = sourceBlock.Bounds.Clone();
                var min = Enumerable.Repeat(double.MaxValue, d).ToArray();
                var max = Enumerable.Repeat(double.MinValue, d).ToArray();
                for (int corner = 0; corner < (1 << d); corner++)
                {
                    // Corner pixel centres of the block, relative to the source start, minus the
                    // translation, through the inverse linear part.
                    var p = new double[d];
                    for (int a = 0; a < d; a++)
                    {
                        int start = blockBounds.GetStart(axes[a]) - origin.GetStart(axes[a]);
                        int size = Math.Max(1, blockBounds.GetSize(axes[a]));
                        p[a] = ((corner >> a) & 1) == 0 ? start : start + size - 1;
                        p[a] -= transformMatrix[a, t];
                    }

                    for (int a = 0; a < d; a++)
                    {
                        double q = 0;
                        for (int c = 0; c < d; c++)
                        {
                            q += linear[a, c] * p[c];
                        }

                        min[a] = Math.Min(min[a], q);
                        max[a] = Math.Max(max[a], q);
                    }
                }

                for (int a = 0; a < d; a++)
                {
                    int start = (int)Math.Floor(min[a] + 0.5);
                    blockBounds.SetStart(axes[a], origin.GetStart(axes[a]) + start);
                    blockBounds.SetSize(axes[a], (int)Math.Floor(max[a] + 0.5) - start + 1);
                }

                if (bounds != null)
                {
                    if (!blockBounds.IntersectsWith(bounds))
                    {
                        continue;
                    }

                    blockBounds.Intersect(bounds);
                }

                var block = new ImageSubBlock();
                block.Initialize(pixelType, blockBounds, blockBounds.Clone());
                this.subBlocks.Add(block);
            }

            this.SetMetadata(source.Metadata.Clone());
            this.RecalculateBounds();
        }
    }
}
