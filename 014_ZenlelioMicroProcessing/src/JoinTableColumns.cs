/*
 * Builds an output table that holds the chosen columns of one input table followed by the chosen
 * columns of a second input table, row by row. ExecuteCore first copies the definition and view
 * settings of each chosen column into the output's column set. Names that clash get a numeric
 * suffix. It then copies the cell values, up to the row count of the longer input. When either
 * input is also the output, the work is done in a temporary table that is copied over the output
 * at the end, so the source columns are not cleared while they are still read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Creates a new table with corresponding columns(columns are selected according to 
    /// columnNames) of two different input tables.
    /// </summary>
    [Function("JoinTableColumns", "Join table columns", FunctionCategory.DataProcessing)]
    public class JoinTableColumns : FunctionBase
    {
        /// <summary>
        /// Table Doc 1
        /// </summary>
        private TableDocument inputTableDoc1 = null;

        /// <summary>
        /// Table Doc 2
        /// </summary>
        private TableDocument inputTableDoc2 = null;

        /// <summary>
        /// Output table doc
        /// </summary>
        private TableDocument outTableDoc = null;

        /// <summary>
        /// Column Selection
        /// </summary>
        private string columnSelection1;

        /// <summary>
        /// Column Selection
        /// </summary>
        private string columnSelection2;

        /// <summary>
        /// Initializes a new instance of the <see cref="JoinTableColumns"/> class.
        /// </summary>
        public JoinTableColumns()
        {
            // Registers the five properties the pipeline exposes: the two inputs with their column
            // selections, and the output.
            Metadata.Add(new FunctionPropertyMetadata("InputTable1"));
            Metadata.Add(new FunctionPropertyMetadata("ColumnSelection1", null, string.Empty, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("InputTable2"));
            Metadata.Add(new FunctionPropertyMetadata("ColumnSelection2", null, string.Empty, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("OutputTable", null, null, ShowAllMode.ShowAlways));
        }

        /// <summary>
        /// Gets or sets the input table.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public object InputTable1
        {
            get
            {
                return this.inputTableDoc1;
            }

            set
            {
                // Anything that is not a TableDocument is stored as null and rejected in
                // PreExecuteOverride.
                this.inputTableDoc1 = value as TableDocument;
            }
        }

        /// <summary>
        /// Gets or sets the column selection.
        /// </summary>
        [FunctionProperty]
        public string ColumnSelection1
        {
            get
            {
                // An empty selection is shown as the localized "All" label, but ExecuteCore passes
                // the raw field to CreateColumnIndicesArray.
                if (string.IsNullOrEmpty(this.columnSelection1))
                {
                    return Localizer.Instance.GetString(
                        "TableProcessingFunctions_All", "All");
                }

                return this.columnSelection1;
            }

            set
            {
                this.columnSelection1 = value;
            }
        }

        /// <summary>
        /// Gets or sets the input table2.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public object InputTable2
        {
            get
            {
                return this.inputTableDoc2;
            }

            set
            {
                this.inputTableDoc2 = value as TableDocument;
            }
        }

        /// <summary>
        /// Gets or sets the column selection.
        /// </summary>
        [FunctionProperty]
        public string ColumnSelection2
        {
            get
            {
                // An empty selection is shown as the fixed text "All"; ExecuteCore still reads the
                // raw field.
                if (string.IsNullOrEmpty(this.columnSelection2))
                {
                    return "All";
                }

                return this.columnSelection2;
            }

            set
            {
                this.columnSelection2 = value;
            }
        }

        /// <summary>
        /// Gets or sets the output table
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public object OutputTable
        {
            get
            {
                return this.outTableDoc;
            }

            set
            {
                this.outTableDoc = value as TableDocument;
            }
        }

        /// <summary>
        /// Actions to be taken before the processing pipeline is executed. Checks the input 
        /// parameters
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // All three tables must be set before ExecuteCore runs.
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
        /// Actions to be taken after the processing pipeline is executed. 
        /// </summary>
        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
            this.outTableDoc.RaiseDataChanged();
        }

        /// <summary>
        /// Function which does the actual work
        /// </summary>
        protected override void ExecuteCore()
        {
            // If a table is missing, the method returns without changing the output and without
            // touching its events.
            if (this.inputTableDoc1 == null || this.inputTableDoc2 == null || this.outTableDoc == null)
            {
                return;
            }

            bool outFlag = true;
            // Output events stay off while its columns and cells are rebuilt, and are turned back
            // on at the end of the method.
            this.outTableDoc.EnableEvents(false, ref outFlag);

            // Indices of the selected columns of each input table
            List<int> columnIndices1 = DataTableHelper.CreateColumnIndicesArray(
                this.inputTableDoc1.Columns, this.columnSelection1);
            List<int> columnIndices2 = DataTableHelper.CreateColumnIndicesArray(
                this.inputTableDoc2.Columns, this.columnSelection2);

            #region See if the input and output tables are the same

            // See if input table and output table are same
            // if not then need to create a temp table

            bool inputAndOutput1 = false;
            bool inputAndOutput2 = false;
            // Either input may be the output table; both flags lead to the same temporary table
            // path.
            if (this.inputTableDoc1 == this.outTableDoc)
            {
                inputAndOutput1 = true;
            }

            if (this.inputTableDoc2 == this.outTableDoc)
            {
                inputAndOutput2 = true;
            }

            #endregion

            // Create a temp table to store the resulatant table, if the inputs and output
            // tables are the same
            TableDocument tempTable1 = new TableDocument();
            DataColumnCollection outputColumns;
            DataTableAccessView outputAccessTable;
            DataTableConfigView outTableConfigView;

            //if either of the input or the output tablees are the same
            if (inputAndOutput1 || inputAndOutput2)
            {
                // Clearing the output's columns at this point would destroy an input that is the
                // same table, so the new columns are built in the temporary table.
                tempTable1.Name = "TempTable";
                outputColumns = tempTable1.Columns;
                outputAccessTable = tempTable1.AccessDataView;
                outTableConfigView = tempTable1.TableConfigView;
            }
            else
            {
                //Otherwise don't create a temporary table
                outputColumns = this.outTableDoc.Columns;
                outputAccessTable = this.outTableDoc.AccessDataView;
                outTableConfigView = this.outTableDoc.TableConfigView;
            }

            // Clear removes all existing columns from this collection
            outputColumns.Clear();

            // The indices are one-based, hence the - 1 when reading the input columns and their
            // views.
            for (int columnIndex1 = 0; columnIndex1 < columnIndices1.Count; columnIndex1++)
            {
                DataColumn tDataColumn1 = DataTableHelper.CopyDataColumnProperties(
                    this.inputTableDoc1.Columns[columnIndices1[columnIndex1] - 1]);

                //Name collision in the existing columns is fixed here
                if (outputColumns.Contains(tDataColumn1.ColumnName))
                {
                    // The suffixes are tried from 0 upward until a free name is found. If the
                    // output already has X and X_0, the next column named X becomes X_1.
                    int i = 0;
                    bool stop = false;
                    while (!stop)
                    {
                        string name = tDataColumn1.ColumnName + "_" + Convert.ToString(i++);

                        if (!outputColumns.Contains(name))
                        {
                            stop = true;
                            tDataColumn1.ColumnName = name;
                        }
                    }
                }

                // A column the collection still refuses as a duplicate is left out, and its view
                // settings are not copied.
                try
                {
                    // Add the extracted original columns to the outputTable with _i suffixed
                    // to them in case of collision
                    outputColumns.Add(tDataColumn1);

                    // Copy the views of the columnviews to the outputTable colunns views
                    DataTableColumnView currentTableColumnView =
                        this.inputTableDoc1.TableConfigView.Columns[columnIndices1[columnIndex1] - 1];

                    // The output's view for the column is found by the name just added, which may
                    // be the suffixed one.
                    DataTableColumnView outputTableColumnView =
                        outTableConfigView.Columns[tDataColumn1.ColumnName];

                    // All Column views properties are copied across records
                    outputTableColumnView.CopyColumnViewFrom(currentTableColumnView);

                }
                catch (DuplicateNameException)
                {
                    //skip duplicate column
                }
            }

            // The second table's columns are added after all of the first table's, with the same
            // renaming rule, so a clash with a column from table 1 also gets a suffix.
            for (int columnIndex2 = 0; columnIndex2 < columnIndices2.Count; columnIndex2++)
            {
                DataColumn tDataColumn = DataTableHelper.CopyDataColumnProperties(
                    this.inputTableDoc2.Columns[columnIndices2[columnIndex2] - 1]);

                if (outputColumns.Contains(tDataColumn.ColumnName))
                {
                    int i = 0;
                    bool stop = false;
                    while (!stop)
                    {
                        string name2 = tDataColumn.ColumnName + "_" + Convert.ToString(i++);
                        if (!outputColumns.Contains(name2))
                        {
                            stop = true;
                            tDataColumn.ColumnName = name2;
                        }
                    }
                }

                try
                {
                    outputColumns.Add(tDataColumn);

                    // Copy the views of the columnviews to the outputTable colunns views
                    DataTableColumnView currentTableColumnView =
                        this.inputTableDoc2.TableConfigView.Columns[columnIndices2[columnIndex2] - 1];

                    DataTableColumnView outputTableColumnView =
                        outTableConfigView.Columns[tDataColumn.ColumnName];

                    // Copies display settings such as the view properties of the source column, so
                    // the joined column looks like its source.
                    outputTableColumnView.CopyColumnViewFrom(currentTableColumnView);
                }
                catch (DuplicateNameException)
                {
                    //skip duplicate column
                }
            }

            //To find the max number of rows in tableDoc1 or in tableDoc2.
            int maxRows = Math.Max(inputTableDoc1.RowCount, inputTableDoc2.RowCount);

            // Progress counts single cells, each cell copied in the loops below adding one step.
            int total = maxRows * (columnIndices1.Count + columnIndices2.Count);
            int currentProgress = 0;

            // Copy values in the input tables1 and input table2 to the output table rows
            for (int outRow = 0; outRow < maxRows; outRow++)
            {
                // Check if the subscriber cancelled the request
                if (this.ExecuteSite.CancellationPending)
                {
                    // A break rather than a return, so the copy from the temporary table and the
                    // re-enabling of events below still run with the rows already filled.
                    break;
                }

                for (int outColumn = 0; outColumn < columnIndices1.Count; outColumn++)
                {
                    this.ExecuteSite.SetProgress(
                        currentProgress++, total, this.Name + "...");

                    // Rows are read up to the longer table's count. Where GetValue gives null, no
                    // value is written, so that cell of the shorter table's columns stays empty.
                    object rowValue = this.inputTableDoc1.AccessDataView.GetValue(
                        outRow, columnIndices1[outColumn] - 1);
                    if (rowValue != null)
                    {
                        outputAccessTable.SetValue(outRow, outColumn, rowValue);
                    }
                }

                for (int outColumn2 = 0; outColumn2 < columnIndices2.Count; outColumn2++)
                {
                    this.ExecuteSite.SetProgress(
                        currentProgress++, total, this.Name + "...");

                    object rowValue2 = this.inputTableDoc2.AccessDataView.GetValue(
                        outRow, columnIndices2[outColumn2] - 1);
                    if (rowValue2 != null)
                    {
                        // Table 2's columns come after table 1's, so with 2 columns chosen from
                        // table 1, the second table's column j is written at output column 2 + j.
                        outputAccessTable.SetValue(
                            outRow, columnIndices1.Count + outColumn2, rowValue2);
                    }
                }
            }

            // Copy the temp table onto the original outputtable
            if (inputAndOutput1 || inputAndOutput2)
            {
                if (tempTable1 != null)
                {
                    // CopyFrom moves the finished temporary table into the output only now, once
                    // both inputs have been fully read.
                    this.outTableDoc.CopyFrom(tempTable1);
                }
            }

            bool outFlag1 = false;
            // Turns output events back on, balancing the EnableEvents(false) call at the start, so
            // PostExecuteOverride's data-changed notice reaches listeners.
            this.outTableDoc.EnableEvents(true, ref outFlag1);
        }
    }
}
