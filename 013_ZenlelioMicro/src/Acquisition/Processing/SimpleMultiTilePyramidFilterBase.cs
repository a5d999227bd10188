/*
 * Plans and tracks an image pyramid over a tiled scan and records statistics about it. Before a
 * run starts, the scan's tiles are converted to pixel rectangles, and the first tile becomes the
 * anchor. Every tile's area is widened by the calibrated camera rotation range and the stage
 * jitter. Level 0 pyramid tiles are then linked to the scan tiles they overlap, and each higher
 * level is linked to the level below it. Subclasses supply how items are added and how processing
 * finishes. They use the shared task queue, the collect managers and the counters.
 * PyramidStitchingQualityInfo gathers L2 error statistics from several threads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Acquisition.Tiles;
using ILog2 = Zenlelio.Micro.Diagnostics.ILog2;
using Log4NetWrapper = Zenlelio.Micro.Diagnostics.Log4NetWrapper;
using Size = System.Windows.Size;
using Zenlelio.Micro.Scripting;


namespace Zenlelio.Micro.Acquisition.Processing
{
   /// <summary>
   /// Collects running mean and standard deviation of absolute and relative per-pixel L2 errors,
   /// plus a pixel total, and can be filled from several threads at once.
   /// </summary>
   public class PyramidStitchingQualityInfo
   {
      /// <summary>
      /// Guards both RunningStat instances. totalPixels is updated with Interlocked instead.
      /// </summary>
      private readonly object lockObject = new object();
      private readonly RunningStat errorL2PerPixel;
      private readonly RunningStat relativeErrorL2PerPixel;
      private long totalPixels;


      public PyramidStitchingQualityInfo()
      {
         errorL2PerPixel = new RunningStat();
         relativeErrorL2PerPixel = new RunningStat();
         totalPixels = 0;
      }


      /// <summary>
      /// Used only by Clone, which passes in copies of the statistics taken while holding the lock.
      /// </summary>
      private PyramidStitchingQualityInfo(RunningStat errorL2,
                                          RunningStat relativeErrorL2,
                                          Int64 totalPixels)
      {
         errorL2PerPixel = errorL2;
         relativeErrorL2PerPixel = relativeErrorL2;
         this.totalPixels = totalPixels;
      }


      /// <summary>
      /// Writes a header and then, for each tuple, its bounds label followed by that entry's
      /// ToInformalString block.
      /// </summary>
      public static String StitchingQualitiesInfoToToInformalString(IEnumerable<Tuple<String, PyramidStitchingQualityInfo>> stitchingQualities)
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendLine("STICHING-QUALITY" );
         sb.AppendLine("----------------");

         foreach (var item in stitchingQualities)
         {
            sb.AppendFormat("Bounds={0}", item.Item1);
            sb.Append(Environment.NewLine);
            sb.Append(item.Item2.ToInformalString());
         }
         return sb.ToString();
      }

      /// <summary>
      /// Each error is pushed only when its own valid flag is set. The pixel count is always added,
      /// so pixels from results with no valid error still count toward the total.
      /// </summary>
      public void AddTileCompositDifferenceResult(TileCompositDifferenceResult result)
      {
         if (result.ErrorL2PerPixelValid || result.IsRelativeErrorL2PerPixelValid)
         {
            lock (lockObject)
            {
               if (result.ErrorL2PerPixelValid)
               {
                  errorL2PerPixel.Push(result.ErrorL2PerPixel);
               }
               if (result.IsRelativeErrorL2PerPixelValid)
               {
                  relativeErrorL2PerPixel.Push(result.RelativeErrorL2PerPixel);
               }
            }
         }
         // Runs outside the lock, so the total can be ahead of the statistics for a moment.
         Interlocked.Add(ref totalPixels, result.PixelCount);
      }

      /// <summary>
      /// Returns only the mean, which is NaN when no valid result has been added.
      /// </summary>
      public double GetErrorL2PerPixel()
      {
         double mean, stdDev;
         GetErrorL2PerPixel(out mean, out stdDev);
         return mean;
      }

      public double GetRelativeErrorL2PerPixel()
      {
         double mean, stdDev;
         GetRelativeErrorL2PerPixel(out mean, out stdDev);
         return mean;
      }

      /// <summary>
      /// Reads mean and standard deviation under the lock, so both values come from the same set of
      /// samples.
      /// </summary>
      public void GetErrorL2PerPixel(out double mean, out double stdDev)
      {
         lock (lockObject)
         {
            GetFromRunningStat(errorL2PerPixel, out mean, out stdDev);
         }
      }

      public void GetRelativeErrorL2PerPixel(out double mean, out double stdDev)
      {
         lock (lockObject)
         {
            GetFromRunningStat(relativeErrorL2PerPixel, out mean, out stdDev);
         }
      }

      public long GetTotalPixels()
      {
         return Interlocked.Read(ref totalPixels);
      }

      /// <summary>
      /// Copies both statistics and the pixel total while holding the lock, giving a consistent
      /// snapshot that later additions do not change.
      /// </summary>
      public PyramidStitchingQualityInfo Clone()
      {
         PyramidStitchingQualityInfo retVal;
         lock (lockObject)
         {
            retVal = new  PyramidStitchingQualityInfo(errorL2PerPixel.Clone(), relativeErrorL2PerPixel.Clone(), totalPixels);
         }
         return retVal;
      }

      /// <summary>
      /// Each statistic and the total are read in separate calls, so results added in between can
      /// appear in some lines and not in others. A NaN mean, meaning no samples, is shown as N/A.
      /// </summary>
      public string ToInformalString()
      {
         StringBuilder sb = new StringBuilder();

         sb.AppendFormat(" L2-norm (per pixel) : ");
         double mean;
         double stdDev;
         GetErrorL2PerPixel(out mean, out stdDev);
         if (!Double.IsNaN(mean))
         {
            sb.AppendFormat("{0} std.dev. {1}", mean, stdDev);
         }
         else
         {
            sb.Append("N/A");
         }
         sb.Append(Environment.NewLine);

         sb.AppendFormat(" relative L2-norm (per pixel) : ");
         GetRelativeErrorL2PerPixel(out mean, out stdDev);
         if (!Double.IsNaN(mean))
         {
            sb.AppendFormat("{0} std.dev. {1}", mean, stdDev);
         }
         else
         {
            sb.Append("N/A");
         }
         sb.Append(Environment.NewLine);

         sb.AppendFormat(" total pixels: {0:n0}", GetTotalPixels());
         sb.Append(Environment.NewLine);
         return sb.ToString();
      }



      /// <summary>
      /// With zero samples, both outputs are NaN rather than a value computed from an empty set.
      /// </summary>
      private static void GetFromRunningStat(RunningStat stat,
                                             out double mean,
                                             out double stdDev)
      {
         if (stat.NumberOfDataValues > 0)
         {
            mean = stat.GetMean();
            stdDev = stat.GetStandardDeviation();
         }
         else
         {
            mean = stdDev = Double.NaN;
         }
      }


      private void Clear()
      {
         errorL2PerPixel.Clear();
         relativeErrorL2PerPixel.Clear();
         totalPixels = 0;
      }
   }


   /// <summary>
   /// Base for pyramid filters. PrepareStartCore builds the dependency managers from TileRegion,
   /// TotalMagnification, ImagePixelDistance and the stitching calibration, so all of these must be
   /// set before start. StopCore clears the managers again.
   /// </summary>
   public abstract class SimpleMultiTilePyramidFilterBase : SourceProcessingFilterBase, ITransformProcessingFilter,
                                                            IParamSingleTileRegionDefinition, IParamStitchingCalibration
   {
      /// <summary>
      /// Side length in pixels passed to every pyramid rectangle builder.
      /// </summary>
      public const int PyramidTileLength = 2048;


      private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(SimpleMultiTilePyramidFilter));
      private readonly TaskQueueHelper<DataItemsWrapperInternal> taskQueueHelper;
      private StitchingCalibrationInfo2 stitchingParameters = new StitchingCalibrationInfo2();
      /// <summary>
      /// Links each level 0 pyramid rectangle to the scan indices of the widened tiles it overlaps.
      /// </summary>
      private ProcessingItemCollectManager2Layer0 tilesManager0;
      /// <summary>
      /// Entry i handles pyramid level i + 1, whose rectangles depend on the level i rectangles
      /// they overlap.
      /// </summary>
      private ProcessingItemCollectManager<Rectangle, Rectangle>[] tilesManagers;
      private readonly Statistics statistics = new Statistics();
      private bool enableExcessiveLogging = false;
      private int purgeAfterNRows = 0;
      private int tilingMode = 0;
      private bool calcStitchQualityInfo = false;
      private StitchingQualityStoreInternal qualityStoreInternal;
      /// <summary>
      /// Stored as a byte so that it can be read and written with Thread.VolatileRead and
      /// Thread.VolatileWrite.
      /// </summary>
      private byte isDone = 0;


      /// <summary>
      /// A null scheduler gives a queue helper built with its default constructor instead of one
      /// bound to the given scheduler.
      /// </summary>
      public SimpleMultiTilePyramidFilterBase(string filterName, LimitedConcurrencyLevelTaskScheduler scheduler)
         : base(filterName)
      {
         taskQueueHelper = scheduler != null ? new TaskQueueHelperLimitConcurrencyLevel<DataItemsWrapperInternal>(scheduler) : new TaskQueueHelperLimitConcurrencyLevel<DataItemsWrapperInternal>();
      }


      public bool IsDone
      {
         get { return (Thread.VolatileRead(ref isDone) != 0); }
         set { Thread.VolatileWrite(ref isDone, value ? ((byte) 1) : ((byte) 0)); }
      }


      public int ProposedWaitTime { get; private set; }


      public StitchingCalibrationInfo2 StitchingCalibrationInfo
      {
         get { return stitchingParameters; }
         set { stitchingParameters = value; }
      }

      public bool EnableExcessiveLogging
      {
         get { return enableExcessiveLogging; }
         set { enableExcessiveLogging = value; }
      }

      public bool CalculateStitchQualityInfo
      {
         get { return calcStitchQualityInfo; }
         set { calcStitchQualityInfo = value; }
      }

      public int PurgeAfterNRows
      {
         get { return purgeAfterNRows; }
         set { purgeAfterNRows = value; }
      }

      /// <summary>
      /// Purging is on only for a positive row count. Zero or a negative value disables it.
      /// </summary>
      public bool PurgeValid
      {
         get { return PurgeAfterNRows > 0; }
      }

      public int NumberOfPendingTasks
      {
         get { return taskQueueHelper.GetNumberOfPendingTasks(); }
      }

      public int TilingMode
      {
         get { return tilingMode; }
         set { tilingMode = value; }
      }

      /// <summary>
      /// Null until a run starts with CalculateStitchQualityInfo set. Otherwise it keeps the value
      /// it already had.
      /// </summary>
      public StitchingQualityStoreInternal StitchingQualityStore
      {
         get { return  this.StitchingQualityStoreInternal; }
      }

      protected static ILog2 Log
      {
         get { return log; }
      }


      protected TaskQueueHelper<DataItemsWrapperInternal> TaskQueueHelper
      {
         get { return taskQueueHelper; }
      }


      protected ProcessingItemCollectManager2Layer0 TilesManager0
      {
         get { return tilesManager0; }
      }


      protected ProcessingItemCollectManager<Rectangle, Rectangle>[] TilesManagers
      {
         get { return tilesManagers; }
      }


      /// <summary>
      /// One more than the number of upper-level managers, because level 0 is handled by
      /// tilesManager0.
      /// </summary>
      protected int NumberOfPyramidLayers
      {
         get { return tilesManagers.Length + 1; }
      }


      protected StitchingQualityStoreInternal StitchingQualityStoreInternal
      {
          get { return qualityStoreInternal; }
      }
      

      /// <summary>
      /// Passed only to the TilingMode 0 pyramid builder, so overriding it has no effect in modes 1
      /// and 2.
      /// </summary>
      protected virtual int ExtraAlignment
      {
         get { return 0; }
      }


      /// <summary>
      /// Resets the done flag, queue and counters before building the managers. Building the
      /// managers throws InvalidOperationException when the tile region or magnification is
      /// missing.
      /// </summary>
      protected override void PrepareStartCore()
      {
         
         base.PrepareStartCore();
         IsDone = false;
         taskQueueHelper.Initialize();
         statistics.Reset();
         InitializeTilesManager();
         if (CalculateStitchQualityInfo)
         {
             qualityStoreInternal = new StitchingQualityStoreInternal();
         }
      }


      /// <summary>
      /// Cancelling stops and waits for queued tasks. Otherwise the subclass's FinishProcessing
      /// handles the remaining work. The log line needs tilesManager0, so a start must have come
      /// first. The managers are then cleared, and the next start rebuilds them.
      /// </summary>
      protected override void StopCore(bool cancelPending)
      {
         if (cancelPending)
         {
            TaskQueueHelper.CancelTasks();
            TaskQueueHelper.WaitUntilAllTasksDone();
            TaskQueueHelper.WaitUntilAllTasksDone();
         }
         else
         {
            FinishProcessing();
         }

         log.DebugFormat("Stopping completed -> \"{0}\".", tilesManager0.ToString() );

         tilesManager0 = null;
         tilesManagers = null;

         base.StopCore(cancelPending);
      }


      /// <summary>
      /// Returns a list, so the widened rectangles are computed once here and not again on each
      /// enumeration. Each tile keeps its location and scan index, and only its rectangle is
      /// replaced.
      /// </summary>
      private static List<TilePositionInfo> PreProcessTilesWithStitchingInfo(IEnumerable<TilePositionInfo> tilePixelPositions,
                                                                             StitchingCalibrationInfo2 stitchCalibration,
                                                                             int anchorTileColumn,
                                                                             int anchorTileRow,
                                                                             int anchorTilePosX,
                                                                             int anchorTilePosY,
                                                                             int cameraImageWidth,
                                                                             int cameraImageHeight,
                                                                             double overlapX,
                                                                             double overlapY)
      {
         if (log.IsDebugEnabled)
         {
            log.DebugFormat("Stitch-Calibration: {0}", stitchCalibration.ToString());
            log.DebugFormat("Enlarge tiles: rotation={0} +{1} -{2} deg. (width={3} height={4} Min->{5} Max->{6}",
                            stitchCalibration.CameraRotationInDegree,
                            stitchCalibration.CameraRotationPlusErrorInDegree,
                            stitchCalibration.CameraRotationMinusErrorInDegree,
                            cameraImageWidth, cameraImageHeight,
                            new TileUtils.DeltasForCameraRotation(stitchCalibration.CameraRotationMin, cameraImageWidth, cameraImageHeight, overlapX, overlapY).ToString(),
                            new TileUtils.DeltasForCameraRotation(stitchCalibration.CameraRotationMax, cameraImageWidth, cameraImageHeight, overlapX, overlapY).ToString());
         }

         return tilePixelPositions.Select((tile) =>
                                                                new TilePositionInfo(
                                                                  CalculateEnlargedRectangle(tile, stitchCalibration, anchorTileColumn, anchorTileRow,
                                                                                             anchorTilePosX, anchorTilePosY,
                                                                                             cameraImageWidth, cameraImageHeight, overlapX, overlapY),
                                                                  tile.Location, tile.ScanIndex)).ToList();
      }

      /// <summary>
      /// Places the tile twice relative to the anchor, once for each end of the calibrated rotation
      /// range, and takes the union of the two rectangles. It then widens the union on each side by
      /// the jitter, which grows with the tile's column and row distance from the anchor.
      /// </summary>
      private static Rectangle CalculateEnlargedRectangle(TilePositionInfo tile, StitchingCalibrationInfo2 stitchCalibration,
                                                          int anchorTileColumn, int anchorTileRow, int anchorTilePosX, int anchorTilePosY,
                                                          int cameraImageWidth, int cameraImageHeight, double overlapX, double overlapY)
      {
         TileUtils.DeltasForCameraRotation deltasMin = new TileUtils.DeltasForCameraRotation(stitchCalibration.CameraRotationMax,
                                                                                             cameraImageWidth,
                                                                                             cameraImageHeight,
                                                                                             overlapX, overlapY);
         TileUtils.DeltasForCameraRotation deltasMax = new TileUtils.DeltasForCameraRotation(stitchCalibration.CameraRotationMin,
                                                                                             cameraImageWidth,
                                                                                             cameraImageHeight,
                                                                                             overlapX, overlapY);
         int columnDelta = tile.Column - anchorTileColumn;
         int rowDelta = tile.Row - anchorTileRow;
         // With the anchor at (0,0) and the tile at column 3, row 2, the offsets come from a
         // column delta of 3 and a row delta of 2. The anchor tile itself has deltas of 0.
         Rect r1  = new Rect(anchorTilePosX + deltasMin.CalculateXOffset(columnDelta, rowDelta),   // position calculated by rotation
                             anchorTilePosY + deltasMin.CalculateYOffset(columnDelta, rowDelta),
                             tile.Rectangle.Width, tile.Rectangle.Height);

         Rect r2 = new Rect(anchorTilePosX + deltasMax.CalculateXOffset(columnDelta, rowDelta),      // position calculated by rotation
                            anchorTilePosY + deltasMax.CalculateYOffset(columnDelta, rowDelta),
                            tile.Rectangle.Width, tile.Rectangle.Height);

         Rect rU = Rect.Union(r2, r1);

         // Worked example: a column delta of 3 with 1.5 px left-right jitter, plus a row delta of
         // 2 with 0.5 px top-bottom X jitter, gives 3*1.5 + 2*0.5 = 5.5 px. X then moves 5.5 left
         // and the width grows by 11.
         double deltaXPerColumn = (Math.Abs(columnDelta))*stitchCalibration.CalculateJitterXLeftRightInPixels(overlapX);
         double deltaXPerRow = (Math.Abs(rowDelta))*stitchCalibration.CalculateJitterXTopBottomInPixels(cameraImageWidth);

         double deltaYPerRow = (Math.Abs(rowDelta))*stitchCalibration.CalculateJitterYTopBottomInPixels(overlapY);
         double deltaYPerColumn = (Math.Abs(columnDelta))*stitchCalibration.CalculateJitterYLeftRightInPixels(cameraImageHeight);

         // The margin is subtracted from the position and added twice to the size, so the
         // rectangle grows equally on both sides.
         rU.X -= (deltaXPerColumn + deltaXPerRow);
         rU.Width += 2*(deltaXPerColumn + deltaXPerRow);

         rU.Y -= (deltaYPerRow + deltaYPerColumn);
         rU.Height += 2*(deltaYPerRow + deltaYPerColumn);
         

         // Convert.ToInt32 rounds each double to the nearest integer, with halves going to the
         // even value. Left and Width are rounded separately, so the right edge can move by one
         // pixel.
         Rectangle r = new Rectangle(Convert.ToInt32(rU.Left), Convert.ToInt32(rU.Top), Convert.ToInt32(rU.Width), Convert.ToInt32(rU.Height));
         if (log.IsDebugEnabled) log.DebugFormat("Enlarge col={0} row={1} orig: {2}  enlarged: {3}",tile.Column, tile.Row, tile.Rectangle.ToString(), r.ToString());
         return r;      
      }

      /// <summary>
      /// Returns a deferred query of the scan indices of the widened tiles that overlap the pyramid
      /// rectangle. It is evaluated each time the result is enumerated. A rectangle with no
      /// overlapping tile yields an empty sequence.
      /// </summary>
      private static IEnumerable<int> AssociateLevel0WithLevel1Rects(Rectangle pyramidrect,
                                                                     IEnumerable<TilePositionInfo> tilePositionsPrepared)
      {
         var intersecting = tilePositionsPrepared.Where((tile) => (tile.Rectangle.IntersectsWith(pyramidrect)));

         return intersecting.Select((tile) => (tile.ScanIndex));
      }
	  
      /// <summary>
      /// Checks the required parameters, rejecting a magnification that is zero, negative or NaN,
      /// before building the managers.
      /// </summary>
      private void InitializeTilesManager()
      {
         if (this.TileRegion == null)
         {
            throw new InvalidOperationException("TileRegions not set!");
         }
         if (TotalMagnification <= 0 || Double.IsNaN(TotalMagnification))
         {
            throw new InvalidOperationException("TotalMagnifications not set!");
         }
         InitializeTilesManager(this.TileRegion, TotalMagnification, ImagePixelDistance);
      }


      private void InitializeTilesManager(ITileRegionInfo tileRegion, double totalMagnification, Size imagePixelDistance)
      {
         // Pixel rectangles of every scan tile, in scan order, each with its column, row and scan
         // index.
         var tilePositionsPixel = BaseUtils.TileRegionToPixelBasedRectangles(tileRegion, totalMagnification, imagePixelDistance);

         if (log.IsDebugEnabled)
         {
            StringBuilder sb = new StringBuilder();
            foreach (var tilePosition in tilePositionsPixel)
            {
               sb.AppendFormat("M={0} C/R={3},{4} X={1} Y={2}  ;  ", tilePosition.ScanIndex, tilePosition.Rectangle.Left, tilePosition.Rectangle.Top, tilePosition.Column, tilePosition.Row);
            }
            log.Debug(sb.ToString());
         }

         // The first tile is the anchor. Its size is used as the camera image size, and the
         // overlap fraction is scaled by it. For example, an overlap of 0.1 on a 2000 px wide tile
         // gives an X overlap of 200 px.
         var anchorTile = tilePositionsPixel.FirstOrDefault();

         var tilePositionsPreProcessed = PreProcessTilesWithStitchingInfo(tilePositionsPixel, StitchingCalibrationInfo,
                                                                          anchorTile.Column, anchorTile.Row,
                                                                          anchorTile.Rectangle.Left, anchorTile.Rectangle.Top,
                                                                          anchorTile.Rectangle.Width, anchorTile.Rectangle.Height,
                                                                          TileRegion.Overlap*anchorTile.Rectangle.Width,
                                                                          TileRegion.Overlap*anchorTile.Rectangle.Height);


         // The pyramid is laid out from the scan rectangles before widening. Only the level 0
         // dependencies use the widened rectangles, so a pyramid tile also waits for neighbouring
         // scan tiles that might reach into it.
         var pyramidRects1 = tilePositionsPixel.Select((tile) =>
                                                       (tile.Rectangle)).ToList();

		 List<List<Rectangle>> scanlayers;
		 // Mode 1 enlarges uneven tiles and mode 2 shrinks them. Any other value, including 0,
		 // uses the option-based builder with ExtraAlignment.
		 switch (TilingMode)
         {
            case 1: 
			{
				log.Info("TilingMode 1 selected.");
				scanlayers = PyramidUtils.BuildPyramidRectangleList3(pyramidRects1, PyramidTileLength, PyramidUtils.PyramidBuildMode.EnlargeUnevenTiles);
				break;
			}
            case 2: 
            {
				log.Info("TilingMode 2 selected.");
				scanlayers = PyramidUtils.BuildPyramidRectangleList3(pyramidRects1, PyramidTileLength, PyramidUtils.PyramidBuildMode.ShrinkUnevenTiles);
				break;
			}

            default:
            {
				log.Info("TilingMode 0 selected.");
				scanlayers = PyramidUtils.BuildPyramidRectangleList2(pyramidRects1, new PyramidUtils.PyramidBuildOptions(PyramidTileLength, true, ExtraAlignment) );
				break;
			}
         }

         // The first list holds the level 0 pyramid rectangles. Its manager also gets the purge
         // threshold, which is -1 when purging is off.
         var scan0 = scanlayers.First();
         tilesManager0 = new ProcessingItemCollectManager2Layer0(CalcNumberOfPixelsForPurge());
         var dependenciesLayer0 = scan0.Select((r) =>
                                     new Tuple<Rectangle, IEnumerable<int>>(r, AssociateLevel0WithLevel1Rects(r, tilePositionsPreProcessed)));

         tilesManager0.Initialize(dependenciesLayer0);

         // Erstell die einzeilnen Rectlisten für jeden einzelnen Pyramiden-Level manager
         tilesManagers = new ProcessingItemCollectManager<Rectangle, Rectangle>[ scanlayers.Count - 1 ];
         // Each upper-level rectangle depends on every rectangle of the level directly below it
         // that it overlaps. With only one pyramid level, the array is empty.
         for (int i = 1; i < scanlayers.Count; ++i)
         {
            var rects = scanlayers[i];
            var lower = scanlayers[i - 1];
            var tilesManagerx = new ProcessingItemCollectManager<Rectangle, Rectangle>();
            var dependencies = rects.Select((r) => new Tuple<Rectangle, IEnumerable<Rectangle>>(r, lower.Where(r.IntersectsWith)));
            tilesManagerx.Initialize(dependencies);
            tilesManagers[i-1] = tilesManagerx;
         }
      }


      /// <summary>
      /// Converts the row count into a pixel height using the anchor tile's height. For example, 3
      /// rows of 1500 px tiles give 4500. The tile rectangles are computed again here from the same
      /// parameters.
      /// </summary>
      private int CalcNumberOfPixelsForPurge()
      {
         if (!PurgeValid)
         {
            return -1;
         }
         var tilePositionsPixel = BaseUtils.TileRegionToPixelBasedRectangles(this.TileRegion, TotalMagnification, ImagePixelDistance);
         TilePositionInfo anchorTile = tilePositionsPixel.FirstOrDefault();

         return PurgeAfterNRows * anchorTile.Rectangle.Height;
      }


      #region IParamRoiDefinition Members

      public double TotalMagnification { get; set; }
      public Size ImagePixelDistance { get; set; }
      public ITileRegionInfo TileRegion { get; set; }
      public BackgroundFillType BackgroundFillMethod { get; set; }

      public StitchingCalibrationInfo StitchingCalibration { get; set; }

      #endregion
      

      /// <summary>
      /// Enumerating the dependencies here runs their deferred intersection queries. Each pyramid
      /// tile is written with its scan indices on the following line.
      /// </summary>
      private static void LogDependenciesLayer0(IEnumerable<Tuple<Rectangle, IEnumerable<int>>> dependeciesLevel0)
      {
         StringBuilder sb = new StringBuilder();
         sb.Append("TileList for Pyramid-Level 0\r\n");
         sb.Append("----------------------------\r\n");

         foreach (var dependee in dependeciesLevel0)
         {
            sb.AppendFormat("Pyramid-Tile: {0}\r\n", dependee.Item1.ToString());
            foreach (var lis in dependee.Item2)
            {
               sb.Append(Convert.ToString(lis));
               sb.Append(" ");
            }
            sb.Append("\r\n");
         }

         log.Debug(sb.ToString());
      }


      private static void LogTilesManagerLevel0Table(ProcessingItemCollectManager<int, Rectangle> tilesManager)
      {
         LogTilesManagerTable(tilesManager, 0);
      }


      private static void LogTilesManagerUpperLevelTable(ProcessingItemCollectManager<Rectangle, Rectangle> tilesManager,
                                                         int level)
      {
         LogTilesManagerTable(tilesManager, level);
      }


      /// <summary>
      /// Generic, so the level 0 and upper-level managers share the same log layout.
      /// </summary>
      private static void LogTilesManagerTable<TWaitForId, TCollectionId>(ProcessingItemCollectManager<TWaitForId, TCollectionId> tilesManager,
                                                                          int level)
      {
         StringBuilder sb = new StringBuilder();
         sb.AppendFormat("TileList for Pyramid-Level {0}:{1}", level, Environment.NewLine);
         sb.AppendFormat("============================={0}", Environment.NewLine);
         sb.Append(tilesManager.GetTableAsInformalString());

         log.Debug(sb.ToString());
      }

      protected Statistics StatisticsObj
      {
         get { return statistics; }
      }

      /// <summary>
      /// One unit of queued work: a pyramid tile rectangle together with the processing items
      /// collected for it.
      /// </summary>
      protected class DataItemsWrapperInternal
      {
         public DataItemsWrapperInternal(Rectangle pyramidrectangle, IList<IProcessingItem> dataitems)
         {
            DataItems = dataitems;
            PyramidTileRect = pyramidrectangle;
         }

         public IList<IProcessingItem> DataItems { get; private set; }
         public Rectangle PyramidTileRect { get; private set; }
      }

      /// <summary>
      /// Keeps per-run counters updated with Interlocked and publishes them through live info
      /// items. Those items are static, so every instance writes to the same counters.
      /// </summary>
      protected class Statistics
      {
         private int totalCountProcessingItemsReceived;
         private int itemsInFlightLayer0;
         
         private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(Statistics));

         private static readonly LiveInfoItem NumberOfItemsHeld = LiveInfoItems.Open(LiveInfoCategories.OnlineProcessing, LiveInfoCategories.OnlineProcessingCounters.PyramidizerNumberOfItemsHeldLayer0);
         private static readonly LiveInfoItem NumberOfDistinctItemsHeld = LiveInfoItems.Open(LiveInfoCategories.OnlineProcessing, LiveInfoCategories.OnlineProcessingCounters.PyramidizerNumberOfDistinctItemsHeldLayer0);
         private static readonly LiveInfoItem NumberOfLayer0ItemsReceived = LiveInfoItems.Open(LiveInfoCategories.OnlineProcessing, LiveInfoCategories.OnlineProcessingCounters.PyramidizerNumberOfLayer0ItemsReceived);
         private static readonly LiveInfoItem NumberOfItemsInFlightLayer0 = LiveInfoItems.Open(LiveInfoCategories.OnlineProcessing, LiveInfoCategories.OnlineProcessingCounters.PyramidizerNumberOfItemsInFlightLayer0);



         /// <summary>
         /// Used only to check whether a key is currently held down, which turns on the full table
         /// dump.
         /// </summary>
         [DllImport("User32.dll", EntryPoint = "GetAsyncKeyState")]
         private static extern short GetAsyncKeyState(int virtualKey);


         public Statistics()
         {
            Reset();
         }


         public int TotalCountProcessingItemsLayer0Received
         {
            get { return Thread.VolatileRead( ref totalCountProcessingItemsReceived ); }
         }

         public int CountOfItemsInFlightLayer0
         {
            get { return Thread.VolatileRead( ref itemsInFlightLayer0 ); }
         }

         public void IncrementItemsInFlightLayer0()
         {
            Interlocked.Increment(ref itemsInFlightLayer0);
         }

         public void DecrementItemsInFlightLayer0()
         {
            Interlocked.Decrement(ref itemsInFlightLayer0);
         }

         public void IncrementTotalCountProcessingItemsReceived()
         {
            Interlocked.Increment( ref totalCountProcessingItemsReceived );
         }


         /// <summary>
         /// Always publishes the in-flight, received and held counts. The distinct count and the
         /// full table are computed only when excessive logging is on and the key is held, because
         /// these steps walk the whole table.
         /// </summary>
         public void UpdateStatistics(ProcessingItemCollectManager2Layer0 collectManager2, bool excessiveLogging)
         {
            NumberOfItemsInFlightLayer0.Counter = this.CountOfItemsInFlightLayer0;
            NumberOfLayer0ItemsReceived.Counter = this.TotalCountProcessingItemsLayer0Received;

            // The non-short-circuit & means the key state is queried even when excessive logging
            // is off.
            bool shouldLogEntireTable = excessiveLogging & GetShouldLogEntireTable();

            var heldItems = collectManager2.GetNumberOfProcessingItemsHeld();
            NumberOfItemsHeld.Counter = heldItems;

            if (shouldLogEntireTable)
            {
               var heldItemsDistinct = collectManager2.CountNumberOfDistinctProcessingItemsHeld();
               NumberOfDistinctItemsHeld.Counter = heldItemsDistinct;
               if (Log.IsDebugEnabled)
               {
                  var sb = new StringBuilder();
                  sb.AppendFormat( "Number of references held: {0}  Distinct instances held: {1}\r\n", heldItems, heldItemsDistinct);
                  sb.Append(collectManager2.GetTableAsInformalString());
                  Log.Debug( sb.ToString() );
               }
            }
         }


         /// <summary>
         /// Plain writes, so this should run before worker threads start updating the counters, as
         /// PrepareStartCore does.
         /// </summary>
         public void Reset()
         {
            totalCountProcessingItemsReceived = 0;
            itemsInFlightLayer0 = 0;
         }


         /// <summary>
         /// GetAsyncKeyState returns a negative value when the key's high bit is set, which means
         /// it is down at the moment of the call.
         /// </summary>
         private static bool GetShouldLogEntireTable()
         {
             if (GetAsyncKeyState(162) < 0)
             {
                 return true;
             }
             else
             {
                 return false;
             }
         }
      }

      /// <summary>
      /// Subclasses pass incoming scan items here, normally using TilesManager0 and the counters to
      /// decide when a pyramid tile can be queued.
      /// </summary>
      public abstract void AddProcessingItem(IProcessingItem dataItem);

     

      /// <summary>
      /// Called by StopCore when not cancelling, so subclasses must finish any queued work here
      /// before the managers are cleared.
      /// </summary>
      protected abstract void FinishProcessing();
   }  
}
