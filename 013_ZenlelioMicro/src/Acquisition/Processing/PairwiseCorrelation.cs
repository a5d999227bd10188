/*
 * Finds how two neighbouring tiles line up. It cuts the overlapping strip from each tile, converts
 * both strips to 8- or 16-bit gray, and passes them to ProximityCalculator, which scores shifts
 * within the search range and returns a match map with its best cell. CorrelateEx runs one pass
 * for each similarity flag set in the input and can copy out each match map. Correlate2 runs
 * cross-correlation alone and returns only the result. Both paths first check for a zero search
 * range, which skips measuring and reports the theoretical position. The best cell is turned into
 * an offset from the theoretical position by subtracting half the map size, and the strip images
 * are disposed after measuring.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Acquisition.Processing
{
	public static class PairwiseCorrelation
	{
		/// <summary>
		/// Flag values let one input request both measures at once. A value of 0x03 makes
		/// CorrelateEx run two separate passes.
		/// </summary>
		[Flags]
		public enum SimiliarityMeasure
		{
			NormalizedCrossCorrelation = 0x01,
			NormalizedEuclideanDistance = 0x02
		}

		/// <summary>
		/// Immutable description of one tile pair. The source is the left or upper tile and the
		/// template is the right or lower one, because CreateImagesToCorrelateMinArea cuts the
		/// source strip from its right or bottom edge and the template strip from its left or top
		/// edge.
		/// </summary>
		public class CorrelationInput
		{
			/// <summary>
			/// When set, ConvertForStitch also gathers per-strip statistics. Results print them
			/// only if both are valid.
			/// </summary>
			private readonly bool calculateImageCharacteristics;
			/// <summary>
			/// Handed to ConvertForStitch.PixelOffset, so the source strip and the template strip
			/// get the same bias.
			/// </summary>
			private readonly double biasToSubtract;

			private readonly IProcessingItem sourceItem;
			private readonly IProcessingItem templateItem;

			/// <summary>
			/// Expected placement of the template. The measured deviation is added to it to form
			/// the best-match position.
			/// </summary>
			private readonly int theoreticalPosX;
			private readonly int theoreticalPosY;
			/// <summary>
			/// Largest shift searched in each direction. A zero in either axis makes
			/// HandlePathologicCorrelation return before any image work.
			/// </summary>
			private readonly int maxSearchRangeX;
			private readonly int maxSearchRangeY;

			/// <summary>
			/// Strip size in pixels: the strip width for side-by-side tiles and the strip height
			/// for stacked tiles.
			/// </summary>
			private readonly int overlap;
			private readonly bool isLeftRight;

			/// <summary>
			/// MostlyBlack makes ConvertForStitch invert both strips before measuring.
			/// </summary>
			private readonly StitchingMethodHint stitchingMethodHint;

			public CorrelationInput(IProcessingItem sourceItem, IProcessingItem templateItem,
				int theoreticalPositionX, int theoreticalPositionY, bool isLeftRight,
				int overlap, int maxSearchRangeX, int maxSearchRangeY,
				StitchingMethodHint methodHint, double biasToSubtract, bool calculateImageCharacteristics)
			{
				this.sourceItem = sourceItem;
				this.templateItem = templateItem;
				this.theoreticalPosX = theoreticalPositionX;
				this.theoreticalPosY = theoreticalPositionY;
				this.maxSearchRangeX = maxSearchRangeX;
				this.maxSearchRangeY = maxSearchRangeY;

				this.isLeftRight = isLeftRight;
				this.overlap = overlap;

				this.stitchingMethodHint = methodHint;
				this.biasToSubtract = biasToSubtract;
				this.calculateImageCharacteristics = calculateImageCharacteristics;
			}

			/// <summary>
			/// Copies every field so that CorrelationInputEx can wrap an existing input. The
			/// processing items are shared by reference, not cloned.
			/// </summary>
			public CorrelationInput(CorrelationInput other)
			{
				this.sourceItem = other.sourceItem;
				this.templateItem = other.templateItem;
				this.theoreticalPosX = other.theoreticalPosX;
				this.theoreticalPosY = other.theoreticalPosY;
				this.maxSearchRangeX = other.maxSearchRangeX;
				this.maxSearchRangeY = other.maxSearchRangeY;

				this.isLeftRight = other.isLeftRight;
				this.overlap = other.overlap;

				this.stitchingMethodHint = other.stitchingMethodHint;
				this.biasToSubtract = other.biasToSubtract;
				this.calculateImageCharacteristics = other.calculateImageCharacteristics;
			}

			public IProcessingItem SourceItem { get { return sourceItem; } }

			public IProcessingItem TemplateItem { get { return templateItem; } }

			public bool IsLeftRightArrangement { get { return isLeftRight; } }

			public bool IsTopBottomArrangement { get { return !IsLeftRightArrangement; } }

			public int Overlap { get { return overlap; } }

			public int TheoreticalPositionX { get { return theoreticalPosX; } }

			public int TheoreticalPositionY { get { return theoreticalPosY; } }

			public int MaxSearchRangeX { get { return maxSearchRangeX; } }

			public int MaxSearchRangeY { get { return maxSearchRangeY; } }

			public StitchingMethodHint MethodHint { get { return stitchingMethodHint; } }

			public double BiasToSubtract { get { return biasToSubtract; } }

			public bool CalculateImageCharacteristics { get { return calculateImageCharacteristics; } }
		}

		/// <summary>
		/// Adds the choice of similarity measures and whether match maps are copied into the
		/// results.
		/// </summary>
		public class CorrelationInputEx : CorrelationInput
		{
			private readonly SimiliarityMeasure methods;
			private readonly bool deliverMatchMaps;

			public CorrelationInputEx(CorrelationInput corrInput, SimiliarityMeasure methods, bool deliverMatchMaps)
				: base(corrInput)
			{
				this.methods = methods;
				this.deliverMatchMaps = deliverMatchMaps;
			}

			public SimiliarityMeasure SimiliarityMeasureMethod { get { return methods; } }

			public bool GetMatchMaps { get { return deliverMatchMaps; } }
		}

		/// <summary>
		/// Outcome of one measurement. BestMatchPosition equals the theoretical position plus the
		/// deviation, and the four statistics describe the whole match map, not only its best cell.
		/// </summary>
		public class CorrelationResult
		{
			private readonly int bestMatchPosX;
			private readonly int bestMatchPosY;
			/// <summary>
			/// Signed shift from the theoretical position. It is zero when the search range was
			/// zero.
			/// </summary>
			private readonly int deviationTheoreticalPositionX;
			private readonly int deviationTheoreticalPositionY;
			private readonly bool wasLeftRightArrangement;
			/// <summary>
			/// Max, min, mean and standard deviation are copied as-is from the ProximityResult.
			/// Their scale therefore depends on which measure produced them.
			/// </summary>
			private readonly float maxCorrelationValue;
			private readonly float minCorrelationValue;
			private readonly double meanCorrelationValue;
			private readonly double stdDevCorrelationValue;
			/// <summary>
			/// Statistics from converting each strip. They are
			/// ConvertForStitchImageCharacteristics.Invalid when no strips were converted.
			/// </summary>
			private readonly ConvertForStitchImageCharacteristics imageCharacteristicsSource;
			private readonly ConvertForStitchImageCharacteristics imageCharacteristicsTemplate;

			public CorrelationResult(
				int bestMatchPosX, int bestMatchPosY, int deviationTheoreticalPosX, int deviationTheoreticalPosY, bool leftRightArrangement,
				float maxCorrelationValue, float minCorrelationValue, double meanCorrelationValue, double stdDevCorrelationValue,
				ConvertForStitchImageCharacteristics imageCharacteristicsSource, ConvertForStitchImageCharacteristics imageCharacteristicsTemplate)
			{
				this.bestMatchPosX = bestMatchPosX;
				this.bestMatchPosY = bestMatchPosY;

				this.deviationTheoreticalPositionX = deviationTheoreticalPosX;
				this.deviationTheoreticalPositionY = deviationTheoreticalPosY;

				this.wasLeftRightArrangement = leftRightArrangement;

				this.maxCorrelationValue = maxCorrelationValue;
				this.minCorrelationValue = minCorrelationValue;
				this.meanCorrelationValue = meanCorrelationValue;
				this.stdDevCorrelationValue = stdDevCorrelationValue;

				this.imageCharacteristicsSource = imageCharacteristicsSource;
				this.imageCharacteristicsTemplate = imageCharacteristicsTemplate;
			}

			public CorrelationResult(CorrelationResult other)
			{
				bestMatchPosX = other.bestMatchPosX;
				bestMatchPosY = other.bestMatchPosY;

				deviationTheoreticalPositionX = other.deviationTheoreticalPositionX;
				deviationTheoreticalPositionY = other.deviationTheoreticalPositionY;

				wasLeftRightArrangement = other.wasLeftRightArrangement;

				maxCorrelationValue = other.maxCorrelationValue;
				minCorrelationValue = other.minCorrelationValue;
				meanCorrelationValue = other.meanCorrelationValue;
				stdDevCorrelationValue = other.stdDevCorrelationValue;

				imageCharacteristicsSource = other.imageCharacteristicsSource;
				imageCharacteristicsTemplate = other.imageCharacteristicsTemplate;
			}

			public int BestMatchPositionX { get { return bestMatchPosX; } }

			public int BestMatchPositionY { get { return bestMatchPosY; } }

			public int DeviationTheoreticalPositionX { get { return deviationTheoreticalPositionX; } }

			public int DeviationTheoreticalPositionY { get { return deviationTheoreticalPositionY; } }

			public bool WasLeftRightArrangement { get { return wasLeftRightArrangement; } }

			public bool WasTopBottomArrangement { get { return !WasLeftRightArrangement; } }

			public float MaxCorrelationValue { get { return maxCorrelationValue; } }

			public float MinCorrelationValue { get { return minCorrelationValue; } }

			public double MeanCorrelationValue { get { return meanCorrelationValue; } }

			public double StdDeviationCorrelationValue { get { return stdDevCorrelationValue; } }

			public ConvertForStitchImageCharacteristics ImageCharacteristicsSource { get { return imageCharacteristicsSource; } }

			public ConvertForStitchImageCharacteristics ImageCharacteristicsTemplate { get { return imageCharacteristicsTemplate; } }

			/// <summary>
			/// Keeps the positions, arrangement and image characteristics of the given result but
			/// sets max, min, mean and standard deviation to zero.
			/// </summary>
			public static CorrelationResult CreateFromAndMakeInvalid(CorrelationResult other)
			{
				return new CorrelationResult(other.bestMatchPosX, other.bestMatchPosY, other.DeviationTheoreticalPositionX, other.DeviationTheoreticalPositionY,
					other.WasLeftRightArrangement, 0, 0, 0.0, 0.0,
					other.ImageCharacteristicsSource, other.ImageCharacteristicsTemplate);
			}

			public override string ToString()
			{
				// The detailed line needs both characteristics to be valid. Results from the
				// zero-search-range case carry Invalid characteristics and always take the shorter
				// format.
				if (ImageCharacteristicsSource.Valid && ImageCharacteristicsTemplate.Valid)
				{
					// For each strip it prints the mean of the mean-subtracted data, then the
					// absolute gap between the mean-subtracted and the original standard
					// deviation. For example, 12.5 and 12.0 print 0.5.
					return string.Format("BestMatch at {0},{1} - max={2} min={3} mean={4} std.dev={5}\r\nImg.Char. mean_of_diff={6},{7} std.diff={8},{9}",
						BestMatchPositionX, BestMatchPositionY, MaxCorrelationValue, MinCorrelationValue, MeanCorrelationValue, StdDeviationCorrelationValue,
						ImageCharacteristicsSource.MeanOfMeanSubtracted, ImageCharacteristicsTemplate.MeanOfMeanSubtracted,
						Math.Abs(ImageCharacteristicsSource.StandardDeviationOfMeanSubtracted - ImageCharacteristicsSource.OriginalStandardDeviation),
						Math.Abs(ImageCharacteristicsTemplate.StandardDeviationOfMeanSubtracted - ImageCharacteristicsTemplate.OriginalStandardDeviation));
				}

				return string.Format("BestMatch at {0},{1} - max={2} min={3} mean={4} std.dev={5}\r\nImg.Char. INVALID",
					BestMatchPositionX, BestMatchPositionY, MaxCorrelationValue, MinCorrelationValue, MeanCorrelationValue, StdDeviationCorrelationValue);
			}
		}

		/// <summary>
		/// MatchMap is indexed [x, y]. It is null when maps were not requested or when the
		/// zero-search-range case produced no map.
		/// </summary>
		public class CorrelationResultEx : CorrelationResult
		{
			private float[,] matchMap;

			public CorrelationResultEx(CorrelationResult result, float[,] matchMap)
				: base(result)
			{
				this.matchMap = matchMap;
			}

			public float[,] MatchMap { get { return matchMap; } }
		}

		public class CorrelationResultsEx
		{
			/// <summary>
			/// Keyed by measure, so each flag appears at most once. Dictionary.Add throws on a
			/// repeated key, which CorrelateEx never produces because it adds each measure at most
			/// once.
			/// </summary>
			private Dictionary<SimiliarityMeasure, CorrelationResultEx> results;
	
			public CorrelationResultsEx(IEnumerable<Tuple<SimiliarityMeasure, CorrelationResultEx>> results)
			{
				this.results = new Dictionary<SimiliarityMeasure, CorrelationResultEx>();
				foreach (var result in results)
				{
					this.results.Add(result.Item1, result.Item2);
				}
			}

			public IDictionary<SimiliarityMeasure, CorrelationResultEx> Results { get { return results; } }
		}

		/// <summary>
		/// Each set flag runs its own full pass, so the strips are cut and converted again for the
		/// second measure. With no flag set, the returned dictionary is empty.
		/// </summary>
		public static CorrelationResultsEx CorrelateEx(CorrelationInputEx input)
		{
			var results = new List<Tuple<SimiliarityMeasure, CorrelationResultEx>>();

			// Each measure is passed to Correlate as a single flag. A combined value sent there
			// would reach its default branch and throw.
			if (input.SimiliarityMeasureMethod.HasFlag(SimiliarityMeasure.NormalizedCrossCorrelation))
			{
				Tuple<CorrelationResult, ProximityResult> rr = Correlate(input, SimiliarityMeasure.NormalizedCrossCorrelation);
				results.Add(new Tuple<SimiliarityMeasure,CorrelationResultEx>(SimiliarityMeasure.NormalizedCrossCorrelation, MakeCorrelationResultEx(rr, input)));
			}

			if (input.SimiliarityMeasureMethod.HasFlag(SimiliarityMeasure.NormalizedEuclideanDistance))
			{
				Tuple<CorrelationResult, ProximityResult> rr = Correlate(input, SimiliarityMeasure.NormalizedEuclideanDistance);
				results.Add(new Tuple<SimiliarityMeasure, CorrelationResultEx>(SimiliarityMeasure.NormalizedEuclideanDistance, MakeCorrelationResultEx(rr, input)));
			}

			return new CorrelationResultsEx(results);
		}

		/// <summary>
		/// Only the map is copied; the CorrelationResult is wrapped unchanged. A null Item2 marks
		/// the zero-search-range case, in which no map exists.
		/// </summary>
		private static CorrelationResultEx MakeCorrelationResultEx(Tuple<CorrelationResult, ProximityResult> results, CorrelationInputEx input)
		{
			if (!input.GetMatchMaps || results.Item2 == null)
				return new CorrelationResultEx(results.Item1, null);

			// Values are read through GetValueAt into a managed array sized Width by Height, so
			// the map stays available after the ProximityResult is no longer needed.
			var matchMap = new float[results.Item2.Width, results.Item2.Height];

			for (int x = 0; x < results.Item2.Width; x++)
			{
				for (int y = 0; y < results.Item2.Height; y++)
				{
					matchMap[x, y] = results.Item2.GetValueAt(x, y);
				}
			}

			return new CorrelationResultEx(results.Item1, matchMap);
		}

		private static Tuple<CorrelationResult, ProximityResult> Correlate(CorrelationInput input, SimiliarityMeasure method)
		{
			// A non-null value means the search range was zero. That value is returned with no
			// match map and without touching the images.
			var pathologicResult = HandlePathologicCorrelation(input);
			if (pathologicResult != null)
				return new Tuple<CorrelationResult, ProximityResult>(pathologicResult, null);

			ProximityMeasureMode mode;
			// Only the region-of-interest variants of the two measures are used.
			switch (method)
			{
				case SimiliarityMeasure.NormalizedCrossCorrelation:
					mode = ProximityMeasureMode.CrossCorrelationRoiOnly;
					break;
				case SimiliarityMeasure.NormalizedEuclideanDistance:
					mode = ProximityMeasureMode.EuclidianRoiOnly;
					break;
				default:
					throw new ArgumentException("Unknown similiarity-measure.");
			}

			// Colour input is reduced to gray of the same bit depth: 24-bit colour becomes Gray8
			// and 48-bit colour becomes Gray16. Any other pixel type throws before any allocation.
			var pixelType = input.SourceItem.PixelTypeFromProcessingItem();
			PixelType pixelTypeDest;
			switch (pixelType)
			{
				case PixelType.Gray8:
				case PixelType.Bgr24:
					pixelTypeDest = PixelType.Gray8;
					break;
				case PixelType.Gray16:
				case PixelType.Bgr48:
					pixelTypeDest = PixelType.Gray16;
					break;
				default:
					throw new ArgumentException("Unsupported pixeltype.");
			}

			// Item1 and Item2 are the source and template strips. Item3 and Item4 are their
			// characteristics, which are kept in the result after the strips are disposed.
			var imagesToCorrelate = CreateImagesToCorrelateMinArea(input, pixelTypeDest);

			Tuple<CorrelationResult, ProximityResult> result;
			ProximityResult proximity;
			// The two branches differ in the ProximityCalculator call and in the overlap length
			// they pass. For side-by-side tiles that length is the strip width; for stacked tiles
			// it is the strip height. In both cases it equals input.Overlap.
			if (input.IsLeftRightArrangement)
			{
				// Raw buffers are fetched and read only between BeginAccess and EndAccess on both
				// strips.
				imagesToCorrelate.Item1.BeginAccess();
				imagesToCorrelate.Item2.BeginAccess();
				proximity = ProximityCalculator.MeasureProximityLeftRight(mode,
					imagesToCorrelate.Item1.Width, imagesToCorrelate.Item1.Height, imagesToCorrelate.Item1.PixelType,
					imagesToCorrelate.Item1.GetDataBufferAtOffset(), imagesToCorrelate.Item1.Stride,
					imagesToCorrelate.Item2.GetDataBufferAtOffset(), imagesToCorrelate.Item2.Stride,
					imagesToCorrelate.Item1.Width, input.MaxSearchRangeX, input.MaxSearchRangeY);
				imagesToCorrelate.Item1.EndAccess();
				imagesToCorrelate.Item2.EndAccess();

				var bestMatchPosX = proximity.BestPositionX;
				var bestMatchPosY = proximity.BestPositionY;

				// Map index to offset, by integer division. For a map 21 wide with best X 13, 21 /
				// 2 is 10, the deviation is 3, and a theoretical X of 500 gives a best match at
				// 503.
				result = new Tuple<CorrelationResult, ProximityResult>(new CorrelationResult(
					input.TheoreticalPositionX + bestMatchPosX - proximity.Width / 2,
					input.TheoreticalPositionY + bestMatchPosY - proximity.Height / 2,
					bestMatchPosX - proximity.Width / 2, bestMatchPosY - proximity.Height / 2,
					true,
					proximity.MaxValue, proximity.MinValue, proximity.MeanValue, proximity.StandardDeviation,
					imagesToCorrelate.Item3, imagesToCorrelate.Item4), proximity);
			}
			else
			{
				imagesToCorrelate.Item1.BeginAccess();
				imagesToCorrelate.Item2.BeginAccess();
				proximity = ProximityCalculator.MeasureProximityTopBottom(mode,
					imagesToCorrelate.Item1.Width, imagesToCorrelate.Item1.Height, imagesToCorrelate.Item1.PixelType,
					imagesToCorrelate.Item1.GetDataBufferAtOffset(), imagesToCorrelate.Item1.Stride,
					imagesToCorrelate.Item2.GetDataBufferAtOffset(), imagesToCorrelate.Item2.Stride,
					imagesToCorrelate.Item1.Height, input.MaxSearchRangeX, input.MaxSearchRangeY);
				imagesToCorrelate.Item1.EndAccess();
				imagesToCorrelate.Item2.EndAccess();

				var bestMatchPosX = proximity.BestPositionX;
				var bestMatchPosY = proximity.BestPositionY;

				result = new Tuple<CorrelationResult, ProximityResult>(new CorrelationResult(
					input.TheoreticalPositionX + bestMatchPosX - proximity.Width / 2,
					input.TheoreticalPositionY + bestMatchPosY - proximity.Height / 2,
					bestMatchPosX - proximity.Width / 2, bestMatchPosY - proximity.Height / 2,
					false,
					proximity.MaxValue, proximity.MinValue, proximity.MeanValue, proximity.StandardDeviation,
					imagesToCorrelate.Item3, imagesToCorrelate.Item4), proximity);
			}

			// The strips are disposed here, once the map has been read. The result keeps only the
			// ProximityResult and the characteristics, not the images.
			GC.KeepAlive(imagesToCorrelate);
			imagesToCorrelate.Item1.Dispose();
			imagesToCorrelate.Item2.Dispose();
			return result;
		}

		/// <summary>
		/// Public cross-correlation-only variant that returns no map. It takes the map's
		/// MaximumPosX/MaximumPosY as the best cell and applies the same half-size subtraction as
		/// Correlate.
		/// </summary>
		public static CorrelationResult Correlate2(CorrelationInput input)
		{
			var pathologicResult = HandlePathologicCorrelation(input);
			if (pathologicResult != null)
				return pathologicResult;

			// Same pixel type reduction as in Correlate: 8-bit data goes to Gray8, 16-bit data
			// goes to Gray16, and anything else throws.
			var pixelType = input.SourceItem.PixelTypeFromProcessingItem();
			PixelType pixelTypeDest;
			switch (pixelType)
			{
				case PixelType.Gray8:
				case PixelType.Bgr24:
					pixelTypeDest = PixelType.Gray8;
					break;
				case PixelType.Gray16:
				case PixelType.Bgr48:
					pixelTypeDest = PixelType.Gray16;
					break;
				default:
					throw new ArgumentException("Unsupported pixeltype.");
			}

			var imagesToCorrelate = CreateImagesToCorrelateMinArea(input, pixelTypeDest);

			CorrelationResult result;
			ProximityResult proximity;
			if (input.IsLeftRightArrangement)
			{
				imagesToCorrelate.Item1.BeginAccess();
				imagesToCorrelate.Item2.BeginAccess();
				proximity = ProximityCalculator.MeasureProximityLeftRight(ProximityMeasureMode.CrossCorrelationRoiOnly,
					imagesToCorrelate.Item1.Width, imagesToCorrelate.Item1.Height, imagesToCorrelate.Item1.PixelType,
					imagesToCorrelate.Item1.GetDataBufferAtOffset(), imagesToCorrelate.Item1.Stride,
					imagesToCorrelate.Item2.GetDataBufferAtOffset(), imagesToCorrelate.Item2.Stride,
					imagesToCorrelate.Item1.Width, input.MaxSearchRangeX, input.MaxSearchRangeY);
				imagesToCorrelate.Item1.EndAccess();
				imagesToCorrelate.Item2.EndAccess();

				// Deviation is MaximumPos minus half the map size. A map 11 high with MaximumPosY
				// 5 gives a deviation of 0, so the best match equals the theoretical Y.
				result = new CorrelationResult(
					input.TheoreticalPositionX + proximity.MaximumPosX - proximity.Width / 2,
					input.TheoreticalPositionY + proximity.MaximumPosY - proximity.Height / 2,
					proximity.MaximumPosX - proximity.Width / 2, proximity.MaximumPosY - proximity.Height / 2,
					true,
					proximity.MaxValue, proximity.MinValue, proximity.MeanValue, proximity.StandardDeviation,
					imagesToCorrelate.Item3, imagesToCorrelate.Item4);
			}
			else
			{
				imagesToCorrelate.Item1.BeginAccess();
				imagesToCorrelate.Item2.BeginAccess();
				proximity = ProximityCalculator.MeasureProximityTopBottom(ProximityMeasureMode.CrossCorrelationRoiOnly,
					imagesToCorrelate.Item1.Width, imagesToCorrelate.Item1.Height, imagesToCorrelate.Item1.PixelType,
					imagesToCorrelate.Item1.GetDataBufferAtOffset(), imagesToCorrelate.Item1.Stride,
					imagesToCorrelate.Item2.GetDataBufferAtOffset(), imagesToCorrelate.Item2.Stride,
					imagesToCorrelate.Item1.Height, input.MaxSearchRangeX, input.MaxSearchRangeY);
				imagesToCorrelate.Item1.EndAccess();
				imagesToCorrelate.Item2.EndAccess();

				result = new CorrelationResult(
					input.TheoreticalPositionX + proximity.MaximumPosX - proximity.Width / 2,
					input.TheoreticalPositionY + proximity.MaximumPosY - proximity.Height / 2,
					proximity.MaximumPosX - proximity.Width / 2, proximity.MaximumPosY - proximity.Height / 2,
					false,
					proximity.MaxValue, proximity.MinValue, proximity.MeanValue, proximity.StandardDeviation,
					imagesToCorrelate.Item3, imagesToCorrelate.Item4);
			}

			// Both strips are disposed before returning. Only the characteristics survive in the
			// result.
			GC.KeepAlive(imagesToCorrelate);
			imagesToCorrelate.Item1.Dispose();
			imagesToCorrelate.Item2.Dispose();
			return result;
		}

		/// <summary>
		/// Returns null whenever both search ranges are non-zero, which is the signal for callers
		/// to measure. Otherwise it returns the theoretical position with zero deviation, max 1,
		/// min 0, mean 0, standard deviation 1 and Invalid characteristics.
		/// </summary>
		private static CorrelationResult HandlePathologicCorrelation(CorrelationInput input)
		{
			// sanity check
			if (input.MaxSearchRangeX == 0 || input.MaxSearchRangeY == 0)
			{
				// The two returns differ only in the arrangement flag.
				if (input.IsLeftRightArrangement)
				{
					return new CorrelationResult(
						input.TheoreticalPositionX, input.TheoreticalPositionY, 0, 0, true,
						1.0f, 0.0f, 0.0, 1.0, ConvertForStitchImageCharacteristics.Invalid, ConvertForStitchImageCharacteristics.Invalid);
				}

				return new CorrelationResult(
					input.TheoreticalPositionX, input.TheoreticalPositionY, 0, 0, false,
					1.0f, 0.0f, 0.0, 1.0, ConvertForStitchImageCharacteristics.Invalid, ConvertForStitchImageCharacteristics.Invalid);
			}

			return null;
		}

		private static Tuple<Image2d, Image2d> CreateImagesToCorrelate(CorrelationInput input, PixelType pixelTypeDest)
		{
			var sourceItem = input.SourceItem;
			var templateItem = input.TemplateItem;

			var width = sourceItem.GetPixelWidthFromProcessingItem();
			var height = sourceItem.GetPixelHeightFromProcessingItem();

			var correlationImage1 = new Image2d(width, height, pixelTypeDest);
			var correlationImage2 = new Image2d(width, height, pixelTypeDest);

			var convertForStitch = new ConvertForStitch();

			convertForStitch.Input = sourceItem.Image2dFromProcessingItem();
			convertForStitch.Output = correlationImage1;
			convertForStitch.Execute();

			convertForStitch.Input = templateItem.Image2dFromProcessingItem();
			convertForStitch.Output = correlationImage2;
			convertForStitch.Execute();

			return new Tuple<Image2d, Image2d>(correlationImage1, correlationImage2);
		}

		/// <summary>
		/// Cuts only the overlap strip of each tile instead of converting whole images. Both
		/// outputs share one size, so the two buffers line up pixel for pixel for
		/// ProximityCalculator.
		/// </summary>
		private static Tuple<Image2d, Image2d, ConvertForStitchImageCharacteristics, ConvertForStitchImageCharacteristics> CreateImagesToCorrelateMinArea(CorrelationInput input, PixelType pixelTypeDest)
		{
			// Rejects any target type other than the two gray types before allocating.
			if (pixelTypeDest != PixelType.Gray8 && pixelTypeDest != PixelType.Gray16)
			{
				throw new ArgumentException("Only Gray8 or Gray16 are supported.");
			}

			var sourceItem = input.SourceItem;
			var templateItem = input.TemplateItem;

			// Side-by-side tiles: the strip spans the source's full height and Overlap columns.
			if (input.IsLeftRightArrangement)
			{
				var width = input.Overlap;
				var height = sourceItem.GetPixelHeightFromProcessingItem();

				var correlationImage1 = new Image2d(width, height, pixelTypeDest);
				var correlationImage2 = new Image2d(width, height, pixelTypeDest);

				// The source strip comes from the right edge. For a source 1024 wide with an
				// Overlap of 100, OffsetX is 924, so columns 924 to 1023 are copied.
				var convertForStitch = new ConvertForStitch()
				{
					Input = sourceItem.Image2dFromProcessingItem(),
					Output = correlationImage1,
					OffsetX = sourceItem.GetPixelWidthFromProcessingItem() - width,
					OffsetY = 0,
					CalculateImageCharacteristics = input.CalculateImageCharacteristics
				};

				// Set on the shared converter, so the template strip is inverted as well.
				if (input.MethodHint == StitchingMethodHint.MostlyBlack)
				{
					convertForStitch.InvertResult = true;
				}

				// Set once and reused for the template run, which keeps the bias identical for
				// both strips.
				convertForStitch.PixelOffset = input.BiasToSubtract;
				convertForStitch.Execute();

				// Read before the next Execute, which replaces ImageCharacteristics with the
				// template's values.
				var img1CharSrc = convertForStitch.ImageCharacteristics;

				// Only the input, output and offsets change. Inversion, bias and the
				// characteristics setting carry over from the source run. The template strip is
				// its left edge, starting at column 0.
				convertForStitch.Input = templateItem.Image2dFromProcessingItem();
				convertForStitch.Output = correlationImage2;
				convertForStitch.OffsetX = 0;
				convertForStitch.OffsetY = 0;
				convertForStitch.Execute();

				// Characteristics from the template run. They are returned as Item4 alongside the
				// source's Item3.
				var img1CharTpl = convertForStitch.ImageCharacteristics;

				return new Tuple<Image2d, Image2d, ConvertForStitchImageCharacteristics, ConvertForStitchImageCharacteristics>(correlationImage1, correlationImage2, img1CharSrc, img1CharTpl);
			}

			// Stacked tiles: the strip spans the source's full width and Overlap rows.
			var width2 = sourceItem.GetPixelWidthFromProcessingItem();
			var height2 = input.Overlap;

			var correlationImage10 = new Image2d(width2, height2, pixelTypeDest);
			var correlationImage20 = new Image2d(width2, height2, pixelTypeDest);

			// The source strip comes from the bottom edge. For a source 768 high with an Overlap
			// of 80, OffsetY is 688, so rows 688 to 767 are copied.
			var convertForStitch2 = new ConvertForStitch()
			{
				Input = sourceItem.Image2dFromProcessingItem(),
				Output = correlationImage10,
				OffsetX = 0,
				OffsetY = sourceItem.GetPixelHeightFromProcessingItem() - height2,
				PixelOffset = input.BiasToSubtract,
				CalculateImageCharacteristics = input.CalculateImageCharacteristics
			};

			// As in the side-by-side branch, inversion applies to both strips because the
			// converter is reused.
			if (input.MethodHint == StitchingMethodHint.MostlyBlack)
			{
				convertForStitch2.InvertResult = true;
			}

			convertForStitch2.PixelOffset = input.BiasToSubtract;
			convertForStitch2.Execute();

			// Taken before the template run overwrites it.
			var img2CharSrc = convertForStitch2.ImageCharacteristics;

			// The template strip is its top edge, starting at row 0. Bias, inversion and the
			// characteristics setting stay as set for the source.
			convertForStitch2.Input = templateItem.Image2dFromProcessingItem();
			convertForStitch2.Output = correlationImage20;
			convertForStitch2.OffsetX = 0;
			convertForStitch2.OffsetY = 0;
			convertForStitch2.Execute();

			// Returned as Item4 with the source characteristics as Item3, matching the order that
			// Correlate and Correlate2 place into the result.
			var img2CharTpl = convertForStitch2.ImageCharacteristics;

			return new Tuple<Image2d, Image2d, ConvertForStitchImageCharacteristics, ConvertForStitchImageCharacteristics>(correlationImage10, correlationImage20, img2CharSrc, img2CharTpl);
		}

		private static void Test(CorrelationInput input)
		{
			var ims = CreateImagesToCorrelate(input, PixelType.Gray8);

			ProximityResult proximity1;
			if (input.IsLeftRightArrangement)
			{
				var x = ims.Item1.Width - input.TheoreticalPositionX;
				proximity1 = ProximityCalculator.MeasureProximityLeftRight(ProximityMeasureMode.CrossCorrelationRoiOnly,
																		   ims.Item1.Width, ims.Item1.Height, ims.Item1.PixelType,
																		   ims.Item1.GetDataBufferAtOffset(), ims.Item1.Stride,
																		   ims.Item2.GetDataBufferAtOffset(), ims.Item2.Stride,
																		   x, input.MaxSearchRangeX, input.MaxSearchRangeY);
			}
			else
			{
				var y = ims.Item1.Height - input.TheoreticalPositionY;
				proximity1 = ProximityCalculator.MeasureProximityTopBottom(ProximityMeasureMode.CrossCorrelationRoiOnly,
																		   ims.Item1.Width, ims.Item1.Height, ims.Item1.PixelType,
																		   ims.Item1.GetDataBufferAtOffset(), ims.Item1.Stride,
																		   ims.Item2.GetDataBufferAtOffset(), ims.Item2.Stride,
																		   y, input.MaxSearchRangeX, input.MaxSearchRangeY);
			}

			ims = CreateImagesToCorrelate(input, PixelType.Gray32Float);

			ProximityResult proximity2;
			if (input.IsLeftRightArrangement)
			{
				var x = ims.Item1.Width - input.TheoreticalPositionX;
				proximity2 = ProximityCalculator.MeasureProximityLeftRight(ProximityMeasureMode.CrossCorrelationRoiOnly,
																		   ims.Item1.Width, ims.Item1.Height, ims.Item1.PixelType,
																		   ims.Item1.GetDataBufferAtOffset(), ims.Item1.Stride,
																		   ims.Item2.GetDataBufferAtOffset(), ims.Item2.Stride,
																		   x, input.MaxSearchRangeX, input.MaxSearchRangeY);
			}
			else
			{
				var y = ims.Item1.Height - input.TheoreticalPositionY;
				proximity2 = ProximityCalculator.MeasureProximityTopBottom(ProximityMeasureMode.CrossCorrelationRoiOnly,
																		   ims.Item1.Width, ims.Item1.Height, ims.Item1.PixelType,
																		   ims.Item1.GetDataBufferAtOffset(), ims.Item1.Stride,
																		   ims.Item2.GetDataBufferAtOffset(), ims.Item2.Stride,
																		   y, input.MaxSearchRangeX, input.MaxSearchRangeY);
			}

			if (proximity1.MaximumPosX == proximity2.MaximumPosX)
			{
				var dx = proximity1.MaximumPosY;
				var dy = proximity2.MaximumPosY;
			}
		}
	}
}
