/*
 * Base for plug-ins that create and edit one kind of sample holder template; each plug-in exposes
 * its template document collection, an edit control and a view model factory. The shared
 * SaveTemplate handles two cases. It saves an edited template in place and renames its file when
 * the name changed, or it saves a new or copied template into the user's templates folder. In both
 * cases it reopens the file from the collection, so the view model ends up pointing at the
 * document for the final path.
 */
using System.IO;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.ViewModels
{
    public abstract class SampleHolderTemplateEditProvider
    {
        public abstract string Name { get; }

        public abstract string DisplayName { get; }

        public abstract IDocumentCollection TemplatesCollection { get; }

        public abstract System.Windows.FrameworkElement CreateEditControl();

        public abstract SampleHolderTemplateViewModel CreateNewTemplateViewModel(DocumentInfo templateDocumentInfo);

        public abstract DocumentBase CreateNewSampleHolderTemplate();

        public abstract DocumentBase EditSampleHolderTemplate(DocumentInfo documentInfo);

        /// <summary>
        /// Read-only view models and empty names are ignored. In Edit mode the template is saved
        /// before any rename, so its content is kept even when the rename is refused because the
        /// target name already exists.
        /// </summary>
        public static void SaveTemplate(IDocumentCollection documentcollection, SampleHolderTemplateViewModel templateViewModel, string newTemplateName, ModifyMode modifyMode)
        {
            if (templateViewModel.IsReadOnly || string.IsNullOrEmpty(newTemplateName))
                return;

            if (modifyMode == ModifyMode.Edit)
            {
                string oldTemplateName = Path.GetFileNameWithoutExtension(templateViewModel.Template.Name);

                templateViewModel.Template.Save();

                // Rename templateViewModel object.
                if (newTemplateName != oldTemplateName)
                {
                    // Example: renaming to "Plate 96" when the template's file extension is ".tpl"
                    // gives "Plate 96.tpl" in the same directory; a name that already ends in that
                    // extension is not extended again.
                    string fileName = Path.Combine(templateViewModel.Template.FileInfo.DirectoryName, newTemplateName);
                    if (Path.GetExtension(fileName) != templateViewModel.Template.FileInfo.Extension)
                        fileName += templateViewModel.Template.FileInfo.Extension;

                    if (File.Exists(fileName))
                    {
                        ExtendedMessageBox.Show(Localizer.Instance.GetString("SampleHolderTemplatesViewModel_FileNameExistsMessage", "The specified file name already exists."),
                            Localizer.Instance.GetString("SampleHolderTemplatesViewModel_FileNameExistsTitle", "File Exists"));

                        return;
                    }

                    ShellFileOperation sfo = new ShellFileOperation();
                    sfo.FileOperation = FileOperation.Rename;
                    sfo.From = templateViewModel.Template.FileInfo.FullName;
                    sfo.To = fileName;
                    sfo.FileOperationFlags = FileOperationFlags.AllowUndo;

                    // The shell rename allows undo. When Execute returns false, the collection
                    // keeps the template under its old file name.
                    if (sfo.Execute())
                    {
                        // Reload template.
                        documentcollection.Remove(templateViewModel.Template);
                        templateViewModel.Template = documentcollection.Open(fileName);
                    }
                }
            }
            else
            {
                // Modes other than Edit use the collection's first save extension, appended the
                // same way; with no save extensions nothing is saved.
                string fileName = Path.Combine(GetUserTemplatesFolder(documentcollection), newTemplateName);

                string[] saveExtensions = documentcollection.GetSaveFileExtensions();

                if (saveExtensions == null || saveExtensions.Length < 1)
                    return;

                if (Path.GetExtension(fileName) != saveExtensions[0])
                    fileName += saveExtensions[0];

                // The document is written only when CanSaveAs accepts the path, and only then is
                // the view model's template replaced by the reopened file.
                if (templateViewModel.Template.CanSaveAs(fileName))
                {
                    templateViewModel.Template.SaveAs(fileName);

                    // Reload template.
                    templateViewModel.Template = documentcollection.Open(fileName);
                }
            }
        }

        /// <summary>
        /// Returns an empty string unless a derived provider overrides it.
        /// </summary>
        public virtual string GetOptionalInfoText()
        {
            return string.Empty;
        }

        private static string GetUserTemplatesFolder(IDocumentCollection documentcollection)
        {
            // Creates the user templates subfolder on first use, so SaveAs always has an existing
            // target directory.
            string folder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData), documentcollection.SubFolder);

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            return folder;
        }
    }
}
