/*
 * User control built from its XAML markup by InitializeComponent; the code-behind holds no state
 * or behavior.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.Resources.Icons
{
  /// <summary>
  /// Interaktionslogik für StatusbarInformation.xaml
  /// </summary>
  public partial class StatusbarInformation: UserControl
  {
    public StatusbarInformation()
    {
      InitializeComponent();
    }

  }
}
