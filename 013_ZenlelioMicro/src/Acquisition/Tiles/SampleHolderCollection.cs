/*
 * The "SampleHolder" category of the application's documents. Sample holders are no documents of
 * their own (SampleHolder.SaveCopy writes them as files), so the collection holds none: it names
 * the folder where the sample holder files are kept, the subfolder "Sample Holders" of the user's
 * documents folder, as the export and import dialogs' first folder.
 */
using System.IO;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    [PlugIn(typeof(IDocumentCollection))]
    public class SampleHolderCollection : DocumentCollection<DocumentBase>
    {
        /// <summary>The subfolder of the user's documents folder that holds the sample holder files.</summary>
        public static readonly string SubFolder = "Sample Holders";

        public SampleHolderCollection()
            : base(DocumentCategories.SampleHolders, SubFolder)
        {
        }

        /// <summary>
        /// The folder of the sample holder files: the subfolder in the user's documents folder (the
        /// subfolder alone, relative to the working directory, when there is no documents folder).
        /// </summary>
        public string DocumentsFolder
        {
            get
            {
                string userDocumentsFolderPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                return userDocumentsFolderPath == null ? SubFolder : Path.Combine(userDocumentsFolderPath, SubFolder);
            }
        }
    }
}
