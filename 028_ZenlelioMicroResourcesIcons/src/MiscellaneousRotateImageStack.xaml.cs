/*
 * Content control built from its XAML markup by InitializeComponent; the code-behind adds nothing
 * further.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für MiscellaneousRotateImageStack.xaml
  /// </summary>
  public partial class MiscellaneousRotateImageStack : ContentControl
  {
    public MiscellaneousRotateImageStack()
    {
      InitializeComponent();
    }
  }
}
