/*
 * Code-behind for the general settings step of a slide scanning profile. It only loads its XAML
 * layout and, when UI element tracking is switched on, registers itself with the object observer.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// UserControl to provide general settings options for a slide scanning profile.
  /// </summary>
  public partial class GeneralProfileSettingsStepControl : ExtendedUserControl
  {
    /// <summary>
    /// Creates a new instance of the <see cref="GeneralProfileSettingsStepControl"/> class.
    /// </summary>
    public GeneralProfileSettingsStepControl()
    {
      this.InitializeComponent();

      if (ObjectObserver.Instance.TrackUIElements)
      {
        ObjectObserver.Instance.Register(this);
      }
    }
  }
}
