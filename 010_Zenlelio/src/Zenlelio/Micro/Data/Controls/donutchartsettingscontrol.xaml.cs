/*
 * Code-behind for the donut chart settings panel; it adds no behaviour of its own beyond what
 * ExtendedUserControl provides.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.ClassExtensions;
using Zenlelio.Micro.Data;
using Zenlelio.IMTools.RemotingServer.Client;
using Zenlelio.Micro.Data.Meta;
using Zenlelio.Micro.Tools;
using Zenlelio.Micro;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using Zenlelio.Micro.Enums;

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
