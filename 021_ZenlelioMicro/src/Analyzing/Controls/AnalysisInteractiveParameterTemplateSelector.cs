/*
 * Picks the editor for an interactive parameter view model by scanning all types tagged with
 * AnalysisInteractiveParameterControlAttribute. It returns a DataTemplate whose visual tree
 * creates the registered control type, such as the RegionEdit control. Items that are not
 * AnalysisInteractiveParameterViewModel, or whose parameter type is not registered, get null.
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
    public class AnalysisInteractiveParameterTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var typesCollection = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(AnalysisInteractiveParameterControlAttribute));
            var analysisInteractiveParameterViewModel = item as AnalysisInteractiveParameterViewModel;
            if (analysisInteractiveParameterViewModel == null)
            {
                return null;
            }

            AnalysisInteractiveParameterBase analysisInteractiveParameter = analysisInteractiveParameterViewModel.AnalysisInteractiveParameter;
            foreach (TypeInformation typeInformation in typesCollection.Values)
            {
                AnalysisInteractiveParameterControlAttribute attribute = typeInformation.Attribute as AnalysisInteractiveParameterControlAttribute;
                // Matches only the exact runtime type of the parameter, so a derived parameter
                // type needs its own registration. The first match found wins.
                if (analysisInteractiveParameter.GetType() == attribute.Type)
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
