/*
 * The form in which the file dialogs of the application are shown: modal to an owner window, starting
 * in the folder last used for the same purpose. That folder is kept in the options under the given
 * key (e.g. "DocumentPath", "ImagePath", "DisplaySettingPath") and updated when the user confirms.
 */
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace Zenlelio.Micro.Utilities
{
    public static class FileDialogExtensions
    {
        /// <summary>
        /// Shows the dialog in the folder stored under folderOptionKey (when the dialog has no initial
        /// folder of its own and the stored one exists); on confirmation stores the chosen file's
        /// folder under that key. Returns the dialog's result.
        /// </summary>
        public static bool? ShowDialog(this FileDialog dialog, Window owner, string folderOptionKey)
        {
            Options options = Options.Instance;
            if (string.IsNullOrEmpty(dialog.InitialDirectory))
            {
                string folder = options.GetValue(folderOptionKey, null);
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    dialog.InitialDirectory = folder;
                }
            }

            bool? result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            if (result == true && !string.IsNullOrEmpty(dialog.FileName))
            {
                string chosenFolder = Path.GetDirectoryName(dialog.FileName);
                if (!string.IsNullOrEmpty(chosenFolder))
                {
                    options.SetValue(folderOptionKey, chosenFolder);
                }
            }

            return result;
        }
    }
}
