/*
 * Turns the chosen rows of an input table into columns of an output table, and the chosen columns
 * into rows. Both selections are one-based index lists in which 0 stands for the captions.
 * ExecuteCore parses the row string, builds one output column per selected row, optionally takes
 * their captions from a title column, then copies each selected cell to its mirrored position.
 * Setting InputTable rebuilds the list of title-column choices and resets TitleColumn to 0. When
 * input and output are the same table, the result is built in a temporary table and copied back at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Transposes the selected rows and columns of a data table.
    /// </summary>
    [FunctionAttribute("TransposeTable", "Transpose data table", FunctionCategory.Table)]

    public class TransposeTable : FunctionBase
    {
        #region Private Variables

        /// <summary>
        /// inputTableDoc and outTableDoc may be the same instance, which ExecuteCore detects so it
        /// can work through a temporary table.
        /// </summary>
        private TableDocument inputTableDoc;
        private TableDocument outTableDoc;

        private string columnSelection;

        /// <summary>
        /// Kept as a field so InitTitleColumn can refill its list of choices whenever the input
        /// table changes; the default value 0 selects ordinal captions.
        /// </summary>
        private FunctionPropertyMetadata titleColumnPropertyMetadata = new FunctionPropertyMetadata("TitleColumn", new MetadataListItemCollection(), 0);
        private int titleColumn;

        /// <summary>
        /// Parsed by CreateRowIndicesArray only at execution time; an empty string then means every
        /// row from 1 to the row count.
        /// </summary>
        private string rowSelection;
        private int rowStep;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public TransposeTable()
        {
            // Step applied inside each range of RowSelection; it must stay positive, which the
            // RowStep setter enforces.
            rowStep = 1;
            Metadata.Add(new FunctionPropertyMetadata("InputTable"));
            Metadata.Add(new FunctionPropertyMetadata("ColumnSelection", null, string.Empty));

            Metadata.Add(titleColumnPropertyMetadata);
            Metadata.Add(new FunctionPropertyMetadata("RowSelection", null, ""));
            Metadata.Add(new FunctionPropertyMetadata("RowStep", null, 1));

            Metadata.Add(new FunctionPropertyMetadata("OutputTable", null, null));

            // An empty selection defers the choice of rows to execution, where it expands to all
            // rows of the input.
            RowSelection = "";
        }


        #endregion

        #region Public Properties

        /// <summary>
        /// The input data table
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.PrimaryInputImage)]
        public object InputTable
        {
            get { return inputTableDoc; }
            set { 
                // Anything other than a TableDocument is stored as null, which PreExecuteOverride
                // then rejects.
                inputTableDoc = value as TableDocument;
               
                if (inputTableDoc != null)
                {
                    inputTableDoc.Columns.CollectionChanged += Columns_CollectionChanged;
                }
                
                // Runs even for a null input, leaving only the ordinal-numbers choice in the list.
                InitTitleColumn();
            }
		}

        private void Columns_CollectionChanged(object sender, CollectionChangeEventArgs e)
        {
        }

      /// <summary>
      /// The column selection. <see cref="ColumnSelection"/> string.Empty selects all columns.
      /// </summary>
      [FunctionPropertyAttribute]
      public string ColumnSelection
        {
          get 
          {
            // The localized word is for display only; ExecuteCore reads the field, so the column
            // helper still receives the empty string.
            if (string.IsNullOrEmpty(columnSelection))
            {
              return Localizer.Instance.GetString("TableProcessingFunctions_All", "All");
            }
            else 
            {
              return columnSelection;
            }
          }
          set { columnSelection = value; }
        }

        /// <summary>
        /// The title column index
        /// </summary>
        [FunctionPropertyAttribute]
        public int TitleColumn
        {
            get { return titleColumn; }
            set { titleColumn = value; }
        }

        /// <summary>
        /// The row selection. A string that contains a single number or pairs of numbers separated by a ',' or '-').
        /// </summary>
        [FunctionPropertyAttribute]
        public string RowSelection
        {
            get { return rowSelection; }
            set { rowSelection = value; }
        }

        /// <summary>
        /// rowStep
        /// </summary>
        [FunctionPropertyAttribute]
        public int RowStep
        {
            get { return rowStep; }
            set
            {
                // Zero or negative values are ignored and the previous step is kept, so the range
                // loops in CreateRowIndicesArray always advance.
                if (value != rowStep && value > 0)
                {
                    rowStep = value;
                }
            }
        }

        /// <summary>
        /// The output data table
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.PrimaryOutputImage)]
        public object OutputTable
        {
            get { return outTableDoc; }
            set { outTableDoc = value as TableDocument; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// This method is called by Execute() before ExecuteCore() to ensure that the function is runable.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            if (inputTableDoc == null)
            {
                throw new ArgumentException("Invalid Input Table parameter value");
            }

            if (outTableDoc == null)
            {
                throw new ArgumentException("Invalid parameter value", "Output Table");
            }
        }

        /// <summary>
        /// This method is called after the ExecuteCore has been left.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
            // Change events are switched off while ExecuteCore writes, so a single notification is
            // raised here once writing is done.
            outTableDoc.RaiseDataChanged();
        }

        /// <summary>
        /// Our TransposeTable Function.
        /// </summary>
        /// <exception cref="OperationCanceledException">
        /// Thrown when the function is canceled.
        /// </exception>
        protected override void ExecuteCore()
        {
            bool changesPending = false;
            // Suppresses change notifications while cells are written one by one; they are
            // switched back on at the end of this method.
            outTableDoc.EnableEvents(false, ref changesPending);
            //  Selected columns
            bool inplace = false;
            TableDocument outTable;
            // Writing into the input while reading it would clear its columns in
            // InitTransposeOutput and overwrite cells not yet read, so an in-place run fills a
            // temporary table instead.
            if (inputTableDoc == outTableDoc)
            {
                inplace = true;
                outTable = new TableDocument();
                outTable.Name = "TempTable";
            }
            else
            {                
                outTable = outTableDoc;
            }

            List<int> arrColIndices = DataTableHelper.CreateColumnIndicesArray(inputTableDoc.Columns, columnSelection);

            //  Selected rows
            List<int> arrRowIndices = CreateRowIndicesArray(inputTableDoc, rowSelection, inputTableDoc.RowCount, rowStep);

            // initializes output columns according to row string
            InitTransposeOutput(outTable.Columns, arrRowIndices);

            // One progress step per input column caption plus one per copied cell; for 3 input
            // columns, 4 selected rows and 2 selected columns the total is 3 + 8 = 11.
            int totalProgress = inputTableDoc.Columns.Count + arrRowIndices.Count() * arrColIndices.Count();
            int currentProgress = 0;
            // copy the column captions of the input into the first output column
            int outRowIndex, inRowIndex;
            // A leading 0 in the row list requests the captions, and each input column caption
            // goes into the next row of output column 0; an empty row list requests nothing.
            if (arrRowIndices.Count > 0 && arrRowIndices[0] == 0)
            {
                if (ExecuteSite.CancellationPending)
                {
                    throw new OperationCanceledException();
                }

                outRowIndex = 0;
                for (inRowIndex = 0; inRowIndex < inputTableDoc.Columns.Count; inRowIndex++)
                {             
                    outTable.AccessDataView.SetValue(outRowIndex++, 0, inputTableDoc.Columns[inRowIndex].Caption);
                    ExecuteSite.SetProgress(currentProgress++, totalProgress, Name + "...");
                }
            }

            for (outRowIndex = 0; outRowIndex < arrRowIndices.Count(); outRowIndex++)
            {
                // Cancellation here stops copying without throwing, so the partly filled result is
                // still copied back and events are re-enabled below.
                if (ExecuteSite.CancellationPending)
                {
                    break;
                }

                for (int outColIndex = 0; outColIndex < arrColIndices.Count(); outColIndex++)
                {
                    // Index 0 in either list stands for captions rather than a data cell and is
                    // skipped here; other indices are shifted down by one to address the
                    // zero-based data view.
                    if (arrRowIndices[outRowIndex] != 0 && arrColIndices[outColIndex] != 0)
                    {
                        object obj = inputTableDoc.AccessDataView.GetValue(arrRowIndices[outRowIndex] - 1, arrColIndices[outColIndex] - 1);
                        // The position in the selected columns is passed as the first index and
                        // the position in the selected rows as the second, which swaps the axes.
                        outTable.AccessDataView.SetValue(outColIndex, outRowIndex, obj);
                        ExecuteSite.SetProgress(currentProgress++, totalProgress, Name + "...");
                    }                    
                }
            }

            if (inplace)
            {
                // Replaces the content of the output, here also the input, with the finished
                // temporary table.
                outTableDoc.CopyFrom(outTable);
            }

            bool changed = false;
            outTableDoc.EnableEvents(true, ref changed);
        }        

        #endregion
               
        #region Private Methods

        /// <summary>
        /// Fills the TitleColumn choice list: entry 0 for ordinal numbers, then entry n for the
        /// n-th column name. The stored index is therefore one-based, and InitTransposeOutput
        /// subtracts 1 before reading.
        /// </summary>
        private void InitTitleColumn()
        {

            FunctionPropertyMetadata metadata = this.titleColumnPropertyMetadata;
            MetadataListItemCollection metadataCollection = metadata.GetValueMetadata<MetadataListItemCollection>();
            if (metadataCollection.Count > 0)
            {
                // Cleared first so a new input does not keep the choices of the previous one.
                metadataCollection.Clear();
            }

            string text = Localizer.Instance.GetString("TransposeTable_OrdinalNo", "Ordinal numbers default");
            MetadataListItem itemList = new MetadataListItem(0, text);

            metadataCollection.Add(itemList);

            TableDocument tableDoc = this.inputTableDoc;
            if (tableDoc != null)
            {
                List<string> names = tableDoc.AccessDataView.GetColumnNames();
                for (int i = 0; i < names.Count; i++)
                {
                    MetadataListItem item = new MetadataListItem(i + 1, names[i]);
                    metadataCollection.Add(item);
                }
            }
            // Resets the choice because an index taken from the previous table may not exist in
            // the new one.
            this.TitleColumn = 0;
        }

        private void InitRowSelection()
        {
            string rowString = "1-";
            TableDocument tableDoc = this.inputTableDoc;
            try
            {
                rowString += Convert.ToString(tableDoc.RowCount);
            }
            catch (Exception)
            {
            }

            this.RowSelection = rowString;
        }

        /// <summary>
        /// Parses a row selection into one-based row indices, in text order and with duplicates
        /// kept. Tokens are split on tab, comma or semicolon. A token with a dash after its first
        /// character is a range walked by step: "2-7" with step 2 gives 2, 4, 6, and "1-20" with a
        /// row count of 8 stops at 8. A null string yields an empty list.
        /// </summary>
        private static List<int> CreateRowIndicesArray(TableDocument inDataTable, string selectedRows, int maxRowCount, int step)
        {
            List<int> arrRowIndices = new List<int>();

            if (selectedRows == null)
            {
                return arrRowIndices;
            }
            
            // An empty string becomes "1-" plus the row count, for instance "1-12", which selects
            // all rows.
            if (string.IsNullOrEmpty(selectedRows))
            {
                string rowString = "1-";
                TableDocument tableDoc = inDataTable;
                try
                {
                    rowString += Convert.ToString(tableDoc.RowCount);
                }
                catch (Exception)
                {
                }

                selectedRows = rowString;
            }

            string[] sep = { "\t", ",", ";" };
            string[] splits = selectedRows.Split(sep, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < splits.Count(); i++)
            {
                string split = splits[i].Trim();
                int index = split.IndexOf("-");
                // index > 0 requires at least one character before the dash, so a leading dash as
                // in "-3" goes to the single-number branch.
                if (index > 0)
                {
                    string begin = split.Substring(0, index);
                    string end = split.Substring(index + 1, split.Length - index - 1);
                    begin = begin.Trim();
                    end = end.Trim();
                    int ibegin = 0;
                    int iend = 0;
                    // An unreadable bound stays 0, so "x-4" yields 0 to 4, and 0 requests the
                    // caption row.
                    try
                    {
                        ibegin = Convert.ToInt32(begin);
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        iend = Convert.ToInt32(end);
                    }
                    catch (Exception)
                    {
                    }

                    // Only the upper bound is clamped to the row count, so a begin beyond it
                    // yields no indices.
                    if (iend > maxRowCount)
                    {
                        iend = maxRowCount;
                    }
                    for (int j = ibegin; j <= iend; j += step)
                    {
                        arrRowIndices.Add(j);
                    }
                }
                else
                {
                    try
                    {
                        // Unparseable single tokens are skipped without notice.
                        int rowIndex = Convert.ToInt32(splits[i]);
                        arrRowIndices.Add(rowIndex);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return arrRowIndices;
        }

        /// <summary>
        /// Rebuilds the output columns, one per selected row index and in the same order. Each
        /// caption is the text of that row's cell in the title column when TitleColumn is set,
        /// otherwise the position number. With TitleColumn 2 and rows [3, 5], the captions come
        /// from data cells (2, 1) and (4, 1) in zero-based terms.
        /// </summary>
        private void InitTransposeOutput (DataColumnCollection outColumnCollection, List<int> arrRowIndices)
        {
            if (outColumnCollection == null)
            {
                return;
            }

            if (outColumnCollection.Count > 0)
            {
                // Removes earlier columns so a rerun does not append to the previous result.
                outColumnCollection.Clear();
            }

            for (int i = 0; i < arrRowIndices.Count(); i++)
            {
                DataColumn outCol = new DataColumn();
                string caption = string.Empty;
                if (this.TitleColumn != 0)
                {
                    object o = inputTableDoc.AccessDataView.GetValue(arrRowIndices[i] - 1, this.TitleColumn - 1);
                    try
                    {
                        caption = Convert.ToString(o);
                    }
                    catch (Exception)
                    {
                    }

                }
                else
                {
                    try
                    {
                        caption = Convert.ToString(i + 1);
                    }
                    catch (Exception)
                    {
                    }
                }

                outCol.Caption = caption;
                outColumnCollection.Add(outCol);
            }
        }
        
        #endregion
    }
}
