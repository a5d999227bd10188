/*
 * User control whose constructor only loads its XAML markup, and which declares no members of its
 * own.
 */
using System.Windows.Controls;
using System.Windows;


namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimBleachLaserlinesControl.xaml
  /// </summary>
  public partial class AimBleachLaserlinesControl : UserControl
  {
    public AimBleachLaserlinesControl()
    {
      InitializeComponent();
    }
  }

}
