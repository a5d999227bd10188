/*
 * Code-behind for a plain WPF UserControl, unlike the extended base class most panels here derive
 * from, whose look and behaviour live entirely in XAML; constructing it only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using CyriTix.Controls;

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
