/*
 * Intercepts rename and save-as commands so the user is asked for a file name before the command
 * runs again on the main grid with that name. Names are prompted in a loop that accepts only text
 * free of invalid file name characters, and a blank answer cancels. String parameters and all
 * other commands go to the base handler unchanged.
 */
using System;
using Zenlelio.Micro;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Resources;
using System.IO;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interface logic for Image2_5dStoredSeriesControl.xaml.
    /// </summary>
    public partial class Image2_5dStoredSeriesControl : ExtendedUserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Image2_5dStoredSeriesControl"/> class.
        /// </summary>
        public Image2_5dStoredSeriesControl()
        {
            InitializeComponent();
        }

        #region Event handling

        /// <summary>
        /// Returns true when the name holds no character from Path.GetInvalidFileNameChars. passed
        /// is true when such a character is found, hence the negation.
        /// </summary>
        private static bool CheckFileName(string fileName)
        {
            bool passed =
                Path.GetInvalidFileNameChars().Select(ch => fileName.Contains(ch))
                .Any(contained => contained);

            return !passed;
        }

        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string parameter = null;

            // Any string parameter, for any command, goes to the base handler without a prompt.
            if (e.Parameter is string)
            {
                // override base.RoutedCommandExecuted to handle command from menu
                base.RoutedCommandExecuted(sender, e);
            }
            else if (e.Command == DataCategoryControl.RenameCommand)
            {
                FileInfo fileInfo = e.Parameter as FileInfo;
                if (fileInfo != null)
                {
                    parameter = GetNewFileName(fileInfo.Name);
                    // Keeping the unchanged name cancels the rename, as does a blank answer.
                    if (parameter == fileInfo.Name)
                        parameter = null;
                }
            }
            else if (e.Command == DataCategoryControl.SaveAsCommand)
            {
                if (e.Parameter == null)
                {
                    parameter = GetNewFileName(string.Empty);
                }
                else
                {
                    // Each invalid file name character in the suggested name is replaced by a
                    // space, so the prompt opens with a name that passes CheckFileName.
                    var invC = Path.GetInvalidFileNameChars();
                    parameter = new string(e.Parameter.ToString()
                        .ToCharArray()
                        .Select(ch => invC.Contains(ch) ? ' ' : ch)
                        .ToArray());
                    parameter = GetNewFileName(parameter);
                }
            }
            else
            {
                base.RoutedCommandExecuted(sender, e);
            }

            // A null or blank name means the user cancelled. Otherwise the command is executed
            // again on mainGrid with the chosen name as a string.
            if (!string.IsNullOrWhiteSpace(parameter))
            {
                // Execute on the main grid.
                ((RoutedCommand)e.Command).Execute(parameter, mainGrid);
            }

            // Marked handled in every branch, including a cancel.
            e.Handled = true;
        }

        private static string GetNewFileName(string originalFilename)
        {
            String name = originalFilename;
            bool done = false;
            bool empty = false;

            // Repeats until the name is valid or blank, and each retry shows the last entry so it
            // can be corrected. The same rename prompt serves both commands.
            while (!empty && !done)
            {
                name = Dialogs.ShowStringPrompt(System.Windows.Application.Current.MainWindow,
                                             Localizer.Instance.GetString("RenderSeries2.5D_Rename", "Rename series"),
                                             Localizer.Instance.GetString("RenderSeries2.5D_EnterNewName", "Enter the new name"),
                                             name);

                empty = string.IsNullOrWhiteSpace(name);
                done = !empty && CheckFileName(name);
            }

            if (!empty)
            {
                return name;
            }

            return string.Empty;
        }
        #endregion
    }
}
