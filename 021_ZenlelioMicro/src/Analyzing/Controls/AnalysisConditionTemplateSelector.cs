/*
 * Picks the editor for a condition view model by scanning all types tagged with
 * AnalysisConditionControlAttribute. It builds a DataTemplate whose visual tree is a new instance
 * of the matching control type. Items that are not AnalysisConditionViewModel, or whose condition
 * type has no registered control, get null.
 */
#region Using directives

using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Reflection;

#endregion // Using directives

namespace Zenlelio.Micro.Analyzing.Controls
{
    public class AnalysisConditionTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Asks the reflector for the registered types on every call, before the type of the
            // item is even checked.
            var typesCollection = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(AnalysisConditionControlAttribute));
            var analysisConditionViewModel = item as AnalysisConditionViewModel;
            if (analysisConditionViewModel == null)
            {
                return null;
            } 
            AnalysisConditionBase analysisCondition = analysisConditionViewModel.AnalysisCondition;
            foreach (TypeInformation typeInformation in typesCollection.Values)
            {
                AnalysisConditionControlAttribute attribute = typeInformation.Attribute as AnalysisConditionControlAttribute;

                // Exact type equality, so a subclass of a registered condition type does not
                // match. The first match in the collection's enumeration order wins.
                if (analysisCondition.GetType() == attribute.Type)
                {
                    var dataTemplate = new DataTemplate();
                    var frameworkElementFactory = new FrameworkElementFactory(attribute.ControlType);
                    dataTemplate.VisualTree = frameworkElementFactory; 
                    return dataTemplate;
                }
            }

            return null;
        }
    }
}
