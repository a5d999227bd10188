/*
 * Code-behind for a dialog that lists saved hardware setting documents and adds the selected ones
 * to the active experiment's hardware settings pool. The Add button adds and closes; a left
 * double-click on an item adds but leaves the dialog open; Cancel closes without change. Each
 * selected file is opened as a new HardwareSetting, and a name clash with the pool asks whether to
 * replace the existing entry.
 */
namespace Zenlelio.Micro.Acquisition.Windows
{
	using System;
	using System.Collections;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media.Animation;

	using Zenlelio.Micro.Acquisition.ViewModels;
	using Zenlelio.Micro.Devices;
	using Zenlelio.Micro.Controls;
	using Zenlelio.Micro.Document;
	using Zenlelio.Micro.Localization;
	using Zenlelio.Micro.Reflection;

	/// <summary>
	/// Interaction logic for AddNewHardwareSettingWindow.xaml
	/// </summary>
	[Window("AddNewHardwareSettingWindow", true)]
	public partial class AddNewHardwareSettingWindow : Window
	{
		#region Ctors

		public AddNewHardwareSettingWindow()
		{
			InitializeComponent();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Gets called when the double click event or the button click event is fired.
		/// Adds selected hardware settings to the experiments HardwareSettingsPoll if
		/// they are not already saved.
		/// </summary>
		private void AddHardwareSetting()
		{
			// The active experiment is cast to HardwareExperiment, so this dialog expects a
			// hardware experiment to be active.
			HardwareSettingCollection experimentsPollCollection = 
				((HardwareExperiment)TransactedExperimentViewModel.ActiveExperiment).HardwareSettingsPool;
			
			IList selectedHardwareSettings = this.allSettingsListView.SelectedItems;

			foreach (DocumentInfo documentInfo in selectedHardwareSettings)
			{
				// create a new hardware setting from the document info file
				HardwareSetting newHardwareSetting = new HardwareSetting();
				newHardwareSetting.Open(documentInfo.FileInfo.FullName);

				// change the name
				string HardwareSettingName = newHardwareSetting.Name.Replace(HardwareSetting.Extension, "");
				// Every occurrence of HardwareSetting.Extension is removed from the name before it
				// is compared with the pool.
				newHardwareSetting.Name = HardwareSettingName;

				// check if a hardware setting with this name already exists in the experiments pool 
				// and prompt warning message with the option to replace it
				bool skipSetting = false;
				for (int i = experimentsPollCollection.Count - 1; i >= 0; i--)
				{
					// Names must match exactly, case included; the loop runs backwards and stops
					// at the first hit, so only the last matching pool entry is considered.
					if(experimentsPollCollection[i].Name.Equals(newHardwareSetting.Name, StringComparison.Ordinal))
					{
						string messageText = Localizer.Instance.GetGroupedString("AcquisitionLightPathSettingsControl",
								"HardwareSettingWithSameNameAlreadyExistentMessage", "A hardware setting with the same name already exists in the experiments settings pool.\n\nWould you like to replace the existing setting?");

						string messageTitle = Localizer.Instance.GetGroupedString("AcquisitionLightPathSettingsControl",
								"HardwareSettingWithSameNameAlreadyExistentTitle", "Hardware Setting already Exists");
							
						if(ExtendedMessageBox.Show(messageText, messageTitle,
							MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
						{
							// Yes replaces: the old entry is removed here and the new one is
							// appended at the end of the pool below.
							experimentsPollCollection.RemoveAt(i);
						}
						else
						{
							// No skips this setting; the remaining selected settings are still
							// processed.
							skipSetting = true;
						}

						break;
					}
				}
				if (!skipSetting)
				{
					experimentsPollCollection.Add(newHardwareSetting);
				}
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Adds selected hardware settings to the experiments HardwareSettingsPoll,
		/// if they are not already saved. Closes the window after it.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			// add selected hardware settings to experiments hardware settings pool
			this.AddHardwareSetting();
			
			// close dialog
			this.Close();
		}

		/// <summary>
		/// Adds hardware setting to the experiments HardwareSettingsPoll,
		/// if it is double clicked (with left mouse button)
		/// and if it is not already saved.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Item_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				// add selected hardware settings to experiments hardware settings pool
				this.AddHardwareSetting();
			}

			// The event is marked handled for every mouse button, not only the left one.
			e.Handled = true;
		}

		/// <summary>
		/// Closes Window without changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// close dialog
			this.Close();
		}

		#endregion
	}
}
