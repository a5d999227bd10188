/*
 * Code-behind for a physiology panel marked as supporting advanced mode; the class only loads its
 * XAML markup when constructed.
 */
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for PhysiologyControl.xaml
  /// </summary>
  [SupportsAdvancedMode(true)]
  public partial class PhysiologyControl : ExtendedUserControl
  {
    #region --- Construction ---

    public PhysiologyControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
