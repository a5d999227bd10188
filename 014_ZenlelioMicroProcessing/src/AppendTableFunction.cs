/*
 * Appends every cell of an input table document to the rows after the existing rows of an output
 * table document. If the output has no columns yet, it first takes the input's data columns and
 * column views; otherwise every input column must match an output column by name and data type.
 * The host sets InputTable and OutputTable. PreExecuteOverride then rejects missing tables,
 * ExecuteCore copies the cells with output events turned off, and PostExecuteOverride raises a
 * single data-changed notification.
 */
using System;
using System.Data;

using Zenlelio.Micro;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

using Zenlelio.Micro.Processing.Components;



namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Append table function
    /// combines two tables
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionAttribute("AppendTableFunction", "Append table description", FunctionCategory.TableData)]
    public class AppendTableFunction : FunctionBase
    {
        #region Private Fields

        /// <summary>
        /// Set through the InputTable property; a value that is not a TableDocument is stored as
        /// null.
        /// </summary>
        private TableDocument inputTableDoc = null;
        private TableDocument outTableDoc = null;
       #endregion

        #region Constructor

        /// <summary>
        /// Append table function default constructor
        /// </summary>
        public AppendTableFunction()
            : base()
        {
            Metadata.Add(new FunctionPropertyMetadata("InputTable"));
            Metadata.Add(new FunctionPropertyMetadata("OutputTable", null, null));

        }

        #endregion

        #region FunctionProperties

        /// <summary>
        /// InputTable property
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public object InputTable
        {
            get { return this.inputTableDoc; }
            set
            {
                this.inputTableDoc = value as TableDocument;        // could conclude in null value
            }
        }

        /// <summary>
        /// OutputTable property
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public object OutputTable
        {
            get { return this.outTableDoc; }
            set
            {
                this.outTableDoc = value as TableDocument;          // could conclude in null value
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Runs before ExecuteCore and throws ArgumentException, so a missing table stops the job
        /// before the output is touched.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            if (this.inputTableDoc == null)
            {
                throw new ArgumentException("Invalid Input Table parameter value");
            }
            if (this.outTableDoc == null)
            {
                throw new ArgumentException("Invalid parameter value", "Output Table");
            }
        }

        /// <summary>
        /// Encapsulates the post-execution phase of the job function.
        /// </summary>
		protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
            // Output events are off while cells are written, so this single notification lets
            // views pick up all appended rows at once.
            this.outTableDoc.RaiseDataChanged();
        }

        /// <summary>
        /// Encapsulates the execution part of the job function.
        /// </summary>
        protected override void ExecuteCore()
        {
            // Both documents are normally already checked by PreExecuteOverride; this guard only
            // keeps the copy from running if either is null.
            if (this.inputTableDoc == null || this.outTableDoc == null)
            {
                return;
            }

            // disable output document
            bool test1 = false;
            // With events off, the output does not notify on every SetValue during the copy.
            outTableDoc.EnableEvents(false, ref test1);
            try
            {
            // Taken before any copying: input row r goes to output row startRow + r, so with 5
            // existing rows, input row 0 lands in output row 5.
            int startRow = outTableDoc.RowCount;

            // check table structure in case of non-empty output table view
            bool bCorrectStruct;
            if (outTableDoc.ColumnCount > 0)
            {
                // The check runs only when the output already has columns.
                bCorrectStruct = AppendTableFunction.CheckTableStructure(inputTableDoc.Columns, outTableDoc.Columns);
                if (!bCorrectStruct)
                {
                    ExtendedMessageBox.Show(
                        "Input table and output table parameters do not have identical structure",
                        "Append table function", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                    return;
                }
            }
            else
            {
                // just add columns from input table
                this.outTableDoc.TableConfigView.InitColumns(inputTableDoc.Columns);
                // Together with InitColumns above, this gives an empty output the input's data
                // columns and their view settings, so no structure check is needed.
                this.outTableDoc.TableConfigView.InitColumnsView(inputTableDoc.TableConfigView.Columns);
            }

            this.ExecuteInvariant(startRow);
            }
            finally
            {
            bool test2 = false;
            outTableDoc.EnableEvents(true, ref test2);  // enable output document
            }

        }

        /// <summary>
        /// Copies each input cell to the output column of the same name, shifted down by startRow.
        /// Rows are visited from last to first and columns from left to right. Progress counts one
        /// step per cell out of rows × columns. Cancellation is checked once per row, so a
        /// cancelled run keeps the higher rows already written.
        /// </summary>
        private void ExecuteInvariant(int startRow)
        {
            int numRows = this.inputTableDoc.RowCount;
            int numCols = this.inputTableDoc.ColumnCount;

            int iteration = 0;
            int maxIterations = numRows * numCols;

            int newRowIndex;

            // The output column of the same name is looked up once per input column, not per cell.
            int[] outColumnIndices = new int[numCols];
            for (int iCol = 0; iCol < numCols; iCol++)
            {
                outColumnIndices[iCol] = outTableDoc.Columns.IndexOf(inputTableDoc.Columns[iCol].ColumnName);
            }

            for (int iRow = numRows -1; iRow >= 0 ; iRow--)
            {
                if (ExecuteSite.CancellationPending)
                {
                    break;
                }
                for (int iCol = 0; iCol < numCols; iCol++)
                {
                    double p = (double)(iteration / (double)maxIterations);
                    ExecuteSite.SetProgress(iteration++, maxIterations, Name + "...");

                    object temp = inputTableDoc.AccessDataView.GetValue(iRow, iCol);
                    newRowIndex = startRow + iRow;
                    try
                    {
                        // A cell whose SetValue throws is left unwritten, and the copy goes on
                        // with the next column.
                        outTableDoc.AccessDataView.SetValue(newRowIndex, outColumnIndices[iCol], temp);
                    }
                    catch (Exception e)
                    {
                        // skip column
                        continue;
                    }
                }
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Returns true only when both collections exist, have the same count, and every input
        /// column has an output column with the same ColumnName and DataType. Positions are not
        /// compared, so columns A,B against B,A pass.
        /// </summary>
        private static bool CheckTableStructure(DataColumnCollection inputColumns, DataColumnCollection outputColumns)
        {
            if (inputColumns == null || outputColumns == null)
            {
                return false;
            }

            if (inputColumns.Count != outputColumns.Count)
            {
                return false;
            }

            // check column names as well as column types
            for (int i = 0; i < inputColumns.Count; i++)
            {
                bool bColumnFound = false;

                for (int j = 0; j < outputColumns.Count; j++)
                {
                    if (inputColumns[i].ColumnName == outputColumns[j].ColumnName &&
                        inputColumns[i].DataType == outputColumns[j].DataType)
                    {
                        bColumnFound = true;
                        break;
                    }
                }
                if (!bColumnFound)
                {
                    return false;
                }
            }
            return true;
            
        }
        #endregion
    }
}
