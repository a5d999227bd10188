/*
 * Options panel that only shows itself while the bound viewer plugin's runtime type name is
 * "SIMViewerPlugin". The constructor binds ViewerPlugin to the DataContext's ViewerPlugin
 * property. Each change then runs OnViewerPluginChanged, which sets ActiveViewerPlugin and
 * PageVisibility together, so they always describe the same state.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
  public partial class ApoTomeDisplayOptionsControl : ExtendedUserControl
  {
    /// <summary>
    /// The change callback sends every new value, null included, through OnViewerPluginChanged.
    /// </summary>
    public static readonly DependencyProperty ViewerPluginProperty = DependencyProperty.Register("ViewerPlugin", typeof (object), typeof (ApoTomeDisplayOptionsControl), new UIPropertyMetadata(null, new PropertyChangedCallback(ApoTomeDisplayOptionsControl.ViewerPluginChanged)));
    /// <summary>
    /// Starts Hidden; OnViewerPluginChanged itself only ever writes Visible or Collapsed.
    /// </summary>
    public static readonly DependencyProperty PageVisibilityProperty = DependencyProperty.Register("PageVisibility", typeof (Visibility), typeof (ApoTomeDisplayOptionsControl), new UIPropertyMetadata(Visibility.Hidden));
    public static readonly DependencyProperty ActiveViewerPluginProperty = DependencyProperty.Register("ActiveViewerPlugin", typeof (object), typeof (ApoTomeDisplayOptionsControl), new UIPropertyMetadata(null));

    public ApoTomeDisplayOptionsControl()
    {
      this.InitializeComponent();
      // A path-only binding reads from DataContext, so the DataContext must expose a ViewerPlugin
      // property for the panel to react.
      this.SetBinding(ApoTomeDisplayOptionsControl.ViewerPluginProperty, "ViewerPlugin");
    }

    public object ViewerPlugin
    {
      get => this.GetValue(ApoTomeDisplayOptionsControl.ViewerPluginProperty);
      set => this.SetValue(ApoTomeDisplayOptionsControl.ViewerPluginProperty, value);
    }

    public object ActiveViewerPlugin
    {
      get => this.GetValue(ApoTomeDisplayOptionsControl.ActiveViewerPluginProperty);
      set => this.SetValue(ApoTomeDisplayOptionsControl.ActiveViewerPluginProperty, value);
    }

    public Visibility PageVisibility
    {
      get => (Visibility) this.GetValue(ApoTomeDisplayOptionsControl.PageVisibilityProperty);
      set => this.SetValue(ApoTomeDisplayOptionsControl.PageVisibilityProperty, value);
    }

    public void OnViewerPluginChanged(object newValue)
    {
      string str = null;
      if (newValue != null)
        str = newValue.GetType().Name;
      // Matches on the simple type name alone, so namespace is ignored and a subclass with another
      // name falls to the else branch; null input leaves str null and also falls there.
      if (str == "SIMViewerPlugin")
      {
        // The plugin is set before showing the panel and the panel is collapsed before clearing
        // it, so it is never visible with a null ActiveViewerPlugin.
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
    /// The property is registered on this class, so d is always an instance of it.
    /// </summary>
    private static void ViewerPluginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      (d as ApoTomeDisplayOptionsControl).OnViewerPluginChanged(e.NewValue);
    }
  }
}
