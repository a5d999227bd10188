/*
 * Chooses a compact DataTemplate for each changer entry based on its configuration type. The
 * template is found by a fixed resource key, starting from the ContentPresenter that hosts the
 * item, so each key must be reachable from it or its ancestors.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
  /// <summary>
  /// This class provides the ChangerControl with a DataTemplateSelector based on a component type.
  /// </summary>
  public class CompactChangerControlItemTemplateSelector : DataTemplateSelector
  {
    /// <summary>
    /// Calls FindResource on target (i. e. the target which contains this selector) to get a DataTemplate based on the component type, identified by its key in resources.
    /// If there is no template matching the type, the standard template is provided.
    /// </summary>
    /// <param name="item">Item contained in target which is about to be styled.</param>
    /// <param name="container">Target element for which the style is selected.</param>

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      // Expects the container to be a ContentPresenter; the resource lookup climbs from it through
      // the list to the application resources.
      ContentPresenter elem = container as ContentPresenter;

      if (item is ReflectorConfiguration)
        return (DataTemplate)elem.FindResource("compactReflectorItemListBoxItemTemplate");
      if (item is ObjectiveConfiguration)
        return (DataTemplate)elem.FindResource("compactObjectiveListBoxItemTemplate");
      if (item is OptovarConfiguration)
        return (DataTemplate)elem.FindResource("compactOptovarListBoxItemTemplate");
      // There is no separate emission or excitation template here, so any types deriving from
      // FilterConfiguration share the compact filter template.
      if (item is FilterConfiguration)
        return (DataTemplate)elem.FindResource("compactFilterListBoxItemTemplate");


      // Used for every item that matched none of the type checks, including null.
      return (DataTemplate)elem.FindResource("compactChangerItemListBoxItemTemplate");
    }
  }

}
