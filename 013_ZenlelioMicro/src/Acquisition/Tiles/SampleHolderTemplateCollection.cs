/*
 * The sample holder template documents of the application's document folders: the
 * "SampleHolderTemplate" category of the application's documents, XML files in their own subfolder.
 */
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    [PlugIn(typeof(IDocumentCollection))]
    public class SampleHolderTemplateCollection : DocumentCollection<SampleHolderTemplate>
    {
        /// <summary>The subfolder of the document folders that holds the templates.</summary>
        public static readonly string SubFolder = "Sample Holder Templates";

        /// <summary>Templates are saved as XML files (SampleHolderTemplate.SaveCore).</summary>
        public static readonly string Extension = ".xml";

        public SampleHolderTemplateCollection()
            : base(DocumentCategories.SampleHolderTemplates, SubFolder)
        {
        }

        /// <summary>
        /// Opens the template file as a new document of its own, also when the file is open in the
        /// collection already: a sample holder changes its copy without touching the shared one.
        /// </summary>
        public SampleHolderTemplate OpenNewInstance(string fileName)
        {
            SampleHolderTemplate template = CreateNewItem();
            template.Open(DocumentBase.ResolveLink(fileName), true);
            return template;
        }

        protected override SampleHolderTemplate CreateNewItemCore()
        {
            return new SampleHolderTemplate();
        }

        protected override string[] GetLoadFileExtensionsCore()
        {
            return new[] { Extension };
        }

        protected override string[] GetSaveFileExtensionsCore()
        {
            return new[] { Extension };
        }
    }
}
