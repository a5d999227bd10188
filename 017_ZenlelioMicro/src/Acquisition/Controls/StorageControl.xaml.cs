/*
 * Code-behind for a storage panel defined in XAML; construction only loads the markup, and all
 * behaviour comes from its bindings.
 */
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for StorageControl.xaml
  /// </summary>
  public partial class StorageControl : ExtendedUserControl
  {
    #region --- Construction ---

    public StorageControl()
    {
      InitializeComponent();
    }

    #endregion
  }
}
