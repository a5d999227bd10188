/*
 * Defines the document collection for image analysis settings, kept in the subfolder named by
 * SubFolder and stored under one file extension. New items it creates start from the default
 * built-in setting type.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Analyzing.Regions
{
    public class ImageAnalysisSettingCollection : DocumentCollection<ImageAnalysisSetting>
    {
        public static readonly string SubFolder = "Image Analysis Settings";
        public ImageAnalysisSettingCollection()
            : base("ImageAnalysisSetting", SubFolder)
        {
        }

        protected override ImageAnalysisSetting CreateNewItemCore()
        {
            return new ImageAnalysisSetting(BuiltinAnalysisSettingType.Default, false);
        }

        /// <summary>
        /// Load and save return the same single extension, so the files this collection writes are
        /// the ones it reads back.
        /// </summary>
        protected override string[] GetLoadFileExtensionsCore()
        {
            return new string[] { ".czias" };
        }

        protected override string[] GetSaveFileExtensionsCore()
        {
            return new string[] { ".czias" };
        }
    }
}
