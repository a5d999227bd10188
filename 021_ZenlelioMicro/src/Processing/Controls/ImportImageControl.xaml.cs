/*
 * Hosts the import screen. When its DataContext becomes an ImportImageViewModel, that view model
 * is given the view model of each child section, taken from the child's ObjectDataProvider:
 * channels, time series, z stack, tiles, positions, image selection and scaling. Through these
 * references the parent view model reaches the settings of every section.
 */
#region

using System.Windows;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

#endregion

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    ///   Interaction logic for ImportImageControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class ImportImageControl
    {
        #region Constructors

        public ImportImageControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region  Methods

        /// <summary>
        /// Runs on every dependency property change. Only a change of DataContext matters, and each
        /// new ImportImageViewModel is wired again.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == DataContextProperty)
            {
                var viewModel = this.DataContext as ImportImageViewModel;
                if (viewModel != null)
                {
                    // Each child's DataContext must be an ObjectDataProvider for the cast to
                    // succeed. The "as" cast leaves a section null when its instance does not
                    // implement the expected interface.
                    viewModel.MultiChannelViewModel = ((System.Windows.Data.ObjectDataProvider)this.multiChannelControl.DataContext).ObjectInstance as IMultiChannelViewModel;
                    viewModel.TimeSeriesViewModel = ((System.Windows.Data.ObjectDataProvider)this.timeSeriesControl.DataContext).ObjectInstance as IImportTimeSeriesViewModel;
                    viewModel.ZStackViewModel = ((System.Windows.Data.ObjectDataProvider)this.zStackControl.DataContext).ObjectInstance as IImportZStackViewModel;
                    viewModel.TilesViewModel = ((System.Windows.Data.ObjectDataProvider)this.tilesControl.DataContext).ObjectInstance as IImportMosaicViewModel;
                    viewModel.PositionsViewModel = ((System.Windows.Data.ObjectDataProvider)this.positionsControl.DataContext).ObjectInstance as IImportPositionsViewModel;
                    viewModel.ImageSelectionViewModel = ((System.Windows.Data.ObjectDataProvider)this.imageSelectionControl.DataContext).ObjectInstance as IImportImageSelectionViewModel;
                    viewModel.ScalingViewModel = ((System.Windows.Data.ObjectDataProvider)this.scalingControl.DataContext).ObjectInstance as IImportScalingViewModel;
                }
            }
        }

        #endregion
    }
}
