/*
 * User control loaded from its paired XAML markup by InitializeComponent; the code-behind adds no
 * behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für OverlayCuboid.xaml
  /// </summary>
  public partial class OverlayCuboid : UserControl
  {
    public OverlayCuboid()
    {
      InitializeComponent();
    }
  }
}
