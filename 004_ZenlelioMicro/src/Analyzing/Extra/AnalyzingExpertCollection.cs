/*
 * Registers AnalyzingExpert with the document collection framework. The collection creates empty
 * documents on request and offers the document's .xaml extension as the only choice for both
 * loading and saving.
 */
namespace Zenlelio.Micro.Analyzing.Extra
{
    #region  Using Clauses   ==========================

    using System.Windows;
    using System.Xml.XPath;
    using Zenlelio.Micro.Document;

    #endregion Using Clauses

    public class AnalyzingExpertCollection : DocumentCollection<AnalyzingExpert>
    {
        public AnalyzingExpertCollection()
            : base("AnalyzingExpert", "AnalyzingExpert")
        {
        }
        protected override AnalyzingExpert CreateNewItemCore()
        {
            return new AnalyzingExpert();
        }

        protected override string[] GetLoadFileExtensionsCore()
        {
            // Reuses the document's constant, so these filters match CanOpenCore and
            // CanSaveAsCore.
            return new string[] { AnalyzingExpert.Extension };
        }

        protected override string[] GetSaveFileExtensionsCore()
        {
            return new string[] { AnalyzingExpert.Extension };
        }
    }
}
