/*
 * Caches image-level metadata for a measured region and exposes each value through a feature
 * method that returns the cached field. SetImage rereads everything, but only when IsImageChanged
 * finds a different document name or bounds than last time. The data-name overload of
 * GetDataFromImage reads only the names not fetched since the last image change. For multi-scene
 * containers, ModifyDataWithIntersection then narrows scene index, depth of focus and focus
 * position to the single scene the graphic element overlaps. The channel features depend on a
 * region class id set through SetRegionClassID, which the one-argument SetImage clears.
 */
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    /// <summary>
    /// 2D-Bild-Merkmale
    /// </summary>
    [Feature]
    [MeasurementModule(false)]
    public class Measure2dImage : Measure2dBase
    {
        #region Fields

        DateTime imageAcquisitionTime;
        string imageChannelName;
        string imageIndexChannel;
        /// <summary>
        /// Index fields hold zero-based starts copied from the image bounds; the public Index
        /// feature methods add one when reporting them.
        /// </summary>
        int imageIndexPosition;
        int imageIndexBlock;
        int imageIndexScene;
        int imageIndexTime;
        int imageIndexZ;
        string imageDocumentName;
        TimeSpan imageRelativeTime;
        TimeSpan imageRelativeTime1;
        TimeSpan imageRelativeTime2;
        TimeSpan imageRelativeTime3;
        TimeSpan imageRelativeTime4;
        /// <summary>
        /// Last write time is kept as text produced by DateTime.ToString, so a missing tag shows as
        /// the formatted DateTime.MinValue.
        /// </summary>
        string imageLastWriteTime;
        double imageDepthOfFocus;
        double imageFocusPosition;
        double imageStageXPosition;
        double imageStageYPosition;
        /// <summary>
        /// Stage position at pixel StartX, StartY of the bounds as returned by GetStagePosition;
        /// both values stay unchanged when that call fails.
        /// </summary>
        double imageStageXPosition0;
        double imageStageYPosition0;
        /// <summary>
        /// Region class id that enables ImageChannelName and ImageIndexChannel; zero or less makes
        /// both return their empty value.
        /// </summary>
        int regionClassIdExternal;

        /// <summary>
        /// Document name and bounds of the image last read; IsImageChanged compares against them to
        /// decide whether to reread.
        /// </summary>
        SubsetBounds lastImageBounds;
        string lastImageDocumentName;
        /// <summary>
        /// Data names already fetched for the current image; null after an image change so that
        /// every requested name counts as new again.
        /// </summary>
        IList<string> lastDataNames;
        /// <summary>
        /// Channel name to zero-based channel index, rebuilt from the ImageDocument on each full
        /// read and null when the container isn't an ImageDocument.
        /// </summary>
        Dictionary<string, int> channelNames;

        #endregion

        #region Properties

        /// <summary>
        /// Read-only accessors through which Copy reads another instance's raw zero-based indices
        /// and cache state.
        /// </summary>
        int ImageIndexPositionProp
        {
            get { return imageIndexPosition; }
        }
        int ImageIndexBlockProp
        {
            get { return imageIndexBlock; }
        }
        int ImageIndexSceneProp
        {
            get { return imageIndexScene; }
        }
        int ImageIndexTimeProp
        {
            get { return imageIndexTime; }
        }
        int ImageIndexZProp
        {
            get { return imageIndexZ; }
        }

        SubsetBounds LastImageBounds
        {
            get { return lastImageBounds; }
        }
        string LastImageDocumentName
        {
            get { return lastImageDocumentName; }
        }
        IList<string> LastDataNames
        {
            get { return lastDataNames; }
        }
        Dictionary<string, int> ChannelNames
        {
            get { return channelNames; }
        }

        #endregion

        /// <summary>
        /// Copies every cached value from src after the base state; the name list and channel
        /// dictionary go into new collections, so later appends by GetNewDataNames on one instance
        /// never show up in the other.
        /// </summary>
        public void Copy(Measure2dImage src)
        {
            base.Copy(src);

            imageAcquisitionTime = src.ImageAcquisitionTime();
            imageChannelName = src.ImageMultiChannelName();
            imageIndexChannel = src.ImageMultiChannelIndex();
            // Raw fields are read through the private properties, because the public Index methods
            // would add one on every copy.
            imageIndexPosition = src.ImageIndexPositionProp;
            imageIndexBlock = src.ImageIndexBlockProp;
            imageIndexScene = src.ImageIndexSceneProp;
            imageIndexTime = src.ImageIndexTimeProp;
            imageIndexZ = src.ImageIndexZProp;
            imageDocumentName = src.ImageDocumentName();
            lastImageDocumentName = src.LastImageDocumentName;

            imageRelativeTime = src.ImageRelativeTime();
            imageRelativeTime1 = src.ImageRelativeTime1();
            imageRelativeTime2 = src.ImageRelativeTime2();
            imageRelativeTime3 = src.ImageRelativeTime3();
            imageRelativeTime4 = src.ImageRelativeTime4();
            imageLastWriteTime = src.ImageLastWriteTime();
            imageDepthOfFocus = src.ImageDepthOfFocus();
            imageFocusPosition = src.ImageFocusPosition();
            imageStageXPosition = src.ImageStageXPosition();
            imageStageYPosition = src.ImageStageYPosition();
            imageStageXPosition0 = src.ImageStageXPosition0();
            imageStageYPosition0 = src.ImageStageYPosition0();

            lastImageBounds = src.LastImageBounds;

            lastDataNames = null;
            if (src.LastDataNames != null)
            {
                List<String> lst = new List<String>();
                foreach (String str in src.LastDataNames)
                    lst.Add(str);

                lastDataNames = lst;
            }

            channelNames = null;
            if (src.ChannelNames != null)
            {
                Dictionary<String, int> dict = new Dictionary<String, int>();
                foreach (KeyValuePair<String, int> kvp in src.ChannelNames)
                    dict.Add(kvp.Key, kvp.Value);

                channelNames = dict;
            }
        }

        /// <summary>
        /// Creates a fresh instance and fills it through Copy.
        /// </summary>
        public override object Clone()
        {
            Measure2dImage clone = new Measure2dImage();
            clone.Copy(this);
            return clone;
        }

        #region Methods

        #region Public

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel=true)]
        public DateTime ImageAcquisitionTime()
        {
            return imageAcquisitionTime;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public string ImageMultiChannelName()
        {
            return imageChannelName;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public string ImageChannelName()
        {
            // Only a region class set through SetRegionClassID enables this feature; a live Region
            // takes priority over the id, and its class name is mapped to a channel name by the
            // analysis setting.
            if (regionClassIdExternal > 0)
            {
                ImageAnalysisSetting setting = ImageAnalysisSetting;
                if (setting == null) return string.Empty;

                if (Region != null)
                {
                    string rcName = setting.GetRegionClassName(Region.Class);
                    return setting.GetRegionClassImageChannelName(rcName);
                }

                // Without a Region, the first part of the class with that id supplies the name; a
                // missing class, no parts or a null first part gives the empty string.
                RegionClass rc = setting.GetRegionClass(regionClassIdExternal);
                if (rc == null) return string.Empty;
                
                int partsCount = rc.Parts.Count;
                if (partsCount < 1) return string.Empty;

                RegionClass firstPart = rc.Parts[0];
                if (firstPart == null) return string.Empty;

                return firstPart.ImageChannelName;
            }
            return string.Empty;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public string ImageMultiChannelIndex()
        {
            return imageIndexChannel;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public int ImageIndexChannel()
        {
            // Looks the channel name up in channelNames and returns it one-based; a name stored at
            // 2 gives 3. Zero means no region class, no name or no match.
            if (regionClassIdExternal > 0)
            {
                string imageChannelName = ImageChannelName();
                if (string.IsNullOrEmpty(imageChannelName)) return 0;

                if (channelNames != null && channelNames.ContainsKey(imageChannelName))
                {
                    int imageIndexChannel = channelNames[imageChannelName] + 1;
                    return imageIndexChannel;
                }
            }
            return 0;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.Micrometers, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public double ImageDepthOfFocus()
        {
            return imageDepthOfFocus;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.Micrometers, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public double ImageFocusPosition()
        {
            return imageFocusPosition;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public int ImageIndexPosition()
        {
            // Stored indices are zero-based bounds starts, so a start of 0 reports as 1.
            return imageIndexPosition + 1;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public int ImageIndexBlock()
        {
            return imageIndexBlock + 1;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public int ImageIndexScene()
        {
            // After an ambiguous scene intersection, imageIndexScene is -1, so this reports 0.
            return imageIndexScene + 1;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public int ImageIndexTime()
        {
            return imageIndexTime + 1;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public int ImageIndexZ()
        {
            return imageIndexZ + 1;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public string ImageDocumentName()
        {
            return imageDocumentName;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public TimeSpan ImageRelativeTime()
        {
            return imageRelativeTime;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public TimeSpan ImageRelativeTime1()
        {
            return imageRelativeTime1;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public TimeSpan ImageRelativeTime2()
        {
            return imageRelativeTime2;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public TimeSpan ImageRelativeTime3()
        {
            return imageRelativeTime3;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public TimeSpan ImageRelativeTime4()
        {
            return imageRelativeTime4;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.None, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public string ImageLastWriteTime()
        {
            return imageLastWriteTime;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.Micrometers, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public double ImageStageXPosition0()
        {
            return imageStageXPosition0;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.Micrometers, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public double ImageStageYPosition0()
        {
            return imageStageYPosition0;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.Micrometers, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public double ImageStageXPosition()
        {
            return imageStageXPosition;
        }

        [Feature(FeatureGroup.Image, FeatureHierarchy.Image, MeasureUnitType.Micrometers, IconSourceID.OverlayScaleBar, isForLabel = true)]
        public double ImageStageYPosition()
        {
            return imageStageYPosition;
        }
        #endregion

        /// <summary>
        /// Sets the region class used by the channel features; call it after
        /// SetImage(ImageAccessor), which resets the id to zero.
        /// </summary>
        internal void SetRegionClassID(int id)
        {
            regionClassIdExternal = id;
        }

        #region Internal

        internal void SetImage(ImageAccessor imageAccessor)
        {
            // Rereads all values only when the document name or bounds changed since the last
            // call.
            if (IsImageChanged(imageAccessor))
                GetDataFromImage(imageAccessor);

            // Clears the region class, so the channel features return empty values until
            // SetRegionClassID is called again.
            regionClassIdExternal = 0;
        }
        internal void SetImage(ImageAccessor imageAccessor, GraphicElement element)
        {
            if (IsImageChanged(imageAccessor))
                GetDataFromImage(imageAccessor);

            // Unlike the one-argument form, this keeps the region class id and then narrows the
            // scene-dependent values to the element.
            ModifyDataWithIntersection(imageAccessor, element);
        }
        internal void GetDataFromImage(ImageAccessor imageAccessor, GraphicElement element, IList<String> dataNames)
        {
            // A null list leaves every value and the cache untouched.
            if (dataNames == null)
                return;

            // Called for its side effect: on a new image it resets lastDataNames, so all requested
            // names count as new; the return value isn't needed here.
            IsImageChanged(imageAccessor);

            // Only names not fetched since the last image change are read; with A and B already
            // fetched, a request for B and C reads only C.
            List<String> newDataNames = GetNewDataNames(dataNames);
            foreach (String dataName in newDataNames)
                GetDataFromImage(imageAccessor, dataName);

            // Runs on every call, even when no name was new, so the scene values follow the
            // current element.
            ModifyDataWithIntersection(imageAccessor, element);
        }

        #endregion

        #endregion

        #region Support-Methods

        #region Get-Methods

        /// <summary>
        /// The data source returns either the value itself or an array whose second element holds
        /// it; the array form wins when present, and otherwise anything but a DateTime gives
        /// DateTime.MinValue.
        /// </summary>
        static DateTime GetDateTimeData(IGetData getData, string tagKey)
        {
            object obj = DataSourceAccessor.GetData(getData, tagKey);
            object[] arr = obj as object[];
            if (arr != null && arr.Length > 1 && arr[1] != null)
                return (DateTime)arr[1];

            return obj is DateTime ? (DateTime)obj : DateTime.MinValue;
        }
        /// <summary>
        /// Same array-or-value rule, with TimeSpan.Zero when nothing usable is found.
        /// </summary>
        static TimeSpan GetTimeSpanData(IGetData getData, string tagKey)
        {
            object obj = DataSourceAccessor.GetData(getData, tagKey);
            object[] arr = obj as object[];
            if (arr != null && arr.Length > 1 && arr[1] != null)
                return (TimeSpan)arr[1];

            return obj is TimeSpan ? (TimeSpan)obj : TimeSpan.Zero;
        }
        /// <summary>
        /// Same rule; a non-double, including a boxed int, yields 0.0 rather than being converted.
        /// </summary>
        static double GetDoubleData(IGetData getData, string tagKey)
        {
            object obj = DataSourceAccessor.GetData(getData, tagKey);
            object[] arr = obj as object[];
            if (arr != null && arr.Length > 1 && arr[1] != null)
                return arr[1] is double ? (double)arr[1] : 0.0;

            return obj is double ? (double)obj : 0.0;
        }
        /// <summary>
        /// Same rule, with the empty string as fallback.
        /// </summary>
        static String GetStringData(IGetData getData, string tagKey)
        {
            object obj = DataSourceAccessor.GetData(getData, tagKey);
            object[] arr = obj as object[];
            if (arr != null && arr.Length > 1 && arr[1] != null)
                return arr[1] is string ? (string)arr[1] : string.Empty;

            return obj is string ? obj as string : string.Empty;
        }

        /// <summary>
        /// Returns the indices along the dimension whose sub-blocks overlap the element in X/Y.
        /// Returns null when an input is missing, the dimension isn't valid in the bounds, or the
        /// element misses the whole image rectangle.
        /// </summary>
        static IList<int> GetImageDimensionIntersection(ImageAccessor imageAccessor, GraphicElement element, ImageDimension dimension)
        {
            if (imageAccessor == null || element == null || dimension == ImageDimension.None || !imageAccessor.Bounds.GetValid(dimension))
                return null;

            // Quick rejection against the full image rectangle before each slice is tested.
            Rect rect = new Rect(imageAccessor.Bounds.StartX, imageAccessor.Bounds.StartY, imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            if (!element.IntersectsRect(rect))
                return null;

            IList<int> scenes = new List<int>();

            int start = imageAccessor.Bounds.GetStart(dimension);
            int end = start + imageAccessor.Bounds.GetSize(dimension);

            // A cloned bounds is narrowed to one index at a time, so the accessor's own bounds
            // stay unchanged.
            SubsetBounds bounds = imageAccessor.Bounds.Clone();
            for (int scene = start; scene < end; scene++)
            {
                bounds.SetStart(dimension, scene);
                bounds.SetSize(dimension, 1);
                ImageAccessor accessor = imageAccessor.CreateAccessor(bounds);
                // The X/Y extent comes from the sub-blocks actually present at that index, so an
                // index without sub-blocks is never reported. For scenes 0 to 2 with the element
                // inside only scene 1's blocks, the result holds just 1.
                ImageSubBlockCollection collection = accessor.Container.SubBlocks.GetSubset(bounds);
                if (collection != null && collection.Count > 0)
                {
                    SubsetBounds subsetBounds = collection.GetBounds();
                    rect = new Rect(subsetBounds.StartX, subsetBounds.StartY, subsetBounds.SizeX, subsetBounds.SizeY);
                    if (element.IntersectsRect(rect))
                        scenes.Add(scene);
                }
            }
            return scenes;
        }

        #endregion

        #region Set-Methods

        /// <summary>
        /// Reads the DocumentName tag; an accessor that isn't an IGetData gives the empty string.
        /// </summary>
        string GetDocumentName(ImageAccessor imageAccessor)
        {
            IGetData getData = imageAccessor;
            return getData != null ? GetStringData(getData, "DocumentName") : string.Empty;
        }

        bool IsImageChanged(ImageAccessor imageAccessor)
        {
            if (imageAccessor != null)
            {
                string imageDocumentName = GetDocumentName(imageAccessor);
                // An image counts as unchanged only when it has a non-empty document name equal to
                // the stored one and matching bounds, so an unnamed image is always treated as
                // new.
                if (!string.IsNullOrEmpty(imageDocumentName) && imageDocumentName.Equals(lastImageDocumentName, StringComparison.Ordinal) && imageAccessor.Bounds.Matches(lastImageBounds))
                    return false;

                lastImageDocumentName = imageDocumentName;
                lastImageBounds = imageAccessor.Bounds;
            }
            else
            {
                lastImageDocumentName = string.Empty;
                lastImageBounds = null;
            }

            // Any change, including a null accessor, forgets which data names were fetched.
            lastDataNames = null;
            return true;
        }
        List<string> GetNewDataNames(IList<string> dataNames)
        {
            if (dataNames == null)
                return null;

            List<string> newDataNames = new List<string>();
            if (lastDataNames == null)
            {
                foreach (string dataName in dataNames)
                    newDataNames.Add(dataName);
            }
            else
            {
                foreach (string dataName in dataNames)
                {
                    if (!lastDataNames.Contains(dataName))
                        newDataNames.Add(dataName);
                }
            }

            // The returned names are recorded as fetched; on the first call the returned list
            // itself becomes lastDataNames.
            if (lastDataNames == null)
                lastDataNames = newDataNames;
            else
            {
                foreach (string item in newDataNames)
                    lastDataNames.Add(item);
            }
            return newDataNames;
        }

        void GetDataFromImage(ImageAccessor imageAccessor)
        {
            if (imageAccessor == null)
                return;

            IGetData getData = imageAccessor;
            SubsetBounds bounds = imageAccessor.Bounds;

            // Cleared first, so a container that isn't an ImageDocument keeps no channel map from
            // the previous image.
            channelNames = null;
            ImageDocument imageDocument = imageAccessor.Container as ImageDocument;
            if (imageDocument != null)
            {
                imageDocumentName = imageDocument.Name;
                channelNames = ImageAnalysisSettingHelper.GetChannelNamesDictionary(imageDocument);

                // Multi-channel name and index are read through an accessor on the whole document
                // rather than the current subset.
                imageChannelName = GetStringData(imageDocument.CreateAccessor(), "MultiChannelName");
                imageIndexChannel = GetStringData(imageDocument.CreateAccessor(), "MultiChannelIndex");
            }
            imageLastWriteTime = GetDateTimeData(getData, "LastWriteTime").ToString();
            imageIndexPosition = bounds.StartM;
            imageIndexBlock = bounds.StartB;
            imageIndexTime = bounds.StartT;
            imageIndexZ = bounds.StartZ;

            // Stage position at the bounds' StartX and StartY; the previous values stay when
            // GetStagePosition returns false.
            Point3D ptPos = new Point3D();
            if (imageAccessor.GetStagePosition(out ptPos,
                imageAccessor.Bounds.StartX, imageAccessor.Bounds.StartY))
            {
                imageStageXPosition0 = ptPos.X;
                imageStageYPosition0 = ptPos.Y;
            }

            imageStageXPosition = GetDoubleData(getData, "Image.StageXPosition");
            imageStageYPosition = GetDoubleData(getData, "Image.StageYPosition");
            imageAcquisitionTime = GetDateTimeData(getData, "AcquisitionTime");
            imageRelativeTime = GetTimeSpanData(getData, "ImageRelativeTime");
            imageRelativeTime1 = GetTimeSpanData(getData, "ImageRelativeTime1");
            imageRelativeTime2 = GetTimeSpanData(getData, "ImageRelativeTime2");
            imageRelativeTime3 = GetTimeSpanData(getData, "ImageRelativeTime3");
            imageRelativeTime4 = GetTimeSpanData(getData, "ImageRelativeTime4");
            imageIndexScene = bounds.StartS;
            imageDepthOfFocus = DepthOfFocusUtility.GetValue(imageDocument);
            imageFocusPosition = GetDoubleData(getData, "FocusPosition");
        }
        void GetDataFromImage(ImageAccessor imageAccessor, string dataName)
        {
            if (imageAccessor == null || string.IsNullOrEmpty(dataName))
                return;

            IGetData getData = imageAccessor;
            SubsetBounds bounds = imageAccessor.Bounds;

            // Each recognised name refreshes only its own field and unknown names are ignored; the
            // Index entries store zero-based bounds starts, as the full read does.
            switch (dataName)
            {
                case "ImageDocumentName": imageDocumentName = GetStringData(getData, "DocumentName"); break;
                case "ImageLastWriteTime": imageLastWriteTime = GetDateTimeData(getData, "LastWriteTime").ToString(); break;
                // ImageChannelName and ImageIndexChannel are computed from the region class, so
                // they fetch nothing and leave the multi-channel fields as they are.
                case "ImageChannelName": break;

                case "ImageMultiChannelName":
                    if (imageAccessor.Container != null) imageChannelName = GetStringData(imageAccessor.Container.CreateAccessor(imageAccessor.Container.Bounds), "MultiChannelName");
                    else imageChannelName = string.Empty;
                    break;

                case "ImageIndexChannel": break;

                case "ImageMultiChannelIndex":
                    if (imageAccessor.Container != null) imageIndexChannel = GetStringData(imageAccessor.Container.CreateAccessor(imageAccessor.Container.Bounds), "MultiChannelIndex");
                    else imageIndexChannel = string.Empty;
                    break;

                case "ImageIndexPosition": imageIndexPosition = bounds.StartM; break;
                case "ImageIndexBlock": imageIndexBlock = bounds.StartB; break;
                case "ImageIndexTime": imageIndexTime = bounds.StartT; break;
                case "ImageIndexZ": imageIndexZ = bounds.StartZ; break;
                case "ImageStageXPosition": imageStageXPosition = GetDoubleData(getData, "Image.StageXPosition"); break;
                case "ImageStageYPosition": imageStageYPosition = GetDoubleData(getData, "Image.StageYPosition"); break;
                case "ImageAcquisitionTime": imageAcquisitionTime = GetDateTimeData(getData, "AcquisitionTime"); break;
                case "ImageRelativeTime": imageRelativeTime = GetTimeSpanData(getData, "ImageRelativeTime"); break;
                case "ImageRelativeTime1": imageRelativeTime1 = GetTimeSpanData(getData, "ImageRelativeTime1"); break;
                case "ImageRelativeTime2": imageRelativeTime2 = GetTimeSpanData(getData, "ImageRelativeTime2"); break;
                case "ImageRelativeTime3": imageRelativeTime3 = GetTimeSpanData(getData, "ImageRelativeTime3"); break;
                case "ImageRelativeTime4": imageRelativeTime4 = GetTimeSpanData(getData, "ImageRelativeTime4"); break;
                case "ImageIndexScene": imageIndexScene = bounds.StartS; break;

                case "ImageDepthOfFocus":
                    imageDepthOfFocus = DepthOfFocusUtility.GetValue(imageAccessor.Container as ImageDocument);
                    break;

                case "ImageFocusPosition":
                    imageFocusPosition = GetDoubleData(getData, "FocusPosition");
                    break;
            }
        }
        void ModifyDataWithIntersection(ImageAccessor imageAccessor, GraphicElement element)
        {
            // Only multi-scene containers are narrowed; otherwise the values from the image read
            // stay as they are.
            if (imageAccessor != null && element != null && imageAccessor.Container != null && imageAccessor.Container.Bounds.IsMultiScene)
            {
                IList<int> scenes = GetImageDimensionIntersection(imageAccessor, element, ImageDimension.S);
                // Zero or several overlapping scenes leave the scene-dependent values undefined:
                // the scene index becomes -1, which ImageIndexScene reports as 0, and depth of
                // focus and focus position become NaN.
                if (scenes == null || scenes.Count != 1)
                {
                    imageIndexScene = -1;
                    imageDepthOfFocus = double.NaN;
                    imageFocusPosition = double.NaN;
                    return;
                }

                if (scenes.Count == 1)
                {
                    // A copy of the bounds restricted to the one scene gives an accessor whose
                    // document and focus data are read instead of the whole image's.
                    SubsetBounds bounds2 = imageAccessor.Bounds.Clone();
                    bounds2.StartS = scenes[0];
                    bounds2.SizeS = 1;
                    ImageAccessor accessor = imageAccessor.CreateAccessor(bounds2);

                    imageIndexScene = accessor.Bounds.StartS;
                    imageDepthOfFocus = DepthOfFocusUtility.GetValue(accessor.Container as ImageDocument);
                    imageFocusPosition = GetDoubleData(accessor, "FocusPosition");
                }
            }
        }

        #endregion

        #endregion
    }
}
