/*
 * Appends each region of a Regions2d to the Regions list of every tile its bounding rectangle
 * touches. The tile row and column are found by integer division of the rectangle's edges by the
 * tile height and width, so a region spanning several tiles is appended to each of them.
 * SplitRegions works through the regions one after another. SplitRegionsAsParallel runs the
 * sub-lists returned by SubDivide on Parallel LINQ workers. Both lock a tile's Regions while
 * appending, so concurrent appends to the same tile are serialized.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix.Primitives;


namespace Zenlelio.Micro.Analyzing.Processing
{
  /// <summary>
  /// Helper class for split the regions to tiles
  /// </summary>
  internal static class LabelRegions_Helper
  {
    ////     
    /// <summary>
    /// Split the regions to tiles
    /// </summary>
    public static void SplitRegions(Regions2d regs,
      AnalysisImageTileCollection tiles)
    {
      AnalysisImageTile[,] tilesXY = tiles.GetTiles();
      int tileWidth = tiles.TileWidth;
      int tileHeight = tiles.TileHeight;

      int countReg = regs.Count;
      for (int ic = 0; ic < countReg; ic++)
      {
        Region2d reg = regs.Regions[ic];

        int left;
        int top;
        int width;
        int height;
        reg.GetBoundingRectangle(out left, out top, out width, out height);

        // right and bottom are one past the last pixel. With tileWidth 512, left 500 and width 12,
        // right is 512, so xit1 is taken from the last pixel 511 and stays 0.
        int right = left + width;
        int bottom = top + height;

        int xit0 = left / tileWidth;
        int xit1 = (right - 1) / tileWidth;
        int yit0 = top / tileHeight;
        int yit1 = (bottom - 1) / tileHeight;

        // A region inside one tile is appended once, without the nested loops.
        if (xit0 == xit1 && yit0 == yit1)
        {
          AnalysisImageTile tile = tilesXY[yit0, xit0];
          // Grid cells holding null are skipped.
          if (tile != null)
          {
              var regions = tile.Regions;
              lock (regions)
              {
                  regions.Append(reg);
              }
          }

          continue;
        }

        for (int yi = yit0; yi <= yit1; yi++)
        {
          for (int xi = xit0; xi <= xit1; xi++)
          {
            AnalysisImageTile tile = tilesXY[yi, xi];
            if (tile != null)
            {
                var regions = tile.Regions;
                lock (regions)
                 {
                  regions.Append(reg);
                 }
            }
          }
        }

      }
    }

    ////     
    /// <summary>
    /// Split the regions to tiles as par
    /// </summary>
    public static void SplitRegionsAsParallel(Regions2d regions,
      AnalysisImageTileCollection tiles)
    {
      AnalysisImageTile[,] tilesXY = tiles.GetTiles();
      int tileWidth = tiles.TileWidth;
      int tileHeight = tiles.TileHeight;
        
      // opimized version for reccolections over tiles 070314
      List<Regions2d> rr = regions.SubDivide();

      int countx = tiles.CountX;
      int county = tiles.CountY;

    ParallelQuery<Regions2d> parr = from x in rr.AsParallel()
                                    select x;

    // Workers finish in no fixed order, so the order of regions in a tile's list can differ from
    // run to run.
    parr.ForAll(
    (regs) =>
    {
        int countReg = regs.Count;
        for (int ic = 0; ic < countReg; ic++)
        {
            Region2d reg = regs.Regions[ic];

            int left;
            int top;
            int width;
            int height;
            reg.GetBoundingRectangle(out left, out top, out width, out height);

            int right = left + width;
            int bottom = top + height;

            int xit0 = left / tileWidth;
            int xit1 = (right - 1) / tileWidth;
            int yit0 = top / tileHeight;
            int yit1 = (bottom - 1) / tileHeight;

            if (xit0 == xit1 && yit0 == yit1)
            {
                AnalysisImageTile tile = tilesXY[yit0, xit0];
                if (tile != null)
                {
                    var regionsX = tile.Regions;
                    // Several workers can append to the same tile at once, so the lock guards each
                    // append.
                    lock (regionsX)
                    {
                        regionsX.Append(reg);
                    }
                }

                continue;
            }

            for (int yi = yit0; yi <= yit1; yi++)
            {
                for (int xi = xit0; xi <= xit1; xi++)
                {
                    AnalysisImageTile tile = tilesXY[yi, xi];
                    if (tile != null)
                    {
                        var regionsY = tile.Regions;
                        lock (regionsY)
                        {
                            regionsY.Append(reg);
                        }
                    }
                }
            }

        }
        
        return;
    }); 
    }
  }
}
