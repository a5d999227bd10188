/*
 * Code-behind for the donut chart settings panel; it adds no behaviour of its own beyond what
 * ExtendedUserControl provides.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Data;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Data.Controls
{
  /// <summary>
  /// Interaction logic for DonutChartSettingsControl.xaml
  /// </summary>
  public partial class DonutChartSettingsControl : ExtendedUserControl
  {
    #region Constructors

    public DonutChartSettingsControl()
    {
      // InitializeComponent builds the panel's elements from its markup, and named elements are
      // null until it has run.
      InitializeComponent();
    }

    #endregion
  }
}
