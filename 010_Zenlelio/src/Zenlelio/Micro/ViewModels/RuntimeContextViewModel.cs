/*
 * Follows the image document shown in the current document container and offers commands to show
 * its metadata as XML, copy that XML, save the metadata to a file, and copy a focus-position table
 * to the clipboard. The current image is held through a weak reference and refreshed when the
 * current container changes. Generated XML is cached in activeImageXml until the next refresh
 * clears it. Commands that need an image look it up on demand when none is held.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.ViewModels
{
    [DataContextEntry("RuntimeContextViewModel", 0)]
    public class RuntimeContextViewModel : ViewModelBase
    {
        /// <summary>
        /// Held weakly, so this view model does not keep the document reachable; ActiveImage
        /// becomes null once the document is collected.
        /// </summary>
        WeakReference activeImage;
        /// <summary>
        /// Cached result of UpdateXml; it is null after switching images until UpdateXml runs
        /// again.
        /// </summary>
        string activeImageXml;

        public RuntimeContextViewModel()
        {
            // Only container changes update the image; until the first one fires, UpdateXml,
            // SaveAsXmlFile and CopyFocusPositionsToClipboard look it up themselves.
            DocumentContainerArea.Instance.CurrentDocumentContainerChanged += DocumentContainerArea_CurrentDocumentContainerChanged;
            UpdateXmlCommand = new RelayCommand(t => UpdateXml());
            CopyXMLToClipboardCommand = new RelayCommand(t => CopyXMLToClipboard());
            SaveAsXmlFileCommand = new RelayCommand(t => SaveAsXmlFile());
            CopyFocusPositionsToClipboardCommand = new RelayCommand(t => CopyFocusPositionsToClipboard());
        }

        public RelayCommand UpdateXmlCommand { get; private set; }

        public RelayCommand CopyXMLToClipboardCommand { get; private set; }

        public RelayCommand SaveAsXmlFileCommand { get; private set; }

        public RelayCommand CopyFocusPositionsToClipboardCommand { get; private set; }

        public bool IsActiveImageAvailable
        {
            // True once any image was recorded, even if ActiveImage has since become null.
            get { return activeImage != null; }
        }

        public ImageDocument ActiveImage
        {
            get
            {
                return activeImage == null ? null : activeImage.Target as ImageDocument;
            }
        }

        public bool IsActiveImageXmlAvailable
        {
            get { return !string.IsNullOrEmpty(activeImageXml); }
        }

        public string ActiveImageXml
        {
            get { return activeImageXml; }
        }

        private void UpdateXml()
        {
            // Covers a view model created while a document was already open, before any change
            // event has fired.
            if (ActiveImage == null)
                UpdateActiveImage();
            ImageDocument image = ActiveImage;
            if (image != null)
            {
                //Note: image.Metadata is not "HetrosProof" (that is, it may have unsupported dimensions), because these entries should
                //      be viewable in the metadata window.
                image.Metadata.SynchronizeFrom(image);
                // Serialized with "Metadata" as the root name, after the sync above, so the text
                // reflects the image's current state.
                activeImageXml = image.Metadata.GetXmlString("Metadata");
                OnPropertyChanged("ActiveImageXml");
            }
            // Raised even when no image exists, so bound controls refresh either way.
            OnPropertyChanged("IsActiveImageXmlAvailable");
        }

        private void CopyXMLToClipboard()
        {
            // Nothing is copied before UpdateXml has produced text.
            if(!string.IsNullOrEmpty(activeImageXml))
                Clipboard.SetText(activeImageXml);
        }

        private void SaveAsXmlFile()
        {
            if (ActiveImage == null)
                UpdateActiveImage();
            var image = ActiveImage;
            if (image == null)
                return;

            var sfd = new SaveFileDialog();
            if (image.FileInfo != null)
            {
                sfd.InitialDirectory = image.FileInfo.DirectoryName;
                // Proposes the image's own folder and base name; the filter supplies the .xml
                // extension.
                sfd.FileName = System.IO.Path.GetFileNameWithoutExtension(image.FileInfo.Name);
            }
            else
            {
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                // Without a file on disk, the dialog starts in the user's Pictures folder.
                sfd.FileName = "*.xml";
            }
            sfd.Title = "Save CZI Metadata in XML file";
            sfd.Filter = "XML document|*.xml";
            if (sfd.ShowDialog() == true)
            {
                // Writes image.Metadata as it currently stands, independent of the cached
                // ActiveImageXml text.
                image.Metadata.SaveToXmlFile("Metadata", sfd.FileName);
            }
        }

        private void CopyFocusPositionsToClipboard()
        {
            if (ActiveImage == null)
                UpdateActiveImage();
            ImageDocument image = ActiveImage;
            if (image != null)
            {
                var sb = new StringBuilder();
                sb.Append("Focus Positions in nm");
                int startM = image.Bounds.StartM;
                // Adds one header column per M index starting at StartM; for example, StartM 0 and
                // SizeM 3 give "M = 0", "M = 1" and "M = 2", separated by tabs.
                for (int i = 0, m = image.Bounds.SizeM, j = startM; i < m; j++, i++)
                {
                    sb.AppendFormat("\tM = {0}", j);
                }
                sb.Append("\r\n");
                // Each accessor from the 2D split becomes one row of the table.
                var accessors = image.CreateAccessor().Split2d();
                foreach (var accessor in accessors)
                {
                    var bounds = accessor.Bounds.Clone();
                    // M is marked not valid on the cloned bounds before they are printed as the
                    // row label, leaving the accessor's own bounds untouched.
                    bounds.ValidM = false;
                    sb.AppendFormat("{0}", bounds);
                    var subBlocks = accessor.GetSubBlocks(null, 1d, 0.0001);
                    // Sorting by StartM lines the sub-blocks up with the M columns.
                    subBlocks = new ImageSubBlockCollection{ from b in subBlocks orderby b.Bounds.StartM select b};
                    int startM2 = 0;
                    foreach (var subBlock in subBlocks)
                    {
                        // startM2 advances once per sub-block, so a cell is filled only while the
                        // k-th sorted sub-block has M = StartM + k; otherwise an empty cell keeps
                        // the columns aligned.
                        if (startM2 + startM == subBlock.Bounds.StartM)
                        {
                            // Called before the sub-block's Metadata is read.
                            subBlock.BeginImageMetadataAccess();
                            sb.AppendFormat("\t{0:N2}", subBlock.Metadata.FocusPosition);
                        }
                        else
                        {
                            sb.Append("\t");
                        }
                        ++startM2;
                    }
                    sb.Append("\r\n");
                }
                string str = sb.ToString();
                // Tab and CRLF separators let the text paste into spreadsheets as a table.
                Clipboard.SetText(str);
            }
        }

        private void DocumentContainerArea_CurrentDocumentContainerChanged(object sender, EventArgs e)
        {
            UpdateActiveImage();
        }

        private void UpdateActiveImage()
        {
            // Does nothing without an application context or a current container, so the previous
            // image stays.
            if (ApplicationContext.Current == null || DocumentContainerArea.Instance.CurrentDocumentContainer == null)
                return;
            ImageDocument image = DocumentContainerArea.Instance.CurrentDocumentContainer.Document as ImageDocument;
            // A non-image document leaves the previous image and its XML in place.
            if (image != null)
            {
                activeImage = new WeakReference(image);
                // The cached XML belongs to the previous image, so it is cleared and all four
                // bound properties are notified.
                activeImageXml = null;
                OnPropertyChanged("ActiveImage");
                OnPropertyChanged("ActiveImageXml");
                OnPropertyChanged("IsActiveImageAvailable");
                OnPropertyChanged("IsActiveImageXmlAvailable");
            }
        }
    }
}
