/*
 * The display setting documents (.czdsp) of the application's document folders, in their own
 * subfolder: the "DisplaySetting" category of the application's documents.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Document
{
    [PlugIn(typeof(IDocumentCollection))]
    public class DisplaySettingDocumentCollection : DocumentCollection<DisplaySettingDocument>
    {
        public static readonly string SubFolder = "Display Settings";

        public DisplaySettingDocumentCollection()
            : base(DisplaySettingDocument.DocumentTypeName, SubFolder)
        {
        }

        protected override DisplaySettingDocument CreateNewItemCore()
        {
            return new DisplaySettingDocument();
        }

        protected override string[] GetLoadFileExtensionsCore()
        {
            return new string[] { DisplaySettingDocument.Extension };
        }

        protected override string[] GetSaveFileExtensionsCore()
        {
            return new string[] { DisplaySettingDocument.Extension };
        }
    }
}
