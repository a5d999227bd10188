/*
 * The macros of the Macros folder, found by file name.
 */
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Scripting
{
    public class ScriptDocumentCollection : DocumentCollection<ScriptDocument>
    {
        /// <summary>
        /// Folder name handed to the base constructor together with the Script document type name.
        /// </summary>
        public static readonly string SubFolder = "Macros";

        public ScriptDocumentCollection()
            : base(ScriptDocument.DocumentTypeName, SubFolder)
        {
        }

        protected override ScriptDocument CreateNewItemCore()
        {
            // A new item is an empty ScriptDocument whose Text starts as an empty string.
            return new ScriptDocument();
        }

        /// <summary>
        /// Loading and saving both accept only .py, which matches ScriptDocument.CanSaveAsCore and
        /// its case-insensitive extension check.
        /// </summary>
        protected override string[] GetLoadFileExtensionsCore()
        {
            return new[] { ScriptDocument.Extension };
        }

        protected override string[] GetSaveFileExtensionsCore()
        {
            return new[] { ScriptDocument.Extension };
        }
    }
}
