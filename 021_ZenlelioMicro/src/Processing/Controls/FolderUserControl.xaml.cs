/*
 * Folder picker control that pairs a text box with a browse button. FolderName is a dependency
 * property that starts at the user's Desktop path, and every change to it is copied into the text
 * box. The browse button opens a folder dialog seeded with the current folder and
 * DialogDescription. A confirmed choice is stored back into FolderName, which updates the text box
 * through the same change callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Processing.Controls
{
  /// <summary>
  /// Interaction logic for FolderUserControl.xaml
  /// </summary>
  public partial class FolderUserControl
  {

    /// <summary>
    /// The dependency property that can be used to bind this control's text property. Default value is <see cref="Environment.SpecialFolder.Desktop"/>.
    /// </summary>
    public static readonly DependencyProperty FolderNameProperty =
      DependencyProperty.Register("FolderName", typeof (string), typeof (FolderUserControl),
      new FrameworkPropertyMetadata(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        OnFolderNameChanged));

    /// <summary>
    /// Contains the text that will appear in the FolderBrowserDialog.
    /// </summary>
    public static readonly DependencyProperty DialogDescriptionProperty =
      DependencyProperty.Register("DialogDescription", typeof(string), typeof(FolderUserControl), new PropertyMetadata(string.Empty));

    /// <summary>
    /// Text that will appear in the FolderBrowserDialog.
    /// </summary>
    public string DialogDescription
    {
      get { return (string)GetValue(DialogDescriptionProperty); }
      set { SetValue(DialogDescriptionProperty, value); }
    }

    public FolderUserControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the folder name.
    /// </summary>
    public string FolderName
    {
      // FolderName binds two-way by default, so a plain binding on it receives the browsed folder
      // without specifying Mode.
      get { return (string)GetValue(FolderNameProperty); }
      set { SetValue(FolderNameProperty, value); }
    }

    /// <summary>
    /// Called when the folder name changs
    /// </summary>
    /// <param name="dependencyObject">the object</param>
    /// <param name="e">event data</param>
    private static void OnFolderNameChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      // Runs for every change of FolderName, whether it comes from a binding or from the browse
      // button, and keeps the text box in step with it.
      var folderUserControl = dependencyObject as FolderUserControl;
      var folderName = (string)e.NewValue;
      folderUserControl.txtBox.Text = folderName;
    }

    /// <summary>
    /// Called when the Browse-Button was clicked. Brings up a <see cref="FolderBrowserDialog"/>.
    /// </summary>
    private void BrowseForFoldersButton_Click(object sender, RoutedEventArgs e)
    {
      var dlg = new FolderBrowserDialog();
      dlg.Description = DialogDescription;
      // The dialog opens on the folder currently held, which is the Desktop path until something
      // else is set.
      dlg.SelectedPath = FolderName;
      // A null dialog result counts as false, so FolderName changes only after a confirmed
      // selection.
      if (dlg.ShowDialog().GetValueOrDefault())
      {
        FolderName = dlg.SelectedPath;
      }
    }
  }
}
