/*
 * Code-behind for a XAML user control that adds no logic beyond loading its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Properties;


namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  public partial class TLIlluminationUnitControl : ExtendedUserControl
  {
    public TLIlluminationUnitControl()
    {
      InitializeComponent();
    }

  }


}
