/*
 * Shows a full-height image measurement view and highlights regions picked in a region instance
 * tree. When a viewer is set, the image control first shows the view's data, the overlay of the
 * image viewer that this creates is given to the view, and only then does the control's source
 * become the view itself. A tree selection is stored as the selected region instance and passed to
 * the view's SelectRegionInstances.
 */
using System.Windows;
using Microsoft.Win32;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Analyzing.ViewModels;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Graphics;
using System.Windows.Controls;



namespace Zenlelio.Micro.Analyzing.Controls
{
  /// <summary>
  /// Controls for an full height image measure view.
  /// </summary>
  [Zenlelio.Micro.Reflection.ViewControlAttribute("Image2dRegionHMeasureControl", typeof(Image2dRegionHMeasureView))]
  public partial class Image2dRegionHMeasureControl : Zenlelio.Micro.CoreControls.ViewControl
  {
    Region2dInstance selectedRegionInstance = null;
    
    private Image2dRegionHMeasureView InternalViewer
    { get { return this.Viewer as Image2dRegionHMeasureView; } }

    /// <summary>
    /// Will be called when the Viewer property changed.
    /// </summary>
    /// <param name="oldViewer">The viewer that was set before.</param>
    /// <param name="newViewer">The current viewer.</param>
    protected override void OnViewerChanged(Zenlelio.Micro.ViewerBase oldViewer, Zenlelio.Micro.ViewerBase newViewer)
    {
      base.OnViewerChanged(oldViewer, newViewer);
      if (newViewer != null)
      {
        // Order matters: the image control's viewer is read after its Source is set to the data.
        // Switching Source to the view first would read a different viewer's overlay.
        this.imageViewControl.Source = this.InternalViewer.Data;
        this.InternalViewer.Overlay =
            (this.imageViewControl.Viewer as ImageViewModel).Overlay;
        this.imageViewControl.Source = this.InternalViewer;
      }

    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      Image2dRegionHMeasureView viewer = this.InternalViewer;
    }


    /// <summary>
    /// Default C'tor
    /// </summary>
    /// <param name="viewer">The viewer.</param>
    public Image2dRegionHMeasureControl(Image2dRegionHMeasureView viewer)
      : base(viewer)
    {
      InitializeComponent();
    }

    private void RegionInstanceTreeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      object o = e.NewValue;
      var l = new Region2dInstance(0, 0, null);
      // Tree items that are not region instances give null, and that null is still passed to
      // SelectRegionInstances.
      SelectedRegionInstance = o as Region2dInstance;

      if (this.InternalViewer != null)
      {
        this.InternalViewer.SelectRegionInstances(SelectedRegionInstance);
      }
    }
    /// <summary>
    /// Outside the assembly this property is read-only; it is set only by the tree selection
    /// handler.
    /// </summary>
    public Region2dInstance SelectedRegionInstance
    {
      get { return selectedRegionInstance; }
      internal set { selectedRegionInstance = value; }
    }
  }
}
