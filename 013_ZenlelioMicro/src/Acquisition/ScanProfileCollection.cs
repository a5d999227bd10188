/*
 * A plug-in document collection of ScanProfile items. The base class gets the "ScanProfile" type
 * name and the "Scan Profiles" subfolder, and the overrides supply blank profiles and limit
 * loading and saving to ScanProfile.Extension.
 */
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    [PlugIn(typeof(IDocumentCollection))]
    public class ScanProfileCollection : DocumentCollection<ScanProfile>
    {
        public static readonly string SubFolder = "Scan Profiles";
        public static readonly string TemplateSubFolder = "Scan Profile Templates";

        public ScanProfileCollection()
            : base("ScanProfile", SubFolder)
        {
        }

        protected override ScanProfile CreateNewItemCore()
        {
            return new ScanProfile();
        }

        /// <summary>
        /// Load and save each return a fresh one-element array, so exactly one file type is offered
        /// in each direction.
        /// </summary>
        protected override string[] GetLoadFileExtensionsCore()
        {
            return new string[] { ScanProfile.Extension };
        }

        protected override string[] GetSaveFileExtensionsCore()
        {
            return new string[] { ScanProfile.Extension };
        }
    }
}
