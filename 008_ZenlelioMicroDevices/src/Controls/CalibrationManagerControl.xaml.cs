/*
 * Builds and runs the calibration browser. On first read, the Categories getter creates one
 * ListBarItem for each calibration document collection, plus a fixed item for prescan shading
 * definitions. Each item holds a ListView whose GridView columns are built in code.
 * SelectedCategory persists the chosen tab, and the XAML binds the ListBar's SelectedValue to it
 * through each item's Tag. The Update and Delete handlers act on the selected tab's ListView and
 * tell the two kinds of tab apart by its DataContext: a CalibrationDocumentCollection for
 * calibration categories, or a tuple of FindFiles arguments for the prescan folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Devices.Controls
{
	/// <summary>
	/// Interaction logic for CalibrationManagerControl.xaml
	/// </summary>
	public partial class CalibrationManagerControl : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CalibrationManagerControl"/> class.
		/// </summary>
		public CalibrationManagerControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the selected category.
		/// </summary>
		/// <value>
		/// The selected category.
		/// </value>
		public string SelectedCategory
		{
			get
			{
				// null is the default passed in when no value has been stored under
				// "CalibrationManager".
				return InitializationSettings.Instance.GetValue ("CalibrationManager", "SelectedCategory", null);
			}

			set
			{
				// Every tab change in the ListBar writes straight through to the shared
				// InitializationSettings instance, so any control reading SelectedCategory sees
				// the same value.
				InitializationSettings.Instance.SetValue ("CalibrationManager", "SelectedCategory", value);
			}
		}

		/// <summary>
		/// Filled once by the Categories getter and never rebuilt, so Update and Delete only
		/// refresh list contents, not the set of tabs.
		/// </summary>
		private List<ListBarItem> categories;

		/// <summary>
		/// Gets the categories.
		/// </summary>
		/// <value>
		/// The categories.
		/// </value>
		public List<ListBarItem> Categories
		{
			get
			{
				// The list is built lazily on the binding's first read and returned as is
				// afterwards, so categories added to CalibrationManager later get no tab.
				if (categories == null)
				{
					categories = new List<ListBarItem>();
					foreach (CalibrationDocumentCollection documentCollection in CalibrationManager.Instance.Categories.Values)
					{
                        documentCollection.Update();
						ListBarItem listBarItem = new ListBarItem ();
						listBarItem.VerticalContentAlignment = VerticalAlignment.Stretch;
						// Header and Tag both hold the sub folder name, and Tag is the ListBar's
						// SelectedValuePath, so SelectedCategory stores this sub folder name.
						listBarItem.Header = listBarItem.Tag = documentCollection.SubFolder;
						ListView listView = new ListView ();
						listView.SetBinding (ListView.ItemsSourceProperty, new Binding ("Calibrations"));
						listView.MinWidth = 400;
						Style style = TryFindResource (typeof (ListViewItem)) as Style;
						// Basing the new style on the ListViewItem style found in resources keeps
						// that look; without one found, a plain style is used.
						Style listViewItemStyle = style != null ? new Style (typeof (ListViewItem), style) : new Style (typeof (ListViewItem));
						var binding = new Binding ("Content.Name");
						// With a Self relative source, the path Content.Name reads the Name of the
						// data item shown in the ListViewItem, and that Name becomes the row
						// tooltip.
						binding.RelativeSource = new RelativeSource (RelativeSourceMode.Self);
						listViewItemStyle.Setters.Add (new Setter (ListViewItem.ToolTipProperty, binding));
						listView.ItemContainerStyle = listViewItemStyle;

						// Renders column headers as plain TextBlocks; if the resource is not found
						// the result is null and default header rendering applies.
						DataTemplate cellTemplate = TryFindResource ("cellTemplate") as DataTemplate;

						GridView gridView = new GridView ();
						GridViewColumn gridViewColumn = new GridViewColumn ();
						gridViewColumn.HeaderTemplate = cellTemplate;
						gridViewColumn.Header = "Position";
						gridViewColumn.Width = 100;
						// The fixed columns read through each item's DocumentReference, so items
						// in a calibration tab are expected to carry one.
						gridViewColumn.DisplayMemberBinding = new Binding ("DocumentReference.ComponentIdPosition");
						gridView.Columns.Add (gridViewColumn);
						gridViewColumn = new GridViewColumn ();
						gridViewColumn.HeaderTemplate = cellTemplate;
						gridViewColumn.Header = "Device Name";
						gridViewColumn.Width = 100;
						gridViewColumn.DisplayMemberBinding = new Binding ("DocumentReference.DeviceName");
						gridView.Columns.Add (gridViewColumn);
						gridViewColumn = new GridViewColumn ();
						gridViewColumn.HeaderTemplate = cellTemplate;
						gridViewColumn.Header = "Microscope Name";
						gridViewColumn.Width = 100;
						gridViewColumn.DisplayMemberBinding = new Binding ("DocumentReference.MicroscopeName");
						gridView.Columns.Add (gridViewColumn);
						// Adds one column per triggering property, with the name placed unquoted
						// into an indexer path. For example, property X gives the path
						// DocumentReference.DisplayNames[X].
						foreach (string propertyName in documentCollection.TriggeringComponentIdAndPropertySet)
						{
							gridViewColumn = new GridViewColumn ();
							gridViewColumn.HeaderTemplate = cellTemplate;
							gridViewColumn.Header = propertyName;
							gridViewColumn.Width = 100;
							gridViewColumn.DisplayMemberBinding = new Binding ("DocumentReference.DisplayNames[" + propertyName + "]");
							gridView.Columns.Add (gridViewColumn);
						}
						gridViewColumn = new GridViewColumn ();
						gridViewColumn.HeaderTemplate = cellTemplate;
						gridViewColumn.Header = "Name";
						gridViewColumn.Width = 100;
						gridViewColumn.DisplayMemberBinding = new Binding ("Name");
						gridView.Columns.Add (gridViewColumn);
						gridViewColumn = new GridViewColumn ();
						gridViewColumn.HeaderTemplate = cellTemplate;
						gridViewColumn.Header = "Directory";
						gridViewColumn.Width = 500;
						gridViewColumn.DisplayMemberBinding = new Binding ("FileInfo.Directory");
						gridView.Columns.Add (gridViewColumn);

						listView.View = gridView;

						// The DataContext serves the Calibrations binding above and also marks
						// this ListView as a calibration tab for Update_Click and Delete_Click.
						listView.DataContext = documentCollection;
						documentCollection.Update ();
						listView.ItemsSource = documentCollection.Calibrations;
						listBarItem.Content = listView;
						categories.Add (listBarItem);
					}
					{
						// A fixed tab that is not one of CalibrationManager's categories; choosing
						// it stores "PrescanShadingDefinition" as SelectedCategory.
						ListBarItem listBarItem = new ListBarItem ();
						listBarItem.VerticalContentAlignment = VerticalAlignment.Stretch;
						listBarItem.Header = listBarItem.Tag = "PrescanShadingDefinition";
						ListView listView = new ListView ();
						listView.SetBinding (ListView.ItemsSourceProperty, new Binding ("Calibrations"));
						listView.MinWidth = 400;
						Style style = TryFindResource (typeof (ListViewItem)) as Style;
						Style listViewItemStyle = style != null ? new Style (typeof (ListViewItem), style) : new Style (typeof (ListViewItem));
						var binding = new Binding ("Content.Name");
						binding.RelativeSource = new RelativeSource (RelativeSourceMode.Self);
						listViewItemStyle.Setters.Add (new Setter (ListViewItem.ToolTipProperty, binding));
						listView.ItemContainerStyle = listViewItemStyle;

						DataTemplate cellTemplate = TryFindResource ("cellTemplate") as DataTemplate;

						GridView gridView = new GridView ();
						GridViewColumn gridViewColumn = new GridViewColumn ();
						gridViewColumn.HeaderTemplate = cellTemplate;
						gridViewColumn.Header = "Name";
						gridViewColumn.Width = 300;
						gridViewColumn.DisplayMemberBinding = new Binding ("Name");
						gridView.Columns.Add (gridViewColumn);
						gridViewColumn = new GridViewColumn ();
						gridViewColumn.HeaderTemplate = cellTemplate;
						gridViewColumn.Header = "Directory";
						gridViewColumn.Width = 500;
						gridViewColumn.DisplayMemberBinding = new Binding ("FileInfo.Directory");
						gridView.Columns.Add (gridViewColumn);

						listView.View = gridView;

                        // The search arguments are kept in locals so the same values go both into
                        // the first FindFiles call and into the tuple used for later refreshes.
                        string subFolder = "PrescanShadingDefinition";
                        SpecialFolder[] rootFolders = new SpecialFolder[] { SpecialFolder.UserDocuments };
                        string filePattern = "*";
                        string[] fileExtensions = new string[] { ".czi" };
                        FindFileModes fileNameFindMode = FindFileModes.None;

                        // Initial search for ".czi" files with pattern "*" in the
                        // PrescanShadingDefinition sub folder under MyExperiments.
                        var calibrationFiles = ApplicationEnvironment.Instance.FindFiles(subFolder, rootFolders, filePattern, fileExtensions, fileNameFindMode);
                        // The tuple lets Update and Delete repeat exactly this search, and because
                        // it is not a CalibrationDocumentCollection it also marks this tab as the
                        // prescan tab.
                        listView.DataContext = new Tuple<string, SpecialFolder[], string, string[], FindFileModes>(subFolder, rootFolders, filePattern, fileExtensions, fileNameFindMode);
                        listView.ItemsSource = calibrationFiles;

						listBarItem.Content = listView;
						categories.Add (listBarItem);
					}
				}
				return categories;
			}
		}

		/// <summary>
		/// Refreshes the selected tab; does nothing when no tab is selected or its content is not a
		/// ListView.
		/// </summary>
		private void Update_Click (object sender, RoutedEventArgs e)
		{
			if (categoriesListBar.SelectedContent == null)
			{
				return;
			}
			ListView listView = categoriesListBar.SelectedContent as ListView;
			if (listView == null)
			{
				return;
			}
			CalibrationDocumentCollection calibrationDocumentCollection = listView.DataContext as CalibrationDocumentCollection;
			if (calibrationDocumentCollection == null)
			{
                // Prescan tab: the six-argument FindFiles overload receives the collection already
                // bound to the list, and ItemsSource is left unchanged.
                DocumentInfoCollection documentInfoCollection = listView.ItemsSource as DocumentInfoCollection;
                if (documentInfoCollection != null)
                {
                    var dic = listView.DataContext as Tuple<string, SpecialFolder[], string, string[], FindFileModes>;
                    ApplicationEnvironment.Instance.FindFiles(dic.Item1, dic.Item2, dic.Item3, dic.Item4, dic.Item5, documentInfoCollection );
                }
            }
			else
			{
                // Calibration tab: rescans, then reassigns ItemsSource so the list shows the
                // current Calibrations object.
                calibrationDocumentCollection.Update();
                listView.ItemsSource = calibrationDocumentCollection.Calibrations;
			}
		}

		/// <summary>
		/// Deletes the selected file in the selected tab, then refreshes that tab; returns early
		/// when there is no tab, no ListView or no selected DocumentInfo.
		/// </summary>
		private void Delete_Click (object sender, RoutedEventArgs e)
		{
			if (categoriesListBar.SelectedContent == null)
			{
				return;
			}
			ListView listView = categoriesListBar.SelectedContent as ListView;
			if (listView == null)
			{
				return;
			}
			DocumentInfo documentInfo = listView.SelectedItem as DocumentInfo;
			if (documentInfo == null)
			{
				return;
			}
			CalibrationDocumentCollection calibrationDocumentCollection = listView.DataContext as CalibrationDocumentCollection;
			if (calibrationDocumentCollection == null)
			{
                DocumentInfoCollection documentInfoCollection = listView.ItemsSource as DocumentInfoCollection;
                if (documentInfoCollection != null)
                {
                    // Prescan files are removed through a shell file operation whose flags ask for
                    // no progress display, no confirmation or error dialogs, and allow undo.
                    Win32.ShellFileOperation shellFileOperation = new Win32.ShellFileOperation();
                    shellFileOperation.From = documentInfo.FileInfo.FullName;
                    shellFileOperation.FileOperation = Win32.FileOperation.Delete;
                    shellFileOperation.FileOperationFlags = Win32.FileOperationFlags.Silent | Win32.FileOperationFlags.NoConfirmation | Win32.FileOperationFlags.AllowUndo | Win32.FileOperationFlags.NoConfirmMakingDirectory | Win32.FileOperationFlags.NoErrorUI;
                    shellFileOperation.Execute();
                    // After the delete, the stored search is repeated into the bound collection so
                    // the removed file drops out of the list.
                    var dic = listView.DataContext as Tuple<string, SpecialFolder[], string, string[], FindFileModes>;
                    ApplicationEnvironment.Instance.FindFiles(dic.Item1, dic.Item2, dic.Item3, dic.Item4, dic.Item5, documentInfoCollection);
                }
			}
			else
			{
				// Calibration tab order: delete through the static helper, rescan, rebind, and
				// only then send the calibration-changed request.
				CalibrationDocumentCollection.DeleteCalibration (documentInfo);
				calibrationDocumentCollection.Update ();
                listView.ItemsSource = calibrationDocumentCollection.Calibrations;
				CalibrationManager.Instance.SendCalibrationChangedServiceRequest ();
			}
		}
	}
}
