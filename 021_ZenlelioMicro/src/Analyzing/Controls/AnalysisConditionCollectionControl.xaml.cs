/*
 * Code-behind for the control that edits an analysis condition collection; it has no logic beyond
 * loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Parameters;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class AnalysisConditionCollectionControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public AnalysisConditionCollectionControl()
        {
            InitializeComponent();
        }
    }
}
