/*
 * Code-behind for the experiment automation panel, whose whole layout and behaviour live in XAML;
 * the class only loads that markup when it is constructed.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for ExperimentAutomationControl.xaml
  /// </summary>
  public partial class ExperimentAutomationControl : ExtendedUserControl
  {
    #region --- Construction ---

    /// <summary>
    /// Initializes a new instance of the ExperimentAutomationControl class.
    /// </summary>
    public ExperimentAutomationControl()
    {
      this.InitializeComponent();
    }

    #endregion

  }
}
