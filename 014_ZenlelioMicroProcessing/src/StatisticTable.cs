/*
 * Computes per-column statistics of a table's numeric columns and writes them into a results
 * table, one output column per selected input column and one row per selected statistic.
 * PreExecuteOverride checks both table references and empties a separate output table. ExecuteCore
 * then gathers each column's non-missing values into an array, heap-sorts it, and runs the
 * selected calculations in a fixed order, writing results row by row. The per-column fields min,
 * max, mean, sum, stdDev and variance carry values between those calculation steps.
 * PostExecuteOverride raises the output table's change notification once all rows are written.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;

namespace Zenlelio.Micro.Processing
{

    /// <summary>
    /// Function step whose settings are the input and output tables, a column selection, a flag set
    /// of statistics and a description switch; the Metadata entries added in the constructor mirror
    /// these five properties and their defaults.
    /// </summary>
    [Function("StatisticTable2", "Calculate Statistic Table", FunctionCategory.TableProcess)]
    public class StatisticTable : FunctionBase
    {
        #region Inner constructors and variables

        /// <summary>
        /// Set through InputTable; may refer to the same instance as outTableDoc, which ExecuteCore
        /// handles by writing into a temporary table first.
        /// </summary>
        private TableDocument inputTableDoc = null;
        private TableDocument outTableDoc = null;
        /// <summary>
        /// Raw selection text; ExecuteCore passes this field, not the ColumnSelection property, so
        /// an empty value reaches the column helper unchanged rather than as the localized "All".
        /// </summary>
        private string columnSelection = null;
        /// <summary>
        /// Flag set of statistics to compute; the default Min | Max | Count matches the default
        /// registered for "Operations" in the constructor.
        /// </summary>
        private StatisticalParameters operations = StatisticalParameters.Min | StatisticalParameters.Max | StatisticalParameters.Count;
        /// <summary>
        /// When true, output column 0 holds the statistic names and the value columns shift one
        /// place to the right.
        /// </summary>
        private bool addDescription = true;
        /// <summary>
        /// The value fields below are overwritten for each input column and shared between
        /// calculation branches, so a later statistic can reuse a value an earlier branch already
        /// computed for the same column.
        /// </summary>
        private double min = 0;
        private double max = 0;
        private double mean = 0;
        private int count = 0;
        /// <summary>
        /// -1 marks sum as not yet computed; ExecuteCore resets it to -1 at the start of every
        /// column, and CalculateMean overwrites it as a side effect.
        /// </summary>
        private double sum = -1;
        private double stdDev = 0;
        private double variance = 0;

        /// <summary>
        /// Display names of the statistics, looked up by position in ExecuteCore (statistics[0] for
        /// minimum up to statistics[17] for skewness).
        /// </summary>
        private MetadataListItemCollection statistics = new MetadataListItemCollection();

        /// <summary>
        /// Builds the name list used for the description column and registers the function's
        /// property metadata with their default values.
        /// </summary>
        public StatisticTable()
        {
            // The order of this array and of the name array below must match the hard-coded
            // indices used in ExecuteCore; moving an entry changes which name lands beside which
            // value.
            StatisticalParameters[] statValuesArr = new StatisticalParameters[]
            {
                StatisticalParameters.Min,

                StatisticalParameters.Max,
            
                StatisticalParameters.Mean,

                StatisticalParameters.Count,

                StatisticalParameters.Sum,

                StatisticalParameters.StdDev,

                StatisticalParameters.Range,

                StatisticalParameters.SumSquare,

                StatisticalParameters.Variance,

                StatisticalParameters.Quartile25,

                StatisticalParameters.Quartile50,

                StatisticalParameters.Quartile75,

                StatisticalParameters.Percentile10,

                StatisticalParameters.Percentile90,

                StatisticalParameters.Percentile1,

                StatisticalParameters.Percentile99,

                StatisticalParameters.Kurtosis,

                StatisticalParameters.Skewness
            };

            //Defines a list of strings and it is used to name the results in the statistics file

            string[] statValuesNamesLocArr = new string[]
            {
                "@StatisticalParameters_minParam|minimum",

                "@StatisticalParameters_maxParam|maximum",

                "@StatisticalParameters_meanParam|mean",

                "@StatisticalParameters_countParam|count",

                "@StatisticalParameters_sumParam|sum",

                "@StatisticalParameters_stdDevParam|stdDev",

                "@StatisticalParameters_rangeParam|range",

                "@StatisticalParameters_sumSquareParam|sumSquare",

                "@StatisticalParameters_varianceParam|variance",

                "@StatisticalParameters_quartile25Param|25quartile",

                "@StatisticalParameters_quartile50Param|50quartile",

                "@StatisticalParameters_quartile75Param|75quartile",

                "@StatisticalParameters_percentile10Param|10percentile",

                "@StatisticalParameters_percentile90Param|90percentile",

                "@StatisticalParameters_percentile1Param|1percentile",

                "@StatisticalParameters_percentile99Param|99percentile",

                "@StatisticalParameters_kurtosisParam|kurtosis",

                "@StatisticalParameters_skewnessParam|skewness"
            };

            // Pairs each flag with the name at the same position, so both arrays must keep equal
            // length and order.
            statistics.AddItems(statValuesArr, statValuesNamesLocArr);



            // Defaults here mirror the field initializers: empty selection, Min | Max | Count,
            // description on, and no output table.
            Metadata.Add(new FunctionPropertyMetadata("InputTable"));
            Metadata.Add(new FunctionPropertyMetadata("ColumnSelection", null, string.Empty, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("Operations", null, StatisticalParameters.Min | StatisticalParameters.Max | StatisticalParameters.Count, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("AddDescription", null, true, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("OutputTable", null, null, ShowAllMode.ShowAlways));
        }


        #endregion


        #region Input Properties

        /// <summary>
        /// Gets or sets the input DataTable
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public object InputTable
        {
            get { return inputTableDoc; }
            // A value of any other type becomes null through the as-cast; PreExecuteOverride then
            // rejects the run with an ArgumentException.
            set { inputTableDoc = value as TableDocument; }
        }


        /// <summary>
        /// Gets or sets a string which specifies the Column Names to be processed.
        /// </summary>
        [FunctionProperty]
        public string ColumnSelection
        {
            get
            {
                // Shows the localized "All" text whenever no selection is set, so a null and an
                // empty string look the same to the caller.
                if(string.IsNullOrEmpty(columnSelection))
                {
                    return Localizer.Instance.GetString("TableProcessingFunctions_All", "All");
                }
                return columnSelection;
            }
            set
            {
                columnSelection = value;
            }
        }


        /// <summary> 
        /// Gets or sets a variable which specifies the Mathematical Operations to perform for calculation
        /// </summary>
        [FunctionProperty]
        public StatisticalParameters Operations
        {
            get { return operations; }
            set
            {
                operations = value;
            }
        }


        /// <summary> 
        /// Gets or sets a flag for adding a description strings in the first column. 
        /// </summary>
        [FunctionProperty]
        public bool AddDescription
        {
            get { return addDescription; }
            set { addDescription = value; }
        }

        #endregion

        #region Output Properties

        /// <summary>
        /// Gets the output DataTable
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public object OutputTable
        {
            get { return outTableDoc; }
            // Same as-cast as InputTable: anything that is not a TableDocument leaves the output
            // reference null.
            set { outTableDoc = value as TableDocument; }
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Runs before ExecuteCore; both tables must be set, and a separate output table is emptied
        /// so that results start at row 0 of a table with no columns.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            if (inputTableDoc == null)
            {
                throw new ArgumentException("Invalid Input Table parameter value");
            }

            if (outTableDoc == null)
            {
                throw new ArgumentException("Invalid parameter value", "Output Table");
            }

            // outTableDoc = inTableDoc is not allowed because all column headers would be affected if an error occure 
            if (inputTableDoc != outTableDoc)
            {
                // clear the out data table to make sure that the new table is empty befor the operations are performed.
                if (outTableDoc.RowCount > 0 || outTableDoc.ColumnCount > 0)
                {
                    // Rows are cleared before columns; InitDataColumns clears the columns again in
                    // any case.
                    outTableDoc.Rows.Clear();
                    outTableDoc.Columns.Clear();
                }
            }
        }

        /// <summary>
        /// Raises the data-changed notification once, after ExecuteCore has turned events back on,
        /// so listeners see only the finished result.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();

            outTableDoc.RaiseDataChanged();
        }

        /// <summary>
        /// the main method for processing the column statistics. 
        /// </summary>
        protected override void ExecuteCore()
        {
            // outTableDoc and inputTableDoc may be 1 instance and we need the inputTableDoc after the first DataChanged event call
            bool outTableDocEventsLastState = false;
            // Events stay off for both documents during the whole computation, so the many
            // SetValue calls raise no change notifications.
            outTableDoc.EnableEvents(false, ref outTableDocEventsLastState);

            bool inputTableDocEventsLastState = false;
            inputTableDoc.EnableEvents(false, ref inputTableDocEventsLastState);

            // use a temporary data table so that the original data table doesn't change when the function is aborted

            bool outTableDocIsInputTablePointer = false;
            TableDocument tempTable;
            // When input and output are the same document, results go into a fresh table and are
            // copied over only at the end, so the input columns stay readable for every column
            // iteration.
            if (inputTableDoc == outTableDoc)
            {
                outTableDocIsInputTablePointer = true;
                tempTable = new TableDocument();
                tempTable.Name = "TempTable";
            }
            else
            {
                tempTable = outTableDoc;
            }

            // get column indices
            List<int> columnIndices = DataTableHelper.CreateColumnIndicesArray(inputTableDoc.Columns, this.columnSelection);
            // Creates the output columns before any value is written; the value column for
            // selection position i is at i + resultColStart.
            InitDataColumns(inputTableDoc, columnIndices, ref tempTable);

            // All result values go through the access view of the target table, which is either
            // the output document itself or the temporary table.
            DataTableAccessView accessView = tempTable.AccessDataView;

            // get the total number of Rows
            int totalRowCount = inputTableDoc.RowCount;

            int resultRowStart = 0;
            int resultColStart = 0;
            // With the description column in place, the first value column is column 1 instead of
            // column 0.
            if (addDescription)
            {
                resultColStart = 1;
            }


            //##################
            // Calculate total number of row entries to be calculated

            int currainOper = (int)operations;
            // Count the number of 1s in binary representation
            int numberOfSet = 0;
            // Counts the set bits of the operations flags, one progress step per selected
            // statistic and column; for the default Min | Max | Count and two selected columns
            // this gives 3 * 2 = 6 jobs.
            while (currainOper > 0)
            {
                if ((currainOper & 1) == 1)
                {
                    numberOfSet++;
                }
                currainOper >>= 1;
            }
            // Multiply count of 1s with the total number of columns
            int totalJobCount = numberOfSet * columnIndices.Count;
            // Passed to SetProgress and then post-incremented, so progress steps report 0, 1, 2,
            // ... up to totalJobCount - 1.
            int currJobCount = 0;

            //##################

            for (int i = 0; i < columnIndices.Count; i++)
            {
                // Column indices are used as 1-based throughout: every index is reduced by one
                // before it reaches Columns or the access view.
                DataColumn column = inputTableDoc.Columns[columnIndices[i] - 1];

                // another plausibility check for input data
                // stop on the first input column not of type double
                // the other columns should have nevertheless been processed and written in the output table
                if (column.DataType == typeof(string))
                {
                    // A string column stops the whole run with an exception; columns already
                    // handled have been written to the target table by this point, but in the
                    // same-table case they are never copied back.
                    throw new TableProcessingException(Localizer.Instance.GetGroupedString("TableProcessingFunctions", "StatisticsTableStringColumnError"));
                }

                // react on abort
                if (ExecuteSite.CancellationPending == true)
                {
                    // Cancellation leaves the loop after the previous column is complete; its
                    // results stay in the target table and the run ends normally through the
                    // empty-table check.
                    break;
                }


                // Each column writes its statistics from row 0 downward in the same fixed order,
                // so the rows line up across columns and with the description column.
                resultRowStart = 0;

                // Resets the marker so the Sum branch cannot pick up a sum left over from the
                // previous column.
                sum = -1;

                // intermediate variable
                count = CalculateCount(columnIndices[i] - 1, totalRowCount);
                Double[] arrDataValues = null;
                // Sized to the number of non-missing values; the fill loop below must skip exactly
                // the values CalculateCount skipped, or an index would run past the end.
                arrDataValues = new Double[count];

                // go over column and set values in array
                DataTableAccessView accessView2 = null;
                accessView2 = inputTableDoc.AccessDataView;

                // Next free slot in arrDataValues; after the loop it equals count.
                int counterTemp = 0;
                // extract values of column, store in array and sort the array
                for (int rowIndex = 0; rowIndex < totalRowCount; rowIndex++)
                {
                    Object valueObj2 = accessView2.GetValue(rowIndex, columnIndices[i] - 1);

                    // Continue, but do not perform calculation for missing values
                    if ((valueObj2 != null) && (valueObj2 != DBNull.Value))
                    {
                        // Missing values are left out rather than stored as zero, so every
                        // statistic works only on the present values.
                        arrDataValues[counterTemp] = ObjectToConverters.ObjectToDouble(valueObj2);
                        counterTemp++;
                    }
                }

                // The quartile and percentile methods read positions from this array and rely on
                // it being sorted ascending.
                HeapSort(arrDataValues, count);



                // minimum

                if ((this.operations & StatisticalParameters.Min) == StatisticalParameters.Min)
                {
                    // Every selected statistic follows the same pattern: compute, write to the
                    // current row of this column, label that row on the first column only, move to
                    // the next row and report progress.
                    min = CalculateMin(arrDataValues, count);
                    accessView.SetValue(resultRowStart, i + resultColStart, min);

                    // Labels are written only while handling the first selected column, since
                    // every later column fills the same rows.
                    if (addDescription && i == 0)
                    {
                        // first column of statistics output 
                        accessView.SetValue(resultRowStart, 0, statistics[0].Text);
                    }

                    resultRowStart++;

                    // The same progress call follows each statistic branch below; each adds one
                    // step of the totalJobCount computed above.
                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                if ((this.operations & StatisticalParameters.Max) == StatisticalParameters.Max)
                {
                    max = CalculateMax(arrDataValues, count);
                    accessView.SetValue(resultRowStart, i + resultColStart, max);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[1].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // mean
                if ((this.operations & StatisticalParameters.Mean) == StatisticalParameters.Mean)
                {
                    mean = CalculateMean(arrDataValues, count);
                    accessView.SetValue(resultRowStart, i + resultColStart, mean);

                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[2].Text);
                    }

                    resultRowStart++;
                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // get number of rows - only rows are processed with numeral values
                if ((this.operations & StatisticalParameters.Count) == StatisticalParameters.Count)
                {
                    // Count is the number of non-missing values, not the table's row count; for 10
                    // rows with 2 empty cells it writes 8.
                    accessView.SetValue(resultRowStart, i + resultColStart, count);

                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[3].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // This branch relies on the Mean branch running before it in the same column:
                // CalculateMean stores the sum in the field, so the sum is computed here only when
                // Mean is not selected.
                if ((this.operations & StatisticalParameters.Sum) == StatisticalParameters.Sum)
                {
                    // is sum already calculated through mean (we need sum now)? 
                    if ((this.operations & StatisticalParameters.Mean) != StatisticalParameters.Mean)
                    {
                        // Without Mean, sum still holds the -1 marker set at the start of the
                        // column, so it has to be computed here.
                        sum = CalculateSum(arrDataValues, count);
                    }

                    accessView.SetValue(resultRowStart, i + resultColStart, sum);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[4].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // standard deviation
                if ((this.operations & StatisticalParameters.StdDev) == StatisticalParameters.StdDev)
                {
                    // if mean of column was not calculated calculate mean of column first, because is used within the StdDev calculation
                    if ((this.operations & StatisticalParameters.Mean) != StatisticalParameters.Mean)
                    {
                        // The mean field holds a value only if the Mean branch ran for this
                        // column; otherwise it would still hold the previous column's mean.
                        mean = CalculateMean(arrDataValues, count);
                    }

                    // Sample standard deviation over count values; for 2, 4, 4, 4, 5, 5, 7, 9 the
                    // mean is 5, the squared deviations sum to 32, and sqrt(32 / 7) is about
                    // 2.138.
                    stdDev = CalculateStdDev(arrDataValues, count, mean, Convert.ToDouble(count));
                    accessView.SetValue(resultRowStart, i + resultColStart, stdDev);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[5].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                if ((this.operations & StatisticalParameters.Range) == StatisticalParameters.Range)
                {
                    // min and max operation was not alredy calculated, so calculate it
                    if ((this.operations & StatisticalParameters.Min) != StatisticalParameters.Min)
                    {
                        // Min and Max come from their own branches when selected, otherwise they
                        // are computed here; range = max - min, for example 9 - 2 = 7.
                        min = CalculateMin(arrDataValues, count);
                    }
                    if ((this.operations & StatisticalParameters.Max) != StatisticalParameters.Max)
                    {
                        max = CalculateMax(arrDataValues, count);
                    }
                    Double range = max - min;

                    accessView.SetValue(resultRowStart, i + resultColStart, range);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[6].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                if ((this.operations & StatisticalParameters.SumSquare) == StatisticalParameters.SumSquare)
                {
                    // sunSquared calculation
                    Double sumSquared = CalculateSumSquared(arrDataValues, count);

                    // The sum of squares is taken of the raw values, not of their deviations from
                    // the mean.
                    accessView.SetValue(resultRowStart, i + resultColStart, sumSquared);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[7].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // variance (mean and stdDev necessary)
                if ((this.operations & StatisticalParameters.Variance) == StatisticalParameters.Variance)
                {
                    // get mean and stdDev for variance calculation
                    if ((this.operations & StatisticalParameters.Mean) != StatisticalParameters.Mean)
                    {
                        mean = CalculateMean(arrDataValues, count);
                    }

                    if ((this.operations & StatisticalParameters.StdDev) != StatisticalParameters.StdDev)
                    {
                        stdDev = CalculateStdDev(arrDataValues, count, mean, Convert.ToDouble(count));
                    }

                    // Variance is the square of the sample standard deviation, so it uses the same
                    // n - 1 divisor; for the values above, 32 / 7 is about 4.571.
                    variance = Math.Pow(stdDev, 2);

                    accessView.SetValue(resultRowStart, i + resultColStart, variance);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[8].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // 25 quartile
                if ((this.operations & StatisticalParameters.Quartile25) == StatisticalParameters.Quartile25)
                {
                    // Quartiles and percentiles read positions in the sorted array; with no values
                    // they return -1.
                    Double quarile25 = Calculate25Quartile(arrDataValues, count);
                    accessView.SetValue(resultRowStart, i + resultColStart, quarile25);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[9].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // 50 quartile
                if ((this.operations & StatisticalParameters.Quartile50) == StatisticalParameters.Quartile50)
                {
                    Double quarile50 = Calculate50Quartile(arrDataValues, count);
                    accessView.SetValue(resultRowStart, i + resultColStart, quarile50);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[10].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // 75 quartile
                if ((this.operations & StatisticalParameters.Quartile75) == StatisticalParameters.Quartile75)
                {
                    Double quarile75 = Calculate75Quartile(arrDataValues, count);
                    accessView.SetValue(resultRowStart, i + resultColStart, quarile75);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[11].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // 10 percentile
                if ((this.operations & StatisticalParameters.Percentile10) == StatisticalParameters.Percentile10)
                {
                    // The percentile argument is an integer between 0 and 100; CalculatePercentile
                    // interpolates between two neighbouring sorted values in steps of 1/100.
                    Double percentile10 = CalculatePercentile(10, arrDataValues, count);
                    accessView.SetValue(resultRowStart, i + resultColStart, percentile10);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[12].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // 90 percentile
                if ((this.operations & StatisticalParameters.Percentile90) == StatisticalParameters.Percentile90)
                {
                    Double percentile90 = CalculatePercentile(90, arrDataValues, count);

                    accessView.SetValue(resultRowStart, i + resultColStart, percentile90);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[13].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // 1 percentile
                if ((this.operations & StatisticalParameters.Percentile1) == StatisticalParameters.Percentile1)
                {
                    Double percentile1 = CalculatePercentile(1, arrDataValues, count);
                    accessView.SetValue(resultRowStart, i + resultColStart, percentile1);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[14].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // 99 percentile
                if ((this.operations & StatisticalParameters.Percentile99) == StatisticalParameters.Percentile99)
                {
                    Double percentile99 = CalculatePercentile(99, arrDataValues, count);
                    accessView.SetValue(resultRowStart, i + resultColStart, percentile99);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[15].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // kurtosis
                if ((this.operations & StatisticalParameters.Kurtosis) == StatisticalParameters.Kurtosis)
                {

                    // Get mean, stdDev and variance
                    if ((this.operations & StatisticalParameters.Mean) != StatisticalParameters.Mean)
                    {
                        mean = CalculateMean(arrDataValues, count);
                    }

                    if ((this.operations & StatisticalParameters.StdDev) != StatisticalParameters.StdDev)
                    {
                        stdDev = CalculateStdDev(arrDataValues, count, mean, Convert.ToDouble(count));
                    }

                    if ((this.operations & StatisticalParameters.Variance) != StatisticalParameters.Variance)
                    {
                        // Kurtosis uses variance only as a -1 check; the fourth and second moment
                        // sums are computed inside CalculateKurtosis.
                        variance = Math.Pow(stdDev, 2);
                    }

                    // For fewer than four values the result is 0, and -1 if the mean is -1.
                    Double kurtosis = CalculateKurtosis(arrDataValues, count, mean, variance);

                    accessView.SetValue(resultRowStart, i + resultColStart, kurtosis);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[16].Text);
                    }
                    resultRowStart++;

                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }


                // skewness
                if ((this.operations & StatisticalParameters.Skewness) == StatisticalParameters.Skewness)
                {
                    // Get mean and stdDev
                    if ((this.operations & StatisticalParameters.Mean) != StatisticalParameters.Mean)
                    {
                        mean = CalculateMean(arrDataValues, count);
                    }

                    if ((this.operations & StatisticalParameters.StdDev) != StatisticalParameters.StdDev)
                    {
                        stdDev = CalculateStdDev(arrDataValues, count, mean, Convert.ToDouble(count));
                    }

                    // The last statistic in the fixed order, so no row advance follows it.
                    Double skewness = CalculateSkewness(arrDataValues, count, mean, stdDev);

                    accessView.SetValue(resultRowStart, i + resultColStart, skewness);
                    if (addDescription && i == 0)
                    {
                        accessView.SetValue(resultRowStart, 0, statistics[17].Text);
                    }

                    // resultRowStart is not advanced here because no further row is written for
                    // this column.
                    ExecuteSite.SetProgress(currJobCount++, totalJobCount, base.Name + "...");
                }

            }// for

            // An empty result covers no selected statistic, no selected column, or cancellation
            // before the first column; the run then fails instead of leaving an empty output.
            if (accessView.RowCount == 0)
            {
                throw new TableProcessingException(Localizer.Instance.GetGroupedString("TableProcessingFunctions", "EmptyOutputTable"));
            }

            if (outTableDocIsInputTablePointer)
            {
                // Only now is the shared input/output document replaced by the results, after
                // every column has been read from it.
                outTableDoc.CopyFrom(tempTable);
            }

            // re-enable the events of both tables
            outTableDoc.EnableEvents(true, ref outTableDocEventsLastState);
            // Events are turned back on before PostExecuteOverride raises the change notification.
            inputTableDoc.EnableEvents(true, ref inputTableDocEventsLastState);
        }
        #endregion

        #region Initialisation methods

        /// <summary>
        /// Creates the output columns for the selected input columns.
        /// </summary>
        /// <param name="inDataTable"></param>
        /// <param name="columnIndices"></param>
        /// <param name="outDataTable"></param>
        private void InitDataColumns(TableDocument inDataTable, List<int> columnIndices, ref TableDocument outDataTable)
        {
            // Rebuilds the output column layout: an optional string description column at position
            // 0, then one double column per selected input column, in selection order.
            DataColumnCollection inputTableColumns = inDataTable.Columns;
            DataColumnCollection outTableColumns = outDataTable.Columns;

            // if one of them is missing, leave immediately
            if (inputTableColumns == null || columnIndices == null || outTableColumns == null)
            {
                return;
            }

            // Any existing columns are removed, so a reused output table never keeps columns from
            // an earlier run.
            if (outTableColumns.Count > 0)
            {
                outTableColumns.Clear();
            }

            // both tables are tables without physical representation
            // so we can work very save here

            if (addDescription)
            {
                // add the description column
                DataColumn columnDescription;
                // Holds the statistic names; the name is fixed, and only the caption is localized.
                columnDescription = new DataColumn("Description", typeof(string));
                string finalName = Localizer.Instance.GetString("StatisticalParameters_DescriptionColumn", "description");
                columnDescription.Caption = finalName;
                outTableColumns.Add(columnDescription);
            }

            foreach (int columnIndex in columnIndices)
            {
                // Copies the input column's properties, so the output column normally carries the
                // same name as its source column.
                DataColumn newColumn = DataTableHelper.CopyDataColumnProperties(inputTableColumns[columnIndex - 1]);
                // Output values are always doubles, whatever the source column type was, because
                // every statistic is written as a double or an int count.
                newColumn.DataType = typeof(Double);

                //for good or bad the double column is added right to the end.
                try
                {
                    // Any exception from adding the column or copying its view settings is
                    // swallowed, and the loop goes on with the next selected column.
                    outTableColumns.Add(newColumn);

                    // The source view is looked up by position and the target view by the new
                    // column's name, which carries the display settings across.
                    DataTableColumnView inCv = inDataTable.TableConfigView.Columns[columnIndex - 1];
                    DataTableColumnView outCv = outDataTable.TableConfigView.Columns[newColumn.ColumnName];

                    outCv.CopyColumnViewFrom(inCv);
                }
                catch (System.Exception)
                {
                    // ignore duplicate column problems
                }
            }
        }

        #endregion

        #region Statistic calculation methods
        /// <summary>
        /// Computes the minimum value of a specified data column.
        /// </summary>
        /// <param name="arrDataValues">The values of the data column.</param>
        /// <param name="rowCount">The total number of values.</param>
        /// <returns>The minimum value of data column.</returns>
        private static double CalculateMin(double[] arrDataValues, int rowCount)
        {
            // Scans the first rowCount values, starting from element 0; -1 is the result for an
            // empty column.
            double min = rowCount > 0 ? arrDataValues[0] : -1;
            for (int rowIndex = 1; rowIndex < rowCount; rowIndex++)
            {
                if (arrDataValues[rowIndex] < min)
                {
                    min = arrDataValues[rowIndex];
                }
            }
            return min;
        }

        /// <summary>
        /// Computes the maximum value of a specified data column.
        /// </summary>
        /// <param name="arrDataValues">The values of the data column.</param>
        /// <param name="rowCount">The total number of values.</param>
        /// <returns>The maximum value of data column.</returns>
        private static double CalculateMax(double[] arrDataValues, int rowCount)
        {
            double max = rowCount > 0 ? arrDataValues[0] : -1;
            for (int rowIndex = 1; rowIndex < rowCount; rowIndex++)
            {
                if (arrDataValues[rowIndex] > max)
                {
                    max = arrDataValues[rowIndex];
                }
            }
            return max;
        }


        /// <summary>
        /// Computes the mean value of a specified data column
        /// </summary>
        /// <param name="arrDataValues"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        private double CalculateMean(double[] arrDataValues, int rowCount)
        {
            // Stores the sum in the shared field as well as returning the mean; ExecuteCore relies
            // on that to skip a second summation for Sum.
            sum = CalculateSum(arrDataValues, rowCount);

            if (sum == -1)
            {
                return -1;
            }

            // The divisor is the count field, not rowCount; ExecuteCore always passes count, so
            // both agree. With no values the mean is -1.
            if (count <= 0)
            {
                return -1;
            }

            return sum / count;
        }


        /// <summary>
        /// Computes the sum value of a specified data column
        /// </summary>
        /// <param name="arrDataValues"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        private static double CalculateSum(double[] arrDataValues, int rowCount)
        {
            double sum = 0;

            // one pass

            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                sum += arrDataValues[rowIndex];
            }
            return sum;

        }

        /// <summary>
        /// Returns the number of occurance of value in the column. 
        /// Value missing = 0 (blank fields or DBNULL in SQL databanl).
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        private int CalculateCount(int columnIndex, int rowCount)
        {
            // First pass over the column: counts the cells that are neither null nor DBNull, which
            // fixes the size of the value array.
            DataTableAccessView accessView = inputTableDoc.AccessDataView;

            int count = 0;
            // one pass

            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                Object valueObj2 = accessView.GetValue(rowIndex, columnIndex);
                //conversion validity check 
                if ((valueObj2 != null) && (valueObj2 != DBNull.Value))
                {
                    // Must apply exactly the same test as the fill loop in ExecuteCore, because
                    // that loop writes one array slot per counted cell.
                    count++;
                }
            }
            return count;
        }

        // the standard deviation of a sample is defined as the root of the measure of dispersal expected value 

        /// <summary>
        /// Computes the sample standard deviation.
        /// </summary>
        /// <param name="arrDataValues"></param>
        /// <param name="rowCount"></param>
        /// <param name="meanPar"></param>
        /// <param name="countPar"></param>
        /// <returns></returns>
        private static double CalculateStdDev(double[] arrDataValues, int rowCount, double meanPar, double countPar)
        {
            // if mean is -1 an error occured
            if (meanPar == -1)
            {
                // A mean of -1 is taken as the failure result from CalculateMean, so the standard
                // deviation is -1 as well.
                return -1;
            }

            if (countPar == -1)
            {
                return -1;
            }

            // if only one or zero values are in column stdDev is ever 0
            // see also: http://mathworld.wolfram.com/SampleStandardDeviation.html
            if (countPar == 0 || countPar == 1)
            {
                // Zero or one value gives 0 instead of dividing by countPar - 1, which would be
                // zero or negative.
                return 0;
            }

            // after the mean is calculated we can optimice 
            // the stddev calculation 

            Double sum = 0;

            // one pass
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                // Sums squared deviations from the supplied mean, so the mean must belong to the
                // same values.
                sum += Math.Pow(arrDataValues[rowIndex] - meanPar, 2);
            }

            // Divides by n - 1, the sample form; for 1, 2, 3 the squared deviations sum to 2 and
            // sqrt(2 / 2) = 1.
            Double stdDev = Math.Sqrt(sum / (countPar - 1));

            return stdDev;
        }


        /// <summary>
        /// Computes the sum of the squared values.
        /// </summary>
        /// <param name="arrDataValues"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        private static double CalculateSumSquared(double[] arrDataValues, int rowCount)
        {
            double sumSquared = 0.0;
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                // Math.Pow(x, 2) squares the raw value; for 1, 2, 3 the result is 14.
                sumSquared += Math.Pow(arrDataValues[rowIndex], 2);
            }
            return sumSquared;
        }


        /// <summary>
        /// Calculate25Quartile
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="rowCount"></param>
        /// <param name="countVal"></param>
        /// <returns></returns>
        private double Calculate25Quartile(int columnIndex, int rowCount, int countVal)
        {
            DataTableAccessView accessView = inputTableDoc.AccessDataView;

            int orderedSize = countVal;

            // handle cases where size of data is 0 or 1
            if (orderedSize <= 0)
            {
                return -1;
            }
            else if (orderedSize == 1)
            {
                return Convert.ToDouble(accessView.GetValue(0, columnIndex));
            }

            // calculate n - function of size of ordered data
            int n = (orderedSize - 1) / 4;

            // calculate m - function of size of ordered data
            int m = (orderedSize - 1) % 4;

            // calculate a_n and an_1
            Double a_n = Convert.ToDouble(accessView.GetValue(n, columnIndex));
            Double an_1 = Convert.ToDouble(accessView.GetValue(n + 1, columnIndex));
            return a_n + (m * (an_1 - a_n)) / 4;
        }

        /// <summary>
        /// Calculate25Quartile
        /// </summary>
        /// <param name="arrDataValues"></param>
        /// <param name="countVal"></param>
        /// <returns></returns>
        private static double Calculate25Quartile(double[] arrDataValues, int countVal)
        {
            // Interpolates the lower quartile at position (size - 1) / 4 in the sorted values, in
            // steps of a quarter.
            int orderedSize = countVal;

            // handle cases where size of data is 0 or 1
            if (orderedSize <= 0)
            {
                // -1 is the result for an empty column.
                return -1;
            }
            else if (orderedSize == 1)
            {
                // With one value there is no neighbour to interpolate with, so that value is the
                // quartile.
                return arrDataValues[0];
            }

            // calculate n - function of size of ordered data
            int n = (orderedSize - 1) / 4;

            // calculate m - function of size of ordered data
            int m = (orderedSize - 1) % 4;

            // calculate a_n and an_1
            Double a_n = arrDataValues[n];
            // For size of at least 2, n is at most size - 2, so n + 1 always stays inside the
            // sorted values.
            Double an_1 = arrDataValues[n + 1];
            // m is the remainder in quarters; for 6 values, 5 / 4 gives n = 1 and m = 1, so the
            // result is a[1] + (a[2] - a[1]) / 4. For 9 values m is 0 and the result is exactly
            // a[2].
            return a_n + (m * (an_1 - a_n)) / 4;
        }


        /// <summary>
        /// Calculate50Quartile
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="rowCount"></param>
        /// <param name="countVal"></param>
        /// <returns></returns>
        private double Calculate50Quartile(int columnIndex, int rowCount, int countVal)
        {
            DataTableAccessView accessView = inputTableDoc.AccessDataView;

            int orderedSize = countVal;

            // handle cases where size of data is 0 or 1
            if (orderedSize <= 0)
            {
                return -1;
            }
            else if (orderedSize == 1)
            {
                return Convert.ToDouble(accessView.GetValue(0, columnIndex));
            }

            // calculate n - function of size of ordered data
            int n = (orderedSize - 1) / 2;

            // calculate m - function of size of ordered data
            int m = (orderedSize - 1) % 2;

            // calculate a_n and an_1
            Double a_n = Convert.ToDouble(accessView.GetValue(n, columnIndex));
            Double an_1 = Convert.ToDouble(accessView.GetValue(n + 1, columnIndex));
            return a_n + (m * (an_1 - a_n)) / 2;
        }

        /// <summary>
        /// Calculate50Quartile
        /// </summary>
        /// <param name="arrDataValues"></param>
        /// <param name="countVal"></param>
        /// <returns></returns>
        private static double Calculate50Quartile(double[] arrDataValues, int countVal)
        {
            // Median by the same scheme with halves: position (size - 1) / 2 in the sorted values.
            int orderedSize = countVal;

            // handle cases where size of data is 0 or 1
            if (orderedSize <= 0)
            {
                // -1 is the result for an empty column.
                return -1;
            }
            else if (orderedSize == 1)
            {
                return arrDataValues[0];
            }

            // calculate n - function of size of ordered data
            int n = (orderedSize - 1) / 2;

            // calculate m - function of size of ordered data
            int m = (orderedSize - 1) % 2;

            // calculate a_n and an_1
            Double a_n = arrDataValues[n];
            // n + 1 stays in range because n is at most size - 2 whenever size is at least 2.
            Double an_1 = arrDataValues[n + 1];
            // For 4 values, n = 1 and m = 1, giving the midpoint of a[1] and a[2]; for 5 values, m
            // = 0 and a[2] is returned.
            return a_n + (m * (an_1 - a_n)) / 2;
        }

        /// <summary>
        /// Calculate75Quartile
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="rowCount"></param>
        /// <param name="countVal"></param>
        /// <returns></returns>
        private double Calculate75Quartile(int columnIndex, int rowCount, int countVal)
        {
            DataTableAccessView accessView = inputTableDoc.AccessDataView;

            int orderedSize = countVal;

            // handle cases where size of data is 0 or 1
            if (orderedSize <= 0)
            {
                return -1;
            }
            else if (orderedSize == 1)
            {
                return Convert.ToDouble(accessView.GetValue(0, columnIndex));
            }

            // calculate n - function of size of ordered data
            int n = 3 * (orderedSize - 1) / 4;

            // calculate m - function of size of ordered data
            int m = 3 * (orderedSize - 1) % 4;

            // calculate a_n and an_1
            Double a_n = Convert.ToDouble(accessView.GetValue(n, columnIndex));
            Double an_1 = Convert.ToDouble(accessView.GetValue(n + 1, columnIndex));
            return a_n + (m * (an_1 - a_n)) / 4;
        }

        /// <summary>
        /// Calculate75Quartile
        /// </summary>
        /// <param name="arrDataValues"></param>
        /// <param name="countVal"></param>
        /// <returns></returns>
        private static double Calculate75Quartile(double[] arrDataValues, int countVal)
        {
            // ordered size  of data
            int orderedSize = countVal;

            // handle cases where size of data is 0 or 1
            if (orderedSize <= 0)
            {
                return -1;
            }
            else if (orderedSize == 1)
            {
                // A single value is its own upper quartile.
                return arrDataValues[0];
            }

            // calculate n - function of size of ordered data
            int n = 3 * (orderedSize - 1) / 4;

            // calculate m - function of size of ordered data
            int m = 3 * (orderedSize - 1) % 4;

            // calculate a_n and an_1
            Double a_n = arrDataValues[n];
            // 3 * (size - 1) / 4 is below size - 1 for any size of at least 2, so n + 1 is a valid
            // position; for size 2 it gives n = 0.
            Double an_1 = arrDataValues[n + 1];
            // For 6 values, 3 * 5 = 15 gives n = 3 and m = 3, so the result is a[3] + 3 * (a[4] -
            // a[3]) / 4.
            return a_n + (m * (an_1 - a_n)) / 4;
        }


        /// <summary>
        /// Calculates percentiles
        /// </summary>
        /// <param name="percentile"></param>
        /// <param name="columnIndex"></param>
        /// <param name="rowCount"></param>
        /// <param name="countVal"></param>
        /// <returns></returns>
        private double CalculatePercentile(int percentile, int columnIndex, int rowCount, int countVal)
        {
            DataTableAccessView accessView = inputTableDoc.AccessDataView;

            int orderedSize = countVal;

            // handle cases where size of data is 0 or 1
            if (orderedSize <= 0)
            {
                return -1;
            }
            else if (orderedSize == 1)
            {
                return Convert.ToDouble(accessView.GetValue(0, columnIndex));
            }

            // calculate n - function of size of ordered data
            int n = (orderedSize - 1) * percentile / 100;

            // calculate m - function of size of ordered data
            int m = (orderedSize - 1) * percentile % 100;

            // calculate a_n and an_1
            Double a_n = Convert.ToDouble(accessView.GetValue(n, columnIndex));
            Double an_1 = Convert.ToDouble(accessView.GetValue(n + 1, columnIndex));
            return a_n + (m * (an_1 - a_n)) / 100;
        }


        /// <summary>
        /// Calculates percentiles.
        /// </summary>
        /// <param name="percentile"></param>
        /// <param name="arrDataValues"></param>
        /// <param name="countVal"></param>
        /// <returns></returns>
        private static double CalculatePercentile(int percentile, double[] arrDataValues, int countVal)
        {
            // General form of the quartile scheme: position (size - 1) * percentile / 100 in the
            // sorted values, with the remainder in hundredths.
            int orderedSize = countVal;

            // handle cases where size of data is 0 or 1
            if (orderedSize <= 0)
            {
                // -1 is the result for an empty column, as for the quartiles.
                return -1;
            }
            else if (orderedSize == 1)
            {
                return arrDataValues[0];
            }

            // calculate n - function of size of ordered data
            int n = (orderedSize - 1) * percentile / 100;

            // calculate m - function of size of ordered data
            int m = (orderedSize - 1) * percentile % 100;

            // calculate a_n and an_1
            Double a_n = arrDataValues[n];
            // For percentile values below 100, n is at most size - 2, so the neighbour read here
            // is always inside the sorted values.
            Double an_1 = arrDataValues[n + 1];
            // For 6 values and percentile 90, 5 * 90 = 450 gives n = 4 and m = 50, so the result
            // is the midpoint of a[4] and a[5]; for 11 values and percentile 10, m = 0 and a[1] is
            // returned.
            return a_n + (m * (an_1 - a_n)) / 100;
        }


        /// <summary>
        /// Calculates the kurtosis.
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="rowCount"></param>
        /// <param name="countVal"></param>
        /// <param name="meanVal"></param>
        /// <param name="varianceVal"></param>
        /// <returns></returns>
        private double CalculateKurtosis(int columnIndex, int rowCount, int countVal, double meanVal, double varianceVal)
        {
            // if mean is -1 an error occured
            Double mean = meanVal;
            if (mean == -1)
            {
                return -1;
            }

            int requestedSize = countVal;

            // The kurtosis is not defined for less than 4 entries, so return 0 as the kurtosis
            // for a flat sample
            if (requestedSize < 4)
            {
                return 0;
            }

            DataTableAccessView accessView = inputTableDoc.AccessDataView;

            Double sum = 0;
            Double sum2 = 0;


            // we can reduce runtime if we calculate incontext with the mean
            for (int rowIndex = 0; rowIndex < requestedSize; rowIndex++)
            {
                // consult previous value to calculate (value1 - mean)
                Double sumHelp = Convert.ToDouble(accessView.GetValue(rowIndex, columnIndex)) - mean;

                sum += Math.Pow(sumHelp, 4);

                Double sum2Help = Math.Pow(sumHelp, 2);
                sum2 += sum2Help;
            }


            // if variance is -1 an error occured
            if (varianceVal == -1)
            {
                return -1;
            }

            // calculate the unbiased kurtosis for a smaller sample Size
            double kurtosis;
            double help1 = requestedSize - 1;
            double help2 = Math.Pow(sum2, 2);

            if (countVal < 1291)
            {
                kurtosis = (requestedSize + 1) * requestedSize * (requestedSize - 1) * sum / ((requestedSize - 2) * (requestedSize - 3) * help2) - 3 * Math.Pow(help1, 2) / ((requestedSize - 2) * (requestedSize - 3));
            }
            else
            {
                kurtosis = requestedSize * sum / help2 - 3;
            }
            return kurtosis;
        }


        /// <summary>
        /// Calculates the kurtosis.
        /// </summary>
        /// <param name="arrDataValues"></param>
        /// <param name="countVal"></param>
        /// <param name="meanVal"></param>
        /// <param name="varianceVal"></param>
        /// <returns></returns>
        private static double CalculateKurtosis(double[] arrDataValues, int countVal, double meanVal, double varianceVal)
        {
            // if mean is -1 an error occured
            Double mean = meanVal;
            // Excess kurtosis of the values; a mean of -1 is passed through as -1.
            if (mean == -1)
            {
                return -1;
            }

            // Only the first countVal entries take part, which ExecuteCore fills with the column's
            // non-missing values.
            int rowCount = countVal;

            // get number of rows
            // The kurtosis is not defined for less than 4 entries, so return 0 as the kurtosis
            // for a flat sample
            if (rowCount < 4)
            {
                // Fewer than four values would make (n - 2) * (n - 3) zero or negative in the
                // small-sample formula, so 0 is returned instead.
                return 0;
            }

            Double sum = 0;
            Double sum2 = 0;


            // we can reduce runtime if we calculate incontext with the mean
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                // consult previous value to calculate (value1 - mean)
                Double sumHelp = arrDataValues[rowIndex] - mean;

                // One pass gathers both the fourth-power and the squared deviation sums around the
                // supplied mean.
                sum += Math.Pow(sumHelp, 4);

                Double sum2Help = Math.Pow(sumHelp, 2);
                sum2 += sum2Help;
            }


            // if variance is -1 an error occured
            if (varianceVal == -1)
            {
                // The variance takes part only in this -1 check; the formulas below use the
                // squared-deviation sum.
                return -1;
            }

            // calculate the unbiased kurtosis for a smaller sample Size
            double kurtosis;
            double help1 = rowCount - 1;
            double help2 = Math.Pow(sum2, 2);

            // Below 1291 values the bias-corrected formula is used, and from 1291 on the plain
            // one.
            if (countVal < 1291)
            {
                // For 1, 2, 3, 4 the mean is 2.5, the sum of fourth powers is 10.25 and the
                // squared sum is 5, so 5*4*3*10.25 / (2*1*25) = 12.3, minus 3*9/2 = 13.5, which
                // gives -1.2.
                kurtosis = (rowCount + 1) * rowCount * (rowCount - 1) * sum / ((rowCount - 2) * (rowCount - 3) * help2) - 3 * Math.Pow(help1, 2) / ((rowCount - 2) * (rowCount - 3));
            }
            else
            {
                // Plain moment form: n times the fourth-power sum over the squared second-moment
                // sum, minus 3.
                kurtosis = rowCount * sum / help2 - 3;
            }
            return kurtosis;
        }


        /// <summary>
        /// Calculates the skewness.
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="rowCount"></param>
        /// <param name="countVal"></param>
        /// <param name="meanVal"></param>
        /// <param name="stdDevVal"></param>
        /// <returns></returns>
        private double CalculateSkewness(int columnIndex, int rowCount, int countVal, double meanVal, double stdDevVal)
        {
            // if mean is -1 an error occured
            Double mean = meanVal;
            if (mean == -1)
            {
                return -1;
            }

            int requestedSize = countVal;

            // The skewness is not defined for less than 3 entries, so return 0 as the skewness
            // for a flat sample
            if (requestedSize < 3)
            {
                return 0;
            }

            // if stdDev is -1 an error occured
            Double stdDev = stdDevVal;
            if (stdDev == -1)
            {
                return -1;
            }

            DataTableAccessView accessView = inputTableDoc.AccessDataView;

            Double sum = 0;
            // we can reduce runtime if we calculate incontext with the mean
            for (int rowIndex = 0; rowIndex < requestedSize; rowIndex++)
            {
                // consult previous value to calculate (value1 - mean)
                Double sumHelp = Convert.ToDouble(accessView.GetValue(rowIndex, columnIndex)) - mean;
                sumHelp /= stdDev;
                sumHelp = Math.Pow(sumHelp, 3);
                sum += sumHelp;
            }
            Double skewness;
            if (countVal < 1291)
            {
                skewness = (Double)(sum * requestedSize) / ((requestedSize - 1) * (requestedSize - 2));
            }
            else
            {
                skewness = sum / (requestedSize - 1);
            }
            return skewness;
        }


        /// <summary>
        /// Calculates the skewness.
        /// </summary>
        /// <param name="arrDataValues"></param>
        /// <param name="countVal"></param>
        /// <param name="meanVal"></param>
        /// <param name="stdDevVal"></param>
        /// <returns></returns>
        private static double CalculateSkewness(double[] arrDataValues, int countVal, double meanVal, double stdDevVal)
        {
            // if mean is -1 an error occured
            Double mean = meanVal;
            // A mean of -1 is passed through as -1, as in the other moment methods.
            if (mean == -1)
            {
                return -1;
            }

            // get number of rows
            int rowCount = countVal;

            // The skewness is not defined for less than 3 entries, so return 0 as the skewness
            // for a flat sample
            if (rowCount < 3)
            {
                // Fewer than three values would make (n - 1) * (n - 2) zero in the small-sample
                // formula, so 0 is returned instead.
                return 0;
            }


            // if stdDev is -1 an error occured
            Double stdDev = stdDevVal;
            // A standard deviation of -1 comes from CalculateStdDev's failure result and is passed
            // through.
            if (stdDev == -1)
            {
                return -1;
            }

            Double sum = 0;
            // we can reduce runtime if we calculate incontext with the mean
            for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
            {
                // consult previous value to calculate (value1 - mean)
                Double sumHelp = arrDataValues[rowIndex] - mean;

                // Each deviation is scaled by the sample standard deviation before cubing, so the
                // sum is a sum of cubed z-scores.
                sumHelp /= stdDev;

                sumHelp = Math.Pow(sumHelp, 3);
                sum += sumHelp;
            }
            Double skewness;

            // Same 1291 count limit as for kurtosis selects between the two formulas.
            if (countVal < 1291)
            {
                // For 1, 2, 6 the mean is 3, the standard deviation is sqrt(7), the cubed z-scores
                // sum to about 0.972, and 0.972 * 3 / (2 * 1) gives about 1.458.
                skewness = (Double)(sum * rowCount) / ((rowCount - 1) * (rowCount - 2));
            }
            else
            {
                // For large samples the cube sum is divided by n - 1 only.
                skewness = sum / (rowCount - 1);
            }
            return skewness;
        }

        /// <summary>
        /// Sorts the first size2 values of the array in ascending order.
        /// </summary>
        /// <param name="arrValue"></param>
        /// <param name="size2"></param>
        private void HeapSort(double[] arrValue, int size2)
        {
            // Builds a max-heap over the first size2 entries; entries beyond size2 are never
            // touched.
            BuildHeap(arrValue, size2);

            // loop with two indexes
            for (int j = size2 - 1; j >= 1; j--)
            {
                // Each pass moves the current maximum at the root to position j and sifts the
                // displaced value back into the shrinking heap [0, j - 1]; for 3, 1, 2 the passes
                // give 2, 1, 3 and then 1, 2, 3.
                double tempHolder = arrValue[j];
                arrValue[j] = arrValue[0];

                // After the last pass with j = 1 the whole range is sorted ascending; with size2
                // of 0 or 1 the loop does not run.
                InsertSpecial(tempHolder, arrValue, 0, j - 1);
            }
        }


        /// <summary>
        /// Generates a heap containing the elements of the array
        /// </summary>
        /// <param name="arrValue">The array containing the values of raw data</param>
        private void BuildHeap(double[] arrValue, int size2)
        {
            // Starts at the last parent, (size2 - 2) / 2, and works back to the root, so every
            // subtree is already a heap when its parent is sifted.
            for (int i = (size2 - 2) / 2; i >= 0; i--)
            {
                // With size2 = 1 the start index is 0 and this call just writes the single value
                // back; with size2 = 0 it is -1 and the loop does not run.
                InsertSpecial(arrValue[i], arrValue, i, (size2 - 1));
            }
        }

        /// <summary>
        /// Inserts the node into heap array with root node start.
        /// </summary>
        /// <param name="x">Node to be inserted.</param>
        /// <param name="heap">The array in which x is to be inserted.</param>
        /// <param name="start">Root node for insertion.</param>
        /// <param name="end">Last node.</param>
        private static void InsertSpecial(double x, double[] heap, int start, int end)
        {
            // Sifts x down from start, moving children up into the hole until x fits; x is written
            // only once, at the end.
            int child;
            child = 2 * start + 1;
            // end is inclusive, so child may equal end; children are at 2 * start + 1 and 2 *
            // start + 2.
            while (child <= end)
            {
                // return node with larger value of heap[child].heap[child+1] as child.
                if (child < end && heap[child] < heap[child + 1])
                {
                    // Takes the right child when it is larger, but only while it lies inside end.
                    child++;
                }
                // The test is strict, so a child equal to x still moves up and x sinks below it;
                // the order stays correct either way.
                if (x > heap[child])
                {
                    break;
                }
                // Moves the larger child into the hole and continues one level down.
                heap[start] = heap[child];
                start = child;
                child = 2 * start + 1;
            }
            // Writes x into the final hole, which is start itself when start has no child inside
            // end.
            heap[start] = x;
        }

        #endregion

    }
}
