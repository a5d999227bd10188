/*
 * Turns a user column-selection string into a sorted list of 1-based column numbers and copies
 * column definitions and their display settings into an output table. CreateColumnIndicesArray
 * takes typed numbers from ParseSelectionString4Indices, then matches column captions against
 * quoted fragments from ParseSelectionStr4AndOrValues, combined by AND or OR and filtered by the
 * single NOT fragment from ParseSelectionStr4NotValue. InitDataColumns consumes those 1-based
 * numbers, subtracting 1 for each lookup, and rebuilds the output table's columns with
 * CopyDataColumnProperties and the input's column views.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;

namespace Zenlelio.Micro.Processing
{
  public static class DataTableHelper
  {
    #region Methods

    /// <summary>
    /// Example with captions "Area", "Mean Area", "Perim" and input 2 "Area" NOT "Mean": numbers
    /// give [2], the fragment "Area" with NOT "Mean" matches only column 1, and the merged, sorted
    /// result is [1, 2].
    /// </summary>
    public static List<int> CreateColumnIndicesArray(DataColumnCollection columnCollection, string columnSelection)
    {
      List<int> columnIndices = new List<int>();
      if (columnCollection == null)
      {
        return columnIndices;
      }

      // the user input
      if (columnSelection == null
        || columnSelection.Equals(Localizer.Instance.GetString("TableProcessingFunctions_All", "All"))
        || string.IsNullOrEmpty(columnSelection))
      {
        return CreateColumnIndicesArrayAll(columnCollection);
      }

      if (columnSelection.Length == 0)
      {
        return CreateColumnIndicesArrayAll(columnCollection);
      }

      // parse for indices in the user input
      columnIndices = ParseSelectionString4Indices(columnSelection);

      // parse for columnnames in the user input
      bool isAnd = true;
      List<string> andOrValues = ParseSelectionStr4AndOrValues(columnSelection);
      // parse for the negative string in the user input
      string notString = ParseSelectionStr4NotValue(columnSelection);

      // AND is checked before OR, and with neither word present the name fragments are combined as
      // AND.
      if (IndexOfOutsideQuotes(columnSelection, "AND") >= 0)
      {
        isAnd = true;
      }
      else if (IndexOfOutsideQuotes(columnSelection, "OR") >= 0)
      {
        isAnd = false;
      }

      // whether consider the columnnames in user input or not
      List<int> columnIndicesByColumnNames = new List<int>();
      int j = 0;
      for (int i = 0; i < columnCollection.Count; i++)
      {
        string columnName = columnCollection[i].Caption;
        // In AND mode a column must contain every fragment and not the NOT text; with no fragments
        // at all notContains stays false and no column is chosen by name.
        if (isAnd)
        {
          bool notContains = false;
          for (j = 0; j < andOrValues.Count; j++)
          {
            notContains = columnName.Contains(andOrValues[j]);
            // consider the negative condition
            if (notString != null)
            {
              // An empty NOT text excludes nothing because of the Length check.
              notContains &= (!columnName.Contains(notString) || notString.Length <= 0) ? true : false;
            }

            if (notContains == false)
            {
              break;
            }
          }

          if (notContains)
          {
            // The +1 makes name matches 1-based, the same as typed numbers.
            columnIndicesByColumnNames.Add(i + 1);
          }
        }
        else
        {
          // In OR mode one matching fragment, without the NOT text, is enough, and the break adds
          // the column only once.
          for (j = 0; j < andOrValues.Count; j++)
          {
            bool notContains = columnName.Contains(andOrValues[j]);
            // consider the negative condition
            if (notString != null)
            {
              notContains &= (!columnName.Contains(notString) || notString.Length <= 0) ? true : false;
            }

            if (notContains)
            {
              columnIndicesByColumnNames.Add(i + 1);
              break;
            }
          }
        }
      }

      // add unique selected column numbers
      for (int i = 0; i < columnIndicesByColumnNames.Count; i++)
      {
        // check for whether the columnIndex exist or not
        int columnIndex = columnIndicesByColumnNames[i];
        bool exist = false;
        for (int k = columnIndices.Count, index = 0; index < k; index++)
        {
          if (columnIndex == columnIndices[index])
          {
            exist = true;
            break;
          }
        }

        // add the not existing column
        if (!exist)
        {
          columnIndices.Add(columnIndex);
        }
      }

      // it should throw a exception when the number setring is not valid
      // because it causes invalid column index, so we can use the next condition for this case.
      if (string.IsNullOrEmpty(columnSelection) == false && columnIndices.Count < 1)
      {
        string exMessage = Localizer.Instance.GetGroupedString("TableProcessingFunctions", "IrregularSelection");
        Exception ex = new Exception(exMessage);
        throw ex;
      }

      columnIndices.Sort();
      return columnIndices;
    }

    public static List<int> CreateColumnIndicesArrayAll(DataColumnCollection columnCollection)
    {
      List<int> columnIndices = new List<int>();
      if (columnCollection == null)
      {
        return columnIndices;
      }

      for (int i = 0; i < columnCollection.Count; i++)
      {
        columnIndices.Add(i + 1);
      }

      return columnIndices;
    }

    /// <summary>
    /// Numbers are not checked against the column count, so zero, negative or too-large values pass
    /// through and fail only where they are used, as in InitDataColumns.
    /// </summary>
    public static List<int> ParseSelectionString4Indices(string columnSelection)
    {
      if (columnSelection == Localizer.Instance.GetString("TableProcessingFunctions_All", "All"))
      {
        return new List<int>();
      }

      // Repeated separators produce empty tokens, and quoted names or words such as AND produce
      // non-numeric ones; both fail TryParse and are ignored.
      char[] columnSelections = { ' ', ',', ';', '\t' };
      string[] seletions = columnSelection.Split(columnSelections);

      List<int> columnIndices = new List<int>();

      foreach (string numStr in seletions)
      {
        if (numStr == null)
        {
          continue;
        }

        int cI;
        bool suc = int.TryParse(numStr, out cI);
        if (suc)
        {
          columnIndices.Add(cI);
        }
      }

      return columnIndices;
    }

    /// <summary>
    /// Collects the text inside each pair of double quotes that lies between the first quote and
    /// the first NOT, or the end of the string when there is no NOT.
    /// </summary>
    public static List<string> ParseSelectionStr4AndOrValues(string selectionString)
    {
      List<string> columnNames = new List<string>();

      int lastTokenPos = IndexOfOutsideQuotes(selectionString, "NOT");
      int firstTokenPos = selectionString.IndexOf('"');

      if (lastTokenPos < 0)
      {
        lastTokenPos = selectionString.Length;
      }

      // No quote at all, or a first quote only after NOT, yields no fragments.
      if (firstTokenPos < 0 || lastTokenPos < firstTokenPos)
      {
        return columnNames;
      }

      string str4Parse = selectionString.Substring(
        firstTokenPos + 1,
        lastTokenPos - firstTokenPos - 1);

      while (str4Parse != null)
      {
        int nextTokenPos = str4Parse.IndexOf("\"");
        if (nextTokenPos < 0)
        {
          break;
        }

        columnNames.Add(str4Parse.Substring(0, nextTokenPos));

        // Skips the closing quote, then jumps past the next opening quote; when none is left
        // IndexOf gives -1, the +1 keeps the rest, and the loop ends on the next pass.
        str4Parse = str4Parse.Substring(nextTokenPos + 1);
        firstTokenPos = str4Parse.IndexOf('"');
        str4Parse = str4Parse.Substring(firstTokenPos + 1);
      }

      return columnNames;
    }

    /// <summary>
    /// Returns the text between the first two quotes after NOT, or null when NOT is absent; a NOT
    /// not followed by two quotes makes the final Substring throw ArgumentOutOfRangeException.
    /// </summary>
    public static string ParseSelectionStr4NotValue(string selectionString)
    {
      string notString;
      int lastTokenPos = IndexOfOutsideQuotes(selectionString, "NOT");
      if (lastTokenPos < 0)
      {
        return null;
      }

      string str4Parse = selectionString.Substring(lastTokenPos + 3);

      int nextTokenPos = str4Parse.IndexOf("\"");
      notString = str4Parse.Substring(nextTokenPos + 1);
      int lastLastTokenPos = notString.IndexOf("\"");
      notString = notString.Substring(0, lastLastTokenPos);

      return notString;
    }

    internal static int IndexOfOutsideQuotes(string text, string word)
    {
      bool inQuotes = false;
      for (int i = 0; i < text.Length; i++)
      {
        if (text[i] == '"')
        {
          inQuotes = !inQuotes;
        }
        else if (!inQuotes && text.Length - i >= word.Length && string.CompareOrdinal(text, i, word, 0, word.Length) == 0)
        {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Copies every public property that the new column can write, including ColumnName, which
    /// InitDataColumns relies on to find the copy's view; a null source returns a blank column.
    /// </summary>
    public static DataColumn CopyDataColumnProperties(DataColumn sourceDataColumn)
    {
      DataColumn TargetDataColumn = new DataColumn();
      if (sourceDataColumn == null)
      {
        return TargetDataColumn;
      }

      Type sourceDataColumnType = sourceDataColumn.GetType();
      Type targetDataColumnType = TargetDataColumn.GetType();

      System.Reflection.PropertyInfo[] sourceProps = sourceDataColumnType.GetProperties();

      foreach (System.Reflection.PropertyInfo propInfo1 in sourceProps)
      {
        object value = propInfo1.GetValue(sourceDataColumn, null);
        System.Reflection.PropertyInfo propInfo = targetDataColumnType.GetProperty(propInfo1.Name);
        if ((propInfo != null) && propInfo.CanWrite)
        {
          propInfo.SetValue(TargetDataColumn, value, null);
        }
      }

      return TargetDataColumn;
    }

    /// <summary>
    /// Copies every writable public property of a column view onto a new view built around a fresh
    /// DataColumn; a null source returns that new view unchanged.
    /// </summary>
    public static DataTableColumnView CopyDataTableColumnViewProperties(DataTableColumnView sourceDataColumnView)
    {
      DataColumn DummyDataColumn = new DataColumn();
      DataTableColumnView TargetDataColumnView = new DataTableColumnView(DummyDataColumn);
      if (sourceDataColumnView == null)
      {
        return TargetDataColumnView;
      }

      Type sourceDataColumnViewType = sourceDataColumnView.GetType();
      Type targetDataColumnViewType = TargetDataColumnView.GetType();

      System.Reflection.PropertyInfo[] sourceProps = sourceDataColumnViewType.GetProperties();

      foreach (System.Reflection.PropertyInfo propInfo1 in sourceProps)
      {
        object value = propInfo1.GetValue(sourceDataColumnView, null);
        System.Reflection.PropertyInfo propInfo = targetDataColumnViewType.GetProperty(propInfo1.Name);
        if ((propInfo != null) && propInfo.CanWrite)
        {
          propInfo.SetValue(TargetDataColumnView, value, null);
        }
      }

      return TargetDataColumnView;
    }

    // initialize input array of pointers to the data columns of "n" input tables.
    public static void InitDataColumns(TableDocument inDataTable, List<int> columnIndices, ref TableDocument outDataTable)
    {
      DataColumnCollection inputDataColumnCollection = inDataTable.Columns;
      DataColumnCollection outputDataColumnCollection = outDataTable.Columns;
      if (inputDataColumnCollection == null || columnIndices == null || outputDataColumnCollection == null)
      {
        return;
      }

      if (outputDataColumnCollection.Count > 0)
      {
        outputDataColumnCollection.Clear();
      }

      foreach (int columnIndex in columnIndices)
      {
        DataColumn columnCopy = null;
        try
        {
          columnCopy = DataTableHelper.CopyDataColumnProperties(inputDataColumnCollection[columnIndex - 1]);
        }
        catch (Exception)
        {
          // throw exception
          string exMessage = Localizer.Instance.GetGroupedString("TableProcessingFunctions", "InvalidIndex") + columnIndex.ToString();
          Exception ex = new Exception(exMessage);
          throw ex;
        }

        // Failures while adding the copy or copying its display settings are swallowed, so the
        // column can end up missing or without its view settings while the loop goes on.
        try
        {
          outputDataColumnCollection.Add(columnCopy);

          // copy dataColumn's display attributes
          DataTableColumnView columnView = inDataTable.TableConfigView.Columns[columnIndex - 1];
          // The output view is found by name, because the copy's position in the output differs
          // from its position in the input.
          DataTableColumnView outputColumnView = outDataTable.TableConfigView.Columns[columnCopy.ColumnName];
          outputColumnView.CopyColumnViewFrom(columnView);
        }
        catch (Exception)
        {
        }
      }
    }
    #endregion Static
  }
}
