/*
 * Drives the parameter panel of a StatisticTable function. The parameterless constructor takes the
 * FunctionViewModel of the current processing view model, while the other constructor receives it
 * directly. StatisticTableControl reads Function when this view model becomes its DataContext, so
 * both work on the same function. ColumnSelection runs SelectColumnsWindow modally and on OK
 * writes the chosen columns into the function. Update raises IsColumnsAvailable before the base
 * refresh.
 */
using System;
using System.Text;

using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// ViewModel for statistics of a table
	/// </summary>
	[DataContextEntry("StatisticTableViewModel")]
	public class StatisticTableViewModel : FunctionParametersViewModel
	{
		#region Construction
		/// <summary>
		/// Creates a new instance of StatisticTableViewModel
		/// </summary>
		public StatisticTableViewModel()
			: this(ProcessingViewModelsAccessor.GetCurrent().ProcessingViewModel.FunctionViewModel)
		{
		}

		/// <summary>
		/// Creates a new instance of StatisticTableViewModel
		/// </summary>
		public StatisticTableViewModel(FunctionViewModel functionViewModel)
			: base(functionViewModel)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets/Sets the StatisticTable-Function
		/// </summary>
		public FunctionBase Function
		{
			get { return FunctionViewModel.Function; }
			set { FunctionViewModel.Function = value; }
		}

		/// <summary>
		/// Gets the Function.
		/// </summary>
		[CanBeNull]
		StatisticTable StatisticTableFunction
		{
			// Null when the shared function is not a StatisticTable.
			get { return (Function as StatisticTable); }
		}

		/// <summary>
		/// Check if columns available for selection
		/// </summary>
		public bool IsColumnsAvailable
		{
			get
			{
				// check if table is available
				if (StatisticTableFunction != null && StatisticTableFunction.InputTable != null)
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
			var tableDoc = StatisticTableFunction.InputTable as Data.TableDocument;
			// The table and the selection are both read before the table check, and a missing
			// table returns without showing the dialog.
			var currentColumnSelection = StatisticTableFunction.ColumnSelection;

			// check tableDoc
			if (tableDoc == null)
				return;

			// init the selected table columns string
			selectColWin.TableColumns = tableDoc.Columns;
			// The localized "All" text is handed to the dialog as an empty selection.
			if (currentColumnSelection.Equals(Localizer.Instance.GetString("JoinTableColumns_All", "All")))
				selectColWin.ColumnSelection = String.Empty;
			else
				selectColWin.ColumnSelection = currentColumnSelection;

			selectColWin.Owner = System.Windows.Application.Current.MainWindow;
			// The main window is disabled while the dialog is open and enabled again once
			// ShowDialog returns.
			System.Windows.Application.Current.MainWindow.IsEnabled = false;

			var isDialogOK = false;

			isDialogOK = selectColWin.ShowDialog().Value;

			System.Windows.Application.Current.MainWindow.IsEnabled = true;

			// apply the new column selection
			if (isDialogOK)
			{
				// Only an OK result changes the function's ColumnSelection.
				StatisticTableFunction.ColumnSelection = selectColWin.ColumnSelection;
			}
		}
		#endregion

		#region Overrides
		/// <summary>
		/// This method is called to initialize the state of the view model.
		/// </summary>
		protected override void Update()
		{
			// Nothing is raised or refreshed unless the function is a StatisticTable.
			if (StatisticTableFunction != null)
			{
				// refresh IsColumnsAvailable
				OnPropertyChanged("IsColumnsAvailable");

				base.Update();
			}
		}
		#endregion
	}
}
