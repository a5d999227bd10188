/*
 * Code-behind for the view of an AnalysisTiling. The attribute registers this control for that
 * type, which is how AnalysisTilingTemplateSelector finds it. On load it calls EnsureLayer for an
 * "Edit" layer on the tiling's image viewer overlay.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Controls
{
	[Reflection.AnalysisTilingControl("AnalysisTiling", typeof(AnalysisTiling), typeof(AnalysisTilingControl))]
    public partial class AnalysisTilingControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public AnalysisTilingControl()
        {
            this.InitializeComponent();
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            AnalysisTiling tiling;

            // The handler does nothing unless the data context is an AnalysisTiling, for example
            // before the context is set.
            tiling = this.DataContext as AnalysisTiling;
            if (tiling == null)
                return;

            // The viewer and its overlay can each be null, so both are checked before the layer
            // call.
            if (tiling.ImageViewer != null
                && tiling.ImageViewer.Overlay != null)
            {
                var eventLayer = tiling.ImageViewer.Overlay.Layers.EnsureLayer("Edit");
            }
        }
    }
}
