/*
 * Shows a data table and a chart side by side, keeps the chart's settings in a ".czchs" file next
 * to the data file, and exports the chart or the whole view as an image or XPS file. When a view
 * model is attached, OnViewerChanged hands its chart and grid view models to the child controls
 * and subscribes a weak listener, which routes every change notification back through
 * OnObservedObjectPropertyChanged. OnLoaded runs InitViewerDependables once: it derives the
 * settings file name, loads or creates the settings and applies the stored layout. The settings
 * are saved to the derived file when the control unloads and when the application exits. Exports
 * can briefly enlarge the chart to its full scroll extent; the original size is kept in widthGrid
 * and heightGrid so it can be restored.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Data.Controls
{
    using Application = System.Windows.Application;
    using System;
    using System.IO;
    using System.IO.Packaging;
    using System.ComponentModel;
    using System.Collections.ObjectModel;

    using Microsoft.Win32;

    using Zenlelio.Micro.Data.Views;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using System.Windows.Media.Imaging;

    [ViewControl("DataDisplay", typeof(DataDisplayViewModel))]
    public partial class DataDisplayControl : ViewControl, IPropertyChangedHandler
    {
        #region Members

        /// <summary>
        /// Created on first StartListening and shared by every observed source, so one listener
        /// serves both the display view model and its chart view model.
        /// </summary>
        WeakPropertyChangedEventListener propertyListener;

        /// <summary>
        /// Matches the signature of PropertyChangedEventHandler, so ChartViewModel_PropertyChanged
        /// can be wrapped in it.
        /// </summary>
        public delegate void ChartViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e);
        /// <summary>
        /// Backing field for ChartViewModelEventHandler; stays null until the getter or setter
        /// first fills it.
        /// </summary>
        ChartViewModelPropertyChangedHandler chartViewModelEventHandler;
        /// <summary>
        /// The wrapped table handler of the last LoadChartSettings, kept so that it can be removed.
        /// </summary>
        PropertyChangedEventHandler tableDocumentHandler;
        #endregion

        #region Construction

        /// <summary>
        /// Parameterless constructor for XAML and designers; it passes a null viewer to the main
        /// constructor.
        /// </summary>
        public DataDisplayControl() : this(null) { }

        /// <summary>
        /// Width and height the chart had before an export enlarged it; -1 means that dimension was
        /// not changed, which UndoResizeFromImageCapture checks before restoring.
        /// </summary>
        double widthGrid = -1, heightGrid = -1;
        public DataDisplayControl(ViewerBase viewer)
            : base(viewer)
        {
            InitializeComponent();
            // Wrap is given Current_Exit and a callback that removes the resulting handler from
            // Exit, so the settings are also saved when the application shuts down while this view
            // is still open.
            Application.Current.Exit += WeakEventHandler.Wrap<ExitEventHandler>(Current_Exit, (ExitEventHandler eh) => { Application.Current.Exit -= eh; });
        }
        #endregion

        #region Properties

        /// <summary>
        /// Use public property for setter cause weak refrenced property can not be 
        /// registered by other classes
        /// </summary>  
        public ChartViewModelPropertyChangedHandler ChartViewModelEventHandler
        {
            // Lazily builds a handler around ChartViewModel_PropertyChanged, so chart
            // notifications reach that method unless another handler has been set.
            get
            {
                if (chartViewModelEventHandler == null)
                {
                    chartViewModelEventHandler = new ChartViewModelPropertyChangedHandler(ChartViewModel_PropertyChanged);
                }

                return chartViewModelEventHandler;
            }

            // Lets other classes replace the handler; all chart notifications from the weak
            // listener then go to the new one.
            set
            {
                chartViewModelEventHandler = value;
            }
        }

        /// <summary>
        /// Internal used DataDisplayViewModel
        /// </summary>
        DataDisplayViewModel InternalViewer
        {
            // Null when no viewer is set or the viewer is some other type; callers such as
            // OnLoaded and UnLoaded check for this.
            get { return (Viewer as DataDisplayViewModel); }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Get changed datadisplayviewmodel/chartviewmodel instances for handling property changes 
        /// to execute the control logic
        /// </summary>
        void IPropertyChangedHandler.OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The listener observes both the display view model and its chart view model, so the
            // sender's type decides which handler runs.
            if (sender is DataDisplayViewModel)
            {
                DataDisplayViewModel_PropertyChanged(sender, e);
            }
            else if (sender is ChartViewModel)
            {
                // Calls through the property rather than the method, so a handler set by another
                // class takes effect.
                this.ChartViewModelEventHandler(sender, e);
            }
        }

        protected override void OnViewerChanged(Zenlelio.Micro.ViewerBase oldValue, Zenlelio.Micro.ViewerBase newValue)
        {
            // Any other viewer, or none, leaves nothing to unsubscribe.
            var oldDataDisplayViewModel = oldValue as DataDisplayViewModel;

            if (oldDataDisplayViewModel != null)
            {
                // Both the old view model and its chart view model are unsubscribed, matching the
                // two StartListening calls below, so the old models no longer drive this control.
                StopListening(oldDataDisplayViewModel);
                StopListening(oldDataDisplayViewModel.ChartViewModel);
            }

            // A null or non-display viewer has no chart or grid view models to hand on.
            if (this.InternalViewer == null)
                return;

            // The child controls must get their view models before the listener starts, so a
            // notification always finds them wired.
            this.chart.Viewer = this.InternalViewer.ChartViewModel;
            this.dataGrid.Viewer = this.InternalViewer.DataGridViewModel;

            StartListening(this.InternalViewer);

            StartListening(this.InternalViewer.ChartViewModel);
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// Does nothing until a DataDisplayViewModel is attached; then loads settings and applies
        /// the layout.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.InternalViewer == null)
                return;

            InitViewerDependables();
        }

        /// <summary>
        /// Only called once!
        /// </summary>
        private void InitViewerDependables()
        {
            // Without a chart view model there are no settings or layout to apply, so the method
            // stops here.
            var chartViewModel = this.InternalViewer.ChartViewModel;
            if (chartViewModel == null)
                return;

            // Held true while settings load and the layout is chosen, and cleared only at the end
            // of the method.
            chartViewModel.ChartSettingsEventFrozen = true;

            LoadChartSettings();
            InitViewerProperties();

            // Applies the stored layout; any unlisted option falls back to table only.
            switch (chartViewModel.DisplayOptions)
            {
                case ChartAndTableDisplayOptions.ChartOnly:
                    chartViewModel.ChartOnly();
                    break;
                case ChartAndTableDisplayOptions.TableOnly:
                    chartViewModel.TableOnly();
                    break;
                case ChartAndTableDisplayOptions.HorizontalSplit:
                    chartViewModel.HorizontalSplit();
                    break;
                case ChartAndTableDisplayOptions.VerticalSplit:
                    chartViewModel.VerticalSplit();
                    break;
                case ChartAndTableDisplayOptions.TableChartHorizontalSplit:
                    chartViewModel.TableChartHorizontalSplit();
                    break;
                case ChartAndTableDisplayOptions.TableChartVerticalSplit:
                    chartViewModel.TableChartVerticalSplit();
                    break;
                default:
                    chartViewModel.TableOnly();
                    break;
            }

            // Loading and applying the layout are not kept as user edits, so the settings start
            // out unmodified.
            this.InternalViewer.ChartViewModel.ActiveChartSetting.IsModified = false;

            chartViewModel.ChartSettingsEventFrozen = false;
        }

        /// <summary>
        /// Handles two notifications: new chart data, and a request to write the chart image for a
        /// report.
        /// </summary>
        private void DataDisplayViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("ChartableData"))
            {
                // IsNewDataSourceCreate is set in ChartViewModel_PropertyChanged when the chart
                // type changes; here it marks the chart's data as a new source once and is then
                // cleared, so later data updates are plain refreshes.
                if (((object)Viewer as DataDisplayViewModel).IsNewDataSourceCreate)
                {
                    this.chart.IsNewSource = true;
                    this.chart.Data = this.InternalViewer.ChartableData;
                    ((object)Viewer as DataDisplayViewModel).IsNewDataSourceCreate = false;
                }
                else
                {
                    this.chart.Data = this.InternalViewer.ChartableData;
                }
            }
            else if (e.PropertyName.Equals("PrintChartImageForReport") &&
                    !String.IsNullOrEmpty(((object)Viewer as DataDisplayViewModel).ReportChartImageFilePath))
            {
                (this.chart.Viewer as ChartViewModel).RaisePropertyChanged("RepaintChartArea");
                // The export sits between RepaintChartArea and UndoRepaintChartArea notifications
                // and runs only when a report image path is set.
                ExportChartToImageDocument(chart, ((object)Viewer as DataDisplayViewModel).ReportChartImageFilePath);
                (this.chart.Viewer as ChartViewModel).RaisePropertyChanged("UndoRepaintChartArea");
            }
        }

        /// <summary>
        /// Reacts to a chart type change by rebuilding the data source, and to CreateNewImage by
        /// asking for a file and exporting.
        /// </summary>
        private void ChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ChartViewModel cvm = this.InternalViewer.ChartViewModel;

            if (e.PropertyName.Equals("SelectedChartType"))
            {
                ((object)Viewer as DataDisplayViewModel).IsNewDataSourceCreate = true;
                // Sets the new-source flag before the update, so the ChartableData notification it
                // triggers takes the new-source branch in DataDisplayViewModel_PropertyChanged.
                this.InternalViewer.UpdateDataSource(true);
            }
            else if (e.PropertyName.Equals("CreateNewImage"))
            {
                // Offers four bitmap formats and XPS; the chosen file's extension, not the filter,
                // decides the format.
                SaveFileDialog sfd = new SaveFileDialog();
                CommonFileDialogFilterCollection cfdfc = new CommonFileDialogFilterCollection();
                cfdfc.Add(new CommonFileDialogFilter("Windows Bitmap", "*.bmp"));
                cfdfc.Add(new CommonFileDialogFilter("JPEG files", "*.jpg"));
                cfdfc.Add(new CommonFileDialogFilter("Tagged Image Files", "*.tif"));
                cfdfc.Add(new CommonFileDialogFilter("Portable Network Graphics", "*.png"));
                cfdfc.Add(new CommonFileDialogFilter("XML Paper Specification", "*.xps"));
                sfd.Filter = cfdfc.ToString();
                sfd.FilterIndex = 0;

                // A null dialog result counts as cancel.
                if (sfd.ShowDialog(Application.Current.MainWindow, "ImagePath").GetValueOrDefault() == true)
                {
                    var filename = sfd.FileName;
                    // DirectoryInfo is used only to read the extension of the chosen path.
                    var fileInfo = new DirectoryInfo(filename);
                    var ext = fileInfo.Extension;

                    var exportToXps = false;

                    // Extensions are matched in lower case, so for example ".PNG" is exported like
                    // ".png"; any other extension returns without exporting.
                    switch (ext.ToLowerInvariant())
                    {
                        case ".bmp":
                        case ".jpg":
                        case ".tif":
                        case ".png":
                            break;
                        case ".xps":
                            exportToXps = true;
                            break;
                        default:
                            return;
                    }

                    FrameworkElement elementToExport = null;
                    // ChartAlone exports this whole control, while DataDisplayWithChart exports
                    // the chart control, which alone may be enlarged to its scroll extent first.
                    if (cvm.CreateImageFromChartMode == ImageCreationMode.ChartAlone)
                    {
                        elementToExport = this;
                        if (!exportToXps)
                        {
                            ExportChartToImageDocument(elementToExport, filename);
                        }
                        else
                        {
                            ExportToXPSDocument(elementToExport, filename);
                        }
                    }
                    else if (cvm.CreateImageFromChartMode == ImageCreationMode.DataDisplayWithChart)
                    {
                        //For export of the current display settings!
                        var displayOpions = cvm.DisplayOptions;
                        // The display option is read before the export so the same layout can be
                        // applied again afterwards.
                        elementToExport = chart;
                        if (!exportToXps) ExportChartToImageDocument(elementToExport, filename);
                        else ExportToXPSDocument(elementToExport, filename);

                        // Calls the method for the stored layout again after export; an unlisted
                        // option leaves the layout as it is.
                        switch (displayOpions)
                        {
                            case ChartAndTableDisplayOptions.ChartOnly:
                                cvm.ChartOnly();
                                break;
                            case ChartAndTableDisplayOptions.HorizontalSplit:
                                cvm.HorizontalSplit();
                                break;
                            case ChartAndTableDisplayOptions.TableOnly:
                                cvm.TableOnly();
                                break;
                            case ChartAndTableDisplayOptions.TableChartVerticalSplit:
                                cvm.TableChartVerticalSplit();
                                break;
                            case ChartAndTableDisplayOptions.TableChartHorizontalSplit:
                                cvm.TableChartHorizontalSplit();
                                break;
                            case ChartAndTableDisplayOptions.VerticalSplit:
                                cvm.VerticalSplit();
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders the control into a bitmap sized from the given element and saves it through
        /// ImageDocument, which chooses the format from the file name.
        /// </summary>
        private void ExportChartToImageDocument(FrameworkElement frameworkElement, string filename)
        {
            var chartDisplayControl = frameworkElement as ChartDisplayControl;
            if (chartDisplayControl != null)
            {
                // The chart is enlarged only when a scroll bar shows, meaning part of it is
                // hidden.
                if (chartDisplayControl.scrollViewer.ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible ||
                    chartDisplayControl.scrollViewer.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible)
                {
                    ResizeForImageCapture(frameworkElement);
                }
            }

            //Make the changes visible in the UI
            var size = new Size(frameworkElement.ActualWidth, frameworkElement.ActualHeight);
            // Arranges the main grid at the element's size so an enlarged chart is laid out before
            // it is rendered.
            MainGrid.Arrange(new Rect(size));

            // Fractional sizes are truncated, for example 812.6 by 400.4 gives an 812 by 400
            // bitmap; the whole control is drawn into it, not just the element.
            var img = new RenderTargetBitmap((int)frameworkElement.ActualWidth, (int)frameworkElement.ActualHeight, 0, 0,
                System.Windows.Media.PixelFormats.Default);
            img.Render(this);

            if (chartDisplayControl != null)
            {
                // Restores the size only if ResizeForImageCapture recorded one.
                if (widthGrid != -1 || heightGrid != -1)
                    UndoResizeFromImageCapture(frameworkElement);
            }

            // The bitmap is captured before the size is restored, so saving afterwards still
            // writes the enlarged image.
            var imageDocument = new ImageDocument();
            imageDocument.InitializeFromBitmapSource(img);
            imageDocument.SaveAs(filename);

            // Frees the bitmap's pixels once the file is written.
            img.Clear();
        }

        /// <summary>
        /// Writes the element as vector content into a new XPS package, with the same enlarge and
        /// restore steps as the bitmap export.
        /// </summary>
        private void ExportToXPSDocument(FrameworkElement frameworkElement, string filename)
        {
            var chartDisplayControl = frameworkElement as ChartDisplayControl;
            if (chartDisplayControl != null)
            {
                // As in the bitmap export, only a chart with a visible scroll bar is enlarged.
                if (chartDisplayControl.scrollViewer.ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible ||
                    chartDisplayControl.scrollViewer.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible)
                {
                    ResizeForImageCapture(frameworkElement);
                }
            }

            //Make the changes visible in the UI
            var size = new Size(frameworkElement.ActualWidth, frameworkElement.ActualHeight);
            // Lays out the enlarged size before the element is written.
            MainGrid.Arrange(new Rect(size));

            //Create the package as the the container for the remaining data
            var pkg = Package.Open(filename, FileMode.Create);

            //Create the XPS document
            var doc = new System.Windows.Xps.Packaging.XpsDocument(pkg);

            //Create the XpsDocumentWriter
            var xpsDW = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(doc);

            //Write the framework element into the document
            xpsDW.Write(frameworkElement);

            //Close and save the document
            doc.Close();
            // The document is closed before its package so its parts are written into the package
            // first; FileMode.Create replaces any existing file.
            pkg.Close();

            // The original size is restored only after the package is closed.
            if (chartDisplayControl != null)
            {
                if (widthGrid != -1 || heightGrid != -1)
                    UndoResizeFromImageCapture(frameworkElement);
            }
        }

        /// <summary>
        /// Saves chart settings to the derived file and unsubscribes from the view models and the
        /// table document.
        /// </summary>
        private void UnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.Viewer != null && this.InternalViewer != null)
            {
                // ChartConfigFileName is null when the data has no file behind it, as set in
                // LoadChartSettings.
                this.InternalViewer.Save(this.InternalViewer.ChartConfigFileName);

                this.InternalViewer.PropertyChanged -=
                    new System.ComponentModel.PropertyChangedEventHandler(DataDisplayViewModel_PropertyChanged);

                // The chart view model is checked for null before it is unsubscribed.
                if (this.InternalViewer.ChartViewModel != null)
                {
                    this.InternalViewer.ChartViewModel.PropertyChanged -=
                        new System.ComponentModel.PropertyChangedEventHandler(ChartViewModel_PropertyChanged);
                }

                // Only table documents were subscribed in LoadChartSettings, so only they are
                // unsubscribed here.
                if (this.InternalViewer.Data != null)
                {
                    TableDocument tableDocument = this.InternalViewer.Data as TableDocument;

                    if (tableDocument != null)
                    {
                        tableDocument.PropertyChanged -= this.tableDocumentHandler;
                    }
                }

                // Clean up on Exit
                Application.Current.Exit -= WeakEventHandler.Wrap<ExitEventHandler>(Current_Exit, (ExitEventHandler eh) => { Application.Current.Exit -= eh; });
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Derive the chart settings file name from the data file -> filepath.czchs
        /// </summary>
        private void LoadChartSettings()
        {
            // Non-table data leaves ChartConfigFileName unchanged and adds no table subscription.
            var tableDoc = this.InternalViewer.Data as TableDocument;
            if (tableDoc == null)
                return;

            // Register event on table
            tableDoc.PropertyChanged -= this.tableDocumentHandler;
            this.tableDocumentHandler = WeakEventHandler.Wrap<PropertyChangedEventHandler>(TableDocument_PropertyChanged, (eh) => { tableDoc.PropertyChanged -= eh; });
            tableDoc.PropertyChanged += this.tableDocumentHandler;

            //Make tablename for *.czchs file based on selected original datafile
            // A document not backed by a file gets no settings file name, so InitViewerProperties
            // falls back to defaults.
            if (tableDoc.FileInfo == null)
            {
                this.InternalViewer.ChartConfigFileName = null;
                return;
            }

            // Cuts the extension off the full path and adds ".czchs"; for a path ending
            // "run1.csv", 4 characters are removed and it ends "run1.czchs".
            string ext = tableDoc.FileInfo.Extension;
            string oldfilename = tableDoc.FileInfo.FullName;
            int idxofdot = oldfilename.Length - ext.Length;
            string noextfilename = oldfilename.Substring(0, idxofdot);
            this.InternalViewer.ChartConfigFileName = noextfilename + ".czchs";
        }

        /// <summary>
        /// Only a notification with an empty property name reloads the settings file name and marks
        /// the settings modified, so they are written on unload or exit.
        /// </summary>
        private void TableDocument_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored here.
            if (e.PropertyName.Equals(string.Empty))
            {
                LoadChartSettings();
                this.InternalViewer.ChartViewModel.ActiveChartSetting.IsModified = true;
            }
        }

        /// <summary>
        /// An empty document for example. Set the chart config settings as active
        /// settings in viewmodel.
        /// </summary>
        private void InitViewerProperties()
        {
            // Three paths: load an existing settings file, create new settings if none are active,
            // or apply the active settings as defaults.
            var viewer = this.InternalViewer;
            if (viewer == null) return;

            if (!String.IsNullOrEmpty(viewer.ChartConfigFileName) &&
                System.IO.File.Exists(viewer.ChartConfigFileName))
            {
                // The flag is set before Load, so the load is marked as coming from a settings
                // file.
                viewer.ChartViewModel.LoadChartSettings = true;
                viewer.Load(viewer.ChartConfigFileName);
                return;
            }

            // Initialize as first called settings
            if (viewer.ChartViewModel.ActiveChartSetting == null)
            {
                // First use, with no settings yet: creates a fresh set.
                viewer.CreateNewChartSettings();
            }
            // Appropriate file configuration not found..use the default settings
            else if (viewer.ChartViewModel.ActiveChartSetting != null)
            {
                // Keeps a reference to the active setting's plot settings, which are copied into
                // ActivePlotSettingsCollection below.
                ObservableCollection<object> tempDefaultCollection =
                    viewer.ChartViewModel.ActiveChartSetting.PlotSettingsCollection;

                // Applying the settings happens with ChartSettingsEventFrozen held true, then
                // cleared.
                viewer.ChartViewModel.ChartSettingsEventFrozen = true;
                viewer.ApplyChartSettingsToDataDisplayViewModel();
                viewer.ChartViewModel.ChartSettingsEventFrozen = false;

                // Turns the stored sort order and sort column key into the matching list items so
                // the selections show them.
                viewer.ChartViewModel.SortingOrderListItem = viewer.ChartViewModel.SortingOrderListItems.GetAtValue(
                   viewer.ChartViewModel.SortingOrder);

                viewer.ChartViewModel.SortingOrderColumnListItem = viewer.ChartViewModel.SortingOrderColumnListItems.GetAtValue(
                  viewer.ChartViewModel.SortingOrderColumnKey);

                // The active collection is cleared and refilled with each item, then applied and
                // the brushes updated from it.
                viewer.ChartViewModel.ActivePlotSettingsCollection.Clear();
                foreach (PlotSettings ps in tempDefaultCollection)
                {
                    viewer.ChartViewModel.ActivePlotSettingsCollection.Add(ps);
                }
                viewer.ChartViewModel.ApplyPlotSettingsCollection();
                viewer.ChartViewModel.UpdateBrushes();
            }
        }

        /// <summary>
        /// Null sources are ignored, which covers a view model without a chart view model.
        /// </summary>
        private void StartListening(INotifyPropertyChanged soure)
        {
            if (soure != null)
            {
                if (this.propertyListener == null)
                {
                    // The listener is built with this control as its handler, so notifications
                    // arrive in OnObservedObjectPropertyChanged.
                    this.propertyListener = new WeakPropertyChangedEventListener(this);
                }

                this.propertyListener.StartListening(soure);
            }
        }

        /// <summary>
        /// Does nothing if listening never started or the source is null.
        /// </summary>
        private void StopListening(INotifyPropertyChanged source)
        {
            if (source != null && this.propertyListener != null)
            {
                this.propertyListener.StopListening(source);
            }
        }

        /// <summary>
        /// Saves the settings on application exit as UnLoaded does, provided a view model is
        /// attached.
        /// </summary>
        private void Current_Exit(object sender, ExitEventArgs e)
        {
            if (this.InternalViewer != null)
            {
                var idv = this.InternalViewer;
                idv.Save(idv.ChartConfigFileName);
            }
        }

        /// <summary>
        /// Callers pass only a ChartDisplayControl; each scrolled direction is set to its full
        /// extent, for example a 400 pixel wide view of a 900 pixel wide chart stores 400 and sets
        /// Width to 900.
        /// </summary>
        private void ResizeForImageCapture(FrameworkElement fe)
        {
            ChartDisplayControl cdc = fe as ChartDisplayControl;

            if (cdc.scrollViewer.ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Visible)
            {
                widthGrid = cdc.scrollViewer.ActualWidth;
                fe.Width = cdc.scrollViewer.ExtentWidth;
            }
            if (cdc.scrollViewer.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible)
            {
                heightGrid = cdc.scrollViewer.ActualHeight;
                fe.Height = cdc.scrollViewer.ExtentHeight;
            }
            // Forces layout now so the new size holds before rendering.
            this.UpdateLayout();
        }

        /// <summary>
        /// Puts back the recorded sizes, lays out again and resets both fields to -1 so the next
        /// export starts clean.
        /// </summary>
        private void UndoResizeFromImageCapture(FrameworkElement fe)
        {
            if (heightGrid != -1) fe.Height = heightGrid;
            if (widthGrid != -1) fe.Width = widthGrid;
            this.UpdateLayout();
            heightGrid = -1;
            widthGrid = -1;
        }
        #endregion
    }
}
