/*
 * Content control whose visuals are loaded from its paired XAML markup by InitializeComponent;
 * nothing else happens in code-behind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für MiscellaneousMouseZoom.xaml
  /// </summary>
  public partial class MiscellaneousMouseZoom : ContentControl
  {
    public MiscellaneousMouseZoom()
    {
      InitializeComponent();
    }
  }
}
