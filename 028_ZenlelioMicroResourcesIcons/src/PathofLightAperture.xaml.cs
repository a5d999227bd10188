/*
 * Content control built from its XAML markup by InitializeComponent, with no extra state or
 * behavior in code-behind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für PathofLightAperture.xaml
  /// </summary>
  public partial class PathofLightAperture : ContentControl
  {
    public PathofLightAperture()
    {
      InitializeComponent();
    }
  }
}
