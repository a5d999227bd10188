/*
 * Content control built from its XAML markup; the code-behind only calls InitializeComponent.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
  /// <summary>
  /// Interaktionslogik für ModulesVIS.xaml
  /// </summary>
  public partial class ModulesVIS : ContentControl
  {
    public ModulesVIS()
    {
      InitializeComponent();
    }
  }
}
