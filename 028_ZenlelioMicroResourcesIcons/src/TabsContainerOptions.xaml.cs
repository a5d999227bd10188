/*
 * Content control whose visuals come from its paired XAML markup via InitializeComponent; the
 * code-behind adds no state, events or behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für TabsContainerOptions.xaml
  /// </summary>
  public partial class TabsContainerOptions : ContentControl
  {
    public TabsContainerOptions()
    {
      InitializeComponent();
    }
  }
}
