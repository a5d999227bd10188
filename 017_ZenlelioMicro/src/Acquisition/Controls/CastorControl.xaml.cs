/*
 * Code-behind for a plain WPF UserControl, unlike the extended base class most panels here derive
 * from, whose look and behaviour live entirely in XAML; constructing it only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.Automation;
using Zenlelio.Micro.LM.Acquisition;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.CoreControls.Primitives;
using CyriTix.Controls;
using Zenlelio.Micro.Tools;
using Zenlelio.Micro.Logging;
using Zenlelio.Micro.LM.Devices;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for CastorControl.xaml
  /// </summary>
  public partial class CastorControl : UserControl
  {
    #region --- Construction ---

    public CastorControl()
    {
      this.InitializeComponent();
    }

    #endregion 
  }
}
