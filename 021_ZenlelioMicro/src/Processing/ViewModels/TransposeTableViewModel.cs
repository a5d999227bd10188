/*
 * Backs the settings screen of the table-transposing function. It reads the current function from
 * the shared FunctionViewModel and reports whether a column choice is possible. It runs a modal
 * column picker, writes a confirmed result back into the function's column selection, and
 * refreshes the availability flag on every update.
 */
using System.Windows.Threading;
using Zenlelio.Micro.Processing.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Reflection;
using System.Windows;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Processing.ViewModels
{
  /// <summary>
  /// viewmodel for the Processing function 'TransposeTable'
  /// </summary>
  [DataContextEntry("TransposeTableViewModel")]
  public class TransposeTableViewModel : FunctionParametersViewModel
  {
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="functionViewModel"></param>
    public TransposeTableViewModel(FunctionViewModel functionViewModel) :
      base(functionViewModel)
    {
    }

    /// <summary>
    /// the processing function which belongs to this viewmodel
    /// </summary>
    public FunctionBase Function
    {
      get { return FunctionViewModel.Function; }
      set { FunctionViewModel.Function = value; }
    }

    /// <summary>
    /// the 'TransposeTable'-function
    /// </summary>
    [CanBeNull]
    TransposeTable TransposeTableFunction
    {
      // Evaluates to null whenever the current function is of some other type.
      get { return Function as TransposeTable; }
    }

    /// <summary>
    /// determines the availablity of the columns button
    /// </summary>
    public bool IsColumnsAvailable
    {
      get
      { 
        // True only when a TransposeTable is loaded and it already has an input table; without an
        // input there are no columns to offer.
        if ((TransposeTableFunction != null) && (TransposeTableFunction.InputTable != null))
          {              
              return true;
          }
        else
        {
          return false;
          }
      }
    }
    /// <summary>
    /// open the "SelectColumnWindow"-Window for columnwise data reduction
    /// </summary>
    public void ColumnSelection()
    {
      SelectColumnsWindow columnWindow = (SelectColumnsWindow)WindowManager.GetWindow("SelectColumnWindow");
      // Only a TableDocument input has columns to offer; any other input type makes the method
      // return before the window is shown.
      TableDocument columns = TransposeTableFunction.InputTable as TableDocument;
      string columnSelection = TransposeTableFunction.ColumnSelection;

      if (columns == null)
        return;
      columnWindow.TableColumns = columns.Columns;
      // The function holds the localized 'All' text for a full selection, while the window expects
      // an empty string for that case, so the value is translated on the way in.
      if (columnSelection.Equals(Localizer.Instance.GetString("JoinTableColumns_All", "All")))
        columnWindow.ColumnSelection = string.Empty;
      else
        columnWindow.ColumnSelection = columnSelection;
      columnWindow.Owner = System.Windows.Application.Current.MainWindow;
      // The main window stays disabled while the modal dialog is open and is enabled again once it
      // closes.
      System.Windows.Application.Current.MainWindow.IsEnabled = false;
      bool retVal=false;
      retVal = (bool)columnWindow.ShowDialog();
      System.Windows.Application.Current.MainWindow.IsEnabled = true;

      // The selection is copied back only when the dialog was confirmed; cancelling leaves the
      // function's selection as it was.
      if (retVal)
        TransposeTableFunction.ColumnSelection = columnWindow.ColumnSelection;

    }


    /// <inheritdoc/>
    protected override void Update()
    {
      // The base refresh and the availability notification are skipped when the current function
      // is not a TransposeTable.
      if (TransposeTableFunction != null)
      {
        base.Update();
        OnPropertyChanged("IsColumnsAvailable");
      }
    }
  }
}
