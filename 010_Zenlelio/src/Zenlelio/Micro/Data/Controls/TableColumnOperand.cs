/*
 * Represents one table column as an operand whose rows are computed one at a time. Each row is
 * read from a result array when that entry is set, and otherwise from the source table cell at the
 * stored column index. Every arithmetic method loops over the rows and combines each with the
 * other operand or with the matching row of another column. It writes the outcome back into this
 * operand's result array and returns this same object, so the column is changed in place and
 * chained operations see earlier results.
 */
using Zenlelio.Micro.Data.Views;

namespace Zenlelio.Micro.Data.Controls
{
   /// <summary>
   /// this class can be used for operations on a single column of a table
   /// operations can work with base type or with tables of the same dimension
   /// </summary>
   public class TableColumnOperand : BaseOperand
   {
      /// <summary>
      /// One entry per row; a null entry means the row has not been computed and falls back to the
      /// source cell, if there is a source.
      /// </summary>
      private object[] resultList; // result of type BaseOperand
      /// <summary>
      /// Absent for columns created from a plain result array, in which case rows come only from
      /// the array.
      /// </summary>
      private DataTableAccessView sourceTableAcc;

      /// <summary>
      /// Constructor
      /// </summary>
      public TableColumnOperand()
      {
      }

      /// <summary>
      /// Constructor with source name of column
      /// <param name="sourceTableAcc"></param>
      /// <param name="columnName"></param>
      /// </summary>
      public TableColumnOperand(DataTableAccessView sourceTableAcc, string columnName)
      {
         // Without a source table nothing is set, leaving the operand with no rows.
         if (sourceTableAcc != null)
         {
            // get index of specified column
            this.SetValue(sourceTableAcc.GetColumnNames().IndexOf(columnName));

            // set source column
            this.sourceTableAcc = sourceTableAcc;
            // The result array starts all null, so every row is read from the source until an
            // operation writes it.
            this.resultList = new object[sourceTableAcc.RowCount];
         }
      }

      /// <summary>
      /// Constructor with index of source column
      /// <param name="sourceTableAcc"></param>
      /// <param name="columnIndex"></param>
      /// </summary>
      public TableColumnOperand(DataTableAccessView sourceTableAcc, int columnIndex)
      {
         // The index must lie from 0 to count - 1; otherwise the operand keeps no source, index or
         // rows.
         if (sourceTableAcc != null && sourceTableAcc.GetColumnNames().Count > columnIndex && columnIndex > -1)
         {
            // set index of specified column
            this.SetValue(columnIndex);

            // set source column
            this.sourceTableAcc = sourceTableAcc;
            this.resultList = new object[sourceTableAcc.RowCount];
         }
      }

      /// <summary>
      /// This constructor is used when creating result vector
      /// </summary>
      /// <param name="list">array of results of base types</param>
      public TableColumnOperand(object[] list)
      {
         if (list != null)
         {
            // The given array is used directly, not copied, so later writes to this operand change
            // that array.
            this.resultList = list;
         }
      }

      public override BaseOperand AddOperation(BaseOperand obj)
      {
         long rowCount = this.GetRowCount();

         for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
         {
            BaseOperand leftOperand = GetOperandValue(rowIndex);
            BaseOperand resultOperand = null;

            // left TableColumnOperand && right BaseOperand
            if (!(obj is TableColumnOperand))
            {
               // A single number or text is combined with each row, e.g. [1, 2] + 10 gives [11,
               // 12]; a text row plus 10 joins as text.
               resultOperand = leftOperand != null ? leftOperand + obj : null;
            }
            // left TableColumnOperand && right TableColumnOperand
            else if ((obj is TableColumnOperand))
            {
               // The other column is read at the same index, so it needs at least as many rows as
               // this one.
               BaseOperand rightOperand = (obj as TableColumnOperand).GetOperandValue(rowIndex);
               resultOperand = leftOperand != null && rightOperand != null ? leftOperand + rightOperand : null;
            }

            // The stored operand is later read back through CreateInstance, which reparses its
            // text into a fresh number or text operand.
            this.resultList[rowIndex] = resultOperand;
         }

         return this;
      }

      public override BaseOperand AddLeftOperation(BaseOperand obj)
      {
         long rowCount = this.GetRowCount();

         for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
         {
            BaseOperand rightOperand = GetOperandValue(rowIndex);
            BaseOperand resultOperand = null;

            // left BaseOperand && right TableColumnOperand
            if (!(obj is TableColumnOperand))
            {
               // The other operand stays on the left of each row, which matters for text: "ID" +
               // row 1 gives "ID1".
               resultOperand = rightOperand != null ? obj + rightOperand : null;
            }
            // left TableColumnOperand && right TableColumnOperand
            else if ((obj is TableColumnOperand))
            {
               BaseOperand leftOperand = (obj as TableColumnOperand).GetOperandValue(rowIndex);
               resultOperand = leftOperand != null && rightOperand != null ? leftOperand + rightOperand : null;
            }

            this.resultList[rowIndex] = resultOperand;
         }

         return this;
      }

      public override BaseOperand UnaryPlusOperation()
      {
         long rowCount = this.GetRowCount();

         for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
         {
            BaseOperand leftOperand = GetOperandValue(rowIndex);

            // Applies each row operand's own unary plus; a text row yields null, after which
            // reading that row falls back to the source cell.
            this.resultList[rowIndex] = leftOperand != null ? leftOperand.UnaryPlusOperation() : null;
         }

         return this;
      }

      public override BaseOperand SubOperation(BaseOperand obj)
      {
         long rowCount = this.GetRowCount();

         for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
         {
            BaseOperand leftOperand = GetOperandValue(rowIndex);
            BaseOperand resultOperand = null;

            // left TableColumnOperand && right BaseOperand
            if (!(obj is TableColumnOperand))
            {
               // Each row minus the right operand, e.g. [5, 7] - 2 gives [3, 5].
               resultOperand = leftOperand != null ? leftOperand - obj : null;
            }
            // left TableColumnOperand && right TableColumnOperand
            else if ((obj is TableColumnOperand))
            {
               BaseOperand rightOperand = (obj as TableColumnOperand).GetOperandValue(rowIndex);
               resultOperand = leftOperand != null && rightOperand != null ? leftOperand - rightOperand : null;
            }

            this.resultList[rowIndex] = resultOperand;
         }

         return this;
      }

      public override BaseOperand SubLeftOperation(BaseOperand obj)
      {
         long rowCount = this.GetRowCount();

         for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
         {
            BaseOperand rightOperand = GetOperandValue(rowIndex);
            BaseOperand resultOperand = null;

            // left BaseOperand && right TableColumnOperand
            if (!(obj is TableColumnOperand))
            {
               // Here the other operand is the minuend: 10 - [3, 4] computed this way gives [7,
               // 6].
               resultOperand = rightOperand != null ? obj - rightOperand : null;
            }
            // left TableColumnOperand && right TableColumnOperand
            else if ((obj is TableColumnOperand))
            {
               BaseOperand leftOperand = (obj as TableColumnOperand).GetOperandValue(rowIndex);
               resultOperand = leftOperand != null && rightOperand != null ? leftOperand - rightOperand : null;
            }

            this.resultList[rowIndex] = resultOperand;
         }

         return this;
      }

      public override BaseOperand UnaryMinusOperation()
      {
         long rowCount = this.GetRowCount();

         for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
         {
            BaseOperand leftOperand = GetOperandValue(rowIndex);

            // Each row is negated in place; DoubleOperand.SubOperation relies on this to turn x -
            // column into -column + x.
            this.resultList[rowIndex] = leftOperand != null ? leftOperand.UnaryMinusOperation() : null;
         }

         return this;
      }

      public override BaseOperand MultiOperation(BaseOperand obj)
      {
         long rowCount = this.GetRowCount();

         for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
         {
            BaseOperand leftOperand = GetOperandValue(rowIndex);
            BaseOperand resultOperand = null;

            // left TableColumnOperand && right BaseOperand
            if (!(obj is TableColumnOperand))
            {
               // A number scales every row, e.g. [1.5, 2] * 4 gives [6, 8].
               resultOperand = leftOperand != null ? leftOperand * obj : null;
            }
            // left TableColumnOperand && right TableColumnOperand
            else if ((obj is TableColumnOperand))
            {
               BaseOperand rightOperand = (obj as TableColumnOperand).GetOperandValue(rowIndex);
               resultOperand = leftOperand != null && rightOperand != null ? leftOperand * rightOperand : null;
            }

            this.resultList[rowIndex] = resultOperand;
         }

         return this;
      }

      public override BaseOperand DivOperation(BaseOperand obj)
      {
         long rowCount = this.GetRowCount();

         for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
         {
            BaseOperand leftOperand = GetOperandValue(rowIndex);
            BaseOperand resultOperand = null;

            // left TableColumnOperand && right BaseOperand
            if (!(obj is TableColumnOperand))
            {
               // Rows divided by zero get an empty text operand from DoubleOperand, e.g. [6, 3] /
               // 3 gives [2, 1] and [6] / 0 gives an empty entry.
               resultOperand = leftOperand != null ? leftOperand / obj : null;
            }
            // left TableColumnOperand && right TableColumnOperand
            else if ((obj is TableColumnOperand))
            {
               BaseOperand rightOperand = (obj as TableColumnOperand).GetOperandValue(rowIndex);
               resultOperand = leftOperand != null && rightOperand != null ? leftOperand / rightOperand : null;
            }

            this.resultList[rowIndex] = resultOperand;
         }

         return this;
      }

      public override BaseOperand DivLeftOperation(BaseOperand obj)
      {
         long rowCount = this.GetRowCount();

         for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
         {
            BaseOperand rightOperand = GetOperandValue(rowIndex);
            BaseOperand resultOperand = null;

            // left BaseOperand && right TableColumnOperand
            if (!(obj is TableColumnOperand))
            {
               // The other operand is the dividend for every row: 12 / [3, 4] gives [4, 3].
               resultOperand = rightOperand != null ? obj / rightOperand : null;
            }
            // left TableColumnOperand && right TableColumnOperand
            else if ((obj is TableColumnOperand))
            {
               BaseOperand leftOperand = (obj as TableColumnOperand).GetOperandValue(rowIndex);
               resultOperand = leftOperand != null && rightOperand != null ? leftOperand / rightOperand : null;
            }

            this.resultList[rowIndex] = resultOperand;
         }

         return this;
      }

      public int GetIndexValue()
      {
         // The stored value is the column index; the cast requires it to have been set by a
         // source-backed constructor.
         return (int)GetValue();
      }

      /// <summary>
      /// get value of operand at specified row
      /// </summary>
      /// <param name="row">0-based index of table's row</param>
      /// <returns>result of type BaseOperand</returns>
      public BaseOperand GetOperandValue(int row)
      {
         // A computed entry wins over the source cell; both are turned into a fresh operand
         // through their text.
         if (resultList[row] != null)
         {
            return BaseOperand.CreateInstance(resultList[row]);
         }
         else if (sourceTableAcc != null)
         {
            return BaseOperand.CreateInstance(sourceTableAcc.GetValue(row, GetIndexValue()));
         }
         // With neither a computed entry nor a source table, the row reads as null.
         return null;
      }

      /// <summary>
      /// Save value of operation at specified row
      /// </summary>
      /// <param name="row"></param>
      public void SetOperandValue(int row, object value)
      {
         // The raw value is classified once here; e.g. 0.5 becomes a number operand and a string
         // such as "n/a" becomes text.
         resultList[row] = BaseOperand.CreateInstance(value);
      }

      /// <summary>
      /// Get count of rows
      /// </summary>
      /// <returns></returns>
      public long GetRowCount()
      {
         // A source table's row count takes precedence over the array length.
         if (sourceTableAcc != null)
         {
            return sourceTableAcc.RowCount;
         }
         else if (resultList != null)
         {
            return resultList.GetLength(0);
         }

         return 0;
      }


      public override BaseOperand CreateCopy()
      {
         // The copy reads the same source column but gets a new, empty result array, so computed
         // rows are not carried over. A column without a source gets a copy of its result array.
         if (sourceTableAcc == null)
         {
            return new TableColumnOperand(resultList != null ? (object[])resultList.Clone() : null);
         }
         return new TableColumnOperand(sourceTableAcc, GetIndexValue());
      }
   }
}
