/*
 * Keeps the state behind an interactive measurement: input and display images with their
 * accessors, a region class tree, a script name, feature range strings and cursor cut-out
 * settings. SetDisplayImage stores the input image and derives one 2D accessor from it, merging
 * multi-channel images first. Initialize and Execute run a .py script through the shared
 * PythonScripter, while ExecuteParallel runs it as a tiled AnalyzerScript and copies the regions
 * into the inherited RegionsCollection. The GenerateRegionList helpers gather regions of one class
 * from region instance trees, and PositionChanged reports cursor moves.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Zenlelio.Micro.Data;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Script;
using Zenlelio.Micro.Analyzing.Interfaces;

namespace Zenlelio.Micro.Analyzing.Extra
{
	public class MeasureFeedback : Analyzer2dData, INotifyPropertyChanged
    {
        /// <summary>
        /// New instances start with the display expression "0", 100 x 100 cursor cut-outs and
        /// feedback notifications enabled.
        /// </summary>
        public MeasureFeedback()
        {
            this.displayExpression = "0";
            this.CursorImageSize = 100;
            this.EnableFeedbackNotifications = true;
        }
		
		/// <summary>
		/// Benachrichtige beim ermitteln neuer Resultate.
		/// </summary>
		public event EventHandler<PositionChangedEventArgs> PositionChanged;

        /// Set to true if Notifications should be performed at all
        public Boolean EnableFeedbackNotifications
        {
            get;
            set;
        }

        private ImageDocument inputImage;
        private ImageAccessor displayImageAccessor;
        /// <summary>
        /// inputImageAccessor is the first accessor of inputImageAccessorCollection;
        /// SetDisplayImage sets both, and they are cleared together when the input image name
        /// changes.
        /// </summary>
        private ImageAccessor inputImageAccessor;
        private ImageAccessorCollection inputImageAccessorCollection;
        private ImageDimension dimensionOrder;

        private ImageDocument displayImage;

        private Zenlelio.Micro.Analyzing.Regions.Region2dInstance regionInstanceRoot = new Region2dInstance(0, 0, null);
        /// <summary>
        /// Root of the region class tree: class "All" with ID 0 and the default color. Reset
        /// empties its Parts but keeps the root itself.
        /// </summary>
        private Zenlelio.Micro.Analyzing.Regions.RegionClass regionClassTree = new Zenlelio.Micro.Analyzing.Regions.RegionClass("All", 0, default(Color));
        private String displayExpression = String.Empty;

        private ObservableCollection<String> densImageNames = new ObservableCollection<string>();
        private Zenlelio.Micro.Analyzing.Script.PythonScript pythonScript = new PythonScript();

        private string scriptName = String.Empty;
        private int lastExecuteModCount = -1;

        private String inputImageName = "Input";
        private String displayImageName = "DisplayImage";
        private Region2dInstanceCollection regionInstancesShow = new Region2dInstanceCollection();

        private IAnalyzer analyzer = null;

        private string minFeatureRangeValue = String.Empty;
        private string maxFeatureRangeValue = String.Empty;

        #region Properties

        public ImageDimension DimensionOrder
        {
            get { return (this.dimensionOrder); }
            set
            {
                this.dimensionOrder = value;
                this.OnPropertyChanged("DimensionOrder");
            }
        }

        // input-image
        public ImageDocument InputImage
        {
            get { return (this.inputImage); }
        }

        public String InputImageName
        {
            get { return (this.inputImageName); }
            set
            {
                // Setting the same name is a no-op, so the cached image and accessors survive and
                // no notification is raised.
                if (this.inputImageName == value)
                {
                    return;
                }

                this.inputImageName = value;

                // A new name drops the cached document and accessors so that nothing from the
                // previous image is used; SetDisplayImage fills them again.
                this.inputImage = null;
                this.inputImageAccessorCollection = null;
                this.inputImageAccessor = null;
                this.OnPropertyChanged("InputImageName");
            }
        }

        public ImageAccessor InputImageAccessor
        {
            get { return (this.inputImageAccessor); }
            set
            {
                this.inputImageAccessor = value;
            }
        }

        // display image name bzw. document,
        // accessor
        public ImageDocument DisplayImage
        {
            get { return (this.displayImage); }
            set
            {
                if (this.displayImage == value)
                {
                    return;
                }

                this.displayImage = value;
                this.displayImageName = this.displayImage != null ? this.displayImage.Name : String.Empty;
                this.OnPropertyChanged("DisplayImage");
            }
        }

        public String DisplayImageName
        {
            get { return (this.displayImageName); }
            set
            {
                if (this.displayImageName == value)
                {
                    return;
                }

                this.displayImageName = value;

                // Changing the name drops the document and its accessor. This is the reverse of
                // the DisplayImage setter, which derives the name from the document.
                this.displayImage = null;
                this.displayImageAccessor = null;
                this.OnPropertyChanged("DisplayImageName");
            }
        }

        // display image name bzw. document,
        // accessor
        public ImageAccessor DisplayImageAccessor
        {
            get { return (this.displayImageAccessor); }
            set { this.displayImageAccessor = value; }
        }

        public IEnumerator<RegionClass> Elements
        {
            // The "as" cast yields null unless the tree object itself implements
            // IEnumerator<RegionClass>.
            get { return (this.regionClassTree as IEnumerator<RegionClass>); }
        }

        // old regionClassTree
        public RegionClass RegionClassTree
        {
            get { return (this.regionClassTree); }
            set
            {
                this.regionClassTree = value;
                this.OnPropertyChanged("RegionClassTree");
            }
        }

        // python-script - der Dateiname des Scripts wird als ScriptName uebernommen
        public PythonScript PythonScript
        {
            get { return (this.pythonScript); }
            set
            {
                this.pythonScript = value;

                if (this.pythonScript != null)
                {
                    // Only the file name without its folder is kept, because Initialize and
                    // Execute rebuild the path under the scripts folder's PythonScript subfolder.
                    string name = Path.GetFileName(this.pythonScript.FileName);
                    // Writes the field directly, so unlike the ScriptName setter this neither
                    // increments ExecuteModCount nor raises PythonScriptName. A null script leaves
                    // the old name in place.
                    this.scriptName = name;
                }

                this.OnPropertyChanged("PythonScript");
            }
        }

        public string ScriptName
        {
            get { return (scriptName); }
            set
            {
                // Incrementing the count makes the next Initialize reopen the script file instead
                // of reusing the loaded one.
                this.ExecuteModCount++;
                scriptName = value;
                this.OnPropertyChanged("PythonScriptName");
            }
        }

        public bool NeedCursorImage { get; set; }

        public int CursorImageSize { get; set; }

        public String DisplayExpression
        {
            get { return (this.displayExpression); }
            set
            {
                this.displayExpression = value;
                this.OnPropertyChanged("DisplayExpression");
            }
        }

        public String MinFeatureRangeValue
        {
            get { return (this.minFeatureRangeValue); }
            internal set
            {
                this.minFeatureRangeValue = value;
                this.OnPropertyChanged("MinFeatureRangeValue");
            }
        }

        public String MaxFeatureRangeValue
        {
            get { return (this.maxFeatureRangeValue); }
            internal set
            {
                this.maxFeatureRangeValue = value;
                this.OnPropertyChanged("MaxFeatureRangeValue");
            }
        }

        public Region2dInstanceCollection RegionInstancesShow
        {
            get { return (this.regionInstancesShow); }
        }

        #endregion

        /// <summary>
        /// Stores the given document as InputImage and derives inputImageAccessor, a single 2D
        /// plane of it.
        /// </summary>
        public void SetDisplayImage(ImageDocument inputImage)
        {
            this.inputImage = inputImage;

            // A null image clears the name and both accessor fields, then returns without raising
            // InputImageName.
            if (this.inputImage == null)
            {
                this.inputImageName = String.Empty;
                this.inputImageAccessorCollection = null;
                this.inputImageAccessor = null;
                return;
            }

            this.inputImageName = inputImage.Name;

            // hole c = 0
            ImageAccessorCollection accessorCollection = this.inputImage.CreateAccessor().Split3d(ImageDimension.X | ImageDimension.Y | ImageDimension.C);

            ImageAccessorCollection setCollection = accessorCollection;
            // An empty split returns early, leaving both accessor fields as they were and raising
            // no notification.
            if (accessorCollection.Count < 1)
            {
                return;
            }

            // With two or more channels, the channels are merged through the image's display
            // setting into one bitmap, which becomes a new document. Its Split2d result replaces
            // the collection, so a three-channel image ends up as one merged 2D plane.
            if (accessorCollection[0].Bounds.SizeC > 1)
            {
                DisplaySetting displaySetting = this.inputImage.Metadata.DisplaySetting;
                // MergeChannels is set on the DisplaySetting taken from the image metadata before
                // GetBitmapSource renders accessor 0.
                displaySetting.MergeChannels = true;

                BitmapSource bitmapSource = displaySetting.GetBitmapSource(accessorCollection[0], null, 1.0);

                ImageDocument mergedImage = new ImageDocument();
                mergedImage.InitializeFromBitmapSource(bitmapSource);

                // hole c = 0
                setCollection = mergedImage.CreateAccessor().Split2d();
            }

            this.inputImageAccessorCollection = setCollection;

            if (setCollection.Count > 0)
            {
                this.inputImageAccessor = setCollection[0];
            }
            else
                this.inputImageAccessor = null;

            this.OnPropertyChanged("InputImageName");
        }

        public override void Reset()
        {
            base.Reset();
            this.RegionClassTree.Parts.Clear();
        }

        /// <summary>
        /// Initialize python script
        /// </summary>
        public void Initialize()
        {
            // Reloads the .py file only when ExecuteModCount differs from the count of the last
            // load, so repeated calls reuse the loaded script. The extension check is
            // case-sensitive, and .Analyzer or other names do nothing.
            string extension = Path.GetExtension(this.ScriptName);
            if (extension == ".py")
            { 
                PythonScripter scripter = FeatureManager.Instance.Scripter as PythonScripter;
                if (scripter == null)
                {
                    return;
                }

                if (this.lastExecuteModCount != this.ExecuteModCount)
                {
                    this.lastExecuteModCount = this.ExecuteModCount;

                    // python path
                    var folderPath = Micro.ApplicationEnvironment.Instance.GetFolderPath(Micro.SpecialFolder.PythonScripting);
                    var scriptPath = Path.Combine(folderPath, "PythonScript", this.ScriptName);
                    PythonScript pythonScript = new PythonScript();
                    pythonScript.Open(scriptPath);
                    scripter.PythonScript = pythonScript;
                }

                try
                {
                    // TextHidden is executed before Initialize() is called; any exception from
                    // either is caught, so a failing script does not reach the caller.
                    scripter.Execute(scripter.TextHidden);
                    scripter.Execute("Initialize()");
                }
                catch (Exception)
                {
                }
            }
            else if (extension == ".Analyzer")
            {
            }
        }
        
        /// <summary>
        /// Always reopens the script file, then stores ap as the Python global "ap" so the call
        /// text "Execute(ap)" can reach it. For .Analyzer names it hands ap to the analyzer field,
        /// returning when that field is null.
        /// </summary>
        public void Execute(Analyzer2dParameter ap)
        {
            string extension = Path.GetExtension(this.ScriptName);
            if (extension == ".py")
            {
                PythonScripter scripter = FeatureManager.Instance.Scripter as PythonScripter;
                if (scripter == null)
                {
                    return;
                }

                // Recording the count here means a following Initialize does not reload the file
                // again.
                this.lastExecuteModCount = this.ExecuteModCount;

                // python path
                var folderPath = Micro.ApplicationEnvironment.Instance.GetFolderPath(Micro.SpecialFolder.PythonScripting);
                var scriptPath = Path.Combine(folderPath, "PythonScript", this.ScriptName);
                PythonScript pythonScript = new PythonScript();
                pythonScript.Open(scriptPath);
                scripter.PythonScript = pythonScript;

                Microsoft.Scripting.Hosting.ScriptScope scriptScope = scripter.PythonEngine.Runtime.Globals;
                scriptScope.SetVariable("ap", ap);

                try
                {
                    String funcName = "Execute";
                    scripter.Execute(funcName + "(ap)");
                }
                catch (Exception)
                {
                }
            }
            else if (extension == ".Analyzer")
            {
                if (this.analyzer == null)
                {
                    return;
                }

                analyzer.Execute(ap);
            }
        }

        /// <summary>
        /// Returns without touching the table when ap has no regions; otherwise it empties all
        /// columns and rows.
        /// </summary>
        public void MeasureTable(Analyzer2dParameter ap, TableDocument dataTable)
        {
            if (ap.RegionsCollection == null ||
                ap.RegionsCollection.Count < 1)
            {
                return;
            }

            Boolean eventsEnabled = true;
            // eventsEnabled is passed by ref both times, so whatever the first call stores there
            // is what the second call restores after clearing.
            dataTable.EnableEvents(false, ref eventsEnabled);

            Regions2d regions = ap.RegionsCollection[0];
            dataTable.Columns.Clear();
            dataTable.Rows.Clear();

            dataTable.EnableEvents(eventsEnabled, ref eventsEnabled);
        }

        /// <summary>
        /// A .py name is run as a tiled AnalyzerScript rather than through the shared scripter. The
        /// regions it finds replace ap.RegionsCollection, and a thrown exception leaves ap's
        /// regions unchanged.
        /// </summary>
        public void ExecuteParallel(Analyzer2dParameter ap)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();

            string extension = Path.GetExtension(this.ScriptName);
            if (extension == ".py")
            {
                var folder = Zenlelio.Micro.ApplicationEnvironment.Instance.GetFolderPath(Micro.SpecialFolder.PythonScripting);
                String filename = Path.Combine(folder, "PythonScript", ScriptName);

                // erzeuge daraus eine Image-Processing-Function
                AnalyzerScript analyzerObj = new AnalyzerScript();
                analyzerObj.Input = ap.InputImage;
                analyzerObj.Output = null;

                analyzerObj.DisplayImage = null;

                // The tiling settings are fixed here: tile size 256 * 1024 = 262144, at most 4
                // threads, particle size 50 and border size 0.
                analyzerObj.UseTiling = true;
                analyzerObj.TileSize = 256 * 1024;
                analyzerObj.MaxThreadCount = 4;

                analyzerObj.FileName = filename;
                analyzerObj.FunctionName = "Execute";
                analyzerObj.ParticleSize = 50;
                analyzerObj.BorderSize = 0;

                try
                {
                    analyzerObj.Execute();
                    ap.RegionsCollection = analyzerObj.RegionsCollection;
                }
                catch (Exception)
                {
                    return;
                }
            }
            else if (extension == ".Analyzer")
            {
                // For .Analyzer names only the null check runs and no analysis happens in this
                // method. The copy below therefore works on whatever regions ap already holds, as
                // it does for any other extension.
                if (this.analyzer == null)
                {
                    return;
                }
            }

            // kopiere Collection moeglicherweise
            if (ap.RegionsCollection != null && ap.RegionsCollection.Count > 0)
            {
                Regions2d regs0 = ap.RegionsCollection[0];
                var count = regs0.Count;

                System.Console.WriteLine(string.Format("Count={0}: {1}ms", count, (Int32)stopWatch.Elapsed.TotalMilliseconds));

                // The base collection is cleared and refilled with every Regions2d from ap, in
                // order.
                Regions2d[] sourceRegions = ap.RegionsCollection.Cast<Regions2d>().ToArray();
                base.RegionsCollection.Clear();

                foreach (Regions2d regions in sourceRegions)
                {
                    base.RegionsCollection.Add(regions);
                }

                // ap is pointed at this instance's RegionsCollection, so the caller reads the
                // copied regions through it.
                ap.RegionsCollection = this.RegionsCollection;

            }
        }

        public void ShowRegionInstances(Region2dInstanceCollection regionInstanceCollection)
        {
            // Int32.MinValue makes GenerateRegionList match every instance, so all regions of all
            // trees in the collection are gathered.
            Regions2d regions = GenerateRegionList(regionInstanceCollection, Int32.MinValue);

            Regions2dCollection regionsCollection = new Regions2dCollection();
            regionsCollection.Add(regions);
        }

        public void ShowRegionInstances(Region2dInstanceCollection regionInstanceCollection, Region2dInstance regionInstance)
        {
            // Without child instances there is no class to filter by, so nothing happens.
            if (regionInstance.Parts.Count < 1)
                return;

            Region2dInstance region2dInstance = regionInstance.Parts[0];

            // The class filter comes from the first child only. For example, if Parts[0] has class
            // ID 3, only regions at or below class-3 instances are collected, even when other
            // children have other classes.
            int id = region2dInstance.RegionClass.ID;

            Regions2d regions = GenerateRegionList(regionInstanceCollection, id);

            Regions2dCollection regionsCollection = new Regions2dCollection();
            regionsCollection.Add(regions);
        }

        public void ShowRegionInstances(Region2dInstance regionInstance)
        {
            if (regionInstance.Parts.Count < 1)
                return;

            Region2dInstance region2dInstance = regionInstance.Parts[0];

            int id = region2dInstance.RegionClass.ID;

            Regions2d regions = GenerateRegionList(regionInstance, id);

            Regions2dCollection regionsCollection = new Regions2dCollection();
            regionsCollection.Add(regions);
        }

        private static Regions2d GenerateRegionList(Region2dInstance regionInstance, int classID)
        {
            // Both overloads start with an empty Regions2d and with addNode false, so matching
            // begins fresh at each top-level instance.
            Regions2d regions = new Regions2d(String.Empty, 0);

            GenerateRegionList(regions, regionInstance, classID, false);

            return (regions);
        }

        private static Regions2d GenerateRegionList(Region2dInstanceCollection regionInstanceCollection, int classID)
        {
            Regions2d regions = new Regions2d(String.Empty, 0);

            foreach (Region2dInstance regionInstance in regionInstanceCollection)
            {
                GenerateRegionList(regions, regionInstance, classID, false);
            }

            return (regions);
        }

        /// <summary>
        /// Walks the tree depth-first in pre-order. A node's region is appended when the node
        /// matches classID or an ancestor matched, and that flag passes down to all descendants.
        /// Example with classID 2: a root of class 1 with R1, a child of class 2 with R2 and a
        /// grandchild of class 3 with R3 yield R2 and then R3, while R1 is skipped.
        /// </summary>
        private static void GenerateRegionList(Regions2d regs, Region2dInstance ri, int classID, Boolean addNode)
        {
            // Parsed as (class not null and ID equal) or classID is MinValue, so a node without a
            // class can still match through MinValue.
            if (ri.RegionClass != null && ri.RegionClass.ID == classID || classID == int.MinValue)
            {
                addNode = true;
            }

            // Nodes without a region add nothing but are still traversed, so their descendants can
            // still match.
            if (ri.Region != null)
            {
                if (addNode)
                {
                    regs.Append(ri.Region);
                }
            }

            for (Int32 i = 0; i < ri.Parts.Count; ++i)
            {
                Region2dInstance regionInstance = ri.Parts[i];

                GenerateRegionList(regs, regionInstance, classID, addNode);
            }
        }

        void Measurer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AddImage")
            {
            }
        }

        public void RaisePropertyChanged()
        {
            this.OnPropertyChanged("Changed");
        }

        public void RaisePositionChanged(Int32 xpos, Int32 ypos)
        {
            // Benachrichtige die registrierten Clients
            this.OnPositionChanged(xpos, ypos);
        }

        #region Private Methods

        private void OnPositionChanged(Int32 xpos, Int32 ypos)
        {
            // The event is copied to a local first, so the null check and the invocation use the
            // same delegate even if a handler is removed in between.
            EventHandler<PositionChangedEventArgs> positionChanged = this.PositionChanged;
            if (positionChanged != null)
            {
                ImageAccessor cursorImage = null;
                // Without NeedCursorImage or an input image, cursorImage stays null and the event
                // is still raised with just the coordinates.
                if(NeedCursorImage && this.InputImage != null)
                {
                    // The cut-out is taken from the first 2D plane of InputImage itself, not from
                    // inputImageAccessor.
                    var result = InputImage.CreateAccessor().Split2d();

                    if (result != null)
                    {
                        var image = result[0];

                        var size = CursorImageSize;
                        // get display image
                        SubsetBounds cursorSubsetBounds = new SubsetBounds();
                        cursorSubsetBounds.SizeX = size;
                        cursorSubsetBounds.SizeY = size;

                        cursorImage = ImageAccessor.CreateStandaloneInstance(cursorSubsetBounds, PixelType.Gray8);
                        ImageAccessor bg = ImageAccessor.CreateStandaloneInstance(cursorSubsetBounds, PixelType.Gray8);
                        // The cut-out is first filled with 0 in all color components, so any part
                        // the copy below leaves unwritten stays 0.
                        Fill fill = new Fill();
                        fill.Input = bg;
                        fill.Output = cursorImage;
                        fill.Red = 0;
                        fill.Green = 0;
                        fill.Blue = 0;
                        fill.UseTiling = false;
                        fill.Execute();

                        CopyImageFlat function = new CopyImageFlat();
                        function.Input = image;
                        function.Output = cursorImage;
                        // The copy starts at the cursor rather than being centered on it. With
                        // size 100 and position (250, 40), it reads from x 250 and y 40 with width
                        // and height 100.
                        function.StartX = xpos;
                        function.StartY = ypos;
                        function.Width = size;
                        function.Height = size;
                        function.UseTiling = false;
                        function.Execute();
                    }

                }
                positionChanged(this, new PositionChangedEventArgs(xpos, ypos, cursorImage));
            }
        }

        #endregion
    }
}
