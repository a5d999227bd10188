/*
 * Builds tile positions greedily from the ranked list of all overlaps, whatever
 * ConfidenceThreshold is. The first overlap seeds a group, and each pass then takes the first
 * remaining overlap that joins a placed tile to an unplaced one. The new tile is placed from its
 * neighbour's correction plus the shift. Overlaps between two placed tiles are dropped after each
 * pass. When a pass finds no joining overlap, the next pass may seed a fresh group from two
 * unplaced tiles. Chosen overlaps are flagged IsPartOfMinimumSpanningTree, and every tile's old
 * and new bounds are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Numerics;
using System.Diagnostics;

namespace Zenlelio.Micro.Processing
{
    internal class MinimumSpanningTreeSolutionFinder : ConsistentSolutionFinder
    {
        /// <summary>
        /// True while any tile is unplaced; an empty array gives false.
        /// </summary>
        private static bool ContainsFalse(bool[] array)
        {
            foreach (var item in array)
            {
                if (!item)
                {
                    return true;
                }
            }
            return false;
        }

        public override Dictionary<SubsetBounds, SubsetBounds> GetSolution()
        {
            Dictionary<SubsetBounds, SubsetBounds> sol = new Dictionary<SubsetBounds, SubsetBounds>();
            List<Overlap> sortedOverlaps = new List<Overlap>(TransformationTileOverlapManager.Overlaps);
            // Every choice below takes the earliest suitable overlap in the order
            // InverseOverlapConfidenceComparer gives.
            sortedOverlaps.Sort(new InverseOverlapConfidenceComparer());
            bool[] completedTiles = new bool[TransformationTileOverlapManager.Tiles.Count];
            // Throws when there are no overlaps, since the first entry is taken unchecked.
            Overlap curOverlap = sortedOverlaps[0];
            curOverlap.IsPartOfMinimumSpanningTree = true;
            completedTiles[curOverlap.IndexTile1] = true;
            completedTiles[curOverlap.IndexTile2] = true;
            sortedOverlaps.RemoveAt(0);
            // The seed's first tile keeps its bounds and the second moves by minus the shift, so
            // offset1 - offset2 equals the shift. A shift of (10, 4) moves tile 2 by (-10, -4),
            // the same relation every later edge keeps.
            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].OldBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.Bounds.Clone();
            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.Bounds.Clone();
            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].OldBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.Bounds.Clone();
            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.Bounds.Clone();
            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.StartX -= (int)curOverlap.Matrix[0, 3];
            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.StartY -= (int)curOverlap.Matrix[1, 3];
            log.Debug("Overlap_" + curOverlap.Id + " with NCC " + curOverlap.Confidence + " connects tiles " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.UniqueId + " and " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.UniqueId);
            log.Debug("Tile " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.UniqueId + " changed from " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].OldBounds.ToString() + " to " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds.ToString());
            log.Debug("Tile " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.UniqueId + " changed from " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].OldBounds.ToString() + " to " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.ToString());
            // foundNext records whether the last pass placed a tile, and lastStandingInSearch
            // marks a pass allowed to seed a new group. One empty pass arms that mode, and a
            // second empty pass in it ends the loop.
            bool lastStandingInSearch = false;
            bool foundNext = true;
            List<int> indicesOfRemovedOverlaps = new List<int>();
            // Also stops when the list runs out, leaving any unreached tiles to the fallback after
            // the loop.
            while (ContainsFalse(completedTiles))
            {
                if (sortedOverlaps.Count < 1)
                {
                    break;
                }
                if (!foundNext)
                {
                    if (lastStandingInSearch)
                    {
                        break;
                    }
                    lastStandingInSearch = true;
                }
                for (int i = 0; i < sortedOverlaps.Count; ++i)
                {
                    curOverlap = sortedOverlaps[i];
                    // Reset at the start of each scan, so it only turns true if this scan places a
                    // tile.
                    if (i == 0)
                    {
                        foundNext = false;
                    }
                    // In seed mode, the first overlap between two unplaced tiles starts a group
                    // just as the first seed did. Its placement is not tied to any group placed
                    // earlier.
                    if (lastStandingInSearch && !completedTiles[curOverlap.IndexTile1] && !completedTiles[curOverlap.IndexTile2])
                    {
                        lastStandingInSearch = false;
                        foundNext = true;
                        curOverlap.IsPartOfMinimumSpanningTree = true;
                        completedTiles[curOverlap.IndexTile1] = true;
                        completedTiles[curOverlap.IndexTile2] = true;
                        TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].OldBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.Bounds.Clone();
                        TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.Bounds.Clone();
                        TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].OldBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.Bounds.Clone();
                        TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.Bounds.Clone();
                        TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.StartX -= (int)curOverlap.Matrix[0, 3];
                        TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.StartY -= (int)curOverlap.Matrix[1, 3];
                        log.Debug("Overlap_" + curOverlap.Id + " with NCC " + curOverlap.Confidence + " connects tiles " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.UniqueId + " and " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.UniqueId);
                        log.Debug("Tile " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.UniqueId + " changed from " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].OldBounds.ToString() + " to " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds.ToString());
                        log.Debug("Tile " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.UniqueId + " changed from " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].OldBounds.ToString() + " to " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.ToString());
                        break;
                    }
                    else if (completedTiles[curOverlap.IndexTile1] ^ completedTiles[curOverlap.IndexTile2])
                    {
                        // Exactly one end was placed, so this overlap adds one tile. Both flags
                        // are set before the null checks, so the new tile is recognised only by
                        // its OldBounds still being null; every tile must start with OldBounds
                        // unset.
                        foundNext = true;
                        curOverlap.IsPartOfMinimumSpanningTree = true;
                        completedTiles[curOverlap.IndexTile1] = true;
                        completedTiles[curOverlap.IndexTile2] = true;

                        if (TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].OldBounds == null)
                        {
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].OldBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.Bounds.Clone();
                            // dx and dy are the neighbour's correction negated (old minus new), so
                            // subtracting them gives this tile the neighbour's offset, and then
                            // the shift is added. A neighbour offset of (3, -2) and a shift of
                            // (10, 4) give (13, 2).
                            int dx = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].OldBounds.StartX - TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.StartX; ;
                            int dy = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].OldBounds.StartY - TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.StartY;
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.Bounds.Clone();
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds.StartX -= dx;
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds.StartY -= dy;
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds.StartX += (int)curOverlap.Matrix[0, 3];
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds.StartY += (int)curOverlap.Matrix[1, 3];
                            log.Debug("Tile " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.UniqueId + " changed from " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].OldBounds.ToString() + " to " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds.ToString());
                        }
                        else if (TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].OldBounds == null)
                        {
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].OldBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.Bounds.Clone();
                            // Mirror case: the new second tile takes the neighbour's offset minus
                            // the shift, so (3, -2) and (10, 4) give (-7, -6). Offsets thus add up
                            // the shifts along the tree path, each truncated toward zero by the
                            // cast.
                            int dx = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].OldBounds.StartX - TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds.StartX; ;
                            int dy = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].OldBounds.StartY - TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].NewBounds.StartY;
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds = TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.Bounds.Clone();
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.StartX -= dx;
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.StartY -= dy;
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.StartX -= (int)curOverlap.Matrix[0, 3];
                            TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.StartY -= (int)curOverlap.Matrix[1, 3];
                            log.Debug("Tile " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.UniqueId + " changed from " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].OldBounds.ToString() + " to " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].NewBounds.ToString());
                        }
                        log.Debug("Overlap_" + curOverlap.Id + " with NCC " + curOverlap.Confidence + " connects tiles " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile1].Subblock.UniqueId + " and " + TransformationTileOverlapManager.Tiles[curOverlap.IndexTile2].Subblock.UniqueId);
                        break;
                    }
                    // overlaps whose tiles are allready part of the solution will be removed
                    else if (completedTiles[curOverlap.IndexTile1] && completedTiles[curOverlap.IndexTile2])
                    {
                        // Only recorded here so the running scan's indices stay valid. Because the
                        // scan breaks on a choice, only indices before the chosen overlap are
                        // recorded.
                        indicesOfRemovedOverlaps.Add(i);
                    }
                }

                // remove looped overlaps at the end for performance reson
                for (int i = indicesOfRemovedOverlaps.Count - 1; i >= 0; --i)
                {
                    // Indices were recorded in ascending order, so removing from the highest down
                    // keeps the lower ones pointing at the right entries.
                    sortedOverlaps.RemoveAt(indicesOfRemovedOverlaps[i]);
                }
                // clear helper-list for that loop
                indicesOfRemovedOverlaps.Clear();
            }
            // Tiles never reached keep their original bounds as both old and new, so each tile
            // adds one pair to the result.
            foreach (TransformationTile ti in TransformationTileOverlapManager.Tiles)
            {
                if (ti.NewBounds == null)
                {
                    ti.NewBounds = ti.Subblock.Bounds.Clone();
                    ti.OldBounds = ti.Subblock.Bounds.Clone();
                }
                sol.Add(ti.OldBounds.Clone(), ti.NewBounds.Clone());
            }
            return sol;
        }
    }
}
