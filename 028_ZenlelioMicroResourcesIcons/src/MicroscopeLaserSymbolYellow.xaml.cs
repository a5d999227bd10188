/*
 * Viewbox whose content comes from its paired XAML markup via InitializeComponent; the code-behind
 * adds no state or behavior.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für MicroscopeLaserSymbolYellow.xaml
  /// </summary>
  public partial class MicroscopeLaserSymbolYellow : Viewbox
  {
    public MicroscopeLaserSymbolYellow()
    {
      InitializeComponent();
    }
  }
}
