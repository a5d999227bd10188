/*
 * Code-behind for a storage settings panel whose content and bindings live entirely in XAML; the
 * class adds no logic beyond loading that markup when constructed.
 */
using Zenlelio.Micro.Acquisition.Storages;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.LM.Acquisition;
using Zenlelio.Micro.LM.Devices.Compounds;
using Zenlelio.Micro.Processing.Meta;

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
