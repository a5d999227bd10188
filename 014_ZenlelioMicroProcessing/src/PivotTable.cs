/*
 * Builds a pivot summary from one input table. The distinct non-null values of one column become
 * output rows, the distinct values of a second column become output columns, and each cell holds
 * the sum of a third column over the input rows matching that pair. The three columns are chosen
 * by index through ColumnRegion, RowRegion and DataRegion, and UpdateMetadata fills their choice
 * lists from the input's column names. ExecuteCore collects and sorts the keys, rebuilds the
 * output's columns and then fills the cells. PostExecuteOverride announces the change once all
 * cells are written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    [Function("PivotTable", "Pivot Data Table", FunctionCategory.Table)]
    public class PivotTable : FunctionBase, IDynamicMetadata
    {
        /// <summary>
        /// Shared list-item collections offering the input's columns as choices for the three
        /// region properties; the same instances are registered in Metadata and refilled in place
        /// by InitMetadataListCollection.
        /// </summary>
        private FunctionPropertyMetadata columnRegionPropertyMetadata = new FunctionPropertyMetadata("ColumnRegion", new MetadataListItemCollection(), 0);
        private FunctionPropertyMetadata rowRegionPropertyMetadata = new FunctionPropertyMetadata("RowRegion", new MetadataListItemCollection(), 0);
        private FunctionPropertyMetadata dataRegionPropertyMetadata = new FunctionPropertyMetadata("DataRegion", new MetadataListItemCollection(), 0);

        private TableDocument inputTableDoc;
        private TableDocument outTableDoc;

        public PivotTable()
            : base()
        {
            Metadata.Add(new FunctionPropertyMetadata("InputTable"));

            Metadata.Add(this.columnRegionPropertyMetadata);
            Metadata.Add(this.rowRegionPropertyMetadata);
            Metadata.Add(this.dataRegionPropertyMetadata);

            Metadata.Add(new FunctionPropertyMetadata("OutputTable", null, null));
        }

        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public object InputTable
        {
            set { this.inputTableDoc = value as TableDocument; }
            get { return inputTableDoc; }
        }

        /// <summary>
        /// Call after InputTable changes so all three choice lists reflect the current input
        /// columns; with no input they are left empty.
        /// </summary>
        public virtual void UpdateMetadata()
        {
            this.InitMetadataListCollection("ColumnRegion");
            this.InitMetadataListCollection("RowRegion");
            this.InitMetadataListCollection("DataRegion");
        }

        [FunctionProperty]
        public int ColumnRegion { get; set; }

        [FunctionProperty]
        public int RowRegion { get; set; }

        [FunctionProperty]
        public int DataRegion { get; set; }

        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public object OutputTable
        {
            set { this.outTableDoc = value as TableDocument; }
            get { return outTableDoc; }
        }

        protected override void PreExecuteOverride()
        {
            if (this.inputTableDoc == null)
            {
                throw new ArgumentException("Invalid Input Table parameter value");
            }
            if (this.outTableDoc == null)
            {
                throw new ArgumentException("Invalid parameter value", "Output Table");
            }
        }

        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();

            outTableDoc.RaiseDataChanged();
        }

        protected override void ExecuteCore()
        {
            // Output events stay off while cells are written and are restored to their prior
            // state at the end of this method.
            bool wasEnabled = false;
            outTableDoc.EnableEvents(false, ref wasEnabled);
            try
            {

            // Get distinct column names
            List<object> lsColumnNames = this.inputTableDoc.AccessDataView.GetColumnValues(this.ColumnRegion);
            // Only null and DBNull are dropped here; empty strings stay and form a key of their
            // own.
            lsColumnNames.RemoveAll(IsNullOrEmptyValue);
            lsColumnNames.Sort();
            // Distinct is a lazy LINQ query, so every Count() and ElementAt() below runs over the
            // sorted list again.
            var distinctColumns = lsColumnNames.Distinct();

            // Get distinct row names
            List<object> lsRowNames = this.inputTableDoc.AccessDataView.GetColumnValues(this.RowRegion);
            lsRowNames.RemoveAll(IsNullOrEmptyValue);
            lsRowNames.Sort();
            var distinctRows = lsRowNames.Distinct();

            // Progress
            int totalWorks = distinctRows.Count() * (distinctColumns.Count() + 1) + 1;
            int progress = 1;
            ExecuteSite.SetProgress(progress++, totalWorks, Name + "...");

            // Initialize output pivot table
            this.InitPivotOutputTable(this.inputTableDoc.Columns[RowRegion].Caption, distinctColumns);

            // Output row j corresponds to the j-th distinct row key in sorted order.
            for (int j = 0; j < distinctRows.Count(); j++)
            {
                if (ExecuteSite.CancellationPending)
                {
                    break;
                }

                string rowName = string.Empty;
                try
                {
                    rowName = distinctRows.ElementAt(j).ToString();
                }
                catch(Exception)
                {
                }

                for (int i = 0; i < distinctColumns.Count(); i++)
                {
                    string columnName = string.Empty;
                    try
                    {
                        columnName = distinctColumns.ElementAt(i).ToString();
                    }
                    catch (Exception)
                    {
                    }

                    // Compute sum of data
                    double sum = 0;
                    // Every cell scans the whole input. E.g. with input rows (A, X, 2), (A, X, 3)
                    // and (B, Y, 5) taken as row key, column key and data, cell A/X gets 5, A/Y
                    // gets 0, B/X gets 0 and B/Y gets 5.
                    for (int k = 0; k < this.inputTableDoc.RowCount; k++)
                    {
                        object rowValue = this.inputTableDoc.AccessDataView.GetValue(k, this.RowRegion);
                        string dataRowName = Convert.ToString(rowValue);

                        object columnValue = this.inputTableDoc.AccessDataView.GetValue(k, this.ColumnRegion);
                        string dataColumnName = Convert.ToString(columnValue);

                        // Keys are matched by their string forms, so a numeric 1 and the text "1"
                        // count as the same key.
                        if (rowName == dataRowName && columnName == dataColumnName)
                        {
                            object dataValue = this.inputTableDoc.AccessDataView.GetValue(k, this.DataRegion);

                            // Null and DBNull data values add nothing, so a cell with no matching
                            // values stays 0.
                            if (dataValue != null && dataValue != DBNull.Value)
                            {
                                sum += ObjectToConverters.ObjectToDouble(dataValue);
                            }
                        }
                    }

                    // Column 0 holds the row key, so data for the i-th column key goes to column i
                    // + 1.
                    this.outTableDoc.AccessDataView.SetValue(j, i + 1, sum);
                    ExecuteSite.SetProgress(progress++, totalWorks, Name + "...");
                }
                
                // The row key is written as its original object, not as the string used for
                // matching.
                this.outTableDoc.AccessDataView.SetValue(j, 0, distinctRows.ElementAt(j));
                ExecuteSite.SetProgress(progress++, totalWorks, Name + "...");
            }

            }
            finally
            {
                bool wasEnabled2 = false;
                outTableDoc.EnableEvents(wasEnabled, ref wasEnabled2);
            }
        }

        /// <summary>
        /// Empties the named property's choice list, then adds one item per input column pairing
        /// its position with its name.
        /// </summary>
        private void InitMetadataListCollection(string propertyName)
        {
            FunctionPropertyMetadata metadata;
            this.Metadata.TryGetValue(propertyName, out metadata);
            MetadataListItemCollection metadataListCollection = metadata.GetValueMetadata<MetadataListItemCollection>();

            if (metadataListCollection.Count > 0)
            {
                metadataListCollection.Clear();
            }

            TableDocument document = this.inputTableDoc;
            if (document != null)
            {
                List<string> arrColumnNames = document.AccessDataView.GetColumnNames();

                for (int i = 0; i < arrColumnNames.Count; ++i)
                {
                    MetadataListItem metadataListItem = new MetadataListItem(i, arrColumnNames[i]);
                    metadataListCollection.Add(metadataListItem);
                }
            }
        }
        
        /// <summary>
        /// Removes all existing output columns, so any earlier layout of the output is replaced;
        /// the new columns get only captions, and names are left for the column collection to
        /// assign.
        /// </summary>
        private void InitPivotOutputTable(string firstColumnName, IEnumerable<object> arrColumns)
        {
            DataColumnCollection outputTableDocColumns = outTableDoc.Columns;

            if (outputTableDocColumns.Count > 0)
            {
                outputTableDocColumns.Clear();
            }

            // add first column
            DataColumn firstColumn = new DataColumn();
            firstColumn.Caption = firstColumnName;
            outputTableDocColumns.Add(firstColumn);

            // add remaining column
            foreach (var section in arrColumns)
            {
                string columnCaption = section.ToString();

                DataColumn column = new DataColumn();
                column.Caption = columnCaption;
                outputTableDocColumns.Add(column);
            }
        }

        /// <summary>
        /// Used with RemoveAll to drop keys that are null or DBNull; every other value, including
        /// an empty string, counts as present.
        /// </summary>
        private static bool IsNullOrEmptyValue(object objectValue)
        {
            if (objectValue == null || objectValue == DBNull.Value)
                return true;
            
            return false;
        }
    }
}
