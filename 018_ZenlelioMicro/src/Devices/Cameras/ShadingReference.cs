/*
 * Holds a flat-field shading calibration. Its settings go through the base calibration's XML
 * storage, and its shading image lives in a separate file. The list of component keys is handed to
 * Initialize at construction, with three camera-specific keys appended first when a camera
 * position is given. The shading image is read lazily from disk the first time DataBlock is
 * accessed. On save it is written to the target file's data folder after the base class has saved.
 * The all-channels flag round-trips through the XML attribute IsShadingForAllChannels.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CyriTix;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Devices.Cameras
{
    /// <summary>
    /// Calibration for flat field correction, includes shading images for each camera setting stored in its own image file.
    /// </summary>
    [Zenlelio.Micro.Reflection.CalibrationDocumentAttribute("ShadingReference", "Shading References", "czsr")]
    public class ShadingReference : CameraCalibrationBase
    {

        /// <summary>
        /// Cached shading image; it is null until loaded from disk or assigned through the setter,
        /// and null again after disposal.
        /// </summary>
        private BinaryData dataBlock;
        /// <summary>
        /// True when the calibration applies to every channel; it defaults to false, and the
        /// parameterless constructor leaves it false until LoadFromXml runs.
        /// </summary>
        private bool isShadingForAllChannels;
        /// <summary>
        /// Each key is a component id, a colon, then a property name, for example the objective
        /// changer id followed by ':PositionName'; the list starts with 11 keys and is passed to
        /// Initialize.
        /// </summary>
        private List<string> componentIds = new List<string>()
            { ComponentIds.ObjectiveChanger.Id + ':' + "PositionName",
                ComponentIds.OptovarChanger.Id + ':' + "PositionName",
                ComponentIds.CondenserContrastChanger.Id + ':' + "PositionName",
                ComponentIds.Zoom.Id + ':' + "Position",
                ComponentIds.ReflectorChanger.Id + ':' + "PositionName",
                ComponentIds.BeamsplitterChanger.Id + ':' + "PositionName",
                ComponentIds.EmissionFilterChanger.Id + ':' + "PositionName",
                ComponentIds.ExcitationFilterChanger.Id + ':' + "PositionName",
                ComponentIds.CSUFilterChangerLeft.Id + ':' + "PositionName",
                ComponentIds.CSUFilterChangerTop.Id + ':' + "PositionName",
                ComponentIds.CSUDichroicChanger.Id + ':' + "PositionName",
            };

        /// <summary>
        /// creates a new instance of the ShadingReference calibration
        /// </summary>
        /// <param name="componentIdPosition">component to which this calibration will be attached, usually the camera </param>
        /// <param name="deviceName">user readable name for the device in the configuration, only used for ApplicationLog output</param>
        /// <param name="withReflector">specifies if the calibration was measured with reflector; if not, it applies for all channels, for example scanning with laserscanner and disabled reflector</param>
        public ShadingReference(string componentIdPosition, string deviceName, bool withReflector)
            : base("ShadingReference")
        {
            // These three keys must be added before Initialize below, so that it receives the full
            // list of 14 keys.
            componentIds.Add(componentIdPosition + ':' + "CameraOrientation");
            this.componentIds.Add(componentIdPosition + ':' + "ImagePixelType");
            this.componentIds.Add(componentIdPosition + ':' + "ValidBits");

            // A calibration measured without the reflector serves all channels, so the flag is the
            // negation of withReflector.
            this.isShadingForAllChannels = !withReflector;
            this.Initialize(this.componentIds, componentIdPosition, deviceName);
        }
        /// <summary>
        /// creates a new instance of the ShadingReference calibration
        /// </summary>

        public ShadingReference()
            : base("ShadingReference")
        {
            // Passes only the 11 common keys with a null position and device name; the flag stays
            // false until LoadFromXml sets it.
            this.Initialize(this.componentIds, null, null);
        }

        /// <summary>
        /// indicates if the calibration was measured with disabled reflector and applies for all possible combinations.
        /// </summary>
        public bool IsshadingForAllChannels
        {
            get
            {
                return isShadingForAllChannels;
            }
        }
        /// <summary>
        /// datablock with shading image when loaded
        /// </summary>
        public BinaryData DataBlock
        {
            get
            {
                // Lazy load: while nothing is cached, each access looks for the file again, and if
                // the file is missing null is returned.
                if (dataBlock == null)
                {
                    string fileName = Path.Combine(GetStorageFolder(null),"CalibrationImage.dat");
                    if (File.Exists(fileName))
                    {
                        BinaryData data = new BinaryData();
                        using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // Reads the whole file, using the stream length as the byte count.
                            data.ReadFromStream(stream, stream.Length);
                        }
                        dataBlock = data;
                    }
                }
                return dataBlock;
            }
            set
            {
                // Compares references, so assigning the same object raises no change notification.
                if (dataBlock != value)
                {
                    dataBlock = value;
                    OnPropertyChanged("DataBlock");
                }
            }
        }
        /// <summary>
        /// open calibration from file
        /// </summary>
        /// <param name="fileName">filename of calibration file</param>
        /// <param name="readOnly">indicates if calibration file should be opened in readonly mode</param>
        /// <param name="loadOnDemand">indicates if calibration data should be loaded immediately or on demand</param>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            base.OpenCore(fileName, readOnly, loadOnDemand);
        }
        /// <summary>
        /// save calibration to file
        /// </summary>
        /// <param name="fileName">filename of calibration file</param>
        /// <param name="saveCopy">indicates if the object should release all files, by default no data or objects are cloned</param>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            base.SaveCore(fileName, saveCopy);

            // Reading DataBlock rather than the field may first load the image from the folder
            // given by GetStorageFolder(null), so an image never touched in memory is still
            // written out.
            if (DataBlock != null)
            {
                // The target folder comes from the file name with '.Data' appended;
                // FileMode.Create replaces any image already there.
                string fileName2 = Path.Combine(this.GetStorageFolder(fileName + ".Data"), "CalibrationImage.dat");
                using (System.IO.FileStream stream = File.Open(fileName2, FileMode.Create))
                {
                    this.dataBlock.WriteToStream(stream);
                }
            }

        }
        /// <summary>
        /// save additional parameters to xml
        /// </summary>
        /// <param name="storage">IXStorage object</param>
        protected override void SaveToXml(IXStorage storage)
        {
            base.SaveToXml(storage);

            // Persisted so a reloaded calibration keeps its all-channels setting.
            storage.SetAttributeValue("IsShadingForAllChannels", isShadingForAllChannels);

        }
        /// <summary>
        /// load additional parameters from xml
        /// </summary>
        /// <param name="storage">IXStorage object</param>
        protected override void LoadFromXml(IXStorage storage)
        {
            base.LoadFromXml(storage);
            // Files without the attribute load as false, meaning the calibration is
            // channel-specific.
            isShadingForAllChannels = storage.GetAttributeValue("IsShadingForAllChannels", false);

        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The base class cleans up first; here only the managed reference to the image is
            // dropped.
            if (disposing)
            {
                if (dataBlock != null)
                {
                    dataBlock = null;
                }
            }
        }


    }
}
