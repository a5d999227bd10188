/*
 * Combines one column from each of two input tables row by row: each value v becomes
 * Factor*(v+Offset) for its own side, the chosen operation joins the pair, and the double results
 * fill a single column of the output table. The host sets the properties, PreExecuteOverride
 * rejects missing tables, ExecuteCore computes and PostExecuteOverride announces the change. When
 * an input is the same document as the output, results are built in a temporary document and
 * copied over at the end. UpdateMetadata refreshes the column choices from the current inputs'
 * column names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Processing.Components;

namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// (Function)
  /// Represents the ColumnArithmeticaFunction functionality of the library.
  /// </summary>
  [Zenlelio.Micro.Reflection.FunctionAttribute("ColumnArithmetics", "Column-wise arithmetics", Zenlelio.Micro.Reflection.FunctionCategory.Table)]
  public class ColumnArithmetics : Zenlelio.Micro.FunctionBase, Zenlelio.Micro.Processing.Components.IDynamicMetadata
  {
    private TableDocument inputTableDoc1;
    private TableDocument inputTableDoc2;
    private TableDocument outTableDoc;
    /// <summary>
    /// The default of -1 means no column is chosen yet; the item list is filled later by
    /// InitMetadataListCollection with zero-based column positions.
    /// </summary>
    private FunctionPropertyMetadata columnSelection1PropertyMetadata = new FunctionPropertyMetadata("ColumnSelection1", new MetadataListItemCollection(), -1);
    private FunctionPropertyMetadata columnSelection2PropertyMetadata = new FunctionPropertyMetadata("ColumnSelection2", new MetadataListItemCollection(), -1);
    /// <summary>
    /// ExecuteCore indexes this list by (int)Operation, so each enum member's integer value must
    /// equal its position in the list built by InitOperations.
    /// </summary>
    private MetadataListItemCollection operationList = new MetadataListItemCollection();
    private FunctionPropertyMetadata operationPropertyMetadata = new FunctionPropertyMetadata("Operation", new MetadataListItemCollection(), 0);

    /// <summary>
    /// Initializes a new instance of the class.
    /// </summary>
    public ColumnArithmetics()
    {
      // With factor 1 and offset 0 each value passes through unchanged, since 1*(v+0) = v.
      Factor1 = 1.0;
      Offset1 = 0.0;
      Factor2 = 1.0;
      Offset2 = 0.0;

      // Define the required metadata
      this.Metadata.Add(new FunctionPropertyMetadata("InputTable1"));
      this.Metadata.Add(new FunctionPropertyMetadata("InputTable2"));
      this.Metadata.Add(columnSelection1PropertyMetadata);
      this.Metadata.Add(new FunctionPropertyMetadata("Factor1", null, 1));
      this.Metadata.Add(new FunctionPropertyMetadata("Offset1", null, 0));
      this.Metadata.Add(columnSelection2PropertyMetadata);
      this.Metadata.Add(new FunctionPropertyMetadata("Factor2", null, 1));
      this.Metadata.Add(new FunctionPropertyMetadata("Offset2", null, 0));
      // InitOperations adds the Operation entry here, so it lands between Offset2 and OutputTable
      // in the metadata order.
      InitOperations();
      this.Metadata.Add(new FunctionPropertyMetadata("OutputTable", null, null));
    }

    /// <summary>
    /// Gets or sets the InputTable1 property.
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionPropertyAttribute(Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryInputImage)]
    public object InputTable1
    {
      get { return inputTableDoc1; }
      set
      {
        // The 'as' cast turns any value that is not a TableDocument into null, which
        // PreExecuteOverride then rejects.
        this.inputTableDoc1 = value as Zenlelio.Micro.Data.TableDocument;
      }
    }

    /// <summary>
    /// Gets or sets the InputTable2 property.
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionPropertyAttribute(Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryInputImage)]
    public object InputTable2
    {
      get { return inputTableDoc2; }
      set
      {
        this.inputTableDoc2 = value as Zenlelio.Micro.Data.TableDocument;
      }
    }

    /// <summary>
    /// Gets or sets the ColumnSelection1 property.
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionPropertyAttribute]
    public int ColumnSelection1 { get; set; }

    /// <summary>
    /// Gets or sets the Factor1 property.
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionPropertyAttribute]
    public double Factor1 { get; set; }

    /// <summary>
    /// Gets or sets the Offset1 property.
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionPropertyAttribute]
    public double Offset1 { get; set; }

    /// <summary>
    /// Gets or sets the ColumnSelection2 property.
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionPropertyAttribute]
    public int ColumnSelection2 { get; set; }

    /// <summary>
    /// Gets or sets the Factor2 property.
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionPropertyAttribute]
    public double Factor2 { get; set; }

    /// <summary>
    /// Gets or sets the Offset2 property.
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionPropertyAttribute]
    public double Offset2 { get; set; }

    /// <summary>
    /// Gets or sets the Operation property.
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionPropertyAttribute]
    public ColumnArithmeticsOperation Operation { get; set; }

    /// <summary>
    /// Gets or sets the OutputTable property.
    /// </summary>
    [Zenlelio.Micro.Reflection.FunctionPropertyAttribute(Zenlelio.Micro.Reflection.FunctionPropertyCategories.PrimaryOutputImage)]
    public object OutputTable
    {
      get { return outTableDoc; }
      set
      {
        this.outTableDoc = value as Zenlelio.Micro.Data.TableDocument;
      }
    }

    /// <summary>
    /// Only the three tables are checked here; the column selections and the operation are used as
    /// given in ExecuteCore.
    /// </summary>
    protected override void PreExecuteOverride()
    {
      if (inputTableDoc1 == null)
      {
        throw new ArgumentException("Invalid Input Table 1 parameter value");
      }

      if (inputTableDoc2 == null)
      {
        throw new ArgumentException("Invalid Input Table 2 parameter value");
      }

      if (outTableDoc == null)
      {
        throw new ArgumentException("Invalid parameter value", "Output Table");
      }
    }

    protected override void PostExecuteOverride()
    {
      base.PostExecuteOverride();
      // Events were re-enabled at the end of ExecuteCore, so this single notification reports the
      // finished output.
      outTableDoc.RaiseDataChanged();
    }

    protected override void ExecuteCore()
    {
      // Determine if inputTableDoc1 or inputTableDoc2 have the same references as outTableDoc which
      // is a special case where we need temp tables to avoid writing correct new intermediate values
      // to the original data table since this results in an incorrect result.
      bool doc1Ref = false;
      bool doc2Ref = false;
      // Reference comparison: only the same document object counts, not an equal copy.
      if (inputTableDoc1 == outTableDoc)
      {
        doc1Ref = true;
      }

      if (inputTableDoc2 == outTableDoc)
      {
        doc2Ref = true;
      }

      TableDocument tempOutDocument = new TableDocument();
      DataColumnCollection outputDataColumnCollection;
      DataTableAccessView outDTAccessView;
      DataTableConfigView outDTConfigView;

      // When an input is the output, clearing the output columns below would also delete the input
      // column about to be read, so the result goes to the temporary document instead.
      if (doc1Ref || doc2Ref)
      {
        tempOutDocument.Name = "TempTable";
        outputDataColumnCollection = tempOutDocument.Columns;
        outDTAccessView = tempOutDocument.AccessDataView;
        outDTConfigView = tempOutDocument.TableConfigView;
      }
      else
      {
        outputDataColumnCollection = this.outTableDoc.Columns;
        outDTAccessView = this.outTableDoc.AccessDataView;
        outDTConfigView = this.outTableDoc.TableConfigView;
      }

      // Finally disable document change events
      bool oldDataChangedState = true;
      // Events are switched off on the real output even when writing to the temporary document, so
      // per-cell writes do not each raise a notification.
      outTableDoc.EnableEvents(false, ref oldDataChangedState);

      // now the calculation
      string outColumnCaption = this.operationList[(int)Operation].Text;
      outColumnCaption += " ( ";

      outColumnCaption += this.inputTableDoc1.Columns[ColumnSelection1].Caption;
      outColumnCaption += ", ";
      outColumnCaption += this.inputTableDoc2.Columns[ColumnSelection2].Caption;
      outColumnCaption += " )";

      // something like
      // Operation(Col.X, Col.Y)

      DataColumn outDataColumn = new DataColumn();
      outDataColumn.Caption = outColumnCaption;
      outDataColumn.DataType = typeof(double);

      // clear before add a column
      if (outputDataColumnCollection.Count > 0)
      {
        // After clearing, the new column is the only one, which is why results are always written
        // to column index 0.
        outputDataColumnCollection.Clear();
      }

      outputDataColumnCollection.Add(outDataColumn);

      // we use max table rows.
      // Because gaps might be reported in processingErrors
      int tabRows = Math.Max(this.inputTableDoc1.RowCount, this.inputTableDoc2.RowCount);
      // prog advances only for rows that get written and is reported before incrementing, so with
      // 10 rows and 2 skipped the last report is 7 of 10.
      int prog = 0;
      Double value1;
      Double value2;
      Double lValue1;
      Double lValue2;
      Double result;

      for (int row = 0; row < tabRows; row++)
      {
        // support for abort by the user
        if (ExecuteSite.CancellationPending)
        {
          // Stopping here leaves later rows unwritten, but the copy-back and event re-enabling
          // below still run.
          break;
        }

        try
        {
          value1 = Convert.ToDouble(inputTableDoc1.AccessDataView.GetValue(row, ColumnSelection1));
        }
        catch (System.Exception)
        {
          continue;
        }

        try
        {
          value2 = Convert.ToDouble(inputTableDoc2.AccessDataView.GetValue(row, ColumnSelection2));
        }
        catch (System.Exception)
        {
          continue;
        }

        // An operation without a matching case leaves this 0 as the written result.
        result = 0;

        // With value1 = 4, Offset1 = 1 and Factor1 = 2 the scaled value is 2 * (4 + 1) = 10; the
        // offset is applied before the factor.
        lValue1 = Factor1 * (value1 + Offset1);
        lValue2 = Factor2 * (value2 + Offset2);

        switch (Operation)
        {
          case ColumnArithmeticsOperation.Addititon:
            result = lValue1 + lValue2;
            break;
          case ColumnArithmeticsOperation.Substraction:
            result = lValue1 - lValue2;
            break;
          case ColumnArithmeticsOperation.Multiplication:
            result = lValue1 * lValue2;
            break;
          case ColumnArithmeticsOperation.Division:
            // Only an exact zero divisor skips the row, for example when value2 equals -Offset2;
            // any nonzero divisor, however small, is divided by.
            if (lValue2 == 0.0)
            {
              // not very nice, but we intend to hide the error at the end
              // by setting the progress to 100%-OR- display the error message after finalizing the execution
              continue;
            }

            result = lValue1 / lValue2;
            break;
          case ColumnArithmeticsOperation.Minimum:
            result = Math.Min(lValue1, lValue2);
            break;
          case ColumnArithmeticsOperation.Maximum:
            result = Math.Max(lValue1, lValue2);
            break;
          default:
            break;
        }

        // The target is the temporary document or the output, whichever was chosen above.
        outDTAccessView.SetValue(row, 0, result);

        // Report progression to app host
        ExecuteSite.SetProgress(prog++, tabRows, this.Name + "...");
      } // finish calculation

      if (doc1Ref || doc2Ref)
      {
        if (tempOutDocument != null)
        {
          // The temporary result reaches the output document only here, after all input reads have
          // finished.
          outTableDoc.CopyFrom(tempOutDocument);
        }
      }

      // Reenable document change events
      bool boolDataChangedState = false;
      outTableDoc.EnableEvents(true, ref boolDataChangedState);
    }

    #region Implemenation of IDynamicMetadata

    /// <summary>
    /// Rebuilds the choice list of the named property from the table's column names, keyed by
    /// zero-based position so that a chosen key is the index ExecuteCore reads; for columns "A" and
    /// "B" the items become (0, "A") and (1, "B"), and a null table empties the list.
    /// </summary>
    private void InitMetadataListCollection(string propertyName, TableDocument inputTable)
    {
      FunctionPropertyMetadata columnSelection;
      this.Metadata.TryGetValue(propertyName, out columnSelection);

      MetadataListItemCollection columnSelectionValues = columnSelection.GetValueMetadata<MetadataListItemCollection>();
      IEnumerable<string> metaColumnNames = columnSelectionValues.Select(item => item.Value as string);

      IEnumerable<string> tableColumnNames = inputTable != null ?
        inputTable.AccessDataView.GetColumnNames() :
        Enumerable.Empty<string>();

      // SequenceEqual compares names and their order, so a renamed or reordered column rebuilds
      // the list, while an unchanged table leaves the existing items alone.
      if (!metaColumnNames.SequenceEqual(tableColumnNames))
      {
        columnSelectionValues.Clear();
        int i = 0;
        foreach (string columnName in tableColumnNames)
        {
          columnSelectionValues.Add(new MetadataListItem(i++, columnName));
        }
      }
    }

    /// <summary>
    /// Values and names are paired by position, so both arrays must keep the same length and the
    /// same order as the enum's integer values.
    /// </summary>
    private void InitOperations()
    {
      ColumnArithmeticsOperation[] operationValues =
        {
            ColumnArithmeticsOperation.Addititon,
            ColumnArithmeticsOperation.Substraction,
            ColumnArithmeticsOperation.Multiplication,
            ColumnArithmeticsOperation.Division,
            ColumnArithmeticsOperation.Minimum,
            ColumnArithmeticsOperation.Maximum
        };
      string[] operationNames =
        {
          "@ColumnArithmetics_AddOperation" + "|" + "add",
          "@ColumnArithmetics_SubOperation" + "|" + "sub",
          "@ColumnArithmetics_MultiOperation" + "|" + "multiply",
          "@ColumnArithmetics_DivOperation" + "|" + "division",
          "@ColumnArithmetics_MinOperation" + "|" + "min",
          "@ColumnArithmetics_MaxOperation" + "|" + "max"
        };

      operationList.AddItems(operationValues, operationNames);
      operationPropertyMetadata.ValueMetadata = operationList;
      this.Metadata.Add(operationPropertyMetadata);
    }

    /// <summary>
    /// Call after changing InputTable1 or InputTable2 so the column choices follow the current
    /// tables.
    /// </summary>
    public void UpdateMetadata()
    {
      InitMetadataListCollection("ColumnSelection1", this.inputTableDoc1);
      InitMetadataListCollection("ColumnSelection2", this.inputTableDoc2);
    }
    #endregion
  }
}
