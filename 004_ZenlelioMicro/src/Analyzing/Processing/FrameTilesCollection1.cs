/*
 * Builds the tile grid for a measure frame and wraps the resulting FrameTiles1 in a one-entry
 * list. The frame's Roi is widened by twice the overlap through Common.Inflate with clipRect and
 * tiled in Image2dTileMode.Size with tileSize. The tiles go to the FrameTiles1 constructor that
 * skips roi selection.
 */
using System.Collections.Generic;
using System.Windows;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Processing
{
    /// <summary>
    /// Coolection of frame tiles
    /// </summary>
    internal class FrameTilesCollection1 : List<FrameTiles1>
    {
        /// <summary>Constructor </summary>
        public FrameTilesCollection1(
          MeasureFrame measureFrame,
          Int32Rect clipRect,
          long tileSize,
          int overlap)
        {
          int inflate = 2 * overlap;
          Int32Rect roi = measureFrame.Roi;
          roi = Common.Inflate(roi, clipRect, inflate);

          AnalysisImageTileCollection tiles = new AnalysisImageTileCollection
              (CyriTix.Primitives.Image2dTileMode.Size,
               roi, tileSize);


          FrameTiles1 ft = new FrameTiles1(measureFrame, clipRect, tiles, overlap);
          this.Add(ft);
      }
    }
}
