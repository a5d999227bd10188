/*
 * Opens image files into image documents, saves copies of them and builds file names for
 * measurement exports. Open and the path helpers are static, while Save needs an instance because
 * it may fall back to a save dialog. Save and GetMeasurementExportPath both start from
 * GetDefaultExportPath, which reads the save-location options and falls back to the application's
 * image data folder when the configured folder does not exist.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;
using Application = System.Windows.Application;
namespace Zenlelio.Micro.Processing.ViewModels
{
    public class PhysiologyImageImportExport
    {
        #region Public Methods

        /// <summary>
        /// Returns null for a null, empty or nonexistent path and when opening throws; in the throw
        /// case the message is shown first, so callers only need to check for null.
        /// </summary>
        public static ImageDocument Open(string imageName)
        {
            if (string.IsNullOrEmpty(imageName) || !File.Exists(imageName))
            {
                return null;
            }

            try
            {
                var imageDocument = new ImageDocument();
                imageDocument.Open(imageName);
                return imageDocument;
            }
            catch (Exception exc)
            {
                ExtendedMessageBox.Show(exc.Message);
            }

            return null;
        }

        /// <summary>
        /// The name comes from the Measurement indexed-name generator inside the default export
        /// folder, with the given suffix and the .czm extension.
        /// </summary>
        public static string GetMeasurementExportPath(string suffix)
        {
            var defaultExportPath = GetDefaultExportPath();
            var documentPath =                 ApplicationInfo.Instance.IndexedNames["Measurement"].CreateNewFileName(suffix, string.Empty,defaultExportPath, ".czm", true);
            return documentPath;
        }

        /// <summary>
        /// Returns null when the user cancels or closes the dialog.
        /// </summary>
        public static string GetImportFilePath()
        {
            var dialog = new OpenFileDialog { Multiselect = false };
            var result = dialog.ShowDialog(System.Windows.Application.Current.MainWindow, "DocumentPath");
            if (result.HasValue && result.Value)
            {
                return dialog.FileName;
            }
            return null;
        }
        #endregion

        #region Methods

        public string Save(ImageDocument imageDocument, string suffix)
        {
            if (imageDocument == null)
            {
                return null;
            }

            var defaultExportPath = GetDefaultExportPath();
            ulong free, total, avail;
            // The copy goes to the default folder only when the free-space query succeeds and
            // reports more free space than the document's Size; if the query fails or space is
            // equal or short the user picks the location, so 100 free against a size of 100 goes
            // to the dialog.
            var ret = NativeMethods.GetDiskFreeSpaceEx(defaultExportPath, out free, out total, out avail);
            string documentPath = null;
            if (ret && free > (ulong)imageDocument.Size)
            {
                documentPath =                 ApplicationInfo.Instance.IndexedNames["Image"].CreateNewFileName(suffix, string.Empty, defaultExportPath, ".czi", true);
            }
            else
            {
                documentPath = GetCustomExportPath();
            }
            
            try
            {
                // A cancelled dialog leaves documentPath null, so nothing is saved and null is
                // returned; a failing save shows its message and also returns null.
                if (!string.IsNullOrEmpty(documentPath))
                {
                    imageDocument.SaveCopy(documentPath);
                    return documentPath;
                }
            }
            catch (Exception exc)
            {
                ExtendedMessageBox.Show(exc.Message);
            }

            return null;
        }

        private static string GetDefaultExportPath()
        {
            string defaultExportPath = null;
            if (Options.Instance.GetValue("IsSavePathStandardWindowsFolder", true))
            {
                defaultExportPath =                     Options.Instance.GetValue("ImagePath", string.Empty);
            }
            else
            {
                defaultExportPath = Options.Instance.GetValue("SavingPath", string.Empty);
            }

            // Directory.Exists is false for an empty option value, so an unconfigured path also
            // ends at the Images special folder.
            if (!Directory.Exists(defaultExportPath))
            {
                defaultExportPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Images);
            }
            return defaultExportPath;
        }

        private string GetCustomExportPath()
        {
            var dialog = new SaveFileDialog();
            var filter = new CommonFileDialogFilterCollection();
            FileTypeInfoPool.AddCommonFileFilters(filter, FileTypeUsage.Save,
                                                  new ImageDocument());
            dialog.Filter = filter.ToString();
            dialog.FilterIndex = 0;

            var result = dialog.ShowDialog(System.Windows.Application.Current.MainWindow, "DocumentPath");
            if (result.HasValue && result.Value)
            {
                return dialog.FileName;
            }
            return null;
        }
        #endregion
    }
}
