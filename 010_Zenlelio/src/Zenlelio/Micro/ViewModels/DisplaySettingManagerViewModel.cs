/*
 * Lists the display-setting documents found on disk, grouped by their SpecialFolder value, and
 * lets the view create, copy, delete and apply them. The source, view and document collection sit
 * together in the private categoryInfo holder. They are built lazily the first time
 * DocumentsCollectionView is read, and later rescans refill the same collection instead of
 * replacing it. Each operation that writes or deletes a file ends with RefreshDocumentsAndNotify,
 * so bound views requery the list. Creating and applying act on the active viewer only when an
 * application context exists and that viewer is an ImageViewModel; copying and deleting act on
 * SelectedDisplaySettingDocument, which the view sets.
 */
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// View model to view saved display setting documents.
    /// </summary>
    [DataContextEntry("DisplaySettingManagerViewModel")]
    public class DisplaySettingManagerViewModel : ViewModelBase
    {
        /// <summary>
        /// Created once and never reassigned in this class, so the null check at the top of
        /// RefreshDocuments does not trip here; its three members start null and are filled by the
        /// first RefreshDocuments call.
        /// </summary>
        private DocumentCategoryInfo categoryInfo = new DocumentCategoryInfo();
        private DocumentInfo selectedDisplaySettingDocument;
        /// <summary>
        /// Performs the file search; every RefreshDocuments call runs FindDataFiles on it again.
        /// </summary>
        private DisplaySettingDocumentCollection displaySettingDocumentCollection = new DisplaySettingDocumentCollection();
        private RelayCommand refreshDocumentsCommand;

        #region class DocumentCategoryInfo

        /// <summary>
        /// Class DocumentCategoryInfo
        /// </summary>
        private class DocumentCategoryInfo
        {
            /// <summary>
            /// Gets or sets the CollectionViewSource.
            /// </summary>
            /// <value>The CollectionViewSource.</value>
            public CollectionViewSource CollectionViewSource { get; set; }

            /// <summary>
            /// Gets or sets the CollectionView.
            /// </summary>
            /// <value>The CollectionView.</value>
            public ICollectionView CollectionView { get; set; }

            /// <summary>
            /// Gets or sets the DocumentInfos.
            /// </summary>
            /// <value>The DocumentInfos.</value>
            public DocumentInfoCollection DocumentInfos { get; set; }
        }

        #endregion

        #region DocumentsCollectionView
        /// <summary>
        /// Gets the collection view of the found display setting documents.
        /// </summary>
        /// <value>The collection view of the found display setting documents.</value>
        public ICollectionView DocumentsCollectionView
        {
            get
            {
                // The first read triggers the scan, so binding to this property is enough to fill
                // the list; later reads return the cached view until a refresh replaces it.
                if (categoryInfo.CollectionView == null)
                {
                    RefreshDocuments();
                }
                return categoryInfo.CollectionView;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the selected display setting document.
        /// </summary>
        /// <value>The selected display setting document.</value>
        public DocumentInfo SelectedDisplaySettingDocument
        {
            get { return selectedDisplaySettingDocument; }
            set
            {
                // Comparison is by reference, so assigning the same DocumentInfo again raises no
                // PropertyChanged.
                if (selectedDisplaySettingDocument != value)
                {
                    selectedDisplaySettingDocument = value;
                    OnPropertyChanged("SelectedDisplaySettingDocument");
                }
            }
        }

        #region RefreshDocumentsCommand

        /// <summary>
        /// Gets the refresh found documents command.
        /// </summary>
        /// <value>The refresh found documents command.</value>
        public ICommand RefreshDocumentsCommand
        {
            get
            {
                // Built on first access and cached; executing it rescans the folders and raises
                // the change for DocumentsCollectionView.
                if (refreshDocumentsCommand == null)
                    refreshDocumentsCommand = new RelayCommand(delegate { RefreshDocumentsAndNotify(); });
                return refreshDocumentsCommand;
            }
        }

        #endregion

        #region NewDisplaySetting

        /// <summary>
        /// Gets a value indicating whether new display setting can be created.
        /// </summary>
        /// <value>
        /// <c>true</c> if can create new display settings; otherwise, <c>false</c>.
        /// </value>
        public static bool CanNewDisplaySetting
        {
            // Static, so it can be evaluated without an instance. It is true only when an
            // application context exists and the active viewer is an ImageViewModel. It is false
            // when no context exists or when the viewer is some other kind or null.
            get
            {
                if (ApplicationContext.Current != null)
                {
                    var result = DocumentContainerArea.Instance.CurrentDocumentViewer as ImageViewModel;
                    if (result != null)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Save display setting of the current image.
        /// </summary>
        public void NewDisplaySetting()
        {
            if (ApplicationContext.Current != null)
            {
                // The export itself happens in the image view model; when there is no image viewer
                // nothing is written, yet the list is still rescanned below.
                var result = DocumentContainerArea.Instance.CurrentDocumentViewer as ImageViewModel;
                if (result != null)
                    result.ExportDisplaySetting();
            }
            RefreshDocumentsAndNotify();
        }

        #endregion

        #region SaveDisplaySettingAs

        /// <summary>
        /// Save as display setting of selected version.
        /// </summary>
        public void SaveDisplaySettingAs(string saveAsFileName)
        {
            // With no selection the method returns before copying anything, so no rescan happens
            // either.
            if (selectedDisplaySettingDocument == null)
                return;

            // since easy-wrapped properties don't tell which properties are really written, lets open a new
            // document from selected file and do the modification here.
            var doc = new DisplaySettingDocument();
            // Reads the selected file into a new, separate document object, then SaveAs writes it
            // under saveAsFileName, which the rescan then picks up.
            doc.Open(selectedDisplaySettingDocument.FileInfo.FullName, true);
            // display settings don't need any other process, as they're just strings.  (if needed, do the same way as ImageViewModel.ExportDisplaySetting)
            doc.SaveAs(saveAsFileName);

            RefreshDocumentsAndNotify();
        }

        #endregion

        #region DeleteDisplaySetting

        /// <summary>
        /// Delete selected display setting.
        /// </summary>
        public void DeleteDisplaySetting()
        {
            DocumentInfo documentInfo = this.selectedDisplaySettingDocument;
            // Returns silently when nothing is selected, when FileInfo is missing, or when the
            // file is already gone; none of these cases triggers a rescan.
            if (documentInfo == null || documentInfo.FileInfo == null || !System.IO.File.Exists(documentInfo.FileInfo.FullName))
                return;
            // The rescan after deletion drops the entry from the view;
            // SelectedDisplaySettingDocument is left as it was.
            System.IO.File.Delete(documentInfo.FileInfo.FullName);
            RefreshDocumentsAndNotify();
        }
        #endregion

        #region ApplyDisplaySetting

        /// <summary>
        /// Apply display setting to current image.
        /// </summary>
        /// <param name="documentInfo">The document info.</param>
        public static void ApplyDisplaySetting(DocumentInfo documentInfo)
        {
            // Does nothing without an application context, without an image viewer, or when
            // documentInfo or its FileInfo is null; the false flag is handed to
            // PasteDisplaySettingFromFile unchanged.
            if (ApplicationContext.Current != null)
            {
                var result = DocumentContainerArea.Instance.CurrentDocumentViewer as ImageViewModel;
                if (result != null && documentInfo != null && documentInfo.FileInfo != null)
                    result.PasteDisplaySettingFromFile(documentInfo.FileInfo.FullName, false);
            }
        }

        /// <summary>
        /// Apply display setting to current image.
        /// </summary>
        public void ApplySelectedDisplaySetting()
        {
            // A null selection makes this a no-op through the checks in ApplyDisplaySetting.
            ApplyDisplaySetting(selectedDisplaySettingDocument);
        }

        #endregion

        /// <summary>
        /// Refreshes the found documents.
        /// </summary>
        private void RefreshDocuments()
        {
            if (categoryInfo == null)
            {
                return;
            }
            // The source and its grouping by the SpecialFolder property are created once; the view
            // then shows one group per distinct SpecialFolder value.
            if (categoryInfo.CollectionViewSource == null)
            {
                categoryInfo.CollectionViewSource = new CollectionViewSource();
                categoryInfo.CollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription("SpecialFolder"));
            }
            // The first scan creates the collection and sets it as Source. Later scans pass the
            // existing collection to FindDataFiles to refill, so the source object the view is
            // bound to stays the same.
            if (categoryInfo.DocumentInfos == null)
            {
                categoryInfo.DocumentInfos = displaySettingDocumentCollection.FindDataFiles(FindFileModes.None);
                categoryInfo.CollectionViewSource.Source = categoryInfo.DocumentInfos;
            }
            else
            {
                displaySettingDocumentCollection.FindDataFiles(FindFileModes.None, categoryInfo.DocumentInfos);
            }

            // Re-read after every scan so DocumentsCollectionView always hands out the view
            // belonging to the current source.
            categoryInfo.CollectionView = categoryInfo.CollectionViewSource.View;
        }

        /// <summary>
        /// Refreshes the documents and notify.
        /// </summary>
        private void RefreshDocumentsAndNotify()
        {
            // Rescan first, then notify, so views that requery DocumentsCollectionView on the
            // change see the updated list.
            RefreshDocuments();
            OnPropertyChanged("DocumentsCollectionView");
        }
    }
}
