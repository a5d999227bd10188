/*
 * Code-behind for the main smart scan profile selection control. Construction loads the XAML
 * layout and registers the instance with the object observer only while UI element tracking is
 * enabled.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// UserControl to provide input options for a smart scan profile selection.
  /// </summary>
  public partial class SmartProfileSelectionMainControl : ExtendedUserControl
  {
    /// <summary>
    /// Creates a new instance of the <see cref="SmartProfileSelectionMainControl" /> class.
    /// </summary>
    public SmartProfileSelectionMainControl()
    {
      this.InitializeComponent();

      if (ObjectObserver.Instance.TrackUIElements)
      {
        ObjectObserver.Instance.Register(this);
      }
    }
  }
}
