/*
 * User control whose constructor loads its XAML markup, which builds the visual tree and hooks up
 * any event handlers named there.
 */
using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Interface;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimFcsActionButtonControl.xaml
  /// </summary>
  public partial class AimFcsActionButtonControl : UserControl
  {
    public AimFcsActionButtonControl()
    {
      InitializeComponent();
    }

    private void OnCountrate(object sender, RoutedEventArgs e)
    {
    }
  }
}
