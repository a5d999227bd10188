/*
 * Buffers one row of values and writes it as a delimited text line to a StreamWriter on every
 * NextRow.
 */
using System;
using System.IO;
using System.Globalization;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    public class FeatureWriterFile : FeatureWriterBase
    {
        private StreamWriter writer;
        private int featureCount;
        private FeatureVector featureVector;
        private string csvSeparator;

        public FeatureWriterFile(StreamWriter writer, int featureCount)
        {
            this.writer = writer;
            this.featureCount = featureCount;

            featureVector = new FeatureVector(featureCount);

            // Uses the culture's list separator unless it equals the decimal separator, where a
            // number such as 3,5 would split into two fields; a semicolon is used then.
            CultureInfo ci = CultureInfo.CurrentCulture;
            this.csvSeparator = ci.TextInfo.ListSeparator; 
            if (this.csvSeparator.Equals(ci.NumberFormat.NumberDecimalSeparator))
                this.csvSeparator = ";";
        }

        public override void Close()
        {
        }

        public override void Write(int icolumn, object val)
        {
            // Write nutzt den nachfolgenden Idx aus SetX/Y/Column...
            if (icolumn < 0 || featureCount <= icolumn)
                return;

            object value;
            if (val is Double)
            {
                // Rounds to five decimals, so 2.0000049 becomes 2.
                value = Math.Round((Double)val, 5);
            }
            else
            {
                value = val;

            }

            if (icolumn < featureCount)
            {
                featureVector[icolumn] = value;
            }
        }

        /// <summary>
        /// The buffer isn't cleared after writing, so a column not written in the next row repeats
        /// its previous value.
        /// </summary>
        public override void NextRow()
        {
            SaveCSV(writer, featureVector, csvSeparator);
        }

        /// <summary>
        /// Returns false when writer is null or any exception occurs while the line is built or
        /// written, and true otherwise. Null values leave the field empty between separators,
        /// DBNull writes a single space, doubles use G14 in the current culture, dates use a
        /// round-trip format and strings are wrapped in double quotes. Example with ";" and a
        /// point-decimal culture: {1.5, null, "a"} gives 1.5;;"a".
        /// </summary>
        public static bool SaveCSV(StreamWriter writer, FeatureVector featureVector, string csvSeparator)
        {
            if (writer == null)
                return false;
            try
            {
                int featureCount = featureVector.Features.Length;
                string line = String.Empty;

                for (int c = 0; c < featureCount; c++)
                {
                    if (c > 0)
                        line += csvSeparator;

                    object value = featureVector[c];
                    if (value != null)
                    {
                        string valueString = null;
                        if (value is System.DBNull)
                            valueString = " ";
                        else if (value is Double)
                            valueString = ((Double)value).ToString("G14", CultureInfo.CurrentCulture);
                        else if (value is DateTime)
                            valueString = Utilities.PropertyConverter.GetRoundTripFormatStringFromDateTime((DateTime)value);
                        else if (value is string)
                            valueString = "\"" + ((string)value).Replace("\"", "\"\"") + "\"";
                        else
                            valueString = value.ToString();
                        line += valueString;
                    }
                }
                writer.WriteLine(line);
            }
            catch
            {
                return false;
            }
            return true;
        }


    }
}
