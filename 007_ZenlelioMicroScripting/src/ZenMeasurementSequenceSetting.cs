/*
 * Lets a script open, save, rename and delete one saved measurement-sequence program, keeping the
 * InteractiveMeasurementSequences category and its current item consistent. Each caller path gets
 * an extension when it has none, and a path whose folder does not exist is moved under the program
 * subfolder of My Documents. Load first looks for a program the category already holds and only
 * reads the file when none matches. Rename and Delete reset the current choice to the Default
 * program when the affected program was current. Core gives every method a non-null program,
 * creating an empty one when none was set.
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
    /// ZenMeasurementSequenceSetting
    /// </summary>
    public class ZenMeasurementSequenceSetting : StandardOleMarshalObject
    {
        /// <summary>
        /// The interactive measure program.
        /// </summary>
        private InteractiveMeasureProgram interactiveMeasureProgram;

        /// <summary>
        ///  Initializes a new instance of the <see cref="Zenlelio.Micro.Scripting.ZenMeasurementSequenceSetting"/> class.
        /// </summary>
        public ZenMeasurementSequenceSetting()
        {
            // The program is created only after the feature selection manager is initialized.
            // Before that, the field stays null and Name reports an empty string.
            if (FeatureSelectionManager.Instance.IsInitialize)
            {
                this.interactiveMeasureProgram = new InteractiveMeasureProgram();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Zenlelio.Micro.Scripting.ZenMeasurementSequenceSetting"/> class.
        /// </summary>
        /// <param name="interactiveMeasureProgram">The feature InteractiveMeasureProgram.</param>
        public ZenMeasurementSequenceSetting(InteractiveMeasureProgram interactiveMeasureProgram)
        {
            // The given program is stored only when initialization has happened. Otherwise it is
            // dropped, and Core will later create an empty one instead.
            if (FeatureSelectionManager.Instance.IsInitialize)
            {
                this.interactiveMeasureProgram = interactiveMeasureProgram;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Zenlelio.Micro.Scripting.ZenMeasurementSequenceSetting"/> class.
        /// </summary>
        /// <param name="fileName">.mso file name</param>
        public ZenMeasurementSequenceSetting(string fileName)
        {
            // This constructor skips the initialization check and opens the file immediately. It
            // does not add the program to the InteractiveMeasurementSequences category.
            this.interactiveMeasureProgram = new InteractiveMeasureProgram();
            this.interactiveMeasureProgram.Open(fileName);
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                if (this.interactiveMeasureProgram != null)
                {
                    return this.interactiveMeasureProgram.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The Core <see cref="Zenlelio.Micro.Analyzing.InteractiveMeasureProgram"/>.
        /// </summary>
        /// <value>The core <see cref="Zenlelio.Micro.Analyzing.InteractiveMeasureProgram"/></value>
        internal InteractiveMeasureProgram Core
        {
            get
            {
                // Lazy creation guarantees that SaveAs, Load and MeasureSequenceInteractive never
                // see a null program through Core.
                if (this.interactiveMeasureProgram == null)
                {
                    this.interactiveMeasureProgram = new InteractiveMeasureProgram();
                }

                return this.interactiveMeasureProgram;
            }
        }

        /// <summary>
        /// Saves the interactiveMeasureProgram.
        /// </summary>
        public void Save()
        {
            // Without FileInfo, the program has never been written. It is saved as
            // InteractiveMeasureProgram plus the extension, and because that name has no folder,
            // SaveAs moves it into the program subfolder of My Documents.
            if (this.Core.FileInfo != null)
            {
                this.interactiveMeasureProgram.Save();
            }
            else
            {
                this.SaveAs("InteractiveMeasureProgram" + InteractiveMeasureProgram.Extension);
            }
        }

        /// <summary>
        /// Saves the interactiveMeasureProgram under a specific name.
        /// </summary>
        /// <param name="fileName">
        /// file path.
        /// </param>
        public void SaveAs(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            // A name with no extension, such as "Count", gets the program extension appended.
            // "Count.old" is treated as already having one and keeps ".old".
            if (string.IsNullOrEmpty(extension))
            {
                fileName = Path.ChangeExtension(fileName, InteractiveMeasureProgram.Extension);
            }

            string directoryName = null;
            directoryName = Path.GetDirectoryName(fileName);

            // Path.GetDirectoryName yields no existing folder for a bare name, so it is combined
            // with My Documents and the program subfolder. A rooted path in a missing folder comes
            // back unchanged, since Path.Combine starts over at a rooted part.
            if (!Directory.Exists(directoryName))
            {
                directoryName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                fileName = Path.Combine(directoryName, InteractiveMeasureProgramCollection.SubFolder, fileName);
            }

            this.Core.SaveAs(fileName);
        }

        /// <summary>
        /// Loads the InteractiveMeasureProgram.
        /// </summary>
        /// <param name="fileName">
        /// file path.
        /// </param>
        public void Load(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
            {
                fileName = Path.ChangeExtension(fileName, InteractiveMeasureProgram.Extension);
            }

            string directoryName = null;
            directoryName = Path.GetDirectoryName(fileName);

            if (!Directory.Exists(directoryName))
            {
                directoryName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                fileName = Path.Combine(directoryName, InteractiveMeasureProgramCollection.SubFolder, fileName);
            }

            bool isExist = false;

            // Programs are matched by Name against the file name including its extension. A match
            // is adopted as is, without reading the file, and if several match the loop keeps the
            // last.
            foreach (InteractiveMeasureProgram doc in ApplicationDocumentManager.Instance.Categories[Application.DocumentCategories.InteractiveMeasurementSequences])
            {
                if (doc.Name == Path.GetFileName(fileName))
                {
                    this.interactiveMeasureProgram = doc;
                    isExist = true;
                }
            }

            if (!isExist)
            {
                // A fresh program is opened from the file and only then added to the category. If
                // opening fails, nothing is registered.
                this.interactiveMeasureProgram = new InteractiveMeasureProgram();
                this.Core.Open(fileName);
                ApplicationDocumentManager.Instance.Categories[Application.DocumentCategories.InteractiveMeasurementSequences].Add(this.Core);
            }
        }

        /// <summary>
        /// Rename a interactiveMeasureProgram.
        /// </summary>
        /// <param name="newFileName">path of the new InteractiveMeasureProgram.</param>
        public void Rename(string newFileName)
        {
            // A program that has no file yet is simply saved under the new name rather than
            // renamed.
            if (this.Core.FileInfo == null)
            {
                this.SaveAs(newFileName);
            }
            else
            {
                string extension = Path.GetExtension(newFileName);
                if (string.IsNullOrEmpty(extension))
                {
                    newFileName = Path.ChangeExtension(newFileName, InteractiveMeasureProgram.Extension);
                }

                string directoryName = null;
                directoryName = Path.GetDirectoryName(newFileName);

                if (!Directory.Exists(directoryName))
                {
                    directoryName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments);
                    newFileName = Path.Combine(directoryName, InteractiveMeasureProgramCollection.SubFolder, newFileName);
                }

                // The file on disk is renamed before Name is updated to the new file name with its
                // extension, which keeps Name in the form Load compares against.
                this.interactiveMeasureProgram.RenameFile(newFileName);
                this.interactiveMeasureProgram.Name = Path.GetFileName(newFileName);

                // If the renamed program now carries the current item's name, the current choice
                // is moved to the Default program.
                if (this.interactiveMeasureProgram.Name == ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences].CurrentItem.Name)
                {
                    this.SetDefaultSetting();
                }
            }
        }

        /// <summary>
        /// Deletes this interactiveMeasureProgram.
        /// </summary>
        public void Delete()
        {
            // Deletion is refused with ArgumentException whenever the whole category holds one
            // program or fewer, whichever program this is.
            if (ApplicationDocumentManager.Instance.Categories[Application.DocumentCategories.InteractiveMeasurementSequences].Count <= 1)
            {
                throw new System.ArgumentException("Last Document cannot be deleted.");
            }

            this.Core.DeleteFile(true);

            // If the deleted program has the current item's name, the current choice falls back to
            // Default.
            if (this.interactiveMeasureProgram.Name == ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences].CurrentItem.Name)
            {
                this.SetDefaultSetting();
            }
        }

        /// <summary>
        /// Set this document as default.
        /// </summary>
        private void SetDefaultSetting()
        {
            string defaultName = "Default" + InteractiveMeasureProgram.Extension;
            // Only a program named "Default" plus the program extension qualifies. When none
            // exists, the current item keeps its value.
            foreach (InteractiveMeasureProgram interactiveProgram in ApplicationDocumentManager.Instance.Categories[Application.DocumentCategories.InteractiveMeasurementSequences])
            {
                if (interactiveProgram.Name == defaultName)
                {
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences].CurrentItem = interactiveProgram;
                }
            }
        }
    }
}
