/*
 * Builds and maintains a two-column layout of image viewers and measurement charts for a
 * physiology recording, with a time-line chart below, and exports the chart area to bitmap, TIFF,
 * PNG or XPS files. A layout rebuild runs on viewer change or a ViewMode change: it clears both
 * column grids, creates content rows separated by splitter rows, and fills them with image view
 * controls, composite or per-channel charts, an optional ratio image and chart pair and an
 * optional table. It then reapplies axis ranges, markers and channel visibility. Each chart
 * control is remembered against its chart view model, so later data, refresh, marker and selection
 * notifications reach the control showing it. Bursts of chart data changes are merged into
 * background-priority dispatcher redraws. View-model subscriptions are added on load and viewer
 * change, and removed on unload and before each re-add.
 */
namespace Zenlelio.Micro.Processing.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Data;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Processing.ViewModels;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Diagnostics;
    using System.Windows;
    using System.Windows.Data;
    using Zenlelio.Micro.Acquisition;
    using CyriTix;
    using CyriTix.Controls;
    using System.Threading;
    using System.IO;
    using CyriTix.ViewModels;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// Interaction logic for ImagePhysiologyViewControl.xaml
    /// </summary>
    [ViewControlAttribute("ImagePhysiologyView", typeof(ImagePhysiologyViewModel))]
    public partial class ImagePhysiologyViewControl : ViewControl
    {
        /// <summary>
        /// Chart controls placed in the current layout, including the ratio chart but not the
        /// time-line chart. Each Fill method clears this list before adding its charts.
        /// OnChartSelectionChanged walks it to clear the axis selection on every chart other than
        /// the one just clicked.
        /// </summary>
        private Collection<object> chartControls = new Collection<object>();
        /// <summary>
        /// Maps each chart view model to the chart control created for it. SetDataBinding writes
        /// the entry on every creation, so after a rebuild a view model resolves to its newest
        /// control. Data, refresh, marker, axis-range and plot-setting updates look up controls
        /// here, and they skip view models that have no entry.
        /// </summary>
        private Dictionary<MeasurementChartViewModel, PhysiologyChartControl> chartViewControlDir = new Dictionary<MeasurementChartViewModel, PhysiologyChartControl>();

        /// <summary>
        /// Table control created by the last table layout. ShowTableControl and the export code
        /// toggle its visibility, and both do nothing while it is still null.
        /// </summary>
        private System.Windows.Controls.Control tableControl;

        /// <summary>
        /// Dispatcher operation for the pending or running chart redraw. It is non-null from
        /// scheduling until a completion finds no further changes waiting, and OnChartDataChanged
        /// uses it to avoid queuing a second redraw while one is outstanding.
        /// </summary>
        private DispatcherOperation lastDataDisplayInvalidation;
        /// <summary>
        /// Counts ChartData notifications received since the current redraw was scheduled. It is
        /// reset to zero at scheduling, so a non-zero value at completion means data changed again
        /// and another redraw is needed.
        /// </summary>
        private int dataDisplayUpdateCount;

        // ratio view control
        private Control ratioImageViewControl;
        /// <summary>
        /// Ratio image viewer and ratio chart from the latest layout. AddRatioImageChartControls
        /// assigns them only when both a ratio image viewer and a ratio chart view model exist.
        /// OnRatioViewVisibilityChanged reads their grid rows to show or collapse them together
        /// with the splitter rows above them.
        /// </summary>
        private Control ratioChartControl;

        /// <summary>
        /// Initializes a new instance of the ImagePhysiologyViewControl class.
        /// </summary>
        public ImagePhysiologyViewControl()
            : this(new ImagePhysiologyViewModel())
        {
        }

        /// <summary>
        /// Initializes a new instance of the ImagePhysiologyViewControl class.
        /// </summary>
        /// <param name="viewer"></param>
        public ImagePhysiologyViewControl(ImagePhysiologyViewModel viewer)
            :
            base(viewer)

        {
            // Creates the named XAML elements (main grid, both column grids and the time-line
            // control). Every layout and event method depends on them, so this call must run
            // before any of those methods.
            this.InitializeComponent();
        }

        private ImagePhysiologyViewModel InternalViewer
        {
            // Null when no viewer is set or the viewer is of another type. Several entry points
            // check for null; the layout helpers they call assume it is set.
            get { return this.Viewer as ImagePhysiologyViewModel; }
        }

        /// <summary>
        /// Called when the internal viewer has been changed.
        /// </summary>
        /// <param name="oldViewer">The old viewer.</param>
        /// <param name="newViewer">The new viewer.</param>
        protected override void OnViewerChanged(ViewerBase oldViewer, ViewerBase newViewer)
        {
            // Subscriptions are removed from the old viewer before the layout is rebuilt and the
            // new data initialised. Only after that are handlers attached to the new viewer, so
            // notifications raised during initialisation do not re-enter the handlers.
            base.OnViewerChanged(oldViewer, newViewer);
            UnregisterViewerPropertyChangedEvents(oldViewer);
            InitializeInternalViewer();
            RegisterViewerPropertyChangedEvents(newViewer);
        }

        #region grid arrange and refill function

        /// <summary>
        /// Returns star weights for a given number of rows. Null input gives all 1s, e.g. null and
        /// 3 give [1, 1, 1]. A longer array is cut down, e.g. [2, 1, 1] and 2 give [2, 1]. A
        /// shorter array is rescaled so its existing weights average 1, and the new rows get 1,
        /// e.g. [2, 1, 1] and 5 give sum 4, ratio 3/4, so [1.5, 0.75, 0.75, 1, 1]. An array of the
        /// right length is returned as is, not copied.
        /// </summary>
        private static double[] GetRowColumnSizeArray(double[] array, int newLength)
        {
            double[] newArray = array;

            if (array == null)
            {
                newArray = new double[newLength];
                for (int i = 0; i < newLength; i++)
                {
                    newArray[i] = 1;
                }

                return newArray;
            }
            else if (array.Length != newLength)
            {
                newArray = new double[newLength];

                if (array.Length > newLength)
                {
                    for (int i = 0; i < newLength; i++)
                    {
                        newArray[i] = array[i];
                    }

                    return newArray;
                }
                else
                {
                    // Rescaling makes the kept weights sum to their count. The added rows with
                    // weight 1 then take a share that matches the average existing row instead of
                    // being dwarfed or dominating.
                    int len = array.Length;

                    double sum = 0.0;
                    for (int i = 0; i < len; i++)
                    {
                        sum += array[i];
                    }

                    double ratio = len / sum;

                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray[i] = ratio * array[i];
                    }

                    // Rows beyond the old length start at the neutral weight 1, the same weight a
                    // null input gives every row.
                    for (int i = len; i < newLength; i++)
                    {
                        newArray[i] = 1.0;
                    }

                    return newArray;
                }
            }

            return newArray;
        }

        /// <summary>
        /// Writes a rendered bitmap as TIFF or PNG, chosen by the file extension in either case, so
        /// any alpha in the rendered image goes into the file. Any other extension writes nothing.
        /// The export dialog offers only TIF, PNG and XPS in transparent mode, and XPS never
        /// reaches this method.
        /// </summary>
        private static void SaveTransparentImage(BitmapSource image, string filename)
        {
            string localFileName = string.Empty;

            // You can write to "My Document" folder directly.
            if (filename == string.Empty)
            {
                // With an empty file name the target is a fixed PNG name inside a fixed subfolder
                // of the user's Personal folder. If that subfolder does not exist, localFileName
                // stays empty, its extension matches neither branch and no file is written.
                string myDocumentPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string folder = myDocumentPath + "\\CalraLin";

                if (System.IO.Directory.Exists(folder))
                {
                    folder += "\\PhysiologyChartImage.png";
                    localFileName = folder;
                }
            }
            else
            {
                localFileName = filename;
            }

            // The extension test converts to upper case first, so ".tif" and ".TIF" both select
            // the TIFF encoder.
            if (System.IO.Path.GetExtension(localFileName).ToUpper() == ".TIF")
            {
                TiffBitmapEncoder enc = new TiffBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(image));

                // File.Create truncates an existing file of that name. The using block closes the
                // stream even if encoding throws.
                using (Stream stream = File.Create(localFileName))
                {
                    enc.Save(stream);
                }
            }
            else if (System.IO.Path.GetExtension(localFileName).ToUpper() == ".PNG")
            {
                PngBitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(image));

                using (Stream stream = File.Create(localFileName))
                {
                    enc.Save(stream);
                }
            }
        }

        /// <summary>
        /// Rebuilds the layout first, then prepares the split display data and the measurement for
        /// the viewer's image document. If the document is a physiology setup with per-image manual
        /// background correction, a background measurement is started. When that call reports
        /// finished, the ratio image is not initialised here.
        /// </summary>
        private void InitializeInternalViewer()
        {
            RearrangeAndRefill();

            if (this.InternalViewer != null)
            {
                // The as-cast leaves imageData null when Data is not an ImageDocument. The
                // initialisers below receive that null unchanged.
                CyriTix.ImageDocument imageData = this.InternalViewer.Data as CyriTix.ImageDocument;

                this.InternalViewer.DataSplitDisplayViewModel.InitializeDisplayData(imageData);

                this.InternalViewer.PhysiologyMeasurementViewModel.InitializeMeasurement(imageData);

                bool measurementFinished = false;

                // Only this combination of physiology setup and per-image manual background
                // correction runs the background measurement. In every other case
                // measurementFinished stays false, and the ratio image is initialised directly
                // below.
                if (ExperimentHelper.IsUsedForPhysiologySetup(imageData)
                    && this.InternalViewer.RatioOptions.SelectedBackgroundCorrection == Zenlelio.Micro.Acquisition.RatioSetup.RatioBackgroundCorrection.Roi)
                {
                    measurementFinished = this.InternalViewer.PhysiologyMeasurementViewModel.InitializeBackgroundMeasurement(imageData);
                }

                // when the background measure done , startInitializRatioImage do it there.
                if (!measurementFinished)
                {
                    this.InternalViewer.ImageSplitChannelViewModel.InitializeRatioImage();
                }
            }
        }

        /// <summary>
        /// Recreates the row definitions of both column grids. Each grid gets its content rows at
        /// even indices 0, 2, 4 and so on, with an Auto-height splitter row between each pair at
        /// the odd indices. For example, 3 content rows become 5 definitions: content at 0, 2 and
        /// 4, splitters at 1 and 3. Both sides take their star weights from the same RowHeight
        /// array, so matching rows on the left and right start with equal weights.
        /// </summary>
        private void RearrangeGrid(int rowCountLeft, int rowCountRight)
        {
            if (this.InternalViewer == null)
            {
                return;
            }

            // Clearing children as well as rows drops every previously placed control and
            // splitter. The Fill methods then place all content again.
            this.leftGrid.RowDefinitions.Clear();
            this.rightGrid.RowDefinitions.Clear();

            this.leftGrid.Children.Clear();
            this.rightGrid.Children.Clear();

            double[] rowSize = GetRowColumnSizeArray(this.InternalViewer.RowHeight, rowCountLeft);
            for (int i = 0; i < rowCountLeft; i++)
            {
                RowDefinition newRow = new RowDefinition();
                newRow.Height = new GridLength(rowSize[i], GridUnitType.Star);
                this.leftGrid.RowDefinitions.Add(newRow);

                // No splitter follows the last content row, so n content rows always produce 2n -
                // 1 row definitions.
                if (i < rowCountLeft - 1)
                {
                    RowDefinition rowSplitter = new RowDefinition();
                    rowSplitter.Height = new GridLength(0, GridUnitType.Auto);
                    this.leftGrid.RowDefinitions.Add(rowSplitter);

                    GridSplitter gridSplitter = new GridSplitter();
                    gridSplitter.Style = TryFindResource("GridSplitterStyle") as Style;
                    gridSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                    gridSplitter.VerticalAlignment = VerticalAlignment.Center;
                    // Splitter i sits in odd row 2i + 1, between content rows 2i and 2i + 2.
                    Grid.SetRow(gridSplitter, i * 2 + 1);
                    this.leftGrid.Children.Add(gridSplitter);
                }
            }

            rowSize = GetRowColumnSizeArray(this.InternalViewer.RowHeight, rowCountRight);
            for (int i = 0; i < rowCountRight; i++)
            {
                RowDefinition newRow = new RowDefinition();
                newRow.Height = new GridLength(rowSize[i], GridUnitType.Star);
                this.rightGrid.RowDefinitions.Add(newRow);

                if (i < rowCountRight - 1)
                {
                    RowDefinition rowSplitter = new RowDefinition();
                    rowSplitter.Height = new GridLength(0, GridUnitType.Auto);
                    this.rightGrid.RowDefinitions.Add(rowSplitter);

                    GridSplitter gridSplitter = new GridSplitter();
                    gridSplitter.Style = TryFindResource("GridSplitterStyle") as Style;
                    gridSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                    gridSplitter.VerticalAlignment = VerticalAlignment.Center;
                    // On the right side the splitters are told explicitly to resize the two
                    // neighbouring rows vertically.
                    gridSplitter.ResizeBehavior = GridResizeBehavior.PreviousAndNext;
                    gridSplitter.ResizeDirection = GridResizeDirection.Rows;
                    Grid.SetRow(gridSplitter, i * 2 + 1);
                    this.rightGrid.Children.Add(gridSplitter);
                }
            }
        }

        /// <summary>
        /// Works out how many content rows each column needs for the current view mode, rebuilds
        /// both grids with that many rows, and fills them with controls. It then reapplies the
        /// time-line split, axis ranges, markers and channel visibility. It does nothing when no
        /// viewer is set or there is no active image viewer yet, so an early call leaves the
        /// previous layout in place.
        /// </summary>
        private void RearrangeAndRefill()
        {
            int leftGridRows = 0;
            int rightGridRows = 0;

            if (this.InternalViewer == null)
            {
                return;
            }

            if (this.InternalViewer.ImageSplitChannelViewModel.ActiveImageViewer == null)
            {
                return;
            }

            // Number of channels in the image document. It sets the chart and image row counts in
            // the multi-chart and multi-image modes.
            int channelCount = ExperimentHelper.GetChannelCount(this.InternalViewer.Data as CyriTix.ImageDocument);

            // Every mode then gets one extra row on each side from AddRatioRow when a ratio image
            // viewer exists. For example, with 3 channels and a ratio viewer,
            // MultiImageMultiChartTableViewMode gives the left grid 3 + 1 = 4 content rows and the
            // right grid 3 + 1 + 1 = 5. An unknown mode leaves both counts at 0, which produces
            // empty grids.
            switch (this.InternalViewer.ViewMode)
            {
                case ImagePhysiologyViewMode.ImageChartViewMode:
                    leftGridRows = 1;
                    rightGridRows = 1;
                    AddRatioRow(ref leftGridRows, ref rightGridRows);
                    break;
                case ImagePhysiologyViewMode.ImageMultiChartViewMode:
                    leftGridRows = 1;
                    rightGridRows = channelCount;
                    AddRatioRow(ref leftGridRows, ref rightGridRows);
                    break;
                case ImagePhysiologyViewMode.ImageMultiChartTableViewMode:
                    leftGridRows = 1;
                    rightGridRows = channelCount + 1;
                    AddRatioRow(ref leftGridRows, ref rightGridRows);
                    break;
                case ImagePhysiologyViewMode.MultiImageMultiChartViewMode:
                    leftGridRows = channelCount;
                    rightGridRows = channelCount;
                    AddRatioRow(ref leftGridRows, ref rightGridRows);
                    break;
                case ImagePhysiologyViewMode.ImageChartTableViewMode:
                    leftGridRows = 1;
                    rightGridRows = 2;
                    AddRatioRow(ref leftGridRows, ref rightGridRows);
                    break;
                case ImagePhysiologyViewMode.MultiImageMultiChartTableViewMode:
                    leftGridRows = channelCount;
                    rightGridRows = channelCount + 1;
                    AddRatioRow(ref leftGridRows, ref rightGridRows);
                    break;
                default:
                    break;
            }

            // if the control is disposal, do not bother to refill it
            if (this.thisPhysioMainGrid == null)
            {
                // Returning here also skips the deactivation and refill steps below. The row
                // counts worked out above are then not used.
                return;
            }

            // Image view controls from the old layout are deactivated while they are still
            // children of the left grid. Once the grid is cleared they can no longer be found.
            DeactiveLastImageViewControls();

            this.leftGrid.Children.Clear();
            this.rightGrid.Children.Clear();
            RearrangeGrid(leftGridRows, rightGridRows);

            // The fill must come after RearrangeGrid, because the Fill methods place controls by
            // row index into the definitions just created.
            RefillGrid(channelCount);
            OnTimeLineViewVisibilityChanged(this.InternalViewer.DataSplitDisplayViewModel.IsTimeLineViewVisible);
            AdjustParameters();
        }

        /// <summary>
        /// Adds one content row to each column when a ratio image viewer exists, and sets the ratio
        /// chart visibility flag to match. The flag is set on every rebuild, so a ratio chart is
        /// never flagged visible without a ratio image viewer.
        /// </summary>
        private void AddRatioRow(ref int rowCountLeft, ref int rowCountRight)
        {
            if (this.InternalViewer.ImageSplitChannelViewModel.RatioImageViewer != null)
            {
                rowCountLeft = rowCountLeft + 1;
                rowCountRight = rowCountRight + 1;

                // always set ratio visible when re-render main row.
                this.InternalViewer.DataSplitDisplayViewModel.IsRatioChartVisible = true;
            }
            else
            {
                // just in case, can ot have the case ratio image visible but ratio data not.
                this.InternalViewer.DataSplitDisplayViewModel.IsRatioChartVisible = false;
            }
        }

        /// <summary>
        /// Runs after every rebuild, in this order: left Y-axis ranges, time-line maximum position,
        /// display range, marker values, marker visibility and channel-based plot visibility. The
        /// new chart controls start with none of these settings applied.
        /// </summary>
        private void AdjustParameters()
        {
            SetChartsAxisRange(this.InternalViewer.DataSplitDisplayViewModel);

            this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.ResetMaxTimeLinePosition();

            this.InternalViewer.DataSplitDisplayViewModel.SetCurrentDisplayRange();

            SetMarkersSwitchesInCharts();
            ShowMarkersSwitches(this.InternalViewer.DataSplitDisplayViewModel.IsMarkerSwitchVisible);
            this.OnSelectedChannelChanged();
        }

        /// <summary>
        /// Copies each chart view model's marker values to the chart control shown for it, and the
        /// composite time-line chart gets its own values as well. View models without a control in
        /// the current layout are skipped.
        /// </summary>
        private void SetMarkersSwitchesInCharts()
        {
            foreach (MeasurementChartViewModel viewModel in this.InternalViewer.DataSplitDisplayViewModel.ChartViewModels)
            {
                if (this.chartViewControlDir.ContainsKey(viewModel))
                {
                    this.chartViewControlDir[viewModel].Chart.MarkersActualValues = viewModel.ChartSettingsViewModel.MarkersValues;
                }
            }

            this.timeLineViewControl.compositeChartControl.Chart.MarkersActualValues = this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel.MarkersValues;
        }

        /// <summary>
        /// Applies one marker visibility flag to every mapped chart and to the time-line chart, so
        /// all charts switch together.
        /// </summary>
        private void ShowMarkersSwitches(bool visible)
        {
            foreach (MeasurementChartViewModel viewModel in this.InternalViewer.DataSplitDisplayViewModel.ChartViewModels)
            {
                if (this.chartViewControlDir.ContainsKey(viewModel))
                {
                    this.chartViewControlDir[viewModel].Chart.IsMarkerVisible = visible;
                }
            }

            this.timeLineViewControl.compositeChartControl.Chart.IsMarkerVisible = visible;
        }

        /// <summary>
        /// Sends the current view mode to its Fill method. Each one assumes the grid rows for that
        /// mode have already been created by RearrangeGrid.
        /// </summary>
        private void RefillGrid(int channelCount)
        {
            switch (this.InternalViewer.ViewMode)
            {
                case ImagePhysiologyViewMode.ImageChartViewMode:
                    FillImageChartViewMode(channelCount);
                    break;
                case ImagePhysiologyViewMode.ImageMultiChartViewMode:
                    FillImageMultiChartViewMode(channelCount);
                    break;
                case ImagePhysiologyViewMode.ImageChartTableViewMode:
                    FillImageChartTableViewMode(channelCount);
                    break;
                case ImagePhysiologyViewMode.ImageMultiChartTableViewMode:
                    FillImageMultiChartTableViewMode(channelCount);
                    break;
                case ImagePhysiologyViewMode.MultiImageMultiChartViewMode:
                    FillMultiImageMultiChartViewMode(channelCount);
                    break;
                case ImagePhysiologyViewMode.MultiImageMultiChartTableViewMode:
                    FillMultiImageMultiChartTableViewMode(channelCount);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Single merged image on the left and the composite chart at right row 0, with the ratio
        /// pair at row 2 on both sides. Without a merged image viewer it returns before clearing
        /// chartControls, and leaves the grids that were cleared by the caller empty.
        /// </summary>
        private void FillImageChartViewMode(int channelCount)
        {
            if (this.InternalViewer.ImageSplitChannelViewModel.MergedImageViewer == null)
            {
                return;
            }

            this.chartControls.Clear();

            Image2dViewControl image2dViewControl = CreateImageViewControlInMultiImageView("MergedImageViewer");
            this.leftGrid.Children.Add(image2dViewControl);
            Grid.SetRow(image2dViewControl, 0);

            MeasurementChartViewModel chartViewModel = this.InternalViewer.DataSplitDisplayViewModel.CompositeChartViewModel;
            UserControl chartControl = CreateChartControl(chartViewModel);

            this.rightGrid.Children.Add(chartControl);
            Grid.SetRow(chartControl, 0);
            // Raising ChartData after the control is bound pushes the current data into the new
            // chart right away, without waiting for the next data change.
            chartViewModel.RaisePropertyChanged("ChartData");

            this.chartControls.Add(chartControl);

            // Row 2 is the second content row on each side, the extra row AddRatioRow added for
            // the ratio pair.
            AddRatioImageChartControls(2, 2);
        }

        /// <summary>
        /// Single image on the left and the composite chart on the right, followed by an optional
        /// ratio pair and the table. The left viewer binds to entry channelCount of
        /// Image2dViewModels, the entry after the per-channel ones that the multi-image modes use
        /// at indices 0 to channelCount - 1.
        /// </summary>
        private void FillImageChartTableViewMode(int channelCount)
        {
            this.chartControls.Clear();

            Image2dViewControl image2dViewControl = CreateImageViewControlInMultiImageView("Image2dViewModels[" + channelCount + "]");
            this.leftGrid.Children.Add(image2dViewControl);
            Grid.SetRow(image2dViewControl, 0);

            MeasurementChartViewModel chartViewModel = this.InternalViewer.DataSplitDisplayViewModel.CompositeChartViewModel;
            UserControl chartControl = CreateChartControl(chartViewModel);

            this.rightGrid.Children.Add(chartControl);
            Grid.SetRow(chartControl, 0);
            chartViewModel.RaisePropertyChanged("ChartData");

            this.chartControls.Add(chartControl);

            AddRatioImageChartControls(2, 2);

            // The right grid holds chart at 0, then ratio chart at 2 and table at 4 when a ratio
            // viewer exists, otherwise table at 2. These indices match the 2 or 3 content rows set
            // up for this mode.
            int tableGridNumber = this.InternalViewer.ImageSplitChannelViewModel.RatioImageViewer == null ? 2 : 4;
            this.tableControl = CreateTableControl(channelCount);
            this.rightGrid.Children.Add(this.tableControl);
            Grid.SetRow(this.tableControl, tableGridNumber);

            // ShowTable is reset from IsTableDisplayEnabled on every rebuild. The table's
            // visibility is then set directly, because the ShowTable change handler may run before
            // this new table is assigned.
            this.InternalViewer.DataSplitDisplayViewModel.ShowTable = this.InternalViewer.DataSplitDisplayViewModel.IsTableDisplayEnabled;
            this.tableControl.Visibility = (this.InternalViewer.DataSplitDisplayViewModel.ShowTable) ? Visibility.Visible : Visibility.Collapsed;

            // The data display is marked as focused after a table layout is built. SetActiveViewer
            // clears the flag when an image viewer is clicked, and moving the mouse into the table
            // sets it again.
            this.InternalViewer.DataSplitDisplayViewModel.IsFocused = true;
        }

        /// <summary>
        /// One image on the left and one chart per channel at right rows 0, 2, 4 and so on. The
        /// ratio chart goes into the row after the last channel chart, e.g. row 6 for 3 channels,
        /// while the ratio image goes to left row 2.
        /// </summary>
        private void FillImageMultiChartViewMode(int channelCount)
        {
            this.chartControls.Clear();

            Image2dViewControl image2dViewControl = CreateImageViewControlInMultiImageView("Image2dViewModels[" + channelCount + "]");
            this.leftGrid.Children.Add(image2dViewControl);
            Grid.SetRow(image2dViewControl, 0);

            for (int i = 0; i < channelCount; i++)
            {
                MeasurementChartViewModel chartViewModel = this.InternalViewer.DataSplitDisplayViewModel.GetChartViewModel(i);
                UserControl chartControl = CreateChartControl(chartViewModel);

                this.rightGrid.Children.Add(chartControl);
                // Channel i goes to content row 2i, skipping the splitter rows between charts.
                Grid.SetRow(chartControl, 2 * i);
                chartViewModel.RaisePropertyChanged("ChartData");
                this.chartControls.Add(chartControl);
            }

            // channelCount * 2 is the first content row after the channel charts. AddRatioRow
            // added that row on the right side only when a ratio viewer exists.
            AddRatioImageChartControls(2, channelCount * 2);
        }

        /// <summary>
        /// Same as the multi-chart layout, with a table in the last right-hand content row.
        /// </summary>
        private void FillImageMultiChartTableViewMode(int channelCount)
        {
            this.chartControls.Clear();

            Image2dViewControl image2dViewControl = CreateImageViewControlInMultiImageView("Image2dViewModels[" + channelCount + "]");
            this.leftGrid.Children.Add(image2dViewControl);
            Grid.SetRow(image2dViewControl, 0);

            for (int i = 0; i < channelCount; i++)
            {
                MeasurementChartViewModel chartViewModel = this.InternalViewer.DataSplitDisplayViewModel.GetChartViewModel(i);
                UserControl chartControl = CreateChartControl(chartViewModel);

                this.rightGrid.Children.Add(chartControl);
                Grid.SetRow(chartControl, 2 * i);
                chartViewModel.RaisePropertyChanged("ChartData");
                this.chartControls.Add(chartControl);
            }

            AddRatioImageChartControls(2, channelCount * 2);

            // With 3 channels the table goes to row 6 when there is no ratio viewer, after the
            // charts at 0, 2 and 4. With a ratio viewer it goes to row 8, because the ratio chart
            // takes row 6.
            int tableGridNumber = this.InternalViewer.ImageSplitChannelViewModel.RatioImageViewer == null ? 2 * channelCount : 2 * (channelCount + 1);
            this.tableControl = CreateTableControl(channelCount);
            this.rightGrid.Children.Add(this.tableControl);
            Grid.SetRow(this.tableControl, tableGridNumber);

            this.InternalViewer.DataSplitDisplayViewModel.ShowTable = this.InternalViewer.DataSplitDisplayViewModel.IsTableDisplayEnabled;
            this.tableControl.Visibility = (this.InternalViewer.DataSplitDisplayViewModel.ShowTable) ? Visibility.Visible : Visibility.Collapsed;

            this.InternalViewer.DataSplitDisplayViewModel.IsFocused = true;
        }

        /// <summary>
        /// Pairs each channel's image viewer on the left with its chart on the right in the same
        /// row 2i, so the two columns line up channel by channel. The ratio pair goes into row 2 ×
        /// channelCount on both sides.
        /// </summary>
        private void FillMultiImageMultiChartViewMode(int channelCount)
        {
            this.chartControls.Clear();

            for (int i = 0; i < channelCount; i++)
            {
                Image2dViewControl image2dViewControl = CreateImageViewControlInMultiImageView("Image2dViewModels[" + i + "]");
                this.leftGrid.Children.Add(image2dViewControl);
                Grid.SetRow(image2dViewControl, 2 * i);

                MeasurementChartViewModel chartViewModel = this.InternalViewer.DataSplitDisplayViewModel.GetChartViewModel(i);
                UserControl chartControl = CreateChartControl(chartViewModel);

                this.rightGrid.Children.Add(chartControl);
                Grid.SetRow(chartControl, 2 * i);
                chartViewModel.RaisePropertyChanged("ChartData");
                this.chartControls.Add(chartControl);
            }

            AddRatioImageChartControls(channelCount * 2, channelCount * 2);
        }

        /// <summary>
        /// The paired multi-image layout with a table in the last right-hand row. The table row
        /// index is worked out as in FillImageMultiChartTableViewMode.
        /// </summary>
        private void FillMultiImageMultiChartTableViewMode(int channelCount)
        {
            this.chartControls.Clear();

            for (int i = 0; i < channelCount; i++)
            {
                Image2dViewControl image2dViewControl = CreateImageViewControlInMultiImageView("Image2dViewModels[" + i + "]");
                this.leftGrid.Children.Add(image2dViewControl);
                Grid.SetRow(image2dViewControl, 2 * i);

                MeasurementChartViewModel chartViewModel = this.InternalViewer.DataSplitDisplayViewModel.GetChartViewModel(i);
                UserControl chartControl = CreateChartControl(chartViewModel);

                this.rightGrid.Children.Add(chartControl);
                Grid.SetRow(chartControl, 2 * i);
                chartViewModel.RaisePropertyChanged("ChartData");
                this.chartControls.Add(chartControl);
            }

            AddRatioImageChartControls(channelCount * 2, channelCount * 2);

            // The left grid has no table row, so only the right side needs the extra row for the
            // table.
            int tableGridNumber = this.InternalViewer.ImageSplitChannelViewModel.RatioImageViewer == null ? 2 * channelCount : 2 * (channelCount + 1);
            this.tableControl = CreateTableControl(channelCount);
            this.rightGrid.Children.Add(this.tableControl);
            Grid.SetRow(this.tableControl, tableGridNumber);

            this.InternalViewer.DataSplitDisplayViewModel.ShowTable = this.InternalViewer.DataSplitDisplayViewModel.IsTableDisplayEnabled;
            this.tableControl.Visibility = (this.InternalViewer.DataSplitDisplayViewModel.ShowTable) ? Visibility.Visible : Visibility.Collapsed;

            this.InternalViewer.DataSplitDisplayViewModel.IsFocused = true;
        }

        /// <summary>
        /// Creates an image viewer whose Source is bound by property path against the split channel
        /// view model. So the path "RatioImageViewer" or "Image2dViewModels[2]" picks which image
        /// model it shows. Mouse handlers make the viewer active when it is clicked or scrolled,
        /// and built-in measuring is turned off.
        /// </summary>
        private CyriTix.Controls.Image2dViewControl CreateImageViewControlInMultiImageView(string bindingPropertyPath)
        {
            Image2dViewControl image2dViewControl = new Image2dViewControl();
            image2dViewControl.DataContext = this.InternalViewer.ImageSplitChannelViewModel;

            Binding sourceBinding = new Binding();
            sourceBinding.Path = new PropertyPath(bindingPropertyPath);

            image2dViewControl.SetBinding(ViewControl.SourceProperty, sourceBinding);

            // Removing each handler before adding it keeps one subscription even if the same
            // control went through here twice. On a new control the removal does nothing.
            image2dViewControl.MouseRightButtonDown -= new MouseButtonEventHandler(this.Control_MouseRightButtonDown);
            image2dViewControl.MouseRightButtonDown += new MouseButtonEventHandler(this.Control_MouseRightButtonDown);

            // set the active image viewer
            image2dViewControl.PreviewMouseWheel -= new MouseWheelEventHandler(this.Control_PreviewMouseWheel);
            image2dViewControl.PreviewMouseWheel += new MouseWheelEventHandler(this.Control_PreviewMouseWheel);
            image2dViewControl.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(this.Control_PreviewMouseLeftButtonDown);
            image2dViewControl.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.Control_PreviewMouseLeftButtonDown);

            // Measuring is switched off on every image viewer created for this layout.
            image2dViewControl.IsMeasureEnabled = false;

            return image2dViewControl;
        }

        /// <summary>
        /// Calls Deactivate on each image viewer in the left grid. Other child types, such as
        /// splitters, are skipped.
        /// </summary>
        private void DeactiveLastImageViewControls()
        {
            if (this.leftGrid.Children == null)
            {
                return;
            }

            foreach (object viewControl in this.leftGrid.Children)
            {
                Image2dViewControl viewer = viewControl as Image2dViewControl;
                if (viewer != null)
                {
                    viewer.Deactivate();
                }
            }
        }

        /// <summary>
        /// Places the ratio image viewer and ratio chart into the given rows. Both a ratio image
        /// viewer and a ratio chart view model must exist, or nothing is added and the ratio fields
        /// keep their previous values. The ratio chart joins chartControls like the other charts.
        /// </summary>
        private void AddRatioImageChartControls(int leftGridRowId, int rightGridRowId)
        {
            if (this.InternalViewer.ImageSplitChannelViewModel.RatioImageViewer == null || this.InternalViewer.DataSplitDisplayViewModel.RatioChartViewModel == null)
            {
                return; ;
            }

            this.ratioImageViewControl = CreateImageViewControlInMultiImageView("RatioImageViewer");

            this.leftGrid.Children.Add(this.ratioImageViewControl);
            Grid.SetRow(this.ratioImageViewControl, leftGridRowId);

            MeasurementChartViewModel chartViewModel = this.InternalViewer.DataSplitDisplayViewModel.RatioChartViewModel;
            this.ratioChartControl = CreateChartControl(chartViewModel);

            this.rightGrid.Children.Add(this.ratioChartControl);
            Grid.SetRow(this.ratioChartControl, rightGridRowId);
            chartViewModel.RaisePropertyChanged("ChartData");

            this.chartControls.Add(this.ratioChartControl);

            // Only a hidden ratio view needs handling here. The new rows start visible at star
            // height, so when the flag says hidden they are collapsed right away.
            if (!this.InternalViewer.DataSplitDisplayViewModel.IsRatioViewVisible)
            {
                OnRatioViewVisibilityChanged(this.InternalViewer.DataSplitDisplayViewModel.IsRatioViewVisible);
            }
        }

        /// <summary>
        /// Makes the image model shown by the clicked control the active viewer. The current
        /// operation mode and next overlay shape category are copied onto it first, so the chosen
        /// tool stays the same when the user moves between viewers. A control whose Source is not
        /// an Image2dViewModel is ignored.
        /// </summary>
        private void SetActiveViewer(Image2dViewControl control)
        {
            Image2dViewModel image2DViewModel = control.Source as Image2dViewModel;
            if (image2DViewModel == null)
            {
                return;
            }

            // Both values are read from the active viewer before it is replaced, which is why
            // these assignments come before the ActiveImageViewer assignment.
            image2DViewModel.OperationMode = this.InternalViewer.ImageSplitChannelViewModel.ActiveImageViewer.OperationMode;
            image2DViewModel.Overlay.NextNewShapeCategory = this.InternalViewer.ImageSplitChannelViewModel.ActiveImageViewer.Overlay.NextNewShapeCategory;

            // Clicking an image viewer moves focus away from the data display, the reverse of the
            // table's MouseEnter handler.
            this.InternalViewer.DataSplitDisplayViewModel.IsFocused = false;

            this.InternalViewer.ImageSplitChannelViewModel.ActiveImageViewer = image2DViewModel;
        }

        /// <summary>
        /// Preview events fire before the viewer handles the click itself, so the clicked viewer is
        /// already active when its own handling runs.
        /// </summary>
        private void Control_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image2dViewControl control = sender as Image2dViewControl;
            if (control != null)
            {
                SetActiveViewer(control);
            }
        }

        /// <summary>
        /// Scrolling over a viewer also makes it active, so zooming applies to the viewer under the
        /// mouse.
        /// </summary>
        private void Control_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Image2dViewControl control = sender as Image2dViewControl;
            if (control != null)
            {
                SetActiveViewer(control);
            }
        }

        /// <summary>
        /// A right click makes the clicked viewer active unless some image viewer in the left grid
        /// has its context menu open. In that case the click belongs to the open menu and the
        /// active viewer stays the same.
        /// </summary>
        private void Control_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.leftGrid != null)
            {
                // make sure no context menu shown.
                foreach (object viewControl in this.leftGrid.Children)
                {
                    Image2dViewControl viewer = viewControl as Image2dViewControl;
                    if (viewer != null && viewer.ContextMenu.IsVisible)
                    {
                        return;
                    }
                }

                Image2dViewControl control = sender as Image2dViewControl;
                if (control != null)
                {
                    this.SetActiveViewer(control);
                }
            }
        }

        /// <summary>
        /// Entering the table sets the data display as focused again.
        /// </summary>
        private void TableControl_MouseEnter(object sender, MouseEventArgs e)
        {
            this.InternalViewer.DataSplitDisplayViewModel.IsFocused = true;
        }

        /// <summary>
        /// Loaded can fire more than once for the same control, so handlers are removed before they
        /// are added, which avoids duplicate subscriptions. The ROI layer and measurement loading
        /// notice run each time, followed by the time-line setup.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UnregisterViewerPropertyChangedEvents(this.InternalViewer);
            RegisterViewerPropertyChangedEvents(this.InternalViewer);

            this.InternalViewer.ImageSplitChannelViewModel.CreateRoiLayer();

            this.InternalViewer.PhysiologyMeasurementViewModel.OnViewControlLoaded();

            InitializeTimeLineView();
        }

        /// <summary>
        /// Only view-model subscriptions are removed here. The layout and the chart-to-view-model
        /// map stay in place for a later Loaded.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnregisterViewerPropertyChangedEvents(this.InternalViewer);
        }

        /// <summary>
        /// A double click inside the left column area, measured from the control's top-left corner
        /// using the left grid's size, switches between the single image chart layout and the
        /// paired multi-image layout. Any other mode goes to the single image chart layout. The
        /// event is marked handled even outside that area, so child controls never receive the
        /// double click.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.InternalViewer != null)
            {
                Point position = e.GetPosition(this);
                Rect rect = new Rect(0, 0, leftGrid.ActualWidth, leftGrid.ActualHeight);
                if (rect.Contains(position))
                {
                    // Setting ViewMode raises the ViewMode notification, which
                    // OnViewPropertyChanged answers by rebuilding the layout.
                    this.InternalViewer.ViewMode = this.InternalViewer.ViewMode == ImagePhysiologyViewMode.ImageChartViewMode ? ImagePhysiologyViewMode.MultiImageMultiChartViewMode : ImagePhysiologyViewMode.ImageChartViewMode;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Subscribes to the viewer's property changes, to the data display's property changes and
        /// selector events, and to selection changes on the time-line chart. The time-line chart is
        /// subscribed even when the viewer is null.
        /// </summary>
        private void RegisterViewerPropertyChangedEvents(ViewerBase viewer)
        {
            if (viewer != null)
            {
                viewer.PropertyChanged += new PropertyChangedEventHandler(this.OnViewPropertyChanged);
            }

            ImagePhysiologyViewModel viewer2 = viewer as ImagePhysiologyViewModel;
            if (viewer2 != null)
            {
                viewer2.DataSplitDisplayViewModel.PropertyChanged += new PropertyChangedEventHandler(this.OnDataSplitDisplayViewModelPropertyChanged);
                viewer2.DataSplitDisplayViewModel.TimeLineViewModel.ChannelItemSelectorChanged += new EventHandler<MetadataListItemSelectionEventArgs>(OnTimeLineViewModelChannelItemSelectorChanged);
                viewer2.DataSplitDisplayViewModel.TimeLineViewModel.SourceItemSelectorChanged += new EventHandler<MetadataListItemSelectionEventArgs>(OnTimeLineViewModelSourceItemSelectorChanged);
            }

            // The time-line chart belongs to this control, not to the viewer, so it is subscribed
            // regardless of which viewer is attached.
            this.timeLineViewControl.compositeChartControl.Chart.SelectionChanged += OnChartSelectionChanged;
        }

        /// <summary>
        /// Mirror of RegisterViewerPropertyChangedEvents. Removing a handler that is not attached
        /// does nothing, which lets OnLoaded call this every time before registering.
        /// </summary>
        private void UnregisterViewerPropertyChangedEvents(ViewerBase viewer)
        {
            if (viewer != null)
            {
                viewer.PropertyChanged -= new PropertyChangedEventHandler(this.OnViewPropertyChanged);
            }

            ImagePhysiologyViewModel viewer2 = viewer as ImagePhysiologyViewModel;
            if (viewer2 != null)
            {
                viewer2.DataSplitDisplayViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.OnDataSplitDisplayViewModelPropertyChanged);
                viewer2.DataSplitDisplayViewModel.TimeLineViewModel.ChannelItemSelectorChanged -= new EventHandler<MetadataListItemSelectionEventArgs>(OnTimeLineViewModelChannelItemSelectorChanged);
                viewer2.DataSplitDisplayViewModel.TimeLineViewModel.SourceItemSelectorChanged -= new EventHandler<MetadataListItemSelectionEventArgs>(OnTimeLineViewModelSourceItemSelectorChanged);
            }

            this.timeLineViewControl.compositeChartControl.Chart.SelectionChanged -= OnChartSelectionChanged;
        }

        /// <summary>
        /// Maps viewer notifications to actions: a view mode change rebuilds the layout, a
        /// CreateImageFromPhysiology change starts the export dialog, and a selected channel change
        /// updates plot visibility. Any other name does nothing.
        /// </summary>
        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.InternalViewer == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                // These names are listed only to make it explicit that they cause no work here.
                case "ImageViewer":
                case "SplitChannelView":
                case "Visual":
                case "Data":
                case "ArrangementSize":
                case "RowCount":
                    break;
                case "ViewMode":
                    RearrangeAndRefill();
                    break;
                case "CreateImageFromPhysiology":
                    ExportChartAndImage();
                    break;
                case "SelectedChannel":
                    OnSelectedChannelChanged();
                    break;
            }
        }

        /// <summary>
        /// Handles data display notifications. ChartData triggers a coalesced redraw, ShowTable
        /// toggles the table, ChartRefresh repaints every chart, and the three visibility flags
        /// update markers, the time-line split and the ratio rows. Senders that are not a
        /// DataSplitDisplayViewModel are ignored.
        /// </summary>
        private void OnDataSplitDisplayViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DataSplitDisplayViewModel viewModel = sender as DataSplitDisplayViewModel;
            if (viewModel == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "ChartData":
                    OnChartDataChanged(viewModel);
                    break;
                case "ShowTable":
                    ShowTableControl(viewModel.ShowTable);
                    break;
                case "ChartRefresh":
                    this.RefreshCharts();
                    break;
                case "IsMarkerSwitchVisible":
                    ShowMarkersSwitches(viewModel.IsMarkerSwitchVisible);
                    break;
                case "IsTimeLineViewVisible":
                    OnTimeLineViewVisibilityChanged(viewModel.IsTimeLineViewVisible);
                    break;
                case "IsRatioViewVisible":
                    OnRatioViewVisibilityChanged(viewModel.IsRatioViewVisible);
                    break;
            }
        }

        private void OnTimeLineViewVisibilityChanged(bool visible)
        {
            if (visible)
            {
                this.thisPhysioMainGrid.RowDefinitions[0].Height = new GridLength(0.7, GridUnitType.Star);
                this.thisPhysioMainGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Auto);
                this.thisPhysioMainGrid.RowDefinitions[2].Height = new GridLength(0.3, GridUnitType.Star);
            }
            else
            {
                this.thisPhysioMainGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                this.thisPhysioMainGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Auto);
                this.thisPhysioMainGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Auto);
            }
        }

        /// <summary>
        /// Shows or collapses the ratio image and ratio chart together with the splitter rows
        /// directly above them. Collapsed controls make their Auto-sized rows shrink to nothing.
        /// Showing them restores star height, and on the right side every content row goes back to
        /// weight 1. Finally the active image viewer is chosen again for the current view mode.
        /// </summary>
        private void OnRatioViewVisibilityChanged(bool visible)
        {
            // controls
            if (this.ratioImageViewControl != null)
            {
                // In the layouts built here the ratio row is always a content row at index 2 or
                // higher, so row - 1 is the splitter row just above it.
                int row = Grid.GetRow(this.ratioImageViewControl);
                if (row >= 0 && row < this.leftGrid.RowDefinitions.Count)
                {
                    if (visible)
                    {
                        UIElement gridSplitter = GetGridSplitterAboveRatioView(this.leftGrid, row);
                        if (gridSplitter != null)
                        {
                            gridSplitter.Visibility = Visibility.Visible;
                        }

                        this.ratioImageViewControl.Visibility = Visibility.Visible;
                        // The splitter row becomes Auto again and the ratio row goes back to one
                        // star, equal to the default weight of other rows.
                        this.leftGrid.RowDefinitions[row - 1].Height = new GridLength(1, GridUnitType.Auto);
                        this.leftGrid.RowDefinitions[row].Height = new GridLength(1, GridUnitType.Star);
                    }
                    else
                    {
                        UIElement gridSplitter = GetGridSplitterAboveRatioView(this.leftGrid, row);
                        if (gridSplitter != null)
                        {
                            gridSplitter.Visibility = Visibility.Collapsed;
                        }

                        this.ratioImageViewControl.Visibility = Visibility.Collapsed;
                        // Setting both rows to Auto after collapsing the control and splitter
                        // gives the freed height to the remaining star rows.
                        this.leftGrid.RowDefinitions[row - 1].Height = new GridLength(0, GridUnitType.Auto);
                        this.leftGrid.RowDefinitions[row].Height = new GridLength(0, GridUnitType.Auto);
                    }
                }
            }

            if (this.ratioChartControl != null)
            {
                int row = Grid.GetRow(this.ratioChartControl);
                if (row >= 0 && row < this.rightGrid.RowDefinitions.Count)
                {
                    if (visible)
                    {
                        this.ratioChartControl.Visibility = Visibility.Visible;
                        UIElement gridSplitter = GetGridSplitterAboveRatioView(this.rightGrid, row);
                        if (gridSplitter != null)
                        {
                            gridSplitter.Visibility = Visibility.Visible;
                        }

                        this.rightGrid.RowDefinitions[row - 1].Height = new GridLength(1, GridUnitType.Auto);
                        this.rightGrid.RowDefinitions[row].Height = new GridLength(1, GridUnitType.Star);

                        // change other row items Height to star, for the spliter.
                        for (int i = 0; i < this.rightGrid.RowDefinitions.Count; ++i)
                        {
                            // Even indices are the content rows. Resetting all of them to one star
                            // after the ratio chart returns discards sizes dragged with the
                            // splitters and gives every chart an equal share.
                            if (i % 2 == 0)
                            {
                                this.rightGrid.RowDefinitions[i].Height = new GridLength(1, GridUnitType.Star);
                            }
                        }
                    }
                    else
                    {
                        this.ratioChartControl.Visibility = Visibility.Collapsed;
                        UIElement gridSplitter = GetGridSplitterAboveRatioView(this.rightGrid, row);
                        if (gridSplitter != null)
                        {
                            gridSplitter.Visibility = Visibility.Collapsed;
                        }

                        this.rightGrid.RowDefinitions[row - 1].Height = new GridLength(0, GridUnitType.Auto);
                        this.rightGrid.RowDefinitions[row].Height = new GridLength(0, GridUnitType.Auto);
                    }
                }
            }

            // The active viewer is chosen again after a visibility change, because the ratio image
            // viewer may have just been shown or hidden.
            this.InternalViewer.ImageSplitChannelViewModel.SetActiveImageViewerBasedOnViewMode(this.InternalViewer.ViewMode);
        }

        /// <summary>
        /// Returns the first GridSplitter in the row right above the given row, or null if there is
        /// none. Only splitters are checked, so a content control sitting in that row is never
        /// returned.
        /// </summary>
        private UIElement GetGridSplitterAboveRatioView(Grid grid, int ratioViewRowId)
        {
            if (grid.Children == null)
            {
                return null;
            }

            foreach (UIElement element in grid.Children)
            {
                if (element is GridSplitter)
                {
                    int row = Grid.GetRow(element);
                    if (row == ratioViewRowId - 1)
                    {
                        return element;
                    }
                }
            }

            return null;
        }

        private void OnTimeLineViewModelChannelItemSelectorChanged(object sender, MetadataListItemSelectionEventArgs e)
        {
            // The selector change is handled later on the dispatcher rather than inside the event,
            // so the selector's own update finishes before the time-line chart reads the
            // selection.
            this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() => this.ShowSelectedChannelChart(e.SelectorItem)));
        }

        /// <summary>
        /// Applies a channel selection to the time-line chart's series visibility, and repaints
        /// only when a visibility actually changed. The axis scaling type is reapplied in either
        /// case. It returns quietly when the selector, chart or plot settings are not yet there.
        /// </summary>
        private void ShowSelectedChannelChart(MetadataListItemSelector channelItemSelector)
        {
            if (channelItemSelector == null || this.timeLineViewControl.compositeChartControl.Chart == null || this.timeLineViewControl.compositeChartControl.Chart.ChartPlotSettingsCollection == null)
            {
                return;
            }

            // Returns true only when at least one series changed visibility, so an unchanged
            // selection causes no repaint.
            bool visibilityChanged = this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SetChannelDataSeriesVisibility(
                this.timeLineViewControl.compositeChartControl.Chart.ChartPlotSettingsCollection,
                channelItemSelector);

            if (visibilityChanged)
            {
                this.timeLineViewControl.compositeChartControl.Chart.OnPropertyChanged("NeedsRefresh");
            }

            this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SetAxisScalingType();
        }

        /// <summary>
        /// Checks the selector and chart before deferring the work to the dispatcher, so a null
        /// selector or an unbuilt chart schedules nothing.
        /// </summary>
        private void OnTimeLineViewModelSourceItemSelectorChanged(object sender, MetadataListItemSelectionEventArgs e)
        {
            if (e.SelectorItem == null || this.timeLineViewControl.compositeChartControl.Chart == null || this.timeLineViewControl.compositeChartControl.Chart.ChartPlotSettingsCollection == null)
            {
                return;
            }

            this.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() => this.RearrangeTimeLineViewCharts(e.SelectorItem)));
        }

        /// <summary>
        /// Applies a source selection to the time-line chart. When the selected source has no
        /// series in the chart, the chart source is rebuilt, the data reprocessed, axis ranges and
        /// visibility reset and the chart repainted. If the pure-value source is chosen while FWHM
        /// is also selected, the source is rebuilt before visibility is applied. Otherwise only
        /// visibility changes.
        /// </summary>
        private void RearrangeTimeLineViewCharts(MetadataListItemSelector selectorItem)
        {
            // the ratio visibility has been changed, draw all series again.
            if (!this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.IsSourceDataSeriesInChart(
                this.timeLineViewControl.compositeChartControl.Chart.ChartPlotSettingsCollection,
                selectorItem))
            {
                // Rebuilding the source must come before ProcessChartableData, so the chart
                // processes the new series set. Axis range and visibility are applied afterwards,
                // to the plot settings that processing produced.
                this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.RearrangeChartSource();

                this.timeLineViewControl.compositeChartControl.Chart.ProcessChartableData();

                this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SetChartAxisRange(this.timeLineViewControl.compositeChartControl.Chart);
                this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SetSourceDataSeriesVisibility(this.timeLineViewControl.compositeChartControl.Chart.ChartPlotSettingsCollection);

                this.timeLineViewControl.compositeChartControl.Chart.OnPropertyChanged("NeedsRefresh");

                return;
            }

            bool viewRearranged = false;
            // This case rebuilds the source even though the series is already present, and it
            // forces a repaint through viewRearranged even when no visibility changed.
            if (selectorItem.Id == PhysiologyChartDataSource.PureValue.ToString() && this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.IsSourceItemSelected(PhysiologyChartDataSource.FWHM))
            {
                this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.RearrangeChartSource();

                this.timeLineViewControl.compositeChartControl.Chart.ProcessChartableData();

                viewRearranged = true;
            }

            bool visibilityChanged = this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SetSourceDataSeriesVisibility(
                this.timeLineViewControl.compositeChartControl.Chart.ChartPlotSettingsCollection,
                selectorItem);

            // A single repaint covers both a source rebuild and a visibility change.
            if (visibilityChanged || viewRearranged)
            {
                this.timeLineViewControl.compositeChartControl.Chart.OnPropertyChanged("NeedsRefresh");
            }
        }

        /// <summary>
        /// Sets the current table's visibility. It does nothing when no table layout has been built
        /// yet.
        /// </summary>
        private void ShowTableControl(bool shown)
        {
            if (this.tableControl != null)
            {
                this.tableControl.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Asks the time-line chart and every chart mapped in the current layout to repaint. Data
        /// is not reprocessed here, unlike InvalidateDataDisplay.
        /// </summary>
        private void RefreshCharts()
        {
            this.timeLineViewControl.compositeChartControl.Chart.OnPropertyChanged("NeedsRefresh");

            foreach (MeasurementChartViewModel viewModel in this.InternalViewer.DataSplitDisplayViewModel.ChartViewModels)
            {
                if (this.chartViewControlDir.ContainsKey(viewModel))
                {
                    this.chartViewControlDir[viewModel].Chart.OnPropertyChanged("NeedsRefresh");
                }
            }
        }

        /// <summary>
        /// Schedules one redraw at Background priority, so queued input and rendering run first,
        /// and remembers the operation. The counter is reset after scheduling, so only
        /// notifications arriving from now on call for a follow-up redraw.
        /// </summary>
        private void InvokeDateDisplayUpdate(DataSplitDisplayViewModel dataSplitDisplayViewModel)
        {
            this.lastDataDisplayInvalidation =
                Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() => this.InvalidateDataDisplay(dataSplitDisplayViewModel)), DispatcherPriority.Background);

            // Each scheduled operation gets its own completion handler, and that handler removes
            // itself when it runs.
            this.lastDataDisplayInvalidation.Completed += new EventHandler(this.OnDispatcherOperationCompleted);

            // reset counter
            this.dataDisplayUpdateCount = 0;
        }

        /// <summary>
        /// Coalesces ChartData notifications: only the first schedules a redraw, and later ones
        /// just raise the counter while that redraw is outstanding. For example, five notifications
        /// in a burst schedule one redraw with the count reset to 0. The other four raise it to 4,
        /// so exactly one more redraw runs when the first completes.
        /// </summary>
        private void OnChartDataChanged(DataSplitDisplayViewModel dataSplitDisplayViewModel)
        {
            this.dataDisplayUpdateCount++;

            if (this.lastDataDisplayInvalidation == null)
            {
                InvokeDateDisplayUpdate(dataSplitDisplayViewModel);
            }
        }

        /// <summary>
        /// After a redraw finishes, another is scheduled if notifications arrived in the meantime.
        /// Otherwise the pending operation is cleared, so the next ChartData notification schedules
        /// again. The follow-up uses the viewer's current data display model, not the sender of the
        /// earlier notification.
        /// </summary>
        private void OnDispatcherOperationCompleted(object sender, EventArgs e)
        {
            DispatcherOperation operation = sender as DispatcherOperation;
            if (operation != null)
            {
                operation.Completed -= OnDispatcherOperationCompleted;
            }

            if (this.dataDisplayUpdateCount > 0)
            {
                this.InvokeDateDisplayUpdate(this.InternalViewer.DataSplitDisplayViewModel);
            }
            else
            {
                this.lastDataDisplayInvalidation = null;
            }
        }

        /// <summary>
        /// Redraws all mapped charts with new data. Each chart view model's X-axis start is reset
        /// from its source, its chart reprocesses data, line settings are reapplied and a repaint
        /// is requested. The selected ROI list is then reassigned and the time-line chart updated.
        /// Chart view models without a control in the current layout only get the X-axis reset.
        /// </summary>
        private void InvalidateDataDisplay(DataSplitDisplayViewModel dataSplitDisplayViewModel)
        {
            if (dataSplitDisplayViewModel == null)
            {
                return;
            }

            TimingSection timingSection = new TimingSection(this, 2, "InvalidateDataDisplay");

            foreach (MeasurementChartViewModel viewModel in dataSplitDisplayViewModel.ChartViewModels)
            {
                // The X-axis start is reset for every chart view model, including ones not shown
                // in the current layout.
                viewModel.XAxisValueFrom = viewModel.XAxisValueSource;

                if (this.chartViewControlDir.ContainsKey(viewModel))
                {
                    this.chartViewControlDir[viewModel].Chart.ProcessChartableData();
                    this.SetChartPlotSettings(viewModel);

                    this.chartViewControlDir[viewModel].Chart.OnPropertyChanged("NeedsRefresh");
                }
            }

            // Assigns a new list holding the same ROI IDs, so the property receives a different
            // instance than the one it already holds. Nothing is reassigned when the list is null
            // or empty.
            if (dataSplitDisplayViewModel.ChartSettingsViewModel.SelectedRoisId != null && dataSplitDisplayViewModel.ChartSettingsViewModel.SelectedRoisId.Count > 0)
            {
                List<string> selectedRoiList = dataSplitDisplayViewModel.ChartSettingsViewModel.SelectedRoisId;
                dataSplitDisplayViewModel.ChartSettingsViewModel.SelectedRoisId = new List<string>(selectedRoiList);
            }

            TimingSection timingSection2 = new TimingSection(this, 6, "this.UpdateTimeLineView");
            this.UpdateTimeLineView(dataSplitDisplayViewModel);
            timingSection2.Stop();

            timingSection.Stop();
        }

        /// <summary>
        /// Applies left Y-axis ranges only when the shared settings use automatic scaling and
        /// range setting is enabled. Events are frozen while the data display works out the ranges.
        /// Each mapped chart then gets the new minimum and maximum, but only when they differ from
        /// its current values, which avoids needless axis updates.
        /// </summary>
        private void SetChartsAxisRange(DataSplitDisplayViewModel dataSplitDisplayViewModel)
        {
            if (dataSplitDisplayViewModel == null || dataSplitDisplayViewModel.ChartSettingsViewModel.YAxisLeftScalingType != AxisScalingType.Auto || !dataSplitDisplayViewModel.IsAxisRangeSettingEnabled)
            {
                return;
            }

            TimingSection timingSection = new TimingSection(this, 1, "SetChartsAxisRange");

            // Freezing stops settings notifications from firing for each intermediate value while
            // ranges are set. Unfreezing right after lets later changes notify again.
            dataSplitDisplayViewModel.ChartSettingsViewModel.FreezeEvents(true);
            dataSplitDisplayViewModel.SetYAxisRange();
            dataSplitDisplayViewModel.ChartSettingsViewModel.FreezeEvents(false);
            foreach (MeasurementChartViewModel viewModel in dataSplitDisplayViewModel.ChartViewModels)
            {
                if (this.chartViewControlDir.ContainsKey(viewModel))
                {
                    // Comparing against double.Epsilon means only values that differ at all are
                    // written. Equal values leave the axis untouched.
                    if (System.Math.Abs(this.chartViewControlDir[viewModel].Chart.YAxisLeft.MinValue - viewModel.ChartSettingsViewModel.YAxisLeftMinValue) > double.Epsilon)
                    {
                        this.chartViewControlDir[viewModel].Chart.YAxisLeft.MinValue = viewModel.ChartSettingsViewModel.YAxisLeftMinValue;
                    }

                    if (System.Math.Abs(this.chartViewControlDir[viewModel].Chart.YAxisLeft.MaxValue - viewModel.ChartSettingsViewModel.YAxisLeftMaxValue) > double.Epsilon)
                    {
                        this.chartViewControlDir[viewModel].Chart.YAxisLeft.MaxValue = viewModel.ChartSettingsViewModel.YAxisLeftMaxValue;
                    }
                }
            }

            timingSection.Stop();
        }

        /// <summary>
        /// Sets up the time-line chart after its data changes: no legend, a localized "Time (unit)"
        /// X caption, processed data, no line markers, channel-based series visibility, the axis
        /// range and the time-line parameters. During a running experiment the time-line can follow
        /// the acquisition position. Otherwise the chart is repainted explicitly.
        /// </summary>
        private void UpdateTimeLineView(DataSplitDisplayViewModel dataSplitDisplayViewModel)
        {
            this.timeLineViewControl.compositeChartControl.Chart.ShowLegend = false;
            this.timeLineViewControl.compositeChartControl.Chart.XAxis.AxisCaption = true;
            // The unit comes from the shared chart settings, so the caption changes when the
            // X-axis unit setting changes.
            this.timeLineViewControl.compositeChartControl.Chart.XAxis.AxisCaptionText = Localizer.Instance.GetString("S_Time", "Time") + " (" + dataSplitDisplayViewModel.ChartSettingsViewModel.XAxisUnit.ToLocalizedString() + ")";

            // arrange according to ChartDataCalculateXAxisSource
            this.timeLineViewControl.compositeChartControl.Chart.ProcessChartableData();

            TimingSection timingSection = new TimingSection(this, 3, "UpdateTimeLineView");
            PlotSettingsCollection plotSettings = this.timeLineViewControl.compositeChartControl.Chart.ChartPlotSettingsCollection;
            foreach (PlotSettings p in plotSettings)
            {
                LinePlotSettings plotSetting = p as LinePlotSettings;
                if (plotSetting != null)
                {
                    plotSetting.ShowMarker = false;
                }
            }

            // Visibility is applied after ProcessChartableData, because processing produces the
            // plot settings being changed here.
            dataSplitDisplayViewModel.TimeLineViewModel.SetChannelDataSeriesVisibility(plotSettings);

            this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SetChartAxisRange(this.timeLineViewControl.compositeChartControl.Chart);

            bool experimentRunning = false;
            // A running experiment skips the explicit repaint here. The position update when
            // following acquisition and the time-line parameters set below are left to update the
            // display.
            if (ExperimentHelper.IsExperimentRunning(this.InternalViewer.Data as CyriTix.ImageDocument))
            {
                experimentRunning = true;

                if (dataSplitDisplayViewModel.FollowAcquisition)
                {
                    this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SetCurrentTimeLinePosition();
                }
            }
            else
            {
                this.timeLineViewControl.compositeChartControl.Chart.OnPropertyChanged("NeedsRefresh");
            }

            this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SetTimeLineParameters(experimentRunning);

            // different from the ImageChart
            this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SetAxisScalingType();
            timingSection.Stop();
        }

        /// <summary>
        /// Prepares the time-line chart when the control loads. Existing composite data is pushed
        /// in and laid out. Selector options are disabled when there is nothing behind them: the
        /// pure-value source and all channels when no time-series measurements are stored, and AUC
        /// and FWHM when no feature measurements are stored.
        /// </summary>
        private void InitializeTimeLineView()
        {
            MeasurementChartViewModel timeLineChartViewModel = this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.CompositeChartViewModel;
            // Series data is pushed only when the composite chart already has series. An empty
            // chart waits for the first ChartData notification.
            if (timeLineChartViewModel.ChartData.DataSeriesCollection != null && timeLineChartViewModel.ChartData.DataSeriesCollection.Count > 0)
            {
                timeLineChartViewModel.RaisePropertyChanged("ChartData");
                this.UpdateTimeLineView(this.InternalViewer.DataSplitDisplayViewModel);
            }

            MeasurementDataProvider measurementDataProvider = this.InternalViewer.PhysiologyMeasurementViewModel.PhysiologyMeasurementOperator.MeasurementData;
            if (measurementDataProvider.TimeSeriesMeasurementsStorage == null
                || measurementDataProvider.TimeSeriesMeasurementsStorage.ChannelRoisMeasurements.Count == 0)
            {
                // disable transform option.
                foreach (MetadataListItemSelector selector in this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SourceItemSelectors)
                {
                    if (selector.Id == PhysiologyChartDataSource.PureValue.ToString())
                    {
                        selector.IsEnabled = false;
                    }
                }

                // disable channel options.
                foreach (MetadataListItemSelector selector in this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.ChannelItemSelectors)
                {
                    selector.IsEnabled = false;
                }
            }

            // Checked separately from the time-series storage, so AUC and FWHM can be disabled
            // while channel options stay enabled, or the other way round.
            if (measurementDataProvider.ExtraFeatureMeasurementsStorage == null
                || measurementDataProvider.ExtraFeatureMeasurementsStorage.FeatureMeasurements.Count == 0)
            {
                // disable auc fwhm option.
                foreach (MetadataListItemSelector selector in this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.SourceItemSelectors)
                {
                    if (selector.Id == PhysiologyChartDataSource.AUC.ToString()
                        || selector.Id == PhysiologyChartDataSource.FWHM.ToString())
                    {
                        selector.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// The table binds to the data display model and sets data focus when the mouse enters it.
        /// The channel count parameter is not used in building it.
        /// </summary>
        private UserControl CreateTableControl(int channelCount)
        {
            PhysiologyDataTableControl tableControl = new PhysiologyDataTableControl();
            tableControl.DataContext = this.InternalViewer.DataSplitDisplayViewModel;
            tableControl.MouseEnter += new MouseEventHandler(this.TableControl_MouseEnter);

            return tableControl;
        }

        /// <summary>
        /// Creates a chart control for the given view model. SetDataBinding also records it in the
        /// chart map, replacing any earlier control for the same view model.
        /// </summary>
        private UserControl CreateChartControl(MeasurementChartViewModel chartViewModel)
        {
            PhysiologyChartControl chartControl = new PhysiologyChartControl();

            SetDataBinding(chartControl, chartViewModel);

            return chartControl;
        }

        /// <summary>
        /// Picks the chart view model by position, and any index outside the list falls back to the
        /// last entry. For example, with 3 chart view models, index 5 or -1 uses
        /// ChartViewModels[2].
        /// </summary>
        private UserControl CreateChartControl(int channelIndex)
        {
            int count = this.InternalViewer.DataSplitDisplayViewModel.ChartViewModels.Count;

            PhysiologyChartControl chartControl = new PhysiologyChartControl();

            MeasurementChartViewModel chartViewModel = null;
            if (channelIndex >= 0 && channelIndex < count)
            {
                chartViewModel = this.InternalViewer.DataSplitDisplayViewModel.ChartViewModels[channelIndex];
            }
            else
            {
                // ratio view is the last one
                chartViewModel = this.InternalViewer.DataSplitDisplayViewModel.ChartViewModels[count - 1];
            }

            SetDataBinding(chartControl, chartViewModel);

            return chartControl;
        }

        /// <summary>
        /// Records the control in the chart map, then binds it to its view model. The chart data,
        /// scaling types, captions, axis visibility and time-line state all come from the view
        /// model and its chart settings. The selection handler is attached so clicks on this chart
        /// update the shared selection state.
        /// </summary>
        private void SetDataBinding(PhysiologyChartControl chartControl, MeasurementChartViewModel chartViewModel)
        {
            this.chartViewControlDir[chartViewModel] = chartControl;

            // The left Y-axis labels are turned by -90 degrees on every chart created here.
            chartControl.Chart.YAxisLeft.LabelsOrientation = -90;

            // A binding with a Source and no path gives the whole view model as the Viewer value.
            Binding viewModelBinding = new Binding();
            viewModelBinding.Source = chartViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.ViewerProperty, viewModelBinding);

            Binding dataBinding = new Binding("ChartData");
            dataBinding.Source = chartViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.ChartDataProperty, dataBinding);

            Binding axisBindingXAxisScalingType = new Binding("XAxisScalingType");
            axisBindingXAxisScalingType.Source = chartViewModel.ChartSettingsViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.XAxisScalingTypeProperty, axisBindingXAxisScalingType);

            Binding axisBindingYAxisLeftScalingType = new Binding("YAxisLeftScalingType");
            axisBindingYAxisLeftScalingType.Source = chartViewModel.ChartSettingsViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.YAxisLeftScalingTypeProperty, axisBindingYAxisLeftScalingType);

            Binding axisBindingYAxisRightScalingType = new Binding("YAxisRightScalingType");
            axisBindingYAxisRightScalingType.Source = chartViewModel.ChartSettingsViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.YAxisRightScalingTypeProperty, axisBindingYAxisRightScalingType);

            Binding axisBindingXAxisCaption = new Binding("XAxisCaption");
            axisBindingXAxisCaption.Source = chartViewModel.ChartSettingsViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.XAxisCaptionProperty, axisBindingXAxisCaption);

            Binding axisBindingYAxisLeftCaption = new Binding("YAxisLeftCaption");
            axisBindingYAxisLeftCaption.Source = chartViewModel.ChartSettingsViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.YAxisLeftCaptionProperty, axisBindingYAxisLeftCaption);

            Binding axisBindingYAxisRightCaption = new Binding("YAxisRightCaption");
            axisBindingYAxisRightCaption.Source = chartViewModel.ChartSettingsViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.YAxisRightCaptionProperty, axisBindingYAxisRightCaption);

            Binding axisBindingYAxisLeftVisible = new Binding("YAxisLeftVisible");
            axisBindingYAxisLeftVisible.Source = chartViewModel.ChartSettingsViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.YAxisLeftVisibleProperty, axisBindingYAxisLeftVisible);

            Binding axisBindingYAxisRightVisible = new Binding("YAxisRightVisible");
            axisBindingYAxisRightVisible.Source = chartViewModel.ChartSettingsViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.YAxisRightVisibleProperty, axisBindingYAxisRightVisible);

            Binding axisBindingTimeLinePosition = new Binding("TimeLinePosition");
            axisBindingTimeLinePosition.Source = chartViewModel.ChartSettingsViewModel;
            // OneWayToSource means the time-line position dragged in the chart is written to the
            // settings. The setting never moves the chart's time-line.
            axisBindingTimeLinePosition.Mode = BindingMode.OneWayToSource;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.TimeLinePositionProperty, axisBindingTimeLinePosition);

            Binding axisBindingIsTimeLineEnabled = new Binding("IsTimeLineEnabled");
            axisBindingIsTimeLineEnabled.Source = chartViewModel.ChartSettingsViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.IsTimeLineEnabledProperty, axisBindingIsTimeLineEnabled);

            Binding axisBindingIsTimeLineMoving = new Binding("IsTimeLineMoving");
            axisBindingIsTimeLineMoving.Source = chartViewModel.ChartSettingsViewModel;
            BindingOperations.SetBinding(chartControl, PhysiologyChartControl.IsTimeLineMovingProperty, axisBindingIsTimeLineMoving);

            chartControl.Chart.SelectionChanged += new ChartSelectionChangedEventHandler(OnChartSelectionChanged);
        }

        /// <summary>
        /// Handles clicks on any chart, including the time-line chart. A plot click collects the
        /// keys of all selected plots in that chart. An axis click loads tick settings from the
        /// axis, clears the axis selection on every other chart and makes this chart's settings
        /// active. Anything else falls back to the shared settings. The selected plot keys are then
        /// synced with the ROI selection.
        /// </summary>
        private void OnChartSelectionChanged(object sender, ChartSelectionChangedEventArgs e)
        {
            Chart chart = sender as Chart;
            if (chart == null)
            {
                return;
            }

            bool bActiveChartSettingModelSetted = false;
            // The clicked area is stored before branching, so every click type updates it,
            // including a click on no plot or axis.
            this.InternalViewer.DataSplitDisplayViewModel.ChartSettingsViewModel.SelectedChartArea = e.Type;

            // found the plot selection
            List<string> newSelectedPlot = new List<string>();
            // Keys are added once each, so two plot settings with the same key give one entry.
            if (e.Selection is PlotSettings)
            {
                PlotSettingsCollection plotCollections = chart.GetPlotSettingsCollection();
                foreach (PlotSettings p in plotCollections)
                {
                    if (p.Selected && !newSelectedPlot.Contains(p.Key))
                    {
                        newSelectedPlot.Add(p.Key);
                    }
                }
            }
            else if (e.Type == ChartSensitiveArea.YAxisLeftArea
                || e.Type == ChartSensitiveArea.YAxisRightArea
                || e.Type == ChartSensitiveArea.XAxisBottomArea)
            {
                // set current axis for tick setting.
                OrdinateAxis axis = e.Selection as OrdinateAxis;
                // Only an OrdinateAxis selection provides the range for tick settings. Otherwise
                // the tick settings stay unchanged, but the other steps below still run.
                if (axis != null)
                {
                    this.InternalViewer.DataSplitDisplayViewModel.ChartSettingsViewModel.SetTickSettings(axis.MinValue, axis.MaxValue);
                }

                // clear state of timeline chart and other charts
                if (this.timeLineViewControl.compositeChartControl.Chart != chart)
                {
                    // The time-line chart is cleared only when it is not the clicked chart. Its
                    // time-line is flagged as changed so the cleared state is drawn on the next
                    // render.
                    this.timeLineViewControl.compositeChartControl.Chart.SelectedSensitiveArea = ChartSensitiveArea.None;
                    this.timeLineViewControl.compositeChartControl.Chart.TimelinePhysiology.IsChanged = true;

                    // draw the sele state
                    this.timeLineViewControl.compositeChartControl.InvalidateVisual();
                }

                // Every item in chartControls is a PhysiologyChartControl created by
                // CreateChartControl, so the typed loop matches the list's contents.
                foreach (PhysiologyChartControl chartControl in this.chartControls)
                {
                    if (chartControl.Chart != chart)
                    {
                        chartControl.Chart.SelectedSensitiveArea = ChartSensitiveArea.None;

                        // draw the sele state
                        chartControl.InvalidateVisual();
                    }
                }

                // After an axis click, the settings panel edits the clicked chart's own settings
                // instead of the shared ones.
                this.SetActiveChartSettingViewModel(chart);
                bActiveChartSettingModelSetted = true;
            }

            if (!bActiveChartSettingModelSetted)
            {
                this.InternalViewer.DataSplitDisplayViewModel.ActiveChartSettingsViewModel = this.InternalViewer.DataSplitDisplayViewModel.ChartSettingsViewModel;
            }

            // Runs for every click. When the click was not on a plot, the list passed is empty.
            this.InternalViewer.PhysiologyMeasurementViewModel.SyncSelectedChartsWithRois(newSelectedPlot);

            // sync list. no need to notify changed
            PlotSettingsCollection plots = chart.GetPlotSettingsCollection();
            // Marks matching plots selected directly on the chart's plot settings, so the chart
            // shows the same selection that was just synced.
            foreach (PlotSettings p in plots)
            {
                if (newSelectedPlot.Contains(p.Key))
                {
                    p.Selected = true;
                }
            }
        }

        /// <summary>
        /// Finds the view model whose control shows the given chart and makes its settings active.
        /// The time-line composite settings are used when the chart is the time-line chart. Any
        /// other chart leaves the active settings unchanged.
        /// </summary>
        private void SetActiveChartSettingViewModel(Chart activeChart)
        {
            bool found = false;
            foreach (MeasurementChartViewModel viewModel in this.chartViewControlDir.Keys)
            {
                if (this.chartViewControlDir[viewModel].Chart == activeChart)
                {
                    found = true;
                    this.InternalViewer.DataSplitDisplayViewModel.ActiveChartSettingsViewModel = viewModel.ChartSettingsViewModel;
                    break;
                }
            }

            // The time-line chart is not in the chart map, so it needs this separate check.
            if (!found && this.timeLineViewControl.compositeChartControl.Chart == activeChart)
            {
                this.InternalViewer.DataSplitDisplayViewModel.ActiveChartSettingsViewModel = this.InternalViewer.DataSplitDisplayViewModel.TimeLineViewModel.CompositeChartViewModel.ChartSettingsViewModel;
            }
        }

        /// <summary>
        /// Sets the marker shape index from the view model on every line plot and hides its
        /// markers. Other plot types are left as they are. The view model must have an entry in the
        /// chart map, which InvalidateDataDisplay checks before calling.
        /// </summary>
        private void SetChartPlotSettings(MeasurementChartViewModel chartViewModel)
        {
            TimingSection timingSection = new TimingSection(this, 4, "SetChartPlotSettings");

            PlotSettingsCollection plots = this.chartViewControlDir[chartViewModel].Chart.GetPlotSettingsCollection();
            foreach (PlotSettings p in plots)
            {
                LinePlotSettings settings = p as LinePlotSettings;
                if (settings != null)
                {
                    settings.SelectedMarkTypeForm = (int)chartViewModel.MarkerType;
                    settings.ShowMarker = false;
                }
            }

            timingSection.Stop();
        }

        /// <summary>
        /// Works only when the merged image viewer is active in one of the single-image chart
        /// layouts. It hides every composite chart plot, then shows plots whose name starts with
        /// the localized name of a selected display channel. The localized name is looked up under
        /// "S_" plus the channel name, falling back to the channel name itself. If the composite
        /// chart has no control or no plot settings yet, nothing happens.
        /// </summary>
        private void OnSelectedChannelChanged()
        {
            if (this.InternalViewer.ImageSplitChannelViewModel.ActiveImageViewer == this.InternalViewer.ImageSplitChannelViewModel.MergedImageViewer
                && (this.InternalViewer.ViewMode == ImagePhysiologyViewMode.ImageChartViewMode ||
                 this.InternalViewer.ViewMode == ImagePhysiologyViewMode.ImageChartTableViewMode))
            {
                Zenlelio.Micro.Data.PhysiologyChart physiologyChart = null;

                // A chart with no plot settings has not been rendered yet, so there is nothing to
                // show or hide.
                if (this.chartViewControlDir.ContainsKey(this.InternalViewer.DataSplitDisplayViewModel.CompositeChartViewModel))
                {
                    physiologyChart = this.chartViewControlDir[this.InternalViewer.DataSplitDisplayViewModel.CompositeChartViewModel].Chart;

                    // before rendering
                    if (physiologyChart.ChartPlotSettingsCollection == null
                        || physiologyChart.ChartPlotSettingsCollection.Count == 0)
                    {
                        return;
                    }
                }

                if (physiologyChart == null)
                {
                    return;
                }

                CyriTix.View.DisplaySetting displaySetting = this.InternalViewer.ImageSplitChannelViewModel.ActiveImageViewer.DisplaySetting;

                // Every plot is hidden first, so any plot whose name matches no selected channel
                // stays hidden.
                foreach (PlotSettings plotSettings in physiologyChart.ChartPlotSettingsCollection)
                {
                    plotSettings.Visible = false;
                }

                foreach (CyriTix.View.ChannelSetting channelSettings in displaySetting.Channels)
                {
                    if (channelSettings.IsSelected)
                    {
                        string plotCaption = Localizer.Instance.GetString("S_" + channelSettings.Name, channelSettings.Name);

                        foreach (PlotSettings plotSettings in physiologyChart.ChartPlotSettingsCollection)
                        {
                            // Prefix matching lets several plots for one channel, such as one per
                            // ROI, all follow that channel's selection.
                            if (!string.IsNullOrEmpty(plotSettings.Name) && plotSettings.Name.StartsWith(plotCaption))
                            {
                                plotSettings.Visible = true;
                            }
                        }
                    }
                }

                // One repaint is requested after all visibility changes, not one per plot.
                physiologyChart.OnPropertyChanged("NeedsRefresh");
            }
        }

        #region export chart

        // export ZedRatio image and Ratio chart
        private void ExportChartAndImage()
        {
            // Asks for a target file and exports in the matching format. The filter list leaves
            // out BMP and JPEG in transparent-background mode, so that mode offers only TIF, PNG
            // and XPS. An unrecognized extension or a cancelled dialog saves nothing.
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();

            Zenlelio.Micro.Utilities.CommonFileDialogFilterCollection collection = new Zenlelio.Micro.Utilities.CommonFileDialogFilterCollection();
            if (!this.InternalViewer.CreateImageFromPhysiology.Equals(ImageCreationMode.OnlyChartTransparent))
            {
                collection.Add(new Zenlelio.Micro.Utilities.CommonFileDialogFilter("Windows Bitmap", "*.bmp"));
                collection.Add(new Zenlelio.Micro.Utilities.CommonFileDialogFilter("JPEG files", "*.jpg"));
            }

            collection.Add(new Zenlelio.Micro.Utilities.CommonFileDialogFilter("Tagged Image Files", "*.tif"));
            collection.Add(new Zenlelio.Micro.Utilities.CommonFileDialogFilter("Portable Network Graphics", "*.png"));
            collection.Add(new Zenlelio.Micro.Utilities.CommonFileDialogFilter("XML Paper Specification", "*.xps"));

            saveFileDialog1.Filter = collection.ToString();
            saveFileDialog1.FilterIndex = 0;

            if (saveFileDialog1.ShowDialog(Application.Current.MainWindow, "ImagePath") == true)
            {
                string filename = saveFileDialog1.FileName;

                // DirectoryInfo is used only to read the extension of the chosen path; no
                // directory is created or accessed.
                System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(filename);
                string fileExtension = info.Extension;

                bool isVectorFormat = false;
                // Every raster extension goes to the same bitmap path, and only XPS goes to the
                // vector writer.
                switch (fileExtension.ToLowerInvariant())
                {
                    case ".bmp":
                        break;
                    case ".jpg":
                        break;
                    case ".tif":
                        break;
                    case ".png":
                        break;
                    case ".xps":
                        isVectorFormat = true;
                        break;
                    default:
                        return;
                }

                if (!isVectorFormat)
                {
                    // save to the image with default filename.ext
                    this.SaveChartAndImage(filename);
                }
                else
                {
                    this.SaveChartAndImageToXPS(filename);
                }
            }
        }

        /// <summary>
        /// Renders the capture element to a bitmap at its current size, then saves it. Transparent
        /// mode goes through SaveTransparentImage and every other mode through
        /// ImageDocument.SaveAs. Afterwards the element is placed back at its original offset and
        /// the table is shown again. RepaintForImageCapture must run first, because it sets the
        /// backgrounds and hides the table.
        /// </summary>
        private void SaveChartAndImage(string filename)
        {
            Size viewSize;
            FrameworkElement fe = this.RepaintForImageCapture(out viewSize);

            // The element's offset inside its parent is recorded before the element is moved to
            // the origin, so it can be placed back afterwards.
            Vector position = System.Windows.Media.VisualTreeHelper.GetOffset(fe);

            // Arranging at the origin at its own size makes the bitmap start at the element's
            // top-left corner, not at its offset inside the parent.
            fe.Measure(viewSize);
            fe.Arrange(new Rect(viewSize));

            // Pixel dimensions are the element's actual size cut to whole numbers, e.g. 812.6 ×
            // 540.2 gives an 812 × 540 bitmap.
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)viewSize.Width, (int)viewSize.Height, 0, 0, System.Windows.Media.PixelFormats.Default);

            renderBitmap.Render(fe);

            // convert to rgb bitmap
            CyriTix.ImageDocument imageDocument = new CyriTix.ImageDocument();

            imageDocument.InitializeFromBitmapSource(renderBitmap);
            if (this.InternalViewer.CreateImageFromPhysiology == ImageCreationMode.OnlyChartTransparent)
            {
                SaveTransparentImage(renderBitmap, filename);
            }
            else
            {
                imageDocument.SaveAs(filename);
            }

            // The bitmap's content is released once the file has been written.
            renderBitmap.Clear();

            // viewSize.Width != fe.ActualWidth, so use the original rect to avoid misplacement.
            Rect originalRect = new Rect(position.X, position.Y, viewSize.Width, viewSize.Height);
            this.UndoRepaintFromImageCapture(fe, originalRect);

            // Restores the table hidden for capture. The helper shows it only if ShowTable is
            // still set and the layout has a table.
            ShowTableControlForChartImageExport(true);
        }

        // this method is used to restore tablecontrol status after all the export work done.
        private void ShowTableControlForChartImageExport(bool isShown)
        {
            // Hides or shows the table for export. It acts only when an image is being created,
            // the table is meant to be shown, exists and the view mode includes a table. The same
            // checks on restore make sure only a table hidden for capture is shown again.
            if (this.InternalViewer.CreateImageFromPhysiology != ImageCreationMode.CurrentView
                && this.InternalViewer.DataSplitDisplayViewModel.ShowTable
                && this.tableControl != null)
            {
                if (this.InternalViewer.ViewMode == ImagePhysiologyViewMode.ImageChartTableViewMode ||
                    this.InternalViewer.ViewMode == ImagePhysiologyViewMode.ImageMultiChartTableViewMode ||
                    this.InternalViewer.ViewMode == ImagePhysiologyViewMode.MultiImageMultiChartTableViewMode)
                {
                    this.tableControl.Visibility = isShown ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Same capture steps as SaveChartAndImage, but writes the element as a vector XPS
        /// document. The package is created with FileMode.Create, so an existing file is
        /// overwritten. Afterwards the element is placed back and the table shown again.
        /// </summary>
        private void SaveChartAndImageToXPS(string filename)
        {
            Size viewSize;
            FrameworkElement fe = this.RepaintForImageCapture(out viewSize);

            Vector position = System.Windows.Media.VisualTreeHelper.GetOffset(fe);

            fe.Measure(viewSize);
            fe.Arrange(new Rect(viewSize));

            System.IO.Packaging.Package package = System.IO.Packaging.Package.Open(filename, System.IO.FileMode.Create);
            System.Windows.Xps.Packaging.XpsDocument document = new System.Windows.Xps.Packaging.XpsDocument(package);
            System.Windows.Xps.XpsDocumentWriter writer = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(document);

            writer.Write(fe);

            // The XPS document is closed before its package, so the document's content is in the
            // package when it closes.
            document.Close();
            package.Close();

            Rect originalRect = new Rect(position.X, position.Y, viewSize.Width, viewSize.Height);
            this.UndoRepaintFromImageCapture(fe, originalRect);

            ShowTableControlForChartImageExport(true);
        }

        /// <summary>
        /// Sets export backgrounds and brings the layout up to date. It returns the element to
        /// capture and its size: the whole main grid in DoNotCreateImage mode, otherwise the right
        /// chart column. The table is then hidden. The size is read before the table is hidden.
        /// </summary>
        private FrameworkElement RepaintForImageCapture(out Size size)
        {
            // change to transparent.
            if (this.InternalViewer.CreateImageFromPhysiology != ImageCreationMode.OnlyChartTransparent)
            {
                // The chart area and background get the application's themed brushes from
                // resources for non-transparent output.
                this.SetChartAreaBackgroundColor(Application.Current.FindResource("Chart_Layer3") as Brush, Application.Current.FindResource("Application_Layer3") as Brush);
            }
            else
            {
                // Transparent output gets transparent brushes everywhere, so only the chart
                // drawing itself has opaque pixels.
                this.SetChartAreaBackgroundColor(Brushes.Transparent, Brushes.Transparent);
            }

            // UpdateLayout applies the brush changes and makes ActualWidth and ActualHeight
            // current before the size is read.
            this.UpdateLayout();

            FrameworkElement fe = (this.InternalViewer.CreateImageFromPhysiology == ImageCreationMode.CurrentView) ? this.thisPhysioMainGrid : this.rightGrid;
            size = new Size(fe.ActualWidth, fe.ActualHeight);

            // The table is hidden after the size is taken, so the capture size still matches the
            // on-screen element.
            this.ShowTableControlForChartImageExport(false);

            return fe;
        }

        /// <summary>
        /// Returns the brushes to transparent when export had set themed ones. Transparent exports
        /// left them transparent already, so they are not touched. The element is then arranged
        /// back at its original offset and size.
        /// </summary>
        private void UndoRepaintFromImageCapture(FrameworkElement fe, Rect rect)
        {
            // undo
            if (this.InternalViewer.CreateImageFromPhysiology != ImageCreationMode.OnlyChartTransparent)
            {
                this.SetChartAreaBackgroundColor(Brushes.Transparent, Brushes.Transparent);
            }

            if (fe != null)
            {
                // The stored rectangle combines the original offset with the captured size, which
                // puts the element back where it was before it was arranged at the origin.
                fe.Arrange(rect);
            }
        }

        /// <summary>
        /// Applies the chart-area and background brushes to every PhysiologyChartControl in the
        /// right column, then to the right column and the main grid. With no children in the right
        /// column it returns before changing anything, the grid backgrounds included.
        /// </summary>
        private void SetChartAreaBackgroundColor(Brush chartAreaColor, Brush backgroundColor)
        {
            if (this.rightGrid.Children == null || this.rightGrid.Children.Count == 0)
            {
                return;
            }

            foreach (object chartControl in this.rightGrid.Children)
            {
                PhysiologyChartControl physiologyChartControl = chartControl as PhysiologyChartControl;
                if (physiologyChartControl != null)
                {
                    physiologyChartControl.Chart.ChartAreaColor = chartAreaColor;
                    physiologyChartControl.Chart.RectBackground = backgroundColor;
                }
            }

            this.rightGrid.Background = backgroundColor;
            this.thisPhysioMainGrid.Background = backgroundColor;
        }
        #endregion
    }
    #endregion
}
