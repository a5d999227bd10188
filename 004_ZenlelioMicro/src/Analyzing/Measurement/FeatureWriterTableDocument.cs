/*
 * Buffers a row in an array sized to the table's column count and adds it to the table through its
 * access view on each NextRow, with doubles rounded to five decimals. Event handling on the
 * table's config view stays locked from construction until Close. Close unlocks it, refreshes the
 * row collection and drops the table.
 */
using System;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public class FeatureWriterTableDocument : FeatureWriterBase
    {
        private Zenlelio.Micro.Data.TableDocument tableDocument;
        private Zenlelio.Micro.Data.Views.DataTableAccessView tableAccessView;
        private int irow;
        private object[] features;
        private int featureCount;
        private bool sparseRows;

        /// <summary>
        /// With sparseRows the buffer is cleared after each added row; without it, a column not
        /// written in the next row keeps its previous value.
        /// </summary>
        public FeatureWriterTableDocument(Zenlelio.Micro.Data.TableDocument tableDocument, bool sparseRows = false)
        {
            this.sparseRows = sparseRows;
            this.irow = 0;
            featureCount = tableDocument.ColumnCount;
            features = new object[featureCount];
            this.tableDocument = tableDocument;
            if (this.tableDocument != null)
                tableAccessView = this.tableDocument.AccessDataView;
            this.tableDocument.TableConfigView.LockEventHandling(true);
        }

        /// <summary>
        /// Close sets the table to null, so the writer can't be reused afterwards.
        /// </summary>
        public override void Close()
        {
            this.irow = 0;
            this.tableDocument.TableConfigView.LockEventHandling(false);
            this.tableDocument.TableConfigView.UpdateRowsCollection();
            this.tableAccessView = null;
            this.tableDocument = null;
        }

        public override void Write(int icolumn, object val)
        {
            // Write nutzt den nachfolgenden Idx aus SetX/Y/Column...
            if (icolumn < 0 || featureCount <= icolumn)
                return;

            object value;
            if (val is Double)
            {
                value = Math.Round((Double)val, 5);
            }
            else
            {
                value = val;

            }

            features[icolumn] = value;
        }

        public override void NextRow()
        {
            irow++;
            if (tableAccessView != null)
            {
                tableAccessView.AddDataRow(features);
                if (sparseRows)
                {
                    for (int i = 0; i < featureCount; i++)
                        features[i] = null;
                }
            }
        }
    }
}
