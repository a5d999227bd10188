/*
 * Appends the rows of a second table after the rows of a first table into a separate output table,
 * once both have the same set of column names and types. The three table documents come in through
 * the properties. PreExecuteOverride rejects any that is missing, ExecuteCore builds the column
 * layout and copies cell by cell, and PostExecuteOverride then announces the change on the output.
 * The copy reports progress per cell and stops at a row boundary when cancellation is requested.
 */
using System;
using System.Data;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    [Function("JoinTableRows", "Join table rows (tables with same structure", FunctionCategory.Table)]
    public class JoinTableRows : FunctionBase
    {
        /// <summary>
        /// Each setter keeps only a TableDocument, so any other object assigned to a property ends
        /// up as null here and is rejected before execution.
        /// </summary>
        private TableDocument inputTableDoc1;
        private TableDocument inputTableDoc2;
        private TableDocument outTableDoc;

        public JoinTableRows()
            : base()
        {
            Metadata.Add(new FunctionPropertyMetadata("InputTable1"));
            Metadata.Add(new FunctionPropertyMetadata("InputTable2"));
            Metadata.Add(new FunctionPropertyMetadata("OutputTable", null, null));
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public object InputTable1
        {
            set { this.inputTableDoc1 = value as TableDocument; }
            get { return inputTableDoc1; }
        }

        [FunctionProperty(FunctionPropertyCategories.InputImage)]
        public object InputTable2
        {
            set { this.inputTableDoc2 = value as TableDocument; }
            get { return inputTableDoc2; }
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public object OutputTable
        {
            set { this.outTableDoc = value as TableDocument; }
            get { return outTableDoc; }
        }

        /// <summary>
        /// Rejects a missing input or output table with an ArgumentException that says which one is
        /// missing.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            if (this.inputTableDoc1 == null)
            {
                throw new ArgumentException("Invalid Input Table 1 parameter value");
            }
            if (this.inputTableDoc2 == null)
            {
                throw new ArgumentException("Invalid Input Table 2 parameter value");
            }
            if (this.outTableDoc == null)
            {
                throw new ArgumentException("Invalid parameter value", "Output Table");
            }
        }

        /// <summary>
        /// The output's change notification is raised once, after execution, rather than during the
        /// cell-by-cell copy.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();

            outTableDoc.RaiseDataChanged();
        }

        protected override void ExecuteCore()
        {
            if (this.inputTableDoc1 == null || this.inputTableDoc2 == null || this.outTableDoc == null)
            {
                return;
            }

            // Identity of the document objects is compared, not content, so an output that is a
            // different object with identical data is accepted.
            if (ReferenceEquals(this.inputTableDoc1, this.outTableDoc) || ReferenceEquals(this.inputTableDoc2, this.outTableDoc))
            {
                throw new TableProcessingException(Localizer.Instance.GetGroupedString("TableProcessingFunctions", "JoinTableRowsInputAndOutputTableShouldNotBeSame"));
            }

            // Event raising on the output is switched off for the bulk copy and switched on again
            // at the end of this method, including after a cancelled copy or an error.
            bool wasEnabled = true;
            this.outTableDoc.EnableEvents(false, ref wasEnabled);
            try
            {
                // An empty first input takes the column definitions and view settings of the second
                // input, which changes input 1 itself; this lets an empty table be joined with a
                // populated one.
                if (this.inputTableDoc1.ColumnCount == 0)
                {
                    this.inputTableDoc1.TableConfigView.InitColumns(this.inputTableDoc2.Columns);
                    this.inputTableDoc1.TableConfigView.InitColumnsView(this.inputTableDoc2.TableConfigView.Columns);
                }

                bool isStructureIdentical = CheckTableStructure(this.inputTableDoc1.Columns, this.inputTableDoc2.Columns);
                if (!isStructureIdentical)
                {
                    throw new TableProcessingException(Localizer.Instance.GetGroupedString("TableProcessingFunctions", "JoinTableRowsInputAndOutputTableShouldHaveSameStructure"));
                }

                // An output with no columns gets input 1's layout, which by now matches input 2; an
                // output that already has columns is written into as it is.
                if (this.outTableDoc.ColumnCount == 0)
                {
                    this.outTableDoc.TableConfigView.InitColumns(this.inputTableDoc1.Columns);
                    this.outTableDoc.TableConfigView.InitColumnsView(this.inputTableDoc1.TableConfigView.Columns);
                }

                // Progress counts cells, e.g. 3 rows plus 2 rows with 4 output columns gives 20 steps.
                int totalWork = (this.inputTableDoc1.RowCount + this.inputTableDoc2.RowCount) * this.outTableDoc.ColumnCount;
                int progress = 0;

                // Each row of input 1 goes to the same row index in the output, from the last row down
                // to the first.
                for (int row = this.inputTableDoc1.RowCount - 1; row >= 0; --row)
                {
                    if (ExecuteSite.CancellationPending)
                    {
                        break;
                    }

                    for (int col = 0; col < this.outTableDoc.ColumnCount; ++col)
                    {
                        ExecuteSite.SetProgress(progress++, totalWork, Name + "...");

                        var value = this.inputTableDoc1.AccessDataView.GetValue(row, col);
                        this.outTableDoc.AccessDataView.SetValue(row, col, value);
                    }
                }

                // Rows of input 2 are placed below those of input 1: with 3 rows in input 1, row 0 of
                // input 2 becomes output row 3.
                int offsetRow = this.inputTableDoc1.RowCount;

                // Each output column that input 1 has reads input 2's column of the same name,
                // which may stand at another position; the lookup is done once, not for each cell.
                int[] input2ColumnIndices = new int[this.outTableDoc.ColumnCount];
                for (int col = 0; col < input2ColumnIndices.Length; ++col)
                {
                    input2ColumnIndices[col] = col < this.inputTableDoc1.ColumnCount ? this.inputTableDoc2.Columns.IndexOf(this.inputTableDoc1.Columns[col].ColumnName) : col;
                }

                for (int row = this.inputTableDoc2.RowCount - 1; row >= 0; --row)
                {
                    if (ExecuteSite.CancellationPending)
                    {
                        break;
                    }

                    for (int col = 0; col < this.outTableDoc.ColumnCount; ++col)
                    {
                        ExecuteSite.SetProgress(progress++, totalWork, Name + "...");

                        var value = this.inputTableDoc2.AccessDataView.GetValue(row, input2ColumnIndices[col]);
                        this.outTableDoc.AccessDataView.SetValue(row + offsetRow, col, value);
                    }
                }
            }
            finally
            {
                bool wasEnabled2 = false;
                this.outTableDoc.EnableEvents(true, ref wasEnabled2);
            }
        }

        /// <summary>
        /// Counts must match, and every column of the first collection needs a column in the second
        /// with the same name and data type at any position; e.g. {Area:double, Id:int} against
        /// {Id:int, Area:double} passes, while Area:double against Area:int fails.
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

            for (int i = 0; i < inputColumns.Count; ++i)
            {
                bool isFind = false;
                for (int j = 0; j < outputColumns.Count; ++j)
                {
                    if (inputColumns[i].ColumnName == outputColumns[j].ColumnName && inputColumns[i].DataType == outputColumns[j].DataType)
                    {
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
