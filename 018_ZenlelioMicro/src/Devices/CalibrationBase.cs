// Added (absent from the first commit): the base of the calibration documents (shading and black references): an XML file in the calibration folder of its document type, naming the component properties it depends on ("componentId:property", as CalibrationDocumentCollection reads them) and the values they had when it was made, with a storage folder beside it for its data files.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Zenlelio.Micro.Devices
{
    public class CalibrationBase : INotifyPropertyChanged, IDisposable, IXPersistable
    {
        private readonly List<string> componentIdAndPropertyList = new List<string>();
        private readonly Dictionary<string, string> componentIdAndPropertyValues = new Dictionary<string, string>();
        private string deviceName;

        protected CalibrationBase(string documentType)
        {
            this.DocumentType = documentType;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The calibration category (also the name of its folder under the calibration folder).
        /// </summary>
        public string DocumentType { get; private set; }

        /// <summary>
        /// The file the calibration was last opened from or saved to (null while it has none).
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// The calibration's file; null while it has none.
        /// </summary>
        public FileInfo FileInfo
        {
            get { return this.FileName == null ? null : new FileInfo(this.FileName); }
        }

        /// <summary>
        /// The position id of the component that the calibration belongs to (e.g. a camera port).
        /// </summary>
        public string ComponentIdPosition { get; private set; }

        /// <summary>
        /// The name of the device that the calibration was made with.
        /// </summary>
        public string DeviceName
        {
            get { return this.deviceName; }
            set
            {
                if (this.deviceName != value)
                {
                    this.deviceName = value;
                    this.OnPropertyChanged("DeviceName");
                }
            }
        }

        /// <summary>
        /// The component properties ("componentId:property") whose values the calibration depends on.
        /// </summary>
        public IList<string> ComponentIdAndPropertyList
        {
            get { return this.componentIdAndPropertyList; }
        }

        /// <summary>
        /// Records the current value of every listed component property (the hardware state the
        /// calibration is made in); a property whose device or parameter is absent records null.
        /// </summary>
        // The flag picks actual (true) or target (false) parameter values, as Device.FindParameter's does.
        public void RefreshComponentIdAndPropertyListFromCurrent(bool actualParameters = false)
        {
            this.componentIdAndPropertyValues.Clear();
            foreach (string componentIdAndProperty in this.componentIdAndPropertyList)
            {
                this.componentIdAndPropertyValues[componentIdAndProperty] = GetCurrentValue(componentIdAndProperty, actualParameters);
            }
        }

        /// <summary>
        /// The value recorded for a "componentId:property" entry, null when none is recorded.
        /// </summary>
        public string GetComponentIdAndPropertyValue(string componentIdAndProperty)
        {
            string value;
            return componentIdAndProperty != null && this.componentIdAndPropertyValues.TryGetValue(componentIdAndProperty, out value) ? value : null;
        }

        /// <summary>
        /// Records a value for a "componentId:property" entry (listing the entry when it is not listed yet).
        /// </summary>
        public void SetComponentIdAndPropertyValue(string componentIdAndProperty, string value)
        {
            if (!this.componentIdAndPropertyList.Contains(componentIdAndProperty))
            {
                this.componentIdAndPropertyList.Add(componentIdAndProperty);
            }

            this.componentIdAndPropertyValues[componentIdAndProperty] = value;
        }

        /// <summary>
        /// True when the other calibration lists the same component properties with the same values.
        /// </summary>
        public bool ComponentIdAndPropertyValuesListEquals(CalibrationBase other)
        {
            if (other == null || other.componentIdAndPropertyList.Count != this.componentIdAndPropertyList.Count)
            {
                return false;
            }

            foreach (string componentIdAndProperty in this.componentIdAndPropertyList)
            {
                if (!other.componentIdAndPropertyList.Contains(componentIdAndProperty)
                    || !string.Equals(this.GetComponentIdAndPropertyValue(componentIdAndProperty), other.GetComponentIdAndPropertyValue(componentIdAndProperty), StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return true;
        }

        public void Open(string fileName, bool readOnly, bool loadOnDemand)
        {
            this.OpenCore(fileName, readOnly, loadOnDemand);
            this.FileName = fileName;
        }

        public void Save(string fileName, bool saveCopy)
        {
            this.SaveCore(fileName, saveCopy);
            if (!saveCopy)
            {
                this.FileName = fileName;
            }
        }

        /// <summary>
        /// Deletes the calibration's file (nothing when it has none).
        /// </summary>
        public void DeleteFile()
        {
            if (this.FileName != null && File.Exists(this.FileName))
            {
                File.Delete(this.FileName);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Initialize(IList<string> componentIdAndPropertyList, string componentIdPosition, string deviceName)
        {
            this.componentIdAndPropertyList.Clear();
            if (componentIdAndPropertyList != null)
            {
                this.componentIdAndPropertyList.AddRange(componentIdAndPropertyList);
            }

            this.ComponentIdPosition = componentIdPosition;
            this.deviceName = deviceName;
        }

        protected virtual void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            var storage = new XStorage("Calibration");
            storage.Load(fileName);
            this.LoadFromXml(storage);
        }

        protected virtual void SaveCore(string fileName, bool saveCopy)
        {
            var storage = new XStorage("Calibration");
            this.SaveToXml(storage);
            string folder = Path.GetDirectoryName(fileName);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            storage.Save(fileName);
        }

        void IXPersistable.LoadFromXml(IXStorage storage)
        {
            this.LoadFromXml(storage);
        }

        void IXPersistable.SaveToXml(IXStorage storage)
        {
            this.SaveToXml(storage);
        }

        protected virtual void LoadFromXml(IXStorage storage)
        {
            this.DocumentType = storage.GetElementValue("DocumentType", this.DocumentType);
            this.ComponentIdPosition = storage.GetElementValue("ComponentIdPosition", null);
            this.deviceName = storage.GetElementValue("DeviceName", null);
            this.componentIdAndPropertyList.Clear();
            foreach (IXStorage entry in storage.GetElements("ComponentIdAndProperty"))
            {
                this.componentIdAndPropertyList.Add(entry.Value);
            }

            this.componentIdAndPropertyValues.Clear();
            foreach (IXStorage entry in storage.GetElements("ComponentIdAndPropertyValue"))
            {
                string name = entry.GetAttributeValue("Name", null);
                if (name != null)
                {
                    this.componentIdAndPropertyValues[name] = entry.GetAttributeValue("Value", null);
                }
            }
        }

        protected virtual void SaveToXml(IXStorage storage)
        {
            storage.SetElementValue("DocumentType", this.DocumentType);
            if (this.ComponentIdPosition != null)
            {
                storage.SetElementValue("ComponentIdPosition", this.ComponentIdPosition);
            }

            if (this.deviceName != null)
            {
                storage.SetElementValue("DeviceName", this.deviceName);
            }

            foreach (string componentIdAndProperty in this.componentIdAndPropertyList)
            {
                storage.AddElementValue("ComponentIdAndProperty", componentIdAndProperty);
            }

            foreach (KeyValuePair<string, string> pair in this.componentIdAndPropertyValues)
            {
                IXStorage entry = storage.AddElement("ComponentIdAndPropertyValue");
                entry.SetAttributeValue("Name", pair.Key);
                if (pair.Value != null)
                {
                    entry.SetAttributeValue("Value", pair.Value);
                }
            }
        }

        /// <summary>
        /// The folder that holds the calibration's data files: <paramref name="folder"/>, or with null
        /// the one beside the calibration's file (its name plus ".Data"); created when missing.
        /// </summary>
        protected string GetStorageFolder(string folder)
        {
            if (folder == null)
            {
                if (this.FileName == null)
                {
                    return Path.Combine(Path.GetTempPath(), this.DocumentType + ".Data");
                }

                folder = this.FileName + ".Data";
            }

            Directory.CreateDirectory(folder);
            return folder;
        }

        protected string GetStorageFolder()
        {
            return this.GetStorageFolder(null);
        }

        /// <summary>
        /// The value of one "componentId:property" entry on the device that the component id names.
        /// </summary>
        private static string GetCurrentValue(string componentIdAndProperty, bool actualParameters)
        {
            int separator = componentIdAndProperty.IndexOf(':');
            if (separator < 0)
            {
                return null;
            }

            ComponentId componentId = ComponentId.FromString(componentIdAndProperty.Substring(0, separator));
            Device device = componentId != null ? DeviceManager.Instance.FindDevice(componentId) : null;
            Parameter parameter = device != null ? device.FindParameter(componentId, componentIdAndProperty.Substring(separator + 1), actualParameters) : null;
            return parameter != null ? parameter.Value : null;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
