/*
 * Code-behind for the line chart settings panel; all of its content comes from markup, and it
 * holds no state or handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Data;
using Zenlelio.Micro;
using System.Windows.Media.Effects;

namespace Zenlelio.Micro.Data.Controls
{
  /// <summary>
  /// Interaction logic for LineChartSettingsControl.xaml
  /// </summary>
  public partial class LineChartSettingsControl : ExtendedUserControl
  {
    #region Constructors

    public LineChartSettingsControl()
    {
      // Loads the elements defined in markup; since this is the only constructor, every instance
      // is built this way.
      InitializeComponent();
    }

    #endregion
  }
}
