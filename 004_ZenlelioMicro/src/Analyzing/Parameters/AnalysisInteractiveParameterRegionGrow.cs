/*
 * Holds the settings for interactive region growing and applies them when the user clicks a point
 * on an image. SemiSegment grows a region from the click using the intensity and color tolerances.
 * It splits the result into regions, then merges it into, cuts it from, or replaces the stored
 * regions of the selected region class, according to the click mode. The three Click flags are
 * views of one mode field, so setting one to true clears the other two. Tolerances, Fill and the
 * mode are kept in XML, and elements this class does not know are set aside and written back on
 * save.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
	[AnalysisInteractiveParameterAttribute("RegionGrow", typeof(AnalysisInteractiveParameterRegionGrow))]
	public class AnalysisInteractiveParameterRegionGrow : AnalysisInteractiveParameterBase
	{
        #region Constructors
        /// <summary>
        /// Default constructor used by Clone; the key stays empty.
        /// </summary>
        public AnalysisInteractiveParameterRegionGrow() : this(string.Empty) { }

        public AnalysisInteractiveParameterRegionGrow(string key) : base(key, "RegionGrow") { }
        #endregion

	    #region Properties
        private double intensityTolerance;
        public double IntensityTolerance 
        { 
            get	{ return intensityTolerance; }
            set
            {
                // Only a real change counts as a modification and raises a notice; an equal value
                // returns early.
                if (intensityTolerance == value) return;
                intensityTolerance = value;
                Touch();
                OnPropertyChanged("IntensityTolerance");
            }
        }

        /// <summary>
        /// Upper bound for the tolerance, derived from ValidBits: 8 valid bits give (1 &lt;&lt; 8)
        /// - 1 = 255, and 12 give 4095.
        /// </summary>
        public double IntensityToleranceMaximum
        {
            get { return (1 << ValidBits) - 1; }
        }

        private double colorTolerance;
        public double ColorTolerance 
        { 
            get	{ return colorTolerance; }
            set
            {
                if (colorTolerance == value) return;
                colorTolerance = value;
                Touch();
                OnPropertyChanged("ColorTolerance");
            }
        }

        private bool fill;
        public bool Fill 
        { 
            get	{ return fill; }
            set
            {
                if (fill == value) return;
                fill = value;
                Touch();
                OnPropertyChanged("Fill");
            }
        }

        /// <summary>
        /// ClickInclude, ClickExclude and ClickNew all read the one mode field, so they behave as a
        /// radio group. Setting one to true switches the mode and counts a modification. Setting
        /// one to false changes nothing, yet all three notices are still raised so bound controls
        /// re-read the state.
        /// </summary>
        public bool ClickInclude
        {
            get { return mode == RegionGrowClickMode.Include; }
            set
            {
                if (value && (mode != RegionGrowClickMode.Include))
                {
                    mode = RegionGrowClickMode.Include;
                    Touch();
                }
                OnPropertyChanged("ClickInclude");
                OnPropertyChanged("ClickExclude");
                OnPropertyChanged("ClickNew");
            }
        }

        public bool ClickExclude
        {
            get { return mode == RegionGrowClickMode.Exclude; }
            set
            {
                if (value && (mode != RegionGrowClickMode.Exclude))
                {
                    mode = RegionGrowClickMode.Exclude;
                    Touch();
                }
                OnPropertyChanged("ClickInclude");
                OnPropertyChanged("ClickExclude");
                OnPropertyChanged("ClickNew");
            }
        }

        public bool ClickNew
        {
            get { return mode == RegionGrowClickMode.New; }
            set
            {
                if (value && (mode != RegionGrowClickMode.New))
                {
                    mode = RegionGrowClickMode.New;
                    Touch();
                }
                OnPropertyChanged("ClickInclude");
                OnPropertyChanged("ClickExclude");
                OnPropertyChanged("ClickNew");
            }
        }

        private RegionGrowClickMode mode;
        /// <summary>
        /// Sets the mode with no equality check and no Touch, and raises the three Click notices
        /// rather than one for Mode; LoadFromXmlCore goes through it, so a restored mode is not
        /// counted as a modification.
        /// </summary>
        public RegionGrowClickMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                OnPropertyChanged("ClickInclude");
                OnPropertyChanged("ClickExclude");
                OnPropertyChanged("ClickNew");
            }
        }

	    /// <summary>
	    /// Same bound as IntensityToleranceMaximum, taken from ValidBits.
	    /// </summary>
	    public double ColorToleranceMaximum
	    {
            get { return (1 << ValidBits) - 1; }
	    }
        #endregion

	    #region Methods (public)
        /// <summary>
        /// Grows one region from the image point (x, y) and merges it into the regions of the
        /// selected region class held by ap. It returns without change when there is no analyzer
        /// data, no analysis setting, no selected class, no region list under the class name, or
        /// when growing yields no region.
        /// </summary>
        public override void SemiSegment(Analyzer2dData analyzerData, Analyzer2dParameter ap, int x, int y)
        {
            if (analyzerData == null)
                return;

	        var ias = analyzerData.ImageAnalysisSetting;
            if (ias == null)
                return;

            var rc = ias.SelectedRegionClass;
            if (rc == null)
                return;

            var rcName = rc.Name;
            var rcId = rc.ID;

            var analyzer = new Analyzer2dFunctions(analyzerData);
            var imageToImage = analyzer.FunctionsImageToImage;
            var imageToRegions = analyzer.FunctionsImageToRegions;

            // Region lists are looked up by the class name, while the grown region is tagged with
            // the class ID.
            if (!ap.RegionsCollection.Contains(rcName)) 
                return;

            var rowData = ap.RegionsCollection[rcName];

            var x0 = analyzerData.Roi.Rectangle.X;
            var y0 = analyzerData.Roi.Rectangle.Y;
            var r = rowData.ItemAtXY(x, y);
            Region2d cut = null;
            if (r != null)
            {
                cut = r.Clone();
                if (!ap.Roi.IsEmpty)
                {
                    cut.Translate(-x0, -y0);
                }
            }

            // With a ROI set, the click is moved to coordinates relative to the ROI origin: a ROI
            // at (100, 50) and a click at (130, 70) grow from (30, 20).
            if (!ap.Roi.IsEmpty)
            {
                x -= x0;
                y -= y0;
            }

            var criterion = GrowCriterion.Range;
            // The output image is cleared to 0 first, so only pixels reached by growing are
            // non-zero when it is split into regions.
            var im = analyzerData.AddImage("imOut", PixelType.Gray16);
            imageToImage.Fill(im, 0);
            // Color input passes the three channel images 0, 1 and 2, and grayscale input uses
            // image 0 alone; both grow with the range criterion and 4-connectivity.
            if (ap.InputImageAccessor.PixelType.GetIsColor())
            {
                imageToImage.RegionGrowing(analyzerData.Images[0],
                                    analyzerData.Images[1],
                                    analyzerData.Images[2],
                                    im, x, y, IntensityTolerance, ColorTolerance,
                                    criterion, GrowConnectivity.Connectivity4, true);
            }
            else
            {
                imageToImage.RegionGrowing(analyzerData.Images[0], im,
                                    x, y, IntensityTolerance,
                                    ColorTolerance, criterion,
                                    GrowConnectivity.Connectivity4, true);
            }

            var regions = new Regions2d();
            // The Fill flag is handed to the split, and of the regions found only the first is
            // kept.
            imageToRegions.SplitBinary(im, regions, 0, true, Fill);
            if (regions.Count < 1)
                return;

            var region = regions[0];
            region.Class = rcId;

            // Moves the region back by the ROI origin so it lies in the same coordinates as the
            // regions already in rowData.
            if (!ap.Roi.IsEmpty)
            {
                region.Translate(x0, y0);
            }

            // Include: every stored region touching the new one is merged with it, the originals
            // are removed, and the first merge result replaces them with the class ID set again.
            // If nothing touches, the grown region is added alone.
            if (ClickInclude)
            {
                var result = new Regions2d(string.Empty, 0);
                rowData.ItemsAtRegion(region, 0.001, result);
                if (result.Count > 0)
                {
                    result.Add(region);
                    Regions2d mergeResult = Regions2dOperations.Merge(result);
                    for (int i = 0; i < result.Count; i++)
                        rowData.Remove(result[i]);
                    if (mergeResult.Count > 0)
                    {
                        region = mergeResult[0];
                        region.Class = rcId;
                    }
                }
                rowData.Add(region);
            }
            else if (ClickExclude)
            {
                // Exclude: every stored region touching the grown one is removed and replaced by
                // what remains after subtracting the grown region, each piece tagged with the
                // class ID. When nothing touches, the grown region is added as it is.
                var result = new Regions2d(string.Empty, 0);
                rowData.ItemsAtRegion(region, 0.001, result);
                if (result.Count > 0)
                {
                    for (int i = 0; i < result.Count; i++)
                        rowData.Remove(result[i]);

                    Regions2d diffResult = Regions2dOperations.Difference(result, region);
                    for (int i = 0; i < diffResult.Count; i++)
                    {
                        Region2d r2 = diffResult[i];
                        r2.Class = rcId;
                        rowData.Add(r2);
                    }
                }
                else
                    rowData.Add(region);

            }
            else
            {
                // ClickNew
                var result = new Regions2d(string.Empty, 0);
                // New: stored regions touching the grown region are removed, and the grown region
                // alone takes their place.
                rowData.ItemsAtRegion(region, 0.001, result);
                for (int i = 0; i < result.Count; i++)
                    rowData.Remove(result[i]);

                rowData.Add(region);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Copies the settings straight into the fields, so no change notices are raised and the
        /// modification count stays as it is.
        /// </summary>
        public void Copy(AnalysisInteractiveParameterRegionGrow src)
        {
            base.Copy(src);
            intensityTolerance = src.IntensityTolerance;
            colorTolerance = src.ColorTolerance;
            fill = src.Fill;
            mode = src.Mode;
            foreach (var el in src.storage.GetElements())
                storage.SetElement(el);
        }

        /// <summary>
        /// Builds a default instance and fills it through Copy.
        /// </summary>
        public override object Clone()
        {
            var res = new AnalysisInteractiveParameterRegionGrow();
            res.Copy(this);
            return res;
        }
        #endregion

        #region protected methods
        /// <summary>
        /// Holds the XML elements that LoadFromXmlCore does not recognise, so that SaveToXmlCore
        /// can write them back.
        /// </summary>
        IXStorage storage = new XStorage("tmp");
        /// <summary>
        /// Resets both tolerances, Fill and the mode before reading, so a missing element gives 0,
        /// false or Include.
        /// Name, Source, MustExecute and IsInteractive are read by the base class and skipped here,
        /// so they do not land in storage.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            intensityTolerance = 0;
            colorTolerance = 0;
            fill = false;
            Mode = RegionGrowClickMode.Include;
            foreach (var el in st.GetElements())
            {
                switch (el.Name)
                {
                    case "Name":
                        break;
                    case "Source":
                        break;
                    case "MustExecute":
                        break;
                    case "IsInteractive":
                        break;
                    case "IntensityTolerance":
                        intensityTolerance = st.GetElementValue("IntensityTolerance", 0d);
                        break;
                    case "ColorTolerance":
                        colorTolerance = st.GetElementValue("ColorTolerance", 0d);
                        break;
                    case "Fill":
                        fill = st.GetElementValue("Fill", false);
                        break;
                    case "Mode":
                        Mode = st.GetConvertedElementValue("Mode", RegionGrowClickMode.Include);
                        break;
                    default:
                        storage.SetElement(el);
                        break;
                }
            }

        }

        /// <summary>
        /// Mode is written only when it differs from Include, which is also the default
        /// LoadFromXmlCore uses when reading it. The kept unknown elements are written last.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetElementValue("IntensityTolerance", intensityTolerance);
            st.SetElementValue("ColorTolerance", colorTolerance);
            st.SetElementValue("Fill", Fill);

            if (Mode != RegionGrowClickMode.Include)
                st.SetConvertedElementValue("Mode", Mode);

            foreach (var el in storage.GetElements())
                st.SetElement(el);
        }
        #endregion
	}
}
