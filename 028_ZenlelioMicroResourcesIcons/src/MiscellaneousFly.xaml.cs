/*
 * Content control built from its XAML markup by InitializeComponent, with no extra state or
 * behavior in the code-behind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für MiscellaneousFly.xaml
  /// </summary>
  public partial class MiscellaneousFly : ContentControl
  {
    public MiscellaneousFly()
    {
      InitializeComponent();
    }
  }
}
