/*
 * Wraps a table document so scripts can read and write single cells by row and column index,
 * append one table's content into another, and read the row and column counts and collections.
 * Every public member first checks the typed Core property. When Core is null, it assigns a new
 * empty TableDocument to the inherited document field before going through Core. Cell writes go
 * through the table's AccessDataView and are followed by a change notification and the modified
 * flag. LoadCore and CloseCore plug into the base document's load and close flow, and each swaps
 * which TableDocument the wrapper holds.
 */
#region Using directives

using System.ComponentModel;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Scripting.Enumerations;
using System.Data;

#endregion

namespace Zenlelio.Micro.Scripting
{
    /// <summary>
    /// Wrapper class with additional interface to the native Table for storage of values.
    /// </summary>
    public class ZenTable : ZenDocument
    {
        /// <summary>
        /// Constructor of the ZenTable class.
        /// </summary>
        public ZenTable()
        {
            // A new empty TableDocument is created here. Unlike the wrapping constructor, neither
            // a name nor the fileName field is set.
            document = new TableDocument();
        }

        /// <summary>
        /// Constructor for ZenTable with specified name.
        /// </summary>
        /// <param name="name">Name of the Table.</param>
        public ZenTable(string name)
        {
            // Only Name is set on the new document. The fileName field is not touched, so it keeps
            // whatever the base class gives it.
            document = new TableDocument() {Name = name};
        }

        /// <summary>
        /// Constructor with a given TableDocument.
        /// </summary>
        /// <param name="tableDocument">TableDocument to be wrapped.</param>
        public ZenTable(TableDocument tableDocument)
        {
            // use tableDocument passed in _this function as Core document
            document = tableDocument;

            // fill in Filename member
            fileName = document.FileName;
        }

        /// <summary>
        /// Gets / sets the Core object behind the wrapper instance
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [ComVisible(false)]
        public new TableDocument Core
        {
            // The as cast yields null when base.Core holds something that is not a TableDocument,
            // so callers get null rather than an InvalidCastException. The null checks in the
            // members below cover both that case and an unset core.
            get { return base.Core as TableDocument; }
            // No type or null check happens on set; the value goes straight to the base property.
            set { base.Core = value; }
        }

        /// <summary>
        /// Method returning Table value by row and column index
        /// </summary>
        /// <param name="rowIndex">Row Index.</param>
        /// <param name="columnIndex">Column Index.</param>
        /// <returns>value set in specified row and column</returns>
        public object GetValue(int rowIndex, int columnIndex)
        {
            // A null Core is met by assigning a fresh empty TableDocument to the document field
            // before the read below.
            if (Core == null)
            {
                document = new TableDocument();
            }

            // The row and column indexes are passed unchanged to AccessDataView. Any range
            // handling belongs to that view, not to this wrapper.
            return Core.AccessDataView.GetValue(rowIndex, columnIndex);
        }

        /// <summary>
        /// Method setting Table value by row and column index
        /// </summary>
        /// <param name="rowIndex">Row Index.</param>
        /// <param name="columnIndex">Column Index.</param>
        /// <param name="value">value to set</param>
        /// <returns>True, if successful; otherwise False</returns>
        public object SetValue(int rowIndex, int columnIndex, object value)
        {
            if (Core == null)
            {
                document = new TableDocument();
            }

            // The view's result is kept and returned as is, after the two notifications below have
            // run.
            var ret = Core.AccessDataView.SetValue(rowIndex, columnIndex, value);
            // DataChanged is raised and the document marked modified on every call, whatever the
            // view returned. The notification comes first, then the modified flag.
            Core.RaiseDataChanged();
            Core.SetModified();

            return ret;
        }

        /// <summary>
        /// Copy the current content of "this" table to the given table 
        /// </summary>
        /// <param name="newTable">Destination table</param>
        /// <returns>True, if successful; otherwise False.</returns>
        public bool AppendContent(ZenTable newTable)
        {
            if (Core == null)
            {
                document = new TableDocument();
            }

            // The other table's Core is read directly, so newTable must not be null. Only this
            // table is marked modified, and only when the append reports success; on failure the
            // modified flag is left alone.
            bool success = Core.AppendContent(newTable.Core);
            if (success)
            {
                Core.SetModified();
            }
            return success;
        }

        /// <summary>
        /// Gets the number of rows in the current table.
        /// </summary>       
        public int RowCount
        {
            get
            {
                if (Core == null)
                {
                    document = new TableDocument();
                }

                return Core.RowCount;
            }
        }

        /// <summary>
        /// Gets the number of columns in the current table.
        /// </summary>       
        public int ColumnCount
        {
            get
            {
                if (Core == null)
                {
                    document = new TableDocument();
                }

                return Core.ColumnCount;
            }
        }

        /// <summary>
        /// Gets the columns collection for the table.
        /// </summary>       
        public DataColumnCollection Columns
        {
            get
            {
                if (Core == null)
                {
                    document = new TableDocument();
                }

                // Returns the column collection exposed by the core document, typed as a
                // System.Data DataColumnCollection, so scripts can use the standard DataTable
                // column API on it.
                return Core.Columns;
            }
        }

        /// <summary>
        /// Gets the rows collection for the table.
        /// </summary>       
        public DataRowCollection Rows
        {
            get
            {
                if (Core == null)
                {
                    document = new TableDocument();
                }

                // Returns the core document's DataRowCollection in the same way, giving scripts
                // the standard System.Data row access.
                return Core.Rows;
            }
        }

        /// <summary>
        /// Core function Load document
        /// </summary>
        /// <param name="fileName">filename</param>
        protected override void LoadCore(string fileName)
        {
            // A separate document is opened first and swapped in only after Open returns. If
            // CanOpen rejects the file, or Open throws, the wrapper keeps its previous document
            // unchanged.
            var tableDocument = new TableDocument();

            if (tableDocument.CanOpen(fileName))
            {
                tableDocument.Open(fileName);
                document = tableDocument;
            }
        }

        /// <summary>
        /// Core function for closing document
        /// </summary>
        protected override void CloseCore()
        {
            // The wrapper is first removed from the application's document list. It then gets an
            // empty table, so members called after closing work on a blank TableDocument.
            ZenWrapperCore.Instance.Application.Documents.Remove(this, false);

            document = new TableDocument();
        }
    }
}
