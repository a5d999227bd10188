/*
 * Code-behind for the date/time scaling options panel; it holds no logic beyond building its
 * elements.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Data;
using Zenlelio.Micro;
using System.Windows.Controls;

namespace Zenlelio.Micro.Data.Controls
{
  /// <summary>
  /// Interaction logic for DateTimeScalingViewControl.xaml
  /// </summary>
  public partial class DateTimeScalingViewControl : ExtendedUserControl
  {
    public DateTimeScalingViewControl()
    {
      // InitializeComponent creates the panel's elements from markup, so it must run before
      // anything touches them.
      InitializeComponent();
    }
  }
}
