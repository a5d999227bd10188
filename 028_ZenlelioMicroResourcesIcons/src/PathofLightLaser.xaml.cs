/*
 * User control built from its XAML markup, extended with one LaserType dependency property that
 * markup can set, style or bind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für PathofLightLaser.xaml
  /// </summary>
  public partial class PathofLightLaser : UserControl
  {
    public PathofLightLaser()
    {
      InitializeComponent();
    }

    /// <summary>
    /// No change callback is registered, so a new value runs no code here; when unset, it reads
    /// LaserType.Laser.
    /// </summary>
    public static readonly DependencyProperty LaserTypeProperty = DependencyProperty.Register("LaserType", typeof(LaserType), typeof(PathofLightLaser), new UIPropertyMetadata(LaserType.Laser));

    public LaserType LaserType
    {
      get { return (LaserType)GetValue(LaserTypeProperty); }
      set { SetValue(LaserTypeProperty, value); }
    }
  }
}
