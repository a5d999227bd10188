/*
 * Handles the show-dye-editor command by collecting the dye editor windows already open and taking
 * one action. With none open, WindowManager shows the first editor, and a hidden editor is shown
 * again. At the limit of two, the first editor is focused. Otherwise a new editor opens, when the
 * command parameter is "Force" or the user agrees, on a user dye collection no open editor is
 * editing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Windows;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Windows
{
    public static class ShowWindowDyeEditor
    {
        public const int MaximumNumberOfDyeEditorWindows = 2;

        public static void ShowDyeEditorExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var openEditors = new List<DyeEditorWindow>();
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                var dyeEditorWindow = window as DyeEditorWindow;
                if (dyeEditorWindow != null)
                    openEditors.Add(dyeEditorWindow);
            }

            // No open dye editor window - display the first one
            if (openEditors.Count == 0)
            {
                WindowManager.Show("DyeEditorWindow");
                return;
            }

            // Open editors, yet none visible - make that one visible
            foreach (var hiddenEditor in openEditors.Where(w => !w.IsVisible))
            {
                // Only the first hidden editor is shown, because the loop returns on its first
                // pass.
                hiddenEditor.Show();
                return;
            }

            // Limit number of dye editor windows
            if (openEditors.Count >= MaximumNumberOfDyeEditorWindows)
            {
                // Bring the first dye editor window to the front, if all others are already open
                openEditors[0].Focus();
                return;
            }

            // At least one open editor is visible already
            // Check if the other dye editors are already editing a new dye
            bool forceOpenDyeEditor = "Force".Equals(e.Parameter);
            // Calling Equals on the literal gives false for a null or non-string parameter. In
            // that case the question is asked, with the first editor as the message box owner.
            if (forceOpenDyeEditor || MessageBoxResult.Yes == ExtendedMessageBox.Show(openEditors[0],
                "A Dye Editor is already open. Would you like to open another one?\r\n"
                + "(Editing the same file in both windows may result in data loss!)",
                "Open another Dye Editor?",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question))
            {
                // Find dye collections that are not being edited already
                var alreadyEditing = new HashSet<System.Guid>(from viewModel in openEditors.Select(editor => editor.DataContext).OfType<DyeEditorViewModel>()
                                                              where viewModel.DataSets != null
                                                              select viewModel.DataSets.Metadata.Identifier);
                // alreadyEditing holds the Identifier of each open editor's DataSets and skips
                // editors without a DyeEditorViewModel or without DataSets. The first non-null
                // user collection whose Identifier is absent is chosen. If every collection is
                // already being edited, FirstOrDefault gives null and the window is created with
                // null.
                var randomDye = DyeManager.Instance.UserDyesCollections.FirstOrDefault(d => d != null && !alreadyEditing.Contains(d.Metadata.Identifier));

                var singleDyeDisplayWindow = new DyeEditorWindow(randomDye);
                singleDyeDisplayWindow.Owner = System.Windows.Application.Current.MainWindow;
                singleDyeDisplayWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The name uses the count of editors open before this one, so with one editor open
                // the new window is named DyeEditorWindow1.
                singleDyeDisplayWindow.Name = "DyeEditorWindow" + openEditors.Count;
                singleDyeDisplayWindow.Show();

                return;
            }

            // None of the above - just bring one dye editor window to the front
            openEditors[0].Focus();
        }
    }
}
