/*
 * Drives the parameter panel of a CalculateHistogram function: it names the control type that
 * renders the panel, reports whether an input table is there for column selection, and runs the
 * column selection dialog. ColumnSelection fills SelectColumnsWindow with the input table's
 * columns and the current selection, then shows it modally. On OK it stores the result through the
 * parameter named ColumnSelection. Update raises IsColumnsAvailable before the base refresh.
 */
using System;
using System.Linq;
using System.Text;

using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// ViewModel for calculating a histogram of a table
	/// </summary>
	[DataContextEntry("CalculateHistogramViewModel")]
	public class CalculateHistogramViewModel : FunctionParametersViewModel
	{
		#region Construction
		/// <summary>
		/// Creates a new instance of CalculateHistogramViewModel
		/// </summary>
		public CalculateHistogramViewModel(FunctionViewModel functionViewModel)
			: base(functionViewModel)
		{
			Type controlType = typeof(Zenlelio.Micro.Processing.Controls.CalculateHistogramControl);
			// The source string is the assembly's full name and the control type's full name
			// joined by a semicolon.
			this.FunctionParametersControlSource = controlType.Assembly + ";" + controlType;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets/Sets the CalculateHistogram-Function
		/// </summary>
		public FunctionBase Function
		{
			get { return FunctionViewModel.Function; }
			set { FunctionViewModel.Function = value; }
		}

		/// <summary>
		/// Check if columns available for selection
		/// </summary>
		public bool IsColumnsAvailable
		{
			get
			{
				// check if table is available
				if (CalculateHistogramFunction != null && CalculateHistogramFunction.InputTable != null)
					return true;

				return false;
			}
		}

		/// <summary>
		/// Gets the CalculateHistogramFunction.
		/// </summary>
		[CanBeNull]
		protected CalculateHistogram CalculateHistogramFunction
		{
			// Null whenever the shared function is not a CalculateHistogram, which every member
			// below checks first.
			get { return (Function as CalculateHistogram); }
		}
		#endregion


		#region Methods
		/// <summary>
		/// Display string in column of specified ColumnSelection-Control.
		/// </summary>
		public void ColumnSelection()
		{
			if (CalculateHistogramFunction == null)
				return;

			// get SelectColumnsWindow and show the dialog
			SelectColumnsWindow selectColWin = (SelectColumnsWindow)Zenlelio.Micro.Application.WindowManager.GetWindow("SelectColumnWindow");
			// set table column names
			var tableDoc = CalculateHistogramFunction.InputTable as Data.TableDocument;
			var currentColumnSelection = CalculateHistogramFunction.ColumnSelection;

			// check tableDoc
			if (tableDoc == null)
				return;

			// init the selected table columns string
			selectColWin.TableColumns = tableDoc.Columns;
			// The localized "All" text stands for every column and is handed to the dialog as an
			// empty selection; any other value is passed unchanged.
			if (currentColumnSelection.Equals(Localizer.Instance.GetString("JoinTableColumns_All", "All")))
				selectColWin.ColumnSelection = String.Empty;
			else
				selectColWin.ColumnSelection = currentColumnSelection;

			selectColWin.Owner = System.Windows.Application.Current.MainWindow;
			// The main window stays disabled only while the dialog is open and is enabled again
			// whatever the dialog's result.
			System.Windows.Application.Current.MainWindow.IsEnabled = false;

			// Comparing with true turns a null dialog result into false.
			var isDialogOK = selectColWin.ShowDialog() == true;

			System.Windows.Application.Current.MainWindow.IsEnabled = true;

			// get the ColumnSelection parameter and apply the new selection
			var colSelectionParam = Parameters.FirstOrDefault(
				p => p.Name == "ColumnSelection");
			// The result is written through the Parameters entry named ColumnSelection. If no such
			// entry exists, or the dialog was cancelled, nothing changes.
			if (isDialogOK && colSelectionParam != null)
			{
				colSelectionParam.Value = selectColWin.ColumnSelection;
			}
		}
		#endregion

		#region Overrides
		/// <summary>
		/// This method is called to initialize the state of the view model.
		/// </summary>
		protected override void Update()
		{
			if (CalculateHistogramFunction != null)
			{
				// refresh IsColumnsAvailable
				OnPropertyChanged("IsColumnsAvailable");

				base.Update();
			}
		}
		#endregion
	}
}
