/*
 * Code-behind for a XAML user control that loads its markup and keeps a typed reference to its
 * data context. Each time the DataContext changes, the handler casts it again, so the field always
 * follows the object the surrounding view assigns.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  /// <summary>
  /// Interaction logic for TIRFSliderControlLight.xaml
  /// </summary>
  public partial class TIRFSliderControlLight : ExtendedUserControl
  {
    /// <summary>
    /// Holds the current DataContext when it is a TIRFSliderViewModel, and null for any other
    /// object or when there is no context, because the handler casts with as.
    /// </summary>
    private TIRFSliderViewModel tirfSliderViewModel;

    public TIRFSliderControlLight()
    {
      // Hooked up before InitializeComponent so that a DataContext assigned while the XAML loads
      // also reaches the handler.
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(TIRFSliderControlLight_DataContextChanged);

      InitializeComponent();
    }

    void TIRFSliderControlLight_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      tirfSliderViewModel = DataContext as TIRFSliderViewModel;
    }


  }
}
