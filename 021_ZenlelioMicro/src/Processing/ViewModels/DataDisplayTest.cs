/*
 * Generates synthetic measurement series per channel and ROI, or loads them from XML, and fills
 * the owner's charts with one series per channel and ROI. It also keeps the visible time window
 * and the axis ranges in step with the time settings. Both paths finish on a background task that
 * rebuilds every chart and then recomputes the X and Y axis ranges. Init must run before
 * generation, since it builds the per-feature base values and ROI names that the generators index.
 * Changing the total size, the window size or the current time point resizes or recentres the
 * shared DisplayTimeRange and reapplies the axis ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml;
using System.Windows.Media;
using System.Threading.Tasks;

using CyriTix;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;


namespace Zenlelio.Micro.Processing.ViewModels
{
    public class DataDisplayTest : BindableObject
    {
        /// <summary>
        /// Passed to GetMeasurementExportPath to form the default file that generated data is
        /// written to and read back from.
        /// </summary>
        private const string PersistanceSuffix = "Physiology_Test";

        private int maxTime = int.MaxValue;
        private int minTime;
        /// <summary>
        /// Default time point for the display window. With a 20-point window over 100 points,
        /// OnCurrentTimePointChanged places the window at 0..20.
        /// </summary>
        private int currentTimePoint = 10;
        /// <summary>
        /// Number of time points per series. It sizes the generated series, the Time series and the
        /// full-range X axis.
        /// </summary>
        private int totalTimeRangeSize = 100;
        /// <summary>
        /// When true the X axis spans the whole series; when false it shows only DisplayTimeRange.
        /// </summary>
        private bool showAllTimeRange = true;
        private int displayTimeRangeSize = 20;
        private ImageDimensionRange displayTimeRange;
        /// <summary>
        /// The generators and chart builders iterate these names. roisNames must hold at least
        /// roisCount entries, because the loops index it from 0 to roisCount - 1.
        /// </summary>
        private string[] featureNames;
        private string[] roisNames;
        /// <summary>
        /// In-memory store filled by CreateMeasurements and read by UpdateChart. The XML path never
        /// touches it.
        /// </summary>
        private ChannelRoisMeasurementsStorage channelRoisMeasurementsStorage = new ChannelRoisMeasurementsStorage();
        /// <summary>
        /// Per-feature base values built by Init. Every name in FeatureNames must be a key here
        /// when measurements are generated, or the lookup throws.
        /// </summary>
        private Dictionary<string, MeasureResult> measureResultsDir;

        private int roisCount = 20;
        private int minRoisCount = 1;
        private int maxRoisCount = 100;
        /// <summary>
        /// Fixed number of channels that are generated and written. When a chart's channel range
        /// goes past it, the XML path finds no data for the extra channels.
        /// </summary>
        private int channels = 4;

        private string persistencePath;

        public DataDisplayTest(DataSplitDisplayViewModel owner)
        {
            DataSplitDisplayViewModel = owner;
        }

        public DataSplitDisplayViewModel DataSplitDisplayViewModel { get; set;}

        /// <summary>
        /// Resolved lazily from PersistanceSuffix on first read. LoadXmlData overwrites the backing
        /// field, so after a load every read and write uses the loaded file.
        /// </summary>
        public string PersistencePath
        {
            get
            {
                if (persistencePath == null)
                {
                    persistencePath = PhysiologyImageImportExport.GetMeasurementExportPath(PersistanceSuffix);
                }
                return persistencePath;
            }
        }


        /// <summary>
        /// Defaults to the names of the MeasurementFeatureMode enum members. Loading a file
        /// replaces them with the feature names found there.
        /// </summary>
        public string[] FeatureNames 
        { 
            get
            {
                if (featureNames == null)
                {
                    featureNames = Enum.GetNames(typeof(MeasurementFeatureMode));
                }
                return featureNames;
            }
            set
            {
                featureNames = value;
            }
        }

        public int MinTime
        {
            get
            {
                return minTime;
            }
            set
            {      
                if (minTime != value)
                { 
                    minTime = value;                    
                    OnPropertyChanged("MinTime");
                }
            }
        }

        public int MaxTime     
        {
            get
            {
                return maxTime;
            }
            set
            {
                if (maxTime != value)
                {
                    maxTime = value;
                    OnPropertyChanged("MaxTime");
                }
            }
        }

        /// <summary>
        /// The window adjustment runs before the notification, so bindings reacting to
        /// TotalTimeRangeSize already see the updated DisplayTimeRange.
        /// </summary>
        public int TotalTimeRangeSize
        {
            get
            {
                return totalTimeRangeSize;
            }
            set
            {
                if (totalTimeRangeSize != value)
                {
                    totalTimeRangeSize = value;
                    OnTimeRangeSizeChanged();
                    OnPropertyChanged("TotalTimeRangeSize");
                }
            }
        }   
   

        /// <summary>
        /// Resizes DisplayTimeRange and recentres it on the current time point before notifying.
        /// </summary>
        public int DisplayTimeRangeSize
        {
            get
            {
                return displayTimeRangeSize;
            }
            set
            {
                if (displayTimeRangeSize != value)

                {
                    displayTimeRangeSize = value;
                    OnDisplayTimeRangeSizeChanged();
                    OnPropertyChanged("DisplayTimeRangeSize");
                }
            }
        }

        /// <summary>
        /// A new point recentres DisplayTimeRange around itself and reapplies the axis ranges.
        /// </summary>
        public int CurrentTimePoint
        {
            get
            {
                return currentTimePoint;
            }
            set
            {
                if (currentTimePoint != value)
                {
                    currentTimePoint = value;

                    OnCurrentTimePointChanged();
                    OnPropertyChanged("CurrentTimePoint");
                }
            }
        }

        public bool ShowAllTimeRange
        {
            get
            {
                return showAllTimeRange;
            }
            set
            {
                if (showAllTimeRange != value)
                {
                    showAllTimeRange = value;
                    OnShowAllTimeRangeChanged();
                    OnPropertyChanged("ShowAllTimeRange");
                }
            }
        }

        /// <summary>
        /// Created on first read over the T dimension; the 20 matches displayTimeRangeSize's
        /// default. Other members change Start and Size on this same instance, so those changes
        /// raise no DisplayTimeRange notification from this class.
        /// </summary>
        public ImageDimensionRange DisplayTimeRange
        {
            get
            {
                if (displayTimeRange == null)
                {
                    displayTimeRange = new ImageDimensionRange(ImageDimension.T, 0, 20);
                }
                return displayTimeRange; 
            }
            set
            {
                if (displayTimeRange != value)
                {
                    displayTimeRange = value;
                    OnPropertyChanged("DisplayTimeRange");
                }
            }
        }

        /// <summary>
        /// Changing the count does not rebuild roisNames. Only Init sizes that array to match, and
        /// generation needs it to hold at least this many names.
        /// </summary>
        public int RoisCount
        {
            get
            {
                return roisCount;
            }

            set
            {
                if (roisCount != value)
                {
                    roisCount = value;

                    OnPropertyChanged("RoisCount");
                }
            }
        }

        /// <summary>
        /// MinRoisCount and MaxRoisCount are only stored and announced; RoisCount's setter does not
        /// clamp to them.
        /// </summary>
        public int MinRoisCount
        {
            get
            {
                return minRoisCount;
            }

            set
            {
                if (minRoisCount != value)
                {
                    minRoisCount = value;

                    OnPropertyChanged("MinRoisCount");
                }
            }
        }

        public int MaxRoisCount
        {
            get
            {
                return maxRoisCount;
            }

            set
            {
                if (maxRoisCount != value)
                {
                    maxRoisCount = value;

                    OnPropertyChanged("MaxRoisCount");
                }
            }
        }

        /// <summary>
        /// Init runs on the calling thread, so names and base values exist before
        /// CreateMeasurements starts on a background task. The chart and axis updates at the end of
        /// CreateMeasurements also run on that task.
        /// </summary>
        public void CreateTestData()
        {           
            Init();

            Task.Factory.StartNew(CreateMeasurements);
        }

        public void LoadTestData()
        {
            LoadXmlData();
        }

        /// <summary>
        /// Reads ROI names, feature names and series length from a file the user picks, then plots
        /// it on a background task. An empty or cancelled choice leaves everything unchanged.
        /// </summary>
        private void LoadXmlData()
        {
            string filePath = PhysiologyImageImportExport.GetImportFilePath();
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }            
            // Stored before reading so that ReadDataFromXml, which always opens PersistencePath,
            // reads this file.
            persistencePath = filePath;
            GetKeysFromXml(filePath, "Physiology", "ChannelRoisMeasurements", "ChannelKey");
            // GetKeysFromXml stops after the first parent element. ROI names therefore come from
            // the first ChannelRoisMeasurements block, and feature names from the first
            // RoiFeaturesMeasurements block.
            List<string> roisNameList = GetKeysFromXml(filePath, "ChannelRoisMeasurements", "RoiFeaturesMeasurements", "RoiDisplayName");
            List<string> featureNameList = GetKeysFromXml(filePath, "RoiFeaturesMeasurements", "FeatureMeasurements", "FeatureName");
            // The value count of the first FeatureMeasurements element is taken as the number of
            // time points for every series.
            int dataSize = GetFirstDataSizeFromXml(filePath, "FeatureMeasurements", "FeatureName");

            // Only non-empty results replace the current names and size. If the file lacks a
            // level, the previous values for that level stay.
            if (roisNameList.Count > 0)
            {
                roisNames = roisNameList.ToArray();
                RoisCount = roisNameList.Count;
            }
            if (featureNameList.Count > 0)
            {
                FeatureNames = featureNameList.ToArray();
            }
            if (dataSize > 0)
            {
                // Setting it resizes DisplayTimeRange through OnTimeRangeSizeChanged.
                TotalTimeRangeSize = dataSize;
            }
            // The rebuild reopens the file once per chart, channel and ROI.
            Task.Factory.StartNew(UpdateChartsFromXmlFile);
        }

        /// <summary>
        /// Test
        /// </summary>
        private void Init()
        {
            // Base values step by 100 in FeatureNames order: the first feature gets 100, the
            // second 200, and so on.
            double value = 100;
            measureResultsDir = new Dictionary<string, MeasureResult>();
            foreach (string featureName in FeatureNames)
            {               
                measureResultsDir[featureName] = new MeasureResult(featureName, value, null);
                value += 100;
            }

            // Each call makes fresh random GUID names, so ROI series keys differ from run to run.
            // The array length follows roisCount at the moment of the call.
            roisNames = new string[roisCount];
            for (int i = 0; i < roisCount; i++)
            {
                roisNames[i] = Guid.NewGuid().ToString();
            }
        }

        /// <summary>
        /// Writing and plotting share one background task, so the read starts only after the writer
        /// has closed the file.
        /// </summary>
        private void CreateAndUpdateChartsAsync()
        {
            Task.Factory.StartNew(CreateAndUpdateChartsXml);

        }

        private void CreateAndUpdateChartsXml()
        {
            WriteMeasurementsInXmlFile();

            UpdateChartsFromXmlFile();
        }

        /// <summary>
        /// Builds one ChannelRoisMeasurements element per channel in memory and streams it into a
        /// file-level Physiology root, so only one channel's tree is held at a time. Requires Init
        /// to have run.
        /// </summary>
        private void WriteMeasurementsInXmlFile()
        {
            #region test writer
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.ConformanceLevel = ConformanceLevel.Auto;
            settings.CloseOutput = true;
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            // XmlWriter.Create with a path replaces any existing file at PersistencePath.
            XmlWriter writer = XmlWriter.Create(PersistencePath, settings);

            writer.WriteStartElement("Physiology");
            #endregion

            // value2 grows by 10 per ROI and resets for each channel, so ROI i (counting from 0)
            // gets base + 10 * (i + 1). With base 100, the third ROI writes 130 in every channel.
            double value = 10;
          
            for (int channelKey = 0; channelKey < channels; channelKey++)
            {
                double value2 = 0;
                XElement channelRoisMeasurementsElement = new XElement("ChannelRoisMeasurements");

                // This local shadows the field of the same name. It only wraps the element being
                // built and leaves the in-memory store alone.
                IXStorage channelRoisMeasurementsStorage = new XStorage(channelRoisMeasurementsElement);                
                channelRoisMeasurementsStorage.SetAttributeValue("ChannelKey", channelKey);
               
                for (int i = 0; i < roisCount; i++)
                {
                    IXStorage roiFeaturesMeasurementsStorage = channelRoisMeasurementsStorage.AddElement("RoiFeaturesMeasurements");
                    roiFeaturesMeasurementsStorage.SetAttributeValue("RoiDisplayName", roisNames[i]);
                    value2 += value;                 
                    foreach (string featureName in FeatureNames)
                    {
                        IXStorage featureMeasurementsStorage = roiFeaturesMeasurementsStorage.AddElement("FeatureMeasurements");
                        featureMeasurementsStorage.SetAttributeValue("FeatureName", featureName);

                        MeasureResult measureResult = measureResultsDir[featureName];
                        MeasureResult finalMeasureResult = new MeasureResult(featureName, ((double)measureResult.Value) + value2, null);
                        ValuesCollection featureMeasurementsValuesCollection = new ValuesCollection();
                        // Every time point gets the same value, so each series is a flat line of
                        // TotalTimeRangeSize points.
                        for (int timePoint = 0; timePoint < TotalTimeRangeSize; timePoint++)
                        {
                            featureMeasurementsValuesCollection.Add(finalMeasureResult.Value);                          
                        }
                        featureMeasurementsValuesCollection.SaveToXml(featureMeasurementsStorage);
                    }
                }

                // Copies the channel into the root and flushes. An exception there is caught with
                // no report, and that channel is then absent from the file.
                AddXmlNode(writer, channelRoisMeasurementsElement);
            }

            // Close also ends the still-open Physiology root element and closes the file.
            writer.Close();
        }

        private void AddXmlNode(XmlWriter writer, XElement xElement)
        {
            try
            {
                // WriteNode with defattr false copies the element and its subtree as they are,
                // without adding schema default attributes.
                XmlReader xmlReader = xElement.CreateReader();
                writer.WriteNode(xmlReader, false);               
                writer.Flush();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Appends the element's markup to the end of the persistence file through a new append
        /// stream.
        /// </summary>
        private void AddXmlNode(XElement xElement)
        {
            XmlReader xmlReader = xElement.CreateReader();

            StreamWriter oSWriter = File.AppendText(PersistencePath);
            XmlWriter writer = XmlWriter.Create(oSWriter);
            writer.WriteNode(xmlReader, false);
            oSWriter.Close();
        }

        /// <summary>
        /// Does nothing without an owner; otherwise every chart in the owner is rebuilt from
        /// PersistencePath.
        /// </summary>
        private void UpdateChartsFromXmlFile()
        {
            if (DataSplitDisplayViewModel == null)
            {
                return;
            }

            foreach (MeasurementChartViewModel chartViewModel in DataSplitDisplayViewModel.ChartViewModels)
            {
                UpdateChartsFromXmlFile(chartViewModel);
            }

            // Axis-range setting is off only while ChartData is raised. UpdateDataDisplayRange
            // then sets the X and Y ranges explicitly from the new data.
            DataSplitDisplayViewModel.IsAxisRangeSettingEnabled = false;
            DataSplitDisplayViewModel.RaisePropertyChanged("ChartData");
            DataSplitDisplayViewModel.IsAxisRangeSettingEnabled = true;
            UpdateDataDisplayRange();
        }

        private void UpdateChartsFromXmlFile(MeasurementChartViewModel chartViewModel)
        {
            TimingSection timingSection = new TimingSection(this, TimingLevel.Details, "UpdateChart");

            // Clearing first means every rebuild starts empty, so values never pile up across
            // rebuilds.
            if (chartViewModel.ChartData.DataSeriesCollection != null)
            {
                chartViewModel.ChartData.DataSeriesCollection.Clear();
            }

            // adding x-axis time independed data series            
            SingleColorDataSeries timeDataSeries = new SingleColorDataSeries();
            // A transparent series keyed by XAxisValueSource holds the x values 0 to
            // TotalTimeRangeSize - 1. It supplies the time axis rather than a visible line.
            timeDataSeries.Key = chartViewModel.XAxisValueSource;
            timeDataSeries.Name = "Time";
            timeDataSeries.Color = Brushes.Transparent;
            chartViewModel.ChartData.AddDataSeries(timeDataSeries);
            for (int i = 0; i < TotalTimeRangeSize; i++)
            {
                timeDataSeries.Values.Add((double)i);
            }

            int startChannelKey = chartViewModel.ImageChannelRange.Start;

            // This is the exclusive end of the channel range: Start 2 with Size 1 gives only
            // channel 2.
            int channelCount = startChannelKey + chartViewModel.ImageChannelRange.Size;

            for (int channelKey = startChannelKey; channelKey < channelCount; channelKey++)
            {
                int channelDisplayCount = channelKey + 1;
                int roiCount = 0;
                for (int roiKey = 0; roiKey < roisCount; roiKey++)
                {
                    roiCount++;
                    string chanelDataSeriesKey = PhysiologyHelper.GetChannelRoiKey(channelKey, roisNames[roiKey]);

                    if (!chartViewModel.ChartData.DataSeriesCollection.Contains(chanelDataSeriesKey))
                    {
                        SingleColorDataSeries chanelDataSeries = new SingleColorDataSeries();
                        chanelDataSeries.Key = chanelDataSeriesKey;
                        // Display names are 1-based: channel 0 with the third ROI gives C1_R3.
                        chanelDataSeries.Name = "C" + channelDisplayCount + "_R" + roiCount;
                        chanelDataSeries.Color = Brushes.SpringGreen;
                        chartViewModel.ChartData.AddDataSeries(chanelDataSeries);
                    }

                    //read data from persistence file
                    ValuesCollection valuesCollection = ReadDataFromXml(channelKey, roisNames[roiKey], MeasurementFeatureMode.MeanIntensity.ToString());                      
                    // Only MeanIntensity is plotted. A null result, when the file lacks that
                    // channel, ROI or feature, leaves the series empty. Each lookup rescans the
                    // file from the top.
                    if (valuesCollection != null)
                    {
                        foreach (var value in valuesCollection)
                        {
                            chartViewModel.ChartData.DataSeriesCollection[chanelDataSeriesKey].Values.Add(value);
                        }
                    }
                }
            }
            timingSection.Stop();
        }

        /// <summary>
        /// Finds the first element named paraentNodeName and collects the non-empty keyName
        /// attributes of every nodeName element before its end tag, then stops; later parent
        /// elements are never read. Any read error, such as a missing or malformed file, ends the
        /// scan and returns what was collected so far, possibly an empty list.
        /// </summary>
        private List<string> GetKeysFromXml(string filePath, string paraentNodeName, string nodeName, string keyName)
        {
            List<string> keys = new List<string>();
            try
            {
                using (XmlReader reader = XmlReader.Create(filePath))
                {
                    reader.MoveToElement();

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == paraentNodeName)
                        {                         
                            while (reader.Read())
                            {                                
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == paraentNodeName)
                                {                                
                                    break;
                                }
                                else if (reader.NodeType == XmlNodeType.Element && reader.Name == nodeName)
                                {                                    
                                    string key = reader.GetAttribute(keyName);
                                    if (!string.IsNullOrEmpty(key))
                                    {
                                        keys.Add(key);
                                    }                                    
                                }
                            }

                            break;
                        }
                    }
                }
            }
            catch
            { }

            return keys;
        }

        /// <summary>
        /// Returns the value count of the first nodeName element that has a non-empty keyName
        /// attribute. Returns 0 when there is no such element or reading fails.
        /// </summary>
        private int GetFirstDataSizeFromXml(string filePath, string nodeName, string keyName)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(filePath))
                {
                    reader.MoveToElement();

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == nodeName)
                        {
                            string key = reader.GetAttribute(keyName);
                            if (!string.IsNullOrEmpty(key))
                            {
                                // ReadFrom consumes the whole element from the reader so it can be
                                // loaded as one XElement.
                                XElement xElement = XNode.ReadFrom(reader) as XElement;

                                IXStorage featureMeasurementsStorage = new XStorage(xElement);
                                ValuesCollection valuesCollection = new ValuesCollection();
                                valuesCollection.LoadFromXml(featureMeasurementsStorage);
                                return valuesCollection.Count;
                            }
                        }
                    }
                }          
            }
            catch (Exception)
            {
            }
            
            return 0;
        }

        /// <summary>
        /// Walks the file forward to the channel with a matching ChannelKey, then the named ROI,
        /// then the feature, and loads that element's values. Returns null when the file ends
        /// without a match. Unlike the other readers it catches nothing, so a missing or malformed
        /// file throws to the caller.
        /// </summary>
        private ValuesCollection ReadDataFromXml(int channelId, string roiName, string featureName)
        {
            using (XmlReader reader = XmlReader.Create(PersistencePath))
            {
                reader.MoveToElement();

                while (reader.Read())
                {
                    // ChannelKey is compared as text, so it must be stored in the same form that
                    // int.ToString produces.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "ChannelRoisMeasurements" && reader.GetAttribute("ChannelKey") == channelId.ToString())
                    {
                        while (reader.Read())
                        {                           
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "RoiFeaturesMeasurements" && reader.GetAttribute("RoiDisplayName") == roiName)
                            {
                                while (reader.Read())
                                {                                    
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "FeatureMeasurements" && reader.GetAttribute("FeatureName") == featureName)
                                    {
                                        XElement xElement = XNode.ReadFrom(reader) as XElement;

                                        IXStorage featureMeasurementsStorage = new XStorage(xElement);
                                        ValuesCollection valuesCollection = new ValuesCollection();
                                        valuesCollection.LoadFromXml(featureMeasurementsStorage);
                                        return valuesCollection;
                                    }
                                }
                            }                            
                        }
                    }
                }
            }

            return null;
        }

        private int CreateMesurementsAtTimePoint()
        {
            return 0;
        }

        private void UpdateChartAt(int timePoint)
        {
        }


        /// <summary>
        /// Fills the in-memory store with the same flat series that WriteMeasurementsInXmlFile
        /// writes, then recentres the window and redraws from the store. Requires Init first.
        /// </summary>
        private void CreateMeasurements()
        {
            TimingSection timingSection = new TimingSection(this, TimingLevel.Minimum, "CreateMeasurements");

            //first init, then update
            channelRoisMeasurementsStorage.ChannelRoisMeasurements.Clear();

            // Same value scheme as the XML writer: base + 10 * (ROI index + 1), repeated at every
            // time point.
            double value = 10;
            // creating data
            for (int channelKey = 0; channelKey < channels; channelKey++)
            {
                double value2 = 0;
                for (int roiKey = 0; roiKey < roisCount; roiKey++)
                {
                    value2 += value;

                    foreach (string featureName in FeatureNames)
                    {
                        MeasureResult measureResult = measureResultsDir[featureName];
                        MeasureResult finalMeasureResult = new MeasureResult(featureName, ((double)measureResult.Value) + value2, null);
                        for (int timePoint = 0; timePoint < TotalTimeRangeSize; timePoint++)
                        {
                            channelRoisMeasurementsStorage.AddMeasurementValue(finalMeasureResult, channelKey, roisNames[roiKey], timePoint);
                        }
                    }
                }
            }
            timingSection.Stop();

            // Recentres DisplayTimeRange before the charts are rebuilt. The rebuild then applies
            // the ranges again against the new data.
            OnCurrentTimePointChanged();
            UpdateDataDisplay();
        }

        private void UpdateDataDisplay()
        {
            UpdateChart();
            UpdateTable();
        }

        private void UpdateChart()
        {
            if (DataSplitDisplayViewModel == null)
            {
                return;
            }

            foreach (MeasurementChartViewModel chartViewModel in DataSplitDisplayViewModel.ChartViewModels)
            {
                UpdateChart(chartViewModel);
            }

            DataSplitDisplayViewModel.IsAxisRangeSettingEnabled = false;
            DataSplitDisplayViewModel.RaisePropertyChanged("ChartData");
            DataSplitDisplayViewModel.IsAxisRangeSettingEnabled = true;
            UpdateDataDisplayRange();
        }

        private void UpdateChart(MeasurementChartViewModel chartViewModel)
        {
            TimingSection timingSection = new TimingSection(this, TimingLevel.Details, "UpdateChart");

            if (chartViewModel.ChartData.DataSeriesCollection != null)
            {
                chartViewModel.ChartData.DataSeriesCollection.Clear();
            }

            // adding x-axis time independed data series            
            SingleColorDataSeries timeDataSeries = new SingleColorDataSeries();
            timeDataSeries.Key = chartViewModel.XAxisValueSource;
            timeDataSeries.Name = "Time";
            timeDataSeries.Color = Brushes.Transparent;
            chartViewModel.ChartData.AddDataSeries(timeDataSeries);
            for (int i = 0; i < TotalTimeRangeSize; i++)
            {
                timeDataSeries.Values.Add((double)i);
            }

            int startChannelKey = chartViewModel.ImageChannelRange.Start;

            int channelCount = startChannelKey + chartViewModel.ImageChannelRange.Size;

            for (int channelKey = startChannelKey; channelKey < channelCount; channelKey++)
            {
                // The store is indexed by channel key, so the chart's channel range has to lie
                // within the generated channels.
                RoiFeaturesMeasurements roiFeaturesMeasurements = channelRoisMeasurementsStorage.ChannelRoisMeasurements[channelKey];

                int channelDisplayCount = channelKey + 1;
                int roiCount = 0;
                // Series order and ROI numbers in the names follow the store's key order for that
                // channel.
                foreach (string roiName in roiFeaturesMeasurements.Keys)
                {
                    roiCount++;
                    string key = PhysiologyHelper.GetChannelRoiKey(channelKey, roiName);

                    if (!chartViewModel.ChartData.DataSeriesCollection.Contains(key))
                    {
                        SingleColorDataSeries chanelDataSeries = new SingleColorDataSeries();
                        chanelDataSeries.Key = key;
                        chanelDataSeries.Name = "C" + channelDisplayCount + "_R" + roiCount;
                        chanelDataSeries.Color = Brushes.SpringGreen;
                        chartViewModel.ChartData.AddDataSeries(chanelDataSeries);
                    }

                    FeatureMeasurements featureMeasurements = roiFeaturesMeasurements[roiName];
                    // Only MeanIntensity is charted, as in the file-based path.
                    ValuesCollection valuesCollection = featureMeasurements[MeasurementFeatureMode.MeanIntensity.ToString()];
                    foreach (var value in valuesCollection)
                    {
                        chartViewModel.ChartData.DataSeriesCollection[key].Values.Add(value);
                    }
                }    
            }
            timingSection.Stop();
        }

        private void UpdateTable()
        {
            if (DataSplitDisplayViewModel == null)
            {
                return;
            }
        }

        /// <summary>
        /// Sets the split charts' X range to the whole series or to DisplayTimeRange, and always
        /// keeps the timeline chart at the full length. It then recomputes the shared Y range.
        /// </summary>
        private void UpdateDataDisplayRange()
        {
            if (DataSplitDisplayViewModel == null)
            {
                return;
            }

            if (ShowAllTimeRange)
            {
                DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisMinValue = 0;
                DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisMaxValue = TotalTimeRangeSize;
            }
            else
            {
                // The window shrinks to DisplayTimeRangeSize if it is larger. With Start 80 and
                // Size 20, the axis shows 80..100.
                DisplayTimeRange.Size = Math.Min(DisplayTimeRange.Size, DisplayTimeRangeSize);
                DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisMinValue = DisplayTimeRange.Start;
                DataSplitDisplayViewModel.ChartSettingsViewModel.XAxisMaxValue = DisplayTimeRange.Start + DisplayTimeRange.Size;
            }           
            DataSplitDisplayViewModel.TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue = TotalTimeRangeSize;            

            SetYAxisRange(DataSplitDisplayViewModel);
        }

        /// <summary>
        /// Takes the min and max over all non-time series of charts that show exactly one channel,
        /// and applies them to the shared left Y axis. Every value must be a boxed double for the
        /// cast.
        /// </summary>
        private void SetYAxisRange(DataSplitDisplayViewModel dataSplitDisplayViewModel)
        {
            if (dataSplitDisplayViewModel == null)
            {
                return;
            }

            // min max value contains for multiple channel (single scalar)
            double minValue = double.MaxValue;
            double maxValue = double.MinValue;
            foreach (MeasurementChartViewModel chartViewModel in dataSplitDisplayViewModel.ChartViewModels)
            {
                if (chartViewModel.ImageChannelRange.Size == 1 && chartViewModel.ChartData != null && chartViewModel.ChartData.DataSeriesCollection != null)
                {
                    int dataSeriescount = chartViewModel.ChartData.DataSeriesCollection.Count;
                    for (int dataSeriesKey = dataSeriescount - 1; dataSeriesKey >= 0; dataSeriesKey--)
                    {
                        DataSeries dataSeries = chartViewModel.ChartData.DataSeriesCollection[dataSeriesKey];
                        if (dataSeries.Key == chartViewModel.XAxisValueSource)
                        {
                            continue;
                        }

                        int valueCount = dataSeries.Values.Count;
                        for (int valueKey = valueCount - 1; valueKey >= 0; valueKey--)
                        {
                            object value = dataSeries.Values[valueKey];
                            double doubleValue = (double)value;
                            minValue = Math.Min(minValue, doubleValue);
                            maxValue = Math.Max(maxValue, doubleValue);
                        }                  
                    }
                }
            }

            // A flat range is widened by 1 each way, so values that are all 130 give 129..131.
            // With no qualifying values, the bounds stay at double.MaxValue and double.MinValue
            // and are applied as they are.
            if (minValue == maxValue)
            {
                minValue--;
                maxValue++;
            }
            dataSplitDisplayViewModel.ChartSettingsViewModel.YAxisLeftMinValue = minValue;
            dataSplitDisplayViewModel.ChartSettingsViewModel.YAxisLeftMaxValue = maxValue;
        }

        /// <summary>
        /// With ShowAllTimeRange the window always covers the whole series. Otherwise it only
        /// shrinks to fit a smaller total.
        /// </summary>
        private void OnTimeRangeSizeChanged()
        {
            if (ShowAllTimeRange)
            {
                DisplayTimeRange.Size = totalTimeRangeSize;
            }
            else
            {
                DisplayTimeRange.Size = Math.Min(DisplayTimeRange.Size, totalTimeRangeSize);
            }
        }

        /// <summary>
        /// Start is the current point minus half the window, kept between 0 and total - size. Point
        /// 10, size 20, total 100 gives 0. Point 95 gives min(85, 80) = 80, so the window ends at
        /// the last point.
        /// </summary>
        private void OnCurrentTimePointChanged()
        {
            int displayTimeCenter = Math.Max(0, currentTimePoint - DisplayTimeRange.Size / 2);
            int timeRange = Math.Max(0, totalTimeRangeSize - DisplayTimeRange.Size);

            DisplayTimeRange.Start = Math.Min(displayTimeCenter, timeRange);
            UpdateDataDisplayRange();
        }

        /// <summary>
        /// The size changes first, so the recentring uses the new size.
        /// </summary>
        private void OnDisplayTimeRangeSizeChanged()
        {
            DisplayTimeRange.Size = DisplayTimeRangeSize;

            OnCurrentTimePointChanged();
        }

        /// <summary>
        /// DisplayTimeRange keeps its size here. UpdateDataDisplayRange only caps it at
        /// DisplayTimeRangeSize when the view is windowed.
        /// </summary>
        private void OnShowAllTimeRangeChanged()
        {      
            UpdateDataDisplayRange();
        }

    }
    
}
