/*
 * Registers a plug-in document collection for tissue detection settings stored as PreScanSetting
 * documents. The base class receives the document type name and the settings subfolder, and this
 * class supplies new items. The single file extension, PreScanSetting.Extension, is used for
 * loading and for saving alike, so only files of that one type are read or written.
 */
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition 
{
    /// <summary>
    /// Represents class PreScanSettingCollection
    /// </summary>
    [PlugIn(typeof(IDocumentCollection))]
    public class PreScanSettingCollection : DocumentCollection<PreScanSetting> 
    {
        /// <summary>
        /// The default sub folder.
        /// </summary>
        public static readonly string SubFolder = "Tissue  Detection Settings";
        /// <summary>
        /// Initializes a new instance of the class <see cref="PreScanSettingCollection" />.
        /// </summary>
        public PreScanSettingCollection()
            : base("PreScanSetting", SubFolder)
        {
        }

        #region implemented abstract members of DocumentCollection

        /// <summary>
        /// Creates a new item for this type of collection.
        /// </summary>
        protected override PreScanSetting CreateNewItemCore()
        {
            // Every call returns a separate, default-constructed setting, so each new item starts
            // from PreScanSetting's own defaults and shares no instance with earlier ones.
            return new PreScanSetting();
        }

        /// <summary>
        /// Gets the load file extensions.
        /// </summary>
        protected override string[] GetLoadFileExtensionsCore()
        {
            // Overwrite this method to get a list of supported file extensions for load
            return new string[] { PreScanSetting.Extension };
        }

        /// <summary>   Gets the save file extension</summary>
        /// <returns>Returns the supported extension</returns>
        protected override string[] GetSaveFileExtensionsCore()
        {
            // Overwrite this method to get a list of supported file extensions for save
            return new string[] { PreScanSetting.Extension };
        }

        #endregion
        
    }
}
