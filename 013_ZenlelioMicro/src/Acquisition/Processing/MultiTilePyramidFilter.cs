/*
 * Splits incoming multi-channel tile-scan items into pyramid subfilters and configures each one.
 * It chooses among three pyramidizer variants: plain, shrink-first, or shrink-first with swapping
 * through a shared pager. Incoming bounds are projected onto their Z, T, C, S and H ranges. Each
 * subfilter gets this filter's magnification and pixel distance, the tile region of its S index,
 * and the stitching settings. PrepareStartCore must run before subfilters are created so that a
 * type-2 pager exists. StopCore disposes that pager, and StopCoreDone then collects the
 * subfilters' stitching-quality stores for GetStitchingQualities.
 */
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.RawImageDecoders;
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Acquisition;
using CyriTix;
using Zenlelio.Micro.Diagnostics;
using CyriTix.Primitives;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Acquisition.Tiles;
using Zenlelio.Micro.Algorithm;

namespace Zenlelio.Micro.Acquisition.Processing
{
	/// <summary>
	/// Ein LM-Pyramidenfilter, der mit unterschiedlichen Kanälen simultan umgehen kann
	/// </summary>
	[PlugIn(typeof(IProcessingFilter))]
	public partial class MultiTilePyramidFilter : CompositeDispatchFilterBaseLimitConcurrency, IParamTileRegionDefinition, IParamStitchingCalibration
	{
		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(MultiTilePyramidFilter));

		/// <summary>
		/// The property setter clamps this to the range 0 to 1. It scales the memory budget that
		/// the automatic type decision compares against.
		/// </summary>
		private double maxMemoryConsumptionFactor = 1.0;
		/// <summary>
		/// All type-2 subfilters share this swap pager. PrepareStartCore, or CreateNewFilter when
		/// auto detection turns to type 2 later, creates it only when the resolved type is 2, and
		/// StopCore disposes and clears it, so it is null outside such a run.
		/// </summary>
		private ProcessingItemPagerCameraImageStreamBase pager;
		/// <summary>
		/// Keyed by S index. MappingFunction drops bounds whose S index is missing here, and
		/// ApplyFilterParameters reads the region for a subfilter's S index, using 0 when the
		/// bounds carry none.
		/// </summary>
		private IDictionary<int, ITileRegionInfo>/*!*/ tileRegionsForSIndex;
		private BackgroundFillType backgroundFillType;
		/// <summary>
		/// Holds 0, 1, 2, or -1 for automatic choice; the PyramidizerType setter stores any other
		/// value as 0.
		/// </summary>
		private int pyramidizerType;
		private StitchingCalibrationInfo2 stitchingParameters;
		private bool enableExcessiveLogging;
		private int purgeAfterNRows;
		private string swapFolder;
		private ExperimentInfo/*!*/ experimentInfo;
		private int tilingMode;
		private bool calcStitchQualityInfo;
		/// <summary>
		/// NaN means not configured, in which case GetPendingTasksFactorForOverloadReporting falls
		/// back to the base class factor.
		/// </summary>
		private double pendingTasksFactor = double.NaN;
		/// <summary>
		/// Reset to null at each start and filled only in StopCoreDone. It stays null when no
		/// subfilter produced a quality store.
		/// </summary>
		private IList<Tuple<string/*limit string*/, StitchingQualityStore>> lastStitchingQualityResults;

		/// <summary>
		/// Zugehöriger Konstruktor.
		/// </summary>
		public MultiTilePyramidFilter(string/*!*/ filterName)
			: base(filterName)
		{
			// Starts non-null, so subfilters receive a calibration object unless a caller assigns
			// null.
			this.stitchingParameters = new StitchingCalibrationInfo2();
			this.backgroundFillType = BackgroundFillType.FillBlack;
		}

		#region [Public Parameters]

		/// <summary>
		/// Das Vergrößerungsverhältnis des Objektivs
		/// </summary>
		public IList<double> TotalMagnifications { get; set; }

		/// <summary>
		/// Der Abstand zweier aufeinanderfolgender Pixel
		/// </summary>
		public IList<System.Windows.Size> ImagePixelDistances { get; set; }

		/// <summary>
		/// Gibt eine weitere mögliche Version für Tiling-Informationen an
		/// </summary>
		public IDictionary<int, ITileRegionInfo>/*!*/ TileRegionsForSIndex
		{
			get { return this.tileRegionsForSIndex; }
			set { this.tileRegionsForSIndex = value; }
		}

		/// <summary>
		/// Informationen zum Ergebnis des Experiments.
		/// </summary>
		public ExperimentInfo/*!*/ ExperimentInfo
		{
			get { return this.experimentInfo; }
			set { this.experimentInfo = value; }
		}

		/// <summary>
		/// Kalibrationsdaten für Stitching, Movex/Movey-Parameter
		/// </summary>
		/// <remarks>Veraltet! Daher wird bei Benutzung dieser Propertiesetter-Methode der StitchingCalibrationInfo derart verwendet, dass evtl.
		/// nur noch der Arbeitsabstand hineinübergeben wird.</remarks>
		public StitchingCalibrationInfo StitchingCalibration
		{
			get;
			set;
		}

		/// <summary>
		/// Wie die leeren Tapes der Pyramide gefüllt werden sollen
		/// </summary>
		public BackgroundFillType BackgroundFillMethod
		{
			get { return this.backgroundFillType; }
			set { this.backgroundFillType = value; }
		}

		/// <summary>
		/// Kalibrationsdaten für Stitching, Xy, NearLeft, NearTop
		/// </summary>
		public StitchingCalibrationInfo2 StitchingCalibrationInfo
		{
			get { return this.stitchingParameters; }
			set { this.stitchingParameters = value; }
		}

		/// <summary>
		/// Loggt alle Zwischenergebnisse
		/// </summary>
		public bool EnableExcessiveLogging
		{
			get { return this.enableExcessiveLogging; }
			private set { this.enableExcessiveLogging = value; }
		}

		/// <summary>
		/// Die Anzahl nach der ein Purge den Speicher leert und dadurch Memory Consumption reduziert.
		/// </summary>
		public int PurgeAfterNRows
		{
			get { return this.purgeAfterNRows; }
			set { this.purgeAfterNRows = value; }
		}

		/// <summary>
		/// Controls how much memory may be used by pyramidizers in relation to unused physical memory.
		/// </summary>
		/// <remarks>Default value is 1 intentionally.</remarks>
		public double MaxMemoryConsumptionFactor
		{
			get { return this.maxMemoryConsumptionFactor; }
			set
			{
				// Example: 1.7 is stored as 1.0 and -0.5 as 0.0. With 0.0, the budget comparison
				// in DetermineRecommendedPyramidizerType never succeeds, so auto detection always
				// yields type 2.
				if (value < 0.0)
				{
					this.maxMemoryConsumptionFactor = 0.0;
				}
				else if (value > 1.0)
				{
					this.maxMemoryConsumptionFactor = 1.0;
				}
				else
				{
					this.maxMemoryConsumptionFactor = value;
				}
			}
		}

		/// <summary>
		/// Gibt an, ob von den Positionsbildern eine Kenngröße berechnet werden soll, die ein Maß für die Überlappungsqualität ist.
		/// </summary>
		public bool CalculateStitchingQualityInfo
		{
			get { return this.calcStitchQualityInfo; }
			set { this.calcStitchQualityInfo = value; }
		}

		/// <summary>
		/// Returns either null or iff calculated the stitching quality of the overlap for each position image.
		/// </summary>
		public IList<Tuple<string/*limit string for source bounds (tile images)*/, StitchingQualityStore>> GetStitchingQualities()
		{
			// Returns null while a run is in progress, because PrepareStartCore clears the field,
			// and also after a run without any quality store. Otherwise it returns a read-only
			// list.
			return this.lastStitchingQualityResults;
		}

		/// <summary>Gathers subresults for the whole filter tree.</summary>
		private List<Tuple<string, StitchingQualityStore>> GetStitchingQualityResults()
		{
			List<Tuple<string, StitchingQualityStore>> resultList = null;
			// Each store is paired with the string form of its subfilter's bounds. Other subfilter
			// types and subfilters without a store are skipped. The list is created lazily, so the
			// result is null rather than empty when nothing matched.
			this.ForAllFilters((string boundsString, ITransformProcessingFilter filter) =>
			{
				var subfilter = filter as SimpleMultiTilePyramidFilterBase;
				if (subfilter != null)
				{
					StitchingQualityStore sqs = subfilter.StitchingQualityStore;
					if (sqs != null)
					{
						if (resultList == null)
						{
							resultList = new List<Tuple<string, StitchingQualityStore>>();
						}
						resultList.Add(new Tuple<string, StitchingQualityStore>(boundsString, sqs));
					}
				}
			});
			return resultList;
		}

		#endregion

		#region [Protected Parameters]

		/// <summary>
		/// Specifies the selected pyramidizer type: 0, 1, 2 or -1 for auto-detection.
		/// </summary>
		protected int PyramidizerType
		{
			get { return this.pyramidizerType; }
			private set
			{
				int val = value;
				// Example: 5 or -3 become 0, so an out-of-range XML value selects the plain
				// pyramidizer rather than auto detection.
				if (val != 0 && val != 1 && val != 2 && val != -1)
				{
					val = 0;
				}
				this.pyramidizerType = val;
			}
		}

		/// <summary>
		/// Specifies the folder to use for swapping.
		/// </summary>
		protected string SwapFolder
		{
			get { return this.swapFolder; }
			private set { this.swapFolder = value; }
		}

		/// <summary>
		/// Specifies the tiling mode.
		/// </summary>
		protected int TilingMode
		{
			get { return this.tilingMode; }
			private set { this.tilingMode = value; }
		}

		/// <summary>
		/// Specifies a magic factor that is applied to the number of rows to change the filter overload threshold.
		/// </summary>
		private double PendingTasksFactorForOverloadReporting
		{
			get { return this.pendingTasksFactor; }
			set { this.pendingTasksFactor = value; }
		}

		#endregion


		#region "Processing Item logic"

		/// <summary>
		/// Mache alle notwendigen Vorbereitungen um den Filter oder das System zu starten. (vor epilog)
		/// </summary>
		protected override void PrepareStartCore()
		{
			base.PrepareStartCore();

			// Cleared so that results of the previous run are not returned while this run's
			// subfilters are still working.
			this.lastStitchingQualityResults = null;

			// With auto detection this reads current physical memory. The pager must exist before
			// CreateNewFilter hands it to type-2 subfilters.
			if (this.GetConsolidatedPyramidizerType() == 2)
			{
				this.pager = new ProcessingItemPagerImage2d(this.SwapFolder);
				Log.InfoFormat(string.Format("Pager created - folder: \"{0}\"", this.pager.Path));
			}
		}

		/// <summary>Called in this.Stop().</summary>
		protected override void StopCore(bool cancelPending)
		{
			base.StopCore(cancelPending);

			// The pager is disposed after the base stop has run, and the field is then nulled so a
			// later start without type 2 does not keep a disposed pager.
			if (this.pager != null)
			{
				this.pager.Dispose();
			}
			this.pager = null;
		}

		/// <summary>
		/// Called after this.Stop()-command is fully in effect and when a call X of this.PrepareStart() happened since the last this.StopCore(..) execution.
		/// </summary>
		protected override void StopCoreDone()
		{
			// Runs after the stop is fully in effect, so every subfilter's quality store is final.
			// An empty list is stored as null.
			var resultList = this.GetStitchingQualityResults();
			this.lastStitchingQualityResults = (resultList != null && resultList.Count > 0) ? resultList.AsReadOnly() : null;
		}

		#endregion

		#region [Overrides of Base Methods]

		/// <summary>
		/// Erzeugt einen neuen Pyramidenfilter mit gemappten Parametern
		/// </summary>
		protected override ITransformProcessingFilter CreateNewFilter(SubsetBounds/*!*/ projectedBounds)
		{
			// Auto detection is resolved again for each new subfilter. Every subfilter is named
			// after this filter plus its projected bounds and shares this filter's task scheduler.
			int type = this.GetConsolidatedPyramidizerType();
			if (type == 2 && this.pager == null)
			{
				// Auto detection may pick type 2 only after the start, so the pager is created here.
				this.pager = new ProcessingItemPagerImage2d(this.SwapFolder);
				Log.InfoFormat(string.Format("Pager created - folder: \"{0}\"", this.pager.Path));
			}
			switch (type)
			{
				case 1:
					Log.Info("Created pyramidizer of type 1 (shrink-first).");
					return new SimpleMultiTileShrinkFirstPyramidFilter(this.Name + "_" + projectedBounds.ToString(), this.TaskScheduler);
				case 2:
					Log.Info("Created pyramidizer of type 2 (shrink-first and swapping).");
					return new SimpleMultiTileShrinkFirstAndSwapPyramidFilter(this.Name + "_" + projectedBounds.ToString(), this.TaskScheduler, this.pager);
				default:
					Log.Info("Created pyramidizer of type 0.");
					return new SimpleMultiTilePyramidFilter(this.Name + "_" + projectedBounds.ToString(), this.TaskScheduler);
			}
		}

		/// <summary>
		/// Zählt die ausstehenden Tasks
		/// </summary>
		protected override int DetermineNumberOfPendingTasks()
		{
			return this.DetermineNumberOfPendingTasksFromSubfiltersUtil<SimpleMultiTilePyramidFilterBase>(f => f.NumberOfPendingTasks);
		}

		/// <summary>
		/// Mappt einen eingehenden Bereich auf einen Zielbereich, d.h. entfernt alle Teile, die weggefiltert werden sollen
		/// </summary>
		protected override SubsetBounds MappingFunction(SubsetBounds/*!*/ boundsDataItem)
		{
			// With no tile regions at all, every item is mapped to null.
			if (this.TileRegionsForSIndex == null || this.TileRegionsForSIndex.Count == 0)
			{
				return null;
			}

			// Items whose S index has no tile region are mapped to null. Items without a valid S
			// index pass this check.
			if (boundsDataItem.ValidS && (!this.TileRegionsForSIndex.ContainsKey(boundsDataItem.StartS)))
			{
				return null;
			}

			// Only the Z, T, C, S and H ranges are kept, so tiles that differ only in their X/Y
			// placement project to equal bounds.
			return new SubsetBounds(new ImageDimensionRange[] {
				boundsDataItem.GetRange(ImageDimension.Z),
				boundsDataItem.GetRange(ImageDimension.T),
				boundsDataItem.GetRange(ImageDimension.C),
				boundsDataItem.GetRange(ImageDimension.S),
				boundsDataItem.GetRange(ImageDimension.H)
			});
		}

		/// <summary>
		/// Überträgt alle Filterparameter auf einen anderen Filter
		/// </summary>
		/// <param name="filter">Muss eine SimpleMultiTilePyramidFilterBase sein</param>
		protected override void ApplyFilterParameters(SubsetBounds/*!*/ bounds, ITransformProcessingFilter/*!*/ filter)
		{
			// Throws InvalidCastException for any filter not derived from
			// SimpleMultiTilePyramidFilterBase.
			SimpleMultiTilePyramidFilterBase filter2 = (SimpleMultiTilePyramidFilterBase)filter;

			// Bounds without a valid S index use key 0, so the dictionary must then contain key 0
			// or the lookup below throws KeyNotFoundException.
			int /*totalSIndex*/index = 0;
			if (bounds.ValidS)
			{
				index = bounds.StartS;
			}

			// Only the first magnification and the first pixel distance are applied, whatever the
			// subfilter's channel or S index.
			filter2.TotalMagnification = this.TotalMagnifications[0];
			filter2.ImagePixelDistance = this.ImagePixelDistances[0];
			filter2.TileRegion = this.TileRegionsForSIndex[index];
			filter2.StitchingCalibration = this.StitchingCalibration;
			filter2.BackgroundFillMethod = this.BackgroundFillMethod;
			filter2.StitchingCalibrationInfo = this.StitchingCalibrationInfo;
			filter2.EnableExcessiveLogging = this.EnableExcessiveLogging;
			filter2.PurgeAfterNRows = this.PurgeAfterNRows;
			filter2.TilingMode = this.TilingMode;
			filter2.CalculateStitchQualityInfo = this.CalculateStitchingQualityInfo;
		}

		/// <summary>Returns a factor that is multiplied with the number of rows to give an estimated overload threshold.</summary>
		protected override double GetPendingTasksFactorForOverloadReporting()
		{
			double val = this.PendingTasksFactorForOverloadReporting;
			if (!double.IsNaN(val))
			{
				return val;
			}
			return base.GetPendingTasksFactorForOverloadReporting();
		}

		/// <summary>Allows inherited filters to evaluate when the filter is first overloaded.</summary>
		protected override void OnOverLoadDetected(int numberOfPendingTasks, int maxNumberOfPendingTasks)
		{
			// As an overload warning for inheriting classes.
			Log.InfoFormat("IS OVERLOADED : numberOfPendingTasks={0} maxNumberOfPendingTasks={1}",
						   numberOfPendingTasks, maxNumberOfPendingTasks);
		}

		#endregion

		#region "IXPersistable members"

		/// <summary>Attribute and element names used in the XML.</summary>
		private static class XmlAttributeNames
		{
			public const string BackgroundFillType = "BackgroundFillType";
			public const string ExcessiveLogging = "ExcessiveLogging";
			public const string PurgeAfterNRows = "PurgeAfterNRows";
			public const string PyramidizerType = "Type";
			public const string SwapFolder = "SwapFolder";
			public const string TilingMode = "TilingMode";

			public const string CalcDifferenceMeasureForOverlaps = "CalcDiffMeasure";
			public const string PendingTasksFactor = "PendingTasksFactor";
		}

		/// <summary>Loads the filter state from the XML-like structure.</summary>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			// VORSICHT:
			// Wenn diese Methode erzeugt wird, nachdem die Factory die Parameter gesetzt hat, werden die dort zugewiesenen Werte
			// wieder überschrieben (siehe Bug 1225)
			base.LoadFromXmlCore(st);

			// The enum name is parsed case-insensitively. A missing or unparsable value leaves the
			// current fill method, FillBlack by default, unchanged.
			string str = st.GetAttributeValue(XmlAttributeNames.BackgroundFillType, string.Empty);
			BackgroundFillType bgfilltype;
			if (Enum.TryParse<BackgroundFillType>(str, true, out bgfilltype))
			{
				this.BackgroundFillMethod = bgfilltype;
			}

			this.EnableExcessiveLogging = st.GetAttributeValue(XmlAttributeNames.ExcessiveLogging, false);
			this.PurgeAfterNRows = st.GetAttributeValue(XmlAttributeNames.PurgeAfterNRows, 0);
			str = st.GetAttributeValue(XmlAttributeNames.PyramidizerType, string.Empty);
			// Only the exact, case-sensitive text "Auto" selects auto detection. Any other text is
			// read as a number with default 0 and then passes through the PyramidizerType setter.
			if (string.CompareOrdinal(str, "Auto") == 0)
			{
				// auto: -1
				this.PyramidizerType = -1;
			}
			else
			{
				// normal value: 0, 1 or 2
				this.PyramidizerType = st.GetAttributeValue(XmlAttributeNames.PyramidizerType, 0);
			}
			// These four values are read as child elements, while the ones above are attributes.
			// SaveToXmlCore writes them the same way, so both methods must change together.
			this.SwapFolder = st.GetElementValue(XmlAttributeNames.SwapFolder, string.Empty);
			this.TilingMode = st.GetElementValue(XmlAttributeNames.TilingMode, 0);
			this.CalculateStitchingQualityInfo = st.GetElementValue(XmlAttributeNames.CalcDifferenceMeasureForOverlaps, false);
			// A missing element yields NaN, which keeps the base overload factor in effect.
			this.PendingTasksFactorForOverloadReporting = st.GetElementValue(XmlAttributeNames.PendingTasksFactor, double.NaN);
		}

		/// <summary>Saved the filter state into the XML-like structure.</summary>
		protected override void SaveToXmlCore(IXStorage/*!*/ st)
		{
			base.SaveToXmlCore(st);

			st.SetAttributeValue(XmlAttributeNames.BackgroundFillType, this.BackgroundFillMethod.ToString());
			st.SetAttributeValue(XmlAttributeNames.ExcessiveLogging, this.EnableExcessiveLogging);
			st.SetAttributeValue(XmlAttributeNames.PurgeAfterNRows, this.PurgeAfterNRows);
			// A negative value can only be -1, since the setter keeps no other negative value. It
			// is written as "Auto" so that LoadFromXmlCore maps it back to -1.
			if (this.PyramidizerType < 0)
			{
				// auto detect
				st.SetAttributeValue(XmlAttributeNames.PyramidizerType, "Auto");
			}
			else
			{
				// 0, 1 or 2
				st.SetAttributeValue(XmlAttributeNames.PyramidizerType, this.PyramidizerType);
			}
			// A null swap folder is written as empty text.
			st.SetElementValue(XmlAttributeNames.SwapFolder, this.SwapFolder ?? string.Empty);
			st.SetElementValue(XmlAttributeNames.TilingMode, this.TilingMode);
			st.SetElementValue(XmlAttributeNames.CalcDifferenceMeasureForOverlaps, this.CalculateStitchingQualityInfo);
			st.SetElementValue(XmlAttributeNames.PendingTasksFactor, this.PendingTasksFactorForOverloadReporting);
		}

		#endregion
	}
}
