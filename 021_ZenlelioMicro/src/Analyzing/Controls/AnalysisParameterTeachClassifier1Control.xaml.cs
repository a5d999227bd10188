/*
 * Code-behind for the teach-classifier parameter control. The attribute pairs the
 * AnalysisParameterTeachClassifier parameter type with this control type under that name, so code
 * that reflects on that attribute can map the two.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Analyzing.Parameters;

namespace Zenlelio.Micro.Analyzing.Controls
{
    [Reflection.AnalysisParameterControl("AnalysisParameterTeachClassifier", typeof(AnalysisParameterTeachClassifier), typeof(AnalysisParameterTeachClassifier1Control))]
    public partial class AnalysisParameterTeachClassifier1Control : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public AnalysisParameterTeachClassifier1Control()
        {
            // Builds the visual tree declared in the matching XAML; the constructor sets up
            // nothing else.
            this.InitializeComponent();
        }
    }
}
