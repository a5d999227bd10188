/*
 * A Button whose only addition is a PathData geometry that styles or bindings can set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
  /// <summary>
  /// Defines a button used in the navigation control to navigate the stage in live view.
  /// </summary>
  public class LiveNavigationButton : Button
  {
    /// <summary>
    /// Registered with empty metadata, so PathData stays null until a geometry is set.
    /// </summary>
    public static readonly DependencyProperty PathDataProperty = DependencyProperty.Register("PathData", typeof(Geometry), typeof(LiveNavigationButton), new FrameworkPropertyMetadata());

    /// <summary>
    /// Gets or sets the data (grafically) used.
    /// </summary>
    public Geometry PathData
    {
      get { return (Geometry)GetValue(PathDataProperty); }
      set { SetValue(PathDataProperty, value); }
    }
  }
}
