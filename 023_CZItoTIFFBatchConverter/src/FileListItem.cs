/*
 * Represents one .czi file as a grid row: its name relative to the chosen folder, its size on disk
 * in MB, the size reported by ImageDocument, its state, duration and selection. The constructor
 * sets the name and disk size at once. It then opens the file on a BackgroundWorker, and on
 * completion writes either the reported size in MB or "-1". Each setter raises PropertyChanged
 * only when the value changes, and CallerMemberName supplies the property name that FileList and
 * the bound grid listen for.
 */
using CZItoTIFFConverter;
using System;

using System.IO;
using CyriTix;
using System.ComponentModel;

using System.Runtime.CompilerServices;

namespace CZItoTIFFBatchConverter
{
    public class FileListItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, such as "fileSizeUncompressed".
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string filename { get; set; }
        public string fileSizeOnDisk { get; set; }

        /// <summary>
        /// "-1" marks a failed read. FileList removes the item when it sees that value.
        /// </summary>
        public string fileSizeUncompressed {
            get
            {
                return uncompressedSize;
            }
            set
            {
                if (uncompressedSize != value)
                {
                    uncompressedSize = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string convertDuration
        {
            get
            {
                return duration;
            }
            set
            {
                if (duration != value)
                {
                    duration = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public conversionStates conversionState
        {
            get
            {
                return convState;
            }
            set
            {
                if (convState != value)
                {
                    convState = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool isSelected
        {
            get
            {
                return selected;
            }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    NotifyPropertyChanged();
                }
            }
        }

        
        /// <summary>
        /// Starting at "" means any first assignment, including "-1", differs and raises a
        /// notification.
        /// </summary>
        private string uncompressedSize = "";
        private string duration = "";

        public string fullFilename;

        conversionStates convState;
        bool selected;


        public FileListItem(string Filename, string baseDirectory)
        {
            fullFilename = Filename;

            FileInfo fi = new FileInfo(Filename);
            
            // Strips the base folder and one separator. With base "C:\data\" and file
            // "C:\data\a.czi", the trimmed base has 7 characters, so the substring starts at 8 and
            // gives "a.czi". The base must be a prefix of the full name.
            filename = fi.FullName.Substring(baseDirectory.TrimEnd(Path.DirectorySeparatorChar).Length+1);

            // Convert.ToString uses the current culture, so 1.5 MB may read "1,5".
            fileSizeOnDisk = Convert.ToString(ByteToMB(fi.Length));

            BackgroundWorker bw = new BackgroundWorker();

            var imgdoc = new ImageDocument();

            long outSize = -1;

            // Runs on a thread-pool thread. Errors are caught here, so ev.Error stays null and a
            // failure shows only as outSize still being -1.
            bw.DoWork += (s, ev) =>
            {
                try
                {
                    imgdoc.Open(fullFilename, true);
                    outSize = imgdoc.Size;
                    imgdoc.Close();

                    // These values are set only after a successful open, so unreadable files never
                    // become pending and selected.
                    this.conversionState = CZItoTIFFConverter.conversionStates.pending;
                    this.convertDuration = "";
                    this.isSelected = true;
                }
                catch(Exception)
                {
                    
                }

                
            };

            // Raised on the context that called RunWorkerAsync, which is the UI thread when the
            // list is filled from the window.
            bw.RunWorkerCompleted += (s, ev) =>
            {
                if(ev.Error == null && (outSize != -1)) {
                   this.fileSizeUncompressed = Convert.ToString(ByteToMB(outSize));
                }else {
                    this.fileSizeUncompressed = "-1";
                }
            };

            // Returns at once. The size and state arrive after the constructor has finished.
            bw.RunWorkerAsync();
        }



        /// <summary>
        /// Fills fixed literal values without touching any file or starting background work.
        /// </summary>
        public FileListItem()
        {
            fullFilename = "empty";
            filename = "empty";
            fileSizeOnDisk = "2,0";
            fileSizeUncompressed = "20,0";
            convertDuration = "";
            conversionState = conversionStates.pending;
            isSelected = true;
        }

        /// <summary>
        /// The first division is integer division, so any leftover under 1 KB is dropped. For
        /// example, 5,242,880 bytes gives 5120, then 5.0 after the second division and rounding to
        /// two places.
        /// </summary>
        private double ByteToMB(long length)
        {
            double b = length/1024;
            b = b/1024;
            b = Math.Round(b, 2);

            return b;
        }


    }

}
