/*
 * Options panel shown only while the bound viewer plugin's runtime type name is "SIMViewerPlugin".
 * The constructor binds ViewerPlugin to the DataContext's property of that name. On every change
 * the callback updates ActiveViewerPlugin and PageVisibility as a pair: either the plugin with
 * Visible, or null with Collapsed.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
  public partial class SIMDisplayOptionsControl : ExtendedUserControl
  {
    /// <summary>
    /// Registered with a change callback so any new value, null included, reaches
    /// OnViewerPluginChanged.
    /// </summary>
    public static readonly DependencyProperty ViewerPluginProperty = DependencyProperty.Register("ViewerPlugin", typeof (object), typeof (SIMDisplayOptionsControl), new UIPropertyMetadata(null, new PropertyChangedCallback(SIMDisplayOptionsControl.ViewerPluginChanged)));
    /// <summary>
    /// The initial Hidden is replaced by Visible or Collapsed once ViewerPlugin first changes.
    /// </summary>
    public static readonly DependencyProperty PageVisibilityProperty = DependencyProperty.Register("PageVisibility", typeof (Visibility), typeof (SIMDisplayOptionsControl), new UIPropertyMetadata(Visibility.Hidden));
    public static readonly DependencyProperty ActiveViewerPluginProperty = DependencyProperty.Register("ActiveViewerPlugin", typeof (object), typeof (SIMDisplayOptionsControl), new UIPropertyMetadata(null));

    public SIMDisplayOptionsControl()
    {
      this.InitializeComponent();
      this.SetBinding(SIMDisplayOptionsControl.ViewerPluginProperty, "ViewerPlugin");
    }

    public object ViewerPlugin
    {
      get => this.GetValue(SIMDisplayOptionsControl.ViewerPluginProperty);
      set => this.SetValue(SIMDisplayOptionsControl.ViewerPluginProperty, value);
    }

    public object ActiveViewerPlugin
    {
      get => this.GetValue(SIMDisplayOptionsControl.ActiveViewerPluginProperty);
      set => this.SetValue(SIMDisplayOptionsControl.ActiveViewerPluginProperty, value);
    }

    public Visibility PageVisibility
    {
      get => (Visibility) this.GetValue(SIMDisplayOptionsControl.PageVisibilityProperty);
      set => this.SetValue(SIMDisplayOptionsControl.PageVisibilityProperty, value);
    }

    public void OnViewerPluginChanged(object newValue)
    {
      string str = null;
      if (newValue != null)
        str = newValue.GetType().Name;
      // Matching is on the simple type name; null input yields a null name and goes to the else
      // branch.
      if (str == "SIMViewerPlugin")
      {
        // The assignment order means the panel becomes visible only after the plugin is set, and
        // is collapsed before the plugin is cleared.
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
    /// Registration is on this class, so d always is one of its instances.
    /// </summary>
    private static void ViewerPluginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as SIMDisplayOptionsControl).OnViewerPluginChanged(e.NewValue);
    }
  }
}
