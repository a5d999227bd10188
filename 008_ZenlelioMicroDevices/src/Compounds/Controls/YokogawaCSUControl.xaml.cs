/*
 * Hosts a LightPathControl declared in XAML and disposes it when this control is unloaded.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Compounds.ViewModels;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
  /// <summary>
  /// Interaction logic for YokogawaCSUControl.xaml
  /// </summary>
  public partial class YokogawaCSUControl : ExtendedUserControl
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public YokogawaCSUControl()
    {
      InitializeComponent();
      // Subscribed after InitializeComponent, which assigns the lightPathControl field that the
      // handler disposes.
      Unloaded += (YokogawaCSUControl_Unloaded);
    }

    private void YokogawaCSUControl_Unloaded(object sender, RoutedEventArgs e)
    {
      lightPathControl.Dispose();
    }
  }
}
