/*
 * Builds combined measurement tables for an image by merging the per-class tables of every stored
 * 2D analysis result. Channel-type region classes feed the "Region" table and Collection-type
 * classes feed the "Regions" table, either all of them or one class chosen by name. FillTables
 * splits the image into 2D slices over plane, channel and focus, and fetches each slice's
 * persisted result. On the first slice CreateDataTableMerged sets up the union of columns plus a
 * column look-up per class. AppendDataTable then copies every slice's rows through those look-ups,
 * and each filled table raises DataChanged once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Graphics;
using System.IO;

namespace Zenlelio.Micro.Analyzing 
{
  public class DataTableCreater
  {
    #region static methods
    /// <summary>
    /// Fills only the region half of FillTables, from Channel-type classes; the regions argument is
    /// null, so that half is skipped.
    /// </summary>
    public static TableDocument CreateRegionTable(ImageDocument imageDocument, string className = null)
    {
      TableDocument regionTable = new TableDocument();
      SetTableName(imageDocument, regionTable, true, className);
      FillTables(imageDocument, regionTable, null, className);

      return regionTable;
    }


    /// <summary>
    /// Fills only the regions half of FillTables, from Collection-type classes; the table name gets
    /// the " Regions" suffix.
    /// </summary>
    public static TableDocument CreateRegionsTable(ImageDocument imageDocument, string className = null)
    {
      TableDocument regionsTable = new TableDocument();
      SetTableName(imageDocument, regionsTable, false, className);
      FillTables(imageDocument, null, regionsTable, className);

      return regionsTable;
    }


    public static void FillRegionTable(ImageDocument imageDocument, TableDocument regionTable, string className = null)
    {
      FillTables(imageDocument, regionTable, null, className);
    }

    public static void FillRegionsTable(ImageDocument imageDocument, TableDocument regionsTable, string className = null)
    {
      FillTables(imageDocument, null, regionsTable, className);
    }


    /// <summary>
    /// Either table may be null, and each null table is skipped in column setup, row appending and
    /// notification. With className given, only that class is used; a class of neither Channel nor
    /// Collection type leaves both lists empty.
    /// </summary>
    public static void FillTables(ImageDocument imageDocument, TableDocument regionTable, TableDocument regionsTable, string className = null)
    {
      ImageAnalysisSetting analysisSetting = imageDocument.ImageAnalysisSetting as ImageAnalysisSetting;
      if (analysisSetting == null)
        return;

      List<RegionClass> regionClassesRegion = new List<RegionClass>();
      List<RegionClass> regionClassesRegions = new List<RegionClass>();

      // we get list of all computed regions/regionsections, so we need to actively ignore others
      IList<RegionClass> regionClassList = analysisSetting.GetRegionClassList(true, true);
      if (className == null)
      {
        // Get regionClasses that are computed
        foreach (RegionClass regionClass in regionClassList)
        {
          if (regionClass.RegionClassType == RegionClassType.Channel)
          {
            regionClassesRegion.Add(regionClass);
          }
          if (regionClass.RegionClassType == RegionClassType.Collection)
          {
            regionClassesRegions.Add(regionClass);
          }
        }
      }
      else
      {
        var theClass = analysisSetting.GetRegionClass(className);
        if (theClass == null)
          return;

        if (theClass.RegionClassType == RegionClassType.Channel)
        {
          regionClassesRegion.Add(theClass);
        }
        if (theClass.RegionClassType == RegionClassType.Collection)
        {
          regionClassesRegions.Add(theClass);
        }
      }


      // One accessor per 2D slice; each slice's bounds select its own persisted analysis result.
      var iaList = imageDocument.CreateAccessor().Split3d(ImageDimension.Plane|ImageDimension.C|ImageDimension.Focus);

      int[][] regionLut = null;
      int[][] regionsLut = null;
      bool columnsCreated = false;

      for (var i=0; i < iaList.Count; i++ )
      {
        var ia = iaList[i];
        if (ia == null)
          continue;

        Analyzer2dResult analyzer2dResult = Analyzer2dPersister.GetAnalyzer2dResult(imageDocument, ia.Bounds);
        if (analyzer2dResult == null)
          continue;

        TableDocumentCollection tables = analyzer2dResult.TableDocumentCollection;      
        if (tables == null)
          continue;
        
        // Columns and look-up tables are set up only at the first slice with tables and reused for every later slice,
        // so all slices are expected to share the first slice's column layout per class.
        if (!columnsCreated)
        {
          // if forst dataset, setup columns, including dynamic names
          regionLut = CreateDataTableMerged(regionTable, tables, regionClassesRegion);
          regionsLut = CreateDataTableMerged(regionsTable, tables, regionClassesRegions);
          columnsCreated = true;
        }

        // Rows of every slice are appended one after another, so the final table holds all slices'
        // rows in slice order.
        AppendDataTable(regionTable, tables, regionClassesRegion, regionLut);
        AppendDataTable(regionsTable, tables, regionClassesRegions, regionsLut);
      }

      if (regionTable != null)
      {
        // Listeners are notified once after all slices, not for each appended row.
        regionTable.RaiseDataChanged();
        
      }
      if (regionsTable != null)
      {
        regionsTable.RaiseDataChanged();
      }
      
    }


    /// <summary>
    /// Create the merged columns in the destination table. Returns index translation array for each region table
    /// </summary>
    private static int[][] CreateDataTableMerged(TableDocument tableDst, TableDocumentCollection tables, List<RegionClass> rcList)
    {
      if (tableDst == null)
        return null;

      // Merged columns and their units live in two parallel lists that are always appended
      // together, so index i in one matches index i in the other.
      List<DataColumn> dataColumnsMerged = new List<DataColumn>();
      List<string> unitColumnsMerged = new List<string>();

      // find region tables if available
      int[][] lut = new int[rcList.Count][];
      // One array per region class maps a source column index to a merged column index. Class A
      // with columns ID, Area and class B with ID, Perimeter give merged columns ID, Area,
      // Perimeter and arrays [0,1] and [0,2]. A class skipped below leaves its entry null.
      for (int idxCategory = 0; idxCategory < rcList.Count; idxCategory++)
      {
        RegionClass regionClass = rcList[idxCategory];

        if (regionClass == null)
          continue;

        if (!tables.Contains(regionClass.ID.ToString()))
          continue;

        TableDocument tableRegion = tables[regionClass.ID.ToString()];
        if (tableRegion == null)
          continue;

        int colCount = tableRegion.Columns.Count;

        List<int> lutCategory = new List<int>();


        for (int idxColumn=0; idxColumn< colCount; idxColumn++)
        {
          int dstColumnIndex = 0;

          DataColumn column = tableRegion.Columns[idxColumn];
          var columnName = column.ColumnName;
          var captionLocalized = column.Caption;

          // Names are cleaned before matching, so "Area.Mean" in one class and "AreaMean" in
          // another end up in the same merged column.
          MakeValidNames(ref columnName, ref captionLocalized);

          int idxExistingColumn = dataColumnsMerged.FindIndex(curCol => {
            return curCol.ColumnName == columnName;
          });


          // The first class that brings a column name decides its data type, expression, caption
          // and unit; later classes with the same name reuse that column.
          if (idxExistingColumn >= 0)
          {
            dstColumnIndex = idxExistingColumn;
          }
          else 
          {
            DataColumn dstColumn = new DataColumn(columnName, column.DataType, column.Expression);
            unitColumnsMerged.Add(tableRegion.TableConfigView.Columns[idxColumn].ColumnUnit);
            dstColumn.Caption = captionLocalized;
            dataColumnsMerged.Add(dstColumn);
            dstColumnIndex = dataColumnsMerged.Count - 1;
          }

          lutCategory.Add(dstColumnIndex);
        }

        lut[idxCategory] = lutCategory.ToArray();
      }

      // Existing columns and rows of the destination are dropped, so each call rebuilds the table
      // from scratch.
      tableDst.Columns.Clear();
      tableDst.Rows.Clear();

      for (int idxCol = 0; idxCol < dataColumnsMerged.Count; idxCol++ )
      {
        tableDst.Columns.Add(dataColumnsMerged[idxCol]);
        // Units are set by index right after each column is added, using the parallel units list
        // built above.
        tableDst.TableConfigView.Columns[idxCol].ColumnUnit = unitColumnsMerged[idxCol];
      }


      return lut;

    }


    /// <summary>
    /// remove "::", "!!", commas and dots from the names
    /// </summary>
    public static void MakeValidNames(ref string name, ref string nameLocalized)
    {
      // "Mean.Int::Ch1" becomes "MeanIntCh1"; both arguments must be non-null.
      name = name.Replace("::", String.Empty);
      name = name.Replace("!!", String.Empty);
      name = name.Replace(",", String.Empty);
      name = name.Replace(".", String.Empty);

      nameLocalized = nameLocalized.Replace("::", String.Empty);
      nameLocalized = nameLocalized.Replace("!!", String.Empty);
      nameLocalized = nameLocalized.Replace(",", String.Empty);
      nameLocalized = nameLocalized.Replace(".", String.Empty);
    }


    private static void AppendDataTable(TableDocument tableDst, TableDocumentCollection tables, List<RegionClass> rcList, int[][] columnLut)
    {
      // Each source row becomes a new destination row. Values go to the merged column given by the
      // class's look-up array, and merged columns this class lacks keep the new row's default
      // value.
      if (tableDst == null)
        return;

      for (int idxCategory = 0; idxCategory < rcList.Count; idxCategory++)
      {
        RegionClass regionClass = rcList[idxCategory];

        if (regionClass == null)
          continue;

        if (!tables.Contains(regionClass.ID.ToString()))
          continue;

        TableDocument tableSrc = tables[regionClass.ID.ToString()];
        if (tableSrc == null)
          continue;

        // The look-up array built from the first slice is applied to this slice's table, so source
        // column srcCol must mean the same column here as it did there.
        var lut = columnLut[idxCategory];
        if (lut == null)
          continue;
        var numSrcCols = tableSrc.Columns.Count;

        var numSrcRows = tableSrc.Rows.Count;

        // Loop through source rows and append them to the destination table
        for (int srcRow = 0; srcRow < numSrcRows; srcRow++)
        {
          System.Data.DataRow rowSrc = tableSrc.Rows[srcRow];

          var rowDst = tableDst.NewRow();

          for (int srcCol = 0; srcCol < numSrcCols; srcCol++)
          {
            rowDst[lut[srcCol]] = rowSrc[srcCol];
          }
          tableDst.Rows.Add(rowDst);
        }
      } // end loop through RegionClasses
    }




    private static void SetTableName(ImageDocument imageDocument, TableDocument table, bool isRegionTable, string className = null)
    {
      // An image named "cell01.tif" with className "Nuclei" gives "cell01 Region Nuclei" for a
      // region table and "cell01 Regions Nuclei" otherwise. Without a class name, the name ends
      // after Region or Regions.
      string nameAppendix = isRegionTable ? " Region" : " Regions";
      string imageFileNameWithoutExt = Path.GetFileNameWithoutExtension(imageDocument.Name);
      string tableName = imageFileNameWithoutExt + nameAppendix;

      if (className != null)
        tableName = imageFileNameWithoutExt + nameAppendix + " " + className;

      table.Name = tableName;
    }
    #endregion
  }
}
