/*
 * Finds which mosaic tiles overlap and thins that set. BuildUpTilesOverlapCollections indexes the
 * tile centres in a two-dimensional k-d tree and range-queries around each tile for neighbours.
 * For each neighbour found it records an Overlap with its fixed and moving bounds and the angle
 * between the tile centres. ReduceOverlaps then drops diagonal neighbours or rates overlaps by
 * Sobel edge content, and keeps a greedy spanning set. A tile's position in Tiles is its identity
 * in every Overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.DataStructures;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

using Vector = Zenlelio.Micro.Processing.Numerics.Vector;


namespace Zenlelio.Micro.Processing
{
  class TransformationTileOverlapManager
  {
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(TransformationTileOverlapManager));
    /// <summary>
    /// Follows the input order of the subblocks; Overlap.IndexTile1, Overlap.IndexTile2 and the
    /// tilesVisited arrays all index into this list.
    /// </summary>
    readonly IList<TransformationTile> tiles = new List<TransformationTile>();
    /// <summary>
    /// Overlap equality ignores tile order. When two tiles find each other, the overlap created
    /// first is kept and the reverse pair is not added.
    /// </summary>
    readonly HashSet<Overlap> overlaps = new HashSet<Overlap>();
    KDTree<TransformationTile> kdtree;
    public KDTree<TransformationTile> KDTree
    {
      get { return kdtree; }
    }
    public IList<TransformationTile> Tiles
    {
      get { return tiles; }
    }
    public HashSet<Overlap> Overlaps
    {
      get { return overlaps; }
    }
    /// <summary>
    /// When true, Sobel ratings run one after another on the calling thread instead of on the
    /// thread pool.
    /// </summary>
    public bool DoDebugging { get; set; }

    /// <summary>
    /// Needs at least one tile. diagonalAngle is the first tile's diagonal angle in degrees; for
    /// example 1000 x 500 pixels gives atan(0.5), about 26.57. Any mode other than the three
    /// handled keeps every overlap.
    /// </summary>
    private void ReduceOverlaps(StitchingOverlapMode stitchingOverlaps)
    {
      double diagonalAngle = 180 / Math.PI * Math.Atan((float)Tiles[0].Subblock.Bounds.SizeY / Tiles[0].Subblock.Bounds.SizeX);
      switch (stitchingOverlaps)
      {
        case StitchingOverlapMode.NoCorners:
          RemoveNotNeededCornerOverlaps(diagonalAngle);
          break;
        // Diagonal overlaps get double.MinValue, so they sort last and are only taken when no side
        // overlap reaches a tile.
        case StitchingOverlapMode.NoCornersAndSobel:
          {
            HashSet<Overlap> neighbourOverlaps = new HashSet<Overlap>();
            foreach (Overlap overlap in Overlaps)
            {
              if (IsDiagonalTile(diagonalAngle, overlap.Angle))
              {
                overlap.Confidence = double.MinValue;
              }
              else
              {
                overlap.Confidence = 0;
                neighbourOverlaps.Add(overlap);
              }
            }
            ComputeOverlapSobelConfidenceValues(neighbourOverlaps);

            // now do this confidence based overlap removal
            DoConfidenceBasedOverlapRemoval();
          }
          break;
        case StitchingOverlapMode.Sobel:
          ComputeOverlapSobelConfidenceValues(Overlaps);
          DoConfidenceBasedOverlapRemoval();
          break;
      }

      // assign new IDs according to the overlaps.
      int id = 0;
      // Ids become 0..n-1 over the surviving overlaps in HashSet enumeration order, so they carry
      // no spatial meaning.
      foreach (var overlap in Overlaps)
      {
        overlap.Id = id++;
      }
    }

    /// <summary>
    /// Seeds the tree with the highest-confidence overlap and lets MarkOverlapsNotInSpanningTree
    /// flag the rest; unflagged overlaps are removed. With no overlaps, nothing is changed.
    /// Example: overlaps 0-1 (9), 1-2 (5) and 0-2 (3). 0-1 is the seed, 1-2 adds tile 2, and 0-2 is
    /// removed.
    /// </summary>
    private void DoConfidenceBasedOverlapRemoval()
    {
      List<Overlap> sortedOverlaps = new List<Overlap>(Overlaps);
      sortedOverlaps.Sort(new InverseOverlapConfidenceComparer());

      bool[] tilesVisited = new bool[Tiles.Count];

      if (sortedOverlaps.Count == 0)
      {
        return;
      }
      var current = sortedOverlaps[0];
      current.IsPartOfMinimumSpanningTree = true;
      tilesVisited[current.IndexTile1] = true;
      tilesVisited[current.IndexTile2] = true;
      sortedOverlaps.RemoveAt(0);

      MarkOverlapsNotInSpanningTree(sortedOverlaps, tilesVisited);
      Overlaps.RemoveWhere(RemoveOverlapsMarkedAsNotInSpanningTree);
    }

    private static bool RemoveOverlapsMarkedAsNotInSpanningTree(Overlap overlap)
    {
      return overlap == null || !overlap.IsPartOfMinimumSpanningTree;
    }

    /// <summary>
    /// Each pass scans from the start and flags the first overlap joining a visited tile to an
    /// unvisited one, then restarts, so the earliest candidate in the list wins. If a whole pass
    /// finds nothing, the next pass takes the first overlap with both tiles unvisited and so starts
    /// a new group. If that also fails, the loop stops. It also stops when all tiles are visited or
    /// the list is empty. Only flags are changed, and the return value is the last overlap
    /// examined.
    /// </summary>
    [PublicAPI]
    private Overlap MarkOverlapsNotInSpanningTree(List<Overlap> sortedOverlaps, bool[] tilesVisited)
    {
      bool lastPassModeOn = false;
      bool overlapFoundInLastPass = true;
      List<int> toRemoveOverlaps = new List<int>();
      Overlap overlap = null;
      while (tilesVisited.Any(b => !b)) // are there any tiles left, which have not be visited yet? If yes, proceed.
      {
        if (sortedOverlaps.Count < 1)
        {
          break;
        }

        if (!overlapFoundInLastPass) // after completing a pass over the list of overlaps, check if we found at least one suitable overlap.
        {
          if (lastPassModeOn) // prevent infinite loop
          {
            break;
          }
          lastPassModeOn = true;
        }

        // Restarting at index 0 makes earlier overlaps, which may qualify now that another tile
        // has joined, win over later ones.
        for (int i = 0; i < sortedOverlaps.Count; i++)
        {
          overlap = sortedOverlaps[i];
          overlapFoundInLastPass = false;

          if (lastPassModeOn)
          {
            if (!tilesVisited[overlap.IndexTile1] && !tilesVisited[overlap.IndexTile2])
            {
              // in last pass mode, take any overlap that is not yet visited
              lastPassModeOn = false;
              overlapFoundInLastPass = true;

              overlap.IsPartOfMinimumSpanningTree = true;

              tilesVisited[sortedOverlaps[i].IndexTile1] = true;
              tilesVisited[sortedOverlaps[i].IndexTile2] = true;
              break;
            }
            continue;
          }

          if (tilesVisited[overlap.IndexTile1] ^ tilesVisited[overlap.IndexTile2])
          {
            // exactly one of both tiles is yet visited
            overlapFoundInLastPass = true;

            overlap.IsPartOfMinimumSpanningTree = true;

            tilesVisited[sortedOverlaps[i].IndexTile1] = true;
            tilesVisited[sortedOverlaps[i].IndexTile2] = true;
            break;
          }

          // With both ends visited it can never qualify again and would only close a loop, so its
          // index is queued for removal from the candidate list.
          if (tilesVisited[overlap.IndexTile1] && tilesVisited[overlap.IndexTile2])
          {
            toRemoveOverlaps.Add(i);
          }
        }

        for (int i = toRemoveOverlaps.Count - 1; i >= 0; i--)
        {
          sortedOverlaps.RemoveAt(toRemoveOverlaps[i]);
        }
        toRemoveOverlaps.Clear();
      }// while
      return overlap;
    }

    /// <summary>
    /// Keeps every side overlap and marks its tiles visited; diagonal overlaps only serve tiles
    /// that no side overlap reaches. The candidates are in HashSet order, not sorted by confidence.
    /// </summary>
    private void RemoveNotNeededCornerOverlaps(double diagonalAngle)
    {
      List<Overlap> toRemove = new List<Overlap>();
      bool[] tilesVisited = new bool[Tiles.Count];

      foreach (Overlap overlap in Overlaps)
      {
        if (IsDiagonalTile(diagonalAngle, overlap.Angle))
        {
          toRemove.Add(overlap);
        }
        else
        {
          tilesVisited[overlap.IndexTile1] = true;
          tilesVisited[overlap.IndexTile2] = true;
          overlap.IsPartOfMinimumSpanningTree = true;
        }
      }

      MarkOverlapsNotInSpanningTree(toRemove, tilesVisited);
      Overlaps.RemoveWhere(RemoveOverlapsMarkedAsNotInSpanningTree);
    }

    /// <summary>
    /// True when overlapAngle is within 10 degrees of ±diagonalAngle or 180 ± diagonalAngle, modulo
    /// 360; the &gt; 350 tests catch differences close to a full turn. Example with a diagonal of
    /// 45: 225 and 315 are diagonal, while 0 gives differences of 45, 45, 225 and 135 and counts as
    /// a side neighbour.
    /// </summary>
    private static bool IsDiagonalTile(double diagonalAngle, double overlapAngle)
    {
      return (Math.Abs(overlapAngle - diagonalAngle) % 360.0 < 10.0
        || Math.Abs(overlapAngle + diagonalAngle) % 360.0 < 10.0
        || Math.Abs(overlapAngle - diagonalAngle - 180) % 360 < 10.0
        || Math.Abs(overlapAngle + diagonalAngle - 180) % 360 < 10.0
        || Math.Abs(overlapAngle - diagonalAngle) % 360.0 > 350.0
        || Math.Abs(overlapAngle + diagonalAngle) % 360.0 > 350.0
        || Math.Abs(overlapAngle - diagonalAngle - 180) % 360 > 350.0
        || Math.Abs(overlapAngle + diagonalAngle - 180) % 360 > 350.0
        );
    }

    /// <summary>
    /// Uses one ManualResetEvent per overlap. Each work item writes only its own overlap's
    /// Confidence and then sets its handle, and the method blocks until every handle is set.
    /// </summary>
    private void ComputeOverlapSobelConfidenceValues(HashSet<Overlap> overlapCollection)
    {
      int number = overlapCollection.Count;
      ManualResetEvent[] waitHandles = new ManualResetEvent[number];
      int i = 0;
      for (i = 0; i < number; ++i)
      {
        waitHandles[i] = new ManualResetEvent(false);
      }
      i = 0;
      foreach (Overlap overlap in overlapCollection)
      {
        DisplacementComputationData data = new DisplacementComputationData();
        data.Overlap = overlap;
        data.WaitHandle = waitHandles[i++];
        if (!DoDebugging)
        {
          ThreadPool.QueueUserWorkItem(ComputeStructureValue, data);
        }
        else
        {
          ComputeStructureValue(data);
        }
      }
      DiverseExtensions.WaitAll(waitHandles);
      foreach (ManualResetEvent handle in waitHandles)
      {
        handle.Close();
      }
    }

    /// <summary>
    /// Rates only the moving region. That region of the second tile is loaded as Float32 together
    /// with the Sobel border, and both images are deflated by that border before the Sobel filter
    /// runs. The sum of the Sobel output becomes the Confidence, so a larger value means more edge
    /// structure.
    /// </summary>
    private void ComputeStructureValue(object obj)
    {
      DisplacementComputationData data = obj as DisplacementComputationData;
      if (data != null)
      {
        try
        {
          Overlap overlap = data.Overlap;
          if (overlap != null)
          {
            Sobel2d sobel = new Sobel2d();

            Image2d movingImage = new Image2d();
            movingImage.InitializeFrom(
              Tiles[overlap.IndexTile2].Subblock,
              new Int32Rect(overlap.MovingBounds.StartX, overlap.MovingBounds.StartY, overlap.MovingBounds.SizeX, overlap.MovingBounds.SizeY),
              sobel.GetBorder2d(), true, PixelType.Gray32Float, true);

            var dest = new Image2d(movingImage.Width, movingImage.Height, movingImage.PixelType);
            movingImage.DeflateSize(sobel.GetBorder2d());
            dest.DeflateSize(sobel.GetBorder2d());
            sobel.Execute(movingImage, dest);
            overlap.Confidence = Image2dBasics.Sum(dest);
            log.Debug("Tiles " + Tiles[overlap.IndexTile1].Subblock.UniqueId + "/" + Tiles[overlap.IndexTile2].Subblock.UniqueId + ": moving part sobel confidence = " + overlap.Confidence);
          }
        }
        finally
        {
          // Set in finally so the waiting caller is released even when the computation throws.
          if (data.WaitHandle != null)
          {
            data.WaitHandle.Set();
          }
        }
      }
    }

    /// <summary>
    /// maximalShift, minimalMovingOverlap and minimumOverlap are percentages of the tile size.
    /// Every pair returned by the range query with non-empty fixed bounds is recorded before
    /// ReduceOverlaps runs.
    /// </summary>
    public void BuildUpTilesOverlapCollections(
      IEnumerable<ImageSubBlock> subblocks, StitchingOverlapMode stitchingOverlaps,
      Vector maximalShift, int minimalMovingOverlap, int minimumOverlap, IFunctionExecuteSite iFunctionExecuteSite)
    {
      Clear();
      // insert all subblocks into kdtree.
      foreach (ImageSubBlock subblock in subblocks)
      {
        TransformationTile tile = new TransformationTile();
        tile.Subblock = subblock;
        Tiles.Add(tile);

        double middleX = subblock.Bounds.StartX + subblock.Bounds.SizeX / 2;
        double middleY = subblock.Bounds.StartY + subblock.Bounds.SizeY / 2;
        Vector middle = new Vector(new double[] { middleX, middleY });

        // A tile whose centre repeats an earlier one, or whose insert fails, still stays in Tiles
        // so the indices keep the input order. It is not in the tree, though, so other tiles'
        // queries never return it.
        try
        {
          // don't insert tile if another tile with the same key (middle position) already exists within kdtree
          if (!kdtree.HasKey((double[])middle))
          {
            kdtree.Insert((double[])middle, tile);
          }
        }
        catch
        {
          // ignore errors
        }
      }

      // for each tile, find all tiles within the kdtree, which could possibly overlap this tile.
      for (int index = 0; index < Tiles.Count; index++)
      {
        TransformationTile tile = Tiles[index];
        double middleX = tile.Subblock.Bounds.StartX + tile.Subblock.Bounds.SizeX / 2;
        double middleY = tile.Subblock.Bounds.StartY + tile.Subblock.Bounds.SizeY / 2;
        // The query box is centred on the tile centre and reaches about one tile size on each
        // axis, less a term based on minimumOverlap.
        Vector lower = new Vector(new double[] { middleX - (tile.Subblock.Bounds.SizeX - 2 * minimumOverlap / 100.0 * tile.Subblock.Bounds.SizeX),
          middleY - (tile.Subblock.Bounds.SizeY - 2 * minimumOverlap / 100.0 * tile.Subblock.Bounds.SizeY) });
        Vector upper = new Vector(new double[] { middleX + (tile.Subblock.Bounds.SizeX - 2 * minimumOverlap / 100.0 * tile.Subblock.Bounds.SizeX),
          middleY + (tile.Subblock.Bounds.SizeY - 2 * minimumOverlap / 100.0 * tile.Subblock.Bounds.SizeY) });

        // for each potentially overlapping tile, compute overlaps
        TransformationTile[] potentialOverlaps = this.kdtree.Range((double[])lower, (double[])upper);
        foreach (TransformationTile item in potentialOverlaps)
        {
          if (!item.Subblock.Bounds.Matches(tile.Subblock.Bounds))
          {
            int itemIndex = Tiles.IndexOf(item);
            Vector maximalShiftInPixels = new Vector(2);
            // Converts percent to pixels with truncation: 10 percent of a 1000-pixel width gives
            // 100.
            maximalShiftInPixels[0] = (int)(maximalShift[0] / 100 * tile.Subblock.Bounds.SizeX);
            maximalShiftInPixels[1] = (int)(maximalShift[1] / 100 * tile.Subblock.Bounds.SizeY);
            Vector minimalMovingOverlapInPixels = new Vector(2);
            minimalMovingOverlapInPixels[0] = (int)Math.Max(1, minimalMovingOverlap / 100.0f * tile.Subblock.Bounds.SizeX);
            minimalMovingOverlapInPixels[1] = (int)Math.Max(1, minimalMovingOverlap / 100.0f * tile.Subblock.Bounds.SizeY);

            // for each overlapping pair of tiles, compute overlap bounds within fixed and moving image planes.
            var fixedBounds = FindFixedOverlapBounds(tile.Subblock, item.Subblock, maximalShiftInPixels);
            if (fixedBounds != null)
            {
              var movingBounds = FindMovingOverlapBounds(tile.Subblock, item.Subblock, maximalShiftInPixels, minimalMovingOverlapInPixels);
              Overlap overlap = new Overlap(index, itemIndex);
              overlap.FixedBounds = fixedBounds;
              overlap.MovingBounds = movingBounds;
              // Add is ignored when the reverse pair already exists, and the angle set below then
              // goes to an object that is discarded.
              Overlaps.Add(overlap);

              // compute angle from tile - item - positions
              double x = item.Subblock.Bounds.StartX + item.Subblock.Bounds.SizeX / 2;
              double y = item.Subblock.Bounds.StartY + item.Subblock.Bounds.SizeY / 2;
              // Direction from the neighbour's centre to this tile's centre, moved into [0, 360).
              // A neighbour directly to the right gives 180, and one directly below (larger y)
              // gives -90, stored as 270.
              double angle = 180.0 * Math.Atan2(middleY - y, middleX - x) / Math.PI;
              while (angle < 0)
              {
                angle += 360;
              }
              overlap.Angle = angle;
            }
          }
        }
      }

      ReduceOverlaps(stitchingOverlaps);

      // assign new IDs according to the overlaps.
      int id = 0;
      foreach (var overlap in Overlaps)
      {
        overlap.Id = id++;
      }
    }

    /// <summary>
    /// Also replaces the k-d tree, which is null until this first runs.
    /// </summary>
    public void Clear()
    {
      tiles.Clear();
      overlaps.Clear();
      kdtree = new KDTree<TransformationTile>(2);
    }

    /// <summary>
    /// The neighbour's bounds grown by the shift on every side, then clipped to item. Example in x:
    /// item 0..999, neighbour starting at 900 with width 1000, shift 50 gives 850..999 and SizeX
    /// 150. Returns null when the result is empty.
    /// </summary>
    public static SubsetBounds FindFixedOverlapBounds(
      ImageSubBlock item, ImageSubBlock neighbour, Vector maximalShiftInPixels)
    {
      SubsetBounds fixedBounds = item.Bounds.Clone();
      fixedBounds.StartX = Math.Max(item.Bounds.StartX, neighbour.Bounds.StartX - (int)maximalShiftInPixels[0]);
      fixedBounds.StartY = Math.Max(item.Bounds.StartY, neighbour.Bounds.StartY - (int)maximalShiftInPixels[1]);
      int x = Math.Min(item.Bounds.StartX + item.Bounds.SizeX - 1, neighbour.Bounds.StartX + neighbour.Bounds.SizeX - 1 + (int)maximalShiftInPixels[0]);
      fixedBounds.SizeX = x - fixedBounds.StartX + 1;
      int y = Math.Min(item.Bounds.StartY + item.Bounds.SizeY - 1, neighbour.Bounds.StartY + neighbour.Bounds.SizeY - 1 + (int)maximalShiftInPixels[1]);
      fixedBounds.SizeY = y - fixedBounds.StartY + 1;
      if (fixedBounds.SizeX < 1 || fixedBounds.SizeY < 1)
      {
        return null;
      }

      fixedBounds.Intersect(item.Bounds);
      return fixedBounds;
    }

    /// <summary>
    /// Item's bounds shrunk by the shift, then clipped to the neighbour, so the region stays inside
    /// the fixed bounds for any displacement up to the shift. With the same example this gives
    /// 900..949. A minimum of 100 widens it back toward the start, clamped at 900, to 900..999.
    /// </summary>
    public static SubsetBounds FindMovingOverlapBounds(
      ImageSubBlock item, ImageSubBlock neighbour, Vector maximalShiftInPixels, Vector minimalMovingOverlapInPixels)
    {
      SubsetBounds movingBounds = neighbour.Bounds.Clone();
      movingBounds.StartX = Math.Max(neighbour.Bounds.StartX, item.Bounds.StartX + (int)maximalShiftInPixels[0]);
      movingBounds.StartY = Math.Max(neighbour.Bounds.StartY, item.Bounds.StartY + (int)maximalShiftInPixels[1]);
      int x = Math.Min(neighbour.Bounds.StartX + neighbour.Bounds.SizeX - 1, item.Bounds.StartX + item.Bounds.SizeX - 1 - (int)maximalShiftInPixels[0]);
      movingBounds.SizeX = x - movingBounds.StartX + 1;
      int y = Math.Min(neighbour.Bounds.StartY + neighbour.Bounds.SizeY - 1, item.Bounds.StartY + item.Bounds.SizeY - 1 - (int)maximalShiftInPixels[1]);
      movingBounds.SizeY = y - movingBounds.StartY + 1;

      if (movingBounds.SizeX < minimalMovingOverlapInPixels[0])
      {
        int remainingWidth = (int)minimalMovingOverlapInPixels[0] - movingBounds.SizeX;
        movingBounds.StartX = Math.Max(neighbour.Bounds.StartX, movingBounds.StartX - remainingWidth);
        movingBounds.SizeX = (int)minimalMovingOverlapInPixels[0];
      }

      if (movingBounds.SizeY < minimalMovingOverlapInPixels[1])
      {
        int remainingHeight = (int)minimalMovingOverlapInPixels[1] - movingBounds.SizeY;
        movingBounds.StartY = Math.Max(neighbour.Bounds.StartY, movingBounds.StartY - remainingHeight);
        movingBounds.SizeY = (int)minimalMovingOverlapInPixels[1];
      }

      movingBounds.Intersect(neighbour.Bounds);

      return movingBounds;
    }

  }

  /// <summary>
  /// Passed to work items as an object; ComputeStructureValue reads only Overlap and WaitHandle.
  /// </summary>
  internal class DisplacementComputationData
  {
    public Overlap Overlap { get; set; }
    public ManualResetEvent WaitHandle { get; set; }
    public int NumberOfOverlaps { get; set; }
    public ExecutionSiteHelper SiteHelper { get; set; }
    public Internal.ThreadDataStates<StitchingDataState> ThreadDataStates { get; set; }
    internal System.Runtime.MemoryFailPoint MemoryFailPoint { get; set; }
    internal bool DoSobel { get; set; }
  }
}
