/*
 * Code-behind for the automatic file selection view. It keeps the dimension list's column widths
 * fixed, fills the folder box from a folder dialog, renames the selected image file on disk
 * through an inline edit adorner, and selects a dimension row when a control inside it gets focus.
 * The column widths are recorded the first time a header thumb is dragged, and every later drag
 * snaps the column back to those widths.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.Import;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Win32;

#endregion

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    ///   Interaction logic for AutomaticImageSelectionControl.xaml
    /// </summary>
    public partial class AutomaticImageSelectionControl
    {
        #region Fields

        /// <summary>
        /// Column widths recorded on the first header drag, cut to whole pixels by the int cast;
        /// columns added after that are not in the map and can be resized freely.
        /// </summary>
        private IDictionary<GridViewColumn, int> headerDict;

        #endregion

        #region Constructors

        public AutomaticImageSelectionControl()
        {
            this.InitializeComponent();
            // Passing true means this handler also runs when the column header has already marked
            // DragDelta as handled, so every header thumb drag reaches Thumb_DragDelta.
            this.dimensionsListView.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(this.Thumb_DragDelta), true);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Undoes a column resize as it happens. For example, a column first measured at 120.7 is
        /// stored as 120, and any drag that moves it off 120 sets Width back to 120.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The widths are taken on the first drag rather than in the constructor, once layout
            // has given the columns real ActualWidth values.
            if (this.headerDict == null)
            {
                this.headerDict = new Dictionary<GridViewColumn, int>();
                var gridView = this.dimensionsListView.View as GridView;
                if (gridView != null)
                {
                    foreach (var column in gridView.Columns)
                    {
                        this.headerDict.Add(column, (int)column.ActualWidth);
                    }
                }
            }

            if (e.OriginalSource is Thumb thumb)
            {
                // Only drags that come from a column header's thumb are handled, and only for
                // columns recorded in the map.
                if (thumb.TemplatedParent is GridViewColumnHeader header && this.headerDict.ContainsKey(header.Column))
                {
                    // The two comparisons together mean "not equal", so any change in width is
                    // undone.
                    if (header.Column.ActualWidth < this.headerDict[header.Column] || header.Column.ActualWidth > this.headerDict[header.Column])
                    {
                        //------------------------------
                        // reset the column size
                        //------------------------------
                        header.Column.Width = this.headerDict[header.Column];
                    }
                }
            }
        }

        /// <summary>
        /// The dialog starts in My Documents, or in the folder already typed in the box if it
        /// exists. Only a confirmed choice writes the new path, and cancelling keeps the old text.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog
                                      {
                                          ShowNewFolderButton = false,
                                          Description =
                                              "Choose the directory containing the images to be imported.",
                                          SelectedPath =
                                              ApplicationEnvironment.Instance.GetFolderPath(
                                                  SpecialFolder.UserDocuments)
                                      };
            if (!string.IsNullOrEmpty(this.directoryTextBox.Text) && Directory.Exists(this.directoryTextBox.Text))
            {
                folderBrowserDialog.SelectedPath = this.directoryTextBox.Text;
            }

            if (folderBrowserDialog.ShowDialog() == true)
            {
                this.directoryTextBox.Text = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Places a ComboBoxEditAdorner over the selected file row. Save renames the file on disk
        /// and Cancel only removes the adorner.
        /// </summary>
        private void RenameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var listViewItem = this.fileListView.ItemContainerGenerator.ContainerFromItem(this.fileListView.SelectedItem) as ListViewItem;
            var fileInfo = this.fileListView.SelectedItem as ImageFileInfo;
            // There is nothing to edit when no file is selected or when its row has no generated
            // container.
            if (listViewItem == null || fileInfo == null)
            {
                return;
            }

            // GetAdornerLayer returns null when no adorner layer lies above the row, so the edit
            // cannot be shown.
            var layer = AdornerLayer.GetAdornerLayer(listViewItem);
            if (layer == null)
            {
                return;
            }

            var editAdorner = new ComboBoxEditAdorner(listViewItem);
            editAdorner.Cancel += (s, args) =>
                                  {
                                      layer.Remove(editAdorner);
                                  };
            editAdorner.Save += (s, args) =>
                                {
                                    // The new name is joined to the file's current directory, so
                                    // the file keeps its folder and only its name changes. The
                                    // adorner is removed only after MoveTo returns.
                                    fileInfo.File.MoveTo(Path.Combine(fileInfo.File.Directory.FullName, editAdorner.Text));
                                    layer.Remove(editAdorner);
                                };
            // The validator is attached before Text is set, so the starting name is checked in the
            // same way as typed text.
            editAdorner.TextValidation = ValidateText;
            editAdorner.Text = fileInfo.File.Name;
            layer.Add(editAdorner);
        }

        /// <summary>
        /// Returns an error message for the editor to show, or null when the name is accepted.
        /// </summary>
        private string ValidateText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "The file name must be a least one character long!";
            }

            var editedFileInfo = this.fileListView.SelectedItem as ImageFileInfo;
            // The row being edited is excluded, so keeping its own name passes. For example,
            // renaming "a.tif" to "a.tif" is accepted, but renaming it to "b.tif" fails when
            // another row already shows "b.tif".
            if (this.fileListView.ItemsSource.Cast<ImageFileInfo>()
                .Any(fileInfo => ((fileInfo.File.Name == text) && !ReferenceEquals(fileInfo, editedFileInfo))))
            {
                return "A file with the same name already exists!";
            }

            return null;
        }

        /// <summary>
        /// When a control inside a dimension row gets focus, the enclosing ListViewItem found by
        /// FindAncestor is selected, so the list's selection follows the row being edited.
        /// </summary>
        private void ItemTemplateElementGotFocus(object sender, RoutedEventArgs e)
        {
            var element = sender as DependencyObject;
            var parent = element.FindAncestor<ListViewItem>();
            if (parent != null && !parent.IsSelected)
            {
                parent.IsSelected = true;
                // SelectedItem is also set to the row's data item, so bindings on the list see the
                // same selection.
                this.dimensionsListView.SelectedItem = parent.DataContext;
            }
        }

        #endregion
    }
}
