/*
 * Wizard control for the Z-stack EDF settings; it only loads its markup and registers the instance
 * with the shared ObjectObserver when constructed.
 */
#region using
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
#endregion

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// This control provides the ui for the WizardZStackEDFs
  /// </summary>
  public partial class WizardZStackEDFControl : CoreControls.ExtendedUserControl
  {
    #region Construction
    public WizardZStackEDFControl()
    {
      InitializeComponent();
      ObjectObserver.Instance.Register(this);
    } 
    #endregion
  }
}
