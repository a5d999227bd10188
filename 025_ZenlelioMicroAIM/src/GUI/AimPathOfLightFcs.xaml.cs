using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Zenlelio.Micro.Interface;
using System.Windows;


namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimPathOfLightFcs.xaml
  /// </summary>
  public partial class AimPathOfLightFcs : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="AimPathOfLightFcs"/> class.
    /// </summary>
    public AimPathOfLightFcs()
    {
      // Builds the markup, which holds only the empty grid named mainGrid.
      InitializeComponent();
    }
  }
}
