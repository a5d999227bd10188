/*
 * A collection of hardware settings: the settings pool of an experiment, found by name, and the
 * hardware setting documents of the Hardware Settings folder.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Keeps hardware settings as a document collection of the Hardware Settings subfolder and
    /// reads or writes them as one XML element per setting.
    /// </summary>
    [Zenlelio.Micro.Reflection.PlugIn(typeof(IDocumentCollection))]
    public class HardwareSettingCollection : DocumentCollection<HardwareSetting>, IXPersistable
    {
        public static readonly string SubFolder = "Hardware Settings";

        public HardwareSettingCollection()
            : base("HardwareSetting", SubFolder)
        {
        }

        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes a load replace every setting held before; a storage without
            // HardwareSetting elements leaves the collection empty.
            this.Clear();
            foreach (IXStorage settingStorage in st.GetElements("HardwareSetting"))
            {
                HardwareSetting setting = new HardwareSetting();
                setting.LoadFromXml(settingStorage);
                this.Add(setting);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            foreach (HardwareSetting setting in this)
            {
                // Each setting is written under the element name that LoadFromXml reads back.
                st.SaveAddElementData("HardwareSetting", setting);
            }
        }

        protected override HardwareSetting CreateNewItemCore()
        {
            // Items created through the collection start with an empty parameter collection group
            // and no forced devices.
            return new HardwareSetting();
        }

        protected override string[] GetLoadFileExtensionsCore()
        {
            // Loading and saving accept the same single extension, the one
            // HardwareSetting.CanSaveAsCore checks.
            return new[] { HardwareSetting.Extension };
        }

        protected override string[] GetSaveFileExtensionsCore()
        {
            return new[] { HardwareSetting.Extension };
        }
    }
}
