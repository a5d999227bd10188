/*
 * Collects the files of one or more folders as data items, with separate subsets for images and
 * tables. Synchronize scans the top-level files of a directory, builds an ImageDataItem or
 * TableDataItem for each known extension and passes it to AddItem, which files it in DataItems and
 * in the subset matching its DataItemType. The scanned paths and one element per child are written
 * to XML storage. LoadFromXmlCore rebuilds the children and fills DataItems and the subsets
 * itself, not through AddItem.
 */
using System.Collections.Generic;
using System.IO;
using CyriTix;

namespace Zenlelio.Micro.Data
{
    public class FolderDataItem : DataItem
    {
        #region Private Fields 

        /// <summary>
        /// Subsets of DataItems; Synchronize with reset clears them along with DataItems.
        /// </summary>
        private DataItemCollection imageItems = new DataItemCollection();
        private DataItemCollection tableItems = new DataItemCollection();
        /// <summary>
        /// With reset false, each Synchronize call appends its path, so several folders, or one
        /// folder twice, can be listed.
        /// </summary>
        private List<string> synchronizationPaths = new List<string>();

        #endregion

        #region Constructors 

        public FolderDataItem()
        {
            Key = "Unmanaged";
        }

        /// <summary>
        /// With sync true, folderName is not used and Key is not set here; the items come from
        /// folderPath instead.
        /// </summary>
        public FolderDataItem(string folderName, string folderPath = "", bool sync = false)
        {
            if (sync)
            {
                Synchronize(folderPath, true);
            }
            else
            {
                Key = folderName;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// An unknown key gives null.
        /// </summary>
        public DataItem GetItem(string key)
        {
            if (this.DataItems.Contains(key))
            {
                return this.DataItems[key];
            }
            return null;
        }

        /// <summary>
        /// Each collection is checked on its own, so an item already in DataItems can still join
        /// its typed subset; items of other DataItemTypes go only into DataItems.
        /// </summary>
        public void AddItem(DataItem item)
        {
            if (!DataItems.Contains(item))
            {
                this.DataItems.Add(item);
            }
            if (item.DataItemType == typeof(ImageDocument) && !imageItems.Contains(item))
            {
                this.imageItems.Add(item);
            }
            if (item.DataItemType == typeof(TableDocument) && !tableItems.Contains(item))
            {
                this.tableItems.Add(item);
            }
        }

        #endregion

        #region Public Properties 

        public DataItemCollection ImageDataItems
        {
            get { return this.imageItems; }
        }

        public DataItemCollection TableDataItems
        {
            get { return this.tableItems; }
        }

        public int ImageCount
        {
            get { return ImageDataItems.Count; }
        }

        public int TableCount
        {
            get { return TableDataItems.Count; }
        }

        public List<string> SynchronizationPaths
        {
            get { return this.synchronizationPaths;  }
        }

        #endregion

        #region Public Methods 

        public void Synchronize(string path,  bool reset = true)
        {
            // With reset true, the folder is emptied even if the path then turns out not to exist.
            if (reset)
            {
                this.imageItems.Clear();
                this.tableItems.Clear();
                this.DataItems.Clear();
                this.synchronizationPaths.Clear();
            }

            DirectoryInfo di = new DirectoryInfo(path);
            if (!di.Exists)
            {
                return;
            }

            // The path is recorded only once the directory is known to exist.
            this.synchronizationPaths.Add(path);
            var files = di.GetFiles();
            foreach (FileInfo file in files)
            {
                // Extensions are compared in lower case, so "Scan.JPG" gives an image item and
                // "data.CSV" a table item; files with any other extension are skipped.
                if (Path.GetExtension(file.Name).ToLower().Equals(".jpg") ||
                    Path.GetExtension(file.Name).ToLower().Equals(".jpeg") ||
                    Path.GetExtension(file.Name).ToLower().Equals(".gif") ||
                    Path.GetExtension(file.Name).ToLower().Equals(".png") ||
                    Path.GetExtension(file.Name).ToLower().Equals(".bmp") ||
                    Path.GetExtension(file.Name).ToLower().Equals(".czi") ||
                    Path.GetExtension(file.Name).ToLower().Equals(".zvi"))
                {
                    AddItem(new ImageDataItem(file.FullName));
                }
                else if (Path.GetExtension(file.Name).ToLower().Equals(".csv") ||
                    Path.GetExtension(file.Name).ToLower().Equals(".zvt") ||
                    Path.GetExtension(file.Name).ToLower().Equals(".czt"))
                {
                    AddItem(new TableDataItem(file.FullName));
                }
            }
        }
        #endregion

        #region persistence 
        
        /// <summary>
        /// A child element is recognized by its Type attribute: "Table" and "Image" rebuild the
        /// matching item from its storage, while a missing attribute (read as "None") or any other
        /// value is skipped.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            synchronizationPaths.Clear();
            
            var syncPaths = st.GetElement("SyncPaths");
            if (syncPaths!= null)
            {
                var paths = syncPaths.GetElements("SyncPath");
                foreach (var path in paths)
                {
                    var p = path.Value;
                    this.synchronizationPaths.Add(p);
                }
            }

            var children = st.GetElements("DataItem");
            if (children.Length > 0)
            {
                foreach (var item in children)
                {
                    var type = item.GetAttributeValue("Type", "None");
                    if (type.Equals("Table"))
                    {
                        var tableItem = new TableDataItem(item);
                        this.DataItems.Add(tableItem);
                        this.tableItems.Add(tableItem);
                    }
                    else if(type.Equals("Image"))
                    {
                        var imageItem = new ImageDataItem(item);
                        this.DataItems.Add(imageItem);
                        this.imageItems.Add(imageItem);
                    }
                }
            }

        }
        /// <summary>
        /// SyncPaths is written only when there are paths; the image and table items set the Type
        /// attribute that LoadFromXmlCore reads back.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            if (this.synchronizationPaths.Count > 0)
            {
                var syncPaths = st.AddElement("SyncPaths");
                if (syncPaths != null)
                {
                    foreach (var path in synchronizationPaths)
                    {
                        var syncPath = syncPaths.AddElement("SyncPath");
                        syncPath.SetValue(path);
                    }
                 }
            }

            if (this.DataItems.Count >0)
            {
                foreach (var item in this.DataItems)
                {
                    var storage = st.AddElement("DataItem");
                    item.SaveToXml(storage);
                }
            } 

        }
        #endregion
    }
}
