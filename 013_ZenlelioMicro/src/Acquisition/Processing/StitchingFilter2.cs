/*
 * Places the incoming tiles of a scanned mosaic by correlating each on-plane tile with its right
 * and lower neighbours, turns the pairwise offsets into absolute pixel coordinates, and delivers
 * each tile downstream once. AddProcessingItem maps a tile's mosaic index to a grid cell, gives
 * the tile to the neighborhood maintainer and queues the correlation pairs that become ready.
 * CorrelateTask runs on the scheduler, feeds each result to the correlation data maintainer and
 * drains every tile that can now be placed. Each time a higher row is reached, old or unstitchable
 * tiles are forced out with an estimated position, and AllDoneTask or StopCore flushes the rest.
 * PrepareStartCore must run before the first tile, because it builds the per-run maintainers,
 * checks and grid mapping; off-plane images go to a maintainer owned by the subclass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Zenlelio.Micro.Acquisition.Tiles;
using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Zenlelio.Micro.Acquisition.Processing
{
	using Graphics = System.Drawing.Graphics;

	/// <summary>
	/// Abstract base: a subclass supplies the off-reference-plane maintainer and its construct,
	/// destruct and purge hooks. The result of stitching is written into each item's
	/// Bounds.StartX/StartY before delivery, and the tile's original bounds are first saved in its
	/// metadata.
	/// </summary>
	public abstract class StitchingFilter2 : SourceProcessingFilterBase, ITransformProcessingFilter, IParamSingleTileRegionDefinition
	{
		/// <summary>
		/// Runs CorrelateTask and AllDoneTask. Work queued here runs concurrently with
		/// AddProcessingItem, so every maintainer it touches is shared between threads.
		/// </summary>
		private readonly TaskQueueHelper<NeighborhoodMaintainer.CorrelationPair> taskQueueHelper;
		/// <summary>
		/// Counts received items and queued correlations and holds the last sizes of the three
		/// maintainers; LogStatistics pushes these to the log and the live counters.
		/// </summary>
		private readonly Statistics statistics = new Statistics();
		/// <summary>
		/// Highest row seen in any correlated pair. Crossing it is what triggers the per-row
		/// purging in DoEveryRow.
		/// </summary>
		private readonly MaxRowSeen maxRowSeen = new MaxRowSeen();
		/// <summary>
		/// Tile geometry and camera calibration in pixels. Every search range, nominal pitch and
		/// theoretical position is derived from this one object.
		/// </summary>
		private readonly StitchingParameters stitchingParameters = new StitchingParameters();
		/// <summary>
		/// Collects rotation and per-row and per-column displacements from accepted correlations
		/// only. Once it holds at least three rotation values, its mean displacements replace the
		/// nominal tile pitch in position estimates.
		/// </summary>
		private readonly StitchingParametersEstimator parametersEstimator;
		/// <summary>
		/// May be null; in that case the prune limit is zero.
		/// </summary>
		private readonly IStitchingFilterEnvironment environment;

		/// <summary>
		/// Maps mosaic (scan) index to column and row; rebuilt from TileRegion on every start.
		/// </summary>
		private MToRowCol mIndexToRowCol;
		/// <summary>
		/// Holds tiles until a neighbour has arrived and hands out correlation pairs, or lonesome
		/// entries for tiles that have nothing to pair with.
		/// </summary>
		private NeighborhoodMaintainer neighborhoodMaintainer;
		/// <summary>
		/// Holds pairwise results per tile and decides when a tile can be placed relative to an
		/// anchor; it is also where tiles wait until they are purged.
		/// </summary>
		private CorrelationDataMaintainerBase corrDataMaintainer;
		/// <summary>
		/// Records the position of every delivered cell. The first delivery of a cell wins, and
		/// nearest-tile estimates read from it.
		/// </summary>
		private StitchingResultMaintainer stitchingResults;
		/// <summary>
		/// Rejects a second incoming on-plane tile for a grid cell that already had one.
		/// </summary>
		private DuplicateTileCheck duplicateTileCheck;
		/// <summary>
		/// Second guard, checked just before DeliverDownStream, so a cell is passed on at most
		/// once.
		/// </summary>
		private DuplicateTileCheck duplicateTileOutputCheck;
		/// <summary>
		/// Reports when the expected number of on-plane tiles has arrived, which lets the stitcher
		/// finish without waiting for stop.
		/// </summary>
		private AllTilesDoneDetector allTilesDoneDetector;

		// core parameters
		private StitcherCoreParameters stitcherCoreParameters = new StitcherCoreParameters();
		/// <summary>
		/// Used instead of CoreParameters by IsCorrelationAcceptable when the hint is MostlyBlack.
		/// </summary>
		private StitcherCoreParameters stitcherCoreParametersFluorescence = new StitcherCoreParameters();
		/// <summary>
		/// Read once at start: 5 selects the wait-for-all-results maintainer and any other value
		/// selects the default one.
		/// </summary>
		private int correlationDataMaintainerType;


		/// <summary>
		/// When true, text and arrow overlays are drawn into the tile's own pixel data, so
		/// delivered images are altered.
		/// </summary>
		private bool burnInStitchingInfo;
		/// <summary>
		/// When true, the arrow overlay's background is tinted by
		/// GetQualityMeasureFromPlacementInfo; it takes effect only together with
		/// BurnInStitchingInfo.
		/// </summary>
		private bool colorCodeStitchingQuality;
		/// <summary>
		/// CSV file for positioned tiles; null or empty disables it.
		/// </summary>
		private string fileNameForLogging;
		/// <summary>
		/// CSV file for every pairwise correlation; null or empty disables it.
		/// </summary>
		private string fileNameForCorrelationLogging;
		/// <summary>
		/// Created in InitializeLogger and disposed and nulled in StopCore; null whenever logging
		/// is off or the file could not be opened.
		/// </summary>
		private StitchingInfoLogger stitchingLogger;
		private StitchingInfoLogger correlationResultLogger;


		/// <summary>
		/// Raw bias value; ConsolidateCameraBias rescales it to each tile's real bit depth before
		/// correlation.
		/// </summary>
		private double cameraBias;
		/// <summary>
		/// Selects the gate parameter set and is passed on to every correlation.
		/// </summary>
		private StitchingMethodHint stitchingMethodHint;

		// ReSharper disable once SuggestBaseTypeForParameter
		public StitchingFilter2(string name, LimitedConcurrencyLevelTaskScheduler scheduler, IStitchingFilterEnvironment environment) :
			base(name)
		{
			// With a scheduler, correlations share that scheduler's concurrency limit; otherwise
			// the helper runs with its own default.
			taskQueueHelper = scheduler != null
				? new TaskQueueHelperLimitConcurrencyLevel<NeighborhoodMaintainer.CorrelationPair>(scheduler)
				: new TaskQueueHelperLimitConcurrencyLevel<NeighborhoodMaintainer.CorrelationPair>();
			parametersEstimator = new StitchingParametersEstimator();
			this.environment = environment;
		}

		public bool BurnInStitchingInfo
		{
			get { return burnInStitchingInfo; }
			set { burnInStitchingInfo = value; }
		}

		public bool ColorCodeStitchingQuality
		{
			get { return colorCodeStitchingQuality; }
			set { colorCodeStitchingQuality = value; }
		}

		public string FileNameForLogging
		{
			get { return fileNameForLogging; }
			set { fileNameForLogging = value; }
		}

		public string FileNameForCorrelationLogging
		{
			get { return fileNameForCorrelationLogging; }
			set { fileNameForCorrelationLogging = value; }
		}

		/// <summary>
		/// Only the subclass or host sets it; it is read once, when PrepareStartCore builds the
		/// correlation data maintainer.
		/// </summary>
		public int CorrelationDataMaintainerType
		{
			private get { return correlationDataMaintainerType; }
			set { correlationDataMaintainerType = value; }
		}

		/// <summary>
		/// Stored as given; the value is rescaled per tile in CorrelationPairToCorrelationInput.
		/// </summary>
		public double CameraBias
		{
			private get { return cameraBias; }

			set { cameraBias = value; }
		}

		public StitcherCoreParameters CoreParameters
		{
			get { return stitcherCoreParameters; }
			set { stitcherCoreParameters = value; }
		}

		public StitcherCoreParameters CoreParametersFluorescence
		{
			get { return stitcherCoreParametersFluorescence; }
			set { stitcherCoreParametersFluorescence = value; }
		}

		public StitchingMethodHint StitchingMethodHint
		{
			get { return stitchingMethodHint; }
			set { stitchingMethodHint = value; }
		}

		/// <summary>
		/// Counts work queued on the helper that has not yet finished, which includes a queued
		/// AllDoneTask.
		/// </summary>
		public int NumberOfPendingTasks
		{
			get { return taskQueueHelper.GetNumberOfPendingTasks(); }
		}

		public int NumberOfProcessingItemsHeldInCorrelationMaintainer
		{
			get
			{
				// Copied into a local so that a concurrent StopCore setting the field to null
				// cannot happen between the check and the call; -1 means no run is active.
				CorrelationDataMaintainerBase x = corrDataMaintainer;
				return x != null ? x.GetNumberOfProcessingItemsHeld() : -1;
			}
		}

		public int ProposedWaitTime { get; private set; }

		protected StitchingResultMaintainer StitchingResults
		{
			get { return stitchingResults; }
		}

		/// <summary>
		/// Must be non-null once ConstructOffReferencePlaneDataMaintainer has run, because
		/// LogStatistics reads its count after every tile.
		/// </summary>
		protected abstract IOffReferencePlaneDataMaintainer OffReferencePlaneMaintainer { get; }

		private MaxRowSeen MaxRowSeenHelper
		{
			get { return maxRowSeen; }
		}

		private StitchingParameters StitchingParams
		{
			get { return stitchingParameters; }
		}

		private StitchingParametersEstimator ParametersEstimator
		{
			get { return parametersEstimator; }
		}

		/// <summary>
		/// Copies rotation limits, jitter and the purge and last-call row distances. The search
		/// ranges and purge rows read these values each time they are used, so a later call affects
		/// the tiles that follow it.
		/// </summary>
		public void SetStitchingCalibration(StitchingCalibrationInfo2 calibration)
		{
			StitchingParams.CameraRotation = calibration.CameraRotation;
			StitchingParams.CameraRotationPlusErrorInDegree = calibration.CameraRotationPlusErrorInDegree;
			StitchingParams.CameraRotationMinusErrorInDegree = calibration.CameraRotationMinusErrorInDegree;
			StitchingParams.JitterErrorXLeftRight = calibration.JitterErrorXLeftRight;
			StitchingParams.JitterErrorYLeftRight = calibration.JitterErrorYLeftRight;
			StitchingParams.JitterErrorXTopBottom = calibration.JitterErrorXTopBottom;
			StitchingParams.JitterErrorYTopBottom = calibration.JitterErrorYTopBottom;
			StitchingParams.JitterErrorYTopBottomFirstRow = calibration.JitterErrorYTopBottomFirstRow;
			StitchingParams.PurgeTilesAfterNRows = calibration.PurgeTilesAfterNRows;
			StitchingParams.LastCallAfterNRows = calibration.LastCallAfterNRows;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public void AddProcessingItem(IProcessingItem processingItem)
		{
			int column, row;

			bool success = RowColFromProcessingItem(processingItem, out column, out row);
			// An item whose mosaic index is not in the region is logged and dropped, and it is
			// never delivered.
			if (!success)
			{
				log.Error("Could not deduce column/row from processingItem.");
				return;
			}

			// Must happen before any position is written into Bounds; it throws if the item has no
			// Metadata.
			Utils.SaveOriginalBounds(processingItem);

			// Off-plane images are not duplicate-checked, not counted towards the last-tile
			// detection and not correlated; they wait for their reference tile.
			if (!IsProcessingItemOnReferencePlane(processingItem))
			{
				AddProcessingItemNotOnReferencePlane(column, row, processingItem);
				LogStatistics();
				return;
			}

			// A second tile for the same cell is dropped before it is counted, so it never reaches
			// the neighborhood maintainer.
			if (!duplicateTileCheck.Check(column, row))
			{
				log.FatalFormat("DUPLICATE TILE DETECTED: Column={0} Row={1}", column, row);
				return; //stop further processing of this tile, give up!!!!
			}

			statistics.IncrementTotalCountProcessingItemsReceived();

			// The reference-cell tile is delivered at once at its incoming StartX/StartY and
			// registered as the first anchor, so that placed neighbours can chain from it; it is
			// still added to the neighborhood below so it gets correlated.
			if (IsAnchorTile(column, row, processingItem))
			{
				int anchorTilePosX, anchorTilePosY;
				Utils.PositionXyFromProcessingItem(processingItem, out anchorTilePosX, out anchorTilePosY);
				corrDataMaintainer.SetAnchorTile(column, row, anchorTilePosX, anchorTilePosY);
				log.DebugFormat("Anchor tile: col={0} row={1} posX={2} posY={3} (anticipated: {4},{5})",
					column,
					row,
					anchorTilePosX,
					anchorTilePosY,
					StitchingParams.XPositionFirstAbsolutePositionedTile,
					StitchingParams.YPositionFirstAbsolutePositionedTile);
				IntDeliverDownStream(processingItem, column, row, "First tile added");
			}

			neighborhoodMaintainer.AddCorrelationItem(processingItem, column, row);
			// Drains every pair the new tile has made ready. A lonesome entry is not correlated:
			// the incoming item gets a best-effort position and is delivered directly.
			while (true)
			{
				NeighborhoodMaintainer.CorrelationPair correlationPair = neighborhoodMaintainer.GetNextCorrelationPair();
				if (correlationPair == null)
				{
					break;
				}
				if (correlationPair.IsLoneSomeTile)
				{
					SetTheoreticalPositionBestEffort(processingItem, correlationPair.SourceColumn, correlationPair.SourceRow);
					IntDeliverDownStream(processingItem, correlationPair.SourceColumn, correlationPair.SourceRow, "Lonesome tile");
					continue;
				}
				// Incremented before queuing so the counter includes waiting work; CorrelateTask
				// decrements it when it starts.
				statistics.IncrementProcessingItemsInFlight();
				taskQueueHelper.AddTask(correlationPair, CorrelateTask);
			}

			// True for the expected-th on-plane tile and every later one. Dropped duplicates and
			// off-plane images do not count.
			bool isLastTileProbably = allTilesDoneDetector.IncrementNumberOfTilesArrived();
			if (!isLastTileProbably)
			{
				LogStatistics();
				return;
			}

			int numberOfItemsInNeighborhoodMaintainer = neighborhoodMaintainer.GetNumberOfProcessingItemsHeld();
			// AllDoneTask is queued only when no tile is still waiting for a neighbour; otherwise
			// nothing is queued here and those tiles wait for StopCore.
			if (numberOfItemsInNeighborhoodMaintainer == 0)
			{
				log.Debug("Adding \"AllDoneTask\".");
				taskQueueHelper.AddTask(null, AllDoneTask);
			}
			LogStatistics();
		}

		/// <summary>
		/// Resets all per-run state. TileRegion must be set and must enumerate at least one tile,
		/// and InitializeStitchingParameters must run before anything that reads tile sizes or
		/// overlap.
		/// </summary>
		protected override void PrepareStartCore()
		{
			base.PrepareStartCore();
			statistics.Reset();
			taskQueueHelper.Initialize();
			MaxRowSeenHelper.Reset();
			ParametersEstimator.Reset();
			InitializeStitchingParameters();
			InitializeTilesMaintainer();
			stitchingResults = new StitchingResultMaintainer();
			ConstructOffReferencePlaneDataMaintainer();
			duplicateTileCheck = new DuplicateTileCheck(TileRegion.ColumnCount, TileRegion.RowCount);
			duplicateTileOutputCheck = new DuplicateTileCheck(TileRegion.ColumnCount, TileRegion.RowCount);

			if (log.IsDebugEnabled)
			{
				log.Debug("Stitcher prepared:");
				// Ranges are shown for cell 0,0, so the top-bottom Y value is the first-row
				// jitter.
				Tuple<int, int> maxLeftRight = GetMaxErrorForLeftRightCorrelation(0, 0);
				Tuple<int, int> maxTopBottom = GetMaxErrorForTopBottomCorrelation(0, 0);
				log.DebugFormat("Search-range: left-right: X={0} Y={1}  top-bottom: X={2} Y={3}",
					maxLeftRight.Item1,
					maxLeftRight.Item2,
					maxTopBottom.Item1,
					maxTopBottom.Item2);
			}

			// Logging starts last, so the CSV files are opened only after all other setup has
			// succeeded.
			InitializeLogger();
		}

		/// <summary>
		/// A normal stop flushes every held tile with a position; a cancelling stop only cancels
		/// and waits for tasks, so held tiles are not delivered. LogStatistics must run before the
		/// maintainers are set to null, because it dereferences them.
		/// </summary>
		protected override void StopCore(bool cancelPending)
		{
			if (!cancelPending)
			{
				StopFinishAllWork();
			}
			else
			{
				StopImmediately();
			}

			LogStatistics();
			neighborhoodMaintainer = null;
			corrDataMaintainer = null;

			DestructOffReferencePlaneDataMaintainer();

			stitchingResults = null;
			duplicateTileCheck = null;
			duplicateTileOutputCheck = null;

			if (stitchingLogger != null)
			{
				stitchingLogger.Dispose();
				stitchingLogger = null;
			}
			if (correlationResultLogger != null)
			{
				correlationResultLogger.Dispose();
				correlationResultLogger = null;
			}

			base.StopCore(cancelPending);
		}

		private void StopFinishAllWork()
		{
			// Tiles still in the neighborhood never got a correlation, so they get a best-effort
			// position and a "PURGED" overlay.
			var listPurged = neighborhoodMaintainer.GetAllItems();
			if (listPurged != null)
			{
				foreach (var tileAndMindexPair in listPurged)
				{
					SetTheoreticalPositionBestEffort(tileAndMindexPair.Item1, tileAndMindexPair.Item2, tileAndMindexPair.Item3);
					BurnInInfoPurged(tileAndMindexPair.Item1, tileAndMindexPair.Item2, tileAndMindexPair.Item3,
						"Purge Neighborhood (STOP)");
					IntDeliverDownStream(tileAndMindexPair.Item1, tileAndMindexPair.Item2, tileAndMindexPair.Item3,
						"Purge Neighborhood");
				}
			}

			taskQueueHelper.WaitUntilAllTasksDone(); // maybe not needed

			//Do a last-call and purge all items from CorrelationDataMaintainer
			HandleLastCall(int.MaxValue);
			PurgeAllAboveRow(int.MaxValue);

			// Whatever the correlation maintainer still holds after the purge is delivered at an
			// estimated position.
			listPurged = corrDataMaintainer.GetAllTiles();
			if (listPurged != null)
			{
				foreach (var tileAndMindexPair in listPurged)
				{
					SetTheoreticalPositionBestEffort(tileAndMindexPair.Item1, tileAndMindexPair.Item2, tileAndMindexPair.Item3);
					BurnInInfoPurged(tileAndMindexPair.Item1, tileAndMindexPair.Item2, tileAndMindexPair.Item3,
						"Purge CorrDataMaintainer (STOP)");
					IntDeliverDownStream(tileAndMindexPair.Item1, tileAndMindexPair.Item2, tileAndMindexPair.Item3,
						"Purge CorrDataMaintainer");
				}
			}

			// An off-plane item whose reference tile was placed is delivered first; the
			// unconditional purge then pushes out the rest.
			TryToPurgeOffReferencePlaneItems();
			PurgeOffReferencePlaneItems();
		}

		private void StopImmediately()
		{
			// Waiting after the cancel makes sure no task still touches the maintainers when
			// StopCore sets them to null.
			taskQueueHelper.CancelTasks();
			taskQueueHelper.WaitUntilAllTasksDone();
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		private void LogStatistics()
		{
			int neighborHoodMaintainerNoOfItemsHeld = neighborhoodMaintainer.GetNumberOfProcessingItemsHeld();
			statistics.SetNumberOfItemsHeldByNeighborhoodMaintainer(neighborHoodMaintainerNoOfItemsHeld);

			int correlationDataMaintainerNoOfItemsHeld = corrDataMaintainer.GetNumberOfProcessingItemsHeld();
			statistics.SetNumberOfItemsHeldByCorrelationDataMaintainer(correlationDataMaintainerNoOfItemsHeld);

			int offReferencePlaneMaintainerNoOfItemsHeld = OffReferencePlaneMaintainer.GetNumberOfProcessingItemsHeld();
			statistics.SetNumberOfItemsHeldByOffReferencePlaneMaintainer(offReferencePlaneMaintainerNoOfItemsHeld);

			statistics.PostStatistics();
		}

		private void InitializeStitchingParameters()
		{
			// The first tile in scan order becomes the reference cell and its stage position
			// becomes the origin of all theoretical positions.
			Tile tileFirstInScanDirection = TileRegion.EnumTiles().FirstOrDefault();

			StitchingParams.RowFirstAbsolutePositionedTile = tileFirstInScanDirection.RowIndex;
			StitchingParams.ColumnFirstAbsolutePositionedTile = tileFirstInScanDirection.ColumnIndex;

			// Stage sizes are converted to pixels and rounded to the nearest integer.
			StitchingParams.TileWidth = Convert.ToInt32(
				ScalingCalculator.ConvertDistanceToPixels(tileFirstInScanDirection.Rectangle.Width,
					TotalMagnification, ImagePixelDistance.Width));
			StitchingParams.TileHeight = Convert.ToInt32(ScalingCalculator.ConvertDistanceToPixels(
				tileFirstInScanDirection.Rectangle.Height, TotalMagnification, ImagePixelDistance.Height));

			// Overlap is a fraction of the tile: for example 0.1 × 2000 px gives an OverlapX of
			// 200 px, which is kept as a double.
			StitchingParams.OverlapX = TileRegion.Overlap*StitchingParams.TileWidth;
			StitchingParams.OverlapY = TileRegion.Overlap*StitchingParams.TileHeight;

			StitchingParams.XPositionFirstAbsolutePositionedTile =
				ScalingCalculator.ConvertDistanceToPixels(tileFirstInScanDirection.Rectangle.X, TotalMagnification,
					ImagePixelDistance.Width);
			StitchingParams.YPositionFirstAbsolutePositionedTile =
				ScalingCalculator.ConvertDistanceToPixels(tileFirstInScanDirection.Rectangle.Y, TotalMagnification,
					ImagePixelDistance.Height);
		}

		private void InitializeTilesMaintainer()
		{
			// Tile count and occupancy come from one pass over the region, so the expected tile
			// count equals the number of region cells.
			var occupancyTilesNum = GetOccupancyAndInitializeMToRowCol();
			var occupancy = occupancyTilesNum.Item1;
			var tilesNum = occupancyTilesNum.Item2;
			neighborhoodMaintainer = new NeighborhoodMaintainer(occupancy);
			corrDataMaintainer = ConstructCorrelationDataMaintainer(occupancy);
			allTilesDoneDetector = new AllTilesDoneDetector(tilesNum);
		}

		/// <summary>
		/// Both kinds get IsCorrelationAcceptable as their gate, so acceptance is decided by the
		/// current core parameters.
		/// </summary>
		private CorrelationDataMaintainerBase ConstructCorrelationDataMaintainer(CheckerBoardBitArray occupancy)
		{
			switch (CorrelationDataMaintainerType)
			{
				case 5:
					return new CorrDataManagerWaitForAllResults(occupancy, IsCorrelationAcceptable);
				default:
					return new CorrDataManager(occupancy, IsCorrelationAcceptable);
			}
		}

		/// <summary>
		/// A file that cannot be created only produces a warning and leaves its logger null, so
		/// stitching goes on without that CSV; other exception types propagate out of
		/// PrepareStartCore.
		/// </summary>
		private void InitializeLogger()
		{
			string fileNameForLogging = FileNameForLogging;
			if (!string.IsNullOrEmpty(fileNameForLogging))
			{
				try
				{
					stitchingLogger = new StitchingInfoLogger(fileNameForLogging);
				}
				catch (ArgumentException e)
				{
					log.WarnFormat("Could not create stitcher-log (\"{0}\").", e.Message);
				}
				catch (NotSupportedException e)
				{
					log.WarnFormat("Could not create stitcher-log (\"{0}\").", e.Message);
				}
				catch (System.IO.IOException e)
				{
					log.WarnFormat("Could not create stitcher-log (\"{0}\").", e.Message);
				}
			}

			string fileNameForCorrelationLogging = FileNameForCorrelationLogging;
			if (!string.IsNullOrEmpty(fileNameForCorrelationLogging))
			{
				try
				{
					correlationResultLogger = new StitchingInfoLogger(fileNameForCorrelationLogging);
				}
				catch (ArgumentException e)
				{
					log.WarnFormat("Could not create correlation-log (\"{0}\").", e.Message);
				}
				catch (NotSupportedException e)
				{
					log.WarnFormat("Could not create correlation-log (\"{0}\").", e.Message);
				}
				catch (System.IO.IOException e)
				{
					log.WarnFormat("Could not create correlation-log (\"{0}\").", e.Message);
				}
			}

			LogPrologues();
		}

		/// <summary>
		/// Marks every cell that holds a tile and maps each scan index to its cell. SortedList.Add
		/// throws on a repeated scan index.
		/// </summary>
		private Tuple<CheckerBoardBitArray, int> GetOccupancyAndInitializeMToRowCol()
		{
			mIndexToRowCol = new MToRowCol();
			var occupancy = new CheckerBoardBitArray(TileRegion.ColumnCount, TileRegion.RowCount);
			var count = 0;
			foreach (Tile tile in TileRegion.EnumTiles())
			{
				occupancy.Set(tile.RowIndex, tile.ColumnIndex, true);
				count++;
				mIndexToRowCol.Add(tile.ScanIndex, tile.ColumnIndex, tile.RowIndex);
			}
			return new Tuple<CheckerBoardBitArray, int>(occupancy, count);
		}

		/// <summary>
		/// The mosaic start coordinate of the bounds is used as the scan index.
		/// </summary>
		private bool RowColFromProcessingItem(IProcessingItem processingItem, out int column, out int row)
		{
			int processingItemIndexM = processingItem.Bounds.GetStart(ImageDimension.M);
			return mIndexToRowCol.TryGetColumnRowForMIndex(processingItemIndexM, out column, out row);
		}

		/// <summary>
		/// Runs as a queued task, so it waits for every other task but itself. A false result means
		/// a stop cancelled the wait, and then the flush is left to StopCore.
		/// </summary>
		private void AllDoneTask(NeighborhoodMaintainer.CorrelationPair correlationPair, CancellationToken token)
		{
			log.Debug("Entering \"AllDoneTask\".");

			if (!taskQueueHelper.WaitUntilAllTasksButTheCurrentDone())
			{
				// do nothing (STOP has been called)
				log.Debug("AllDoneTask - \"WaitUntilAllTasksButTheCurrentDone\" returned false.");
				return;
			}
			log.Debug("AllDoneTask - after \"WaitUntilAllTasksButTheCurrentDone\".");

			// Same flush as a normal stop, except that the neighborhood is assumed empty and
			// off-plane items only go out if their reference tile is placed.
			HandleLastCall(int.MaxValue);
			PurgeAllAboveRow(int.MaxValue);
			TryToPurgeOffReferencePlaneItems();

			log.Debug("Leaving \"AllDoneTask\".");
		}

		/// <summary>
		/// Runs concurrently on the scheduler. The estimator learns only from accepted results, but
		/// every result goes to the maintainer, which applies the same gate itself.
		/// </summary>
		private void CorrelateTask(NeighborhoodMaintainer.CorrelationPair correlationPair, CancellationToken token)
		{
			statistics.DecrementProcessingItemsInFlight();

			PairwiseCorrelation.CorrelationInput ci = CorrelationPairToCorrelationInput(correlationPair);
			PairwiseCorrelation.CorrelationResult result = PairwiseCorrelation.Correlate2(ci);

			if (IsCorrelationAcceptable(result))
			{
				UpdateStatistics(result);
			}
			corrDataMaintainer.AddCorrelationResult(correlationPair.Source, correlationPair.SourceColumn, correlationPair.SourceRow, correlationPair.Template, correlationPair.TemplateColumn, correlationPair.TemplateRow, result);
			LogCorrelationResult(correlationPair, result);
			// The new result may complete several tiles, so every placeable tile is drained before
			// the row check.
			GetAllPositionedTiles("positioned from correlation (std)");

			// CheckRow returns true only to the task that raises the maximum, so DoEveryRow runs
			// once per step up, even when rows are skipped (3 to 5 triggers once).
			int candidateMaxRow = Math.Max(correlationPair.SourceRow, correlationPair.TemplateRow);
			bool isNewMaxRow = MaxRowSeenHelper.CheckRow(candidateMaxRow);
			if (isNewMaxRow)
			{
				DoEveryRow();
			}
			TryToPurgeOffReferencePlaneItems();
		}

		private void DoEveryRow()
		{
			PurgeUnstitchableTiles();
			PurgeOldTiles();
		}

		/// <summary>
		/// Judges tiles far enough behind the front: rowsToPurge = min(LastCallAfterNRows + 2,
		/// PurgeTilesAfterNRows). With 2 and 5 that is 4, so at max row 6 the cutoff is row 2.
		/// Tiles go out as anchors only when the maintainer reports that it pruned.
		/// </summary>
		private void PurgeUnstitchableTiles()
		{
			int rowMax = MaxRowSeenHelper.MaxRow;
			int rowsToPurge = Math.Min((StitchingParams.LastCallAfterNRows + 2), StitchingParams.PurgeTilesAfterNRows);
			if (rowMax >= rowsToPurge)
			{
				bool hasPruned;
				var listPruned = corrDataMaintainer.GetUnStitchableTiles(rowMax - rowsToPurge, out hasPruned);
				if (listPruned != null)
				{
					DeliverPurgedTilesDownStream(listPruned, "PurgeUnStitchable", !hasPruned);
				}
			}
			else if (stitchingResults.NumberOfTiles <= 1)
			{
				bool hasPruned;
				var listPruned = corrDataMaintainer.GetUnStitchableTiles(Int32.MaxValue, out hasPruned);
				if (listPruned != null)
				{
					DeliverPurgedTilesDownStream(listPruned, "PurgeUnStitchable", !hasPruned);
				}
			}

			// When no tile can ever connect to the current anchors, the maintainer proposes one;
			// it is delivered at an estimated position and made a new anchor so its neighbours can
			// be placed from it.
			var anchorTileCandidateThatCanNeverBeStitched = corrDataMaintainer.IfAnchorTilesAreUnstitchableGetCandidateForAnchor();
			if (anchorTileCandidateThatCanNeverBeStitched != null)
			{
				DeliverPurgedTilesDownStream(Enumerable.Repeat(anchorTileCandidateThatCanNeverBeStitched, 1), "New Anchor",
					doNotAddAsAnchorTile: false);
			}
		}

		/// <summary>
		/// Order: cap the held count, give a last call to rows LastCallAfterNRows behind the front,
		/// then force out rows PurgeTilesAfterNRows behind. With 2 and 4 at max row 7, the last
		/// call covers row 5 and the purge covers up to row 3.
		/// </summary>
		private void PurgeOldTiles()
		{
			PruneAccordingToNumberOfItems();

			int rowMax = MaxRowSeenHelper.MaxRow;
			if (rowMax >= StitchingParams.LastCallAfterNRows)
			{
				HandleLastCall(rowMax - StitchingParams.LastCallAfterNRows);
			}

			if (rowMax < StitchingParams.PurgeTilesAfterNRows)
			{
				return;
			}

			int rowAbove = rowMax - StitchingParams.PurgeTilesAfterNRows;
			PurgeAllAboveRow(rowAbove);
		}

		/// <summary>
		/// The limit comes from the environment (0 without one); a negative limit turns pruning
		/// off. Each pruned tile is delivered and used as an anchor for bulk stitching.
		/// </summary>
		private void PruneAccordingToNumberOfItems()
		{
			int maxNoItems = DetermineNumberOfItemsThatCanBeHeldInCorrelationDataMaintainer();
			if (maxNoItems >= 0)
			{
				corrDataMaintainer.Prune(maxNoItems,
					(processingItem, row, column) =>
					{
						SendPurgedTileDownStreamAndTryBulkStitch(column, row, processingItem,
							string.Format("Prune (max # {0})", maxNoItems),
							"BULKSTITCH-PRUNE");
						return true;
					});
			}
		}

		private void PurgeAllAboveRow(int rowAboveWhichWePurge)
		{
			// Fetches one tile per pass, because each bulk stitch can place and remove further
			// tiles; the loop ends when nothing at or below the limit is left.
			while (true)
			{
				var listPurged = corrDataMaintainer.GetAllTilesUpToRow(rowAboveWhichWePurge, 1);
				if (listPurged == null || listPurged.Count <= 0)
				{
					break;
				}

				var tilePurged = listPurged[0];
				var processingItem = tilePurged.Item1;
				int column = tilePurged.Item2;
				int row = tilePurged.Item3;

				SendPurgedTileDownStreamAndTryBulkStitch(column, row, processingItem,
					string.Format("PurgeOld above row #{0}", rowAboveWhichWePurge),
						"BULKSTICH");
			}
		}

		/// <summary>
		/// The purged tile is delivered at its best-effort position and then registered as an
		/// anchor there. Any held tiles that can now be reached are placed by averaging, become
		/// anchors themselves and are delivered; the counter only numbers them in the overlay.
		/// </summary>
		private void SendPurgedTileDownStreamAndTryBulkStitch(int column, int row, IProcessingItem processingItem,
			string debugStringPurged, string debugStringBulkStitched)
		{
			var posXy = CalcAndSetTheoreticalPositionAndPrepareAndSendDownStream(processingItem, column, row, debugStringPurged);

			int counter = 0;
			corrDataMaintainer.AddAnchorTileAndTryBulkStitch(column, row, posXy.Item1, posXy.Item2,
				positionedTiles =>
				{
					var res = CalculateAbsolutePositionFromPairwiseResults(positionedTiles);
					corrDataMaintainer.SetAnchorTile(positionedTiles.ColumnOfTemplateTile,
						positionedTiles.RowOfTemplateTile, res.FinalPositionX, res.FinalPositionY);
					Utils.SetStitchedPixelCoordinates(positionedTiles.TileToPosition, res.FinalPositionX, res.FinalPositionY);
					BurnInInfo(res, positionedTiles.TileToPosition,
						string.Format("{3} (r={0} c={1}) #{2}", row, column, counter, debugStringBulkStitched));
					IntDeliverDownStream(positionedTiles.TileToPosition, positionedTiles.ColumnOfTemplateTile,
						positionedTiles.RowOfTemplateTile, "BULKSTITCH");
					counter++;
					return true;
				});
		}

		/// <summary>
		/// Lets the maintainer decide, on the results it has, for tiles up to the given row, then
		/// drains whatever that placed.
		/// </summary>
		private void HandleLastCall(int row)
		{
			corrDataMaintainer.LastCall(row);
			GetAllPositionedTiles("positioned from correlation after lastCall(row=" + row + ")");
		}

		/// <summary>
		/// Each tile gets a best-effort position and a "PURGED" overlay. When doNotAddAsAnchorTile
		/// is false it is also registered as an anchor at that position, so later tiles can chain
		/// from it.
		/// </summary>
		private void DeliverPurgedTilesDownStream(
			IEnumerable<Tuple<IProcessingItem, int, int>> tilesPurged,
			string debugText,
			bool doNotAddAsAnchorTile)
		{
			foreach (Tuple<IProcessingItem, int, int> t in tilesPurged)
			{
				IProcessingItem processingItem = t.Item1;
				Tuple<int, int> positionsForAnchorTile = CalcAndSetTheoreticalPositionAndPrepare(processingItem, t.Item2, t.Item3, debugText);
				if (!doNotAddAsAnchorTile)
				{
					corrDataMaintainer.SetAnchorTile(t.Item2, t.Item3, positionsForAnchorTile.Item1, positionsForAnchorTile.Item2);
				}
				IntDeliverDownStream(processingItem, t.Item2, t.Item3, debugText);
			}
		}

		/// <summary>
		/// Sets the estimate into the item's bounds and reads it back, so the pair returned is
		/// exactly the rounded position that was stored.
		/// </summary>
		private Tuple<int, int> CalcAndSetTheoreticalPositionAndPrepare(IProcessingItem processingItem, int column, int row,
			string debugText)
		{
			SetTheoreticalPositionBestEffort(processingItem, column, row);
			int posX;
			int posY;
			Utils.PositionXyFromProcessingItem(processingItem, out posX, out posY);
			BurnInInfoPurged(processingItem, column, row, debugText);
			return new Tuple<int, int>(posX, posY);
		}

		private Tuple<int, int> CalcAndSetTheoreticalPositionAndPrepareAndSendDownStream(IProcessingItem processingItem,
			int column, int row,
			string debugText)
		{
			Tuple<int, int> posXy;
			posXy = CalcAndSetTheoreticalPositionAndPrepare(processingItem, column, row, debugText);
			IntDeliverDownStream(processingItem, column, row, debugText);
			return posXy;
		}

		/// <summary>
		/// A gate whose constant is NaN is skipped. The tests are written negated so that a NaN
		/// result value fails any active gate. With the defaults (gate 3 = 0.8, gate 4 = 1.0), max
		/// 0.85, mean 0.3 and std 0.4 pass, because 0.3 + 0.4 ≤ 0.85; max 0.75 fails gate 3.
		/// </summary>
		private bool IsCorrelationAcceptable(PairwiseCorrelation.CorrelationResult result)
		{
			StitcherCoreParameters parameter;
			if (StitchingMethodHint == StitchingMethodHint.MostlyBlack)
			{
				parameter = CoreParametersFluorescence;
			}
			else
			{
				parameter = CoreParameters;
			}

			if (null != parameter)
			{
				if (!Double.IsNaN(parameter.CorrelationGateConstant1) && !((result.MaxCorrelationValue - result.MinCorrelationValue) >= parameter.CorrelationGateConstant1))
				{
					return false;
				}

				if (!Double.IsNaN(parameter.CorrelationGateConstant2) && !(result.StdDeviationCorrelationValue >= parameter.CorrelationGateConstant2))
				{
					return false;
				}

				if (!Double.IsNaN(parameter.CorrelationGateConstant3) && !(result.MaxCorrelationValue >= parameter.CorrelationGateConstant3))
				{
					return false;
				}

				if (!Double.IsNaN(parameter.CorrelationGateConstant4) && !((result.MeanCorrelationValue + parameter.CorrelationGateConstant4 * result.StdDeviationCorrelationValue) <= result.MaxCorrelationValue))
				{
					return false;
				}

				// The image-content test runs only for a low-contrast result (max - min below gate
				// 5) with gate 6 set, and only when both images' characteristics were computed.
				if (!Double.IsNaN(parameter.CorrelationGateConstant5) && !Double.IsNaN(parameter.CorrelationGateConstant6) &&
					(result.MaxCorrelationValue - result.MinCorrelationValue) < parameter.CorrelationGateConstant5)
				{
					var imageCharacteristicsSource = result.ImageCharacteristicsSource;
					if (imageCharacteristicsSource.Valid && result.ImageCharacteristicsTemplate.Valid)
					{
						var imageCharacteristicsTarget = result.ImageCharacteristicsTemplate;

						if (!CheckImageCharacteristic(imageCharacteristicsSource, parameter) || !CheckImageCharacteristic(imageCharacteristicsTarget, parameter))
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Rejects an image only when both its original mean is below 0.02 and its mean after mean
		/// subtraction is below gate 6 in magnitude.
		/// </summary>
		private bool CheckImageCharacteristic(Zenlelio.Micro.Processing.Primitives.ConvertForStitchImageCharacteristics imageCharacteristics, StitcherCoreParameters parameters)
		{
			if (imageCharacteristics.OriginalMean < 0.02 && Math.Abs(imageCharacteristics.MeanOfMeanSubtracted) < parameters.CorrelationGateConstant6)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Each placed tile becomes an anchor at its averaged position before the next call, so a
		/// chain of tiles that depend on each other is resolved within one drain.
		/// </summary>
		private void GetAllPositionedTiles(string debugInfo)
		{
			while (true)
			{
				CorrelationDataMaintainerBase.PositionedTiles positionedTiles = corrDataMaintainer.GetNextPositionedTile();
				if (positionedTiles == null)
				{
					return;
				}
				StitchingResultFromPairwiseResults pairwiseResultBasedPositionResult =
					CalculateAbsolutePositionFromPairwiseResults(positionedTiles);
				BurnInInfo(pairwiseResultBasedPositionResult, positionedTiles.TileToPosition, debugInfo);
				LogTile(positionedTiles);
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Got positioned tile: {0}", positionedTiles.ToString());
				}
				corrDataMaintainer.SetAnchorTile(positionedTiles.ColumnOfTemplateTile, positionedTiles.RowOfTemplateTile,
					pairwiseResultBasedPositionResult.FinalPositionX, pairwiseResultBasedPositionResult.FinalPositionY);

				Utils.SetStitchedPixelCoordinates(positionedTiles.TileToPosition, pairwiseResultBasedPositionResult.FinalPositionX,
					pairwiseResultBasedPositionResult.FinalPositionY);
				IntDeliverDownStream(positionedTiles.TileToPosition, positionedTiles.ColumnOfTemplateTile, positionedTiles.RowOfTemplateTile, debugInfo);
			}
		}

		/// <summary>
		/// Rescales the bias from the container bit depth to the real bit depth. For Gray16 at 12
		/// bits the divisor is 1 &lt;&lt; 4 = 16, so 1600 becomes 100. A zero bias, an unknown bit
		/// depth, other pixel types and full-depth data leave the value unchanged.
		/// </summary>
		private static double ConsolidateCameraBias(IProcessingItem processingItem, double cameraBias)
		{
			if (cameraBias == 0.0)
			{
				return cameraBias;
			}

			PixelType pixelType = ProcessingItemUtils.PixelTypeFromProcessingItem(processingItem);
			int bitsPerPixel = PixelHelper.GetBitsPerPixel(pixelType);
			if (bitsPerPixel == 0)
			{
				return cameraBias;
			}

			int containerBits;
			switch (pixelType)
			{
				case PixelType.Gray8:
				case PixelType.Bgr24:
					containerBits = 8;
					break;
				case PixelType.Gray16:
				case PixelType.Bgr48:
					containerBits = 16;
					break;
				default:
					return cameraBias;
			}

			if (bitsPerPixel >= containerBits)
			{
				return cameraBias;
			}

			int divisor = 1 << (containerBits - bitsPerPixel);
			return cameraBias / divisor;
		}

		private PairwiseCorrelation.CorrelationInput CorrelationPairToCorrelationInput(NeighborhoodMaintainer.CorrelationPair corPair)
		{
			// The bias is rescaled using the source tile's pixel type.
			double cameraBias = ConsolidateCameraBias(corPair.Source, CameraBias);
			// Left-right pair: the template is expected at width - overlap in X. For example, 2000
			// px with overlap 0.1 gives an overlap of 200 and a start of 1800.
			if (corPair.SourceColumn == corPair.TemplateColumn - 1)
			{
				int tileWidth = StitchingParams.TileWidth;
				double tileOverlap = TileRegion.Overlap;
				double overlapX = tileWidth * tileOverlap;
				int expectedPosStart = Convert.ToInt32(tileWidth - overlapX);
				Tuple<int, int> maxError = GetMaxErrorForLeftRightCorrelation(corPair.SourceColumn, corPair.SourceRow);

				PairwiseCorrelation.CorrelationInput input = new PairwiseCorrelation.CorrelationInput(corPair.Source, corPair.Template, expectedPosStart, 0, true,
					Convert.ToInt32(overlapX), maxError.Item1, maxError.Item2, StitchingMethodHint, cameraBias, ShouldWeCalculateImageCharacteristics());
				return input;
			}
			// Top-bottom pair: the same rule applied along Y with the tile height. Any other
			// arrangement throws.
			if (corPair.SourceRow == corPair.TemplateRow - 1)
			{
				int tileHeight = StitchingParams.TileHeight;
				double tileOverlap = TileRegion.Overlap;
				double overlapY = tileHeight*tileOverlap;
				int expectedPosStart = Convert.ToInt32(tileHeight - overlapY);
				Tuple<int, int> maxError = GetMaxErrorForTopBottomCorrelation(corPair.SourceColumn, corPair.SourceRow);
				
				PairwiseCorrelation.CorrelationInput input = new PairwiseCorrelation.CorrelationInput(corPair.Source, corPair.Template, 0, expectedPosStart, false,
					Convert.ToInt32(overlapY), maxError.Item1, maxError.Item2, StitchingMethodHint, cameraBias, ShouldWeCalculateImageCharacteristics());
				return input;
			}
			throw new ArgumentException(
				"Template must be to the right or at the bottom of the source!");
		}

		/// <summary>
		/// Image characteristics are requested only when gates 5 and 6 are both set in
		/// CoreParameters.
		/// </summary>
		private bool ShouldWeCalculateImageCharacteristics()
		{
			if (Double.IsNaN(CoreParameters.CorrelationGateConstant5) || Double.IsNaN(CoreParameters.CorrelationGateConstant6))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Means of X and Y are taken separately; callers always pass at least one element.
		/// </summary>
		private static Tuple<double, double> CalculateMean(IEnumerable<Tuple<int, int>> list)
		{
			double valX = 0.0;
			double valY = 0.0;
			int count = 0;
			foreach (var el in list)
			{
				valX += el.Item1;
				valY += el.Item2;
				count++;
			}
			return new Tuple<double, double>(valX/count, valY/count);
		}

		private Tuple<int, int> GetMaxErrorForCorrelation(int colSource, int rowSource, bool isLeftRightPair)
		{
			if (isLeftRightPair)
			{
				return GetMaxErrorForLeftRightCorrelation(colSource, rowSource);
			}
			return GetMaxErrorForTopBottomCorrelation(colSource, rowSource);
		}

		/// <summary>
		/// X range = left-right X jitter. Y range = the larger |sin| of the two rotation limits ×
		/// (width - overlapX) + Y jitter; for example 0.01 × 1800 gives 18 px plus jitter. X is
		/// capped at 40% of the overlap and Y at 40% of the tile height.
		/// </summary>
		private Tuple<int, int> GetMaxErrorForLeftRightCorrelation(int columnSource, int rowSource)
		{
			double maxRadAboluteRotation = Math.Max(
				Math.Abs(Math.Sin(StitchingParams.CameraRotationMax)),
				Math.Abs(Math.Sin(StitchingParams.CameraRotationMin)));
			double jitterX = StitchingParams.JitterXLeftRightInPixels;
			double jitterY = maxRadAboluteRotation*(StitchingParams.TileWidth - StitchingParams.OverlapX) + StitchingParams.JitterYLeftRightInPixels;
			int outX = Convert.ToInt32(jitterX + 0.0);
			int outY = Convert.ToInt32(jitterY + 0.0);
			if (outX >= Convert.ToInt32(StitchingParams.OverlapX*0.4))
			{
				outX = Convert.ToInt32(StitchingParams.OverlapX*0.4);
			}
			if (outY >= Convert.ToInt32(StitchingParams.TileHeight*0.4))
			{
				outY = Convert.ToInt32(StitchingParams.TileHeight*0.4);
			}
			return new Tuple<int, int>(outX, outY);
		}

		/// <summary>
		/// X range = |sin| of the rotation limit × (height - overlapY) + X jitter, capped at 40% of
		/// the tile width. Y uses the first-row jitter for row 0 and is capped at 40% of the
		/// vertical overlap.
		/// </summary>
		private Tuple<int, int> GetMaxErrorForTopBottomCorrelation(int columnSource, int rowSource)
		{
			double maxRadAboluteRotation = Math.Max(
				Math.Abs(Math.Sin(StitchingParams.CameraRotationMax)),
				Math.Abs(Math.Sin(StitchingParams.CameraRotationMin)));
			double jitterX = maxRadAboluteRotation*(StitchingParams.TileHeight - StitchingParams.OverlapY) +
				StitchingParams.JitterXTopBottomInPixels;
			double jitterY = rowSource == 0
				? StitchingParams.JitterYTopBottomFirstRowInPixels
				: StitchingParams.JitterYTopBottomInPixels;
			int outX = Convert.ToInt32(jitterX + 0.0);
			int outY = Convert.ToInt32(jitterY + 0.0);
			if (outX >= Convert.ToInt32(StitchingParams.TileWidth*0.4))
			{
				outX = Convert.ToInt32(StitchingParams.TileWidth*0.4);
			}
			if (outY >= Convert.ToInt32(StitchingParams.OverlapY*0.4))
			{
				outY = Convert.ToInt32(StitchingParams.OverlapY*0.4);
			}
			return new Tuple<int, int>(outX, outY);
		}

		private int DetermineNumberOfItemsThatCanBeHeldInCorrelationDataMaintainer()
		{
			if (environment != null)
			{
				return environment.DetermineMaxNumberOfProcessingItemsHeld(this);
			}
			return 0;
		}

		/// <summary>
		/// The cell is recorded in the results before delivery, so nearest-tile estimates include
		/// it; a cell that is already recorded is neither delivered nor changed. The debug-only
		/// block just compares the position with the theoretical one.
		/// </summary>
		private void IntDeliverDownStream(IProcessingItem processingItem, int column, int row, string info)
		{
			if (!StitchingResults.AddStitchedTile(column, row, processingItem.Bounds.StartX, processingItem.Bounds.StartY))
			{
				log.DebugFormat("DeliverDownStream ({0}): was already delivered -> column={1} row={2} M={3} X={4} Y={5}",
					info ?? String.Empty,
					column,
					row,
					processingItem.Bounds.StartM,
					processingItem.Bounds.StartX,
					processingItem.Bounds.StartY);
				return;
			}

			if (log.IsDebugEnabled)
			{
				log.DebugFormat("DeliverDownStream ({0}): column={1} row={2} M={3} X={4} Y={5}",
					info ?? String.Empty,
					column,
					row,
					processingItem.Bounds.StartM,
					processingItem.Bounds.StartX,
					processingItem.Bounds.StartY);
			}
			if (log.IsDebugEnabled)
			{
				double theoreticalPosX;
				double theoreticalPosY;
				ColumnRowToTheoreticalPositionBestEffort(column, row, out theoreticalPosX, out theoreticalPosY);
				Tuple<double, double> meanStddevRot = ParametersEstimator.GetMeanAndStdDevRotation();
				log.DebugFormat("THEORETICAL: Col={0} Row={1} -> Theor. X={2} Y={3}  Is: X={4} Y={5}  ; est. ROTATION={6} deg. std.dev. {7} deg.",
					column, row,
					theoreticalPosX, theoreticalPosY,
					processingItem.Bounds.StartX, processingItem.Bounds.StartY,
					meanStddevRot.Item1*180.0/Math.PI, meanStddevRot.Item2*180.0/Math.PI);
			}

			// The output check is a second guard behind AddStitchedTile; a hit here is only
			// logged.
			bool deliver = duplicateTileOutputCheck.Check(column, row);
			if (deliver)
			{
				DeliverDownStream(processingItem);
			}
			else
			{
				log.InfoFormat(String.Format("DUPLICATE (non-catastrophic!): r={0} c={1}", row, column));
			}
		}

		/// <summary>
		/// Tuple wrappers of the out-parameter overloads, for use in LINQ and in logging.
		/// </summary>
		private Tuple<int, int> CalculateStitchedPosition(CorrelationDataMaintainerBase.PositionedTiles positionedTiles)
		{
			int x, y;
			CalculateStitchedPosition(positionedTiles, out x, out y);
			return new Tuple<int, int>(x, y);
		}

		private Tuple<int, int> CalculateStitchedPosition(CorrelationDataMaintainerBase.PlacementInfo placementInfo)
		{
			int x, y;
			CalculateStitchedPosition(placementInfo, out x, out y);
			return new Tuple<int, int>(x, y);
		}

		/// <summary>
		/// Seven-point arrow polygons in unit coordinates (tip, two barbs, shaft), scaled to the
		/// bitmap size by GetArrowPoints.
		/// </summary>
		private static readonly PointF[] ArrowUp = new[]
		{
			new PointF(0.5f, 0.1f), new PointF(0.1f, 0.3f), new PointF(0.4f, 0.3f), new PointF(0.4f, 0.9f),
			new PointF(0.6f, 0.9f), new PointF(0.6f, 0.3f), new PointF(0.9f, 0.3f)
		};

		private static readonly PointF[] ArrowDown = new[]
		{
			new PointF(0.5f, 0.9f), new PointF(0.1f, 0.7f), new PointF(0.4f, 0.7f), new PointF(0.4f, 0.1f),
			new PointF(0.6f, 0.1f), new PointF(0.6f, 0.7f), new PointF(0.9f, 0.7f)
		};

		private static readonly PointF[] ArrowLeft = new[]
		{
			new PointF(0.1f, 0.5f), new PointF(0.3f, 0.9f), new PointF(0.3f, 0.6f), new PointF(0.9f, 0.6f),
			new PointF(0.9f, 0.4f), new PointF(0.3f, 0.4f), new PointF(0.3f, 0.1f)
		};

		private static readonly PointF[] ArrowRight = new[]
		{
			new PointF(0.9f, 0.5f), new PointF(0.7f, 0.9f), new PointF(0.7f, 0.6f), new PointF(0.1f, 0.6f),
			new PointF(0.1f, 0.4f), new PointF(0.7f, 0.4f), new PointF(0.7f, 0.1f)
		};
		
		private static class Utils
		{
			public static int GetWidthOfTile(IProcessingItem processingItem)
			{
				return processingItem.Bounds.SizeX;
			}

			public static int GetHeightOfTile(IProcessingItem processingItem)
			{
				return processingItem.Bounds.SizeY;
			}
			
			/// <summary>
			/// Stores a copy of the incoming bounds as XML under the "OriginalBounds" tag,
			/// replacing any earlier value; it must run before the bounds are changed.
			/// </summary>
			public static void SaveOriginalBounds(IProcessingItem processingItem)
			{
				SubsetBounds originalBounds = processingItem.Bounds.Clone(false);
				if (processingItem.Metadata == null)
				{
					throw new ArgumentException(
						string.Format(
							"IProcessingItem has Metadata property with value null"));
				}
				processingItem.Metadata.Tags["OriginalBounds"] = originalBounds.GetXmlString("OriginalBounds");
				return;
			}

			/// <summary>
			/// Overwrites the start of the bounds; this is how a computed position is passed on
			/// with the item.
			/// </summary>
			public static void SetStitchedPixelCoordinates(
				IProcessingItem processingItem,
				int stitchtedPositionX,
				int stitchtedPositionY)
			{
				processingItem.Bounds.StartX = stitchtedPositionX;
				processingItem.Bounds.StartY = stitchtedPositionY;
			}

			public static void PositionXyFromProcessingItem(IProcessingItem processingItem, out int positionX, out int positionY)
			{
				positionX = processingItem.Bounds.StartX;
				positionY = processingItem.Bounds.StartY;
			}

			/// <summary>
			/// Reference tile position plus the offset that DeltasForCameraRotation gives for the
			/// column and row distance from the reference cell at the given rotation.
			/// </summary>
			public static void ColumnRowToTheoreticalPositionExact(StitchingParameters parameters, double cameraRotation, int column,
				int row, out double positionX,
				out double positionY)
			{
				TileUtils.DeltasForCameraRotation deltasCalc = new TileUtils.DeltasForCameraRotation(cameraRotation,
					parameters.TileWidth, parameters.TileHeight,
					parameters.OverlapX, parameters.OverlapY);
				int deltaColumn = column - parameters.ColumnFirstAbsolutePositionedTile;
				int deltaRow = row - parameters.RowFirstAbsolutePositionedTile;
				positionX = parameters.XPositionFirstAbsolutePositionedTile + deltasCalc.CalculateXOffset(deltaColumn, deltaRow);
				positionY = parameters.YPositionFirstAbsolutePositionedTile + deltasCalc.CalculateYOffset(deltaColumn, deltaRow);
			}

			public static void ColumnRowToTheoreticalPositionExact(StitchingParameters parameters, int column, int row,
				out double positionX,
				out double positionY)
			{
				ColumnRowToTheoreticalPositionExact(parameters, parameters.CameraRotation, column, row, out positionX,
					out positionY);
			}
		}

		/// <summary>
		/// Written from the adding thread and from tasks: the two counters use Interlocked, while
		/// the held sizes are plain fields that only LogStatistics writes.
		/// </summary>
		public class Statistics
		{
			private static readonly LiveInfoItem NeighborHoodMaintainerInfoItem =
				LiveInfoItems.Open(LiveInfoCategories.OnlineProcessing,
					LiveInfoCategories.OnlineProcessingCounters.Stitcher2NumberOfItemsHeldNeighborhoodM);

			private static readonly LiveInfoItem CorrelationMaintainerInfoItem =
				LiveInfoItems.Open(LiveInfoCategories.OnlineProcessing,
					LiveInfoCategories.OnlineProcessingCounters.Stitcher2NumberOfItemsHeldCorrelationM);

			private static readonly LiveInfoItem OffReferencePlaneMaintainerInfoItem =
				LiveInfoItems.Open(LiveInfoCategories.OnlineProcessing,
					LiveInfoCategories.OnlineProcessingCounters.Stitcher2NumberOfItemsHeldOffRefPlaneM);

			private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof (StitchingFilter2.Statistics));

			private int processingItemsInFlight;
			private int totalCountProcessingItemsReceived;
			private int neighborHoodMaintainterNoOfItemsHeld;
			private int correlationDataMaintainerNoOfItemsHeld;
			private int offReferencePlaneMaintainerNoOfItemsHeld;

			public Statistics()
			{
				Reset();
			}

			public int TotalCountProcessingItemsReceived
			{
				get { return Thread.VolatileRead(ref totalCountProcessingItemsReceived); }
			}

			public int CountofProcessingItemsInFlight
			{
				get { return Thread.VolatileRead(ref processingItemsInFlight); }
			}

			public void Reset()
			{
				processingItemsInFlight = 0;
				totalCountProcessingItemsReceived = 0;
				neighborHoodMaintainterNoOfItemsHeld = 0;
				correlationDataMaintainerNoOfItemsHeld = 0;
				offReferencePlaneMaintainerNoOfItemsHeld = 0;
			}

			public void IncrementProcessingItemsInFlight()
			{
				Interlocked.Increment(ref processingItemsInFlight);
			}

			public void DecrementProcessingItemsInFlight()
			{
				Interlocked.Decrement(ref processingItemsInFlight);
			}

			public bool IncrementTotalCountProcessingItemsReceived()
			{
				return Interlocked.Increment(ref totalCountProcessingItemsReceived) == 1;
			}

			public void SetNumberOfItemsHeldByNeighborhoodMaintainer(int no)
			{
				neighborHoodMaintainterNoOfItemsHeld = no;
			}

			public void SetNumberOfItemsHeldByCorrelationDataMaintainer(int number)
			{
				correlationDataMaintainerNoOfItemsHeld = number;
			}

			public void SetNumberOfItemsHeldByOffReferencePlaneMaintainer(int number)
			{
				offReferencePlaneMaintainerNoOfItemsHeld = number;
			}

			public void PostStatistics()
			{
				WriteToLog();
				UpdatePerformanceCounters();
			}

			public void WriteToLog()
			{
				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat(
						"Number of items held: NeighborHood={0} CorrelationData={1} OffReferencePlane={4}\r\nReceived={2} In flight={3}",
						neighborHoodMaintainterNoOfItemsHeld,
						correlationDataMaintainerNoOfItemsHeld,
						TotalCountProcessingItemsReceived,
						CountofProcessingItemsInFlight,
						offReferencePlaneMaintainerNoOfItemsHeld);
				}
			}

			public void UpdatePerformanceCounters()
			{
				NeighborHoodMaintainerInfoItem.Counter = neighborHoodMaintainterNoOfItemsHeld;
				CorrelationMaintainerInfoItem.Counter = correlationDataMaintainerNoOfItemsHeld;
				OffReferencePlaneMaintainerInfoItem.Counter = offReferencePlaneMaintainerNoOfItemsHeld;
			}
		}

		/// <summary>
		/// Lock-free maximum: a fast check, then a compare-exchange loop that retries when another
		/// task changed the value in between. If 5 is stored before 4, the call with 4 returns
		/// false; in the other order both calls return true.
		/// </summary>
		private class MaxRowSeen
		{
			private int maxRow;

			public int MaxRow
			{
				get { return Thread.VolatileRead(ref maxRow); }
			}

			/// <summary>
			/// Plain write; PrepareStartCore calls it before any task runs.
			/// </summary>
			public void Reset()
			{
				maxRow = 0;
			}

			public bool CheckRow(int row)
			{
				if (row <= maxRow)
				{
					return false;
				}

				int comparand;
				do
				{
					comparand = Thread.VolatileRead(ref maxRow);
					if (row <= comparand)
					{
						return false;
					}
				} while (Interlocked.CompareExchange(ref maxRow, row, comparand) != comparand);

				return true;
			}
		}

		/// <summary>
		/// Counts arrivals with Interlocked. With 12 expected, the twelfth call and every later
		/// call return true.
		/// </summary>
		private class AllTilesDoneDetector
		{
			private readonly int numberOfTilesExpected;
			private int numberOfTilesArrived;

			public AllTilesDoneDetector(int expectedNumberOfTiles)
			{
				numberOfTilesExpected = expectedNumberOfTiles;
			}

			public bool IncrementNumberOfTilesArrived()
			{
				int newVal = Interlocked.Increment(ref numberOfTilesArrived);
				if (newVal >= numberOfTilesExpected)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Rotation is learned only from left-right results: asin(devY / (width - overlapX)). With
		/// devY = 18 and 1800 px that is about 0.01 rad. A zero deviation still adds a rotation of
		/// 0, which counts towards the three values the estimator needs.
		/// </summary>
		private void UpdateStatistics(PairwiseCorrelation.CorrelationResult result)
		{
			if (result.WasLeftRightArrangement)
			{
				double rotation = 0.0;
				int devY = result.DeviationTheoreticalPositionY;
				if (devY != 0)
				{
					double opposite = StitchingParams.TileWidth - StitchingParams.OverlapX;
					double ratio = devY/opposite;
					rotation = Math.Asin(ratio);
				}
				ParametersEstimator.AddRotationValue(rotation);
			}

			// Left-right results give the displacement per column and top-bottom results give the
			// displacement per row.
			if (result.WasLeftRightArrangement)
			{
				ParametersEstimator.AddDisplacementInXandYperColumnValue(result.BestMatchPositionX, result.BestMatchPositionY);
				log.DebugFormat("Added left-right-displacement: X={0} Y={1}", result.BestMatchPositionX,
					result.BestMatchPositionY);
			}
			else if (result.WasTopBottomArrangement)
			{
				ParametersEstimator.AddDisplacementInXandYperRowValue(result.BestMatchPositionX, result.BestMatchPositionY);
				log.DebugFormat("Added top-bottom-displacement: X={0} Y={1}", result.BestMatchPositionX,
					result.BestMatchPositionY);
			}
		}

		/// <summary>
		/// True for the reference cell. If the tile's StartX/StartY differ from the expected origin
		/// by 2 px or more this is only warned, and the tile stays the anchor; the out values named
		/// width and height receive the start X/Y.
		/// </summary>
		private bool IsAnchorTile(int column, int row, IProcessingItem processingItem)
		{
			if (column == StitchingParams.ColumnFirstAbsolutePositionedTile && row == StitchingParams.RowFirstAbsolutePositionedTile)
			{
				int width, height;
				Utils.PositionXyFromProcessingItem(processingItem, out width, out height);
				if (Math.Abs(Convert.ToInt32(StitchingParams.XPositionFirstAbsolutePositionedTile) - width) >= 2 ||
					Math.Abs(Convert.ToInt32(StitchingParams.YPositionFirstAbsolutePositionedTile) - height) >= 2)
				{
					log.WarnFormat(
						"Position of anchor-tile is not as expected (expected: [{0},{1}], is:[{2},{3}] M={4} col={5} row={6}).",
						Convert.ToInt32(StitchingParams.XPositionFirstAbsolutePositionedTile),
						Convert.ToInt32(StitchingParams.YPositionFirstAbsolutePositionedTile),
						width,
						height,
						ProcessingItemUtils.GetMIndexFromProcessingItem(processingItem), column, row);

				}

				return true;
			}
			return false;
		}

		private void ColumnRowToTheoreticalPositionBestEffortRoundedIntegerSearchAlsoResults(int column,
			int row, out int positionX, out int positionY)
		{
			positionX = positionY = 0;
		}

		private void ColumnRowToTheoreticalPositionBestEffortSearchAlsoResults(int column, int row, out double positionX,
			out double positionY)
		{
			positionX = positionY = 0.0;
		}

		/// <summary>
		/// Rounds the best-effort double position to the nearest integer.
		/// </summary>
		private void ColumnRowToTheoreticalPositionBestEffortRoundedInteger(int column, int row, out int positionX,
			out int positionY)
		{
			double posX;
			double posY;
			ColumnRowToTheoreticalPositionBestEffort(column, row, out posX, out posY);
			positionX = Convert.ToInt32(posX);
			positionY = Convert.ToInt32(posY);
		}

		/// <summary>
		/// With three or more rotation samples, uses a linear model from the reference cell. For
		/// example, 2 columns and 1 row away with a per-column step of (1800, 5) and a per-row step
		/// of (-3, 1350) gives an offset of (3597, 1360). A NaN component falls back to the nominal
		/// pitch; with fewer samples the calibrated-rotation model is used.
		/// </summary>
		private void ColumnRowToTheoreticalPositionBestEffort(int column, int row, out double positionX,
			out double positionY)
		{
			if (ParametersEstimator.RotationValueCount >= 3)
			{
				int deltaColumn = column - StitchingParams.ColumnFirstAbsolutePositionedTile;
				int deltaRow = row - StitchingParams.RowFirstAbsolutePositionedTile;

				Tuple<double, double> perColumn = ParametersEstimator.GetDisplacementPerColumn();
				perColumn = UseDefaultsIfNaNsPresent(perColumn, StitchingParams.TileWidth - StitchingParams.OverlapX, 0);
				Tuple<double, double> perRow = ParametersEstimator.GetDisplacementPerRow();
				perRow = UseDefaultsIfNaNsPresent(perRow, 0, StitchingParams.TileHeight - StitchingParams.OverlapY);

				positionX = StitchingParams.XPositionFirstAbsolutePositionedTile;
				positionY = StitchingParams.YPositionFirstAbsolutePositionedTile;

				positionX += deltaColumn*perColumn.Item1 + deltaRow*perRow.Item1;
				positionY += deltaColumn*perColumn.Item2 + deltaRow*perRow.Item2;
				return;
			}
			Utils.ColumnRowToTheoreticalPositionExact(StitchingParams, column, row,
				out positionX, out positionY);
		}

		private void SetTheoreticalPositionBestEffort(IProcessingItem processingItem, int column, int row)
		{
			int posX, posY;
			ColumnRowToTheoreticalPositionUseNearestPositionedTile(column, row, out posX, out posY);
			Utils.SetStitchedPixelCoordinates(processingItem, posX, posY);
		}

		/// <summary>
		/// Prefers the nearest already-positioned tile in the same row. For example, from column 4
		/// at (7200, 30) to column 6 with a step of (1800, 2) gives (10800, 34). The step is the
		/// row's own mean if it has three or more samples, then the estimator's, then the nominal
		/// pitch; a row with no positioned tile falls back to the global estimate.
		/// </summary>
		private void ColumnRowToTheoreticalPositionUseNearestPositionedTile(int column, int row, out int posX, out int posY)
		{
			var tuple = stitchingResults.SearchNearestByTileInRow(row, column);
			if (tuple != null)
			{
				int deltaColumn = column - tuple.Item1;
				Tuple<double, double> perColumn;
				var pair = stitchingResults.CalcMeanDisplacementPerColumn(row);
				if (pair != null && pair.Item1 >= 3)
				{
					perColumn = new Tuple<double, double>(pair.Item2, pair.Item3);
				}
				else
				{
					perColumn = ParametersEstimator.RotationValueCount >= 3
						? ParametersEstimator.GetDisplacementPerColumn()
						: new Tuple<double, double>(Double.NaN, Double.NaN);
				}

				perColumn = UseDefaultsIfNaNsPresent(perColumn, StitchingParams.TileWidth - StitchingParams.OverlapX, 0);

				double x = tuple.Item3;
				double y = tuple.Item4;
				x += (deltaColumn * perColumn.Item1);
				y += (deltaColumn * perColumn.Item2);
				posX = Convert.ToInt32(x);
				posY = Convert.ToInt32(y);
			}
			else
			{
				ColumnRowToTheoreticalPositionBestEffortRoundedInteger(column, row, out posX, out posY);
			}
		}

		/// <summary>
		/// Used with ImagePixelDistance to convert stage distances from the tile region into
		/// pixels.
		/// </summary>
		public double TotalMagnification { get; set; }

		public System.Windows.Size ImagePixelDistance { get; set; }

		public ITileRegionInfo TileRegion { get; set; }

		public ReferencePlane ReferencePlane { get; set; }

		/// <summary>
		/// Called by the subclass. Every item of the cell gets the position of the cell's reference
		/// tile, looked up once; if that tile was never recorded, an estimate is used and flagged
		/// in the log. These items bypass IntDeliverDownStream, so no duplicate guard applies to
		/// them.
		/// </summary>
		protected void DeliverDownStreamOffReferencePlaneProcessingItems(RowCol rowCol,
			IEnumerable<IProcessingItem> listProcessingItems)
		{
			Contract.Requires(null != listProcessingItems);

			bool isFirstTile = false;
			int posX = 0;
			int posY = 0;
			bool isError = false;
			foreach (IProcessingItem processingItem in listProcessingItems)
			{
				if (!isFirstTile)
				{
					if (!StitchingResults.GetStitchedTile(rowCol.Column, rowCol.Row, out posX, out posY))
					{
						ColumnRowToTheoreticalPositionBestEffortRoundedInteger(rowCol.Column, rowCol.Row, out posX,
							out posY);
						isError = true;
					}
					
					isFirstTile = true;
				}

				Utils.SetStitchedPixelCoordinates(processingItem, posX, posY);
				DeliverDownStream(processingItem);

				log.DebugFormat("Delivered off-reference-plane item: col={0} row={1} estimated={5} x={2} y={3} (bounds={4})",
					rowCol.Column, rowCol.Row, posX, posY, processingItem.Bounds,
					isError?"yes":"no");
			}
		}

		/// <summary>
		/// Without a reference plane, a tile is on the plane when channel and Z are absent or 0.
		/// With one, each dimension the plane defines must match exactly, and any dimension it does
		/// not define must be absent or 0.
		/// </summary>
		private bool IsProcessingItemOnReferencePlane(IProcessingItem processingItem)
		{
			ReferencePlane referencePlane = ReferencePlane;
			if (null == referencePlane)
			{
				if (processingItem.Bounds.ValidC && processingItem.Bounds.StartC != 0)
				{
					return false;
				}
				if (processingItem.Bounds.ValidZ && processingItem.Bounds.StartZ != 0)
				{
					return false;
				}
				return true;
			}
			if (referencePlane.HasDimension(ImageDimension.C))
			{
				if (processingItem.Bounds.StartC !=
					referencePlane.GetPositionForDimension(ImageDimension.C))
				{
					return false;
				}
			}
			else
			{
				if (processingItem.Bounds.ValidC && processingItem.Bounds.StartC != 0)
				{
					return false;
				}
			}
			if (referencePlane.HasDimension(ImageDimension.Z))
			{
				if (processingItem.Bounds.StartZ !=
					referencePlane.GetPositionForDimension(ImageDimension.Z))
				{
					return false;
				}
			}
			else
			{
				if (processingItem.Bounds.ValidZ && processingItem.Bounds.StartZ != 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The item is handed over unchanged; its position is set later, when the subclass delivers
		/// it.
		/// </summary>
		private void AddProcessingItemNotOnReferencePlane(int column, int row, IProcessingItem processingItem)
		{
			log.DebugFormat("Adding off-reference-plane item: col={0} row={1} ({2})", column, row,
				processingItem.Bounds.ToString());
			OffReferencePlaneMaintainer.AddItem(column, row, processingItem);
		}


		protected abstract void ConstructOffReferencePlaneDataMaintainer();

		protected abstract void DestructOffReferencePlaneDataMaintainer();

		protected abstract void PurgeOffReferencePlaneItems();

		protected abstract void TryToPurgeOffReferencePlaneItems();


		protected static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof (StitchingFilter2));

		/// <summary>
		/// Replaces each NaN component on its own: (NaN, 4) with defaults (1800, 0) becomes (1800,
		/// 4).
		/// </summary>
		private static Tuple<double, double> UseDefaultsIfNaNsPresent(Tuple<double, double> displacementVector, double defaultX,
			double defaultY)
		{
			if (Double.IsNaN(displacementVector.Item1) || Double.IsNaN(displacementVector.Item2))
			{
				double useX = Double.IsNaN(displacementVector.Item1) ? defaultX : displacementVector.Item1;
				double useY = Double.IsNaN(displacementVector.Item2) ? defaultY : displacementVector.Item2;
				return new Tuple<double, double>(useX, useY);
			}
			return displacementVector;
		}

		/// <summary>
		/// Passes the nominal tile size from the parameters; the overload below uses the size of
		/// the tile being placed.
		/// </summary>
		private void CalculateStitchedPosition(CorrelationDataMaintainerBase.PlacementInfo placementInfo,

			out int stitchedPositionX,
			out int stitchedPositionY)
		{
			CalculateStitchedPosition(placementInfo, StitchingParams.TileWidth, StitchingParams.TileHeight, out stitchedPositionX,
				out stitchedPositionY);
		}

		private void CalculateStitchedPosition(CorrelationDataMaintainerBase.PositionedTiles positionedTiles,

			out int stitchedPositionX,
			out int stitchedPositionY)
		{
			IProcessingItem item = positionedTiles.TileToPosition;
			CalculateStitchedPosition(positionedTiles, item.Bounds.SizeX,
				item.Bounds.SizeY, out stitchedPositionX,
				out stitchedPositionY);
		}

		/// <summary>
		/// A tile with a single result is placed directly from it. Otherwise each result gives a
		/// candidate position, at most one outlier is removed, and the rounded mean is used:
		/// (1800,2), (1804,0) and (1802,4) give (1802,2).
		/// </summary>
		private StitchingResultFromPairwiseResults CalculateAbsolutePositionFromPairwiseResults(CorrelationDataMaintainerBase.PositionedTiles positionedTiles)
		{
			IEnumerable<CorrelationDataMaintainerBase.PlacementInfo> otherResults = positionedTiles.GetOtherResults();
			int posX, posY;
			if (otherResults == null)
			{
				CalculateStitchedPosition(positionedTiles, out posX, out posY);
				return new StitchingResultFromPairwiseResults(
					positionedTiles.BasisOfDecisionMakingOfPlacement,
					positionedTiles.RowOfTemplateTile, positionedTiles.ColumnOfTemplateTile,
					ProcessingItemUtils.GetMIndexFromProcessingItem(positionedTiles.TileToPosition),
					posX,
					posY,
					positionedTiles);
			}

			IList<Tuple<Tuple<int, int>, CorrelationDataMaintainerBase.PlacementInfo>>
				listOfResults =
					new List<Tuple<Tuple<int, int>, CorrelationDataMaintainerBase.PlacementInfo>>(3);

			listOfResults.Add(new Tuple<Tuple<int, int>, CorrelationDataMaintainerBase.PlacementInfo>(
				CalculateStitchedPosition(positionedTiles),
				positionedTiles));
			// Results without a correlation are left out of the candidates.
			foreach (CorrelationDataMaintainerBase.PlacementInfo placementInfo in otherResults.Where(placementInfo => placementInfo.CorrelationResult != null))
			{
				listOfResults.Add(
					new Tuple<Tuple<int, int>, CorrelationDataMaintainerBase.PlacementInfo>(
						CalculateStitchedPosition(placementInfo), placementInfo));
			}

			GateOutliers(listOfResults, positionedTiles.RowOfTemplateTile, positionedTiles.ColumnOfTemplateTile);
			var mean = CalculateMean(listOfResults.Select(i => i.Item1));
			return new StitchingResultFromPairwiseResults(positionedTiles.BasisOfDecisionMakingOfPlacement,
				positionedTiles.RowOfTemplateTile, positionedTiles.ColumnOfTemplateTile, 
				ProcessingItemUtils.GetMIndexFromProcessingItem(positionedTiles.TileToPosition),
				Convert.ToInt32(mean.Item1),
				Convert.ToInt32(mean.Item2),
				listOfResults.Select(i => i.Item2));
		}

		/// <summary>
		/// Does nothing with fewer than two candidates or with both gate constants NaN. Tolerances
		/// are the top-bottom X jitter × gate X and the left-right Y jitter × gate Y. If any
		/// candidate is outside the tolerance from the mean, the one candidate farthest from the
		/// nearest-tile estimate is removed; on a tie the earlier one stays in the list.
		/// </summary>
		private void GateOutliers(IList<Tuple<Tuple<int, int>, CorrelationDataMaintainerBase.PlacementInfo>> positions, int row, int column)
		{
			if (positions.Count <= 1 || (Double.IsNaN(CoreParameters.DisplacementGateConstantX) && Double.IsNaN(CoreParameters.DisplacementGateConstantY)))
			{
				return;
			}

			double maxDiffX = StitchingParams.JitterXTopBottomInPixels * CoreParameters.DisplacementGateConstantX;
			double maxDiffY = StitchingParams.JitterYLeftRightInPixels * CoreParameters.DisplacementGateConstantY;
			var mean = CalculateMean(positions.Select(i => i.Item1));
			bool outlierPresent = false;
			int positionsCount;
			for(positionsCount = 0; positionsCount < positions.Count; positionsCount++)
			{
				if ((!Double.IsNaN(maxDiffX) && Math.Abs(positions[positionsCount].Item1.Item1 - mean.Item1) > maxDiffX) || (!Double.IsNaN(maxDiffY) && Math.Abs(positions[positionsCount].Item1.Item2 - mean.Item2) > maxDiffY))
				{
					outlierPresent = true;
					break;
				}
			}

			if (!outlierPresent)
			{
				return;
			}

			int theoreticalPlacementX;
			int theoreticalPlacementY;
			// For example, candidates at x 1800, 1802 and 1830 with a tolerance of 5 have a mean
			// of 1810.7. With an estimate of 1801, the candidate at 1830 has the largest squared
			// error and is removed.
			ColumnRowToTheoreticalPositionUseNearestPositionedTile(column, row, out theoreticalPlacementX,
				out theoreticalPlacementY);
			int indexOfElementToRemove = 0;
			int sumOfSquaredErrors = SumSquares(positions[0].Item1.Item1 - theoreticalPlacementX,
				positions[0].Item1.Item2 - theoreticalPlacementY);
			for (int i = 1; i < positions.Count; i++)
			{
				int errorSq = SumSquares(positions[i].Item1.Item1 - theoreticalPlacementX,
					positions[i].Item1.Item2 - theoreticalPlacementY);
				if (errorSq > sumOfSquaredErrors)
				{
					indexOfElementToRemove = i;
					sumOfSquaredErrors = errorSq;
				}
			}
			positions.RemoveAt(indexOfElementToRemove);
		}

		private static int SumSquares(int x, int y)
		{
			return x*x + y*y;
		}

		/// <summary>
		/// Source above or left of the template: template = anchor position + best-match offset.
		/// Source below or right: the offset is subtracted. For example, an anchor at (1000, 500)
		/// with a match of (1800, 3) from the left gives (2800, 503). Tiles that are not adjacent
		/// throw.
		/// </summary>
		private void CalculateStitchedPosition(CorrelationDataMaintainerBase.PlacementInfo placementInfo, int widthSource, int heightTemplate,

			out int stitchedPositionX,
			out int stitchedPositionY)
		{
			RowCol rowColSource = placementInfo.RowColSourceTile;
			RowCol rowColTemplate = placementInfo.RowColTemplateTile;

			if (rowColSource.MoveDownOneRow() == rowColTemplate || rowColSource.MoveRightOneColumn() == rowColTemplate)
			{
				stitchedPositionX = placementInfo.PositionOfAnchorTileX + placementInfo.CorrelationResult.BestMatchPositionX;
				stitchedPositionY = placementInfo.PositionOfAnchorTileY + placementInfo.CorrelationResult.BestMatchPositionY;

				return;
			}
			if (rowColSource.MoveLeftOneColumn() == rowColTemplate || rowColSource.MoveUpOneRow() == rowColTemplate)
			{
				stitchedPositionX = placementInfo.PositionOfAnchorTileX - placementInfo.CorrelationResult.BestMatchPositionX;
				stitchedPositionY = placementInfo.PositionOfAnchorTileY - placementInfo.CorrelationResult.BestMatchPositionY;

				return;
			}
			throw new ArgumentException("Fatal error: source and template are not next to each other.");
		}

		/// <summary>
		/// Renders one 20 px Arial line per non-empty line of the text, into a bitmap 550 px wide
		/// and 22 px high per line.
		/// </summary>
		private static Bitmap GenerateBitmap(string str, Color backgroundColor, Color textColor, bool disableAntiAliasing)
		{
			var strings = str.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			int numberOfStrings = strings.Count();
			var image = new Bitmap(550, 22 * numberOfStrings, PixelFormat.Format24bppRgb);
			using (var graphics = Graphics.FromImage(image))
			{
				if (disableAntiAliasing)
				{
					graphics.SmoothingMode = SmoothingMode.None;
					graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
				}

				if (backgroundColor != Color.Black)
				{
					graphics.Clear(backgroundColor);
				}

				using (var font = new Font("Arial", 20, GraphicsUnit.Pixel))
				using (var brush = new SolidBrush(textColor))
				for (int i = 0; i < numberOfStrings; i++)
				{
					graphics.DrawString(strings[i], font, brush, 0, i * 22);
				}
			}
			return image;
		}

		private static void CopyIntoTile(CorrelationDataMaintainerBase.PositionedTiles positionedTiles, Bitmap bitmap,
			int offsetX,
			int offsetY)
		{
			CopyIntoTile(ProcessingItemUtils.Image2dFromProcessingItem(positionedTiles.TileToPosition), bitmap,
				offsetX, offsetY);
		}

		/// <summary>
		/// Grayscale tiles get text without anti-aliasing; color tiles keep the default smoothing.
		/// </summary>
		private static bool ShouldBeDrawnWithOutAntiAliasing(IProcessingItem pi)
		{
			if (
				PixelHelper.GetIsColor(ProcessingItemUtils.PixelTypeFromProcessingItem(pi)))
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Converts the 24-bit bitmap into a temporary image with the tile's pixel type, then
		/// copies it into the tile at the offset. This writes into the tile's own pixel buffer, and
		/// the bitmap stays locked until the conversion is done.
		/// </summary>
		private static void CopyIntoTile(Image2d image2d, Bitmap bitmap, int offsetX, int offsetY)
		{
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
				ImageLockMode.ReadOnly,
				PixelFormat.Format24bppRgb);
			Image2d temp = new Image2d(bitmap.Width, bitmap.Height,
				image2d.PixelType,
				false);
			temp.BeginAccess();
			IntPtr ptrDest = temp.GetDataBufferAtOffset();

			PixelConverter.CopyPixels(data.Scan0, data.Stride,
				new Int32Rect(0, 0, bitmap.Width, bitmap.Height),
				PixelType.Bgr24,
				new Int32Rect(0, 0, bitmap.Width, bitmap.Height),
				ptrDest, temp.GetBytesPerLine(),
				new Int32Rect(0, 0, bitmap.Width, bitmap.Height),
				temp.PixelType,
				new Int32Rect(0, 0, bitmap.Width, bitmap.Height));

			temp.EndAccess();
			bitmap.UnlockBits(data);

			var copy = new Copy2dOffseted()
			{
				OffsetX = offsetX,
				OffsetY = offsetY
			};

			copy.Execute(temp, image2d);

			temp.Dispose();
		}


		/// <summary>
		/// Tomato-colored block at 300,250 with the cell, mosaic index, "PURGED" and the reason;
		/// only drawn when burn-in is on.
		/// </summary>
		private void BurnInInfoPurged(IProcessingItem processingItem, int column, int row, string text)
		{
			if (!BurnInStitchingInfo)
			{
				return;
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("Row={0} Col={1} M={2}", row, column, ProcessingItemUtils.GetMIndexFromProcessingItem(processingItem));
			sb.AppendLine();

			sb.AppendLine("PURGED");
			if (!String.IsNullOrWhiteSpace(text))
			{
				sb.AppendLine(text);
			}
			Bitmap bitmap = GenerateBitmap(sb.ToString(), Color.Tomato, Color.Black, ShouldBeDrawnWithOutAntiAliasing(processingItem));
			CopyIntoTile(ProcessingItemUtils.Image2dFromProcessingItem(processingItem), bitmap, 300, 250);
			bitmap.Dispose();
		}

		/// <summary>
		/// Draws the text block (cell, neighbours, final position and each candidate) on a
		/// background chosen by how the placement was decided, then centres the arrows pointing to
		/// each correlated neighbour.
		/// </summary>
		private void BurnInInfo(StitchingResultFromPairwiseResults pairwiseStitchingResults, IProcessingItem processingItemToPosition, string debugInfo)
		{
			if (!BurnInStitchingInfo)
			{
				return;
			}

			StringBuilder sb = new StringBuilder();
			var placementInfos = pairwiseStitchingResults.PlacementInfos;
			sb.AppendFormat("Row={0} Col={1} M={2}", pairwiseStitchingResults.RowOfTemplateTile, pairwiseStitchingResults.ColumnOfTemplateTile, pairwiseStitchingResults.MindexOfTemplateTile);
			sb.AppendLine();
			sb.AppendFormat("Stitched with tile{0}: {1}", placementInfos.Count == 1 ? string.Empty : "s",
				GetRelationsAsInformalString(placementInfos));
			sb.AppendLine();
			sb.AppendFormat("Positioned at {0},{1}", pairwiseStitchingResults.FinalPositionX, pairwiseStitchingResults.FinalPositionY);
			sb.AppendLine();
			foreach (var placementInfo in placementInfos)
			{
				if (placementInfo.CorrelationResult != null)
				{
					var posXy = CalculateStitchedPosition(placementInfo);
					sb.AppendFormat("\"{0}\"->best match={1},{2} [{3},{4}]",
						placementInfo.GetRelationOfSourceRelativeToTemplateAsInformalString(),
						placementInfo.CorrelationResult.BestMatchPositionX, placementInfo.CorrelationResult.BestMatchPositionY,
						posXy.Item1, posXy.Item2);
				}
				else
				{
					sb.AppendFormat("\"{0}\" -> best match=insufficient result", placementInfo.GetRelationOfSourceRelativeToTemplateAsInformalString());
				}
				sb.AppendLine();
			}
			Color backgroundColor;
			Color forecolor;
			switch (pairwiseStitchingResults.BasisOfDecisionMakingOfPlacement)
			{
				case CorrelationDataMaintainerBase.PositionedTiles.BasisOfDecisionMaking.NoInfo:
					backgroundColor = Color.Black;
					forecolor = Color.Crimson;
					break;
				case CorrelationDataMaintainerBase.PositionedTiles.BasisOfDecisionMaking.PrefererredStitchingDirection:
					backgroundColor = Color.FloralWhite;
					forecolor = Color.Black;
					break;
				case CorrelationDataMaintainerBase.PositionedTiles.BasisOfDecisionMaking.LastCall:
					backgroundColor = Color.DarkOrange;
					forecolor = Color.Black;
					break;
				case CorrelationDataMaintainerBase.PositionedTiles.BasisOfDecisionMaking.BulkStitch:
					backgroundColor = Color.LightSeaGreen;
					forecolor = Color.Black;
					break;
				default:
					backgroundColor = Color.Red;
					forecolor = Color.Black;
					break;
			}

			Bitmap bitmap = GenerateBitmap(sb.ToString(), backgroundColor, forecolor, ShouldBeDrawnWithOutAntiAliasing(processingItemToPosition));
			CopyIntoTile(ProcessingItemUtils.Image2dFromProcessingItem(processingItemToPosition), bitmap, 300, 250);
			bitmap.Dispose();
			Bitmap arrowBitmap;
			// The red channel is 255 - q × 255, so q = 1 gives black and q = 0.5 gives 128.
			if (ColorCodeStitchingQuality)
			{
				double q = GetQualityMeasureFromPlacementInfo(pairwiseStitchingResults, processingItemToPosition);
				arrowBitmap =
					GenerateArrowBitmap(placementInfos.Where(x => (x.CorrelationResult != null)), Color.FromArgb(Convert.ToByte(255.0 - q*255.0), 0, 0));
			}
			else
			{
				arrowBitmap = GenerateArrowBitmap(placementInfos.Where(x => (x.CorrelationResult != null)));
			}
			if (arrowBitmap != null)
			{
				int offsetX = ((ProcessingItemUtils.GetPixelWidthFromProcessingItem(processingItemToPosition) - arrowBitmap.Width)/2);
				int offsetY = (ProcessingItemUtils.GetPixelHeightFromProcessingItem(processingItemToPosition) - arrowBitmap.Height)/2;
				CopyIntoTile(ProcessingItemUtils.Image2dFromProcessingItem(processingItemToPosition), arrowBitmap, offsetX,
					offsetY);
				arrowBitmap.Dispose();
			}
		}

		private static string GetRelationsAsInformalString(IEnumerable<CorrelationDataMaintainerBase.PlacementInfo> placementInfos)
		{
			StringBuilder sb = new StringBuilder();
			bool isFirst = true;

			foreach (var placementInfo in placementInfos)
			{
				if (!isFirst)
				{
					sb.Append(",");
				}
				sb.Append(placementInfo.GetRelationOfSourceRelativeToTemplateAsInformalString());
				isFirst = false;
			}
			return sb.ToString();
		}

		private Bitmap GenerateArrowBitmap(IEnumerable<CorrelationDataMaintainerBase.PlacementInfo> placementInfos)
		{
			return GenerateArrowBitmap(placementInfos, Color.Black);
		}

		/// <summary>
		/// Direction codes: 0 = source above (up arrow), 1 = below, 2 = left, 3 = right, -1 = none,
		/// and -1 draws nothing.
		/// </summary>
		private Bitmap GenerateArrowBitmap(IEnumerable<CorrelationDataMaintainerBase.PlacementInfo> placementInfos, Color backGroundColor)
		{
			var directions =
				placementInfos.Select(
					x =>
						(x.IsSourceTopOfTemplate
							? 0
							: (x.IsSourceAtBottomOfTemplate ? 1 : (x.IsSourceLeftOfTemplate ? 2 : (x.IsSourceRightOfTemplate ? 3 : -1)))));

			return GenerateArrowsBitmaps(directions, backGroundColor);
		}

		private static Bitmap GenerateArrowBitmap(int direction)
		{
			int width, height;
			if ((direction == 0) || direction == 1)
			{
				width = 130;
				height = 260;
			}
			else
			{
				width = 260;
				height = 130;
			}

			var points = GetArrowPoints(direction, width, height);
			if (points == null)
			{
				return null;
			}

			var image = new Bitmap(width, height,
				PixelFormat.Format24bppRgb);
			using (var graphics = Graphics.FromImage(image))
			{
				var brush = new SolidBrush(Color.DarkOrchid);
				graphics.FillPolygon(brush, points);
			}
			return image;
		}

		/// <summary>
		/// The canvas is as large as the largest arrow and each arrow is centred. Up plus left
		/// gives a 260×260 canvas, with the up arrow at (65,0) and the left arrow at (0,65).
		/// </summary>
		private static Bitmap GenerateArrowsBitmaps(IEnumerable<int> directions, Color backGroundColor)
		{
			IList<Size> listOfSizes = new List<Size>();
			int maxWidth = 0;
			int maxHeight = 0;

			foreach (var direction in directions)
			{
				if (direction == 0 || direction == 1)
				{
					listOfSizes.Add(new Size(130, 260));
					maxWidth = Math.Max(maxWidth, 130);
					maxHeight = Math.Max(maxHeight, 260);
				}
				else
				{
					listOfSizes.Add(new Size(260, 130));
					maxWidth = Math.Max(maxWidth, 260);
					maxHeight = Math.Max(maxHeight, 130);
				}
			}

			var image = new Bitmap(maxWidth, maxHeight,
				PixelFormat.Format24bppRgb);
			using (var graphics = Graphics.FromImage(image))
			{
				if (backGroundColor != Color.Black)
				{
					graphics.Clear(backGroundColor);
				}

				var brush = new SolidBrush(Color.DarkOrchid);
				int i = 0;
				foreach (var direction in directions)
				{
					var points = GetArrowPoints(direction, listOfSizes[i].Width, listOfSizes[i].Height,
						(maxWidth - listOfSizes[i].Width)/2, (maxHeight - listOfSizes[i].Height)/2);
					if (points != null)
					{
						graphics.FillPolygon(brush, points);
					}

					i++;
				}
				brush.Dispose();
			}
			return image;
		}

		private static Point[] GetArrowPoints(int direction, int width, int height)
		{
			return GetArrowPoints(direction, width, height, 0, 0);
		}

		/// <summary>
		/// Scales the unit polygon to the given size, rounds it and shifts it by the offset; an
		/// unknown direction returns null.
		/// </summary>
		private static Point[] GetArrowPoints(int direction, int width, int height, int offsetX, int offsetY)
		{
			PointF[] points = null;

			switch (direction)
			{
				case 0:
					points = ArrowUp;
					break;
				case 1:
					points = ArrowDown;
					break;
				case 2:
					points = ArrowLeft;
					break;
				case 3:
					points = ArrowRight;
					break;
			}

			if (points == null)
			{
				return null;
			}
			var scaledPoints = new List<Point>(points.Length);
			scaledPoints.AddRange(points.Select(t => new Point(offsetX + Convert.ToInt32(t.X*width), offsetY + Convert.ToInt32(t.Y*height))));
			return scaledPoints.ToArray();
		}

		/// <summary>
		/// Measures the spread of the candidate positions relative to the tile size, divides it by
		/// a fixed threshold per axis and caps it at 1, and returns 1 minus the worse axis. With
		/// fewer than two candidates it returns 1. For 2000 px and a 5 px spread in X: 0.0025 /
		/// 0.005 = 0.5, so the result is at most 0.5.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		private double GetQualityMeasureFromPlacementInfo(StitchingResultFromPairwiseResults pairwiseStitchingResults, IProcessingItem processingItemToPosition)
		{
			if (pairwiseStitchingResults.PlacementInfos.Count < 2)
			{
				return 1.0;
			}

			int tileWidth = ProcessingItemUtils.GetPixelWidthFromProcessingItem(processingItemToPosition);
			int tileHeight = ProcessingItemUtils.GetPixelHeightFromProcessingItem(processingItemToPosition);

			int maxPosX = Int32.MinValue;
			int minPosX = Int32.MaxValue;
			int maxPosY = Int32.MinValue;
			int minPosY = Int32.MaxValue;

			foreach (var placementInfo in pairwiseStitchingResults.PlacementInfos)
			{
				var posXY = CalculateStitchedPosition(placementInfo);

				maxPosX = Math.Max(maxPosX, posXY.Item1);
				minPosX = Math.Min(minPosX, posXY.Item1);

				maxPosY = Math.Max(maxPosY, posXY.Item2);
				minPosY = Math.Min(minPosY, posXY.Item2);
			}

			int differenceX = maxPosX - minPosX;
			int differenceY = maxPosY - minPosY;

			double xMeasure = (double) differenceX/tileWidth;
			double yMeasure = (double) differenceY/tileHeight;

			double xThreshold = 0.005;
			double yThreshold = 0.004166666666666667;

			double xQualityMeasure = Math.Min(1.0, xMeasure/xThreshold);
			double yQualityMeasure = Math.Min(1.0, yMeasure/yThreshold);

			return 1.0 - Math.Max(xQualityMeasure, yQualityMeasure);
		}

		/// <summary>
		/// Writes the CSV header rows once, when the loggers have just been opened.
		/// </summary>
		private void LogPrologues()
		{
			if (stitchingLogger != null)
			{
				stitchingLogger.Log(
					"Row,Column,deviationX (relative),deviationY (relative),stitched with,abs. position X,abs. position Y,max Error X,max Error Y,MaxCorr,MeanCorr,MinCorr,StdDevCorr\r\n");
			}

			if (correlationResultLogger != null)
			{
				correlationResultLogger.Log(
					"Row Source,Column Source,M-Index Source,Row Template,Column Template, M-Index Template,max. correlation value, min. correlation value, mean, std.dev., is acceptable, orig. Mean (source), orig. std.dev (source), mean of mean subtracted (source), std.dev. of mean subtracted (source),  Mean (template), orig. std.dev (template), mean of mean subtracted (template), std.dev. of mean subtracted (template)\r\n");
			}
		}

		private void LogCorrelationResult(NeighborhoodMaintainer.CorrelationPair corrPair,
			PairwiseCorrelation.CorrelationResult result)
		{
			if (correlationResultLogger != null)
			{
				int mIndexSource = ProcessingItemUtils.GetMIndexFromProcessingItem(corrPair.Source);
				int mIndexTemplate = ProcessingItemUtils.GetMIndexFromProcessingItem(corrPair.Template);

				LogCorrelationResult(corrPair.SourceColumn, corrPair.SourceRow, mIndexSource, corrPair.TemplateColumn, corrPair.TemplateRow, mIndexTemplate, result);
			}
		}

		/// <summary>
		/// One row per correlated pair. Acceptance is evaluated again with the current gates, so it
		/// matches what the maintainer used.
		/// </summary>
		private void LogCorrelationResult(int sourceColumn, int sourceRow, int sourceMIndex, int templateColumn, int templateRow, int templateMIndex,
			PairwiseCorrelation.CorrelationResult result)
		{
			if (correlationResultLogger != null)
			{
				bool accepted = IsCorrelationAcceptable(result);
				string s =
					String.Format(
						"{0},{1},{9},{2},{3},{10},{4},{5},{6},{7},{8},{11},{12},{13},{14},{15},{16},{17},{18}\r\n",
						sourceRow, sourceColumn, templateRow,
						templateColumn, result.MaxCorrelationValue, result.MinCorrelationValue, result.MeanCorrelationValue, result.StdDeviationCorrelationValue,
						accepted ? "yes" : "no", sourceMIndex, templateMIndex,
						result.ImageCharacteristicsSource.OriginalMean, result.ImageCharacteristicsSource.OriginalStandardDeviation,
						result.ImageCharacteristicsSource.MeanOfMeanSubtracted, result.ImageCharacteristicsSource.StandardDeviationOfMeanSubtracted,
						result.ImageCharacteristicsTemplate.OriginalMean, result.ImageCharacteristicsTemplate.OriginalStandardDeviation,
						result.ImageCharacteristicsTemplate.MeanOfMeanSubtracted, result.ImageCharacteristicsTemplate.StandardDeviationOfMeanSubtracted);
				correlationResultLogger.Log(s);
			}
		}

		/// <summary>
		/// One row per placed tile, taken from its primary pair only, with the search range for
		/// that pair's direction.
		/// </summary>
		private void LogTile(CorrelationDataMaintainerBase.PositionedTiles positionedTile)
		{
			if (stitchingLogger != null)
			{
				Tuple<int, int> x = CalculateStitchedPosition(positionedTile);
				Tuple<int, int> m = GetMaxErrorForCorrelation(positionedTile.ColumnOfSourceTile, positionedTile.RowOfSourceTile,
					positionedTile.IsSourceLeftOfTemplate | positionedTile.IsSourceRightOfTemplate);
				string s = String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}\r\n",
					positionedTile.RowOfTemplateTile, positionedTile.ColumnOfTemplateTile,
					positionedTile.CorrelationResult.DeviationTheoreticalPositionX,
					positionedTile.CorrelationResult.DeviationTheoreticalPositionY,
					positionedTile.GetRelationOfSourceRelativeToTemplateAsInformalString(),
					x.Item1, x.Item2,
					m.Item1,
					m.Item2,
					positionedTile.CorrelationResult.MaxCorrelationValue,
					positionedTile.CorrelationResult.MeanCorrelationValue,
					positionedTile.CorrelationResult.MinCorrelationValue,
					positionedTile.CorrelationResult.StdDeviationCorrelationValue);
				stitchingLogger.Log(s);
			}
		}

		/// <summary>
		/// Immutable record of one placement. The list of placements is copied when it is built and
		/// exposed only as a read-only view.
		/// </summary>
		[DataContract]
		public class StitchingResultFromPairwiseResults
		{
			private readonly int rowOfTemplateTile;
			private readonly int columnOfTemplateTile;
			private readonly int mindexOfTemplateTile;
			private readonly int finalPositionX;
			private readonly int finalPositionY;
			private readonly List<CorrelationDataMaintainerBase.PlacementInfo> placementInfos;
			private readonly CorrelationDataMaintainerBase.PositionedTiles.BasisOfDecisionMaking basisOfDecisionMaking;

			public StitchingResultFromPairwiseResults(CorrelationDataMaintainerBase.PositionedTiles.BasisOfDecisionMaking basisOfDecisionMaking, int rowOfTemplate, int columnOfTemplate, int mindexOfTemplate, int finalPositionX, int finalPositionY,
				IEnumerable<CorrelationDataMaintainerBase.PlacementInfo> placementInfos)
				: this(basisOfDecisionMaking, rowOfTemplate, columnOfTemplate, mindexOfTemplate, finalPositionX, finalPositionY)
			{
					this.placementInfos = placementInfos.ToList();
			}

			public StitchingResultFromPairwiseResults(CorrelationDataMaintainerBase.PositionedTiles.BasisOfDecisionMaking basisOfDecisionMaking, int rowOfTemplate, int columnOfTemplate, int mindexOfTemplate, int finalPositionX, int finalPositionY,
				CorrelationDataMaintainerBase.PlacementInfo placementInfo)
				: this(basisOfDecisionMaking, rowOfTemplate, columnOfTemplate, mindexOfTemplate, finalPositionX, finalPositionY)
			{
				this.placementInfos = new List<CorrelationDataMaintainerBase.PlacementInfo>(1) { placementInfo };
			}

			private StitchingResultFromPairwiseResults(CorrelationDataMaintainerBase.PositionedTiles.BasisOfDecisionMaking basisOfDecisionMaking, int rowOfTemplate, int columnOfTemplate, int mindexOfTemplate, int finalPositionX, int finalPositionY)
			{
				this.basisOfDecisionMaking = basisOfDecisionMaking;
				rowOfTemplateTile = rowOfTemplate;
				columnOfTemplateTile = columnOfTemplate;
				mindexOfTemplateTile = mindexOfTemplate;
				this.finalPositionX = finalPositionX;
				this.finalPositionY = finalPositionY;
			}

			public int RowOfTemplateTile
			{
				get { return rowOfTemplateTile; }
			}

			public int ColumnOfTemplateTile
			{
				get { return columnOfTemplateTile; }
			}

			public int MindexOfTemplateTile
			{
				get { return mindexOfTemplateTile; }
			}

			public int FinalPositionX
			{
				get { return finalPositionX; }
			}

			public int FinalPositionY
			{
				get { return finalPositionY; }
			}

			public CorrelationDataMaintainerBase.PositionedTiles.BasisOfDecisionMaking BasisOfDecisionMakingOfPlacement
			{
				get { return basisOfDecisionMaking; }
			}

			public IList<CorrelationDataMaintainerBase.PlacementInfo> PlacementInfos
			{
				get { return placementInfos.AsReadOnly(); }
			}
		}

		#region Helper class MToRowCol

		/// <summary>
		/// Sorted by scan index; a lookup that fails returns -1, -1 and false.
		/// </summary>
		private class MToRowCol
		{
			private SortedList<int, RowCol> list = new SortedList<int, RowCol>();

			public void Add(int m, int column, int row)
			{
				list.Add(m, new RowCol(row, column));
			}

			public bool TryGetColumnRowForMIndex(int m, out int column, out int row)
			{
				RowCol rowCol;
				if (list.TryGetValue(m, out rowCol))
				{
					column = rowCol.Column;
					row = rowCol.Row;
					return true;
				}
				column = row = -1;
				return false;
			}
		}

		#endregion Helper class MToRowCol

		#region StitcherCoreParameters

		/// <summary>
		/// A NaN constant turns its gate off. By default only gates 3 and 4 are active and outlier
		/// gating is off.
		/// </summary>
		public class StitcherCoreParameters
		{
			private double correlationGateConstant1;
			private double correlationGateConstant2;
			private double correlationGateConstant3;
			private double correlationGateConstant4;
			private double correlationGateConstant5;
			private double correlationGateConstant6;

			private double displacementGateConstantX;
			private double displacementGateConstantY;

			public StitcherCoreParameters()
			{
				SetDefault();
			}

			public double CorrelationGateConstant1
			{
				get { return correlationGateConstant1; }
				set { correlationGateConstant1 = value; }
			}

			public double CorrelationGateConstant2
			{
				get { return correlationGateConstant2; }
				set { correlationGateConstant2 = value; }
			}

			public double CorrelationGateConstant3
			{
				get { return correlationGateConstant3; }
				set { correlationGateConstant3 = value; }
			}

			public double CorrelationGateConstant4
			{
				get { return correlationGateConstant4; }
				set { correlationGateConstant4 = value; }
			}

			public double CorrelationGateConstant5
			{
				get { return correlationGateConstant5; }
				set { correlationGateConstant5 = value; }
			}

			public double CorrelationGateConstant6
			{
				get { return correlationGateConstant6; }
				set { correlationGateConstant6 = value; }
			}

			public double DisplacementGateConstantX
			{
				get { return displacementGateConstantX; }
				set { displacementGateConstantX = value; }
			}

			public double DisplacementGateConstantY
			{
				get { return displacementGateConstantY; }
				set { displacementGateConstantY = value; }
			}

			public void SetDefault()
			{
				CorrelationGateConstant1 = Double.NaN;
				CorrelationGateConstant2 = Double.NaN;
				CorrelationGateConstant3 = 0.8;
				CorrelationGateConstant4 = 1.0;
				CorrelationGateConstant5 = Double.NaN;
				CorrelationGateConstant6 = Double.NaN;

				DisplacementGateConstantX = Double.NaN;
				DisplacementGateConstantY = Double.NaN;
			}
		}

		#endregion StitcherCoreParameters

		#region StitchingParameters

		/// <summary>
		/// Adds the pixel geometry of the run to the calibration. The jitter pixel values are
		/// computed again from the current tile size or overlap on every read.
		/// </summary>
		private class StitchingParameters : StitchingCalibrationInfo2
		{
			private int cameraImageWidth;
			private int cameraImageHeight;

			private double overlapX;
			private double overlapY;

			private double startOffsetX;
			private double startOffsetY;

			private int rowFirstTile;
			private int columnFirstTile;


			public StitchingParameters()
			{
				SetDefault();
			}

			public double OverlapX
			{
				get { return overlapX; }
				set { overlapX = value; }
			}

			public double OverlapY
			{
				get { return overlapY; }
				set { overlapY = value; }
			}

			public RowCol FirstAbsolutePositionedTile
			{
				get { return new RowCol(RowFirstAbsolutePositionedTile, ColumnFirstAbsolutePositionedTile); }
			}

			public int RowFirstAbsolutePositionedTile
			{
				get { return rowFirstTile; }
				set { rowFirstTile = value; }
			}


			public int ColumnFirstAbsolutePositionedTile
			{
				get { return columnFirstTile; }
				set { columnFirstTile = value; }
			}

			public int TileWidth
			{
				get { return cameraImageWidth; }
				set { cameraImageWidth = value; }
			}

			public int TileHeight
			{
				get { return cameraImageHeight; }
				set { cameraImageHeight = value; }
			}

			public double XPositionFirstAbsolutePositionedTile
			{
				get { return startOffsetX; }
				set { startOffsetX = value; }
			}

			public double YPositionFirstAbsolutePositionedTile
			{
				get { return startOffsetY; }
				set { startOffsetY = value; }
			}

			public double JitterXTopBottomInPixels
			{
				get { return CalculateJitterXTopBottomInPixels(cameraImageWidth); }
			}

			public double JitterYTopBottomInPixels
			{
				get { return CalculateJitterYTopBottomInPixels(OverlapY); }
			}

			public double JitterYTopBottomFirstRowInPixels
			{
				get { return CalculateJitterYTopBottomFirstRowInPixels(OverlapY); }
			}

			public double JitterXLeftRightInPixels
			{
				get { return CalculateJitterXLeftRightInPixels(OverlapX); }
			}

			public double JitterYLeftRightInPixels
			{
				get { return CalculateJitterYLeftRightInPixels(cameraImageHeight); }
			}
		}


		#endregion StitchingParameters
	}
}
