/*
 * Manages feature selection documents kept in the Measure Features Selection subfolder. It tells
 * the DocumentCollection base how to create an empty FeatureSelectionDocument and that .czmsf is
 * the only extension loaded or saved.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Analyzing
{
    #region FeatureSelectionDocumentCollection

    public class FeatureSelectionDocumentCollection : DocumentCollection<FeatureSelectionDocument>
    {
        public static readonly string SubFolder = "Measure Features Selection";

        #region DocumentCollection

        public FeatureSelectionDocumentCollection()
            :base("FeatureSelectionDocument", SubFolder)
        {
        }

        /// <summary>
        /// Returns a fresh empty document on each call. Its element list fills from the manager
        /// when first read.
        /// </summary>
        protected override FeatureSelectionDocument CreateNewItemCore()
        {
            return new FeatureSelectionDocument();
        }

        protected override string[] GetLoadFileExtensionsCore()
        {
            return new string[] { FeatureSelectionDocument.Extension };
        }

        protected override string[] GetSaveFileExtensionsCore()
        {
            return new string[] { FeatureSelectionDocument.Extension };
        }

        #endregion
    }

    #endregion
}
