/*
 * Computes focus support points for the tiled regions of one or more sample holders and sizes
 * tiles from camera geometry. A calculator is built from sample holders, given directly or taken
 * from the acquisition blocks of a hardware experiment, and copies them into a fixed array. For
 * each holder, CalculateFocusPoints stores the tile dimension on the holder and gets grouped tile
 * positions from it. It turns each acquisition region's positions into tile centers with the
 * chosen tiling mode, then replaces the region's support points with those the focus point
 * strategy picks. GetSupportPoints later collects copies of all these points plus the single tile
 * regions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Algorithm;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition {

	/// <summary>
	/// This class calculates the focus points of a given experiment.
	/// </summary>
	public sealed class FocusPointCalculator {
		#region Static
		/// <summary>
		/// Shared by all instances. Log writes through it at debug level, and CalculateFocusPoints
		/// checks its debug flag before building the costly summary.
		/// </summary>
		private static readonly ILog2 logger = Log4NetWrapper.GetLogger(typeof(FocusPointCalculator));
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="FocusPointCalculator"/> class based on the specified hardware experiment.
		/// </summary>
		/// <param name="experiment">The experiment.</param>
		/// <exception cref="ArgumentException">Thrown when experiment is <c>null</c>.</exception>
		public FocusPointCalculator([NotNull] HardwareExperiment experiment)
			: this(GetSampleHolders(experiment)) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FocusPointCalculator"/> class based on the specified <paramref name="sampleHolders"/>.
		/// </summary>
		/// <param name="sampleHolders">The sample holders.</param>
		/// <exception cref="ArgumentException">Thrown when sampleHolders is <c>null</c>.</exception>
		public FocusPointCalculator([NotNull] params SampleHolder[] sampleHolders)
			: this((IEnumerable<SampleHolder>) sampleHolders) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FocusPointCalculator"/> class based on the specified <paramref name="sampleHolders"/>.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown when sampleHolders is <c>null</c> or when it contains null-values.</exception>
		/// <param name="sampleHolders">The sample holders.</param>
		public FocusPointCalculator([NotNull] IEnumerable<SampleHolder> sampleHolders) {
			if (sampleHolders == null) {
				throw new ArgumentNullException("sampleHolders");
			}
			// The sequence is enumerated here and again by ToArray below, so a lazy source such as
			// the query from GetSampleHolders runs twice. An empty sequence is accepted and gives
			// a calculator that produces no support points.
			if (sampleHolders.Any(sh => sh == null)) {
				throw new ArgumentException("sampleHolders must be non-null.", "sampleHolders");
			}

			// Copying to an array fixes the set of holders for the lifetime of the calculator. The
			// holders themselves stay shared with the caller and are changed by TileOverlap and
			// CalculateFocusPoints.
			this.sampleHolders = sampleHolders.ToArray();
			TissueRegionDilation = 0;
		}

		/// <summary>
		/// Gets or sets the focus point strategy.
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown when the value is <c>null</c>.</exception>
		[NotNull]
		public IFocusPointStrategy FocusPointStrategy {
			get { return focusPointStrategy; }
			set {
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				focusPointStrategy = value;
			}
		}

		/// <summary>
		/// Gets or sets the tile overlapping (0.0 .. 1.0) with respect to their size.
		/// </summary>
		public double TileOverlap {
			// Reads the overlap of the first holder only, which stands for all of them because the
			// setter writes every holder. With no holders, FirstOrDefault gives 0, meaning tiles
			// do not overlap.
			get { return sampleHolders.Select(s => s.Overlap).FirstOrDefault(); }
			set {
				foreach (SampleHolder holder in sampleHolders) {
					holder.Overlap = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the tiling mode.
		/// </summary>
		public Tiling TilingMode { get; set; }

		/// <summary>
		/// Gets or sets the dilation of the calculated tissue regions.
		/// </summary>
		public int TissueRegionDilation{ get; set; }

		/// <summary>
		/// Returns the tiling strategy for the specified tiling enumeration value.
		/// </summary>
		/// <param name="value">The enumeration value.</param>
		/// <param name="holder">The corresponding sample holder.</param>
		/// <param name="mode">The surface mode.</param>
		/// <returns>The tiling strategy.</returns>
		private ICalculateTileCenters GetTilingStrategy(Tiling value, SampleHolder holder, FocusSurfaceMode mode) {
			// A new strategy object is created on each call. Only Adaptive uses the holder and
			// surface mode; the grid variants take no arguments. An undefined enum value throws.
			switch (value) {
				case Tiling.RegularGrid:
					return new AcquisitionTiling();
				case Tiling.Adaptive:
					return new AdaptiveTiling(holder, mode);
				case Tiling.RegularGridInsideOnly:
					return new InsideOnlyAcquisitionTiling();
				default:
					throw new ArgumentOutOfRangeException("value");
			}
		}

		/// <summary>
		/// Gets the tile dimension from the camera and the microscope.
		/// </summary>
		/// <param name="camera">The camera.</param>
		/// <exception cref="ArgumentException">Thrown when there are no valid stage coordinates available.</exception>
		/// <exception cref="ArgumentNullException">Thrown when the <paramref name="camera"/> is null.</exception>
		/// <returns>The tile dimension</returns>
		public static TileDimension GetTileDimension([NotNull] Zenlelio.Micro.Devices.Cameras.Camera camera) {
			if (camera == null) {
				throw new ArgumentNullException("camera");
			}

			// Uses the camera's already scaled rectangle and maximum size, so the result is in the
			// camera's current scaled units. The overload below computes the same values from raw
			// pixels and an explicit magnification.
			Rect imageRectangle = camera.ScaledImageRectangle;
			Size maxImageSize = camera.ScaledMaxImageSize;

			return GetTileDimension(imageRectangle, maxImageSize);
		}

		/// <summary>
		/// Gets the tile dimension from the camera and the microscope.
		/// </summary>
		/// <param name="camera">The camera.</param>
		/// <param name="totalMagnification">The magnification of the optical path.</param>
		/// <exception cref="ArgumentException">Thrown when there are no valid stage coordinates available.</exception>
		/// <exception cref="ArgumentNullException">Thrown when the <paramref name="camera"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException">Thrown when totalMagnification is less or equal to zero.</exception>
		/// <returns>The tile dimension</returns>
		public static TileDimension GetTileDimension(Zenlelio.Micro.Devices.Cameras.Camera camera, double totalMagnification) {
			if (camera == null) {
				throw new ArgumentNullException("camera");
			}

			if (totalMagnification <= 0) {
				throw new ArgumentOutOfRangeException("totalMagnification", "totalMagnification must be positive.");
			}

			Rect imageRectangle = camera.ImageRectangle;
			Size pixelDistances = camera.ImagePixelDistances;
			double pixelDistanceX = pixelDistances.Width;
			double pixelDistanceY = pixelDistances.Height;

			// Each pixel coordinate and extent is converted to a distance with the magnification
			// and the pixel spacing of its own axis, so X and Y can have different pixel spacings.
			Rect imageSize = new Rect(
				ScalingCalculator.ConvertPixelsToDistance(imageRectangle.X, totalMagnification, pixelDistanceX),
				ScalingCalculator.ConvertPixelsToDistance(imageRectangle.Y, totalMagnification, pixelDistanceY),
				ScalingCalculator.ConvertPixelsToDistance(imageRectangle.Width, totalMagnification, pixelDistanceX),
				ScalingCalculator.ConvertPixelsToDistance(imageRectangle.Height, totalMagnification, pixelDistanceY));

			Size maxImageSize = camera.MaxImageSize;
			// The maximum sensor size goes through the same per-axis conversion, so both inputs to
			// the shared overload are in the same units.
			Size maxImageSize2 = new Size(
				ScalingCalculator.ConvertPixelsToDistance(maxImageSize.Width, totalMagnification, pixelDistanceX),
				ScalingCalculator.ConvertPixelsToDistance(maxImageSize.Height, totalMagnification, pixelDistanceY));

			return GetTileDimension(imageSize, maxImageSize2);
		}

		/// <summary>
		/// Calculates the focus points of the specified experiment based on the <paramref name="tileDimension"/> and the specified <paramref name="options"/>.
		/// </summary>
		/// <param name="tileDimension">The width and the height of the tile in micrometers.</param>
		/// <param name="options">The options.</param>
		/// <exception cref="ArgumentNullException">Thrown when the <paramref name="options"/> is null.</exception>
		/// <exception cref="ArgumentException">Thrown when the <paramref name="tileDimension"/> member Width or Height is non-positive.</exception>
		/// <exception cref="InvalidOperationException">Thrown when no sensible sampling bounds could be calculated.</exception>
		public void CalculateFocusPoints(TileDimension tileDimension, [NotNull] FocusSurfaceOptions options) {
			// Checked before logging or touching any holder, so invalid input leaves the holders
			// unchanged.
			if ((tileDimension.Height <= 0) || (tileDimension.Width <= 0))
				throw new ArgumentException("tileDimension Height and Width must be positive.", "tileDimension");
			if (options == null)
				throw new ArgumentNullException("options");

			Log("{0}:\n    Starting focus point calculation with tileDimension {1} and options {2}.", this, tileDimension, options);

			// The step between tile centers is the tile size less the overlap share. For example,
			// a tile 500 wide with overlap 0.1 gives 500 * 0.9 = 450. An overlap of 1 gives a step
			// of 0.
			double tileXDistance = tileDimension.Width * (1 - TileOverlap);
			double tileYDistance = tileDimension.Height * (1 - TileOverlap);

			// This step size, not the full tile size, is what the tiling and focus strategies
			// receive as the frame size.
			Size frameSize = new Size(tileXDistance, tileYDistance);

			foreach (SampleHolder sampleHolder in sampleHolders) {
				// The holder's TileDimension is overwritten here before its tile positions are
				// computed.
				TilePositionGroups tilePositionGroups = UpdateTileRegions(sampleHolder, tileDimension, options);

				Log("Calculating focus points for sample holder {0} with {1} position groups.", sampleHolder, tilePositionGroups.PositionGroups.Count);


				// One tiling strategy per holder, reused for all of that holder's position groups.
				ICalculateTileCenters tiling = GetTilingStrategy(TilingMode, sampleHolder, options.SurfaceMode);
				for (int index = 0; index < tilePositionGroups.PositionGroups.Count; index++) {
					TilePositionCollection tilePositions = tilePositionGroups.PositionGroups[index];
					// Empty groups are skipped because the region id is read from the group's
					// first position. All positions in a group are taken to belong to that one
					// region.
					if (tilePositions.Count != 0) {
						long id = tilePositions[0].RegionInfo.Id;
						TileRegion tileRegion = sampleHolder.FindTileRegionWithId(id);
						Log("Processing position group {0} with {3} positions (contour type {2}; {1}).", index, tileRegion, tileRegion.ContourType, tilePositions.Count);
						// Regions not used for acquisition keep whatever support points they had,
						// and GetSupportPoints ignores those regions.
						if (!tileRegion.IsUsedForAcquisition) {
							Log("Skipping position group {0} since it is not used for acquisition.", index);
							continue;
						}


						IList<Point3D> tiles = tiling.CalculateTileCenters(tilePositions, tileRegion, frameSize);
						// Cleared so that repeated calculations replace the region's points
						// instead of adding to them.
						tileRegion.SupportPoints.Clear();
						// With an onion-skin strategy, Margin is set on the shared strategy
						// instance for every group, so the value from the last group remains
						// afterwards.
						if (FocusPointStrategy is OnionSkinFocusPointStrategy) {
							OnionSkinFocusPointStrategy stra = (OnionSkinFocusPointStrategy)FocusPointStrategy;
							// The margin grows with the dilation measured in frame steps. With
							// dilation 0 it is 2 + (int)0.8 = 2. With dilation 100 and a 450 by
							// 300 frame it is 2 + (int)(100 / 300 + 0.8) = 2 + (int)1.13 = 3. The
							// division is done in double because Math.Min returns double.
							stra.Margin = 2 + (int) ((TissueRegionDilation / Math.Min(frameSize.Width, frameSize.Height)) + 0.8);     // !!! Workaround 

							Log("Setting OnionSkinMargin to {0} for Framesize Width = {1} and Height = {2} for TissueRegionDilation = {3}", stra.Margin, frameSize.Width, frameSize.Height, TissueRegionDilation);
						}
						else if (!(FocusPointStrategy is EveryNthRowAndColumnFocusPointStrategy)) {
							// For any strategy other than these three, tile centers are first
							// eroded by a temporary onion-skin instance with the same margin rule,
							// and the configured strategy then chooses from the reduced set.
							// Every-Nth and every-tile strategies see all tiles.
							if (!(FocusPointStrategy is EveryTileFocusPointStrategy)) {
								OnionSkinFocusPointStrategy stra = new OnionSkinFocusPointStrategy(0.1, 1, 3, 24);
								stra.Margin = 2 + (int) ((TissueRegionDilation / Math.Min(frameSize.Width, frameSize.Height)) + 0.8);
								tiles = stra.ErodedPointsList(new[] { tiles }, frameSize);

							}
						}

						// Each region is handed over as a one-element collection, so the strategy
						// works on one region at a time.
						IEnumerable<Point3D> tileRegionSupportPoints = FocusPointStrategy.CalculateFocusPoints(new[] { tiles }, frameSize);
						foreach (Point3D point in tileRegionSupportPoints) {
							tileRegion.SupportPoints.Add(ToSupportPoint(point));
						}
						Log("Added {0} support points for position group {1} to {2}.", tileRegion.SupportPoints.Count, index, tileRegion);
					}
				}
			}

			// GetSupportPoints clones every point, so the summary is built only when debug output
			// is enabled. It is called twice here and therefore copies twice.
			if (logger.IsDebugEnabled) {
				Log("Calculated {0} support points in total (includes single tile regions).", GetSupportPoints().Length);
				Log("Support points:\n{0}", string.Join<SupportPoint>("\n", GetSupportPoints()));
			}
		}



		/// <summary>
		/// Gets the support points of all support point holders (tile regions and single tile regions).
		/// </summary>
		/// <returns>The calculated support points; this collection may be empty.</returns>
		public SupportPoint[] GetSupportPoints() {
			// Points are gathered lazily per holder, tile regions first and then single tile
			// regions, and ToArray materialises them once at the end.
			IEnumerable<SupportPoint> supportPoints = Enumerable.Empty<SupportPoint>();
			foreach (SampleHolder sampleHolder in sampleHolders) {
				// Tile region points are cloned, so changing the returned points does not change
				// the support points stored in the regions.
				IEnumerable<SupportPoint> tileSupportPoints = sampleHolder.TileRegions
					.Where(tileRegion => tileRegion.IsUsedForAcquisition)
					.SelectMany(tr => tr.SupportPoints)
					.Select(sp => (SupportPoint) sp.Clone());
				supportPoints = supportPoints.Concat(tileSupportPoints);

				// One point is built from each single tile region's own X, Y and Z.
				IEnumerable<SupportPoint> singleTileSupportPoints = sampleHolder.SingleTileRegions
					.Where(tileRegion => tileRegion.IsUsedForAcquisition)
					.Select(str => new SupportPoint(str.X, str.Y, str.Z));
				supportPoints = supportPoints.Concat(singleTileSupportPoints);
			}
			return supportPoints.ToArray();
		}

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </returns>
		public override string ToString() {
			var sb = new StringBuilder(GetType().Name);
			sb.Append(" { ");
			sb.Append("FocusPointStrategy = ").Append(FocusPointStrategy);
			sb.Append(", TileOverlap = ").Append(TileOverlap);
			sb.Append(", TilingMode = ").Append(TilingMode);
			sb.Append(", SampleHolders = {");
			// Takes all but the last holder with a trailing comma, then appends the last one
			// without a comma. For holders A and B the text ends in "SampleHolders = { A, B } }".
			// With no holders, Take receives -1 and yields nothing and Any is false, giving
			// "SampleHolders = { } }".
			foreach (SampleHolder sampleHolder in sampleHolders.Take(sampleHolders.Length - 1)) {
				sb.Append(' ').Append(sampleHolder).Append(',');
			}
			if (sampleHolders.Any()) {
				sb.Append(' ').Append(sampleHolders.Last());
			}
			sb.Append(" } }");
			return sb.ToString();
		}

		/// <summary>
		/// Gets the sample holders of the specified hardware experiment.
		/// </summary>
		/// <param name="experiment">The hardware experiment.</param>
		/// <returns>The list of sample holders available within the specified experiment.</returns>
		/// <exception cref="InvalidOperationException">Thrown when the experiment does not contain any sample holder.</exception>
		/// <exception cref="ArgumentNullException">Thrown when the <paramref name="experiment"/> is null.</exception>
		[NotNull]
		internal static IEnumerable<SampleHolder> GetSampleHolders(HardwareExperiment experiment) {
			if (experiment == null)
				throw new ArgumentNullException("experiment");
			// Only acquisition blocks and their RegionsSetup sub-dimensions contribute holders.
			// The result is a lazy query that runs when the constructor reads it, and an
			// experiment with no such setups gives an empty sequence.
			IEnumerable<AcquisitionBlock> acqBlocks = experiment.ExperimentBlocks.OfType<AcquisitionBlock>();
			IEnumerable<RegionsSetup> regionsSetups = acqBlocks.SelectMany(b => b.SubDimensionSetups.OfType<RegionsSetup>());
			return regionsSetups.Select(regionsSetup => regionsSetup.SampleHolder).WhereNotNull();
		}

		/// <summary>
		/// Truns the specified dimensions into a <see cref="TileDimension"/>.
		/// </summary>
		/// <param name="scaledImageRectangle">The rectangle with distances.</param>
		/// <param name="scaledMaxImageSize">The maximum image size of the used camera with distances.</param>
		/// <exception cref="ArgumentException">Thrown when the value <paramref name="scaledImageRectangle"/> Width or Height is non-positive or <paramref name="scaledMaxImageSize"/> has at least one component with a length of zero.</exception>
		/// <returns>The tile dimension</returns>
		internal static TileDimension GetTileDimension(Rect scaledImageRectangle, Size scaledMaxImageSize) {
			// The image rectangle must have positive extents, while the maximum size only has to
			// be non-zero in both components.
			if ((scaledImageRectangle.Width <= 0) || (scaledImageRectangle.Height <= 0))
				throw new ArgumentException("Width and Height of scaledImageRectangle must be positive.", "scaledImageRectangle");
			if ((scaledMaxImageSize.Height == 0) || (scaledMaxImageSize.Width == 0))
				throw new ArgumentException("Width and Height of scaledMaxImageSize must be non-zero.", "scaledMaxImageSize");
			// The single rectangle and size pair is passed as a one-element array to the shared
			// helper that derives the maximum tile dimension.
			var image = new Pair<Rect, Size>(scaledImageRectangle, scaledMaxImageSize);
			return TilesHelper.CalculateMaximumTileDimensionFromRectSizeFrames(new[] { image });
		}


		#region ExperimentReader
		/// <summary>
		/// Reads the experiment from the specified file and returns the hardware experiment.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <exception cref="ArgumentNullException">Thrown when file is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">Thrown when the file does not exist.</exception>
		/// <returns>The resulting hardware experiment.</returns>
		[NotNull]
		internal static HardwareExperiment ReadExperiment(string file) {
			if (file == null)
				throw new ArgumentNullException("file");
			// A relative path resolves against the process's current directory. The full path is
			// used for both the existence check and the error message.
			string fullFilename = Path.GetFullPath(file);
			if (!File.Exists(fullFilename))
				throw new FileNotFoundException("File not found:" + fullFilename, fullFilename);

			// Loads into a fresh instance. Exceptions from loading are not caught here and reach
			// the caller.
			HardwareExperiment expToAcquire = new HardwareExperiment();
			expToAcquire.LoadFromXmlFile(fullFilename);
			return expToAcquire;
		}

		#endregion


		#region Private helpers

		/// <summary>
		/// Updates the tile regions of the specified <paramref name="sampleHolder"/> using the specified <paramref name="tileDimension"/> and the specified <paramref name="options"/>.
		/// </summary>
		private static TilePositionGroups UpdateTileRegions(SampleHolder sampleHolder, TileDimension tileDimension, FocusSurfaceOptions options) {
			// The holder keeps this dimension after the call. It is set before the positions are
			// computed from the options.
			sampleHolder.TileDimension = tileDimension;
			return sampleHolder.CalculateTilePositions(options);
		}

		private static SupportPoint ToSupportPoint(Point3D point) {
			return new SupportPoint(point.X, point.Y, point.Z);
		}

		/// <summary>
		/// Marks format as a format string, so analysis tools can check the arguments against its
		/// placeholders.
		/// </summary>
		[StringFormatMethod("format")]
		private static void Log(string format, params object[] args) {
			logger.DebugFormat(format, args);
		}
		#endregion

		/// <summary>
		/// Assigned once in the constructor, never replaced and never null.
		/// </summary>
		[NotNull] private readonly SampleHolder[] sampleHolders;

		/// <summary>
		/// A tiling mode.
		/// </summary>
		public enum Tiling {
			/// <summary>
			/// A tiling based on the frame size.
			/// </summary>
			RegularGrid,

			/// <summary>
			/// An adaptive tiling based on the convex hull.
			/// </summary>
			Adaptive,

			/// <summary>
			/// A tiling based on the frame size where only tiles which are inside the convex hull are used. 
			/// </summary>
			RegularGridInsideOnly
		}
		/// <summary>
		/// Defaults to every-tile, and the setter rejects null, so the strategy is never null.
		/// </summary>
		private IFocusPointStrategy focusPointStrategy = new EveryTileFocusPointStrategy();
	}
}
