/*
 * Brightfield scan control step of the scan profile wizard; it only loads its markup and registers
 * the instance with the shared ObjectObserver.
 */
#region using
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
#endregion

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Scan profile wizard BrightField scan control. The scan control block
  /// </summary>
  [SupportsAdvancedMode(true)]
  public partial class ScanProfileWizardStepScanControlBrightField : CoreControls.ExtendedUserControl
  {
    #region Construction
    public ScanProfileWizardStepScanControlBrightField()
    {
      InitializeComponent();
      ObjectObserver.Instance.Register(this);
    }    
    #endregion
  }
}
