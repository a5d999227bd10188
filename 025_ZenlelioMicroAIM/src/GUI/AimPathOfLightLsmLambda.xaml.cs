using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimPathOfLightLsmLambda.xaml
  /// </summary>
  public partial class AimPathOfLightLsmLambda : UserControl
  {
    #region Construction

    /// <summary>
    /// Construction
    /// </summary>
    public AimPathOfLightLsmLambda()
    {
      // Only loads the XAML; this panel has no further code-behind logic.
      InitializeComponent();
    }

    #endregion
  }
}
