/*
 * Picks a tree item's style: LightPathDeviceViewModel items get "viewModelItemStyle" and all other
 * items get "TreeViewItemStyle". Both are looked up from the item's owning ItemsControl, so the
 * resources resolve through that control's tree.
 */
namespace Zenlelio.Micro.Acquisition.Windows
{
  using System.Windows;
  using System.Windows.Controls;

  using Zenlelio.Micro.Devices.ViewModels;

  public class SettingsEditorTreeViewItemStyleSelector : StyleSelector
  {
    public override Style SelectStyle( object item, DependencyObject container )
    {
      ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer( container );

      bool switchToViewModelItemStyle = item is LightPathDeviceViewModel;

      if( switchToViewModelItemStyle )
      {
        return ( Style )itemsControl.FindResource( "viewModelItemStyle" );
      }

      return ( Style )itemsControl.FindResource( "TreeViewItemStyle" );
    }
  }
}
