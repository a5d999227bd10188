/*
 * Looks up one stored measurement value for a named region class and feature within part of an
 * image. The accessor holds an image document and a subset of its bounds. GetValue goes from the
 * document's analysis setting to the region class, then to the persisted 2D result for those
 * bounds. From there it takes the result's table keyed by the class ID and reads one cell of it.
 */
using System;
using System.Linq;
using System.Data;

using Zenlelio.Micro;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Graphics;

namespace Zenlelio.Micro.Analyzing
{
  public class Analyzer2dResultAccessor
  {


    /// <summary>
    /// A null bounds argument is replaced by a clone of the document's own bounds, so Bounds is
    /// never null after construction.
    /// </summary>
    public Analyzer2dResultAccessor(ImageDocument imageDocument, SubsetBounds bounds)
    {
      this.ImageDocument = imageDocument;
      if (bounds == null)
      {
        bounds = imageDocument.Bounds.Clone();
      }
      this.Bounds = bounds;
    }


    public ImageDocument ImageDocument
    {
      get;
      set;
    }

    public SubsetBounds Bounds
    {
      get;
      set;
    }


    /// <summary>
    /// Returns NaN whenever any link is missing: the analysis setting, the region class, the stored
    /// result for Bounds, the table for the class ID, a row, the feature list or the feature's
    /// index.
    /// </summary>
    public double GetValue(string className, string featureName)
    {
      ImageAnalysisSetting analysisSetting = ImageDocument.ImageAnalysisSetting as ImageAnalysisSetting;
      if (analysisSetting == null)
        return double.NaN;

      RegionClass regionClass = analysisSetting.GetRegionClass(className);
      if (regionClass == null)
        return double.NaN;

      Analyzer2dResult analyzer2dResult = Analyzer2dPersister.GetAnalyzer2dResult(ImageDocument, Bounds);
      if (analyzer2dResult == null)
        return double.NaN;

      TableDocumentCollection tables = analyzer2dResult.TableDocumentCollection;
      if (tables == null)
        return double.NaN;

      var categoryKey = regionClass.ID.ToString();
      if (!tables.Contains(categoryKey))
        return double.NaN;

      TableDocument tableDocument = tables[categoryKey];
      if (tableDocument == null)
        return double.NaN;

      var tableData = tableDocument.AccessDataView;
      if (tableData == null)
        return double.NaN;

      // we always take the first sample, regardless of how many there actually are
      var rowCount = tableData.RowCount;
      if (rowCount < 1)
        return double.NaN;

      MeasurementFeatureInfoCollection fic = regionClass.Features.Features;
      if (fic == null)
        return double.NaN;

      // The column is found by the feature's position in the region class's feature list, looked
      // up by localized name, so the table's columns must follow the same order as that list.
      int colIndex = fic.GetIndexOfLocalizedName(featureName);
      if (colIndex < 0)
        return double.NaN;

      // Only row 0 is read. A double or int is returned as is and a DateTime as its tick count, so
      // one day after DateTime.MinValue gives 864000000000. Any other value type gives NaN.
      var value = tableData.GetValue(0,colIndex);
      var ret = -1.0;
      if (value is double)
      {
        ret = (double)value;
      }
      else if (value is int)
      {
        ret = (int)value;
      }
      else if (value is DateTime)
      {
        ret = ((DateTime)value).Ticks;
      }
      else
      {
        // can be string or other garbadge
        return double.NaN;
      }

      return ret;
    }
  }



}
