/*
 * Hosts the interactive measure program panel. All of its content and behaviour come from its
 * markup; the constructor only loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.ViewModels;
using Zenlelio.Micro.Graphics;
using CyriTix.Controls;
using CyriTix.ViewModels;

namespace Zenlelio.Micro.Analyzing.Controls
{
  /// <summary>
  /// Interaction logic for InteractiveMeasureProgramControl.xaml
  /// </summary>
  public partial class InteractiveMeasureProgramControl : ExtendedUserControl
  {
    public InteractiveMeasureProgramControl()
    {
      InitializeComponent();
    }
  }
}
