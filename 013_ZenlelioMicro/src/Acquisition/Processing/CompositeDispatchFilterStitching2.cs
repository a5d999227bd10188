/*
 * Splits incoming tile-scan image data into one stitching sub-filter per time point, block and
 * scene, and configures each one from a single set of shared settings. MappingFunction picks the
 * bounds of each sub-filter, CreateNewFilter builds an in-memory or a disk-swapping stitcher, and
 * ApplyFilterParameters then hands it magnification, tile region, calibration, correlation gates,
 * hints and log file names. PrepareStartCore turns MaxMemory into a byte cap before a run.
 * Sub-filters later call DetermineMaxNumberOfProcessingItemsHeld to share that cap. SaveToXmlCore
 * and LoadFromXmlCore persist the settings, and each delegates to the base class last.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Windows;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using Zenlelio.Micro.Reflection;

    [PlugIn(typeof(IProcessingFilter))]
    public class CompositeDispatchFilterStitching2 : CompositeDispatchFilterBaseLimitConcurrency, IParamTileRegionDefinition, IStitchingFilterEnvironment
    {
        #region Constructors (1) 

        /// <summary>
        /// The calibration and both parameter sets are created once here and exposed through
        /// getter-only properties, so callers change their contents instead of replacing them;
        /// LoadFromXmlCore also writes into these same objects.
        /// </summary>
        public CompositeDispatchFilterStitching2(string filterName) : base(filterName)
        {
            this.stitchingCalibration = new StitchingCalibrationInfo2();
            this.stitcherCoreParameters = new StitchingFilter2.StitcherCoreParameters();
            this.stitcherCoreParametersFluorescence = new StitchingFilter2.StitcherCoreParameters();
        }

        #endregion Constructors 

        #region Properties (18) 

        /// <summary>
        /// Only the first entry is read, in ApplyFilterParameters, and every sub-filter gets that
        /// same value.
        /// </summary>
        public IList<double> TotalMagnifications { get; set; }

        public IList<Size> ImagePixelDistances { get; set; }

        /// <summary>
        /// Keyed by scene index. When this is null or empty, MappingFunction returns null for every
        /// item, and ApplyFilterParameters looks up the tile region for each sub-filter here.
        /// </summary>
        public IDictionary<int, ITileRegionInfo> TileRegionsForSIndex { get; set; }

        public ExperimentInfo ExperimentInfo { get { return experimentInfo; } set { experimentInfo = value; } }

        public ReferencePlane ReferencePlane { get; set; }

        public StitchingCalibrationInfo2 StitchingCalibration { get { return stitchingCalibration; } }

        public StitchingFilter2.StitcherCoreParameters StitcherCoreParameters { get { return stitcherCoreParameters; } }

        /// <summary>
        /// Used alongside StitcherCoreParameters and persisted under the FL_-prefixed element
        /// names; both sets are handed to every sub-filter.
        /// </summary>
        public StitchingFilter2.StitcherCoreParameters StitcherCoreParametersFluorescence { get { return stitcherCoreParametersFluorescence; } }

        public bool BurnInStitchingInfo
        {
            get { return this.burnInStitchingInfo; }
            set { burnInStitchingInfo = value; }
        }

        public bool ColorCodeStitchingQuality
        {
            get { return this.colorCodeStitchingQuality; }
            set { this.colorCodeStitchingQuality = value; }
        }

        public string LogFolderName
        {
            get { return logFolderName; }
            set { logFolderName = value; }
        }

        /// <summary>
        /// NaN or a value of zero or less means no memory cap. A value up to 1 is a fraction of
        /// physical memory, and a larger value is a number of megabytes; see
        /// InitializeMaxMemoryInBytes.
        /// </summary>
        public double MaxMemory { get { return maxMemory; } set { maxMemory = value; } }

        /// <summary>
        /// Loaded through the clamping loader, so a value read from XML always ends up between 0
        /// and 1.
        /// </summary>
        public double CameraBias
        {
            get { return this.cameraBias; }
            set { this.cameraBias = value; }
        }

        /// <summary>
        /// Persisted under the element name StitchingStrategy, and only a positive stored value
        /// replaces the current one on load.
        /// </summary>
        public int CorrelationDataMaintainerType
        {
            get
            {
                return correlationStrategy;
            }

            set
            {
                correlationStrategy = value;
            }
        }

        /// <summary>
        /// Passed only to the swapping stitcher as the folder it writes to.
        /// </summary>
        private string SwapFolderName
        {
            get { return swapFolderName; }
            set { swapFolderName = value; }
        }

        /// <summary>
        /// -1 picks the stitcher type automatically in CreateNewFilter, 0 is in-memory and 1 is
        /// swapping.
        /// </summary>
        private int StitcherType
        {
            get
            {
                return stitcherType;
            }

            set
            {
                const int S_Minus1 = -1;
                const int S_0 = 0;
                const int S_1 = 1;
                // Any other value is turned into 0. For example, 7 read from XML is stored as 0
                // and gives the in-memory stitcher.
                int v = value;
                if (v != S_0 && v != S_1 && v != S_Minus1)
                {
                    v = S_0;
                }
                this.stitcherType = v;
            }
        }

        /// <summary>
        /// When false, DetermineStitchingMethodHint gives NoInformation without looking at the
        /// reference plane.
        /// </summary>
        private bool UseStitchingHint
        {
            get
            {
                return useStitchingHint;
            }
            set
            {
                useStitchingHint = value;
            }
        }

        /// <summary>
        /// NaN means unset, and GetPendingTasksFactorForOverloadReporting then falls back to the
        /// base class value.
        /// </summary>
        private double PendingTasksFactorForOverloadReporting
        {
            get
            {
                return pendingTasksFactor;
            }
            set
            {
                pendingTasksFactor = value;
            }
        }

        #endregion Properties 

        #region additional members

        StitchingCalibrationInfo2 stitchingCalibration;

        StitchingFilter2.StitcherCoreParameters stitcherCoreParameters;
        StitchingFilter2.StitcherCoreParameters stitcherCoreParametersFluorescence;

        bool burnInStitchingInfo;

        bool colorCodeStitchingQuality;

        string logFolderName;

        string swapFolderName;

        int correlationStrategy;

        double cameraBias;

        int stitcherType;

        bool useStitchingHint;

        ExperimentInfo experimentInfo;

        /// <summary>
        /// Starts as NaN, so no memory cap applies until a value is set or loaded.
        /// </summary>
        double maxMemory = double.NaN;

        /// <summary>
        /// Starts as NaN, so the base class factor is used until a value is set or loaded.
        /// </summary>
        double pendingTasksFactor = double.NaN;

        /// <summary>
        /// Writes every setting as an element, except the stitcher type, which is written as an
        /// attribute. Base-class settings are saved last.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            SaveToXml_ReferencePlane(st, this.ReferencePlane);
            st.SetElementValue(XmlSerializationNames.CameraRotation, this.StitchingCalibration.CameraRotation);
            // Only one rotation error is stored: the larger of the plus and minus errors. Load
            // writes this value back to both sides, so plus 0.2 and minus 0.5 reload as 0.5 on
            // both.
            st.SetElementValue(XmlSerializationNames.CameraRotationError, Math.Max(StitchingCalibration.CameraRotationPlusErrorInDegree, StitchingCalibration.CameraRotationMinusErrorInDegree));
            st.SetElementValue(XmlSerializationNames.JitterErrorXLeftRight, this.StitchingCalibration.JitterErrorXLeftRight);
            st.SetElementValue(XmlSerializationNames.JitterErrorYLeftRight, this.StitchingCalibration.JitterErrorYLeftRight);
            st.SetElementValue(XmlSerializationNames.JitterErrorXTopBottom, this.StitchingCalibration.JitterErrorXTopBottom);
            st.SetElementValue(XmlSerializationNames.JitterErrorYTopBottom, this.StitchingCalibration.JitterErrorYTopBottom);
            st.SetElementValue(XmlSerializationNames.JitterErrorYTopBottomFirstRow, this.StitchingCalibration.JitterErrorYTopBottomFirstRow);
            st.SetElementValue(XmlSerializationNames.PurgeTilesAfterNRows, this.StitchingCalibration.PurgeTilesAfterNRows);
            st.SetElementValue(XmlSerializationNames.LastCallAfterNRows, this.StitchingCalibration.LastCallAfterNRows);
            st.SetElementValue(XmlSerializationNames.BurnInStitchingInfo, this.BurnInStitchingInfo);
            st.SetElementValue(XmlSerializationNames.ColorCodeStitchingQuality, this.ColorCodeStitchingQuality);
            st.SetElementValue(XmlSerializationNames.CorrelationGateConstant1, this.StitcherCoreParameters.CorrelationGateConstant1);
            st.SetElementValue(XmlSerializationNames.CorrelationGateConstant2, this.StitcherCoreParameters.CorrelationGateConstant2);
            st.SetElementValue(XmlSerializationNames.CorrelationGateConstant3, this.StitcherCoreParameters.CorrelationGateConstant3);
            st.SetElementValue(XmlSerializationNames.CorrelationGateConstant4, this.StitcherCoreParameters.CorrelationGateConstant4);
            st.SetElementValue(XmlSerializationNames.CorrelationGateConstant5, this.StitcherCoreParameters.CorrelationGateConstant5);
            st.SetElementValue(XmlSerializationNames.CorrelationGateConstant6, this.StitcherCoreParameters.CorrelationGateConstant6);
            st.SetElementValue(XmlSerializationNames.DisplacementGateConstantX, this.StitcherCoreParameters.DisplacementGateConstantX);
            st.SetElementValue(XmlSerializationNames.DisplacementGateConstantY, this.StitcherCoreParameters.DisplacementGateConstantY);

            st.SetElementValue(XmlSerializationNames.FluoCorrelationGateConstant1, this.StitcherCoreParametersFluorescence.CorrelationGateConstant1);
            st.SetElementValue(XmlSerializationNames.FluoCorrelationGateConstant2, this.StitcherCoreParametersFluorescence.CorrelationGateConstant2);
            st.SetElementValue(XmlSerializationNames.FluoCorrelationGateConstant3, this.StitcherCoreParametersFluorescence.CorrelationGateConstant3);
            st.SetElementValue(XmlSerializationNames.FluoCorrelationGateConstant4, this.StitcherCoreParametersFluorescence.CorrelationGateConstant4);
            st.SetElementValue(XmlSerializationNames.FluoCorrelationGateConstant5, this.StitcherCoreParametersFluorescence.CorrelationGateConstant5);
            st.SetElementValue(XmlSerializationNames.FluoCorrelationGateConstant6, this.StitcherCoreParametersFluorescence.CorrelationGateConstant6);
            st.SetElementValue(XmlSerializationNames.FluoDisplacementGateConstantX, this.StitcherCoreParametersFluorescence.DisplacementGateConstantX);
            st.SetElementValue(XmlSerializationNames.FluoDisplacementGateConstantY, this.StitcherCoreParametersFluorescence.DisplacementGateConstantY);
            st.SetElementValue(XmlSerializationNames.CorrelationDataMaintainerType, CorrelationDataMaintainerType);
            st.SetElementValue(XmlSerializationNames.CameraBias, CameraBias);
            st.SetElementValue(XmlSerializationNames.UseStitchingHint, this.UseStitchingHint);
            st.SetElementValue(XmlSerializationNames.MaxMemory, MaxMemory);
            // The log folder and the swap folder are written only when set, so an unset folder
            // leaves no element behind and the current value is kept on load.
            if (!string.IsNullOrWhiteSpace(this.LogFolderName))
            {
                st.SetElementValue(XmlSerializationNames.StitchingLogFolder, this.LogFolderName);
            }
            if (!string.IsNullOrEmpty(SwapFolderName))
            {
                st.SetElementValue(XmlSerializationNames.SwapFolder, SwapFolderName);
            }

            // A negative type is stored as the text Auto instead of a number; LoadFromXmlCore maps
            // that text back to -1.
            if (StitcherType < 0)
            {
                st.SetAttributeValue(XmlSerializationNames.StitcherType, "Auto");
            }
            else
            {
                st.SetAttributeValue(XmlSerializationNames.StitcherType, StitcherType);
            }
            
            st.SetElementValue(XmlSerializationNames.PendingTasksFactor, PendingTasksFactorForOverloadReporting);

            base.SaveToXmlCore(st);
        }

        /// <summary>
        /// Most settings keep their current value when an element is missing or cannot be parsed.
        /// The two core parameter sets are the exception: they are reset to defaults first.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            this.ReferencePlane = LoadFromXml_ReferencePlane(st);

            var cameraRotation = st.GetElementValue(XmlSerializationNames.CameraRotation, double.NaN);
            if (!double.IsNaN(cameraRotation))
            {
                this.StitchingCalibration.CameraRotationInDegree = cameraRotation;
            }
            cameraRotation = st.GetElementValue(XmlSerializationNames.CameraRotationError, double.NaN);
            // Negative or missing errors are ignored, which keeps the current calibration errors.
            if (!double.IsNaN(cameraRotation) && cameraRotation >= 0)
            {
                this.StitchingCalibration.CameraRotationPlusErrorInDegree = cameraRotation;
                this.StitchingCalibration.CameraRotationMinusErrorInDegree = cameraRotation;
            }

            // Jitter errors are clamped to the range 0 to 1 as they are read.
            LoadDoubleClippedToZeroAndOneValueFromXml(XmlSerializationNames.JitterErrorXTopBottom, st,
                (double v) => { this.StitchingCalibration.JitterErrorXTopBottom = v; });
            LoadDoubleClippedToZeroAndOneValueFromXml(XmlSerializationNames.JitterErrorYTopBottom, st,
                (double v) => { this.StitchingCalibration.JitterErrorYTopBottom = v; });
            LoadDoubleClippedToZeroAndOneValueFromXml(XmlSerializationNames.JitterErrorYTopBottomFirstRow, st,
                (double v) => { this.StitchingCalibration.JitterErrorYTopBottomFirstRow = v; });
            LoadDoubleClippedToZeroAndOneValueFromXml(XmlSerializationNames.JitterErrorXLeftRight, st,
                (double v) => { this.StitchingCalibration.JitterErrorXLeftRight = v; });
            LoadDoubleClippedToZeroAndOneValueFromXml(XmlSerializationNames.JitterErrorYLeftRight, st,
                (double v) => { this.StitchingCalibration.JitterErrorYLeftRight = v; });

            // Resetting before loading means a gate constant missing from the XML returns to its
            // default instead of keeping a value from an earlier load.
            this.StitcherCoreParameters.SetDefault();
            LoadDoubleValueFromXml(XmlSerializationNames.CorrelationGateConstant1, st, (double v) => { this.StitcherCoreParameters.CorrelationGateConstant1 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.CorrelationGateConstant2, st, (double v) => { this.StitcherCoreParameters.CorrelationGateConstant2 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.CorrelationGateConstant3, st, (double v) => { this.StitcherCoreParameters.CorrelationGateConstant3 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.CorrelationGateConstant4, st, (double v) => { this.StitcherCoreParameters.CorrelationGateConstant4 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.CorrelationGateConstant5, st, (double v) => { this.StitcherCoreParameters.CorrelationGateConstant5 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.CorrelationGateConstant6, st, (double v) => { this.StitcherCoreParameters.CorrelationGateConstant6 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.DisplacementGateConstantX, st, (double v) => { this.StitcherCoreParameters.DisplacementGateConstantX = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.DisplacementGateConstantY, st, (double v) => { this.StitcherCoreParameters.DisplacementGateConstantY = v; });

            this.StitcherCoreParametersFluorescence.SetDefault();
            LoadDoubleValueFromXml(XmlSerializationNames.FluoCorrelationGateConstant1, st, (double v) => { this.StitcherCoreParametersFluorescence.CorrelationGateConstant1 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.FluoCorrelationGateConstant2, st, (double v) => { this.StitcherCoreParametersFluorescence.CorrelationGateConstant2 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.FluoCorrelationGateConstant3, st, (double v) => { this.StitcherCoreParametersFluorescence.CorrelationGateConstant3 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.FluoCorrelationGateConstant4, st, (double v) => { this.StitcherCoreParametersFluorescence.CorrelationGateConstant4 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.FluoCorrelationGateConstant5, st, (double v) => { this.StitcherCoreParametersFluorescence.CorrelationGateConstant5 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.FluoCorrelationGateConstant6, st, (double v) => { this.StitcherCoreParametersFluorescence.CorrelationGateConstant6 = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.FluoDisplacementGateConstantX, st, (double v) => { this.StitcherCoreParametersFluorescence.DisplacementGateConstantX = v; });
            LoadDoubleValueFromXml(XmlSerializationNames.FluoDisplacementGateConstantY, st, (double v) => { this.StitcherCoreParametersFluorescence.DisplacementGateConstantY = v; });

            // The fallback of -1 and the check for a value above 0 mean only positive row counts
            // replace the calibration defaults; zero is ignored as well.
            int purgeTilesAfterNRows = st.GetElementValue(XmlSerializationNames.PurgeTilesAfterNRows, -1);
            if (purgeTilesAfterNRows > 0)
            {
                StitchingCalibration.PurgeTilesAfterNRows = purgeTilesAfterNRows;
            }
            int lastCallAfterNRows = st.GetElementValue(XmlSerializationNames.LastCallAfterNRows, -1);
            if (lastCallAfterNRows > 0)
            {
                StitchingCalibration.LastCallAfterNRows = lastCallAfterNRows;
            }

            // These two flags have no keep-current rule: a missing element sets them to false.
            BurnInStitchingInfo = st.GetElementValue(XmlSerializationNames.BurnInStitchingInfo, false);
            ColorCodeStitchingQuality = st.GetElementValue(XmlSerializationNames.ColorCodeStitchingQuality, false);

            string stitchingLogFolder = st.GetElementValue(XmlSerializationNames.StitchingLogFolder, string.Empty);
            if (!string.IsNullOrWhiteSpace(stitchingLogFolder))
            {
                LogFolderName = stitchingLogFolder;
            }

            int correlationStrategy = st.GetElementValue(XmlSerializationNames.CorrelationDataMaintainerType, -1);
            if (correlationStrategy > 0)
            {
                CorrelationDataMaintainerType = correlationStrategy;
            }

            LoadDoubleClippedToZeroAndOneValueFromXml(XmlSerializationNames.CameraBias, st, (double v) => { this.CameraBias = v; });

            string swapFolderName = st.GetElementValue(XmlSerializationNames.SwapFolder, string.Empty);
            if (!string.IsNullOrEmpty(swapFolderName))
            {
                SwapFolderName = swapFolderName;
            }

            // The raw attribute is read first as text so that the word Auto can be recognised. A
            // numeric attribute goes through the StitcherType setter, which turns unknown numbers
            // into 0.
            string codedStitcherType = st.GetAttributeValue("Type", string.Empty);
            if (string.CompareOrdinal(codedStitcherType, "Auto") == 0)
            {
                StitcherType = -1;
            }
            else
            {
                StitcherType = st.GetAttributeValue(XmlSerializationNames.StitcherType, 0);
            }

            // A missing element turns stitching hints off.
            UseStitchingHint = st.GetElementValue(XmlSerializationNames.UseStitchingHint, false);

            double maxMemory = st.GetElementValue(XmlSerializationNames.MaxMemory, double.NaN);
            // Negative values become 0, and InitializeMaxMemoryInBytes treats 0 as no cap. NaN is
            // kept as it is and also means no cap.
            if (!double.IsNaN(maxMemory) && maxMemory < 0)
            {
                maxMemory = 0;
            }
            MaxMemory = maxMemory;

            LoadDoubleValueFromXml(XmlSerializationNames.PendingTasksFactor, st, (double v) => { this.PendingTasksFactorForOverloadReporting = v; });

            base.LoadFromXmlCore(st);
        }

        /// <summary>
        /// A missing element gives NaN and a malformed value raises FormatException, which is
        /// swallowed; in both cases setValue is not called and the target keeps its value. Other
        /// values are clamped before they are passed on, for example 1.7 becomes 1 and -0.2 becomes
        /// 0.
        /// </summary>
        void LoadDoubleClippedToZeroAndOneValueFromXml(string xmlSerializationName, IXStorage st, Action<double> setValue)
        {
            double v = double.NaN;
            try
            {
                v = st.GetElementValue(xmlSerializationName, double.NaN);
            }
            catch (FormatException)
            {
            }
            if (!double.IsNaN(v))
            {
                if (v < 0)
                {
                    v = 0;
                }
                else if (v > 1)
                {
                    v = 1;
                }
                setValue(v);
            }
        }

        /// <summary>
        /// Same missing-or-malformed handling as the clamping loader, but any parsed value is
        /// passed on unchanged, including negative ones and ones above 1.
        /// </summary>
        void LoadDoubleValueFromXml(string xmlSerializationName, IXStorage st, Action<double> setValue)
        {
            double v = double.NaN;
            try
            {
                v = st.GetElementValue(xmlSerializationName, double.NaN);
            }
            catch (FormatException)
            {
            }
            if (!double.IsNaN(v))
            {
                setValue(v);
            }
        }

        /// <summary>
        /// A null plane writes nothing. Otherwise each combination becomes a child element named
        /// dim_0, dim_1 and so on, with the index formatted in the invariant culture so the names
        /// do not depend on the machine's locale.
        /// </summary>
        internal static void SaveToXml_ReferencePlane(IXStorage st, ReferencePlane referencePlane)
        {
            if (referencePlane != null)
            {
                IXStorage xPlanes = st.AddElement("ReferencePlane");
                for (int i = 0; i < referencePlane.Count; ++i)
                {
                    IXStorage d = xPlanes.AddElement("dim_" + i.ToString(CultureInfo.InvariantCulture));
                    d.SetConvertedAttributeValue("ImageDimension", referencePlane[i].ImageDimension);
                    d.SetAttributeValue("Position", referencePlane[i].Position);
                    d.SetConvertedAttributeValue("StitchingMethodHint", referencePlane[i].StitchingMethodHint);
                }
            }
        }

        /// <summary>
        /// Reads every child of ReferencePlane in document order without checking the dim_ names,
        /// and defaults a missing attribute to the dimension default, position 0 or NoInformation.
        /// A plane with no children comes back as null, so a saved empty plane reloads as null.
        /// </summary>
        internal static ReferencePlane LoadFromXml_ReferencePlane(IXStorage st)
        {
            IXStorage xPlanes = st.GetElement("ReferencePlane");
            if (xPlanes != null)
            {
                ReferencePlane referencePlane = new ReferencePlane();
                IXStorage[] all = xPlanes.GetElements(null);
                bool gotSomething = false;
                for (int i = 0; i < all.Length; ++i)
                {
                    ImageDimension dim = all[i].GetConvertedAttributeValue<ImageDimension>("ImageDimension", default(ImageDimension));
                    int position = all[i].GetAttributeValue("Position", 0);
                    var stitchingHint = all[i].GetConvertedAttributeValue<StitchingMethodHint>("StitchingMethodHint", StitchingMethodHint.NoInformation);
                    referencePlane.Add(new DimensionPositionCombination(dim, position, stitchingHint));
                    gotSomething = true;
                }

                if (!gotSomething)
                {
                    // no dimension position pairs found, so we return null instead.
                    return null;
                }
                else
                {
                    return referencePlane;
                }
            }
            return null;
        }

        #endregion additional parameters

        #region MaxMemoryInBytes

        /// <summary>
        /// -1 means no cap. It is set only by InitializeMaxMemoryInBytes, which runs in
        /// PrepareStartCore.
        /// </summary>
        long maxMemoryInBytes = -1;

        long MaxMemoryInBytes
        {
            get
            {
                return maxMemoryInBytes;
            }

            set
            {
                maxMemoryInBytes = value;
            }
        }

        /// <summary>
        /// Gives a sub-filter its share of the held-item budget: the larger of an equal split and
        /// whatever the other StitchingFilter2 instances leave free. For example, with a budget of
        /// 100 and 4 filters, others holding 90 gives max(25, 10) = 25, and others holding 20 gives
        /// max(25, 80) = 80. Returns -1 when there is no cap.
        /// </summary>
        public int DetermineMaxNumberOfProcessingItemsHeld(ITransformProcessingFilter self)
        {
            if (MaxMemoryInBytes <= 0)
            {
                return -1;
            }

            int numberOfProcessingItemsHeldInOtherFilters = 0;
            // The caller is left out, so its own held items do not count against its share.
            ForAllFilters(delegate(ITransformProcessingFilter filter)
            {
                if (filter is StitchingFilter2)
                {
                    if (ReferenceEquals(filter, self) == false)
                    {
                        numberOfProcessingItemsHeldInOtherFilters += ((StitchingFilter2)filter).NumberOfProcessingItemsHeldInCorrelationMaintainer;
                    }
                }
            });

            int numberOfFilters = GetNumberOfFilters();
            int maxAllowedNumberOfProcessingItemsHeld = GetMaxAllowedNumberOfProcessingItemsHeld();
            int numberOfProcessingItemsHeldPerFilter = Math.Max(maxAllowedNumberOfProcessingItemsHeld / numberOfFilters, maxAllowedNumberOfProcessingItemsHeld - numberOfProcessingItemsHeldInOtherFilters);
            return numberOfProcessingItemsHeldPerFilter;
        }

        /// <summary>
        /// Turns the byte cap into a number of camera images. For example, 2,147,483,648 bytes
        /// divided by 8,388,608 bytes per image gives 256. Without a cap it returns int.MaxValue,
        /// so the Math.Min in DetermineRecommendedStitcherType never picks it.
        /// </summary>
        int GetMaxAllowedNumberOfProcessingItemsHeld()
        {
            if (MaxMemoryInBytes <= 0)
            {
                return int.MaxValue;
            }
            return (int)(MaxMemoryInBytes / GetSizeOfOneCameraImage());
        }

        /// <summary>
        /// A MaxMemory of exactly 1 means all of physical memory. For example, 0.5 on a machine
        /// with 8,589,934,592 bytes gives 4,294,967,296, and 2048 is read as megabytes: 2048 × 1024
        /// × 1024 = 2,147,483,648 bytes.
        /// </summary>
        void InitializeMaxMemoryInBytes()
        {
            double maxMemory = this.MaxMemory;
            if (double.IsNaN(maxMemory) || maxMemory <= 0)
            {
                MaxMemoryInBytes = -1;
                return;
            }
            if (maxMemory <= 1)
            {
                MemoryInfo memoryInfo = new MemoryInfo();
                long totalPhysicalMemory = memoryInfo.TotalPhysicalMemory;
                MaxMemoryInBytes = Convert.ToInt64(totalPhysicalMemory * maxMemory);
            }
            else
            {
                MaxMemoryInBytes = Convert.ToInt64(maxMemory * 1024 * 1024);
            }
        }

        #endregion MaxMemoryInBytes

        /// <summary>
        /// The byte cap is worked out again for each run, so a MaxMemory change made between runs
        /// takes effect at the next start.
        /// </summary>
        protected override void PrepareStartCore()
        {
            InitializeMaxMemoryInBytes();
            base.PrepareStartCore();
        }

        /// <summary>
        /// Cuts each item's bounds down to its time, block and scene ranges, so all channels and
        /// other dimensions of one combination share a sub-filter. Returns null when there are no
        /// tile regions, or when the item names a scene that has no tile region.
        /// </summary>
        protected override SubsetBounds MappingFunction(SubsetBounds boundsDataItem)
        {
            if (TileRegionsForSIndex == null || TileRegionsForSIndex.Count == 0)
            {
                return null;
            }

            if (boundsDataItem.ValidS && TileRegionsForSIndex.ContainsKey(boundsDataItem.StartS) == false)
            {
                return null;
            }
            return new SubsetBounds(new ImageDimensionRange[]{
                    boundsDataItem.GetRange(ImageDimension.T),
                    boundsDataItem.GetRange(ImageDimension.B),
                    boundsDataItem.GetRange(ImageDimension.S)
                });
        }

        /// <summary>
        /// Automatic mode (-1) chooses the type from the memory estimate when each sub-filter is
        /// created. Type 0, and any value other than 1, goes to the default branch and gives the
        /// in-memory stitcher.
        /// </summary>
        protected override ITransformProcessingFilter CreateNewFilter(SubsetBounds projectedBounds)
        {
            int stitcherType = StitcherType;
            if (stitcherType < 0)
            {
                stitcherType = DetermineRecommendedStitcherType();
            }
            switch (stitcherType)
            {
                default:
                    Log.Info("Created stitcher of type 0.");
                    // The sub-filter name is the composite name plus the mapped bounds, which
                    // keeps the name of each time, block and scene combination distinct.
                    return new StitchingFilter2InMemory(Name + "_" + projectedBounds.ToString(), TaskScheduler, this);
                case 1:
                    Log.Info("Created stitcher of type 1 (swapping).");
                    return new StitchingFilter2Swap(Name + "_" + projectedBounds.ToString(), this.SwapFolderName, TaskScheduler, this);
            }
        }

        static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(CompositeDispatchFilterStitching2));

        /// <summary>
        /// Pending tasks are read only from sub-filters that are StitchingFilter2, through their
        /// NumberOfPendingTasks.
        /// </summary>
        protected override int DetermineNumberOfPendingTasks()
        {
            return DetermineNumberOfPendingTasksFromSubfiltersUtil<StitchingFilter2>(delegate(StitchingFilter2 f)
            {
                return f.NumberOfPendingTasks;
            });
        }

        /// <summary>
        /// The cast assumes every sub-filter came from CreateNewFilter. Items with no valid scene
        /// index use the tile region for scene 0.
        /// </summary>
        protected override void ApplyFilterParameters(SubsetBounds bounds, ITransformProcessingFilter filter)
        {
            StitchingFilter2 filter2 = (StitchingFilter2)filter;
            int sIndex = 0;
            if (bounds.ValidS)
            {
                sIndex = bounds.StartS;
            }
            filter2.TotalMagnification = TotalMagnifications[0];
            filter2.ImagePixelDistance = ImagePixelDistances[0];
            filter2.TileRegion = TileRegionsForSIndex[sIndex];
            filter2.ReferencePlane = this.ReferencePlane;
            filter2.SetStitchingCalibration(StitchingCalibration);
            filter2.BurnInStitchingInfo = this.BurnInStitchingInfo;
            filter2.ColorCodeStitchingQuality = this.ColorCodeStitchingQuality;
            filter2.CoreParameters = this.StitcherCoreParameters;
            filter2.CoreParametersFluorescence = this.StitcherCoreParametersFluorescence;
            filter2.CorrelationDataMaintainerType = CorrelationDataMaintainerType;
            filter2.CameraBias = this.CameraBias;
            // Both the hint and the log file names are worked out again for each sub-filter, so
            // they reflect the settings at the moment it is set up.
            filter2.StitchingMethodHint = DetermineStitchingMethodHint(bounds);

            Tuple<string, string> logFileNames = GetLogFileNames(bounds);
            // No log folder means null here, and the sub-filter's log file names are then left
            // unset.
            if (logFileNames != null)
            {
                if (!string.IsNullOrEmpty(logFileNames.Item1))
                {
                    filter2.FileNameForLogging = logFileNames.Item1;
                }
                if (!string.IsNullOrEmpty(logFileNames.Item2))
                {
                    filter2.FileNameForCorrelationLogging = logFileNames.Item2;
                }
            }
        }

        /// <summary>
        /// A loaded or set factor overrides the base class factor; NaN keeps the base one.
        /// </summary>
        protected override double GetPendingTasksFactorForOverloadReporting()
        {
            var result = PendingTasksFactorForOverloadReporting;
            if (!double.IsNaN(result))
            {
                return result;
            }
            return base.GetPendingTasksFactorForOverloadReporting();
        }

        protected override void OnOverLoadDetected(int numberOfPendingTasks, int maxNumberOfPendingTasks)
        {
            Log.InfoFormat("IS OVERLOADED : numberOfPendingTasks={0} maxNumberOfPendingTasks={1}", numberOfPendingTasks, maxNumberOfPendingTasks);
        }

        /// <summary>
        /// Only the hint stored for the channel dimension (CIndex) is used. An ArgumentException
        /// from the reference plane, or no entry for that dimension, gives NoInformation.
        /// </summary>
        StitchingMethodHint DetermineStitchingMethodHint(SubsetBounds bounds)
        {
            if (UseStitchingHint == false || this.ReferencePlane == null)
            {
                return StitchingMethodHint.NoInformation;
            }

            try
            {
                var hint = this.ReferencePlane.GetPositionAndStitchingHintForDimension(ImageDimension.C);
                if (hint != null)
                {
                    return hint.Item2;
                }
            }
            catch (ArgumentException)
            {
            }
            return StitchingMethodHint.NoInformation;
        }

        /// <summary>
        /// Both names share a single timestamp and suffix, so the STITCH_ and CORR_ files of one
        /// sub-filter pair up. The UTC "u" format gives date, space, then hours:minutes:secondsZ,
        /// and the colons are replaced with '-' because colons are not allowed in Windows file
        /// names.
        /// </summary>
        Tuple<string, string> GetLogFileNames(SubsetBounds bounds)
        {
            string stitchingLogFolderName = LogFolderName;
            if (string.IsNullOrWhiteSpace(stitchingLogFolderName))
            {
                return null;
            }
            const char replacementChar = '-';
            string formattedTime = DateTime.UtcNow.ToString("u");
            formattedTime = formattedTime.Replace(':', replacementChar);
            string result = string.Format("{2}{0}_{1}.csv", formattedTime, bounds.GetStorageSuffix(false), "STITCH_");
            string correlations = string.Format("{2}{0}_{1}.csv", formattedTime, bounds.GetStorageSuffix(false), "CORR_");
            return new Tuple<string, string>(Path.Combine(stitchingLogFolderName, result), Path.Combine(stitchingLogFolderName, correlations));
        }

        /// <summary>
        /// Recommends swapping (1) when the estimated bytes held by the correlation stage reach
        /// half of physical memory, and in-memory (0) otherwise. For example, 10 rows capped to 4
        /// by PurgeTilesAfterNRows, 8 columns, 4 channels and 1 z-plane give 32 images per plane; 4
        /// × 8,388,608 × 32 = 1,073,741,824 bytes, which equals half of 2,147,483,648, so the
        /// result is 1.
        /// </summary>
        int DetermineRecommendedStitcherType()
        {
            int maxRows, maxColumns;
            PyramidUtils.DetermineMaxRowsAndColumnsForMemoryEstimation(TileRegionsForSIndex, true, out maxRows, out maxColumns);
            // Only rows up to the purge count are held at once, so larger regions do not raise the
            // estimate. The columns are counted as at least 5.
            maxRows = Math.Min(maxRows, StitchingCalibration.PurgeTilesAfterNRows);
            maxColumns = Math.Max(maxColumns, 5);
            int sIndexCount = experimentInfo.ChannelCountValid ? experimentInfo.ChannelCount : 1;
            sIndexCount *= experimentInfo.ZCountValid ? experimentInfo.ZCount : 1;
            int sizeOfOneCameraImage = GetSizeOfOneCameraImage();
            MemoryInfo memoryInfo = new MemoryInfo();
            long totalPhysicalMemory = memoryInfo.TotalPhysicalMemory;
            int numberOfCameraImagesHelpInCorrelationFilter = Math.Min(maxRows * maxColumns, GetMaxAllowedNumberOfProcessingItemsHeld());
            // At least one full row of columns is assumed to be held, even under a small memory
            // cap.
            numberOfCameraImagesHelpInCorrelationFilter = Math.Max(maxColumns, numberOfCameraImagesHelpInCorrelationFilter);
            // The cast to long keeps image size times image count from overflowing int before the
            // comparison.
            if (sIndexCount * ((long)sizeOfOneCameraImage * numberOfCameraImagesHelpInCorrelationFilter) >= totalPhysicalMemory / 2)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// When the experiment does not give a valid image size, a fixed fallback size is used.
        /// </summary>
        int GetSizeOfOneCameraImage()
        {
            if (!experimentInfo.SizeOfImageValid)
            {
                return 5242880;
            }
            return experimentInfo.SizeOfOneCameraImage;
        }

        /// <summary>
        /// Element and attribute names used in stored settings. Changing a string here stops
        /// existing settings from being read back under the new name.
        /// </summary>
        private static class XmlSerializationNames
        {
            public const string CameraRotation = "CameraRotationInDegree";
            public const string CameraRotationError = "CameraRotationErrorInDegree";
            public const string JitterErrorXTopBottom = "JitterErrorXTopBottom";
            public const string JitterErrorYTopBottom = "JitterErrorYTopBottom";
            public const string JitterErrorYTopBottomFirstRow = "JitterErrorYTopBottomFirstRow";
            public const string JitterErrorXLeftRight = "JitterErrorXLeftRight";
            public const string JitterErrorYLeftRight = "JitterErrorYLeftRight";
            public const string PurgeTilesAfterNRows = "PurgeTilesAfterNRows";
            public const string BurnInStitchingInfo = "BurnInStitchingInfo";
            public const string ColorCodeStitchingQuality = "ColorCodeStitchingQuality";
            public const string StitchingLogFolder = "StitchingLogFolder";
            public const string CorrelationGateConstant1 = "CorrelationGateConstant1";
            public const string CorrelationGateConstant2 = "CorrelationGateConstant2";
            public const string CorrelationGateConstant3 = "CorrelationGateConstant3";
            public const string CorrelationGateConstant4 = "CorrelationGateConstant4";
            public const string CorrelationGateConstant5 = "CorrelationGateConstant5";
            public const string CorrelationGateConstant6 = "CorrelationGateConstant6";
            public const string DisplacementGateConstantX = "DisplacementGateConstantX";
            public const string DisplacementGateConstantY = "DisplacementGateConstantY";
            public const string FluoCorrelationGateConstant1 = "FL_CorrelationGateConstant1";
            public const string FluoCorrelationGateConstant2 = "FL_CorrelationGateConstant2";
            public const string FluoCorrelationGateConstant3 = "FL_CorrelationGateConstant3";
            public const string FluoCorrelationGateConstant4 = "FL_CorrelationGateConstant4";
            public const string FluoCorrelationGateConstant5 = "FL_CorrelationGateConstant5";
            public const string FluoCorrelationGateConstant6 = "FL_CorrelationGateConstant6";
            public const string FluoDisplacementGateConstantX = "FL_DisplacementGateConstantX";
            public const string FluoDisplacementGateConstantY = "FL_DisplacementGateConstantY";
            public const string CorrelationDataMaintainerType = "StitchingStrategy";
            public const string CameraBias = "CameraBias";
            public const string SwapFolder = "SwapFolder";
            public const string StitcherType = "Type";
            public const string UseStitchingHint = "UseStitchingHint";
            public const string LastCallAfterNRows = "LastCallAfterNRows";
            public const string MaxMemory = "MaxMemory";
            public const string PendingTasksFactor = "PendingTasksFactor";
        }
    }

}
