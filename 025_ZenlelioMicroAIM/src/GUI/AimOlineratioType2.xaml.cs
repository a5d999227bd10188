using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
  /// <summary>
  /// Interaction logic for AimOlineRatioType2.xaml
  /// </summary>
  public partial class AimOlineRatioType2 : UserControl
  {
    #region Construction

    /// <summary>
    /// Construction
    /// </summary>
    public AimOlineRatioType2()
    {
      // Only loads the XAML; this panel has no further code-behind logic.
      InitializeComponent();
    }

    #endregion
  }
}
