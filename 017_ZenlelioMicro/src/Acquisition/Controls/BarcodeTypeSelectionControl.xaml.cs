/*
 * Backs a barcode settings panel: two option lists built from enums are exposed as properties, and
 * the panel's combo boxes bind to them by element name. The All and None buttons set the
 * activation flag of every barcode type shown in the list view.
 */
using System.Windows;

using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// A control for selecting the barcode types to recognize.
	/// </summary>
	public partial class BarcodeTypeSelectionControl : ExtendedUserControl
	{

		#region Private fields

		/// <summary>
		/// Built once per control from the enum's members; the property below returns this same
		/// instance every time.
		/// </summary>
		private MetadataListItemCollection barcodeSettings_ThresholdModes = MetadataListItemCollection.ForEnum(typeof(Zenlelio.Micro.Processing.BarcodeRecognitionThresholdMode));
		private MetadataListItemCollection barcodeSettings_QuietZoneSize = MetadataListItemCollection.ForEnum(typeof(Zenlelio.Micro.Processing.QuietZoneSizeEnum));
		#endregion

		public MetadataListItemCollection BarcodeSettings_ThresholdModes
		{
			get { return barcodeSettings_ThresholdModes; }
		}
		public MetadataListItemCollection BarcodeSettings_QuietZoneSize
		{
			get { return barcodeSettings_QuietZoneSize; }
		}


		#region Constructor

public BarcodeTypeSelectionControl()
		{
			InitializeComponent();
		}
		#endregion

		#region Event handling

		private void ButtonSelectAllClick(object sender, RoutedEventArgs e)
		{
			ChangeAllBarcodeStates(true);
		}

		private void ButtonSelectNoneClick(object sender, RoutedEventArgs e)
		{
			ChangeAllBarcodeStates(false);
		}
		#endregion

		/// <summary>
		/// Every item in the list must be a BarcodeType, because foreach casts each one; an empty
		/// list changes nothing.
		/// </summary>
		private void ChangeAllBarcodeStates(bool newState)
		{
			CoreControls.ExtendedListView positionList = BarcodeTypeList;
			if (null != positionList)
			{
				foreach (BarcodeType type in positionList.Items)
					type.Activation = newState;
			}
		}
	}
}
