/*
 * Hosts the interactive measurement panel. Its content comes entirely from its markup, and the
 * class adds no behaviour beyond carrying SupportsAdvancedMode set to true.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Controls;
using Zenlelio.Micro.Data.ViewModels;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Jobs;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Graphics;
using CyriTix.ViewModels;




namespace Zenlelio.Micro.Analyzing.Controls
{
  /// <summary>
  /// Interaction logic for InteractiveMeasurementControl.xaml
  /// </summary>
  [SupportsAdvancedMode(true)]
  public partial class InteractiveMeasurementControl : ExtendedUserControl
  {
    public InteractiveMeasurementControl()
    {
      // InitializeComponent loads the markup and connects its named elements and handlers. Nothing
      // else runs at construction.
      InitializeComponent();
    }
  }
}
