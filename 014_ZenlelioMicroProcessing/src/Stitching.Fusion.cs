/*
 * The fusion half of Stitching (absent; written from DoFusion, its only caller): the tiles of the
 * current plane are placed at their stitched positions (NewBounds) and merged into one block per
 * position of the remaining dimensions. Overlaps are blended linearly: each tile weighs a pixel by
 * its distance to the tile's nearest edge (feathering), so seams fade out. With ByReference
 * dimensions every block of the stitching image that differs from the plane only in those
 * dimensions takes the shift of the tile whose old centre is nearest, as ApplyShifts does.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CyriTix;

    public partial class Stitching
    {
        /// <summary>
        /// Each tile that has a subblock is placed at its own shift, the new start minus the old
        /// start: a tile moved from StartX 100 to StartX 103 gets DeltaX 3. Tiles whose Subblock is
        /// null are left out of the fusion.
        /// </summary>
        private void DoSingleDimensionalFusion(ImageAccessor stitchingAccessor, ImageDocument fusionImage, IList<TransformationTile> transformationTiles, float fusionPercentage)
        {
            var placed = transformationTiles.Where(tile => tile.Subblock != null)
                .Select(tile => new PlacedBlock(tile.Subblock, tile.NewBounds.StartX - tile.OldBounds.StartX, tile.NewBounds.StartY - tile.OldBounds.StartY));
            // The query is lazy, so ToList runs it once, before FuseBlocks groups and indexes the
            // blocks.
            FuseBlocks(placed.ToList(), fusionImage, fusionPercentage);
        }

        /// <summary>
        /// Every subblock of the stitching image is a candidate, not only the tiles. Scaled blocks,
        /// pyramid levels and blocks for which DiffersOnlyInReferencedDimensions returns false are
        /// skipped.
        /// </summary>
        private void DoMultiDimensionalFusion(ImageAccessor stitchingAccessor, SubsetBounds currentPlane, ImageDocument fusionImage, IList<TransformationTile> transformationTiles, float fusionPercentage)
        {
            var placed = new List<PlacedBlock>();
            foreach (ImageSubBlock subblock in stitchingAccessor.GetAllSubBlocks())
            {
                if (subblock.IsScaled || subblock.PyramidType != PyramidType.None || !DiffersOnlyInReferencedDimensions(subblock, currentPlane))
                {
                    continue;
                }

                TransformationTile nearest = FindNearestTile(subblock.Bounds, transformationTiles);
                // FindNearestTile gives null when transformationTiles is empty; the block is then
                // dropped instead of being fused unshifted.
                if (nearest != null)
                {
                    placed.Add(new PlacedBlock(subblock, nearest.NewBounds.StartX - nearest.OldBounds.StartX, nearest.NewBounds.StartY - nearest.OldBounds.StartY));
                }
            }

            FuseBlocks(placed, fusionImage, fusionPercentage);
        }

        /// <summary>
        /// Squared distances are compared, since their order is the same as that of the distances
        /// themselves. Because the test is a strict less-than, a tie keeps the earlier tile: for a
        /// block centred at (50, 50), old tile centres at (40, 50) and (60, 50) both give 100, so
        /// the first one wins.
        /// </summary>
        private static TransformationTile FindNearestTile(SubsetBounds bounds, IList<TransformationTile> transformationTiles)
        {
            double centreX = bounds.StartX + (bounds.SizeX / 2.0);
            double centreY = bounds.StartY + (bounds.SizeY / 2.0);
            TransformationTile nearest = null;
            double nearestDistance = double.MaxValue;
            foreach (TransformationTile tile in transformationTiles)
            {
                double dx = tile.OldBounds.StartX + (tile.OldBounds.SizeX / 2.0) - centreX;
                double dy = tile.OldBounds.StartY + (tile.OldBounds.SizeY / 2.0) - centreY;
                double distance = (dx * dx) + (dy * dy);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = tile;
                }
            }

            return nearest;
        }

        /// <summary>
        /// Cancellation is checked before each group. Each group adds fusionPercentage * 100 /
        /// groups.Count to the base progress, so all groups together add fusionPercentage * 100:
        /// with 0.2 and 4 groups, that is 5 per group and 20 in all. With no placed blocks, nothing
        /// is added and only the bounds are recalculated.
        /// </summary>
        private void FuseBlocks(IList<PlacedBlock> placed, ImageDocument fusionImage, float fusionPercentage)
        {
            // One fused block per position of the dimensions other than X, Y and M.
            var groups = placed.GroupBy(block => GetGroupKey(block.Subblock.Bounds)).ToList();
            foreach (var group in groups)
            {
                CheckCancel();
                ImageSubBlock fused = FuseGroup(group.ToList());
                if (fused != null)
                {
                    fusionImage.SubBlocks.Add(fused);
                }

                composer.BaseProgress += fusionPercentage * 100.0 / groups.Count;
            }

            fusionImage.RecalculateBounds();
        }

        /// <summary>
        /// Blocks with the same start in every listed dimension get the same key, for example "D=2"
        /// for a dimension D that starts at 2, joined by ";".
        /// </summary>
        private static string GetGroupKey(SubsetBounds bounds)
        {
            return string.Join(";", bounds.GetContainedDimensions(false).Select(dimension => dimension + "=" + bounds.GetStart(dimension)));
        }

        /// <summary>
        /// Merges blocks of one pixel type into a block covering the union of their shifted
        /// rectangles; pixels no block covers stay 0.
        /// </summary>
        internal static ImageSubBlock FuseGroup(IList<PlacedBlock> blocks)
        {
            if (blocks.Count == 0)
            {
                // FuseBlocks adds no block for a null result.
                return null;
            }

            // The first block's pixel type stands for the whole group. One component is
            // accumulated as Gray32Float and three as Bgr96Float; any other count throws.
            PixelType pixelType = blocks[0].Subblock.PixelType;
            int components = pixelType.GetComponentCount();
            PixelType floatType;
            if (components == 1)
            {
                floatType = PixelType.Gray32Float;
            }
            else if (components == 3)
            {
                floatType = PixelType.Bgr96Float;
            }
            else
            {
                throw new NotSupportedException("Fusion of pixel type " + pixelType + " is not supported.");
            }

            // The union of the shifted rectangles: a block at StartX 0 with SizeX 100 and DeltaX
            // 0, and another at StartX 90 with SizeX 100 and DeltaX 5, give left 0, right 195 and
            // width 195.
            int left = blocks.Min(b => b.Subblock.Bounds.StartX + b.DeltaX);
            int top = blocks.Min(b => b.Subblock.Bounds.StartY + b.DeltaY);
            int right = blocks.Max(b => b.Subblock.Bounds.StartX + b.DeltaX + b.Subblock.Bounds.SizeX);
            int bottom = blocks.Max(b => b.Subblock.Bounds.StartY + b.DeltaY + b.Subblock.Bounds.SizeY);
            int width = right - left;
            int height = bottom - top;

            // sum holds the components of each pixel next to each other; weights holds one value
            // per pixel.
            var sum = new float[width * height * components];
            var weights = new float[width * height];
            foreach (PlacedBlock block in blocks)
            {
                SubsetBounds bounds = block.Subblock.Bounds;
                int tileWidth = bounds.SizeX;
                int tileHeight = bounds.SizeY;
                var pixels = new float[tileWidth * tileHeight * components];
                using (ImageAccessor accessor = block.Subblock.CreateAccessor(bounds))
                {
                    accessor.CopyPixelsToArray(pixels, floatType);
                }

                int offsetX = bounds.StartX + block.DeltaX - left;
                int offsetY = bounds.StartY + block.DeltaY - top;
                for (int y = 0; y < tileHeight; y++)
                {
                    // The weight is the distance to the nearest edge, with the edge pixel counting
                    // as 1. For tileWidth 5, the weights across x are 1, 2, 3, 2, 1, and the
                    // smaller of the x and y values gives a pyramid. It is never 0, so every
                    // covered pixel ends with a positive weight.
                    int edgeY = Math.Min(y + 1, tileHeight - y);
                    for (int x = 0; x < tileWidth; x++)
                    {
                        float weight = Math.Min(edgeY, Math.Min(x + 1, tileWidth - x));
                        // Row-major index into the union; every shifted tile lies inside the union
                        // by construction, so the index stays in range.
                        int target = ((offsetY + y) * width) + offsetX + x;
                        int source = (y * tileWidth) + x;
                        weights[target] += weight;
                        for (int c = 0; c < components; c++)
                        {
                            sum[(target * components) + c] += weight * pixels[(source * components) + c];
                        }
                    }
                }
            }

            // This turns the sums into a weighted mean. Two tiles with weights 1 and 3 and values
            // 10 and 20 give (10 + 60) / 4 = 17.5. Uncovered pixels, with weight 0, keep the sum
            // 0.
            for (int i = 0; i < weights.Length; i++)
            {
                if (weights[i] > 0)
                {
                    for (int c = 0; c < components; c++)
                    {
                        sum[(i * components) + c] /= weights[i];
                    }
                }
            }

            // Cloning the first block keeps the start in the grouped dimensions, which every block
            // of the group shares. Only X and Y are replaced, and a valid M collapses to the
            // single index 0.
            SubsetBounds fusedBounds = blocks[0].Subblock.Bounds.Clone();
            fusedBounds.StartX = left;
            fusedBounds.StartY = top;
            fusedBounds.SizeX = width;
            fusedBounds.SizeY = height;
            if (fusedBounds.ValidM)
            {
                fusedBounds.StartM = 0;
                fusedBounds.SizeM = 1;
            }

            // The float values are handed over as floatType and land in a block of the source
            // pixel type.
            var fused = new ImageSubBlock(pixelType, fusedBounds);
            using (ImageAccessor accessor = fused.CreateAccessor(fusedBounds))
            {
                accessor.CopyPixelsFromArray(sum, floatType);
            }

            return fused;
        }

        /// <summary>
        /// A block of the stitching image with the shift its tile was given.
        /// </summary>
        internal sealed class PlacedBlock
        {
            /// <summary>
            /// The properties are set only here, so a PlacedBlock does not change. DeltaX and
            /// DeltaY are pixel offsets added to the block's StartX and StartY.
            /// </summary>
            public PlacedBlock(ImageSubBlock subblock, int deltaX, int deltaY)
            {
                Subblock = subblock;
                DeltaX = deltaX;
                DeltaY = deltaY;
            }

            public ImageSubBlock Subblock { get; private set; }

            public int DeltaX { get; private set; }

            public int DeltaY { get; private set; }
        }
    }
}
