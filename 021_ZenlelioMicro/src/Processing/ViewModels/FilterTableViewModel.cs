/*
 * Drives the parameter panel of a FilterTable function with two dialogs: one picks the input
 * table's columns and one edits the filter query. Each dialog starts from the function's current
 * value and is shown modally with the main window disabled. Its result is written back to the
 * function only on OK. IsColumnsAvailable tells the panel whether an input table exists, and
 * Update raises it before the base refresh.
 */
using System;
using System.Text;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// ViewModel for filtering a table
	/// </summary>
	[DataContextEntry("FilterTableViewModel")]
	public class FilterTableViewModel : FunctionParametersViewModel
	{
		#region Construction
		/// <summary>
		/// Creates a new instance of FilterTableViewModel
		/// </summary>
		public FilterTableViewModel(FunctionViewModel functionViewModel)
			: base(functionViewModel)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets/Sets the FilterTable-Function
		/// </summary>
		public FunctionBase Function
		{
			get { return FunctionViewModel.Function; }
			set { FunctionViewModel.Function = value; }
		}

		/// <summary>
		/// Null when the shared function is not a FilterTable.
		/// </summary>
		FilterTable FilterTableFunction
		{
			get { return (Function as FilterTable); }
		}

		/// <summary>
		/// Check if columns available for selection
		/// </summary>
		public bool IsColumnsAvailable
		{
			get
			{
				// check if table is available
				if (FilterTableFunction != null && FilterTableFunction.InputTable != null)
					return true;

				return false;
			}
		}
		#endregion


		#region Methods
		/// <summary>
		/// Display string in column of specified ColumnSelection-Control.
		/// </summary>
		public void ColumnSelection()
		{
			// get SelectColumnsWindow and show the dialog
			SelectColumnsWindow selectColWin = (SelectColumnsWindow)Zenlelio.Micro.Application.WindowManager.GetWindow("SelectColumnWindow");
			// set table column names
			var tableDoc = FilterTableFunction.InputTable as Data.TableDocument;
			// The current selection is read before the table check, and a missing table returns
			// without showing the dialog.
			var currentColumnSelection = FilterTableFunction.ColumnSelection;

			// check tableDoc
			if (tableDoc == null)
				return;

			// init the selected table columns string
			selectColWin.TableColumns = tableDoc.Columns;
			// The localized "All" text is sent to the dialog as an empty selection.
			if (currentColumnSelection.Equals(Localizer.Instance.GetString("JoinTableColumns_All", "All")))
				selectColWin.ColumnSelection = String.Empty;
			else
				selectColWin.ColumnSelection = currentColumnSelection;

			selectColWin.Owner = System.Windows.Application.Current.MainWindow;
			System.Windows.Application.Current.MainWindow.IsEnabled = false;

			var isDialogOK = false;

			// Value unwraps the nullable dialog result, and the main window is enabled again once
			// the dialog closes.
			isDialogOK = selectColWin.ShowDialog().Value;

			System.Windows.Application.Current.MainWindow.IsEnabled = true;

			// apply the new column selection
			if (isDialogOK)
			{
				// The new selection goes straight into the function's ColumnSelection property.
				FilterTableFunction.ColumnSelection = selectColWin.ColumnSelection;
			}
		}

		/// <summary>
		/// Opens FilterExpression Window.
		/// </summary>
		public void FilterExpression()
		{
			// get FilterExpressionWindow and show the dialog
			FilterExpressionWindow filterExprWin = (FilterExpressionWindow)Zenlelio.Micro.Application.WindowManager.GetWindow("FilterExpression");

			filterExprWin.Owner = System.Windows.Application.Current.MainWindow;

			System.Windows.Application.Current.MainWindow.IsEnabled = false;
			// set filter expression
			var tableDoc = FilterTableFunction.InputTable as Data.TableDocument;
			filterExprWin.Table = tableDoc;
			// The dialog gets the input table and starts from the current query, so the user edits
			// the existing expression.
			filterExprWin.FilterExpression = FilterTableFunction.Query;

			var isDialogOK = false;

			isDialogOK = filterExprWin.ShowDialog().Value;

			System.Windows.Application.Current.MainWindow.IsEnabled = true;

			// apply the new filter expression
			if (isDialogOK)
			{
				// On cancel the query keeps its previous value.
				FilterTableFunction.Query = filterExprWin.FilterExpression;
			}
		}
		#endregion

		#region Overrides
		/// <summary>
		/// This method is called to initialize the state of the view model.
		/// </summary>
		protected override void Update()
		{
			// Nothing is raised or refreshed unless the function is a FilterTable.
			if (FilterTableFunction != null)
			{
				// refresh IsColumnsAvailable
				OnPropertyChanged("IsColumnsAvailable");

				base.Update();
			}
		}
		#endregion
	}
}
