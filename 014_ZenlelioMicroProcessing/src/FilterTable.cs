/*
 * Filters the rows of one table by a text query and writes the chosen columns of the matching
 * rows, in selection order, to an output table. The pipeline calls PreExecuteOverride to check the
 * tables and clear old rows, then ExecuteCore to do the work, then PostExecuteOverride to announce
 * the change. ExecuteCore upper-cases the query and replaces column captions with column names. It
 * then turns the CONTAINS, BW and EW keywords and the quoted values into DataView row filter
 * syntax through the Format helpers and AddQuotation2Values, and applies the result to a view of
 * the input. Matching rows go straight to the output, or through a temporary table when the input
 * is also the output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Filters the rows of the input table by a query string and writes the selected
    /// columns of the matching rows to the output table.
    /// </summary>
    [Function("FilterTable2", "Filter data set", FunctionCategory.DataProcessing)]
    public class FilterTable : FunctionBase
    {
        /// <summary>
        /// Input Table document
        /// </summary>
        private TableDocument inputTableDoc = null;

        /// <summary>
        /// Output table doc
        /// </summary>
        private TableDocument outTableDoc = null;

        /// <summary>
        /// Column Selection
        /// </summary>
        private string columnSelection = string.Empty;

        /// <summary>
        /// Filter string
        /// </summary>
        private string queryString = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterTable"/> class.
        /// </summary>
        public FilterTable()
        {
            // Registers the four properties the pipeline exposes. ExecuteCore reads the input
            // table, the column selection and the query, and writes its result to the output
            // table.
            Metadata.Add(new FunctionPropertyMetadata("InputTable"));
            Metadata.Add(new FunctionPropertyMetadata("ColumnSelection", null, string.Empty, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("Query", null, string.Empty, ShowAllMode.ShowAlways));
            Metadata.Add(new FunctionPropertyMetadata("OutputTable", null, null, ShowAllMode.ShowAlways));
        }

        /// <summary>
        /// Gets or sets the input table.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public object InputTable
        {
            get
            {
                return this.inputTableDoc;
            }

            set
            {
                // Anything that is not a TableDocument is stored as null, so PreExecuteOverride
                // rejects it before ExecuteCore runs.
                this.inputTableDoc = value as TableDocument;
            }
        }

        /// <summary>
        /// Gets or sets the column selection.
        /// </summary>
        [FunctionProperty]
        public string ColumnSelection
        {
            get
            {
                // An empty selection is shown as the localized "All" label, while ExecuteCore
                // passes the raw field, which may be empty, to CreateColumnIndicesArray.
                if (string.IsNullOrEmpty(this.columnSelection))
                {
                    return Localizer.Instance.GetString("TableProcessingFunctions_All", "All");
                }

                return this.columnSelection;
            }

            set
            {
                this.columnSelection = value;
            }
        }

        /// <summary>
        /// Gets or sets the query string.
        /// </summary>
        [FunctionProperty]
        public string Query
        {
            get
            {
                return this.queryString;
            }

            set
            {
                this.queryString = value;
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
            base.PreExecuteOverride();

            // Both tables must be set, because every later step dereferences them without a null
            // check.
            if (this.inputTableDoc == null)
            {
                throw new ArgumentException("Invalid Input Table parameter value");
            }

            if (this.outTableDoc == null)
            {
                throw new ArgumentException("Invalid parameter value", "Output Table");
            }

            // Old rows are removed only when the output is a separate table; when input and output
            // are the same, the rows are still needed as the source of the filter.
            if (this.inputTableDoc != this.outTableDoc)
            {
                if (this.outTableDoc.RowCount > 0 || this.outTableDoc.ColumnCount > 0)
                {
                    this.outTableDoc.Rows.Clear();
                }
            }
        }

        /// <summary>
        /// Actions to be taken after the processing pipeline is executed. 
        /// </summary>
        protected override void PostExecuteOverride()
        {
            base.PostExecuteOverride();
            // Runs after ExecuteCore has turned events back on, so listeners see the finished
            // output in one notification.
            this.outTableDoc.RaiseDataChanged();
        }

        /// <summary>
        /// Function which does the actual work
        /// </summary>
        protected override void ExecuteCore()
        {
            bool outFlag = false;

            // Events on both tables stay off while columns, rows and the helper RowIndex column
            // are changed, and are turned back on at the end of ExecuteCore or before each of its throws.
            this.outTableDoc.EnableEvents(false, ref outFlag);

            bool inFlag = false;
            this.inputTableDoc.EnableEvents(false, ref inFlag);

            // Figure if the input table and output tables are the same
            bool inputAndOutputTmp = false;
            TableDocument tmpTableDoc;
            // When the output is the input, results are first built in a separate table, because
            // the DataView still reads the input rows while they are copied out; CopyFrom moves
            // them over at the end.
            if (this.inputTableDoc == this.outTableDoc)
            {
                inputAndOutputTmp = true;

                //Create a temporary Table
                tmpTableDoc = new TableDocument();
                tmpTableDoc.Name = "TempTable";
            }
            else
            {
                tmpTableDoc = this.outTableDoc;
            }

            // arrays contains the selected columnm indices corresponding to the column order
            // as defined in the column selection string.
            List<int> arrColumnIndices = DataTableHelper.CreateColumnIndicesArray(
                this.inputTableDoc.Columns, this.columnSelection);
            // Sets up the columns of the target table to match the selected input columns, in the
            // order of arrColumnIndices.
            DataTableHelper.InitDataColumns(
                this.inputTableDoc, arrColumnIndices, ref tmpTableDoc);

            // Upper-casing lets keywords and captions match whatever case the user typed; the
            // values inside the query are upper-cased as well.
            string filter = this.queryString.ToUpper();

            // This must run before the caption step below, so the new RowIndex column takes part
            // in it and ROWINDEX in the query is turned back into the column name "RowIndex".
            this.RowIndexKeyword(filter);

            //replace .And. & .Or. to And & Or
            filter = filter.Replace(".AND.", "AND");
            // The dotted forms become bare words so the split below and the row filter both see
            // plain AND, OR and NOT.
            filter = filter.Replace(".OR.", "OR");
            filter = filter.Replace(".NOT.", "NOT");

            // Seperate the different parts of the filter by keyword AND or OR and create
            // an array containing the different keyword used
            string[] splitOperators = { " AND ", " OR " };
            // For example, "A > 1 AND B < 2 OR C = 3" gives the parts "A > 1", "B < 2" and "C =
            // 3"; the split needs the spaces around each word, so an AND inside a caption does not
            // split.
            string[] parts = filter.Split(splitOperators, StringSplitOptions.None);
            // Splitting the filter by its own parts leaves only the text between them, in order:
            // in the example above, " AND " and " OR ".
            string[] splitterFilter = filter.Split(
                parts, StringSplitOptions.RemoveEmptyEntries);

            // Parse each filter part for column captions and replace the first
            // caption found by the name of its column.
            string[] normalizedParts = new string[parts.GetLength(0)];
            // For example, if a column named C2 has the caption "Length", the part "LENGTH > 5"
            // becomes "C2 > 5". A caption that was never set equals the column name, so the
            // upper-cased name is matched too. Only the first matching column is used in each
            // part, but every occurrence of its caption in that part is replaced.
            int index = 0;
            while (index < parts.GetLength(0))
            {
                normalizedParts[index] = parts[index];
                foreach (DataColumn tempColumn in this.inputTableDoc.Columns)
                {
                    if (parts[index].Contains(tempColumn.Caption.ToUpper()))
                    {
                        normalizedParts[index] = parts[index].Replace(
                            tempColumn.Caption.ToUpper(), tempColumn.ColumnName);
                        break;
                    }
                }

                ++index;
            }

            // Put the normalized parts and the keywords between them back together
            string filterValue = string.Empty;
            index = 0;
            // Part i is followed by separator i when one exists, so "C2 > 5", " AND ", "C3 < 2"
            // give back "C2 > 5 AND C3 < 2".
            while (index < normalizedParts.GetLength(0))
            {
                filterValue += normalizedParts[index];

                if (index < splitterFilter.GetLength(0))
                {
                    filterValue += splitterFilter[index];
                }

                ++index;
            }

            // Translate the query keywords into the row filter syntax of the DataView
            filter = filterValue;
            // The order matters: the Format helpers look for the double quotes around values, so
            // the remaining quotes are removed only after them, and AddQuotation2Values must see
            // the keywords before they become "like". For example, NAME CONTAINS "AB" becomes NAME
            // CONTAINS *AB*, then NAME CONTAINS '*AB*', and finally NAME  like '*AB*'.
            filter = FormatContainsKeyword(filter);
            filter = FormatBWKeyword(filter);
            filter = FormatEWKeyword(filter);
            // Any value the keyword helpers did not rewrite loses its double quotes here;
            // AddQuotation2Values then puts single quotes around the values of text columns.
            filter = filter.Replace("\"", string.Empty);
            filter = this.AddQuotation2Values(filter);
            // Turns the C-style comparison operators into the = and <> that DataView row filters
            // use.
            filter = filter.Replace("==", "=");
            filter = filter.Replace("!=", "<>");
            // The leading space keeps the column name apart from "like" once the keyword is
            // replaced.
            filter = filter.Replace("CONTAINS", " like");
            filter = Regex.Replace(filter, @"\bBW\b", " like");
            filter = Regex.Replace(filter, @"\bEW\b", " like");

            // For each value holding a single character wildcard ('%') and no '*', append
            // a length condition behind the closing quote of the value.
            int keywordIndex = filter.IndexOf('%');
            if (keywordIndex > -1)
            {
                string[] conditionSplitters = { "like", "and", "or", "not", "AND", "OR", "NOT", "(", ")" };
                string[] conditions = filter.Split(
                    conditionSplitters, StringSplitOptions.RemoveEmptyEntries);

                int conditionIndex = 0;
                while (conditionIndex < conditions.Length)
                {
                    conditions[conditionIndex] = conditions[conditionIndex].Trim();
                    if (conditions[conditionIndex].Length == 0)
                    {
                        ++conditionIndex;
                        continue;
                    }

                    if (conditions[conditionIndex].IndexOf('%') < 0 || conditions[conditionIndex].IndexOf('*') > -1)
                    {
                        ++conditionIndex;
                        continue;
                    }

                    int columnNameIndex = filter.IndexOf(conditions[conditionIndex]);
                    int bracketindex = columnNameIndex > -1
                        ? filter.IndexOf(@"'", columnNameIndex + 1)
                        : -1;
                    if (bracketindex > -1 && conditionIndex > 0)
                    {
                        string insertString = " AND LEN(";
                        insertString += conditions[conditionIndex - 1];
                        insertString += ")=";
                        int numberOfCharsInPart = conditions[conditionIndex].Length - 2;
                        insertString += numberOfCharsInPart.ToString();
                        filter = filter.Insert(bracketindex + 1, insertString);
                    }

                    ++conditionIndex;
                }
            }

            DataView dataView = new DataView();
            // The view is bound to the input table, so RowFilter below selects input rows without
            // copying them.
            this.inputTableDoc.AttachDataView(ref dataView);

            // If a cancellation was requested, throw a exception here
            if (this.ExecuteSite.CancellationPending)
            {
                if (filter.Contains("RowIndex"))
                {
                    this.inputTableDoc.Columns.Remove("RowIndex");
                }

                this.RestoreTableEvents();
                throw new System.OperationCanceledException();
            }

            this.ExecuteSite.SetProgress(1, 100, this.Name + "...");

            try
            {
                // Setting RowFilter parses the expression, so a query that cannot be translated
                // fails here.
                dataView.RowFilter = filter;
            }
            catch (Exception rowFilterExp)
            {
                // Events are turned back on before the error is raised, because the normal
                // re-enable at the end of ExecuteCore will not run.
                this.RestoreTableEvents();

                throw new TableProcessingException(
                    Localizer.Instance.GetGroupedString(
                        "TableProcessingFunctions", "FilterIrregularQuery"),
                            rowFilterExp);
            }
            finally
            {
                // The helper column is removed whether or not the filter parsed. The check looks
                // for "RowIndex" rather than "ROWINDEX" because the caption step has already
                // replaced the keyword with the column name.
                if (filter.Contains("RowIndex"))
                {
                    this.inputTableDoc.Columns.Remove("RowIndex");
                }
            }

            // A filter that matches no rows is reported as an error, and the output is left
            // unchanged.
            if (dataView.Count == 0)
            {
                this.RestoreTableEvents();
                throw new TableProcessingException(
                    Localizer.Instance.GetGroupedString(
                        "TableProcessingFunctions", "EmptyOutputTable"));
            }

            // If a cancellation was requested, throw a exception here
            if (this.ExecuteSite.CancellationPending)
            {
                this.RestoreTableEvents();
                throw new System.OperationCanceledException();
            }

            this.ExecuteSite.SetProgress(2, 100, this.Name + "...");

            if (inputAndOutputTmp == false)
            {
                // A separate output may still hold more rows than there are matches, so the extra
                // rows at its end are removed before copying.
                RemoveSurplusRows(dataView.Count, this.outTableDoc);
            }

            if (inputAndOutputTmp)
            {
                // The temporary table is filled instead of the output, which is also the view's
                // source.
                this.CopyViewToOutputTable(dataView, arrColumnIndices, tmpTableDoc);
            }
            else
            {
                this.CopyViewToOutputTable(
                    dataView, arrColumnIndices, this.outTableDoc);
            }

            // Remove the data bindings from dataview so that it will not be unintentionally
            // changed when the underlying table is modified
            dataView.Table = null;

            if (inputAndOutputTmp)
            {
                // The output is cut down to the number of result rows before CopyFrom, so that no
                // old input rows are left below the results.
                RemoveSurplusRows(tmpTableDoc.Rows.Count, this.outTableDoc);
                this.outTableDoc.CopyFrom(tmpTableDoc);
            }

            // Turns events back on, balancing the two EnableEvents(false) calls at the top of
            // ExecuteCore.
            this.RestoreTableEvents();
        }

        /// <summary>
        /// Copy columns of dataView to result table
        /// </summary>
        /// <param name="filteredView">dataView as vire object of DataView</param>
        /// <param name="arrColumnIndices">List of integer containing Index of corresponding columns</param>
        /// <param name="tableDoc">Table document that contains the result set</param>
        private void CopyViewToOutputTable(
            DataView filteredView, List<int> arrColumnIndices, TableDocument tableDoc)
        {
            // Copy the filtered results to output table
            int rowCount = filteredView.Count;
            // Progress counts single cells, so for 4 matching rows and 3 columns it runs from 0 to
            // 12.
            int totalRows = filteredView.Count * arrColumnIndices.Count;
            int nRows = 0;

            for (int outRow = 0; outRow < rowCount; outRow++)
            {
                // On cancel, the rows already copied stay in the target table.
                if (this.ExecuteSite.CancellationPending)
                {
                    this.RestoreTableEvents();
                    throw new System.OperationCanceledException();
                }

                for (int outColumn = 0; outColumn < arrColumnIndices.Count; outColumn++)
                {
                    // The indices in arrColumnIndices are one-based, so index 1 means input column
                    // 0. Output column outColumn takes the column at that position in the
                    // selection.
                    object outValue = filteredView[outRow].Row[arrColumnIndices[outColumn] - 1];
                    tableDoc.AccessDataView.SetValue(outRow, outColumn, outValue);

                    this.ExecuteSite.SetProgress(
                        nRows++, totalRows, this.Name + "...");
                }
            }
        }

        /// <summary>
        /// Turns events back on for the output and input tables.
        /// </summary>
        private void RestoreTableEvents()
        {
            bool outFlagRestore = false;
            this.outTableDoc.EnableEvents(true, ref outFlagRestore);

            bool inFlagRestore = false;
            this.inputTableDoc.EnableEvents(true, ref inFlagRestore);
        }

        /// <summary>
        /// Removes redundant rows
        /// </summary>
        /// <param name="finalCount">Number of rows that remain in the table</param>
        /// <param name="tableDoc">Table document</param>
        private static void RemoveSurplusRows(int finalCount, TableDocument tableDoc)
        {
            // Removes rows from the end down to finalCount, so the positions of the rows that stay
            // do not change. For 10 rows and finalCount 4, indices 9 to 4 are removed and 4 rows
            // are left.
            if (finalCount < tableDoc.RowCount)
            {
                int outStartRow = tableDoc.RowCount;
                for (int outStartRowIndex = outStartRow - 1;
                    outStartRowIndex >= finalCount; outStartRowIndex--)
                {
                    tableDoc.Rows.RemoveAt(outStartRowIndex);
                }
            }
        }

        /// <summary>
        /// Puts the values compared with text columns into single quotes and turns the
        /// escaped wildcard characters into bracketed literals.
        /// </summary>
        /// <param name="formattedFilter">The filter string.</param>
        /// <returns>The filter string with quoted values.</returns>
        private string AddQuotation2Values(string formattedFilter)
        {
            // Splits the filter into conditions at the logical words. Each condition that names a
            // text column gets single quotes around every operand that is not a column name.
            string[] logicalOperators = { "AND", "OR", "NOT" };
            string[] conditions = formattedFilter.Split(
                logicalOperators, StringSplitOptions.RemoveEmptyEntries);

            bool isTextColumn = false;
            for (int conditionIndex = 0; conditionIndex < conditions.Length; conditionIndex++)
            {
                isTextColumn = false;
                // The first column whose name appears in the condition decides its type. Only
                // string columns get quotes, so numeric comparisons such as C3 > 5 stay as they
                // are.
                foreach (DataColumn column in this.inputTableDoc.Columns)
                {
                    if (conditions[conditionIndex].IndexOf(column.ColumnName) > -1)
                    {
                        isTextColumn = column.DataType == typeof(string);
                        break;
                    }
                }

                // The search for this condition's values starts at the condition's position in the
                // filter, so a value with the same text that appears earlier belongs to another
                // condition and is not quoted.
                int conditionStart = formattedFilter.IndexOf(conditions[conditionIndex]);
                if (isTextColumn)
                {
                    // Splitting at the comparison operators and keywords leaves the operands; for
                    // C2 == ABC these are "C2" and "ABC".
                    string[] comparisonOperators =
                        { "<", "<=", ">", ">=", "==", "(", ")", "!=", "CONTAINS", "BW", "EW" };
                    string[] operands = conditions[conditionIndex].Split(
                        comparisonOperators, StringSplitOptions.RemoveEmptyEntries);

                    for (int operandIndex = 0; operandIndex < operands.Length; operandIndex++)
                    {
                        operands[operandIndex] = operands[operandIndex].Trim();
                        if (operands[operandIndex].Length == 0)
                        {
                            continue;
                        }

                        bool isColumnName = false;
                        foreach (DataColumn column in this.inputTableDoc.Columns)
                        {
                            // An operand that contains a column name is the column side of the
                            // comparison and is left without quotes.
                            if (operands[operandIndex].IndexOf(column.ColumnName) > -1)
                            {
                                isColumnName = true;
                                break;
                            }
                        }

                        if (!isColumnName)
                        {
                            // Each Insert shifts the rest of the string, so the closing quote goes
                            // one place past the end of the value: ABC becomes 'ABC'.
                            int valueIndex = formattedFilter.IndexOf(operands[operandIndex], conditionStart);
                            formattedFilter = formattedFilter.Insert(valueIndex, "'");
                            formattedFilter = formattedFilter.Insert(
                                valueIndex + operands[operandIndex].Length + 1, "'");

                            // Only the first '~' at or after the value is handled, and only when
                            // it comes before *, ? or ~. That '~' is removed and the next
                            // character is put in brackets, so ~* becomes [*], which the like
                            // pattern reads as a plain asterisk.
                            int escapeIndex = formattedFilter.IndexOf('~', valueIndex);
                            if (escapeIndex > -1)
                            {
                                string escapedChar = formattedFilter.Substring(escapeIndex + 1, 1);
                                if (escapedChar == "*" || escapedChar == "?" || escapedChar == "~")
                                {
                                    formattedFilter = formattedFilter.Remove(escapeIndex, 1);
                                    formattedFilter = formattedFilter.Insert(escapeIndex, "[");
                                    formattedFilter = formattedFilter.Insert(escapeIndex + 2, "]");
                                }
                            }
                        }
                    }
                }
            }

            return formattedFilter;
        }

        /// <summary>
        /// Converts the quoted values of the CONTAINS keyword into wildcard patterns.
        /// </summary>
        /// <param name="formattedFilter">The filter string.</param>
        /// <returns>The converted filter string.</returns>
        private static string FormatContainsKeyword(string formattedFilter)
        {
            // Only runs when CONTAINS appears somewhere in the filter, in any case.
            int keywordIndex = formattedFilter.IndexOf("CONTAINS", StringComparison.CurrentCultureIgnoreCase);
            if (keywordIndex > -1)
            {
                // The parts include the column side of each comparison. For that part, the quote
                // search below starts at the column and finds the quotes of the value that follows
                // it.
                string[] separators = { "CONTAINS", "AND", "OR" };
                string[] operands = formattedFilter.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                for (int operandIndex = 0; operandIndex < operands.Length; operandIndex++)
                {
                    operands[operandIndex] = operands[operandIndex].Trim();
                    string operand = operands[operandIndex];

                    // Both halves of the condition ask the same thing: the part is processed only
                    // when it holds neither BW nor EW, so those values are left to their own
                    // helpers.
                    if ((!operand.Contains("BW") && !operand.Contains("EW")) ||
                        (operand.IndexOf("BW") <= -1 && operand.IndexOf("EW") <= -1))
                    {
                        if (operand.Length != 0)
                        {
                            int operandStart = formattedFilter.IndexOf(operand);
                            int openingQuote = -1;
                            if (operandStart > -1)
                            {
                                openingQuote = formattedFilter.IndexOf("\"", operandStart);
                            }

                            // The first '?' in the whole filter decides. If it is not escaped with
                            // '~', the next '?' after this part becomes the one-character wildcard
                            // %, and no asterisks are added, so a?c stays anchored at both ends as
                            // a%c.
                            int questionMarkIndex = formattedFilter.IndexOf("?");
                            bool addAsterisks = true;
                            if (questionMarkIndex > -1)
                            {
                                if (formattedFilter[questionMarkIndex - 1].CompareTo('~') != 0 && operandStart > -1)
                                {
                                    int wildcardIndex = formattedFilter.IndexOf("?", operandStart);
                                    formattedFilter = formattedFilter.Remove(wildcardIndex, 1);
                                    formattedFilter = formattedFilter.Insert(wildcardIndex, "%");
                                    addAsterisks = false;
                                }
                            }

                            // Each double quote around the value is swapped for '*', so "AB"
                            // becomes *AB*, which matches AB anywhere in the text.
                            if (openingQuote > -1)
                            {
                                formattedFilter = formattedFilter.Remove(openingQuote, 1);
                                if (addAsterisks)
                                {
                                    formattedFilter = formattedFilter.Insert(openingQuote, "*");
                                }
                            }

                            // The search starts from the part again because the opening quote is
                            // already gone; the next quote found is the closing one.
                            int closingQuote = -1;
                            if (operandStart > -1)
                            {
                                closingQuote = formattedFilter.IndexOf("\"", operandStart);
                            }

                            if (closingQuote > -1)
                            {
                                formattedFilter = formattedFilter.Remove(closingQuote, 1);
                                if (addAsterisks)
                                {
                                    formattedFilter = formattedFilter.Insert(closingQuote, "*");
                                }
                            }
                        }
                    }
                }
            }

            string result = formattedFilter;
            // An empty value such as CONTAINS "" has become CONTAINS **, which is rewritten as a
            // test for the empty string: NAME CONTAINS "" gives NAME  = ''.
            result = result.Replace("CONTAINS **", " = ''");
            return result;
        }

        /// <summary>
        /// Converts the quoted values of the BW (begins with) keyword into wildcard patterns.
        /// </summary>
        /// <param name="formattedFilter">The filter string.</param>
        /// <returns>The converted filter string.</returns>
        private static string FormatBWKeyword(string formattedFilter)
        {
            // Works like FormatContainsKeyword, but for BW it drops the opening quote and turns
            // the closing one into '*', so "AB" becomes AB*, which means begins with AB.
            int keywordIndex = formattedFilter.IndexOf("BW", StringComparison.CurrentCultureIgnoreCase);
            if (keywordIndex > -1)
            {
                string[] separators = { "BW", "AND", "OR" };
                string[] operands = formattedFilter.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                for (int operandIndex = 0; operandIndex < operands.Length; operandIndex++)
                {
                    operands[operandIndex] = operands[operandIndex].Trim();
                    string operand = operands[operandIndex];

                    if ((!operand.Contains("CONTAINS") && !operand.Contains("EW")) ||
                        (operand.IndexOf("CONTAINS") <= -1 && operand.IndexOf("EW") <= -1))
                    {
                        if (operand.Length != 0)
                        {
                            int operandStart = formattedFilter.IndexOf(operand);
                            int openingQuote = -1;
                            if (operandStart > -1)
                            {
                                openingQuote = formattedFilter.IndexOf("\"", operandStart);
                            }

                            // As in the CONTAINS case, an unescaped first '?' in the filter turns
                            // the next '?' after this part into %, but here the trailing '*' is
                            // still added.
                            int questionMarkIndex = formattedFilter.IndexOf("?");
                            if (questionMarkIndex > -1)
                            {
                                if (formattedFilter[questionMarkIndex - 1].CompareTo('~') != 0 && operandStart > -1)
                                {
                                    int wildcardIndex = formattedFilter.IndexOf("?", operandStart);
                                    formattedFilter = formattedFilter.Remove(wildcardIndex, 1);
                                    formattedFilter = formattedFilter.Insert(wildcardIndex, "%");
                                }
                            }

                            if (openingQuote > -1)
                            {
                                formattedFilter = formattedFilter.Remove(openingQuote, 1);
                            }

                            int closingQuote = -1;
                            if (openingQuote > -1)
                            {
                                // The closing quote is searched for from the place where the
                                // opening quote was removed, because that spot now holds the first
                                // character of the value.
                                closingQuote = formattedFilter.IndexOf("\"", openingQuote);
                            }

                            if (closingQuote > -1)
                            {
                                formattedFilter = formattedFilter.Remove(closingQuote, 1);
                                formattedFilter = formattedFilter.Insert(closingQuote, "*");
                            }
                        }
                    }
                }
            }

            return formattedFilter;
        }

        /// <summary>
        /// Converts the quoted values of the EW (ends with) keyword into wildcard patterns.
        /// </summary>
        /// <param name="formattedFilter">The filter string.</param>
        /// <returns>The converted filter string.</returns>
        private static string FormatEWKeyword(string formattedFilter)
        {
            // Mirror of FormatBWKeyword for EW: the opening quote becomes '*' and the closing
            // quote is dropped, so "AB" becomes *AB, which means ends with AB.
            int keywordIndex = formattedFilter.IndexOf("EW", StringComparison.CurrentCultureIgnoreCase);
            if (keywordIndex > -1)
            {
                string[] separators = { "EW", "AND", "OR" };
                string[] operands = formattedFilter.Split(separators, StringSplitOptions.RemoveEmptyEntries);

                for (int operandIndex = 0; operandIndex < operands.Length; operandIndex++)
                {
                    operands[operandIndex] = operands[operandIndex].Trim();
                    string operand = operands[operandIndex];

                    if ((!operand.Contains("BW") && !operand.Contains("CONTAINS")) ||
                        (operand.IndexOf("BW") <= -1 && operand.IndexOf("CONTAINS") <= -1))
                    {
                        if (operand.Length != 0)
                        {
                            int operandStart = formattedFilter.IndexOf(operand);
                            int openingQuote = -1;
                            if (operandStart > -1)
                            {
                                openingQuote = formattedFilter.IndexOf("\"", operandStart);
                            }

                            int questionMarkIndex = formattedFilter.IndexOf("?");
                            if (questionMarkIndex > -1)
                            {
                                if (formattedFilter[questionMarkIndex - 1].CompareTo('~') != 0 && operandStart > -1)
                                {
                                    int wildcardIndex = formattedFilter.IndexOf("?", operandStart);
                                    formattedFilter = formattedFilter.Remove(wildcardIndex, 1);
                                    formattedFilter = formattedFilter.Insert(wildcardIndex, "%");
                                }
                            }

                            // The opening quote is replaced by '*' in place, so the string keeps
                            // its length and the closing quote can still be found from the start
                            // of the part.
                            if (openingQuote > -1)
                            {
                                formattedFilter = formattedFilter.Remove(openingQuote, 1);
                                formattedFilter = formattedFilter.Insert(openingQuote, "*");
                            }

                            int closingQuote = -1;
                            if (operandStart > -1)
                            {
                                closingQuote = formattedFilter.IndexOf("\"", operandStart);
                            }

                            if (closingQuote > -1)
                            {
                                formattedFilter = formattedFilter.Remove(closingQuote, 1);
                            }
                        }
                    }
                }
            }

            return formattedFilter;
        }

        /// <summary>
        /// Adds a column holding the one-based row numbers to the input table if the filter
        /// uses the ROWINDEX keyword.
        /// </summary>
        /// <param name="formattedFilter">The upper case filter string.</param>
        private void RowIndexKeyword(string formattedFilter)
        {
            // The caller passes the upper-cased query, so the keyword is matched in any case the
            // user typed.
            if (formattedFilter.Contains("ROWINDEX"))
            {
                DataColumn rowIndexColumn = new DataColumn("RowIndex", typeof(int));
                this.inputTableDoc.Columns.Add(rowIndexColumn);

                // The new column is the last one, so ColumnCount - 1 addresses it; row 0 gets 1,
                // row 1 gets 2, and so on. The column is removed again in ExecuteCore after
                // RowFilter has been set.
                for (int rowNumber = 1; rowNumber <= this.inputTableDoc.RowCount; rowNumber++)
                {
                    this.inputTableDoc.AccessDataView.SetValue(
                        rowNumber - 1, this.inputTableDoc.ColumnCount - 1, rowNumber);
                }
            }
        }
    }
}
