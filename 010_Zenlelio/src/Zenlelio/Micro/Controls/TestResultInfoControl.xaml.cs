/*
 * Shows test result details entirely through its XAML; the code-behind only loads the component
 * and keeps no state of its own.
 */
#region References

using System.Windows.Controls;
using Zenlelio.Micro.Resources;

#endregion //References

namespace Zenlelio.Micro.Controls
{
  /// <summary>
  /// Interaction logic for TestResultInfoControl.xaml
  /// </summary>
  public partial class TestResultInfoControl : UserControl
  {
    #region Constructor

    /// <summary>
    /// Constructor of the TestResultInfoControl class.
    /// </summary>
    public TestResultInfoControl()
    {
      InitializeComponent();
    }

    #endregion //Constructor

  }//End of class TestResultInfoControl
}//End of namespace Zenlelio.Micro.Controls
