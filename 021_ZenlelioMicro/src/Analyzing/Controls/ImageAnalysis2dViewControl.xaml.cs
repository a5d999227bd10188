/*
 * Links an image view with region overlays to a grid of measured features for the selected region
 * class, and keeps the selection in step both ways. On load it subscribes to the view's property
 * changes and shape hits, makes sure the "Regions" and "Edit" overlay layers exist, and turns
 * shape hits on; unload removes the subscriptions and makes "Annotation" the active layer. A
 * "FeatureVectors" or "CurrentImageAccessor" change reloads the grid through UpdateTableDocument.
 * A clicked shape selects the grid row whose "ID" matches, and a selected row selects the shape
 * with that ID. When the table is hidden, a clicked shape selects the region instance instead.
 */
using System;
using System.Windows;
using System.Data;
using System.Collections.Generic;
using CyriTix;
using CyriTix.ViewModels;
using CyriTix.Controls;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Data.Controls;
using Zenlelio.Micro.Document;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Threading;
using Zenlelio.Micro.Graphics;

using System.Windows.Input;

namespace Zenlelio.Micro.Analyzing.Controls
{
  /// <summary>
  /// ViewControl for an image view.
  /// </summary>
  [Zenlelio.Micro.Reflection.ViewControlAttribute("ImageAnalysis2dViewControl", typeof(Zenlelio.Micro.Analyzing.ImageAnalysis2dView))]
  public partial class ImageAnalysis2dViewControl : Zenlelio.Micro.CoreControls.ViewControl
  {
    public ImageAnalysis2dViewControl(ImageAnalysis2dView viewer)
        : base(viewer)
    {
      InitializeComponent();
      this.imageViewControl.Source = InternalViewer;
    }

    private ImageAnalysis2dView InternalViewer
    { get { return this.Viewer as ImageAnalysis2dView; } }

    /// <summary>
    /// Loaded can fire more than once for the same control, so each handler is removed before it is
    /// added; a repeated load then still leaves a single subscription.
    /// </summary>
    private void thisControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Remove and add
      this.InternalViewer.PropertyChanged -= new PropertyChangedEventHandler( this.Viewer_PropertyChanged );
      this.InternalViewer.PropertyChanged += new PropertyChangedEventHandler( this.Viewer_PropertyChanged );
      this.InternalViewer.ShapeHit -= new EventHandler<ShapeHitEventArgs>( this.RegionClassViewModel_ShapeHit );
      this.InternalViewer.ShapeHit += new EventHandler<ShapeHitEventArgs>( this.RegionClassViewModel_ShapeHit );
      InternalViewer.Overlay.Layers.EnsureLayer("Regions");
      // Removing and re-adding the "Edit" layer moves it to the end of the layer collection, after
      // the "Regions" layer ensured just before.
      GraphicLayer g = InternalViewer.Overlay.Layers.EnsureLayer("Edit");
      if (g != null)
      {
        InternalViewer.Overlay.Layers.Remove(g);
        InternalViewer.Overlay.Layers.Add(g);
      }
      InternalViewer.ShapeHitEnable = true;
      this.dataTable.IsGridContextMenuEnabled = false;
    }

    private void thisControl_Unloaded(object sender, RoutedEventArgs e)
    {
      this.InternalViewer.PropertyChanged -= new PropertyChangedEventHandler( this.Viewer_PropertyChanged );
      this.InternalViewer.ShapeHit -= new EventHandler<ShapeHitEventArgs>( this.RegionClassViewModel_ShapeHit );
      // Leaves "Annotation" as the active layer once this control is gone, in place of the
      // "Regions" layer that a "FeatureVectors" change selects.
      InternalViewer.Overlay.ActiveLayer = InternalViewer.Overlay.Layers.EnsureLayer("Annotation");
      DataGridViewModel d = this.dataTable.Viewer as DataGridViewModel;

      if (d != null)
        d.PropertyChanged -= new PropertyChangedEventHandler(dgvm_PropertyChanged);
      // Setting Document to null detaches the feature table from the grid, so it no longer holds
      // the table after unload.
      this.dataTable.Document = null;

    }
    private void MouseDownLabel(object sender, System.Windows.Input.MouseEventArgs e)
    {
      // The toggle needs the left button together with the left Ctrl and left Shift keys; the
      // right-hand modifier keys do not count.
      if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
        return;

      // Toggle the table with Ctrl+Shift
      if ((Keyboard.IsKeyDown(Key.LeftCtrl)) && (Keyboard.IsKeyDown(Key.LeftShift)))
      {
        InternalViewer.ShowTable = !InternalViewer.ShowTable;
      }
    }
    /// <summary>
    /// Returns the feature table of the selected region class, or null. Tables are keyed by the
    /// class ID as a decimal string: class ID 3 looks up "3". The selection handler is taken off
    /// the grid's current viewer and attached to the viewer read again after Document is set, so it
    /// stays on whichever viewer the new document brings.
    /// </summary>
    public Zenlelio.Micro.Data.TableDocument UpdateTableDocument()
    {
      // With the table hidden, the grid keeps its current document and null is returned.
      if (InternalViewer.ShowTable == false)
      {
        return null;
      }

      if (this.InternalViewer == null)
      {
        GenerateTable(0, 0);
        return null;
      }

      ImageAnalysis2dView view = this.InternalViewer;
      if (view == null)
      {
        GenerateTable(0, 0);
        return null;
      }
      if (view.AnalyzerResult == null)
      {
        GenerateTable(0, 0);
        return null;
      }

      bool success = false;
      TableDocument tableDocument = null;
      TableDocumentCollection tdc = view.AnalyzerResult.TableDocumentCollection;
      if (tdc != null)
      {
        if (tdc.Count > 0)
        {
          Regions.RegionClass rc = view.ImageAnalysisSetting.SelectedRegionClass;

          if (rc != null)
          {
            int isel = rc.ID;
            string sel = isel.ToString();
            if (tdc.Contains(sel))
            {
              DataGridViewModel d = this.dataTable.Viewer as DataGridViewModel;
              if (d != null)
                d.PropertyChanged -= new PropertyChangedEventHandler(dgvm_PropertyChanged);
              tableDocument = tdc[sel];
              // If the row view and the table disagree, for example 12 view rows against 15 data
              // rows, the row view is rebuilt. The selection handlers index these view rows.
              if (tableDocument.TableConfigView.Rows.Count != tableDocument.RowCount)
              {
                tableDocument.TableConfigView.UpdateRowsCollection();
              }
              this.dataTable.Document = tableDocument;
              d = this.dataTable.Viewer as DataGridViewModel;
              if (d != null)
                d.PropertyChanged += new PropertyChangedEventHandler(dgvm_PropertyChanged);
              success = true;
            }
          }
        }
      }
      // Any failed step (no collection, an empty one, no selected class, or no table for its ID)
      // puts an empty 0×0 table in the grid, so rows of a previous class are not left showing.
      if (success == false)
      {
        GenerateTable(0, 0);
      }
      return tableDocument;
    }

    /// <summary>
    /// Searches each top-level instance and its Parts depth first, and returns the first match or
    /// null. With instance 1 holding parts 2 and 3, a search for 3 visits 1, then 2, then 3.
    /// </summary>
    public static Region2dInstance FindRegionInstance(Region2dInstanceCollection ric, int id)
    {
      int cnt = ric.Count;
      for (int k = 0; k < cnt; k++)
      {
        Region2dInstance ri = FindRegionInstance(ric[k], id);
        if (ri != null)
        {
          return ri;
        }
      }
      return null;
    }
    /// <summary>
    /// The instance is tested before its parts, so a parent wins over a part with the same ID.
    /// </summary>
    public static Region2dInstance FindRegionInstance(Region2dInstance ri, int id)
    {
      if (ri.ID == id)
      {
        return ri;
      }
      int cnt = ri.Parts.Count;
      for (int k = 0; k < cnt; k++)
      {
        Region2dInstance r = FindRegionInstance(ri.Parts[k], id);
        if (r != null)
        {
          return r;
        }
      }
      return null;
    }
    /// <summary>
    /// A negative ID selects nothing. In the table branch it clears the grid selection; in the
    /// other branch it leaves the selection as it was.
    /// </summary>
    private void RegionClassViewModel_ShapeHit(object sender, ShapeHitEventArgs e)
    {
      int id = e.ID;
      if (InternalViewer.ShowTable == false)
      {
        ImageAnalysis2dView view = this.InternalViewer;
        if (view == null)
        {
          return;
        }
        if (view.AnalyzerResult == null)
        {
          return;
        }
        TableDocumentCollection tdc = view.AnalyzerResult.TableDocumentCollection;
        Region2dInstanceCollection ric = view.AnalyzerResult.RegionInstanceCollection;
        InternalViewer.RegionInstanceCollection = ric;
        if (id >= 0)
        {
          // The hit instance becomes the only part of a new instance built with zeros and null,
          // and that wrapper is handed to the view as the selection.
          Region2dInstance newInstance = new Region2dInstance(0, 0, null);
          Region2dInstance thisInstance = FindRegionInstance(ric, id);
          newInstance.Parts.Add(thisInstance);
          InternalViewer.SelectedRegionInstance = newInstance;
        }
      }
      else
      {
        TableDocument td1 = this.dataTable.Document as TableDocument;
        if (td1 == null)
        {
          return;
        }
        if (td1.Columns.Contains("ID") == false)
        {
          return;
        }

        int indIdCol = td1.Columns.IndexOf("ID");

        DataGridViewModel d = this.dataTable.Viewer as DataGridViewModel;
        // Deselecting first leaves at most one row selected after a hit, and none when no row
        // matches.
        d.DeselectAll();

        if (id >= 0)
        {
          DataTableRowsView rowView = td1.TableConfigView.Rows;
          if (rowView == null)
          {
            return;
          }
          int n1 = rowView.Count;
          // A linear scan over the view rows compares each row's "ID" cell with the hit ID. The
          // first match is selected and scrolled into view by its view index k. A null row ends
          // the scan without selecting anything.
          for (int k = 0; k < n1; k++)
          {
            DataTableRowView drv = rowView[k];
            if (drv == null)
            {
              return;
            }

            int idId = (int)drv.DataTableRow[indIdCol];
            if (idId == id)
            {
              d = this.dataTable.Viewer as DataGridViewModel;
              List<int> si = new List<int>() { k };
              d.SelectRows(-1, si, null);
              this.dataTable.SetVisibleRow(k);
              break;
            }
          }
        }
        // Raised on every path that gets this far, whether or not a row matched, so the grid
        // redraws with the new selection.
        td1.RaiseDataChanged();
      }
    }
    /// <summary>
    /// Handles the grid-to-image direction. Only "SelectedItems" changes are handled, and only the
    /// first selected row is used.
    /// </summary>
    private void dgvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (InternalViewer.ShowTable == false)
      {
        return;
      }
      if (e.PropertyName == "SelectedItems")
      {
        DataGridViewModel d = this.dataTable.Viewer as DataGridViewModel;
        if (d == null)
        {
          return;
        }
        int r = d.GetFirstSelectedRow();
        if (r < 0)
        {
          return;
        }
        TableDocument td1 = this.dataTable.Document as TableDocument;
        if (td1 == null)
        {
          return;
        }
        if (td1.Columns.Count < 1)
        {
          return;
        }

        if (td1.Columns.Contains("ID") == false)
        {
          return;
        }

        int indIdCol = td1.Columns.IndexOf("ID");

        // The ID cell is later cast straight to int, so a column of any other type is ignored.
        if ( td1.Columns[indIdCol].DataType != typeof(int) )
          return;

        // The row index r is checked against the table's row count before it is used on the view
        // rows.
        if (td1.Rows.Count <= r)
        {
          return;
        }


        DataTableRowsView rowView = td1.TableConfigView.Rows;
        if (rowView == null)
        {
          return;
        }

        DataTableRowView drv = rowView[r];
        if (drv == null)
        {
          return;
        }

        int idId = (int)drv.DataTableRow[indIdCol];



        ImageAnalysis2dView viewer = this.InternalViewer;

        if (viewer != null)
        {
          viewer.SelectShape(idId, true);
        }


      }
    }
    private void Viewer_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "FeatureVectors")
      {
        UpdateTableDocument();
        this.InternalViewer.ShapeHit -= new EventHandler<ShapeHitEventArgs>( this.RegionClassViewModel_ShapeHit );
        this.InternalViewer.ShapeHit += new EventHandler<ShapeHitEventArgs>( this.RegionClassViewModel_ShapeHit );
        this.InternalViewer.ShapeHitEnable = true;
        // After fresh feature vectors arrive, "Regions" is made the active layer and shape hits
        // are re-subscribed and enabled.
        InternalViewer.Overlay.ActiveLayer = InternalViewer.Overlay.Layers.EnsureLayer("Regions");
      }
      if (e.PropertyName == "CurrentImageAccessor")
      {
        ImageAnalysis2dView viewer = sender as ImageAnalysis2dView;
        // Outside a wizard, a new image accessor resets the view to OrdinalView mode and clears
        // the graphic manipulator before the table is reloaded.
        if (viewer.IsEmbeddedInWizard == false)
        {
          viewer.OperationMode = CyriTix.View.ViewOperationModes.None;
          this.imageViewControl.GraphicManipulator = null;
        }
        UpdateTableDocument();
      }
    }
    /// <summary>
    /// Generate Table with rowCount rows and colCount columns
    /// </summary>
    /// <param name="rowCount"></param>
    /// <param name="colCount"></param>
    private void GenerateTable(int rowCount, int colCount)
    {
      // Column k1 is named "Val{k1}" and holds ints; cell (L, k1) gets L*colCount+k1. In a 3×5
      // table, row 2 column 4 holds 14. A call with (0, 0) gives an empty table.
      TableDocument tableDocument = new TableDocument();
      // Add columns
      for (int k1 = 0; k1 < colCount; k1++)
      {
        string columnName = string.Format("Val{0}", k1);
        tableDocument.Columns.Add(new DataColumn(columnName, typeof(int)));
        tableDocument.TableConfigView.Columns[k1].Round = 1;
      }
      // rows
      for (int L = 0; L < rowCount; L++)
      {
        DataRow newRow = tableDocument.NewRow();
        for (int k1 = 0; k1 < colCount; k1++)
        {
          newRow[k1] = L * colCount + k1;
        }
        tableDocument.Rows.Add(newRow);
      }
      // Data-changed is raised both before and after the table is assigned to the grid.
      tableDocument.RaiseDataChanged();
      this.dataTable.Document = tableDocument;
      tableDocument.RaiseDataChanged();
    }

    // Test
    private void DGtest1_Click(object sender, RoutedEventArgs e)
    {
      // The test buttons fill the grid with generated 30×4 and 3×5 tables.
      GenerateTable(30, 4);
    }
    private void DGtest2_Click(object sender, RoutedEventArgs e)
    {
      GenerateTable(3, 5);
    }
  }
}
