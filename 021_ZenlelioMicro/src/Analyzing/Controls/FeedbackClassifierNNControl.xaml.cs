/*
 * Highlights regions in the displayed image for the neural-network classifier panel, and reports
 * this panel's visibility to the shared view model. The measurement feedback and the view model
 * are both fetched from the FeatureManager singleton on each access. The control keeps its own
 * feature-vector list and a region set to highlight. ShowRegions1 merges that region set onto the
 * display image through MergeImages in yellow, using the selected region class's class map. It
 * then raises DataChanged so that image consumers repaint.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Apl;
using CyriTix;

using Colors = System.Windows.Media.Colors;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for FeedbackClassifierNNControl.xaml
    /// </summary>
    public partial class FeedbackClassifierNNControl : CoreControls.ExtendedUserControl
    {

        public FeedbackClassifierNNControl()
        {
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(FeedbackClassifierNNControl_IsVisibleChanged);
            base.DataContext = AnalyzerDataViewModel;
            InitializeComponent();
        }

        public Analyzer2dDataViewModel AnalyzerDataViewModel
        {
            get { return FeatureManager.Instance.AnalyzerDataViewModel as Analyzer2dDataViewModel; }
        }

        /// <summary>
        /// Setting ClassifierNNActive before UpdateViewer lets the redraw see the new state.
        /// </summary>
        void FeedbackClassifierNNControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AnalyzerDataViewModel.ClassifierNNActive = this.IsVisible;
            AnalyzerDataViewModel.UpdateViewer();
        }

        #region Delegates

        public MeasureFeedback AnalyzerData
        {
            get
            {
                return FeatureManager.Instance.MeasureFeedback as MeasureFeedback;
            }
        }

        /// <summary>
        /// A vector list owned by this control, not shared with the measurement feedback.
        /// </summary>
        FeatureVectors featureVectors = new FeatureVectors();
        public FeatureVectors FeatureVectors
        {
            get
            {
                return featureVectors;
            }
        }

        /// <summary>
        /// The set of regions that ShowRegions1 paints. It starts empty with an empty name.
        /// </summary>
        Regions2d regsShow = new Regions2d(string.Empty, 0);
        /// <summary>
        /// regsShow is cleared before the image check, so the highlight set is empty even when
        /// there is no display image. The vectors are then only Reset, and are Cleared only when an
        /// image exists.
        /// </summary>
        void regionsCollectionShow_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            regsShow.Clear();
            FeatureVectors.Reset();

            ImageDocument doc = AnalyzerData.DisplayImage;
            if (doc == null)
                return;
            FeatureVectors.Clear();
            string Name = string.Empty;
        }
        private Regions2d Regions
        {
            get
            {
                // Yields the first region set, or null when the collection is null or empty.
                return RegionsCollectionShow == null || RegionsCollectionShow.Count < 1 ? null : RegionsCollectionShow[0];
            }
        }
        private Regions2dCollection RegionsCollectionShow
        {
            get { return null; }
        }

        /// <summary>
        /// The merge runs only when a first region set exists.
        /// </summary>
        private void DataTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Regions2d regs = Regions;
            if (regs == null) return;

            ShowRegions1();
        }


        private void dataTable_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            FeatureVector fv = e.Row.Item as FeatureVector;
        }

        private void dataTable_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            FeatureVector fv = e.Row.Item as FeatureVector;
            if (fv == null)
                return;

            e.Row.Background = Brushes.White;
        }

        private void ShowRegions1()
        {
            RegionClass rgc = AnalyzerData.ImageAnalysisSetting.SelectedRegionClass;


            ImageDocument doc = AnalyzerData.DisplayImage;
            if (doc == null) return;

                // Reads pixels through the input accessor and writes to the display accessor. The
                // colour map is chosen by the selected region class's name, so SelectedRegionClass
                // must be set before this runs.
                Zenlelio.Micro.Analyzing.Processing.MergeImages merge =
                new Zenlelio.Micro.Analyzing.Processing.MergeImages()
                {
                    Input = AnalyzerData.InputImageAccessor,
                    Output = AnalyzerData.DisplayImageAccessor,
                    Regions = this.regsShow,
                    ClassMap = AnalyzerData.ImageAnalysisSetting.GetColorMapper(rgc.Name).ClassMap,
                    Color = Colors.Yellow
                };
            merge.Execute();
            // Raised after Execute so that listeners redraw from the pixels that have already been
            // merged.
            AnalyzerData.DisplayImage.RaiseDataChanged();
        }

        #endregion // Delegates


    }
}
