/*
 * Lets a script open, save, rename and delete one saved feature-subset document, while keeping the
 * application's FeatureSubsets category and its current item in step. Every path a caller gives is
 * normalised the same way. A missing extension is added, and a path whose folder does not exist is
 * rebuilt under the subset subfolder of My Documents. Load reuses a document the category already
 * holds before reading from disk. Rename and Delete switch the current item to the Default
 * document when it is affected. Most members go through Core, which creates an empty document on
 * demand.
 */
namespace Zenlelio.Micro.Scripting
{
    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Scripting.Core;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ZenFeatureSubset
    /// </summary>
    public class ZenFeatureSubset : StandardOleMarshalObject
    {
        /// <summary>
        /// The feature subset document.
        /// </summary>
        private FeatureSubsetDocument featureSubsetDocument;

        /// <summary>
        ///  Initializes a new instance of the <see cref="Zenlelio.Micro.Scripting.ZenFeatureSubset"/> class.
        /// </summary>
        public ZenFeatureSubset()
        {
            // The document is created only once the feature selection manager reports it is
            // initialized. Otherwise the field stays null until Core is first read.
            if (FeatureSelectionManager.Instance.IsInitialize)
            {
                this.featureSubsetDocument = new FeatureSubsetDocument();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenFeatureSubset"/> class.
        /// </summary>
        /// <param name="featureSubsetDocument">The feature subset document.</param>
        public ZenFeatureSubset(FeatureSubsetDocument featureSubsetDocument)
        {
            // A passed-in document is kept only under the same condition. A wrapper built before
            // initialization ignores its argument, and Name then returns an empty string.
            if (FeatureSelectionManager.Instance.IsInitialize)
            {
                this.featureSubsetDocument = featureSubsetDocument;
            }
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="Zenlelio.Micro.Scripting.ZenFeatureSubset"/> class.
        /// </summary>
        /// <param name="fileName">.featuresubset file name</param>
        public ZenFeatureSubset(string fileName)
        {
            // Unlike the other constructors, this one does not check initialization. It opens the
            // file at once and makes no call to add the document to the FeatureSubsets category.
            this.featureSubsetDocument = new FeatureSubsetDocument();
            this.featureSubsetDocument.Open(fileName);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                if (this.featureSubsetDocument != null)
                {
                    return this.featureSubsetDocument.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
      
        /// <summary>
        /// The Core <see cref="Zenlelio.Micro.Analyzing.FeatureSubsetDocument"/>.
        /// </summary>
        /// <value>The core <see cref="Zenlelio.Micro.Analyzing.FeatureSubsetDocument"/></value>
        internal FeatureSubsetDocument Core
        {
            get
            {
                // Because of this lazy creation, Core never returns null, so SaveAs and Load can
                // use it even when a constructor skipped the document.
                if (this.featureSubsetDocument == null)
                {
                    this.featureSubsetDocument = new FeatureSubsetDocument();
                }

                return this.featureSubsetDocument;
            }
        }
        
        /// <summary>
        /// Saves the featureSubsetDocument.
        /// </summary>
        public void Save()
        {
            // A document that has never been written has no FileInfo. It is then saved under the
            // fixed name FeatureSubset plus the extension. That name has no folder, so SaveAs
            // places it in the subset subfolder of My Documents.
            if (this.Core.FileInfo != null)
            {
                this.featureSubsetDocument.Save();
            }
            else
            {
                this.SaveAs("FeatureSubset" + FeatureSubsetDocument.Extension);
            }
        }

        /// <summary>
        /// Saves the featureSubsetDocument under a specific name.
        /// </summary>
        /// <param name="fileName">
        /// file path.
        /// </param>
        public void SaveAs(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            // Path.GetExtension finds nothing on a bare name, so "Cells" becomes "Cells" plus the
            // subset extension. A name such as "Plates.v2" already counts as having an extension
            // and is left as it is.
            if (string.IsNullOrEmpty(extension))
            {
                fileName = Path.ChangeExtension(fileName, FeatureSubsetDocument.Extension);
            }

            string directoryName = null;
            directoryName = Path.GetDirectoryName(fileName);

            // A bare file name has no existing folder, so it is placed under My Documents and the
            // subset subfolder. A rooted path whose folder is missing stays unchanged, because
            // Path.Combine restarts at a rooted argument.
            if (!Directory.Exists(directoryName))
            {
                directoryName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                fileName = Path.Combine(directoryName, FeatureSubsetDocumentCollection.SubFolder, fileName);
            }

            this.Core.SaveAs(fileName);
        }

        /// <summary>
        /// Loads the FeatureSubsetDocument.
        /// </summary>
        /// <param name="fileName">
        /// file path.
        /// </param>
        public void Load(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
            {
                fileName = Path.ChangeExtension(fileName, FeatureSubsetDocument.Extension);
            }

            string directoryName = null;
            directoryName = Path.GetDirectoryName(fileName);

            if (!Directory.Exists(directoryName))
            {
                directoryName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                fileName = Path.Combine(directoryName, FeatureSubsetDocumentCollection.SubFolder, fileName);
            }

            bool isExist = false;

            // Documents are compared by Name against the file name with its extension. A document
            // the category already holds is reused without reading the file again, and with
            // several matches the last one wins because the loop does not stop.
            foreach (FeatureSubsetDocument doc in ApplicationDocumentManager.Instance.Categories[Application.DocumentCategories.FeatureSubsets])
            {
                if (doc.Name == Path.GetFileName(fileName))
                {
                    this.featureSubsetDocument = doc;
                    isExist = true;
                }
            }

            if (!isExist)
            {
                // The file is opened before the document is added, so if Open throws, the category
                // is left untouched.
                this.featureSubsetDocument = new FeatureSubsetDocument();
                this.Core.Open(fileName);
                ApplicationDocumentManager.Instance.Categories[Application.DocumentCategories.FeatureSubsets].Add(this.Core);
            }
        }

        /// <summary>
        /// Rename a featureSubsetDocument.
        /// </summary>
        /// <param name="newFileName">path of the new FeatureSubsetDocument.</param>
        public void Rename(string newFileName)
        {
            // A document without a file has nothing on disk to rename, so the rename becomes a
            // first save under the new name.
            if (this.Core.FileInfo == null)
            {
                this.SaveAs(newFileName);
            }
            else
            {
                string extension = Path.GetExtension(newFileName);
                if (string.IsNullOrEmpty(extension))
                {
                    newFileName = Path.ChangeExtension(newFileName, FeatureSubsetDocument.Extension);
                }

                string directoryName = null;
                directoryName = Path.GetDirectoryName(newFileName);

                if (!Directory.Exists(directoryName))
                {
                    directoryName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                    newFileName = Path.Combine(directoryName, FeatureSubsetDocumentCollection.SubFolder, newFileName);
                }

                // The file is moved first. Name is then set to the new file name with its
                // extension, the form that Load and SetDefaultSetting compare against.
                this.featureSubsetDocument.RenameFile(newFileName);
                this.featureSubsetDocument.Name = Path.GetFileName(newFileName);

                // If the new name equals the current item's name, the current choice is switched
                // to the Default document.
                if (this.featureSubsetDocument.Name == ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets].CurrentItem.Name)
                {
                    this.SetDefaultSetting();
                }
            }
        }

        /// <summary>
        /// Deletes this featureSubsetDocument.
        /// </summary>
        public void Delete()
        {
            // The count covers every document in the category, not only this one, so a category
            // holding a single document refuses any deletion.
            if (ApplicationDocumentManager.Instance.Categories[Application.DocumentCategories.FeatureSubsets].Count <= 1)
            {
                throw new System.ArgumentException("Last Document cannot be deleted.");
            }

            this.Core.DeleteFile(true);

            // After the file is deleted, a document sharing the current item's name hands the
            // current choice to Default.
            if (this.featureSubsetDocument.Name == ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets].CurrentItem.Name)
            {
                this.SetDefaultSetting();
            }
        }

        /// <summary>
        /// Set this document as default.
        /// </summary>
        private void SetDefaultSetting()
        {
            string defaultName = "Default" + FeatureSubsetDocument.Extension;
            // Matching uses "Default" plus the extension. If no such document is in the category,
            // the current item stays as it was.
            foreach (FeatureSubsetDocument featureSubsetDoc in ApplicationDocumentManager.Instance.Categories[Application.DocumentCategories.FeatureSubsets])
            {
                if (featureSubsetDoc.Name == defaultName)
                {
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.FeatureSubsets].CurrentItem = featureSubsetDoc;
                }
            }
        }
    }
}
