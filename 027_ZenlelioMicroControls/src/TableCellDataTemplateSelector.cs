/*
 * Picks a cell's DataTemplate from how its ZisUiServiceProviderProxy data context answers value
 * queries. Each call looks up fourteen templates by key in the main window's resources. It then
 * probes the proxy in a fixed order (data items, string, int, double) and takes the first kind
 * whose ServiceStatus reports it implemented, falling back to the checkbox template. PreferLabel
 * turns an enabled string cell into a label, and ColorFromDataItem swaps every choice for its
 * Color-prefixed counterpart.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.UI.Service;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.Controls
{
	public class TableCellDataTemplateSelector : DataTemplateSelector
	{
		private bool preferLabel = false;
		public bool PreferLabel{get { return preferLabel;} set{preferLabel = value;}}

		private bool colorFromDataItem = false;
		public bool ColorFromDataItem { get { return colorFromDataItem; } set { colorFromDataItem = value; } }

		public TableCellDataTemplateSelector()
		{
		}
		/// <summary>
		/// A status counts as implemented unless any of the NotImplemented, Reserved or
		/// InvalidIndex flag bits is set, and other bits are ignored; for example, a status with
		/// only SE_Reserved set gives false.
		/// </summary>
		private bool IsImplemented(ServiceStatus status)
		{
			if ((status  & ServiceStatus.SE_NotImplemented) != 0) return false;
			if ((status  & ServiceStatus.SE_Reserved) != 0) return false;
			if ((status  & ServiceStatus.SE_InvalidIndex) != 0) return false;
			return true;
		}

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// FindResource throws when a key cannot be found, and these lookups sit outside the
			// try block, so every key must resolve before any probing happens.
			object resource = System.Windows.Application.Current.MainWindow.FindResource("Edit1");
			DataTemplate myDataTemplate = resource as DataTemplate;

			resource = System.Windows.Application.Current.MainWindow.FindResource("Label1");
			DataTemplate myLabelDataTemplate = resource as DataTemplate;	

			resource = System.Windows.Application.Current.MainWindow.FindResource("Combo1");
			DataTemplate myComboDataTemplate = resource as DataTemplate;	

			resource = System.Windows.Application.Current.MainWindow.FindResource("Check1");
			DataTemplate myCheckDataTemplate = resource as DataTemplate;	

			resource = System.Windows.Application.Current.MainWindow.FindResource("ListBox1");
			DataTemplate myListBoxDataTemplate = resource as DataTemplate;	

			resource = System.Windows.Application.Current.MainWindow.FindResource("IntSpinTextBox1");
			DataTemplate myIntSpinTextBoxDataTemplate = resource as DataTemplate;	

			resource = System.Windows.Application.Current.MainWindow.FindResource("DoubleSpinTextBox1");
			DataTemplate myDoubleSpinTextBoxDataTemplate = resource as DataTemplate;

			resource = System.Windows.Application.Current.MainWindow.FindResource("ColorEdit1");
			DataTemplate myColorDataTemplate = resource as DataTemplate;

			resource = System.Windows.Application.Current.MainWindow.FindResource("ColorLabel1");
			DataTemplate myColorLabelDataTemplate = resource as DataTemplate;

			resource = System.Windows.Application.Current.MainWindow.FindResource("ColorCombo1");
			DataTemplate myColorComboDataTemplate = resource as DataTemplate;

			resource = System.Windows.Application.Current.MainWindow.FindResource("ColorCheck1");
			DataTemplate myColorCheckDataTemplate = resource as DataTemplate;

			resource = System.Windows.Application.Current.MainWindow.FindResource("ColorListBox1");
			DataTemplate myColorListBoxDataTemplate = resource as DataTemplate;

			resource = System.Windows.Application.Current.MainWindow.FindResource("ColorIntSpinTextBox1");
			DataTemplate myColorIntSpinTextBoxDataTemplate = resource as DataTemplate;

			resource = System.Windows.Application.Current.MainWindow.FindResource("ColorDoubleSpinTextBox1");
			DataTemplate myColorDoubleSpinTextBoxDataTemplate = resource as DataTemplate;

			// The container must be a ContentPresenter templated by a ContentControl, and the
			// proxy is read from that control's DataContext; a DataContext of any other type
			// yields no template.
			ContentPresenter myContainer = container as ContentPresenter;
			ContentControl ParentControl = myContainer.TemplatedParent as ContentControl;
			ZisUiServiceProviderProxy uiInfo = ParentControl.DataContext as ZisUiServiceProviderProxy;
			if (uiInfo == null) return null;
			ServiceStatus status;
			try
			{
				// Data items are checked first: a non-empty collection picks the combo template,
				// while an empty or unimplemented one falls through to the string probe.
				DataItems item1 = uiInfo.GetDataItems(out status);
				if (IsImplemented(status))
				{
					if (item1.Count > 0)
					{
						if (ColorFromDataItem) return myColorComboDataTemplate;
						return myComboDataTemplate;
					}
				}
				// Only the status of this call matters and the string is discarded; once strings
				// are implemented the result is always edit or label, so int and double are never
				// probed.
				uiInfo.GetStringValue(out status);
				if (IsImplemented(status))
				{
					// Editable only when the proxy is enabled and PreferLabel is off; for example,
					// IsEnabled true with PreferLabel true still gives the label template.
					if (uiInfo.IsEnabled && !preferLabel)
					{
						if (ColorFromDataItem)
							return myColorDataTemplate;
						return myDataTemplate;
					}
				    else
					{
						if (ColorFromDataItem) return myColorLabelDataTemplate;
						return myLabelDataTemplate;
					}
				}
				// A proxy implementing both int and double gets the int spin template, because int
				// is probed first.
				uiInfo.GetIntValue(out status);
				if (IsImplemented(status))
				{
					if (ColorFromDataItem)return myColorIntSpinTextBoxDataTemplate;
					return myIntSpinTextBoxDataTemplate;
				}
				uiInfo.GetDoubleValue(out status);
				if (IsImplemented(status))
				{
					if(this.colorFromDataItem)return myColorDoubleSpinTextBoxDataTemplate;
					return myDoubleSpinTextBoxDataTemplate;
				}
				// Reached when no probe reports implemented, so the checkbox is the default for
				// every remaining kind.
				if (ColorFromDataItem) return myColorCheckDataTemplate;
				return myCheckDataTemplate;
			}
			catch
			{
			}
			// Reached only when a proxy call throws; the exception is swallowed and no template is
			// returned.
			return null;
		}
	}
}
