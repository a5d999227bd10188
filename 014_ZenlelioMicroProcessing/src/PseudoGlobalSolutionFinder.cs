/*
 * Finds tile offsets as a least-squares fit over the overlaps at or above the confidence
 * threshold. Each such overlap states that its first tile's offset minus its second tile's offset
 * equals the measured shift, one equation per axis, and the system is solved through SVD. Each
 * tile's new bounds are its current bounds moved by its truncated offset; they are stored on the
 * tile and returned keyed by the old bounds.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing
{
    internal class PseudoGlobalSolutionFinder : ConsistentSolutionFinder
    {
        /// <summary>
        /// Rows 2k and 2k+1 belong to the k-th overlap in set order, and columns 2t and 2t+1 to
        /// tile t's x and y. An overlap between tiles 0 and 1 with shift (5, -3) gives x0 - x1 = 5
        /// and y0 - y1 = -3. Rows and ds are filled in the same pass, so set order does not matter.
        /// </summary>
        private void BuildLinearEquations(out Matrix matrix, out Vector ds, HashSet<Overlap> overlapCollection)
        {
            ds = new Vector(overlapCollection.Count * 2);
            ds.Set(0);
            matrix = new Matrix(overlapCollection.Count * 2, TransformationTileOverlapManager.Tiles.Count * 2);
            matrix.SetValues(0);
            int tile1;
            int tile2;
            int overlap = 0;
            foreach (Overlap ovp in overlapCollection)
            {
                tile1 = ovp.IndexTile1;
                tile2 = ovp.IndexTile2;
                ds[2 * overlap] = ovp.Matrix[0, 3];
                ds[2 * overlap + 1] = ovp.Matrix[1, 3];
                matrix[2 * overlap, 2 * tile1] = 1;
                matrix[2 * overlap + 1, 2 * tile1 + 1] = 1;
                matrix[2 * overlap, 2 * tile2] = -1;
                matrix[2 * overlap + 1, 2 * tile2 + 1] = -1;
                overlap++;
            }
        }

        public override Dictionary<SubsetBounds, SubsetBounds> GetSolution()
        {
            Dictionary<SubsetBounds, SubsetBounds> sol = new Dictionary<SubsetBounds, SubsetBounds>();
            var overlapCollection = from item in TransformationTileOverlapManager.Overlaps
                                    where item.Confidence >= (ConfidenceThreshold / 100)
                                    select item;
            HashSet<Overlap> newOverlaps = new HashSet<Overlap>(overlapCollection);
            // With no overlap at or above the threshold, tiles are left untouched and the result
            // is empty.
            if (newOverlaps.Count > 0)
            {
                Vector x0 = new Vector(TransformationTileOverlapManager.Tiles.Count * 2);
                x0.Set(0);
                Vector b = null;
                Matrix A = null;
                BuildLinearEquations(out A, out b, newOverlaps);
                Matrix U = null;
                Matrix V = null;
                Vector w = null;
                // Each row fixes only a difference of offsets, so adding the same amount to every
                // tile fits equally well and A never has full column rank. Which of those
                // solutions comes back is decided by SVD.SolveSVD.
                SVD.EvaluateSVD(A, out U, out w, out V);
                x0 = SVD.SolveSVD(U, w, V, b);
                for (int i = 0; i < TransformationTileOverlapManager.Tiles.Count; ++i)
                {
                    TransformationTileOverlapManager.Tiles[i].OldBounds = TransformationTileOverlapManager.Tiles[i].Subblock.Bounds.Clone();
                    TransformationTileOverlapManager.Tiles[i].NewBounds = TransformationTileOverlapManager.Tiles[i].Subblock.Bounds.Clone();
                    // The cast truncates toward zero, so 2.7 moves by 2 and -2.7 by -2.
                    TransformationTileOverlapManager.Tiles[i].NewBounds.StartX += (int)x0[2 * i];
                    TransformationTileOverlapManager.Tiles[i].NewBounds.StartY += (int)x0[2 * i + 1];
                    sol.Add(TransformationTileOverlapManager.Tiles[i].OldBounds.Clone(), TransformationTileOverlapManager.Tiles[i].NewBounds.Clone());
                }
            }
            return sol;
        }
    }
}
