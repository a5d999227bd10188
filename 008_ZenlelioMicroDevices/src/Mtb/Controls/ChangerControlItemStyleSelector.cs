/*
 * Picks a ListBoxItem style for each changer entry based on its configuration type. The style is
 * found by a fixed resource key, starting at the ItemsControl that owns the item container. Every
 * key used below must therefore be reachable from that control's resources or its ancestors, or
 * FindResource throws.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  /// <summary>
  /// This class provides the ChangerControl with a StyleSelector based on a component type.
  /// </summary>
  public class ChangerControlItemStyleSelector : StyleSelector
  {
    /// <summary>
    /// Calls FindResource on target (i. e. the target which contains this selector) to get a style based on the component type, identified by its key in resources.
    /// If there is no style matching the type, the standard style is provided.
    /// </summary>
    /// <param name="item">Item contained in target which is about to be styled.</param>
    /// <param name="container">Target element for which the style is selected.</param>

    public override Style SelectStyle(object item, DependencyObject container)
    {
      // Resolves the ItemsControl that generated this container; the resource lookup starts there
      // and climbs the element tree to the application resources.
      FrameworkElement targetUIElement = ItemsControl.ItemsControlFromItemContainer(container);

      if (item is ReflectorConfiguration)
        return (Style)targetUIElement.FindResource("reflectorItemListBoxItemStyle");
      if (item is ObjectiveConfiguration)
        return (Style)targetUIElement.FindResource("objectiveListBoxItemStyle");
      if (item is OptovarConfiguration)
        return (Style)targetUIElement.FindResource("optovarListBoxItemStyle");
      // The emission and excitation checks come before the FilterConfiguration check, so if either
      // type derives from FilterConfiguration it still gets its own style rather than the general
      // filter style.
      if (item is EmissionFilterConfiguration)
        return (Style)targetUIElement.FindResource("emissionfilterListBoxItemStyle");
      if (item is ExcitationFilterConfiguration)
        return (Style)targetUIElement.FindResource("excitationfilterListBoxItemStyle");
      if (item is FilterConfiguration)
        return (Style)targetUIElement.FindResource("filterListBoxItemStyle");
      if (item is SpectralInfluencerConfiguration)
        return (Style)targetUIElement.FindResource("spectralInfluencerListBoxItemStyle");

      // Fallback for any item that matched none of the type checks, including null.
      return (Style)targetUIElement.FindResource("changerItemListBoxItemStyle");
    }
  }
}
