/*
 * Picks the class-selection control for an ImageAnalysisSetting by matching its ClassSelectSource
 * key against the types marked with AnalysisClassSelectControlAttribute. The template it returns
 * creates that control, and it copies the matching attribute's AllowHierarchy onto the setting as
 * a side effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Provides a way to select an size analysis specific cell size 'mode' control
    /// </summary>
    public class AnalysisClassSelectTemplateSelector: DataTemplateSelector
    {
        /// <summary>
        /// When overridden in a derived class, returns a <see cref="T:System.Windows.DataTemplate"/> based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a <see cref="T:System.Windows.DataTemplate"/> or null. The default value is null.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate result;

            var imageAnalysisSetting = item as ImageAnalysisSetting;
            if (imageAnalysisSetting == null)
            {
                // Items of any other type get no template.
                return null;
            }

            var classSelectSource = imageAnalysisSetting.ClassSelectSource;
            if (string.IsNullOrEmpty(classSelectSource))
            {
                // An empty or null source falls back to the fixed default key.
                classSelectSource = "ClassSelectSourceDefault";
            }

            var availableTypes = AssemblyAttributeReflector.Instance.GetTypesForAttribute(typeof(AnalysisClassSelectControlAttribute));
            if (availableTypes != null)
            {
                // Used when no attribute key matches; AllowHierarchy on the setting is then left
                // as it was.
                Type controlType = typeof(ImageAnalysisSettingControlDefault);
                foreach (var typeInfo in availableTypes.Values)
                {
                    var attribute = typeInfo.Attribute as AnalysisClassSelectControlAttribute;
                    // Every type is checked without stopping, so when several attributes share a
                    // key the last match sets both the control type and AllowHierarchy.
                    if (classSelectSource == attribute.Key)
                    {
                        imageAnalysisSetting.AllowHierarchy = attribute.AllowHierarchy;
                        controlType = attribute.ControlType;
                    }
                }

                result = new DataTemplate();
                // The template holds only a factory for the chosen type, so each use of the
                // template builds a new control instance.
                var factory = new FrameworkElementFactory(controlType);
                result.VisualTree = factory;
                return result;
            }

            return null;
        }
    }
}
