/*
 * Builds, for every occupied grid tile that has a neighbour, a ranked list of up to four neighbour
 * directions to stitch with, packed into the TileStitchingInfo struct. Rows are scanned top to
 * bottom and columns left to right. Each tile starts from a ranking derived from which neighbours
 * exist. It may then be reordered to put its top neighbour first, depending on the tile above and
 * a run-length counter. After each row, CheckLine pushes runs of tiles with no vertical lead
 * towards one, and the next row reads these edits through the shared dictionary.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
  using System;
  using System.Collections.Generic;
  using System.Text;

  /// <summary>
  /// Holds only the grid, and every call to GeneratePreferedStitchingDirectionInfo builds a fresh
  /// dictionary, so nothing is kept between calls.
  /// </summary>
  public class GeneratePreferedStitchingDirection
  {
    private readonly CheckerBoardBitArray checkerBoard;

    public GeneratePreferedStitchingDirection(CheckerBoardBitArray checkerBoardBitArray)
    {
      checkerBoard = checkerBoardBitArray;
    }

    public CheckerBoardBitArray CheckerBoard
    {
      get { return checkerBoard; }
    }

    /// <summary>
    /// Returns a map from RowCol to ranking that holds only cells that are set and have neighbours;
    /// set cells without neighbours get no entry. Row order matters, because both the tile-above
    /// check and CheckLine's edits to a row are read while the following row is processed.
    /// </summary>
    public Dictionary<RowCol, TileStitchingInfo> GeneratePreferedStitchingDirectionInfo()
    {
      Dictionary<RowCol, TileStitchingInfo> dict = new Dictionary<RowCol, TileStitchingInfo>();

      int rows = 0;

      for (int row = 0; row < CheckerBoard.RowCount; row++)
      {
        // Per-row state that is reset at the start of each row. While preferHorizontalStitching is
        // true, a tile with a top neighbour may be switched to top-first. continuousStitchings
        // counts the tiles added since the last switch, and skipped cells do not reset it, so it
        // spans gaps in the row.
        bool preferHorizontalStitching = true;
        int continuousStitchings = 0;
        bool hadElements = false;

        for (int col = 0; col < CheckerBoard.ColumnCount; col++)
        {
          if (!CheckerBoard.IsSet(row, col) || !CheckerBoard.HasNeighbours(row, col))
          {
            continue; // nothing to do...
          }

          hadElements = true;

          // Starts from the default ranking for this tile's set of neighbours.
          TileStitchingInfo tileStitchingInfo = GetTileStitchingInfo(CheckerBoard.HasNeighbourToTheLeft(row, col), CheckerBoard.HasNeighbourAtTop(row, col),
            CheckerBoard.HasNeighbourToTheRight(row, col), CheckerBoard.HasNeighbourAtBottom(row, col));

          if (preferHorizontalStitching)
          {
            TileStitchingInfo tileStitchingInfoSwitched;
            // This also returns true for TopBottom, which comes back unchanged, so such a tile
            // still goes through the tile-above check and can reset the counter. A tile whose only
            // neighbour is above already leads with ToTop and takes the else branch.
            if (TryToSwitchToTopPreferred(tileStitchingInfo, out tileStitchingInfoSwitched))
            {
              // ok, we prefer, but will check first if group above allows switch (we can not deviate from the group pattern!)
              TileStitchingInfo tileStitchingInfoTop;
              // If the tile above already leads with ToBottom, this tile keeps its default order
              // and the run count grows. Here a leading ToBottom comes from a tile whose only
              // neighbour is below, or from CheckLine's RightBottom rewrite of the previous row.
              // When there is no entry above, the switch happens.
              if (dict.TryGetValue(new RowCol(row - 1, col), out tileStitchingInfoTop) && tileStitchingInfoTop.GetHighestRankStitchingDirection() == TileStitchingInfo.StitchingDirection.ToBottom)
              {
                dict.Add(new RowCol(row, col), tileStitchingInfo);
                continuousStitchings++;
              }
              else
              {
                // After a switch, the next tiles keep their default order until five more have
                // been added. For example, a switch at column 2 sets the counter to 0, columns 3
                // to 7 raise it to 5, and column 8 may switch again, provided those cells are set
                // and have neighbours.
                dict.Add(new RowCol(row, col), tileStitchingInfoSwitched);
                continuousStitchings = 0;
                preferHorizontalStitching = false;
              }
            }
            else
            {
              dict.Add(new RowCol(row, col), tileStitchingInfo);
              continuousStitchings++;
            }
          }
          else
          {
            // we currently prefer vertical stitching, so do not switch
            dict.Add(new RowCol(row, col), tileStitchingInfo);
            continuousStitchings++;
          }

          // This also runs while switching is already allowed, where it changes nothing; it
          // matters only for turning switching back on.
          if (continuousStitchings >= 5)
          {
            preferHorizontalStitching = true;
          }
        }

        // rows counts the rows that produced at least one entry. The first such row is never
        // passed to CheckLine. From the second one on, CheckLine runs for every later row,
        // including empty rows, where missing entries match no rewrite case.
        if (hadElements)
        {
          rows++;
        }

        if (rows > 1)
        {
          CheckLine(row, dict);
        }
      }

      return dict;
    }

    /// <summary>
    /// For each contiguous run of set cells in the row, checks whether any tile leads with ToTop or
    /// ToBottom; if none does, the run's first tile may be rewritten. Only three rankings are
    /// rewritten: RightTop and RightTopBottom become top-first, and RightBottom becomes
    /// bottom-first. Any other first tile, for example one with only a right neighbour, stays as it
    /// is, so a run can remain without a vertical lead.
    /// </summary>
    private void CheckLine(int row, Dictionary<RowCol, TileStitchingInfo> dict)
    {
      int start = 0;
      int startGroup;
      int endGroup;
      while (GetGroup(row, start, out startGroup, out endGroup))
      {
        if (!CheckIfGroupHasTopOrBottomPreferredStitchingDirection(dict, row, startGroup, endGroup))
        {
          TileStitchingInfo tileStitchingInfo;
          // The first cell of a run has no left neighbour in this row, which is why only
          // Right-first rankings are matched. A missing entry yields the default value, which
          // equals none of them.
          dict.TryGetValue(new RowCol(row, startGroup), out tileStitchingInfo);
          if (tileStitchingInfo == TileStitchingInfo.RightTop)
          {
            dict[new RowCol(row, startGroup)] = new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop, TileStitchingInfo.StitchingDirection.ToRight);
          }
          else if (tileStitchingInfo == TileStitchingInfo.RightTopBottom)
          {
            dict[new RowCol(row, startGroup)] = new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop, TileStitchingInfo.StitchingDirection.ToBottom,
              TileStitchingInfo.StitchingDirection.ToRight);
          }
          else if (tileStitchingInfo == TileStitchingInfo.RightBottom)
          {
            dict[new RowCol(row, startGroup)] = new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToBottom, TileStitchingInfo.StitchingDirection.ToRight);
          }
        }

        start = endGroup + 1;
      }
    }

    /// <summary>
    /// Finds the next run of set cells at or after start and returns its first and last column, or
    /// false with both set to -1 when no set cell is left. Example with 8 columns and cells 1-3 and
    /// 6-7 set: start 0 gives 1..3, start 4 gives 6..7 through the end-of-row fallback, and start 8
    /// gives false. Only IsSet is checked, so a run can include cells that have no dictionary
    /// entry.
    /// </summary>
    private bool GetGroup(int row, int start, out int startGroup, out int endGroup)
    {
      startGroup = endGroup = -1;

      int col;
      for (col = start; col < CheckerBoard.ColumnCount; col++)
      {
        if (startGroup == -1)
        {
          if (CheckerBoard.IsSet(row, col))
          {
            startGroup = col;
          }
        }
        else if (!CheckerBoard.IsSet(row, col))
        {
          endGroup = col - 1;
          return true;
        }
      }

      if (startGroup == -1)
      {
        return false;
      }

      endGroup = CheckerBoard.ColumnCount - 1;
      return true;
    }

    /// <summary>
    /// Returns true as soon as one tile in columns startGroup..endGroup leads with ToTop or
    /// ToBottom. A cell missing from the dictionary reads as the default value, whose leading
    /// direction is Invalid, so it counts as not vertical.
    /// </summary>
    private static bool CheckIfGroupHasTopOrBottomPreferredStitchingDirection(Dictionary<RowCol, TileStitchingInfo> dict, int row, int startGroup, int endGroup)
    {
      for (int i = startGroup; i <= endGroup; i++)
      {
        TileStitchingInfo tileStitchingInfo;
        dict.TryGetValue(new RowCol(row, i), out tileStitchingInfo);
        if (tileStitchingInfo.GetHighestRankStitchingDirection() == TileStitchingInfo.StitchingDirection.ToTop ||
            tileStitchingInfo.GetHighestRankStitchingDirection() == TileStitchingInfo.StitchingDirection.ToBottom)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Moves ToTop to the front of a ranking and keeps the other directions in their previous
    /// relative order; for example, LeftRightTopBottom becomes Top, Left, Right, Bottom. Returns
    /// false with the default value for rankings that have no top neighbour and for the single
    /// ToTop ranking.
    /// </summary>
    private static bool TryToSwitchToTopPreferred(TileStitchingInfo info, out TileStitchingInfo infoSwitched)
    {
      if (info == TileStitchingInfo.LeftTopRightBottom || info == TileStitchingInfo.LeftRightTopBottom)
      {
        infoSwitched = new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop, TileStitchingInfo.StitchingDirection.ToLeft,
          TileStitchingInfo.StitchingDirection.ToRight, TileStitchingInfo.StitchingDirection.ToBottom);
        return true;
      }

      if (info == TileStitchingInfo.RightTopBottom)
      {
        infoSwitched = new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop, TileStitchingInfo.StitchingDirection.ToRight,
          TileStitchingInfo.StitchingDirection.ToBottom);
        return true;
      }

      if (info == TileStitchingInfo.LeftTopRight)
      {
        infoSwitched = new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop, TileStitchingInfo.StitchingDirection.ToLeft,
          TileStitchingInfo.StitchingDirection.ToRight);
        return true;
      }

      if (info == TileStitchingInfo.LeftTopBottom)
      {
        infoSwitched = new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop, TileStitchingInfo.StitchingDirection.ToLeft,
          TileStitchingInfo.StitchingDirection.ToBottom);
        return true;
      }

      if (info == TileStitchingInfo.LeftTop)
      {
        infoSwitched = new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop, TileStitchingInfo.StitchingDirection.ToLeft);
        return true;
      }

      if (info == TileStitchingInfo.RightTop)
      {
        infoSwitched = new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop, TileStitchingInfo.StitchingDirection.ToRight);
        return true;
      }

      if (info == TileStitchingInfo.TopBottom)
      {
        infoSwitched = new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop, TileStitchingInfo.StitchingDirection.ToBottom);
        return true;
      }

      infoSwitched = default(TileStitchingInfo);

      return false;
    }

    /// <summary>
    /// Maps each of the 15 non-empty neighbour combinations to a ranking. Left leads when present,
    /// otherwise right leads, and a tile with neither ranks top before bottom. The rest of the
    /// order differs per case: left, top and right gives Left, Top, Right, while left, right and
    /// bottom gives Left, Right, Bottom. All four neighbours give LeftRightTopBottom.
    /// </summary>
    private static TileStitchingInfo GetTileStitchingInfo(bool hasNeighborAtLeft, bool hasNeighborAtTop, bool hasNeighborAtRight, bool hasNeighborAtBottom)
    {
      if (hasNeighborAtLeft && hasNeighborAtTop && hasNeighborAtRight && hasNeighborAtBottom)
      {
        return TileStitchingInfo.LeftRightTopBottom;
      }

      if (!hasNeighborAtLeft && hasNeighborAtTop && hasNeighborAtRight && hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToRight, TileStitchingInfo.StitchingDirection.ToTop,
          TileStitchingInfo.StitchingDirection.ToBottom);
      }

      if (hasNeighborAtLeft && hasNeighborAtTop && hasNeighborAtRight && !hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToLeft, TileStitchingInfo.StitchingDirection.ToTop,
          TileStitchingInfo.StitchingDirection.ToRight);
      }

      if (hasNeighborAtLeft && !hasNeighborAtTop && hasNeighborAtRight && hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToLeft, TileStitchingInfo.StitchingDirection.ToRight,
          TileStitchingInfo.StitchingDirection.ToBottom);
      }

      if (hasNeighborAtLeft && hasNeighborAtTop && !hasNeighborAtRight && hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToLeft, TileStitchingInfo.StitchingDirection.ToTop,
          TileStitchingInfo.StitchingDirection.ToBottom);
      }

      if (hasNeighborAtLeft && hasNeighborAtTop && !hasNeighborAtRight && !hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToLeft, TileStitchingInfo.StitchingDirection.ToTop);
      }

      if (!hasNeighborAtLeft && hasNeighborAtTop && hasNeighborAtRight && !hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToRight, TileStitchingInfo.StitchingDirection.ToTop);
      }

      if (!hasNeighborAtLeft && !hasNeighborAtTop && hasNeighborAtRight && hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToRight, TileStitchingInfo.StitchingDirection.ToBottom);
      }

      if (hasNeighborAtLeft && !hasNeighborAtTop && !hasNeighborAtRight && hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToLeft, TileStitchingInfo.StitchingDirection.ToBottom);
      }

      if (hasNeighborAtLeft && !hasNeighborAtTop && !hasNeighborAtRight && !hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToLeft);
      }

      if (!hasNeighborAtLeft && hasNeighborAtTop && !hasNeighborAtRight && !hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop);
      }

      if (!hasNeighborAtLeft && !hasNeighborAtTop && hasNeighborAtRight && !hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToRight);
      }

      if (!hasNeighborAtLeft && !hasNeighborAtTop && !hasNeighborAtRight && hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToBottom);
      }

      if (hasNeighborAtLeft && !hasNeighborAtTop && hasNeighborAtRight && !hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToLeft, TileStitchingInfo.StitchingDirection.ToRight);
      }

      if (!hasNeighborAtLeft && hasNeighborAtTop && !hasNeighborAtRight && hasNeighborAtBottom)
      {
        return new TileStitchingInfo(TileStitchingInfo.StitchingDirection.ToTop, TileStitchingInfo.StitchingDirection.ToBottom);
      }

      // Reached only when all four flags are false; the caller skips cells for which HasNeighbours
      // is false before it gets here.
      throw new InvalidOperationException("Must not end up here (that's impossible!).");
    }

    /// <summary>
    /// Stores the ranking in a single short: the highest rank in bits 0-2, the second in bits 3-5,
    /// the third in 6-8 and the lowest in 9-11. Unused ranks hold Invalid (0), always at the
    /// low-rank end. Equality and hashing compare only this short, so the default struct is the
    /// all-Invalid ranking and works as a dictionary value without extra state.
    /// </summary>
    public struct TileStitchingInfo
    {
      public TileStitchingInfo(StitchingDirection preferredDirHighest)
        : this(preferredDirHighest, StitchingDirection.Invalid, StitchingDirection.Invalid, StitchingDirection.Invalid)
      {
      }

      public TileStitchingInfo(StitchingDirection preferredDirHighest, StitchingDirection preferredDir2)
        : this(preferredDirHighest, preferredDir2, StitchingDirection.Invalid, StitchingDirection.Invalid)
      {
      }

      public TileStitchingInfo(StitchingDirection preferredDirHighest, StitchingDirection preferredDir2, StitchingDirection preferredDir3)
        : this(preferredDirHighest, preferredDir2, preferredDir3, StitchingDirection.Invalid)
      {
      }

      public TileStitchingInfo(StitchingDirection preferredDirHighest, StitchingDirection preferredDir2, StitchingDirection preferredDir3, StitchingDirection preferredDirLowest)
      {
        this.stitchingOrder = ToShort(preferredDirHighest, preferredDir2, preferredDir3, preferredDirLowest);
      }

      /// <summary>
      /// Values 0 to 4 fit into the 3-bit fields of the packed short; a value above 7 would spill
      /// into the next rank's bits.
      /// </summary>
      public enum StitchingDirection : byte
      {
        Invalid = 0,
        ToLeft = 1,
        ToRight = 2,
        ToTop = 3,
        ToBottom = 4
      }

      public short Value
      {
        get { return this.stitchingOrder; }
      }

      public bool HasHighestRankStitchingDirection
      {
        get { return GetHighestRankStitchingDirection() != StitchingDirection.Invalid; }
      }

      public bool Has2ndRankStitchingDirection
      {
        get { return Get2ndRankStitchingDirection() != StitchingDirection.Invalid; }
      }

      public bool Has3rdRankStitchingDirection
      {
        get { return Get3rdRankStitchingDirection() != StitchingDirection.Invalid; }
      }

      public bool HasLowestRankStitchingDirection
      {
        get { return GetLowestRankStitchingDirection() != StitchingDirection.Invalid; }
      }

      private readonly short stitchingOrder;

      public static bool operator==(TileStitchingInfo x, TileStitchingInfo y)
      {
        return x.Value == y.Value;
      }

      public static bool operator!=(TileStitchingInfo x, TileStitchingInfo y)
      {
        return x.Value != y.Value;
      }

      public override bool Equals(object obj)
      {
        // If parameter is null return false.
        if (Object.ReferenceEquals(obj, null) || this.GetType() != obj.GetType())
        {
          return false;
        }

        // Return true if the fields match:
        TileStitchingInfo p = (TileStitchingInfo) obj;
        return Equals(p);
      }

      public bool Equals(TileStitchingInfo other)
      {
        return Value == other.Value;
      }

      public override int GetHashCode()
      {
        return Value.GetHashCode();
      }

      /// <summary>
      /// Valid ranks are 0 (highest) to 3 (lowest); any other rank throws ArgumentException.
      /// Because unused ranks always come last, callers can walk the ranks upward and stop at the
      /// first one missing.
      /// </summary>
      public bool HasStitchingDirectionOfRank(int rank)
      {
        switch (rank)
        {
          case 0: return HasHighestRankStitchingDirection;
          case 1: return Has2ndRankStitchingDirection;
          case 2: return Has3rdRankStitchingDirection;
          case 3: return HasLowestRankStitchingDirection;
        }

        throw new ArgumentException("illegal rank");
      }

      public StitchingDirection GetStitchingDirectionOfRank(int rank)
      {
        switch (rank)
        {
          case 0: return GetHighestRankStitchingDirection();
          case 1: return Get2ndRankStitchingDirection();
          case 2: return Get3rdRankStitchingDirection();
          case 3: return GetLowestRankStitchingDirection();
        }

        throw new ArgumentException("illegal rank");
      }

      public StitchingDirection GetHighestRankStitchingDirection()
      {
        // Masks out one 3-bit field. For example, RightTop packs to 2 | (3 << 3) = 26, so 26 & 7 =
        // 2 (ToRight) and (26 >> 3) & 7 = 3 (ToTop).
        return (StitchingDirection) (this.stitchingOrder & 7);
      }

      public StitchingDirection Get2ndRankStitchingDirection()
      {
        return (StitchingDirection) ((this.stitchingOrder >> 3) & 7);
      }

      public StitchingDirection Get3rdRankStitchingDirection()
      {
        return (StitchingDirection) ((this.stitchingOrder >> 6) & 7);
      }

      public StitchingDirection GetLowestRankStitchingDirection()
      {
        return (StitchingDirection) ((this.stitchingOrder >> 9) & 7);
      }

      /// <summary>
      /// For a rank holding Invalid, this returns false and (-1, -1) instead of throwing. The two
      /// fixed-rank helpers below, by contrast, pass Invalid on to RowColOfPartnerTile and throw.
      /// </summary>
      public bool CalcRowColOfStitchingPartnerWithRank(int rank, RowCol rowCol, out RowCol rowColPartner)
      {
        var stitchingDirection = GetStitchingDirectionOfRank(rank);

        if (stitchingDirection != StitchingDirection.Invalid)
        {
          rowColPartner = RowColOfPartnerTile(stitchingDirection, rowCol);
          return true;
        }

        rowColPartner = new RowCol(-1, -1);
        return false;
      }

      public RowCol CalcRowColOfHighestRankStitchingPartner(RowCol rowCol)
      {
        return RowColOfPartnerTile(GetHighestRankStitchingDirection(), rowCol);
      }

      public RowCol CalcRowColOf2ndRankStitchingDirection(RowCol rowCol)
      {
        return RowColOfPartnerTile(Get2ndRankStitchingDirection(), rowCol);
      }

      /// <summary>
      /// Always prints the highest rank, so the default value prints as Invalid; lower ranks are
      /// appended only when valid, so RightTop prints "ToRight -&gt; ToTop".
      /// </summary>
      public override string ToString()
      {
        var sb = new StringBuilder();

        sb.Append(GetHighestRankStitchingDirection().ToString());

        if (Has2ndRankStitchingDirection)
        {
          sb.AppendFormat(" -> {0}", Get2ndRankStitchingDirection().ToString());
        }

        if (Has3rdRankStitchingDirection)
        {
          sb.AppendFormat(" -> {0}", Get3rdRankStitchingDirection().ToString());
        }

        if (HasLowestRankStitchingDirection)
        {
          sb.AppendFormat(" -> {0}", GetLowestRankStitchingDirection().ToString());
        }

        return sb.ToString();
      }

      /// <summary>
      /// Turns a direction into the adjacent cell through RowCol's one-step moves; Invalid, or any
      /// other value, throws InvalidOperationException.
      /// </summary>
      private static RowCol RowColOfPartnerTile(StitchingDirection direction, RowCol rowCol)
      {
        switch (direction)
        {
          case StitchingDirection.ToRight:
            return rowCol.MoveRightOneColumn();
          case StitchingDirection.ToLeft:
            return rowCol.MoveLeftOneColumn();
          case StitchingDirection.ToBottom:
            return rowCol.MoveDownOneRow();
          case StitchingDirection.ToTop:
            return rowCol.MoveUpOneRow();
        }

        throw new InvalidOperationException("Illegal Stitching-direction.");
      }

      private static short ToShort(StitchingDirection preferredDirHighest, StitchingDirection preferredDir2, StitchingDirection preferredDir3, StitchingDirection preferredDirLowest)
      {
        // Each direction is shifted into its own 3-bit slot. The largest possible result is 4 + 32
        // + 256 + 2048 = 2340, so the cast to short keeps every bit.
        short order = (short) ((byte) preferredDirHighest | ((byte) preferredDir2 << 3) | ((byte) preferredDir3 << 6) | ((byte) preferredDirLowest << 9));
        return order;
      }

      /// <summary>
      /// Named rankings, with directions listed in rank order. They are compared with == in the
      /// planning code, which works because GetTileStitchingInfo builds the same packed values for
      /// the same neighbour sets.
      /// </summary>
      public static TileStitchingInfo LeftTopRightBottom = new TileStitchingInfo(StitchingDirection.ToLeft, StitchingDirection.ToTop, StitchingDirection.ToRight,
        StitchingDirection.ToBottom);

      public static TileStitchingInfo LeftRightTopBottom = new TileStitchingInfo(StitchingDirection.ToLeft, StitchingDirection.ToRight, StitchingDirection.ToTop,
        StitchingDirection.ToBottom);

      public static TileStitchingInfo RightTopBottom = new TileStitchingInfo(StitchingDirection.ToRight, StitchingDirection.ToTop, StitchingDirection.ToBottom);

      public static TileStitchingInfo LeftTopRight = new TileStitchingInfo(StitchingDirection.ToLeft, StitchingDirection.ToTop, StitchingDirection.ToRight);

      public static TileStitchingInfo LeftTopBottom = new TileStitchingInfo(StitchingDirection.ToLeft, StitchingDirection.ToTop, StitchingDirection.ToBottom);

      public static TileStitchingInfo LeftTop = new TileStitchingInfo(StitchingDirection.ToLeft, StitchingDirection.ToTop);

      public static TileStitchingInfo RightTop = new TileStitchingInfo(StitchingDirection.ToRight, StitchingDirection.ToTop);

      public static TileStitchingInfo TopBottom = new TileStitchingInfo(StitchingDirection.ToTop, StitchingDirection.ToBottom);

      public static TileStitchingInfo RightBottom = new TileStitchingInfo(StitchingDirection.ToRight, StitchingDirection.ToBottom);
    }
  }
}
