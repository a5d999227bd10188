/*
 * Holds the grid's rows as a BindingList, so adding or removing an item updates the bound view.
 * Fill rebuilds the list from one .czi file or from the top-level files of a folder. Each item
 * measures its file in the background, and the list drops any item that reports "-1" through
 * PropertyChanged. The conversion loop in the window uses NextIndex to pick work and marks
 * progress through ConversionUpdate and ConversionComplete.
 */
using CZItoTIFFConverter;
using System;
using System.Collections.Generic;
using System.Linq;

using CyriTix;
using System.ComponentModel;
using System.IO;

namespace CZItoTIFFBatchConverter
{
    public class FileList : BindingList<FileListItem>
    {
        /// <summary>
        /// For a folder, the folder itself is the base. For a single file, its parent is the base,
        /// so the shown name is just the file name.
        /// </summary>
        public int Fill(string path)
        {
            string baseDir = path;

            this.Clear();

            if (File.Exists(path))
                ProcessFile(path, Path.GetDirectoryName(path));
            else if (Directory.Exists(path))
                ProcessDirectory(path, baseDir);

            // This count covers the items added so far. Items whose background read fails are
            // removed later, so the list can shrink after Fill returns.
            return this.Count();
        }

        /// <summary>
        /// Directory.GetFiles lists only the top level, so subfolders are not scanned. If the
        /// listing fails, fileEntries stays null and nothing is added.
        /// </summary>
        public void ProcessDirectory(string targetDirectory, string baseDirectory)
        {
            string[] fileEntries = null;

            try
            {
                fileEntries = Directory.GetFiles(targetDirectory);
            }
            catch
            {
            }
            finally
            {
                // Process the list of files found in the directory.
                if (fileEntries != null)
                {
                    foreach (string fileName in fileEntries)
                        ProcessFile(fileName, baseDirectory);
                }

            }

        }

        /// <summary>
        /// The extension test is case-insensitive, so "A.CZI" is accepted. Any exception while
        /// building the item skips that file.
        /// </summary>
        public void ProcessFile(string path, string baseDirectory)
        {
            FileInfo fi = new FileInfo(path);

            // For the time being, only care for czi files
            if (fi.Extension.ToLower() == ".czi") {
                try
                {
                    FileListItem newItem = new FileListItem(path, baseDirectory);
                    // The handler is attached after the constructor has started its worker.
                    // Completion is reported later on the caller's context, so the "-1" notice is
                    // not lost.
                    newItem.PropertyChanged += newItem_PropertyChanged;
                    this.Add(newItem);
                }
                catch (InvalidDataException)
                {
                }
                catch (Exception)
                {

                }
            }

        }

        /// <summary>
        /// The property name arrives through CallerMemberName, so this string must match the
        /// property name exactly.
        /// </summary>
        void newItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "fileSizeUncompressed") {
                FileListItem theItem = (FileListItem)sender;

                if(theItem.fileSizeUncompressed ==  "-1") {
                    this.Remove(theItem);
                }
            }
        }

        /// <summary>
        /// Counts items that are both pending and selected, the same set NextIndex draws from.
        /// </summary>
        public int RemainingItems
        {
            get
            {
                int cnt = 0;

                for(int i = 0; i < this.Count; i++){
                    if (this[i].conversionState == conversionStates.pending && this[i].isSelected)
                    {
                        cnt++;
                    }
                }

                return cnt;
            }
        }

        /// <summary>
        /// Each item still in the converting state is marked converted and gets the final time.
        /// Button_Click moves only one item into that state per run.
        /// </summary>
        public void ConversionComplete(string elapsedTime) {
            Boolean bFound = false;

            foreach (FileListItem item in this)
            {
                if (item.conversionState == conversionStates.converting && bFound == false)
                {
                    item.conversionState = conversionStates.converted;
                    item.convertDuration = elapsedTime;
                }
            }

        }

        /// <summary>
        /// Called once a second by the heartbeat, so the running item's duration keeps ticking in
        /// the grid.
        /// </summary>
        public void ConversionUpdate(string elapsedTime) {

            bool bFound = false;

            foreach (FileListItem item in this)
            {
                if (item.conversionState == conversionStates.converting && bFound == false)
                {
                    item.convertDuration = elapsedTime;
                 }
            }
        }

        /// <summary>
        /// Returns the index of the first item that is pending and selected, or -1. For example,
        /// with states converted, pending but unselected, and pending and selected, it returns 2.
        /// </summary>
        public int NextIndex {
            get
            {
                   bool bFound = false;
                int i = 0;
                int ldx = -1;
                int ret = 0;

                FileListItem fi = null;

                for(; i < this.Count; i++) {
                    fi = this[i];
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
