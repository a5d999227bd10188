/*
 * Document holding two root folders of data items: an unmanaged one for loose items and a managed
 * one for named subfolders. The Add and Get methods work directly on the roots' child collections
 * and return null when a key is absent. Saving and opening go through XML. The Unmanaged root is
 * written and read before the Managed one, each under an element of that name.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Document;
using System.IO;

namespace Zenlelio.Micro.Data
{
    public class DataPool : DocumentBase, IXPersistable
    {
        public DataPool()
            : base("DataPool")
        {
        }

        // Source: http://www.codeproject.com/KB/architecture/DocViewMvpApp_part1.aspx
        // Zuordnung  M:V => 1:n d.h. ein Model, mehrere Anzeigesichten
        // Zuordnung  V:P => 1:1

        // The Unmanaged folder is the RootFolder. 
        FolderDataItem unmanagedRootFolder = new FolderDataItem("Unmanaged", "", false);
        FolderDataItem managedRootFolder = new FolderDataItem("Managed", "", false);

        public FolderDataItem UnmanagedRootFolder
        {
            get { return unmanagedRootFolder; }
        }

        public FolderDataItem ManagedRootFolder
        {
            get { return managedRootFolder; }
        }


        /// <summary>
        /// These counts come from the unmanaged root only.
        /// </summary>
        public int ImageCount
        {
            get
            {
                return unmanagedRootFolder.ImageCount;
            }
        }

        public int TableCount
        {
            get
            {
                return unmanagedRootFolder.TableCount;
            }
        }

        public FolderDataItem AddFolder(String name)
        {
            var folder = new FolderDataItem(name, "", false);
            managedRootFolder.AddItem(folder);

            return folder;
        }

        public FolderDataItem GetFolder(string name)
        {
            // Also returns null when the entry under that key is not a FolderDataItem.
            if (managedRootFolder.DataItems.Contains(name))
                return managedRootFolder.DataItems[name] as FolderDataItem;
            return null;
        }

        public DataItem GetUnmanagedItem(String key)
        {
            if (unmanagedRootFolder.DataItems.Contains(key))
                return unmanagedRootFolder.DataItems[key];

            return null;
        }

        public DataItem AddUnmanagedItem(DataItem item)
        {
            // Skips the add when the collection already contains this item, and returns the item
            // either way.
            if (!unmanagedRootFolder.DataItems.Contains(item))
                unmanagedRootFolder.AddItem(item);

            return item;
        }

        protected override void SaveCore(String fileName, bool saveCopy)
        {
            // The root element name is the runtime type name, so a subclass writes under its own
            // name.
            this.SaveToXmlFile(this.GetType().Name, fileName);
        }

        protected override void OpenCore(String fileName, bool readOnly, bool loadOnDemand)
        {
            // A missing file leaves the pool unchanged and sets no file info.
            if (!File.Exists(fileName))
                return;

            this.LoadFromXmlFile<DataPool>(fileName);
            SetFileInfo(new FileInfo(fileName));
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // These element names must match the ones written by SaveToXml below.
            var unmanagedDataRootStorage = st.GetElement("Unmanaged");
            unmanagedRootFolder.LoadFromXml(unmanagedDataRootStorage);

            var managedDataRootStorage = st.GetElement("Managed");
            managedRootFolder.LoadFromXml(managedDataRootStorage);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            var unmanagedDataRootStorage = st.AddElement("Unmanaged");
            unmanagedRootFolder.SaveToXml(unmanagedDataRootStorage);

            var managedDataRootStorage = st.AddElement("Managed");
            managedRootFolder.SaveToXml(managedDataRootStorage);
        }
    }
}
