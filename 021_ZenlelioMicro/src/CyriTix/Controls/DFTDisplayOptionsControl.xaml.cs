/*
 * Options panel for the viewer plugin whose type name is "DFTViewerPlugin". The constructor binds
 * ViewerPlugin to the DataContext. The change callback shows the panel and exposes the plugin as
 * ActiveViewerPlugin only on a match. It otherwise collapses the panel and clears
 * ActiveViewerPlugin. Separately, the view-mode combo box decides whether the normalization label
 * and check box are shown.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro;
using Zenlelio.Micro.CoreControls;
using CyriTix.View;

namespace CyriTix.Controls
{
  public partial class DFTDisplayOptionsControl : ExtendedUserControl
  {
    public static readonly DependencyProperty ViewerPluginProperty = DependencyProperty.Register("ViewerPlugin", typeof (object), typeof (DFTDisplayOptionsControl), new UIPropertyMetadata(null, new PropertyChangedCallback(DFTDisplayOptionsControl.ViewerPluginChanged)));
    /// <summary>
    /// OnViewerPluginChanged replaces this Hidden default with Visible or Collapsed on the first
    /// change.
    /// </summary>
    public static readonly DependencyProperty PageVisibilityProperty = DependencyProperty.Register("PageVisibility", typeof (Visibility), typeof (DFTDisplayOptionsControl), new UIPropertyMetadata(Visibility.Hidden));
    public static readonly DependencyProperty ActiveViewerPluginProperty = DependencyProperty.Register("ActiveViewerPlugin", typeof (object), typeof (DFTDisplayOptionsControl), new UIPropertyMetadata(null));

    public DFTDisplayOptionsControl()
    {
      this.InitializeComponent();
      // With only a path, the binding source is the DataContext's ViewerPlugin property.
      this.SetBinding(DFTDisplayOptionsControl.ViewerPluginProperty, "ViewerPlugin");
    }

    public object ViewerPlugin
    {
      get => this.GetValue(DFTDisplayOptionsControl.ViewerPluginProperty);
      set => this.SetValue(DFTDisplayOptionsControl.ViewerPluginProperty, value);
    }

    public object ActiveViewerPlugin
    {
      get => this.GetValue(DFTDisplayOptionsControl.ActiveViewerPluginProperty);
      set => this.SetValue(DFTDisplayOptionsControl.ActiveViewerPluginProperty, value);
    }

    public Visibility PageVisibility
    {
      get => (Visibility) this.GetValue(DFTDisplayOptionsControl.PageVisibilityProperty);
      set => this.SetValue(DFTDisplayOptionsControl.PageVisibilityProperty, value);
    }

    public void OnViewerPluginChanged(object newValue)
    {
      string str = null;
      if (newValue != null)
        str = newValue.GetType().Name;
      // The comparison uses the runtime type's simple name; a null plugin gives a null name and
      // takes the else branch.
      if (str == "DFTViewerPlugin")
      {
        this.ActiveViewerPlugin = newValue;
        this.PageVisibility = Visibility.Visible;
      }
      else
      {
        // Collapsing happens before ActiveViewerPlugin is cleared, mirroring the match branch's
        // order, so the panel is never visible without a plugin.
        this.PageVisibility = Visibility.Collapsed;
        this.ActiveViewerPlugin = null;
      }
    }

    /// <summary>
    /// The property is registered on this class, so d is always an instance of it.
    /// </summary>
    private static void ViewerPluginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as DFTDisplayOptionsControl).OnViewerPluginChanged(e.NewValue);
    }

    private void ViewModeSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // AddedItems is empty when the selection is cleared, and then the normalization controls
      // keep their current visibility.
      if (e.AddedItems.Count <= 0)
        return;
      // The cast requires each combo item to be a MetadataListItem whose Value holds a
      // DFTViewModes value.
      DFTViewModes dftViewModes = (DFTViewModes) (e.AddedItems[0] as MetadataListItem).Value;
      // Only the Spectrum mode shows normalization. The other modes use Hidden rather than
      // Collapsed, which keeps the controls' space so the layout does not shift when switching
      // modes.
      if (dftViewModes == DFTViewModes.Spectrum)
      {
        this.NormLabel.Visibility = Visibility.Visible;
        this.NormCheckBox.Visibility = Visibility.Visible;
      }
      else
      {
        this.NormLabel.Visibility = Visibility.Hidden;
        this.NormCheckBox.Visibility = Visibility.Hidden;
      }
    }
  }
}
