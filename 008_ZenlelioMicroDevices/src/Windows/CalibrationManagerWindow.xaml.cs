/*
 * Code-behind for the calibration manager window, whose constructor only runs InitializeComponent
 * to build its XAML content, a single CalibrationManagerControl.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Windows
{
  using System.Windows;
  using System.Windows.Controls.Primitives;

  /// <summary>
  /// Interaction logic for CalibrationManagerWindow.xaml
  /// </summary>
  [Window("CalibrationManager", false)]
  public partial class CalibrationManagerWindow : Window
  {    
    /// <summary>
    /// Constructor
    /// </summary>
    public CalibrationManagerWindow()
    {
      this.InitializeComponent();
    }
  }
}
