/*
 * Lists, creates, edits, copies, deletes, imports and exports sample holder templates for the edit
 * provider selected among the plug-ins found through reflection. Each provider gets its own cache
 * entry: a CollectionViewSource grouped by SpecialFolder and the DocumentInfoCollection behind it.
 * RefreshTemplateDocumentInfos fills or refills that entry and announces TemplatesCollectionView,
 * which the UI binds to. Operations that create or change a file refresh the list and then raise
 * TemplateModified with the matching DocumentInfo. That DocumentInfo is found by name among the
 * collection's template files and the workgroup folder. New files go into the collection's
 * subfolder of the user folder, and copy, import and export use shell file operations that allow
 * undo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Data;

using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// Represents the ViewModel of a list of SampleHolder templates.
    /// </summary>
    [DataContextEntry("SampleHolderTemplatesViewModel")]

    public class SampleHolderTemplatesViewModel : ViewModelBase
    {
        /// <summary>
        /// Class 'SampleHolderTemplatesViewModel' constructor.
        /// </summary>
        public SampleHolderTemplatesViewModel()
        {
        }

        #region AddIns

        /// <summary>
        /// Initializes list of available 'SampleHolderTemplateEditProvider' AddIns.
        /// </summary>
        [PlugInHost("SampleHolderTemplateEditProvider")]
        public List<SampleHolderTemplateEditProvider> TemplateEditProviders
        {
            // Plug-ins load on first access. The empty list is created before InitializePlugIns
            // runs with this view model, and after it returns the first entry, if any, becomes the
            // selected provider without a change notification. Later reads return the cached list.
            get
            {
                if (templateEditProviders == null)
                {
                    templateEditProviders = new List<SampleHolderTemplateEditProvider>();

                    AssemblyAttributeReflector.Instance.InitializePlugIns(this);

                    if (templateEditProviders.Count > 0)
                        selectedEditProvider = this.templateEditProviders[0];
                }

                return templateEditProviders;
            }
        }

        #endregion

        #region Properties

        public DocumentInfo SelectedTemplate
        {
            get
            {
                return selectedTemplate;
            }
            set
            {
                if (selectedTemplate != value)
                {
                    selectedTemplate = value;
                    OnPropertyChanged("SelectedTemplate");
                }
            }
        }

        public SampleHolderTemplateEditProvider SelectedEditProvider
        {
            get
            {
                return this.selectedEditProvider;
            }
            set
            {
                if (selectedEditProvider != value)
                {
                    this.selectedEditProvider = value;

                    // TemplatesCollectionView depends on the selected provider, so this second
                    // notification lets bindings switch to the other provider's cached list.
                    OnPropertyChanged("SelectedEditProvider");
                    OnPropertyChanged("TemplatesCollectionView");
                }
            }
        }

        public bool HideEditProviderSelection
        {
            get
            {
                return this.hideEditProviderSelection;
            }
            set
            {
                if (hideEditProviderSelection != value)
                {
                    hideEditProviderSelection = value;

                    OnPropertyChanged("HideEditProviderSelection");
                }
            }
        }

        public ICollectionView TemplatesCollectionView
        {
            get
            {
                // Returns null when no provider is selected. The first read for a provider builds
                // its list through a refresh; after that the cached view is returned until the
                // refresh command or one of the operations below updates it.
                if (this.selectedEditProvider == null || !this.TemplateCategoryInfos.ContainsKey(selectedEditProvider))
                    return null;

                var t = this.TemplateCategoryInfos[selectedEditProvider];

                if (t == null)
                    return null;

                if (t.CollectionView == null)
                    this.RefreshTemplateDocumentInfos();

                return t.CollectionView;
            }
        }

        #endregion

        #region Commands

        public ICommand ImportTemplateCommand
        {
            get
            {
                // Each command is created on first read and the same instance is returned
                // afterwards; none of them has a CanExecute condition.
                if (this.importTemplateCommand == null)
                    this.importTemplateCommand = new RelayCommand(c => this.ImportTemplate());
                return this.importTemplateCommand;
            }
        }

        public ICommand ExportTemplateCommand
        {
            get
            {
                if (this.exportTemplateCommand == null)
                    this.exportTemplateCommand = new RelayCommand(c => this.ExportTemplate());
                return this.exportTemplateCommand;
            }
        }

        public ICommand RefreshTemplatesCommand
        {
            get
            {
                if (this.refreshTemplatesCommand == null)
                    this.refreshTemplatesCommand = new RelayCommand(c => this.RefreshTemplateDocumentInfos());
                return this.refreshTemplatesCommand;
            }
        }

        #endregion

        #region Methods

        public void NewSampleHolderTemplate()
        {
            // Does nothing without a provider. A null template from the provider ends the method
            // without a refresh.
            if (this.selectedEditProvider == null)
                return;

            DocumentBase newTemplate = this.selectedEditProvider.CreateNewSampleHolderTemplate();

            if (newTemplate == null)
                return;

            // The list is refreshed first so that the lookup by name in SetTemplateModified can
            // find the new file.
            this.RefreshTemplateDocumentInfos();
            SetTemplateModified(Path.GetFileNameWithoutExtension(newTemplate.Name));
        }

        /// <summary>
        /// Deletes the selected sample holder template.
        /// </summary>
        public void DeleteSampleHolderTemplate(DocumentInfo documentInfo)
        {
            // Returns early without a provider or when the file is already gone. The file is
            // deleted without undo and the list refreshed. Any open document of the provider's
            // collection whose FileName matches the path, ignoring case, is then removed from the
            // collection.
            if (this.selectedEditProvider == null)
                return;

            if (!File.Exists(documentInfo.FileInfo.FullName))
                return;

            File.Delete(documentInfo.FileInfo.FullName);

            RefreshTemplateDocumentInfos();

            DocumentBase template = GetMatchingTemplate(documentInfo);

            if (template != null)
            {
                this.selectedEditProvider.TemplatesCollection.Remove(template);
            }
        }

        /// <summary>
        /// Edits the selected sample holder template.
        /// </summary>
        public void EditSampleHolderTemplate(DocumentInfo documentInfo)
        {
            // A missing file ends the method. When the provider returns null, the
            // SelectedEditProvider notification is raised so that bound views read the provider
            // again. Otherwise the list is refreshed and TemplateModified is raised for the edited
            // template's name.
            if (!File.Exists(documentInfo.FileInfo.FullName))
                return;

            DocumentBase template = this.selectedEditProvider.EditSampleHolderTemplate(documentInfo);

            if (template == null)
            {
                OnPropertyChanged("SelectedEditProvider");
            }
            else
            {
                RefreshTemplateDocumentInfos();
                SetTemplateModified(Path.GetFileNameWithoutExtension(template.Name));
            }
        }

        /// <summary>
        /// Copies the selected template to the user templates folder.
        /// </summary>
        public DocumentInfo CopySampleHolderTemplate(DocumentInfo documentInfo)
        {
            if (!File.Exists(documentInfo.FileInfo.FullName))
                return null;

            string[] extensions = this.selectedEditProvider.TemplatesCollection.GetSaveFileExtensions();

            // Without save extensions no copy is made and null is returned.
            if (extensions == null || extensions.Length < 1)
                return null;

            string templateName = Path.GetFileNameWithoutExtension(documentInfo.FileInfo.FullName);

            string userTemplatesFolder = UserTemplatesFolder(this.selectedEditProvider.TemplatesCollection);

            string extension = extensions[0];

            string copySuffix = string.Format(CultureInfo.InvariantCulture, " - {0}", Localizer.Instance.GetString("SampleHolderTemplatesViewModel_CopySuffix", "Copy"));

            // Example with template "Plate" and extension ".tpl": the first pass moves index to 1
            // and tries "Plate - Copy.tpl". If that file exists, the next pass moves index to 2
            // and tries "Plate - Copy (2).tpl", then "(3)" and so on, so "(1)" is never used. The
            // localized suffix replaces "Copy".
            int index = 0;

            string newTemplateFileName;

            // Generate a new file name and make sure that we don't overwrite existing templates.
            do
            {
                newTemplateFileName = Path.Combine(userTemplatesFolder, templateName + copySuffix);

                if (index++ > 0)
                    newTemplateFileName += string.Format(CultureInfo.InvariantCulture, " ({0})", index);

                // The collection's first save extension is put on the copy, whatever the extension
                // of the source file.
                newTemplateFileName = Path.ChangeExtension(newTemplateFileName, extension);

            } while (File.Exists(newTemplateFileName));

            ShellFileOperation sfo = new ShellFileOperation();
            sfo.FileOperation = FileOperation.Copy;
            sfo.From = documentInfo.FileInfo.FullName;
            sfo.To = newTemplateFileName;
            sfo.FileOperationFlags = FileOperationFlags.AllowUndo;

            // A false result from the shell copy returns null with no refresh and no
            // TemplateModified.
            if (!sfo.Execute()) return null;

            // SetAttributes replaces the whole attribute set, so read-only or hidden flags carried
            // over from the source are cleared on the copy.
            File.SetAttributes(newTemplateFileName, FileAttributes.Archive);
            RefreshTemplateDocumentInfos();

            string templateFileName = Path.GetFileNameWithoutExtension(newTemplateFileName);

            SetTemplateModified(templateFileName);

            // Returns the DocumentInfo of the copy, or null when it cannot be found by name.
            return GetMatchingDocumentInfo(this.selectedEditProvider.TemplatesCollection, templateFileName);
        }

        public SampleHolderTemplateViewModel CreateNewTemplateViewModel(DocumentInfo templateDocumentInfo)
        {
            if (this.selectedEditProvider == null)
                return null;

            return this.selectedEditProvider.CreateNewTemplateViewModel(templateDocumentInfo);
        }

        public void SaveAsNewTemplate(DocumentBase template, string templateName)
        {
            if (this.selectedEditProvider == null)
                return;

            string[] extensions = this.selectedEditProvider.TemplatesCollection.GetSaveFileExtensions();

            if (extensions == null || extensions.Length < 1)
                return;

            // The name gets the collection's first save extension, for example "Plate" becomes
            // "Plate.tpl". The document is written only if CanSaveAs accepts the path, and the
            // list is refreshed only then.
            string fileName = Path.Combine(UserTemplatesFolder(this.selectedEditProvider.TemplatesCollection), templateName);
            fileName = Path.ChangeExtension(fileName, extensions[0]);

            if (template.CanSaveAs(fileName))
            {
                template.SaveAs(fileName);
                RefreshTemplateDocumentInfos();
            }
        }

        public SampleHolderTemplateEditProvider FindMatchingEditProvider(string name)
        {
            // The first provider whose Name equals the given name exactly is returned. Reading
            // TemplateEditProviders loads the plug-ins if that has not happened yet. Null or empty
            // names and names with no match return null.
            if (!string.IsNullOrEmpty(name))
            {
                foreach (SampleHolderTemplateEditProvider ep in this.TemplateEditProviders)
                {
                    if (ep.Name == name)
                        return ep;
                }
            }

            return null;
        }

        public static string ValidateTemplateName(string templateName, ModifyMode modifyMode, DocumentBase existingTemplate, IDocumentCollection documentCollection)
        {
            // Returns null when the name is acceptable; otherwise it returns the localized message
            // of the first check that fails: empty name, invalid file name character, or a name
            // already in use.
            if (string.IsNullOrEmpty(templateName))
            {
                return Localizer.Instance.GetString("SampleHolderTemplatesViewModel_ValidateTemplateNameNoCharacter", "The file name has to be a least one character long.");
            }

            // Check for invalid chars.
            if (templateName.IndexOfAny(Path.GetInvalidFileNameChars()) > -1)
            {
                return Localizer.Instance.GetString("SampleHolderTemplatesViewModel_ValidateTemplateNameInvalidCharacters", "A file name cannot contain any of the following characters:") + " \\ / : * ? \" < > |";
            }

            DocumentInfo matchingDocumentInfo = GetMatchingDocumentInfo(documentCollection, templateName);

            // Match found, do not create a new template with this name.
            if (matchingDocumentInfo != null)
            {
                // In edit mode a status was found and the template name
                // was modified. Return error code.
                if (modifyMode != ModifyMode.Edit || templateName != Path.GetFileNameWithoutExtension(existingTemplate.Name))
                    return Localizer.Instance.GetString("SampleHolderTemplatesViewModel_FileNameExistsMessage", "The specified file name already exists.");
            }

            return null;
        }

        public static DocumentInfo GetMatchingDocumentInfo(IDocumentCollection documentCollection, string templateName)
        {
            // Compares file name plus extension, ignoring case under the current culture; for
            // example "Plate" with first save extension ".tpl" is compared as "Plate.tpl". Null
            // when the collection has no save extensions.
            string[] extensions = documentCollection.GetSaveFileExtensions();

            if (extensions == null || extensions.Length < 1)
                return null;

            string fileName = templateName;

            if (Path.GetExtension(templateName) != extensions[0])
                fileName += extensions[0];

            DocumentInfoCollection documentInfos = documentCollection.FindTemplateFiles(FindFileModes.NoTemplateFiles);

            foreach (DocumentInfo info in documentInfos)
            {
                if (String.Compare(info.FileInfo.Name, fileName, StringComparison.CurrentCultureIgnoreCase) == 0)
                    return info;
            }

            // When the collection's template files give no match, the Workgroup special folder is
            // searched with the same collection passed in, and the collection is scanned again.
            // Null when neither search matches.
            SpecialFolder[] folders = new SpecialFolder[] { SpecialFolder.WorkgroupData };

            ApplicationEnvironment.Instance.FindFiles(documentCollection.SubFolder, folders, "*", documentCollection.GetLoadFileExtensions(), 
              FindFileModes.NoTemplateFiles, documentInfos);

            foreach (DocumentInfo info in documentInfos)
            {
                if (String.Compare(info.FileInfo.Name, fileName, StringComparison.CurrentCultureIgnoreCase) == 0)
                    return info;
            }

            return null;
        }

        private void ImportTemplate()
        {
            if (this.selectedEditProvider == null)
                return;

            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Examples);
            ofd.Title = Localizer.Instance.GetString("S_Import", "Import") + " - " + this.selectedEditProvider.TemplatesCollection.DocumentType;

            // The filter joins the load extensions with semicolons; for example ".tpl" and ".xml"
            // give "*.tpl;*.xml", shown under the collection's DocumentType.
            string fileFilter = null;

            foreach (string extension in this.selectedEditProvider.TemplatesCollection.GetLoadFileExtensions())
            {
                if (!string.IsNullOrEmpty(fileFilter))
                    fileFilter += ";";

                fileFilter += "*" + extension;
            }

            CommonFileDialogFilterCollection dialogFilter = new CommonFileDialogFilterCollection();
            dialogFilter.Add(new CommonFileDialogFilter(this.selectedEditProvider.TemplatesCollection.DocumentType, fileFilter));

            ofd.Filter = dialogFilter.ToString();

            if (ofd.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
            {
                // The chosen file keeps its own name and is copied into the collection's subfolder
                // of the user folder; a failed copy shows an error. The list is refreshed
                // afterwards whether or not a file was chosen.
                string destFolderName = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.User);
                destFolderName = Path.Combine(destFolderName, this.selectedEditProvider.TemplatesCollection.SubFolder);

                string destFileName = Path.Combine(destFolderName, Path.GetFileName(ofd.FileName));

                ShellFileOperation sfo = new ShellFileOperation();
                sfo.FileOperation = FileOperation.Copy;
                sfo.From = ofd.FileName;
                sfo.To = destFileName;
                sfo.FileOperationFlags = FileOperationFlags.AllowUndo;

                if (!sfo.Execute())
                    ExtendedMessageBox.Show(Localizer.Instance.GetString("S_FileCopyError", "Error while copying the specified file!"), ofd.Title);
            }

            RefreshTemplateDocumentInfos();
        }

        private void ExportTemplate()
        {
            // Needs both a selected provider and a selected template whose file still exists.
            if (this.selectedEditProvider == null || this.selectedTemplate == null)
                return;

            string srcFileName = this.selectedTemplate.FileInfo.FullName;

            if (!File.Exists(srcFileName))
                return;

            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Examples);
            sfd.Title = Localizer.Instance.GetString("S_Export", "Export") + " - " + this.selectedEditProvider.TemplatesCollection.DocumentType;

            string fileFilter = null;

            foreach (string extension in this.selectedEditProvider.TemplatesCollection.GetSaveFileExtensions())
            {
                if (!string.IsNullOrEmpty(fileFilter))
                    fileFilter += ";";

                fileFilter += "*" + extension;
            }

            CommonFileDialogFilterCollection dialogFilter = new CommonFileDialogFilterCollection();
            dialogFilter.Add(new CommonFileDialogFilter(this.selectedEditProvider.TemplatesCollection.DocumentType, fileFilter));

            sfd.Filter = dialogFilter.ToString();
            sfd.FileName = Path.GetFileName(srcFileName);

            if (sfd.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
            {
                // Whatever extension the user types, the exported copy gets the collection's first
                // save extension.
                string destFileName = Path.ChangeExtension(sfd.FileName, this.selectedEditProvider.TemplatesCollection.GetSaveFileExtensions()[0]);

                ShellFileOperation sfo = new ShellFileOperation();
                sfo.FileOperation = FileOperation.Copy;
                sfo.From = srcFileName;
                sfo.To = destFileName;
                sfo.FileOperationFlags = FileOperationFlags.AllowUndo;

                if (!sfo.Execute())
                    ExtendedMessageBox.Show(Localizer.Instance.GetString("S_FileCopyError", "Error while copying the specified file!"), sfd.Title);
            }
        }


        private void RefreshTemplateDocumentInfos()
        {
            // Returns without a change when no provider is selected or the provider has no cache
            // entry.
            if (this.selectedEditProvider == null || !this.TemplateCategoryInfos.ContainsKey(selectedEditProvider))
                return;

            var ti = this.TemplateCategoryInfos[selectedEditProvider];

            if (ti == null)
                return;

            // Each provider's CollectionViewSource is created once and grouped by the DocumentInfo
            // SpecialFolder property.
            if (ti.CollectionViewSource == null)
            {
                ti.CollectionViewSource = new CollectionViewSource();
                ti.CollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription("SpecialFolder"));
            }

            // The first call stores the files that were found and sets them as Source. Later calls
            // pass the same collection to FindTemplateFiles, so the view keeps its source. The
            // view is then reassigned and TemplatesCollectionView announced.
            if (ti.DocumentInfos == null)
            {
                ti.DocumentInfos = this.selectedEditProvider.TemplatesCollection.FindTemplateFiles(FindFileModes.None);
                ti.CollectionViewSource.Source = ti.DocumentInfos;
            }
            else
            {
                this.selectedEditProvider.TemplatesCollection.FindTemplateFiles(FindFileModes.None, ti.DocumentInfos);
            }

            ti.CollectionView = ti.CollectionViewSource.View;
            OnPropertyChanged("TemplatesCollectionView");
        }

        private void SetTemplateModified(string templateName)
        {
            // TemplateModified is raised only when a file with this name is found.
            DocumentInfo matchingDocumentInfo = GetMatchingDocumentInfo(this.selectedEditProvider.TemplatesCollection, templateName);

            if (matchingDocumentInfo != null)
                OnTemplateModified(matchingDocumentInfo);
        }

        private string UserTemplatesFolder(IDocumentCollection documentCollection)
        {
            // Creates the user templates subfolder on first use, so copies and saves have an
            // existing target directory.
            string folder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.User);
            folder = Path.Combine(folder, documentCollection.SubFolder);

            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            return folder;
        }

        private DocumentBase GetMatchingTemplate(DocumentInfo documentInfo)
        {
            // Compares full paths ignoring case; returns null without a provider or when no open
            // document in the collection has that file.
            if (this.selectedEditProvider == null)
                return null;

            foreach (DocumentBase template in this.selectedEditProvider.TemplatesCollection)
            {
                if (StringComparer.OrdinalIgnoreCase.Equals(documentInfo.FileInfo.FullName, template.FileName))
                    return template;
            }

            return null;
        }

        /// <summary>
        /// Carries the DocumentInfo of a template that was just created, copied or edited.
        /// </summary>
        internal class TemplateModifiedEventArgs : EventArgs
        {
            private DocumentInfo modifiedTemplateDocumentInfo;

            public TemplateModifiedEventArgs(DocumentInfo modifiedTemplateDocumentInfo)
            {
                this.modifiedTemplateDocumentInfo = modifiedTemplateDocumentInfo;
            }

            public DocumentInfo ModifiedTemplateDocumentInfo
            {
                get { return this.modifiedTemplateDocumentInfo; }
            }
        }

        internal event EventHandler<TemplateModifiedEventArgs> TemplateModified;

        private void OnTemplateModified(DocumentInfo templateDocumentInfo)
        {
            // Raised only when at least one handler is attached.
            if (this.TemplateModified != null)
                this.TemplateModified(this, new TemplateModifiedEventArgs(templateDocumentInfo));
        }

        #endregion

        #region Fields    

        /// <summary>
        /// Cache for one provider. All three properties stay null until that provider's first
        /// refresh; after it, CollectionView is the view of CollectionViewSource over
        /// DocumentInfos.
        /// </summary>
        private class TemplateCategoryInfo
        {
            public CollectionViewSource CollectionViewSource { get; set; }
            public ICollectionView CollectionView { get; set; }
            public DocumentInfoCollection DocumentInfos { get; set; }
        }

        private Dictionary<SampleHolderTemplateEditProvider, TemplateCategoryInfo> templateCategoryInfos;

        private RelayCommand refreshTemplatesCommand;
        private RelayCommand importTemplateCommand;
        private RelayCommand exportTemplateCommand;

        private List<SampleHolderTemplateEditProvider> templateEditProviders;
        private SampleHolderTemplateEditProvider selectedEditProvider;
        private bool hideEditProviderSelection;
        private DocumentInfo selectedTemplate;

        /// <summary>
        /// Built on first use with one empty entry for each provider, which forces the plug-ins to
        /// load first; entries are looked up by provider instance.
        /// </summary>
        private Dictionary<SampleHolderTemplateEditProvider, TemplateCategoryInfo> TemplateCategoryInfos
        {
            get
            {
                if (templateCategoryInfos == null)
                {
                    templateCategoryInfos = new Dictionary<SampleHolderTemplateEditProvider, TemplateCategoryInfo>();

                    foreach (var ep in this.TemplateEditProviders)
                    {
                        var t = new TemplateCategoryInfo();
                        templateCategoryInfos.Add(ep, t);
                    }
                }

                return templateCategoryInfos;
            }
        }

        #endregion

    }

}
