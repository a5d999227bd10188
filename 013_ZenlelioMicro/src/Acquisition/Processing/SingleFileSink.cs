/*
 * Debugging sink that writes each full-resolution data item as its own image file. The file name
 * comes from the item's storage suffix and the chosen file type. The folder is made of one nested
 * subfolder per configured dimension under the destination folder, created on demand. The
 * sub-block is saved as a single-channel, single-scene document at the origin, with the codec
 * picked from the file extension. The sink reports overload once pending tasks pass a threshold
 * fixed at construction from the scheduler's concurrency limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media.Media3D;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.Codecs;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Processing filter to save acquisition data into a number of files in a folder structure. Intended for debugging only.
    /// </summary>
    [PlugIn(typeof(IProcessingFilter))]
    public class SingleFileSink : SinkProcessingFilterBase
    {
        private SingleFileSinkParameters parameters; // if not-null, the parameters to use
        private int maxNumberOfPendingTaskBeforeReportingOverload;

        /// <summary>
        /// Constructor <see cref="SingleFileSink"/>
        /// </summary>
        /// <param name="name">name of the filter</param>
        public SingleFileSink(string name) : base(name, 
                new TaskQueueHelperLimitConcurrencyLevel<IProcessingItem>())
        {
            parameters = new SingleFileSinkParameters();
            // The threshold stays between 5 and 30: a limit of 4 gives 5, 12 gives 9, and 40 gives
            // 30.
            int maxTaskCount = TaskQueueHelper.GetMaxNumberOfConcurrentTasksAllowedByTaskScheduler();
            if (maxTaskCount < 8)
                maxNumberOfPendingTaskBeforeReportingOverload = 5;
            else if (maxTaskCount > 30)
                maxNumberOfPendingTaskBeforeReportingOverload = 30;
            else
                maxNumberOfPendingTaskBeforeReportingOverload = maxTaskCount - 3;
        }

        /// <summary>
        /// Gets or sets the parameters to use.
        /// </summary>
        public SingleFileSinkParameters Parameters { get { return parameters; } set { parameters = value; } }

        /// <summary>
        /// Override to process a data item.
        /// </summary>
        /// <param name="dataItem">data item to sink</param>
        protected override void SinkDataItem(IProcessingItem dataItem)
        {
            // Only items with PyramidType 0 are written; pyramid tiles are ignored.
            if (dataItem.DataBlock.PyramidType == 0)
            {
                string fileName = GenerateFileName(dataItem);
                PathInformation pathInfo = GeneratePathInfo(dataItem);
                WriteFile(dataItem, pathInfo, fileName);
            }
        }

        private PathInformation GeneratePathInfo(IProcessingItem dataItem)
        {
            PathInformation returnValue = new PathInformation(Parameters.DestinationFolder);

            // Each listed dimension adds one nested folder, in list order.
            IEnumerable<ImageDimension> innermostFoldersDims = Parameters.SeparateFoldersForDimensions;
            if (innermostFoldersDims != null)
            {
                StringBuilder builder = new StringBuilder();
                foreach (var item in innermostFoldersDims)
	            {
                    // A dimension present in the bounds names its folder by its character and
                    // start, e.g. Z=3. An absent dimension uses the character alone, so items
                    // without it still share one folder.
                    if (dataItem.Bounds.Contains(item))
                    {
                        int value = dataItem.Bounds.GetStart(item);
                        builder.AppendFormat("{0}={1}", item.ToChar(), value);
                    }
                    else
                    {
                        builder.AppendFormat("{0}", item.ToChar());
                    }
                    returnValue.AddDimensionFolder(builder.ToString());
                    // Cleared so that the next folder name starts empty.
                    builder.Clear();
                }
            }
            return returnValue;
        }

        private string GenerateFileName(IProcessingItem dataItem)
        {
            string fileExtension = GetFileExtension();
            // The file name is the storage suffix of the item's bounds followed by the extension
            // of the configured type.
            return string.Format("{0}.{1}", dataItem.Bounds.GetStorageSuffix(true, null), fileExtension);
        }

        private string GetFileExtension()
        {
            switch (Parameters.Type)
            {
                case SingleFileSinkParameters.FileType.BMP:
                    return "bmp";
                case SingleFileSinkParameters.FileType.JPG:
                    return "jpg";
                case SingleFileSinkParameters.FileType.JPGXR:
                    return "wdp";
                case SingleFileSinkParameters.FileType.PNG:
                    return "png";
                case SingleFileSinkParameters.FileType.TIFF:
                    return "tif";
                default:
                    // A file type outside the five handled here throws, so the item is not
                    // written.
                    throw new ArgumentException("Unknown filetype encountered.");
            }
        }

        private void WriteFile(IProcessingItem dataItem, PathInformation pathInformation, string fileName)
        {
            // Folders are created before the file path is built, because saving needs them to
            // exist.
            EnsurePathExists(pathInformation);
            string fullPath = Path.Combine(pathInformation.GetFullPath(), fileName);
            WriteFileImageDocument(dataItem.DataBlock, fullPath);
        }

        private void EnsurePathExists(PathInformation pathInformation)
        {
            pathInformation.EnumDimensionPaths(path =>
            {
                // Each nested level is checked and created in turn; the callback always returns
                // true, so every level is visited.
                if(!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return true;
            });
        }

        private void WriteFileImageDocument(ImageSubBlock subBlock, string fileName)
        {
            ImageDocument doc = new ImageDocument();
            // The bounds are reset so the saved document holds exactly one channel and one scene,
            // starting at X and Y zero, with the B dimension marked invalid.
            var newSubBlock = subBlock.ShallowClone();
            newSubBlock.Bounds.ValidB = false;
            newSubBlock.Bounds.ValidC = true;
            newSubBlock.Bounds.StartC = 0;
            newSubBlock.Bounds.SizeC = 1;
            newSubBlock.Bounds.ValidM = true;
            newSubBlock.Bounds.SizeM = 1;
            newSubBlock.Bounds.StartM = 0;
            newSubBlock.Bounds.StartX = 0;
            newSubBlock.Bounds.StartY = 0;
            doc.SubBlocks.Add(newSubBlock);
            // Recalculates the document bounds from its single sub-block.
            doc.RecalculateBounds();

            // These options turn off progress reports, XML metadata, in-place saving, file name
            // tracking and display mappings, so only the raw pixels are written.
            ImageSavingOptions options = new ImageSavingOptions();
            options.ReportProgress = false;
            options.AddXmlMetadata = false;
            options.UpdateMetadataOnly = false;
            options.TrySaveInplace = false;
            options.RememberFileName = false;
            options.ApplyDisplayMappings = false;

            // The codec type is looked up from the extension of fileName, and a fresh codec is
            // created for each file.
            FileTypeInfo info = FileTypeInfoPool.GetInfo(fileName);
            options.Codec = Activator.CreateInstance(info.CodecType) as ImageCodec;
            doc.Save(fileName, options);
        }

        /// <summary>
        /// Gets a value indicating whether the sink is overloaded.
        /// </summary>
        public override bool IsOverLoaded
        {
            get
            {
                var numTasks = DetermineNumberOfPendingTasks();
                // Overload means pending tasks exceed the threshold rather than equal it; e.g. a
                // threshold of 9 reports overload from 10 pending tasks.
                if (numTasks > maxNumberOfPendingTaskBeforeReportingOverload)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Save state to <see cref="IXStorage"/> object.
        /// </summary>
        /// <param name="st"><see cref="IXStorage"/> object</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            Parameters.SaveToXml(st);
        }

        /// <summary>
        /// Read state from <see cref="IXStorage"/> object.
        /// </summary>
        /// <param name="st"><see cref="IXStorage"/> object</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Loads into a new object and swaps it in only after loading succeeds, so a failed
            // load leaves the old parameters in place.
            var lps = new SingleFileSinkParameters();
            lps.LoadFromXml(st);
            Parameters = lps;
        }

        private class PathInformation
        {
            private string basePath;
            /// <summary>
            /// Stays null until the first folder is added; null means files go straight into the
            /// base path.
            /// </summary>
            private List<string> dimensionFolders;

            public PathInformation(string basePath)
            {
                this.basePath = basePath;
            }

            public void AddDimensionFolder(string dimFolder)
            {
                if (dimensionFolders == null)
                {
                    dimensionFolders = new List<string>();
                }
                dimensionFolders.Add(dimFolder);
            }

            /// <summary>
            /// Passes each cumulative path, from the first subfolder down to the deepest, to del
            /// and stops at the first false. With no folders it returns true without calling del.
            /// </summary>
            public bool EnumDimensionPaths(Func<string, bool> del)
            {
                if (dimensionFolders == null)
                    return true;
                string currentPath = basePath;
                foreach (var item in dimensionFolders)
                {
                    currentPath = Path.Combine(currentPath, item);
                    if(!del(currentPath))
                        return false;
                }
                return true;
            }

            public string GetFullPath()
            {
                // Builds the same path as the last one EnumDimensionPaths passes, or the base path
                // alone when no folders were added.
                string currentPath = basePath;
                if (dimensionFolders != null)
                {
                    foreach (var item in dimensionFolders)
                    {
                        currentPath = Path.Combine(currentPath, item);
                    }
                }
                return currentPath;
            }
        }
    }
}
