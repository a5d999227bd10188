/*
 * Hosts a SelectColumnsControl in a dialog window and, when the user confirms, turns the control's
 * column selection into a comma-separated list of column indices. Callers set TableColumns and
 * ColumnSelection before ShowDialog and read ColumnSelection afterwards. Both properties pass
 * straight through to the embedded control, so the window stores nothing itself. The Window
 * attribute key is the same name the view models pass to WindowManager.GetWindow.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Reflection;
using System.Data;

namespace Zenlelio.Micro.Processing.Controls
{
	/// <summary>
	/// Interaction logic for SelectColumnsWindow.xaml
	/// </summary>
	[Window("SelectColumnWindow", true)]
	public partial class SelectColumnsWindow : Window
	{
		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public SelectColumnsWindow()
		{
			InitializeComponent();
			// The control reports its button clicks through this event, and only an OK click does
			// anything in the handler below.
			selectColumnsCtrl.OnButtonClick += new SelectColumnsControl.SelectColumnsControlEventHandler(selectColumnsCtrl_OnButtonClick);
			string titleString = Localizer.Instance.GetString("SelectColumnsWindow_Title", "Select Columns Window default");
			this.Title = titleString;
		}

		#endregion

		#region Event Handling Methods

		/// <summary>
		/// Button 'OK' was clicked in select columns control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		void selectColumnsCtrl_OnButtonClick(object sender, SelectColumnsControlEventArgs args)
		{
			if (args.IsOK)
			{
				List<int> selectedColumnsNumbersList = DataTableHelper.CreateColumnIndicesArray(TableColumns, selectColumnsCtrl.ColumnSelection);
				string selectedColumnNumbers = string.Empty;

				// The indices are joined with commas, with a comma before every entry except the
				// first. For example, [0, 2, 5] becomes "0,2,5", and an empty index list leaves
				// the result empty.
				for (int i = 0; i < selectedColumnsNumbersList.Count; i++)
				{
					if (string.IsNullOrEmpty(selectedColumnNumbers))
					{
						selectedColumnNumbers += selectedColumnsNumbersList[i].ToString();
					}
					else
					{
						selectedColumnNumbers += ",";
						selectedColumnNumbers += selectedColumnsNumbersList[i].ToString();
					}
				}
				ColumnSelection = selectedColumnNumbers;

				// Setting DialogResult makes ShowDialog return true, which the calling view models
				// test before they read ColumnSelection.
				this.DialogResult = true;
				this.Close();
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the TableColumns. 
		/// TableColumns is the the name column list of the table
		/// </summary>
		public DataColumnCollection TableColumns
		{
			get
			{
				return this.selectColumnsCtrl.TableColumns;
			}
			set
			{
				this.selectColumnsCtrl.TableColumns = value;
			}
		}

		/// <summary>
		/// Gets or sets the ColumnSelection. 
		/// ColumnSelection is the result of selected table columns
		/// </summary>
		public string ColumnSelection
		{
			get
			{
				return this.selectColumnsCtrl.ColumnSelection;
			}
			set
			{
				this.selectColumnsCtrl.ColumnSelection = value;
			}
		}
		#endregion
	}
}
