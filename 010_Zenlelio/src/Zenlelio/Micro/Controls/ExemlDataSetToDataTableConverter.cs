/*
 * Turns a spectrum data set into a table document for display. Input that is not a data set,
 * including null, is replaced by a new empty data set. Each spectrum that is present adds a
 * wavelength column and a value column, in the order emission, excitation, extinction. All spectra
 * share one set of rows, so the table grows to the length of the longest spectrum. ConvertBack
 * throws, so the binding can only run one way.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Zenlelio.Micro.Data;
using ExemlDataSet = Purl.Net.Exeml.ExemlDataSet;
using SpectrumDataCollection = Purl.Net.Exeml.SpectrumDataCollection;

namespace Zenlelio.Micro.Controls {

    [ValueConversion(typeof(SpectrumDataCollection), typeof(TableDocument))]
    public class ExemlDataSetToDataTableConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var dataSet = value as ExemlDataSet;
            if ( dataSet == null ) {
                dataSet = new ExemlDataSet();
            }
            return new SpectrumDataTable(dataSet);
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

        #region Nested Types

        private class SpectrumDataTable : TableDocument {
            public SpectrumDataTable(ExemlDataSet data) {
                IsModified = true;
                AddColumns("emission", data.EmissionSpectrum);
                AddColumns("excitation", data.ExcitationSpectrum);
                AddColumns("extinction", data.ExtinctionSpectrum);
            }


            private void AddColumns(string spectrum, SpectrumDataCollection data) {
                if ( data == null ) {
                    return;
                }

                var wavelengthColumn = new DataColumn("wavelength of " + spectrum, typeof(double));
                wavelengthColumn.Caption = "wavelength of " + spectrum + " (nm)";
                var valueColumn = new DataColumn(spectrum, typeof(double));
                valueColumn.Caption = spectrum;

                // The index is read before the column is added, so it equals the new column's
                // position. The row loop below writes through these indexes.
                int wavelengthIndex = ColumnCount;
                Columns.Add(wavelengthColumn);
                int valueIndex = ColumnCount;
                Columns.Add(valueColumn);

                DataRowCollection rows = Rows;
                int count = data.Count;
                // Rows are only ever added. The loop starts at the current row count, so later
                // spectra reuse earlier rows. For example, emission with 5 points makes 5 rows,
                // and excitation with 8 points then adds rows 5 to 7; the emission cells in those
                // three rows stay unset.
                for ( int rowIndex = RowCount; rowIndex < count; rowIndex++ ) {
                    rows.Add(NewRow());
                }

                // Each point's X becomes the wavelength and its Y becomes the value, both at that
                // point's own row index.
                for ( int index = 0; index < count; index++ ) {
                    Point point = data[index];
                    rows[index][wavelengthIndex] = point.X;
                    rows[index][valueIndex] = point.Y;
                }
            }
        }
        #endregion
    }
}
