/*
 * Options panel tied to the viewer plugin whose runtime type name is "PSFViewerPlugin".
 * ViewerPlugin is bound to the DataContext in the constructor, and its change callback either
 * exposes the plugin as ActiveViewerPlugin and makes the panel visible, or collapses the panel and
 * clears ActiveViewerPlugin.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
  public partial class PSFDisplayOptionsControl : ExtendedUserControl
  {
    /// <summary>
    /// Every change, including to null, is routed to OnViewerPluginChanged.
    /// </summary>
    public static readonly DependencyProperty ViewerPluginProperty = DependencyProperty.Register("ViewerPlugin", typeof (object), typeof (PSFDisplayOptionsControl), new UIPropertyMetadata(null, new PropertyChangedCallback(PSFDisplayOptionsControl.ViewerPluginChanged)));
    /// <summary>
    /// Stays Hidden only until the first ViewerPlugin change replaces it with Visible or Collapsed.
    /// </summary>
    public static readonly DependencyProperty PageVisibilityProperty = DependencyProperty.Register("PageVisibility", typeof (Visibility), typeof (PSFDisplayOptionsControl), new UIPropertyMetadata(Visibility.Hidden));
    public static readonly DependencyProperty ActiveViewerPluginProperty = DependencyProperty.Register("ActiveViewerPlugin", typeof (object), typeof (PSFDisplayOptionsControl), new UIPropertyMetadata(null));

    public PSFDisplayOptionsControl()
    {
      this.InitializeComponent();
      // The path-only binding takes ViewerPlugin from the DataContext, which must supply that
      // property.
      this.SetBinding(PSFDisplayOptionsControl.ViewerPluginProperty, "ViewerPlugin");
    }

    public object ViewerPlugin
    {
      get => this.GetValue(PSFDisplayOptionsControl.ViewerPluginProperty);
      set => this.SetValue(PSFDisplayOptionsControl.ViewerPluginProperty, value);
    }

    public object ActiveViewerPlugin
    {
      get => this.GetValue(PSFDisplayOptionsControl.ActiveViewerPluginProperty);
      set => this.SetValue(PSFDisplayOptionsControl.ActiveViewerPluginProperty, value);
    }

    public Visibility PageVisibility
    {
      get => (Visibility) this.GetValue(PSFDisplayOptionsControl.PageVisibilityProperty);
      set => this.SetValue(PSFDisplayOptionsControl.PageVisibilityProperty, value);
    }

    public void OnViewerPluginChanged(object newValue)
    {
      string str = null;
      if (newValue != null)
        str = newValue.GetType().Name;
      // Only the type's simple name is compared, so the namespace does not matter; a null plugin
      // leaves str null and is treated as no match.
      if (str == "PSFViewerPlugin")
      {
        // Plugin before visibility here and collapse before clearing below keep a visible panel
        // from ever pairing with a null plugin.
        this.ActiveViewerPlugin = newValue;
        this.PageVisibility = Visibility.Visible;
      }
      else
      {
        this.PageVisibility = Visibility.Collapsed;
        this.ActiveViewerPlugin = null;
      }
    }

    /// <summary>
    /// The registration owner is this class, so d is always one of its instances.
    /// </summary>
    private static void ViewerPluginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as PSFDisplayOptionsControl).OnViewerPluginChanged(e.NewValue);
    }
  }
}
