/*
 * Code-behind for a storage settings panel whose content and bindings live entirely in XAML; the
 * class adds no logic beyond loading that markup when constructed.
 */
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
  /// <summary>
  /// Interaction logic for StorageControl2.xaml
  /// </summary>
  public partial class StorageControl2 : ExtendedUserControl
  {
    #region --- Construction ---

    public StorageControl2()
    {
      InitializeComponent();
    }

    #endregion
  }
}
