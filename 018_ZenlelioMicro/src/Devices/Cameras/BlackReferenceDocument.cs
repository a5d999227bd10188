/*
 * Stores a black reference calibration: a calibration document keyed on a camera's orientation,
 * pixel type, valid bits and linear gain switch. It also holds one binary calibration image, kept
 * as a separate file in the document's storage folder. The image is read lazily on first access
 * and is written after the base document on save.
 */
using System.Collections.Generic;
using System.IO;
using CyriTix;
using Zenlelio.Micro.Cameras;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Cameras
{
    /// <summary>
    /// Represents the black reference calibration document.
    /// </summary>
    [CalibrationDocument("BlackReferenceDocument", "Black References", "czbr")]
    public class BlackReferenceDocument : CameraCalibrationBase
    {
        // Constants
        const string fileDataBlock = "CalibrationImage.dat";

        // Fields
        BinaryData dataBlock;
        List<string> componentIds = new List<string>();

        public BlackReferenceDocument() : base("BlackReferenceDocument")
        {
            // The parameterless form registers an empty key list and no position or device name.
            this.Initialize(this.componentIds, null, null);
        }
        public BlackReferenceDocument(string componentIdPosition, string deviceName)
            : base("BlackReferenceDocument")
        {
            // Each key is the component position, a colon and a parameter name, so position "Cam1"
            // gives "Cam1:CameraOrientation".
            this.componentIds.Add(componentIdPosition + ':' + "CameraOrientation");
            this.componentIds.Add(componentIdPosition + ':' + "ImagePixelType");
            this.componentIds.Add(componentIdPosition + ':' + "ValidBits");
            this.componentIds.Add(componentIdPosition + ':' + CameraParameterCollection.GetEnabledKey("LinearGain"));
            this.Initialize(this.componentIds, componentIdPosition, deviceName);
        }

        /// <summary>
        /// Gets or sets the calibration image.
        /// </summary>
        public BinaryData DataBlock
        {
            get
            {
                // Loaded once. If the file does not exist, the property stays null and the file is
                // looked for again on the next read.
                if (this.dataBlock == null)
                {
                    string filePath = Path.Combine(GetStorageFolder(), fileDataBlock);
                    if (File.Exists(filePath))
                    {
                        this.dataBlock = new BinaryData();
                        using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // Reads the whole file length from the stream.
                            this.dataBlock.ReadFromStream(fs, fs.Length);
                        }
                    }
                }
                return this.dataBlock;
            }
            set
            {
                // Change notification fires only when a different reference is assigned.
                if (this.dataBlock != value)
                {
                    this.dataBlock = value;
                    this.OnPropertyChanged("DataBlock");
                }
            }
        }

        /// <summary>
        /// Opens the specified document file.
        /// </summary>
        /// <param name="fileName">The file path of the document to open.</param>
        /// <param name="readOnly">A value indicating whether the document is read-only.</param>
        /// <param name="loadOnDemand">A value indicating whether the document data should be loaded on demand.</param>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            base.OpenCore(fileName, readOnly, loadOnDemand);
        }

        protected override void SaveCore(string fileName, bool saveCopy)
        {
            base.SaveCore(fileName, saveCopy);

            // Reading DataBlock here may first load the image from the current storage folder, so
            // an unmodified image is still written to the new location.
            if (this.DataBlock != null)
            {
                // The image goes into the storage folder derived from fileName plus ".Data";
                // FileMode.Create overwrites any existing image file there.
                string filePath = Path.Combine(GetStorageFolder(fileName + ".Data"), fileDataBlock);
                using (FileStream fs = File.Open(filePath, FileMode.Create))
                {
                    this.dataBlock.WriteToStream(fs);
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (this.dataBlock != null)
                {
                    // Only the reference is dropped.
                    this.dataBlock = null;
                }
            }
        }
    }
}
