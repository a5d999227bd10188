/*
 * Chooses the data template for each node of a rule tree by the kind of its view model: rule,
 * condition, conjunction, disjunction, action or action group, each closed over one of seven
 * proposal types. Each kind maps to one fixed resource key, looked up through the container's
 * FindResource. That call searches the container, its ancestors and the application resources. A
 * null item, a container that is not a FrameworkElement, or an item of any other type gets null,
 * so no template is chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
  public class LogicTemplateSelector : DataTemplateSelector
  {
    //------------------------------------------------------------------
    /// <summary>
    /// When overridden in a derived class, returns a <see cref="T:System.Windows.DataTemplate"/> based on custom logic.
    /// </summary>
    /// <param name="item">The data object for which to select the template.</param>
    /// <param name="container">The data-bound object.</param>
    /// <returns>
    /// Returns a <see cref="T:System.Windows.DataTemplate"/> or null. The default value is null.
    /// </returns>
    public override DataTemplate SelectTemplate(object item, 
                                                DependencyObject container)
    {
      FrameworkElement frameworkElement = container as FrameworkElement;
      // FindResource is only available on FrameworkElement, so without one no lookup is possible.
      if (frameworkElement == null || item == null)
      {
        return null;
      }
      else if (item is RuleViewModel<GeneralProposal> ||
               item is RuleViewModel<DeviceProposal > ||
               item is RuleViewModel<NodeProposal   > ||
               item is RuleViewModel<PathProposal   > ||
               item is RuleViewModel<ChannelProposal> ||
               item is RuleViewModel<TrackProposal  > ||
               item is RuleViewModel<ExperimentProposal  >)
      {
        // A generic view model must be tested once per closed type, so a new proposal type has to
        // be added to all six condition lists, or its nodes match none of them. FindResource
        // throws if the key is found nowhere; the as cast gives null if the resource is not a
        // DataTemplate.
        DataTemplate ruleTemplate = (frameworkElement.FindResource(
                                    "RuleTemplate")) as DataTemplate;
        return ruleTemplate;
      }
      else if (item is RuleConditionViewModel<GeneralProposal> ||
               item is RuleConditionViewModel<DeviceProposal > ||
               item is RuleConditionViewModel<NodeProposal   > ||
               item is RuleConditionViewModel<PathProposal   > ||
               item is RuleConditionViewModel<ChannelProposal> ||
               item is RuleConditionViewModel<TrackProposal  > ||
               item is RuleConditionViewModel<ExperimentProposal  >)
      {
        // Condition nodes of any proposal type share the RuleConditionTemplate resource.
        DataTemplate ruleConditionTemplate = (frameworkElement.FindResource(
                                              "RuleConditionTemplate")) as DataTemplate;
        return ruleConditionTemplate;
      }
      else if (item is RuleConjunctionViewModel<GeneralProposal> ||
               item is RuleConjunctionViewModel<DeviceProposal > ||
               item is RuleConjunctionViewModel<NodeProposal   > ||
               item is RuleConjunctionViewModel<PathProposal   > ||
               item is RuleConjunctionViewModel<ChannelProposal> ||
               item is RuleConjunctionViewModel<TrackProposal  > ||
               item is RuleConjunctionViewModel<ExperimentProposal  >)
      {
        // Conjunction nodes load the RuleConjunctionTemplate key, whatever the local variable is
        // named.
        DataTemplate ruleConditionTemplate = (frameworkElement.FindResource(
                                              "RuleConjunctionTemplate")) as DataTemplate;
        return ruleConditionTemplate;
      }
      else if (item is RuleDisjunctionViewModel<GeneralProposal> ||
               item is RuleDisjunctionViewModel<DeviceProposal > ||
               item is RuleDisjunctionViewModel<NodeProposal   > ||
               item is RuleDisjunctionViewModel<PathProposal   > ||
               item is RuleDisjunctionViewModel<ChannelProposal> ||
               item is RuleDisjunctionViewModel<TrackProposal  > ||
               item is RuleDisjunctionViewModel<ExperimentProposal  >)
      {
        // Disjunction nodes load the RuleDisjunctionTemplate key through the same pattern.
        DataTemplate ruleConditionTemplate = (frameworkElement.FindResource(
                                              "RuleDisjunctionTemplate")) as DataTemplate;
        return ruleConditionTemplate;
      }
      else if (item is RuleActionViewModel<GeneralProposal> ||
               item is RuleActionViewModel<DeviceProposal > ||
               item is RuleActionViewModel<NodeProposal   > ||
               item is RuleActionViewModel<PathProposal   > ||
               item is RuleActionViewModel<ChannelProposal> ||
               item is RuleActionViewModel<TrackProposal  > ||
               item is RuleActionViewModel<ExperimentProposal  >)
      {
        // Action nodes of every proposal type use the RuleActionTemplate resource.
        DataTemplate ruleActionTemplate = (frameworkElement.FindResource(
                                           "RuleActionTemplate")) as DataTemplate;
        return ruleActionTemplate;
      }
      else if (item is RuleActionGroupViewModel<GeneralProposal> ||
               item is RuleActionGroupViewModel<DeviceProposal > ||
               item is RuleActionGroupViewModel<NodeProposal   > ||
               item is RuleActionGroupViewModel<PathProposal   > ||
               item is RuleActionGroupViewModel<ChannelProposal> ||
               item is RuleActionGroupViewModel<TrackProposal  > ||
               item is RuleActionGroupViewModel<ExperimentProposal  >)
      {
        // Action groups get their own RuleActionGroupTemplate, separate from single actions.
        DataTemplate ruleActionGroupTemplate = 
          (frameworkElement.FindResource("RuleActionGroupTemplate")) 
            as DataTemplate;
        return ruleActionGroupTemplate;
      }
      // Items that match none of the kinds above get null as well.
      return null;
    }
  }
}
