/*
 * Drives the parameter panel of a JoinTableColumns function, which has two input tables, each with
 * its own column selection. ColumnSelection1 and ColumnSelection2 both go through one private
 * method. That method picks the table and selection for side 1 or 2, fills SelectColumnsWindow
 * from them and shows it modally. On OK it writes the result back to the same side.
 * IsColumnsAvailable1 and IsColumnsAvailable2 report whether each input table exists, and Update
 * raises both.
 */
using System;
using System.Text;

using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// ViewModel for joining table columns
	/// </summary>
	[DataContextEntry("JoinTableColumnsViewModel")]
	public class JoinTableColumnsViewModel : FunctionParametersViewModel
	{
		#region Construction
		/// <summary>
		/// Creates a new instance of JoinTableColumnsViewModel
		/// </summary>
		public JoinTableColumnsViewModel(FunctionViewModel functionViewModel)
			: base(functionViewModel)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets/Sets the JoinTableColumns-Function
		/// </summary>
		public FunctionBase Function
		{
			get { return FunctionViewModel.Function; }
			set { FunctionViewModel.Function = value; }
		}

		/// <summary>
		/// Null when the shared function is not a JoinTableColumns.
		/// </summary>
		JoinTableColumns JoinTableColumnsFunction
		{
			get { return (Function as JoinTableColumns); }
		}

		/// <summary>
		/// Check if columns available for selection
		/// </summary>
		public bool IsColumnsAvailable1
		{
			get
			{
				// check if table is available
				if (JoinTableColumnsFunction != null && JoinTableColumnsFunction.InputTable1 != null)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Check if columns available for selection
		/// </summary>
		public bool IsColumnsAvailable2
		{
			get
			{
				// check if table is available
				if (JoinTableColumnsFunction != null && JoinTableColumnsFunction.InputTable2 != null)
					return true;

				return false;
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Display string in column of specified ColumnSelection-Control.
		/// </summary>
		public void ColumnSelection1()
		{
			// Tag 1 stands for InputTable1 and ColumnSelection1, and tag 2 for the second pair.
			ColumnSelection(1);
		}

		/// <summary>
		/// Display string in column of specified ColumnSelection-Control.
		/// </summary>
		public void ColumnSelection2()
		{
			ColumnSelection(2);
		}

		/// <summary>
		/// Display string in column of specified ColumnSelection-Control.
		/// </summary>
		private void ColumnSelection(int parameterTag)
		{
			// Any tag other than 1 or 2 returns before the dialog window is fetched.
			if (parameterTag != 1 && parameterTag != 2)
				return;

			// get SelectColumnsWindow and show the dialog
			SelectColumnsWindow selectColWin = (SelectColumnsWindow)Zenlelio.Micro.Application.WindowManager.GetWindow("SelectColumnWindow");
			// set table column names
			Zenlelio.Micro.Data.TableDocument tableDoc = null;
			string currentColumnSelection = String.Empty;
			// The table and the current selection come from the same side. For example, tag 2
			// reads InputTable2 and ColumnSelection2.
			if (parameterTag == 1)
			{
				tableDoc = JoinTableColumnsFunction.InputTable1 as Zenlelio.Micro.Data.TableDocument;
				currentColumnSelection = JoinTableColumnsFunction.ColumnSelection1;
			}
			else if (parameterTag == 2)
			{
				tableDoc = JoinTableColumnsFunction.InputTable2 as Zenlelio.Micro.Data.TableDocument;
				currentColumnSelection = JoinTableColumnsFunction.ColumnSelection2;
			}

			// check tableDoc
			if (tableDoc == null)
				return;

			// init the selected table columns string
			selectColWin.TableColumns = tableDoc.Columns;
			// A selection equal to the localized "All" text, under the
			// TableProcessingFunctions_All key, is given to the dialog as an empty selection.
			if (currentColumnSelection.Equals(Localizer.Instance.GetString("TableProcessingFunctions_All", "All")))
				selectColWin.ColumnSelection = String.Empty;
			else
				selectColWin.ColumnSelection = currentColumnSelection;

			selectColWin.Owner = System.Windows.Application.Current.MainWindow;
			// The main window is disabled while the dialog is open and enabled again after it
			// closes, whatever the result.
			System.Windows.Application.Current.MainWindow.IsEnabled = false;

			var isDialogOK = false;

			// Value unwraps the nullable dialog result.
			isDialogOK = selectColWin.ShowDialog().Value;

			System.Windows.Application.Current.MainWindow.IsEnabled = true;

			// apply the new column selection
			if (isDialogOK)
			{
				// The result is written to the side it was read from, so tag 1 never changes
				// ColumnSelection2.
				if (parameterTag == 1)
					JoinTableColumnsFunction.ColumnSelection1 = selectColWin.ColumnSelection;
				else if (parameterTag == 2)
					JoinTableColumnsFunction.ColumnSelection2 = selectColWin.ColumnSelection;
			}
		}
		#endregion

		#region Overrides
		/// <summary>
		/// This method is called to initialize the state of the view model.
		/// </summary>
		protected override void Update()
		{
			// Both availability flags are raised because either input table may have changed.
			if (JoinTableColumnsFunction != null)
			{
				// refresh IsColumnsAvailable
				OnPropertyChanged("IsColumnsAvailable1");
				OnPropertyChanged("IsColumnsAvailable2");

				base.Update();
			}
		}
		#endregion
	}
}
