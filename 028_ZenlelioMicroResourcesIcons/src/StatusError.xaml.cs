/*
 * Viewbox whose content is loaded from its paired XAML markup by InitializeComponent; the
 * code-behind adds nothing else.
 */
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für StatusError.xaml
  /// </summary>
  public partial class StatusError : Viewbox {
    public StatusError() {
      InitializeComponent();
    }
  }
}
