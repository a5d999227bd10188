/*
 * Keeps FileListItem rows in the public ObservableCollection theList, not in the inherited list
 * storage. Every shown member reads and writes theList. Fill works as in FileList but with no
 * error handling and no removal of unreadable items. Enqueue and Dequeue give first-in, first-out
 * access to the same collection.
 */
using CZItoTIFFConverter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using CyriTix;

using System.IO;


namespace CZItoTIFFBatchConverter
{
    public class FileList2 : List<FileListItem>
    {
        /// <summary>
        /// Count, indexing and the conversion helpers all go through this collection.
        /// </summary>
        public ObservableCollection<FileListItem> theList;

        public FileList2()
            : base()
        {
            theList = new ObservableCollection<FileListItem>();
        }


        /// <summary>
        /// Same base-folder rule as FileList: a folder is its own base, and a single file uses its
        /// parent.
        /// </summary>
        public int Fill(string path)
        {
            string baseDir = path;

            theList.Clear();

            if (File.Exists(path))
                ProcessFile(path, Path.GetDirectoryName(path));
            else if (Directory.Exists(path))
                ProcessDirectory(path, baseDir);

            return theList.Count();
        }

        /// <summary>
        /// Only top-level files are scanned. A missing or unreadable folder throws to the caller.
        /// </summary>
        public void ProcessDirectory(string targetDirectory, string baseDirectory)
        {
            // Process the list of files found in the directory.
            string[] fileEntries = Directory.GetFiles(targetDirectory);

            foreach (string fileName in fileEntries)
                ProcessFile(fileName, baseDirectory);

        }

        /// <summary>
        /// No PropertyChanged handler is attached, so items whose size read fails stay in the list.
        /// </summary>
        public void ProcessFile(string path, string baseDirectory)
        {
            FileInfo fi = new FileInfo(path);

            // For the time being, only care for czi files
            if (fi.Extension.ToLower() == ".czi")
            {
                FileListItem newItem = new FileListItem(path, baseDirectory);
                Enqueue(newItem);
            }

        }


        /// <summary>
        /// Reports theList's size, not that of the inherited list.
        /// </summary>
        public int Count
        {
            get { return theList.Count; }
        }

        public int RemainingItems
        {
            get
            {
                int cnt = 0;

                for(int i = 0; i < theList.Count; i++){
                    if (theList[i].conversionState == conversionStates.pending && theList[i].isSelected)
                    {
                        cnt++;
                    }
                }

                return cnt;
            }
        }

        /// <summary>
        /// Appends at the end, so Dequeue returns items in the order they were added.
        /// </summary>
        public void Enqueue(FileListItem theItem)
        {
            theList.Add(theItem);
        }

        /// <summary>
        /// Marks every item still converting as converted and stores the elapsed time.
        /// </summary>
        public void ConversionComplete(string elapsedTime) {
            Boolean bFound = false;

            foreach (FileListItem item in theList)
            {
                if (item.conversionState == conversionStates.converting && bFound == false)
                {
                    item.conversionState = conversionStates.converted;
                    item.convertDuration = elapsedTime;
                }
            }

        }


        /// <summary>
        /// Takes from index 0. An empty list makes the indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public FileListItem Dequeue()
        {
            FileListItem item = theList[0];
            theList.RemoveAt(0);

            return item;
        }

        /// <summary>
        /// First pending, selected index in theList, or -1 when there is none.
        /// </summary>
        public int NextIndex {
            get
            {
                   bool bFound = false;
                int i = 0;
                int ldx = -1;
                int ret = 0;

                FileListItem fi = null;

                for(; i < theList.Count; i++) {
                    fi = theList[i];
                    if(fi.conversionState == conversionStates.pending && fi.isSelected && !bFound)
                    {
                        bFound = true;
                        ldx = i;
                    }

                }

                if(bFound) {
                    ret = ldx;
                }else{
                    ret = -1;
                }

                return ret;
			}
		}


    }
}
