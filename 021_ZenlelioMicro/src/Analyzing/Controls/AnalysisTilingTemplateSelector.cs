/*
 * Chooses the WPF template for an AnalysisTiling item by reflection. It scans the types marked
 * with AnalysisTilingControlAttribute and builds a template that creates the control type the
 * matching attribute names.
 */
using System;
using Zenlelio.Micro.Analyzing.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public class AnalysisTilingTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            Type type;
            AnalysisTiling tiling;
            Reflection.TypesCollection typesCollection;

            tiling = item as AnalysisTiling;
            if (tiling == null)
                return null;

            // The lookup runs on every call. A null result returns null, which leaves WPF to its
            // default handling.
            typesCollection = Reflection.AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(Reflection.AnalysisTilingControlAttribute));
            if (typesCollection == null)
                return null;

            foreach (Reflection.TypeInformation typeInformation in typesCollection.Values)
            {
                Reflection.AnalysisTilingControlAttribute aspControlAttribute;

                aspControlAttribute = typeInformation.Attribute as Reflection.AnalysisTilingControlAttribute;
                type = item.GetType();

                // Only the exact runtime type matches, so a subclass of AnalysisTiling gets no
                // template unless it has its own attribute.
                if (type == aspControlAttribute.Type)
                {
                    DataTemplate dataTemplate = new DataTemplate();
                    // The factory creates a new instance of the attribute's control type each time
                    // the template is applied.
                    FrameworkElementFactory inputControlFactory = new FrameworkElementFactory(aspControlAttribute.ControlType);
                    dataTemplate.VisualTree = inputControlFactory;

                    return dataTemplate;
                }
            }

            return null;
        }
    }
}
