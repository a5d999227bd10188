using System;
using System.Collections.Generic;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Implements the selected columns and selected rows in the product file.
    /// It's used to persist the data source setting of the chart while opening the product.
    /// </summary>
    public class ChartTableSelection : DocumentBase, IXPersistable
    {
        /// <summary>
        /// The constructor that takes arguments replaces these lists with the caller's own
        /// instances, so later changes show through on both sides.
        /// </summary>
        private List<string> selectedColumnNames = new List<string>();

        private CellSelection selectedRows = new CellSelection();

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartTableSelection"/> class.
        /// </summary>
        /// <param name="selectedColumnNames">The selected column names.</param>
        /// <param name="selectedRows">The selected rows.</param>
        public ChartTableSelection(List<string> selectedColumnNames, CellSelection selectedRows) : this()
        {
            this.selectedColumnNames = selectedColumnNames;
            this.selectedRows = selectedRows;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartTableSelection"/> class.
        /// </summary>
        public ChartTableSelection() : base("ChartTableSelection")
        {
        }

        /// <summary>
        /// Gets or sets the selected column names.
        /// </summary>
        /// <value>The selected column names.</value>
        public List<string> SelectedColumnNames
        {
            get { return this.selectedColumnNames; }
            set { this.selectedColumnNames = value; }
        }

        /// <summary>
        /// Gets or sets the selected rows.
        /// </summary>
        /// <value>The selected rows.</value>
        public CellSelection SelectedRows
        {
            get { return this.selectedRows; }
            set { this.selectedRows = value; }
        }

        #region Methods

        /// <summary>
        /// Empties both lists in place, keeping the same instances.
        /// </summary>
        public void Clear()
        {
            selectedColumnNames.Clear();
            this.SelectedRows.Clear();
        }

        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="st">The storage.</param>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // A missing TableSelection element leaves the selection as it was. Loading appends to
            // the current lists without clearing them first.
            IXStorage tableSelectionStorage = st.GetElement("TableSelection");
            if (tableSelectionStorage != null)
            {
                IXStorage selectedColumnNamesStorage = tableSelectionStorage.GetElement("SelectedColumnNames");
                IXStorage[] selectedColumnNameStorageList = selectedColumnNamesStorage.GetElements("SelectedColumnName");
                for (int i = 0; i < selectedColumnNameStorageList.Length; i++)
                {
                    this.SelectedColumnNames.Add(selectedColumnNameStorageList[i].Value);
                }

                IXStorage selectedRowsStorape = tableSelectionStorage.GetElement("SelectedRows");
                IXStorage[] selectedRowsListStorage = selectedRowsStorape.GetElements("SelectedRow");
                for (int i = 0; i < selectedRowsListStorage.Length; i++)
                {
                    // Uses the attribute names written by SaveToXml: the row index goes under
                    // "SelectedColumnIndex" and the key under "SelectedColumnKey". Missing
                    // attributes default to 0 and an empty string.
                    int rowIndex = selectedRowsListStorage[i].GetAttributeValue("SelectedColumnIndex", 0);
                    string rowKeyValue = selectedRowsListStorage[i].GetAttributeValue("SelectedColumnKey", string.Empty);
                    this.SelectedRows.Add(new DataTableItem(rowIndex, rowKeyValue));
                }
            }
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="st">The storage.</param>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            IXStorage tableSelectionStorage = st.AddElement("TableSelection");
            IXStorage selectedColumnNamesStorage = tableSelectionStorage.AddElement("SelectedColumnNames");
            foreach (string columnName in this.SelectedColumnNames)
            {
                selectedColumnNamesStorage.AddElementValue("SelectedColumnName", columnName);
            }

            IXStorage selectedRowsStorage = tableSelectionStorage.AddElement("SelectedRows");
            foreach (DataTableItem row in this.selectedRows)
            {
                IXStorage selectedRow = selectedRowsStorage.AddElement("SelectedRow");
                selectedRow.SetAttributeValue("SelectedColumnIndex", row.Row);
                selectedRow.SetAttributeValue("SelectedColumnKey", row.ColumnsNames);
            }
        }

        /// <summary>
        /// Opens the file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <param name="loadOnDemand">if set to <c>true</c> [load on demand].</param>
        /// <exception cref="NotSupportedException">A table selection cannot be opened as a file.</exception>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            // A table selection exists only inside a chart setting file and cannot be opened or
            // saved on its own.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes to the specified file.
        /// </summary>
        /// <param name="fileName">The name of file.</param>
        /// <param name="saveCopy">if set to <c>true</c> [save copy].</param>
        /// <exception cref="NotSupportedException">A table selection cannot be saved as a file.</exception>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
