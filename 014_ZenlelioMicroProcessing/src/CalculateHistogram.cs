/*
 * Builds a histogram table from selected numeric columns of an input table document.
 * ExecuteAutomatic resolves the column selection and rebuilds the output as a description column
 * plus one result column per selected column. It then derives one shared set of linear or
 * logarithmic classes from the minimum and maximum over all selected columns. For each column
 * whose values all convert to double, it resets the class values, fills them according to the
 * chosen mode and writes them out. The mode, boundary type and class count come from properties
 * the host sets through the metadata built in the constructor; when input and output are the same
 * document, the result is built in a temporary table and copied over at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows;

using Zenlelio.Micro;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro.Utilities;

using Zenlelio.Micro.Processing.Components;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Function for calculation a histogram for a selected column
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionAttribute("CalculateHistogram", "Histogram distribution of a columns", FunctionCategory.TableData)]
    public class CalculateHistogram : FunctionBase, IDynamicMetadata
    {
        #region Private Fields

        // Document references
        private TableDocument inputTableDoc = null;     // table input document
        private TableDocument outTableDoc = null;       // table output = output document
        // Function Parameters
        private string columnSelection = null;          // selection of columns (comma separated list or keyword "All" for all columns)

        /// <summary>
        /// 0 makes classes closed below and open above (&gt;=,...,&lt;); 1 makes them open below
        /// and closed above (&gt;,...,&lt;=). The value is also the index of the label read from
        /// the boundary-type list.
        /// </summary>
        private int boundaryType = 0;                   // classes boundary type (values: see labels of comboBox below)
        private bool automaticClassification = true;    // use automatic classification or use classificator document
        private bool logarithmic = false;               // calculate logarithmic histogram
        /// <summary>
        /// Number of classes GenerateClassesAutomatic builds; it is the divisor for the linear
        /// class width and the root taken in logarithmic mode.
        /// </summary>
        private int classCount = 4;                     // number of definde classes for automatic classification
        private string classificator = "not implemented";   // classificator document name
        /// <summary>
        /// Chooses which of the eight classification methods ClassifyValues runs, and whether
        /// InitHistogramOutput makes the result columns Int32 or Double.
        /// </summary>
        private ClassificationMode mode = ClassificationMode.Count; // selected classification mode

        // metda data
        FunctionPropertyMetadata boundaryTypePropertyMetadata = new FunctionPropertyMetadata("BoundaryType", "CalculateHistogram_BoundaryType", new MetadataListItemCollection(), 0);
        FunctionPropertyMetadata logarithmicPropertyMetadata = new FunctionPropertyMetadata("Logarithmic", null, false);
        FunctionPropertyMetadata classCountPropertyMetadata = new FunctionPropertyMetadata("ClassCount", "CalculateHistogram_ClassCount", null, 4);
        FunctionPropertyMetadata classificatorPropertyMetadata = new FunctionPropertyMetadata("Classificator", null, "not implemented");
        /// <summary>
        /// Filled with the eight mode labels by InitClassificationMode; InitHistogramOutput reads
        /// its Text by the integer value of mode to caption the result columns.
        /// </summary>
        MetadataListItemCollection modeList = new MetadataListItemCollection();
        /// <summary>
        /// The empty list it is created with is replaced by modeList in InitClassificationMode.
        /// </summary>
        FunctionPropertyMetadata modePropertyMetadata = new FunctionPropertyMetadata("Mode", new MetadataListItemCollection(), ClassificationMode.Count);
        #endregion

        #region Constructor

        /// <summary>
        /// histogram function default constructor
        /// </summary>
        public CalculateHistogram()
            : base()
        {
            // Assigning through the property rather than the field also runs UpdateMetadata. The
            // metadata fields it changes are already set by their initializers, so logarithmic and
            // class count start visible and the classificator entry hidden.
            this.AutomaticClassification = true;
            this.logarithmic = false;

            // meta data
            Metadata.Add(new FunctionPropertyMetadata("InputTable"));
            Metadata.Add(new FunctionPropertyMetadata("ColumnSelection", null, string.Empty));

            
            Metadata.Add(boundaryTypePropertyMetadata);
            Zenlelio.Micro.MetadataListItemCollection valueMetadata
                = boundaryTypePropertyMetadata.GetValueMetadata<MetadataListItemCollection>();
            // Item values 0 and 1 are the BoundaryType values; their labels are the operator
            // strings that GenerateClassesAutomatic reads back by index to name classes.
            valueMetadata.AddItems(new int[] { 0, 1 },
                new string[] {">=,...,<",">,...,<=" });
            this.boundaryType = 0;


            FunctionPropertyMetadata autoClassMD = new FunctionPropertyMetadata("AutomaticClassification", "CalculateHistogram_AutomaticClassification", null, true);
            // With this entry disabled, AutomaticClassification keeps its default of true, and
            // that is the only branch of ExecuteCore that computes a histogram.
            autoClassMD.IsEnabled = false;  // disable classificator
            Metadata.Add(autoClassMD);

            Metadata.Add(logarithmicPropertyMetadata);
            Metadata.Add(classCountPropertyMetadata);
            Metadata.Add(classificatorPropertyMetadata);

            Metadata.Add(new FunctionPropertyMetadata("OutputTable", null, null));

            // Runs last, so the Mode entry is appended after OutputTable in Metadata.
            this.InitClassificationMode();


        }

        #endregion
        #region FunctionProperties

        /// <summary>
        /// InputTable property
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public object InputTable
        {
            get { return this.inputTableDoc; }
            set
            {
                this.inputTableDoc = value as TableDocument;        // could conclude in null value
            }
        }

        /// <summary>
        /// ColumnSelection property
        /// gets the current selection of columns to compute the histogram for
        /// </summary>
        [FunctionProperty]
        public string ColumnSelection
        {
            get
            {
                // A null or empty selection is reported as the localized word for all columns,
                // while the field itself stays empty.
                if (String.IsNullOrEmpty(this.columnSelection))
                    return Localizer.Instance.GetString("TableProcessingFunctions_All", "All");
                return this.columnSelection;
            }

            set { this.columnSelection = value; }
        }

        /// <summary>
        /// BoundaryType
        /// </summary>
        [FunctionProperty]
        public int BoundaryType
        {
            get { return this.boundaryType; }
            // Stored as given; the class tests in CountClassification and SumClassification
            // recognise only 0 and 1.
            set { this.boundaryType = value; }
        }

        /// <summary>
        /// UseAutomaticClassification
        /// </summary>
        [FunctionProperty]
        public bool AutomaticClassification
        {
            get { return this.automaticClassification; }
            set
            {
                this.automaticClassification = value;
                this.UpdateMetadata();
            }
        }

        /// <summary>
        /// Shows the logarithmic and class-count entries when classes are built automatically, and
        /// only the classificator entry otherwise.
        /// </summary>
        public virtual void UpdateMetadata()
        {
            // update visibilities
            if (this.automaticClassification)
            {
                // don't use classificator
                this.logarithmicPropertyMetadata.Visibility = Visibility.Visible;
                this.classCountPropertyMetadata.Visibility = Visibility.Visible;
                this.classificatorPropertyMetadata.Visibility = Visibility.Hidden;
            }
            else
            {
                // use classificator
                this.logarithmicPropertyMetadata.Visibility = Visibility.Hidden;
                this.classCountPropertyMetadata.Visibility = Visibility.Hidden;
                this.classificatorPropertyMetadata.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// LogarithmicHistogram
        /// </summary>
        [FunctionProperty]
        public bool Logarithmic
        {
            get { return this.logarithmic; }
            set { this.logarithmic = value; }
        }

        /// <summary>
        /// ClassCount
        /// </summary>
        [FunctionProperty]
        public int ClassCount
        {
            get { return this.classCount; }
            // GenerateClassesAutomatic divides by this value and takes its root, so it sets both
            // the class width and the number of output rows.
            set { this.classCount = value; }
        }

        /// <summary>
        /// Classificator name
        /// </summary>
        [FunctionProperty]
        public string Classificator
        {
            get { return this.classificator; }
            set { this.classificator = value; }
        }

        /// <summary>
        /// Mode
        /// </summary>
        [FunctionProperty]
        public ClassificationMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        /// <summary>
        /// OutputTable property
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public object OutputTable
        {
            get { return this.outTableDoc; }
            set
            {
                this.outTableDoc = value as TableDocument;          // could conclude in null value
            }
        }
        #endregion
        #region Overrides

        /// <summary>
        /// Throws before execution when either document is missing; ExecuteCore reads
        /// inputTableDoc.Name first, and every later step uses both documents.
        /// </summary>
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

        /// <summary>
        /// Encapsulates the post-execution phase of the job function.
        /// </summary>
        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
            // Output events are off while ExecuteAutomatic writes, so this single notification
            // publishes the finished histogram.
            this.outTableDoc.RaiseDataChanged();
        }

        /// <summary>
        /// Encapsulates the execution part of the job function.
        /// </summary>
        protected override void ExecuteCore()
        {
            this.ProgressMessage = Localizer.Instance.GetStringFormat("TableProcessing_CalculateHistogram_ProgressMessageFormat", "Calculating histogram for {0}...", this.inputTableDoc.Name); 

            // Only automatic classification produces output; otherwise a message box is shown and
            // the output table is left as it was.
            if (!this.automaticClassification)
            {
                // this function is not ready
                MessageBox.Show("Classificator document is not yet implemented");
                return;
            }
            else
            {
                // automaticClassification == true;
                this.ExecuteAutomatic();        // work done
            }
        }

        /// <summary>
        /// Runs the whole histogram job. It turns output events off, lays out the result table,
        /// builds the classes, classifies and writes each usable column, and turns events back on.
        /// Progress goes 2 after column selection, then +5 after the layout, up to 20 more while
        /// finding min and max, up to 5 more while generating classes, and +2. The rest up to 99 is
        /// spread over every cell of the per-column convertibility scan.
        /// </summary>
        private void ExecuteAutomatic()
        {
            //disable output document
            bool enablePendingNotificationsTest = false;
            // Keeps the output from notifying while its columns and rows are cleared and
            // rewritten.
            this.outTableDoc.EnableEvents(false, ref enablePendingNotificationsTest);

            bool inputEqualsToOutput = false;

            //add temp table
            TableDocument myOutputDocument;
            // InitHistogramOutput clears the columns and rows of the table it gets. When input and
            // output are the same document, writing directly would wipe the data still being read,
            // so a separate table is filled instead.
            if (this.inputTableDoc == this.outTableDoc)
            {
                inputEqualsToOutput = true;
                myOutputDocument = new TableDocument();
                myOutputDocument.Name = "TempTable";
            }
            else
            {
                myOutputDocument = this.outTableDoc;
            }

            // The raw field is passed, not the ColumnSelection property, so an unset selection
            // reaches the helper as null or empty. The returned indices are one-based: every
            // lookup below subtracts 1.
            List<int> arrColumnIndices = DataTableHelper.CreateColumnIndicesArray(this.inputTableDoc.Columns, this.columnSelection);
            this.ProgressPercentage = 2;
           
            // init histogram-destination
            this.InitHistogramOutput(this.inputTableDoc, arrColumnIndices, ref myOutputDocument);

            this.ProgressPercentage += 5;
            // generate classes
            List<ClassDefinition> classDef;
            // All selected columns share one class set computed from their joint minimum and
            // maximum, so every result column has the same rows and row labels.
            classDef = this.GenerateClassesAutomatic(this.inputTableDoc, arrColumnIndices);

     
            int i = 0;
            foreach (ClassDefinition clss in classDef)
            {
                // Row i of the Description column holds the name of class i.
                myOutputDocument.AccessDataView.SetValue(i++, 0, clss.ClassName);
            }

            this.ProgressPercentage += 2;
            // count samples for each class
            double progressOffset = this.ProgressPercentage;
            // Progress left up to 99 divided by every cell scanned; for example at 30 with 2
            // columns of 100 rows, each cell adds (99 − 30) / 200 = 0.345.
            double progressStep = (99.0 - this.ProgressPercentage) / ((Enumerable.Count(arrColumnIndices) * this.inputTableDoc.RowCount));

            for (int iColIndex = 0; iColIndex < Enumerable.Count(arrColumnIndices); iColIndex++)
            {
                bool isEmpty = false;
                for (int row = 0; row < this.inputTableDoc.RowCount; row++)
                {
                    progressOffset += progressStep;
                    this.ProgressPercentage = (int)progressOffset;

                    object temp = this.inputTableDoc.AccessDataView.GetValue(row, arrColumnIndices[iColIndex] - 1);
                    if (temp != null && temp != DBNull.Value)
                    {
                        try 
                        {
                            double checkval = Convert.ToDouble(temp);
                        }
                        catch (Exception e){
                            // empty strings or non convertable values skip the whole column
                        isEmpty = true;
                        break;
                        }
                    }
                }

                // Selected column iColIndex writes to output column iColIndex + 1, so each result
                // lands under its own caption and a skipped column stays empty; column 0 keeps the
                // class names.
                if (!isEmpty)
                { 
                // The same class list is reused for every column, so its values are zeroed before
                // each classification.
                ResetClassValues(ref classDef);
                ClassifyValues(arrColumnIndices[iColIndex] - 1, ref classDef);

                for (int j = 0; j < Enumerable.Count(classDef); j++)
                {
                    // Row j of the current result column takes class j's value, which fits the row
                    // order written to the Description column.
                    myOutputDocument.AccessDataView.SetValue(j, iColIndex + 1, classDef[j].ClassValue);
                }

                }
            }


            if (inputEqualsToOutput)
            {
                // Moves the finished histogram from the temporary table into the real output
                // document once reading the input is over.
                this.outTableDoc.CopyFrom(myOutputDocument);
            }


            // enable output document
            bool enablePendingNotificationsTest2 = false;
            // Events come back on here; PostExecuteOverride then raises the data-changed
            // notification.
            this.outTableDoc.EnableEvents(true, ref enablePendingNotificationsTest2);

        }

        #endregion

        #region Data Handling Methods 


        /// <summary>
        /// function to identify the min and max entry of to selected columns and returns them as out
        /// </summary>
        /// <param name="inDataTable"></param>
        /// <param name="arrColumnIndices"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        private void GetMinMaxFromColumns(TableDocument inDataTable, List<int> arrColumnIndices, out double minValue, out double maxValue)
        {
            // Both results start at 0. That is what is returned when the table or index list is
            // null, or when no selected column has a convertible first row.
            minValue = 0.0;
            maxValue = 0.0;

            if (inDataTable == null || arrColumnIndices == null)
            {
                return;
            }

            //find out the first valid column
            bool foundOneValidColumn = false;
            int firstValidColumn = 0;

            // The first selected column whose row 0 converts to double gives the seed for min and
            // max. The seed must come from the data, because a fixed start such as 0 would stay
            // the minimum for all-positive values.
            foreach (int i in arrColumnIndices)
            {
                object colValue = inDataTable.AccessDataView.GetValue(0, i - 1);
                try
                {
                    Convert.ToDouble(colValue);
                }
                catch (Exception e)
                {
                    // skip column
                    continue;
                }

                // Stored zero-based, like every index passed to GetValue.
                firstValidColumn = i - 1;
                foundOneValidColumn = true;
                break;
            }
            
            if (!foundOneValidColumn)
            {
                return;
            }

            //set the first value as starting value for searching in differnt columns
            
               object tempObject = inDataTable.AccessDataView.GetValue(0, firstValidColumn);
               try
               {
                   minValue = Convert.ToDouble(tempObject);
               }
               catch (Exception e)
               {
                   // non convertable object types
                   return;
               }
               try
               {
                   maxValue = Convert.ToDouble(tempObject);
               }
               catch (Exception e)
               {
                   // non convertable object types
                   return;
               }
               // Spreads 20 progress points over every cell; for example, 2 columns of 50 rows
               // give 0.2 per cell.
               double progressStep = 20.0 / ((Enumerable.Count(arrColumnIndices) * inDataTable.RowCount));
               double progressOffset = this.ProgressPercentage;

            // search for different rows and columns
            for(int i = 0; i < Enumerable.Count(arrColumnIndices); i++){
                // Scans every row of every selected column, skipping cells that fail conversion.
                // Values 3, 8, 1 in one column and 5, 12 in another give min 1 and max 12.
                for(int j = 0; j < inDataTable.RowCount; j++){
                    double temp = 0.0;
                    try
                    {
                        temp = Convert.ToDouble(inDataTable.AccessDataView.GetValue(j, arrColumnIndices[i] - 1));
                    }
                    catch (Exception e)
                    {
                        // skip column
                        continue;
                    }

                    if (temp < minValue)
                    {
                        minValue = temp;
                    }
                    if (temp > maxValue)
                    {
                        maxValue = temp;
                    }
                   progressOffset += progressStep;
                   this.ProgressPercentage = (int)progressOffset;
                }
            }
            
        }

        private static string GetValueStringFormat()
        {
            // Format for class bounds, set by the table decimal places in ProcessingGlobals, so
            // class names show the same precision as table values.
            return StringFormatHelper.DoubleStringFormat(
                ProcessingGlobals.Instance.TableDecimalPlaces);
        }

        /// <summary>
        /// make a name string shaped like "10 <= Samplevalue < 20"
        /// </summary>
        /// <param name="boundTypeString">operator (like : "<=") to devide left and right value</param>
        /// <param name="low">left value for the classname</param>
        /// <param name="high">right value for the classname</param>
        /// <returns>Makes a class name.</returns>
        private static string MakeClassName(string boundTypeString, double low, double high)
        {
            // Joins the formatted low bound, the operator label and the formatted high bound with
            // single spaces, in that order, whichever way the label's operators point.
            string name = low.ToString(GetValueStringFormat());

            name += " ";
            name += boundTypeString;
            name += " ";

            name += high.ToString(GetValueStringFormat());
            return name;
        }

        /// <summary>
        /// make a name string shaped like "inf <= Samplevalue <= 10" or "10 <= Samplevalue <=  inf"
        /// </summary>
        /// <param name="low">left value for the classname</param>
        /// <param name="high">right value for the classname</param>
        /// <returns>Makes a class name.</returns>
        private static string MakeFirstLastClassName(double low, double high)
        {
            // Same layout with the fixed label ">=,...,<=", which marks the one class that
            // includes both of its bounds.
            string name = low.ToString(GetValueStringFormat());

            name += " ";
            name +=  ">=,...,<=";
            name += " ";

            name += high.ToString(GetValueStringFormat());
            return name;
        }
        
        /// <summary>
        /// resets the counter of each class for every column
        /// </summary>
        /// <param name="arrClass"></param>
        static private void ResetClassValues(ref List<ClassDefinition> arrClass)
        {
            // A null list is ignored; otherwise every class value goes back to 0 so the next
            // column starts from empty classes.
            if (arrClass == null)
            {
                return;
            }
            for (int i = 0; i < Enumerable.Count(arrClass); i++)
            {
                arrClass[i].ClassValue = 0.0;
            }
        }



        /// <summary>
        /// define the type and name of each clomn for the new histogram table
        /// </summary>
        /// <param name="inDataTable">inputTable</param>
        /// <param name="arrColumnIndices">select columns</param>
        /// <param name="outDataTable">outputTable</param>
        private void InitHistogramOutput(TableDocument inDataTable, List<int> arrColumnIndices, ref TableDocument outDataTable)
        {
            // Rebuilds outDataTable: all columns and rows are removed, then a string Description
            // column is added as column 0, then one result column per selected index in selection
            // order.
            DataColumnCollection inDataColumns = inDataTable.Columns;
            DataColumnCollection outDataColumns = outDataTable.Columns;

            if (inDataColumns == null || arrColumnIndices == null || outDataColumns == null)
            {
                return;
            }

            if (outDataColumns.Count > 0)       // clear columns
            {
                outDataColumns.Clear();
            }
            if (outDataTable.RowCount > 0)      // clear rows
            {
                outDataTable.Rows.Clear();
            }

            DataColumn dc1 = new DataColumn("Description", typeof(string));
            string desc1 = Localizer.Instance.GetString("CalculateHistogram_DescriptionColumn", "description");
            dc1.Caption = desc1;

            outDataColumns.Add(dc1);

            for (int i = 0; i < Enumerable.Count(arrColumnIndices); i++)
            {
                DataColumn dc = new DataColumn();
                // The caption is the mode label, then " ( ", the input column caption, an optional
                // "[unit]" and " )", for example "count ( Area[µm] )". Indexing modeList by
                // (int)this.mode works only while the enum values match the order in which
                // InitClassificationMode added them.
                string desc = this.modeList[(int)this.mode].Text;
                desc += " ( ";
                    desc += inDataColumns[arrColumnIndices[i] - 1].Caption;
                if (inDataTable.TableConfigView.Columns[arrColumnIndices[i] - 1].ColumnUnit != null)
                {
                    desc += "[";
                        desc += inDataTable.TableConfigView.Columns[arrColumnIndices[i] - 1].ColumnUnit;
                    desc += "]";
                }
                desc += " )";

                dc.Caption = desc;

                // The two count modes produce whole numbers, so they get Int32 columns;
                // percentages and sums can be fractional, so they get Double.
                if (this.mode.Equals(ClassificationMode.Count)
                    || this.mode.Equals(ClassificationMode.CountCumulative)
                    )
                {
                    dc.DataType = Type.GetType("System.Int32");     // clearly Int32 output
                }
                else
                {
                    dc.DataType = Type.GetType("System.Double");    // double output
                }
                outDataColumns.Add(dc);
            }
        }

        /// <summary>
        /// Registers the eight modes with their localization keys and default labels. AddItems
        /// pairs values[i] with names[i], so the two arrays must stay in the same order.
        /// </summary>
        private void InitClassificationMode()
        {
            ClassificationMode[] values = new ClassificationMode[]{
                ClassificationMode.Count,
                ClassificationMode.CountCumulative,
                ClassificationMode.PercentageCount,
                ClassificationMode.PercentageCountCumulative,
                ClassificationMode.Sum,
                ClassificationMode.SumCumulative,
                ClassificationMode.PercentageSum,
                ClassificationMode.PercentageSumCumulative
            };

            String[] names = new string[]{
                "@CalculateHistogram_CountMode|count",
                "@CalculateHistogram_CountCumulativeMode|count cumulative",
                "@CalculateHistogram_PercentageCountMode|percentage count",
                "@CalculateHistogram_PercentageCountCumulativeMode|percentage count cumulative",
                "@CalculateHistogram_SumMode|sum",
                "@CalculateHistogram_SumCumulativeMode|sum cumulative",
                "@CalculateHistogram_PercentageSumMode|percentage sum",
                "@CalculateHistogram_PercentageSumCumulativeMode|percentage sum cumulative"
            };

            this.modeList.AddItems(values, names);
            this.modePropertyMetadata.ValueMetadata = this.modeList;

            this.Metadata.Add(this.modePropertyMetadata);
        }
        #endregion







        #region Classification Helper Methods


        /// <summary>
        /// function to allocate the boundaries and names of the histograms classes
        /// </summary>
        /// <param name="inDataTable">inputtable</param>
        /// <param name="arrColumnIndices">selected columns</param>
        /// <returns>Generates the Classes for each selected column.</returns>
        private List<ClassDefinition> GenerateClassesAutomatic(TableDocument inDataTable, List<int> arrColumnIndices)
        {
            if (inDataTable == null || arrColumnIndices == null)
            {
                return null;
            }

            // find max and min value of all columns
            double minValue,
                maxValue;
            // The classes span the joint minimum and maximum of every selected column, so the same
            // bounds apply to all of them.
            this.GetMinMaxFromColumns(inDataTable, arrColumnIndices, out minValue, out maxValue);
            List<ClassDefinition> autoClassDef = new List<ClassDefinition>();
            double diff = maxValue - minValue;
            MetadataListItemCollection boundaryTypeValueMetadata
                = boundaryTypePropertyMetadata.GetValueMetadata<MetadataListItemCollection>();

            // The operator label for the chosen boundary type, used in every class name except the
            // one closed at both ends.
            string boundTypeString = boundaryTypeValueMetadata[boundaryType].Text;        // booleantypeString
            // Up to 5 progress points, one step for each class after the first.
            double progressStepClasses = 5.0 / classCount;
            double progressOffset = this.ProgressPercentage;

            if (this.logarithmic)   // logarithmic histogram - calculate exponential classes
            {
                // Logarithmic bounds are the minimum plus powers of the classCount-th root of the range. For min 0,
                // max 100 and classCount 2, nThRoot is 10, giving classes from 0 to 10 and from 10
                // to 100.
                double nThRoot = Math.Pow(diff, (double)1 / classCount);

                ClassDefinition Class = new ClassDefinition();
                // The first class gets the half-open label under boundary type 0 when there is
                // more than one class. Otherwise it gets the closed label, because under type 1
                // the first class includes its low bound and a single class includes both ends.
                if (this.boundaryType == 0 && classCount > 1)
                {   // >=,<
                    Class.ClassName = MakeClassName(boundTypeString, minValue, minValue + nThRoot);    //  min2 >= value1 < min2  
                }
                else
                {
                    Class.ClassName = MakeFirstLastClassName(minValue, minValue + nThRoot);                       //  e.g : min1 <= value1 <= min2 
                }
                // LowBound and HighBound drive the classification tests; ClassName is only written
                // to the Description column.
                Class.LowBound = minValue;
                Class.HighBound = minValue + nThRoot;
                Class.ClassValue = 0.0;

                autoClassDef.Add(Class);

                for (int i = 1; i < this.classCount; i++)
                {
                    // Class i spans minValue + nThRoot^i to minValue + nThRoot^(i+1). Each bound is formatted with the
                    // default ToString and parsed back, which keeps only the digits that string
                    // form shows.
                    double previousHighValue = Convert.ToDouble(Convert.ToString(minValue + Math.Pow(nThRoot, i)));
                    double NextHighValue = Convert.ToDouble(Convert.ToString(minValue + Math.Pow(nThRoot, (i + 1))));      // use Convert.ToDouble because of rounding

                    ClassDefinition classINext = new ClassDefinition();
                    // Under boundary type 0 the last class gets the closed label, matching the
                    // classification methods, which include the high bound only for the last
                    // class.
                    if (i == this.classCount - 1 && boundaryType == 0)
                    {   // >=,<
                        classINext.ClassName = MakeFirstLastClassName(previousHighValue, NextHighValue);
                    }
                    else
                    {
                        classINext.ClassName = MakeClassName(boundTypeString, previousHighValue, NextHighValue);
                    }
                    classINext.LowBound = previousHighValue;
                    classINext.HighBound = NextHighValue;
                    classINext.ClassValue = 0.0;

                    autoClassDef.Add(classINext);
                    progressOffset += progressStepClasses;
                    this.ProgressPercentage = (int)progressOffset;
                }
            }
            else    // linear histogram - calculate linear classes
            {
               
                // Equal widths: min 0, max 10 and classCount 4 give width 2.5 and classes [0,2.5),
                // [2.5,5), [5,7.5) and [7.5,10] under boundary type 0.
                double classInterval = diff / classCount;
                
                ClassDefinition class1 = new ClassDefinition();
                if (boundaryType == 0 && classCount > 1)
                {   // >=,<
                    class1.ClassName = MakeClassName(boundTypeString, minValue, minValue + classInterval);    //  min2 >= value1 < min2  
                }
                else
                {
                    class1.ClassName = MakeFirstLastClassName(minValue, minValue + classInterval);                       // min1 <= value1 <= min2 (own logix..)
                }
                class1.LowBound = minValue;
                class1.HighBound = minValue + classInterval;
                class1.ClassValue = 0.0;
                autoClassDef.Add(class1);

                for (int i = 1; i < classCount; i++)
                {
                    // Each class starts at the previous high bound, so the classes are adjacent.
                    // The last high bound is minValue + classCount × width, which is maxValue up
                    // to floating-point rounding.
                    double previousValue = autoClassDef[i - 1].HighBound;
                    double nextValue = autoClassDef[i - 1].HighBound + classInterval;

                    ClassDefinition classNext = new ClassDefinition();
                    if (i == classCount - 1 && boundaryType == 0)
                    {   // >=,<
                        classNext.ClassName = MakeFirstLastClassName(previousValue, nextValue);
                    }
                    else
                    {
                        classNext.ClassName = MakeClassName(boundTypeString, previousValue, nextValue);
                    }
                    classNext.LowBound = previousValue;
                    classNext.HighBound = nextValue;
                    classNext.ClassValue = 0.0;

                    autoClassDef.Add(classNext);
                    progressOffset += progressStepClasses;
                    this.ProgressPercentage = (int)progressOffset;
                }
            }

            return autoClassDef;
        }


        /// <summary>
        /// implemented classification mode
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="arrClass"></param>
        private void ClassifyValues(int columnIndex, ref List<ClassDefinition> arrClass)
        {
            // A negative column index or a null list leaves the classes unchanged. The cumulative
            // and percentage methods each call the plain count or sum method first and then
            // transform its result.
            if (columnIndex < 0 || arrClass == null)
            {
                return;
            }

            switch (this.mode)
            { 
                case ClassificationMode.Count: 
                    this.CountClassification(columnIndex, ref arrClass);
                    break;

                case ClassificationMode.CountCumulative:
                    this.CountCumulativeClassification(columnIndex, ref arrClass);
                    break;

                case ClassificationMode.PercentageCount:
                    this.PercentageCountClassification(columnIndex, ref arrClass);
                    break;

                case ClassificationMode.PercentageCountCumulative:
                    this.PercentageCountCumulativeClassification(columnIndex, ref arrClass);
                    break;

                case ClassificationMode.Sum:
                    this.SumClassification(columnIndex, ref arrClass);
                    break;

                case ClassificationMode.SumCumulative:
                    this.SumCumulativeClassification(columnIndex, ref arrClass);
                    break;

                case ClassificationMode.PercentageSum:
                    this.PercentageSumClassification(columnIndex, ref arrClass);
                    break;

                case ClassificationMode.PercentageSumCumulative:
                    this.PercentageSumCumulativeClassification(columnIndex, ref arrClass);
                    break;

                default:
                    // An unlisted mode leaves the class values at the zeros set by
                    // ResetClassValues.
                    return;
            }


        }


        /// <summary>
        /// implemented classification mode Count
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="arrClass"></param>
        private void CountClassification(int columnIndex, ref List<ClassDefinition> arrClass)
        {
            if (arrClass == null)
            {
                return;
            }

            // Each row's value is tested against every class. Because neighbouring classes share a
            // bound on only one side, a value adds 1 to at most one class, and values outside all
            // classes add nothing. Under type 0 with classes [0,2.5) and [2.5,5], both 2.5 and 5
            // land in the second class.
            for (int i = 0; i < this.inputTableDoc.RowCount; i++)
            {
                object temp = this.inputTableDoc.AccessDataView.GetValue(i, columnIndex);
                try
                {
                    double currentValue = Convert.ToDouble(temp);
                    for (int j = 0; j < Enumerable.Count(arrClass); j++)
                    {
                        // Boundary type 0: every class except the last is [low, high), and the
                        // last is [low, high], so the maximum value is counted.
                        if (this.boundaryType == 0
                            && j != Enumerable.Count(arrClass) - 1
                            && currentValue >= arrClass[j].LowBound
                            && currentValue < arrClass[j].HighBound)
                        {
                            arrClass[j].ClassValue += 1;
                        }
                        else if (this.boundaryType == 0
                            && j == (Enumerable.Count(arrClass) - 1)
                            && currentValue >= arrClass[j].LowBound
                            && currentValue <= arrClass[j].HighBound)
                        {
                            arrClass[j].ClassValue += 1;
                        }   // first and last class
                        else if (this.boundaryType == 1
                            && j != 0
                            && currentValue > arrClass[j].LowBound
                            && currentValue <= arrClass[j].HighBound)
                        {
                            // Boundary type 1: every class except the first is (low, high], and
                            // the first is [low, high], so the minimum value is counted.
                            arrClass[j].ClassValue += 1;
                        }
                        else if (this.boundaryType == 1
                            && j == 0
                            && currentValue >= arrClass[j].LowBound
                            && currentValue <= arrClass[j].HighBound)
                        {
                            arrClass[j].ClassValue += 1;
                        }   // first and last class
                    }
                }
                catch (Exception e)
                {
                    // skip non convertable columns
                    continue;
                }
            }
        }


        /// <summary>
        /// implemented classification mode CountCumulative
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="arrClass"></param>
        private void CountCumulativeClassification(int columnIndex, ref List<ClassDefinition> arrClass)
        {
            if (arrClass == null)
            {
                return;
            }

            // Running total over the counts: 2, 3, 5 become 2, 5, 10, so the last class holds
            // every counted value.
            this.CountClassification(columnIndex, ref arrClass);

            for (int i = 1; i < Enumerable.Count(arrClass); i++)
            {
                arrClass[i].ClassValue += arrClass[i-1].ClassValue;
            }
        }


        /// <summary>
        /// implemented classification mode PercentageCount 
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="arrClass"></param>
        private void PercentageCountClassification(int columnIndex, ref List<ClassDefinition> arrClass)
        {
            if (arrClass == null)
            {
                return;
            }

            this.CountClassification(columnIndex, ref arrClass);

            for (int i = 0; i < Enumerable.Count(arrClass); i++)
            {
                // Percent of the input's total row count: 3 values out of 12 rows give 25.
                arrClass[i].ClassValue = (arrClass[i].ClassValue) / (this.inputTableDoc.RowCount) * 100;
            }
        }

        /// <summary>
        /// implemented classification mode PercentageCountCumulative
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="arrClass"></param>
        private void PercentageCountCumulativeClassification(int columnIndex, ref List<ClassDefinition> arrClass)
        {
            if (arrClass == null)
            {
                return;
            }

            // Percentages first, then running totals: 25, 50, 25 become 25, 75, 100.
            this.PercentageCountClassification(columnIndex, ref arrClass);

            for (int i = 1; i < Enumerable.Count(arrClass); i++)
            {
                arrClass[i].ClassValue += arrClass[i - 1].ClassValue;  // cumulative classification
            }

        }

        /// <summary>
        /// implemented classification mode Sum
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="arrClass"></param>
        private void SumClassification(int columnIndex, ref List<ClassDefinition> arrClass)
        {
            if (arrClass == null)
            {
                return;
            }

            // Same class tests as CountClassification, but each value adds itself instead of 1;
            // for example, 1.5 and 2 in [0,2.5) give 3.5.
            for (int i = 0; i < this.inputTableDoc.RowCount; i++)
            {
                object temp = this.inputTableDoc.AccessDataView.GetValue(i, columnIndex);
                try
                {
                    double currentValue = Convert.ToDouble(temp);
                    for (int j = 0; j < Enumerable.Count(arrClass); j++)
                    {
                        if (boundaryType == 0 && j != Enumerable.Count(arrClass) - 1)
                        {
                            if (currentValue >= arrClass[j].LowBound && currentValue < arrClass[j].HighBound)
                            {
                                arrClass[j].ClassValue += currentValue;
                            }
                        }
                        else if (boundaryType == 0 && j == Enumerable.Count(arrClass) - 1)
                        {   // last class boundaries need <= instead of < return value
                            if (currentValue >= arrClass[j].LowBound && currentValue <= arrClass[j].HighBound)
                            {
                                arrClass[j].ClassValue += currentValue;
                            }
                        }
                        else if (this.boundaryType == 1 && j != 0)
                        {
                            if (currentValue > arrClass[j].LowBound && currentValue <= arrClass[j].HighBound)
                            {
                                arrClass[j].ClassValue += currentValue;
                            }
                        }
                        else if (boundaryType == 1 && j == 0)
                        {   // first class boundaries need >= instead of > return value
                            if (currentValue >= arrClass[j].LowBound && currentValue <= arrClass[j].HighBound)
                            {
                                arrClass[j].ClassValue += currentValue;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // skip non convertable columns
                    continue;
                }
            }
        }


        /// <summary>
        /// implemented classification mode SumCumulative
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="arrClass"></param>
        private void SumCumulativeClassification(int columnIndex, ref List<ClassDefinition> arrClass)
        {
            if (arrClass == null)
            {
                return;
            }

            // Running total over the class sums: 3.5, 6, 9 become 3.5, 9.5, 18.5.
            this.SumClassification(columnIndex, ref arrClass);

            for (int i = 1; i < Enumerable.Count(arrClass); i++)
            {
                arrClass[i].ClassValue += arrClass[i - 1].ClassValue;  // cumulative classification
            }

        }

        /// <summary>
        /// implemented classification mode PercentageSum
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="arrClass"></param>
        private void PercentageSumClassification(int columnIndex, ref List<ClassDefinition> arrClass)
        {
            if (arrClass == null)
            {
                return;
            }

            this.SumClassification(columnIndex, ref arrClass);      // compute class sums 1st

            // Percentages are of the total over all classes: class sums 10 and 30 give 25 and 75.
            // When every class sum is 0, the division 0/0 gives NaN.
            double sum = Enumerable.Sum(arrClass, clss => clss.ClassValue);

            for (int i = 0; i < Enumerable.Count(arrClass); i++)
            {
                arrClass[i].ClassValue = arrClass[i].ClassValue / sum * 100;
            }

        }

        /// <summary>
        /// implemented classification mode PercentageSumCumulative
        /// </summary>
        /// <param name="columnIndex"></param>
        /// <param name="arrClass"></param>
        private void PercentageSumCumulativeClassification(int columnIndex, ref List<ClassDefinition> arrClass)
        {
            if (arrClass == null)
            {
                return;
            }

            // Cumulative percentages of the sum: 25, 75 become 25, 100.
            this.PercentageSumClassification(columnIndex, ref arrClass);

            for (int i = 1; i < Enumerable.Count(arrClass); i++)
            {
                arrClass[i].ClassValue += arrClass[i - 1].ClassValue;  // cumulative classification
            }
        }


        #endregion
    }
}
