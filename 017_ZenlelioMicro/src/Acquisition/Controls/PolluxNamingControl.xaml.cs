/*
 * Lets the user edit the image naming rule of the selected scan naming format and import a scan
 * configuration CSV. On load it adds handlers to controlCustomNaming, so its Edit and ItemAdded
 * events reach OnNamingEdit, which acts only for its own controlCustomNaming; unload removes them. That
 * handler strips the predefined Axio Scan entries from the application-wide indexed names and puts
 * the format's own entry into that collection. It then opens the naming options window on that
 * entry, and afterwards copies any changed fields back into the format, saves it and reloads all
 * formats. Importing runs only while ScanManager is idle.
 */
using System.Windows;
using System.Linq;

using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using System;
using System.IO;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.App;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Control for Pollux naming.
  /// </summary>
  [SupportsAdvancedMode(false)]
	public partial class PolluxNamingControl : ExtendedUserControl
	{
    PolluxScanViewModel polluxScanViewModel;
		/// <summary>
		/// Folder of the last imported file, kept for this control's lifetime; null until the first
		/// import, which makes the dialog start in My Documents.
		/// </summary>
		string importDataPath;

		#region Constructor
		public PolluxNamingControl()
		{
			InitializeComponent();
		}
		#endregion

		#region Windows event handling
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
      //register Edit/Add methods for pollux naming control
      controlCustomNaming.AddHandler(Micro.Controls.DataCategoryControl.EditEvent, new RoutedEventHandler(OnNamingEdit));
      // Handlers are attached to this control's own DataCategoryControl; OnNamingEdit still
      // filters by sender.
      controlCustomNaming.AddHandler(Micro.Controls.DataCategoryControl.ItemAddedEvent, new RoutedEventHandler(OnNamingEdit));
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      controlCustomNaming.RemoveHandler(Micro.Controls.DataCategoryControl.EditEvent, new RoutedEventHandler(OnNamingEdit));
      controlCustomNaming.RemoveHandler(Micro.Controls.DataCategoryControl.ItemAddedEvent, new RoutedEventHandler(OnNamingEdit));
    }

    private void OnNamingEdit(object sender, RoutedEventArgs e)
    {
      if (sender is Micro.Controls.DataCategoryControl senderControl)
      {
        if (senderControl.Equals(controlCustomNaming))
        {
          // remove entries:
          this.RemoveAxioScanEntries();

          // Read here rather than cached at load, so the current DataContext is used; it must be a
          // PolluxScanViewModel.
          polluxScanViewModel = DataContext as PolluxScanViewModel;
          //our own index name is already persisted - use copy of it
          IndexedNamesCollection indexNames = ApplicationInfo.Instance.IndexedNames;
          indexNames.Add(polluxScanViewModel.SelectedNamingFormat.PolluxImage);

          System.ComponentModel.ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(indexNames);
          if (null != view)
          {
            // Makes the format's category the current item of the collection's default view, so
            // the naming options window opens with that entry selected.
            view.MoveCurrentTo(indexNames[polluxScanViewModel.SelectedNamingFormat.IndexedNameCategory]);
          }

          ApplicationContext.ShowWindow("NamingOptions");

          //changes in ApplicationInfo.Instance.IndexedNames.ScanImage are reflected in polluxScanViewModel.SelectedNamingFormat now
          if (!polluxScanViewModel.SelectedNamingFormat.EqualIndexedNameData(indexNames[polluxScanViewModel.SelectedNamingFormat.IndexedNameCategory]))
          {
            // Copies only when the edited entry differs from the format; copying every field
            // leaves the format matching the entry the window edited.
            polluxScanViewModel.SelectedNamingFormat.Prefix = indexNames[polluxScanViewModel.SelectedNamingFormat.IndexedNameCategory].Prefix;
            polluxScanViewModel.SelectedNamingFormat.Suffix = indexNames[polluxScanViewModel.SelectedNamingFormat.IndexedNameCategory].Suffix;
            polluxScanViewModel.SelectedNamingFormat.Format = indexNames[polluxScanViewModel.SelectedNamingFormat.IndexedNameCategory].Format;
            polluxScanViewModel.SelectedNamingFormat.CurrentIndex = indexNames[polluxScanViewModel.SelectedNamingFormat.IndexedNameCategory].CurrentIndex;
            polluxScanViewModel.SelectedNamingFormat.NumberOfDigits = indexNames[polluxScanViewModel.SelectedNamingFormat.IndexedNameCategory].NumberOfDigits;
            polluxScanViewModel.SelectedNamingFormat.IsIndexPersisted = indexNames[polluxScanViewModel.SelectedNamingFormat.IndexedNameCategory].IsIndexPersisted;
            polluxScanViewModel.Preview = null; //update displayed/saved image name
            polluxScanViewModel.SelectedNamingFormat.Save();

            //reload All scan rules so we get updated preview at the bottom of DataCategoryControl
            polluxScanViewModel.NamingFormats.Clear();
            polluxScanViewModel.NamingFormats.RefreshFromFileInfos(polluxScanViewModel.NamingFormats.FindDataFiles(FindFileModes.None));
          }
          //situation where Item is added
          this.RemoveAxioScanEntries();

          // Marks the routed event handled, so it stops propagating beyond this handler.
          e.Handled = true;
        }
      }
    }

    private void OnButtonImportData(object sender, RoutedEventArgs e)
    {
      if (ScanManager.Instance.IsIdle)
      {
        Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
        dlg.Title = Localizer.Instance.GetString("PolluxNamingControl_ImportScanConfiguration", "Scan configuration");
        dlg.InitialDirectory = importDataPath == null ? ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.MyDocuments) : importDataPath;
        string csvExtension = ".csv";
        string csvMask = "Import scan configuration file|*" + csvExtension;

        dlg.Filter = new Utilities.CommonFileDialogFilterCollection(csvMask).ToString();

        // ShowDialog returns a nullable bool, so only an explicit OK passes this test; a cancel
        // leaves importDataPath unchanged.
        if (dlg.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
        {
          importDataPath = Path.GetDirectoryName(dlg.FileName);
          ScanManager.Instance.ImportScanData(dlg.FileName);
        }
      }
    }
		#endregion

    /// <summary>
    /// Removes both spellings of the predefined Axio Scan entry from the application-wide
    /// collection, so every user of ApplicationInfo.Instance.IndexedNames loses them; keys not
    /// present are skipped.
    /// </summary>
    internal void RemoveAxioScanEntries()
		{
      // remove the predefined entries:
      string[] entriesToRemove = { @"AxioScanImage", @"Axio Scan Image" };
      IndexedNamesCollection indexNames = ApplicationInfo.Instance.IndexedNames;
      foreach (string key in entriesToRemove)
      {
        // Contains is checked first, so a missing key is never looked up by index.
        if (indexNames.Contains(key))
        {
          IndexedName indexedNameEntry = indexNames[key];

          if (null != indexedNameEntry)
          {
            indexNames.Remove(indexedNameEntry);
          }
        }
      }
    }

  }
}
