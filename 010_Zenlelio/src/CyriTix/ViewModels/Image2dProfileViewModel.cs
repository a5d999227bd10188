/*
 * Turns a profile line or rectangle drawn on a microscope image into a chart and two tables, and
 * exports those results. Changes to the image, the selected graphic or the pixel step reach the
 * OnPropertyChanged override, which calls AnalyzeImage; that measures the selected profile graphic
 * (or falls back to an ImageAnalyzer) and stores one intensity array per channel in
 * imageDoubleArray. FillMainDataTable and FillChartWithImagePixels then turn those arrays into
 * table rows and chart series. Channel check boxes and display-channel settings come back through
 * ProfileChannelItem_PropertyChanged, which redraws the chart and hides or shows table columns.
 * Many actions only raise notifications such as "ResetTables" or "AppendRowToAdditionalTable",
 * which the view reacts to. ExtractAllData steps through every time point and Z plane, analyses
 * each one, writes one CSV per plane and then puts the accessor back where it was.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Win32;
using System.IO;

using Zenlelio.Micro;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

using Zenlelio.Micro.Graphics;
using CyriTix.View;
using Zenlelio.Micro.Utilities;
using CyriTix;
using Zenlelio.Micro.Metadata;
using System.Text;

namespace CyriTix.ViewModels
{
    [Zenlelio.Micro.Reflection.DataContextEntry("Image2DProfileViewModel")]
    public class Image2DProfileViewModel : Image2dViewModel
    {
        /// <summary>
        /// Changed only through SelectTool, which ignores a call that passes the tool already
        /// stored.
        /// </summary>
        private ImageHistogramViewModel.Tools2d tool;
        private ObservableCollection<MetadataListItem> thresholdChannels = new ObservableCollection<MetadataListItem>();
        private object selectedThresholdChannel;

        /// <summary>
        /// The first SelectedGraphicElement or PixelDistance notification only builds the tables
        /// and sets this flag. Re-analysis on those notifications starts once it is true.
        /// </summary>
        private bool initializedMainTable = false;
        /// <summary>
        /// Checked only while the main table is still uninitialised, so the additional table is
        /// created at most once, together with the first main table.
        /// </summary>
        private bool initializedAdditionalTable = false;
        /// <summary>
        /// Set while the channel handler re-checks an item it refused to leave unchecked. The
        /// nested IsSelected notification that this causes then returns at once instead of running
        /// the handler again.
        /// </summary>
        private bool lockChannelEvent;
        private ChartableObject imageChartData;

        private GraphicElement selectedGraphicElement;
        private ChartMeasurementMode measurementMode;
        private bool isProfileInOverlay = true;
        private bool isMeasurementValid;

        private bool isAdditionalTableVisible = true;
        private bool isMainTableVisible = true;
        private bool isImageVisible = true;
        private bool isPlotChannelsSeparatelyEnabled = true;

        /// <summary>
        /// One item per plotted line. For a single-band colour image there are four items in the
        /// order grey, red, green, blue, and that order matches rows 0 to 3 of imageDoubleArray.
        /// </summary>
        private ObservableCollection<ProfileChannelItem_New> profileChannelItems = new ObservableCollection<ProfileChannelItem_New>();

        /// <summary>
        /// Sampling step along the profile. Sample i is plotted at distance i * pixelDistance * X
        /// scaling.
        /// </summary>
        private int pixelDistance = 1;

        /// <summary>
        /// Axis range limits. Each minimum or maximum setter moves the opposite limit, so the bound
        /// the view allows for the other end stays one unit away.
        /// </summary>
        private int scalingMinimumX;
        private int maxScalingMinimumX;
        private int scalingMaximumX;
        private int minScalingMaximumX;
        private int maxScalingMaximumX = int.MaxValue;
        private ulong scalingMinimumY;
        private ulong maxScalingMinimumY;
        private ulong scalingMaximumY;
        private ulong minScalingMaximumY;
        private ulong maxScalingMaximumY = ulong.MaxValue;
        private double strokeThickness = 1;
        private AxisScalingType xAxisScalingType;
        private AxisScalingType yAxisScalingType;

        private ChartScaleType yScaleType;
        private ChartScaleType xScaleType;
        private bool logX;
        private bool logY;

        /// <summary>
        /// Holds the enum value taken from the selected list item. It changes only through
        /// CreateImageFromProfileListItem or the CreateImageFromProfile setter.
        /// </summary>
        private ImageCreationMode createImageFromProfile;
        private MetadataListItem createImageFromProfileListItem;
        private MetadataListItemCollection createImageFromProfileListItems;

        private bool visibleRgbChannels = false;

        /// <summary>
        /// Set once BuildImageProfileChart has created the channel items. Later calls return at
        /// once, and nothing here clears the flag again.
        /// </summary>
        private bool profileViewValid = false;

        private bool isChartIncluded = true;
        private bool isMainTableIncluded = true;
        private bool isAdditionalTableIncluded = true;

        /// <summary>
        /// Live tables shown in the view. Both are created by InitMainTable / InitAdditionalTable
        /// the first time a graphic is selected or the pixel distance changes, and stay null until
        /// then.
        /// </summary>
        private TableDocument mainTableDoc = null;
        private TableDocument additionalTableDoc = null;

        /// <summary>
        /// Jagged array: the first index is the channel (or the grey/R/G/B row for colour images),
        /// the second is the sample index along the profile. FillChartWithImagePixels takes the
        /// profile length from row 0 alone.
        /// </summary>
        private double[][] imageDoubleArray;

        /// <summary>
        /// Created again for each new image document in the Data branch of OnPropertyChanged, and
        /// created lazily in AnalyzeImage if that branch has not run yet.
        /// </summary>
        private ImageAnalyzer imageAnalyzer;



        /// <summary>
        /// Fills the three image-creation choices, preselects the first one, and limits the overlay
        /// tools to the profile-capable graphics through the pipe-delimited EnabledTools list.
        /// </summary>
        public Image2DProfileViewModel()
        {
            createImageFromProfileListItems = new MetadataListItemCollection();
            createImageFromProfileListItems.Add(new MetadataListItem(ImageCreationMode.CurrentView, Localizer.Instance.GetString("Image2DProfileView_CurrentView", "Current view")));
            createImageFromProfileListItems.Add(new MetadataListItem(ImageCreationMode.OnlyChart, Localizer.Instance.GetString("Image2DProfileView_OnlyChart", "Only chart")));
            createImageFromProfileListItems.Add(new MetadataListItem(ImageCreationMode.OnlyChartTransparent, Localizer.Instance.GetString("Image2DProfileView_OnlyChartTransparent", "Only chart (transparent)")));
            createImageFromProfileListItem = createImageFromProfileListItems[0];

            this.EnabledTools = "|RectangleProfileGraphics|PolylineGraphics|OpenBezierGraphics|ProfileGraphics|";
        }



        #region Properties

        public bool IsProfileInOverlay
        {
            get { return this.isProfileInOverlay; }
            set
            {
                this.isProfileInOverlay = value;
                OnPropertyChanged("IsProfileInOverlay");
            }
        }

        /// <summary>
        /// The layout properties derived from this flag are computed getters with no backing field
        /// of their own, so every one of them is notified here so the grid re-reads them.
        /// </summary>
        public bool IsAdditionalTableVisible
        {
            get { return this.isAdditionalTableVisible; }
            set
            {
                this.isAdditionalTableVisible = value;
                OnPropertyChanged("IsAdditionalTableVisible");
                OnPropertyChanged("IsLowerVerticalSplitterVisible");
                OnPropertyChanged("IsHorizontalSplitterVisible");
                OnPropertyChanged("UpperRowSpan");
                OnPropertyChanged("AdditionalTableColumn");
                OnPropertyChanged("AdditionalTableColumnSpan");
                OnPropertyChanged("MainTableColumnSpan");
            }
        }

        /// <summary>
        /// Raises the same set of layout notifications as IsAdditionalTableVisible, because both
        /// flags feed the same derived spans and splitter visibilities.
        /// </summary>
        public bool IsMainTableVisible
        {
            get { return this.isMainTableVisible; }
            set
            {
                this.isMainTableVisible = value;
                OnPropertyChanged("IsMainTableVisible");
                OnPropertyChanged("IsLowerVerticalSplitterVisible");
                OnPropertyChanged("IsHorizontalSplitterVisible");
                OnPropertyChanged("UpperRowSpan");
                OnPropertyChanged("AdditionalTableColumn");
                OnPropertyChanged("AdditionalTableColumnSpan");
                OnPropertyChanged("MainTableColumnSpan");
            }
        }

        /// <summary>
        /// The chart column span depends on the image visibility, so it is notified together with
        /// the splitter.
        /// </summary>
        public bool IsImageVisible
        {
            get { return this.isImageVisible; }
            set
            {
                this.isImageVisible = value;
                OnPropertyChanged("IsImageVisible");
                OnPropertyChanged("IsUpperVerticalSplitterVisible");
                OnPropertyChanged("ImageChartColumnSpan");
            }
        }

        public bool IsUpperVerticalSplitterVisible
        {
            get { return isImageVisible; }
        }

        public bool IsLowerVerticalSplitterVisible
        {
            get { return isMainTableVisible && isAdditionalTableVisible; }
        }

        public bool IsHorizontalSplitterVisible
        {
            get { return isMainTableVisible || isAdditionalTableVisible; }
        }

        public bool IsPlotChannelsSeparatelyEnabled
        {
            get { return isPlotChannelsSeparatelyEnabled; }
            set
            {
                isPlotChannelsSeparatelyEnabled = value;
                OnPropertyChanged("IsPlotChannelsSeparatelyEnabled");
            }
        }

        /// <summary>
        /// Spans one grid column when the image and the splitter take up the other columns.
        /// Otherwise it spans all three, so the chart fills the row.
        /// </summary>
        public int ImageChartColumnSpan
        {
            get
            {
                if (IsUpperVerticalSplitterVisible)
                    return 1;
                return 3;
            }
        }

        /// <summary>
        /// When neither table is shown, the upper row spans three grid rows and covers the splitter
        /// row and the empty lower row.
        /// </summary>
        public int UpperRowSpan
        {
            get
            {
                if (IsHorizontalSplitterVisible)
                    return 1;
                return 3;
            }
        }

        /// <summary>
        /// Example: main table visible and additional table hidden gives span 3, so the main table
        /// fills the whole lower row.
        /// </summary>
        public int MainTableColumnSpan
        {
            get
            {
                if (!isAdditionalTableVisible)
                    return 3;
                return 1;
            }
        }

        public int AdditionalTableColumnSpan
        {
            get
            {
                if (!isMainTableVisible)
                    return 3;
                return 1;
            }
        }

        /// <summary>
        /// When both tables are not shown side by side, the additional table moves to column 0 and
        /// takes the main table's place.
        /// </summary>
        public int AdditionalTableColumn
        {
            get
            {
                if (!IsLowerVerticalSplitterVisible)
                    return 0;
                return 2;
            }
        }

        /// <summary>
        /// A null value is ignored, but the notification is still raised, so a binding that pushed
        /// null reads the previous selection back.
        /// </summary>
        public object SelectedThresholdChannel
        {
            get { return selectedThresholdChannel; }
            set
            {
                if (value != null)
                {
                    selectedThresholdChannel = value;
                }

                OnPropertyChanged("SelectedThresholdChannel");
            }
        }

        /// <summary>
        /// The three Included flags notify only on a real change, so setting a flag to its current
        /// value raises nothing.
        /// </summary>
        public bool IsChartIncluded
        {
            get { return this.isChartIncluded; }
            set
            {
                if (this.isChartIncluded != value)
                {
                    this.isChartIncluded = value;
                    OnPropertyChanged("IsChartIncluded");
                }
            }
        }

        public bool IsMainTableIncluded
        {
            get { return this.isMainTableIncluded; }
            set
            {
                if (this.isMainTableIncluded != value)
                {
                    this.isMainTableIncluded = value;
                    OnPropertyChanged("IsMainTableIncluded");
                }
            }
        }

        public bool IsAdditionalTableIncluded
        {
            get { return this.isAdditionalTableIncluded; }
            set
            {
                if (this.isAdditionalTableIncluded != value)
                {
                    this.isAdditionalTableIncluded = value;
                    OnPropertyChanged("IsAdditionalTableIncluded");
                }
            }
        }

        /// <summary>
        /// SetChannelItems replaces the collection reference without notifying under this name, so
        /// a view bound to the old collection keeps showing it until it re-reads the property.
        /// </summary>
        public ObservableCollection<ProfileChannelItem_New> ChannelItems
        {
            get { return profileChannelItems; }
        }

        /// <summary>
        /// Set by SetChannelItems: true only for a colour pixel type in a document that is not
        /// multi-channel.
        /// </summary>
        public bool VisibleRgbChannels
        {
            get { return this.visibleRgbChannels; }
            set
            {
                this.visibleRgbChannels = value;
                OnPropertyChanged("VisibleRgbChannels");
            }
        }

        public ChartScaleType YScaleType
        {
            get { return this.yScaleType; }
            set
            {
                if (this.yScaleType != value)
                {
                    this.yScaleType = value;
                    OnPropertyChanged("YScaleType");
                }
            }
        }

        public ChartScaleType XScaleType
        {
            get { return this.xScaleType; }
            set
            {
                if (this.xScaleType != value)
                {
                    this.xScaleType = value;
                    OnPropertyChanged("XScaleType");
                }
            }
        }

        /// <summary>
        /// Both captions come from the localizer, with the given strings used as fallback text.
        /// </summary>
        public string YAxisCaption
        {
            get
            {
                return Localizer.Instance.GetString("Image2DProfileView_Intensity", "locIntensity");
            }
        }
        public string XAxisCaption
        {
            get
            {
                return Localizer.Instance.GetString("Image2DProfileView_Distance", "locDistance");
            }
        }

        /// <summary>
        /// Moving the minimum up also raises the lowest maximum allowed. For example, a minimum of
        /// 10 makes MinScalingMaximumX 11.
        /// </summary>
        public int ScalingMinimumX
        {
            get { return this.scalingMinimumX; }
            set
            {
                this.scalingMinimumX = value;
                MinScalingMaximumX = value + 1;
                OnPropertyChanged("ScalingMinimumX");
            }
        }

        public int MinScalingMaximumX
        {
            get { return this.minScalingMaximumX; }
            set
            {
                this.minScalingMaximumX = value;
                OnPropertyChanged("MinScalingMaximumX");
            }
        }

        public ulong MinScalingMaximumY
        {
            get { return this.minScalingMaximumY; }
            set
            {
                this.minScalingMaximumY = value;
                OnPropertyChanged("MinScalingMaximumY");
            }
        }

        public int MaxScalingMinimumX
        {
            get { return this.maxScalingMinimumX; }
            set
            {
                this.maxScalingMinimumX = value;
                OnPropertyChanged("MaxScalingMinimumX");
            }
        }

        /// <summary>
        /// Same rule as the X axis, in ulong: a minimum of 500 makes MinScalingMaximumY 501.
        /// </summary>
        public ulong ScalingMinimumY
        {
            get { return this.scalingMinimumY; }
            set
            {
                this.scalingMinimumY = value;
                MinScalingMaximumY = value + 1;
                OnPropertyChanged("ScalingMinimumY");
            }
        }

        public ulong MaxScalingMinimumY
        {
            get { return this.maxScalingMinimumY; }
            set
            {
                this.maxScalingMinimumY = value;
                OnPropertyChanged("MaxScalingMinimumY");
            }
        }

        /// <summary>
        /// Lowering the maximum also lowers the highest minimum allowed. For example, a maximum of
        /// 100 makes MaxScalingMinimumX 99.
        /// </summary>
        public int ScalingMaximumX
        {
            get { return this.scalingMaximumX; }
            set
            {
                this.scalingMaximumX = value;
                MaxScalingMinimumX = value - 1;
                OnPropertyChanged("ScalingMaximumX");
            }
        }

        /// <summary>
        /// Same rule as ScalingMaximumX, in ulong. FillChartWithImagePixels sets the upper limit of
        /// this range through MaxScalingMaximumY.
        /// </summary>
        public ulong ScalingMaximumY
        {
            get { return this.scalingMaximumY; }
            set
            {
                this.scalingMaximumY = value;
                MaxScalingMinimumY = value - 1;
                OnPropertyChanged("ScalingMaximumY");
            }
        }

        /// <summary>
        /// Set after every chart refill to twice the largest plotted intensity.
        /// </summary>
        public ulong MaxScalingMaximumY
        {
            get { return this.maxScalingMaximumY; }
            set
            {
                this.maxScalingMaximumY = value;
                OnPropertyChanged("MaxScalingMaximumY");
            }
        }

        /// <summary>
        /// Mirrors the check box onto XScaleType. Both properties are notified, and only on a real
        /// change.
        /// </summary>
        public bool LogX
        {
            get { return this.logX; }
            set
            {
                if (this.logX != value)
                {
                    this.logX = value;
                    OnPropertyChanged("LogX");

                    if (value)
                        XScaleType = ChartScaleType.Logarithmic;
                    else
                        XScaleType = ChartScaleType.Linear;
                }
            }
        }

        /// <summary>
        /// Same mapping as LogX, but for YScaleType.
        /// </summary>
        public bool LogY
        {
            get { return this.logY; }
            set
            {
                if (this.logY != value)
                {
                    this.logY = value;
                    OnPropertyChanged("LogY");

                    if (value)
                        YScaleType = ChartScaleType.Logarithmic;
                    else
                        YScaleType = ChartScaleType.Linear;
                }
            }
        }

        public int MaxScalingMaximumX
        {
            get { return this.maxScalingMaximumX; }
            set
            {
                this.maxScalingMaximumX = value;
                OnPropertyChanged("MaxScalingMaximumX");
            }
        }

        /// <summary>
        /// Written by the SetX* command methods. It is notified on every assignment, even when the
        /// value does not change.
        /// </summary>
        public AxisScalingType XAxisScalingType
        {
            get { return this.xAxisScalingType; }
            set
            {
                this.xAxisScalingType = value;
                OnPropertyChanged("XAxisScalingType");
            }
        }

        public AxisScalingType YAxisScalingType
        {
            get { return this.yAxisScalingType; }
            set
            {
                this.yAxisScalingType = value;
                OnPropertyChanged("YAxisScalingType");
            }
        }

        /// <summary>
        /// Notifies only when the reference changes. FillChartWithImagePixels always assigns a new
        /// ChartableObject, so every refill reaches the chart.
        /// </summary>
        public ChartableObject ImageChartData
        {
            get { return this.imageChartData; }
            set
            {
                if (this.imageChartData != value)
                {
                    this.imageChartData = value;
                    OnPropertyChanged("ImageChartData");
                }
            }
        }

        /// <summary>
        /// Copies the element's stroke thickness into StrokeThickness so the thickness control
        /// shows it. That setter writes the same value back to the element just stored. The
        /// OnPropertyChanged override reacts to the name SelectedGraphicElement by building or
        /// refilling the tables.
        /// </summary>
        public GraphicElement SelectedGraphicElement
        {
            get { return this.selectedGraphicElement; }
            set
            {
                selectedGraphicElement = value;

                if (selectedGraphicElement != null)
                {
                    this.StrokeThickness = selectedGraphicElement.StrokeThickness;
                }

                OnPropertyChanged("SelectedGraphicElement");
            }
        }

        /// <summary>
        /// Plain accessor with no notification. The view picks up table changes through the
        /// "FilledTables" and "InitializedAdditionalTable" notifications instead.
        /// </summary>
        public TableDocument MainTableDoc
        {
            get { return this.mainTableDoc; }
            set
            {
                this.mainTableDoc = value;
            }
        }

        public TableDocument AdditionalTableDoc
        {
            get { return this.additionalTableDoc; }
            set
            {
                this.additionalTableDoc = value;
            }
        }

        /// <summary>
        /// Notified only on a real change. ResetTable forces it back to Normal before the tables
        /// are cleared.
        /// </summary>
        public ChartMeasurementMode MeasurementMode
        {
            get { return this.measurementMode; }
            set
            {
                if (this.measurementMode != value)
                {
                    this.measurementMode = value;
                    OnPropertyChanged("MeasurementMode");
                }
            }
        }

        public bool IsMeasurementValid
        {
            get { return this.isMeasurementValid; }
            set
            {
                this.isMeasurementValid = value;
                OnPropertyChanged("IsMeasurementValid");
            }
        }

        /// <summary>
        /// A real change is handled in the OnPropertyChanged override: the selected overlay graphic
        /// gets the new step, is measured again, and the tables and chart are refilled.
        /// </summary>
        public int PixelDistance
        {
            get { return pixelDistance; }
            set
            {
                if (pixelDistance != value)
                {
                    pixelDistance = value;
                    OnPropertyChanged("PixelDistance");
                }
            }

        }

        /// <summary>
        /// Writes the value through to the selected graphic, so the drawn line changes as the
        /// control moves. Setting the same value again does nothing.
        /// </summary>
        public double StrokeThickness
        {
            get { return strokeThickness; }
            set
            {
                if (strokeThickness != value)
                {
                    strokeThickness = value;
                    if (selectedGraphicElement != null)
                    {
                        selectedGraphicElement.StrokeThickness = strokeThickness;
                    }

                    OnPropertyChanged("StrokeThickness");
                }
            }
        }

        public MetadataListItemCollection CreateImageFromProfileListItems
        {
            get { return this.createImageFromProfileListItems; }
        }

        /// <summary>
        /// A null item is ignored without notification. The item's Value is cast to
        /// ImageCreationMode, so the collection must only contain items built with that enum, as
        /// the constructor does.
        /// </summary>
        public MetadataListItem CreateImageFromProfileListItem
        {
            get { return this.createImageFromProfileListItem; }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                        CreateImageFromProfile = (ImageCreationMode)value.Value;

                    this.createImageFromProfileListItem = value;
                    OnPropertyChanged("CreateImageFromProfileListItem");
                }
            }
        }

        public ImageCreationMode CreateImageFromProfile
        {
            get { return createImageFromProfile; }
            set { createImageFromProfile = value; }
        }

        /// <summary>
        /// Accepts only image documents that are not of the SIM subtype, have at least one
        /// sub-block, are not suppressing tile updates, and do not use the float, 64-bit grey or
        /// complex pixel types listed.
        /// </summary>
        public static bool SupportsDocument(DocumentBase document)
        {
            ImageDocument imgDoc = document as ImageDocument;

            if (imgDoc == null)
                return false;

            if (imgDoc.Metadata.Information.Document.SubType == "SIM")
                return false;

            if (imgDoc.SubBlocks.Count < 1 || imgDoc.SuppressUpdateForTiles)
                return false;

            if (imgDoc.PixelType == PixelType.Gray32Float ||
                imgDoc.PixelType == PixelType.Bgr96Float ||
                imgDoc.PixelType == PixelType.Gray64 ||
                imgDoc.PixelType == PixelType.Bgr192ComplexFloat)

                return false;

            return true;
        }

        #endregion

        /// <summary>
        /// Replaces the channel items and re-subscribes the channel handler to the current display
        /// channels. It then resets the threshold selection to the boxed integer 0 and shows the
        /// RGB check boxes only for a single-band colour image. Example: an Rgb24 document that is
        /// not multi-channel gives VisibleRgbChannels true, and a multi-channel Gray16 document
        /// gives false.
        /// </summary>
        public void SetChannelItems(ObservableCollection<ProfileChannelItem_New> channelItems)
        {
            this.profileChannelItems = channelItems;

            if (this.DisplaySetting != null)
            {
                AttachToChannels(DisplaySetting.Channels);
            }

            this.SelectedThresholdChannel = 0;
            this.VisibleRgbChannels = PixelHelper.GetIsColor((Data as ImageDocument).PixelType) && !(Data as ImageDocument).Bounds.IsMultiChannel;
        }

        /// <summary>
        /// Raises a notification so the view renders the image. The working cursor stays in place
        /// while the handlers run, and the finally block restores the previous cursor even if one
        /// of them throws.
        /// </summary>
        public void CreateProfileImage()
        {
            Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Zenlelio.Micro.Resources.Cursors.Working;

            try
            {
                this.OnPropertyChanged("CreateImageFromImageProfile");
            }
            finally
            {
                Mouse.OverrideCursor = previousCursor;
            }
        }

        /// <summary>
        /// Adds the live main table itself, not a copy, and only when it is shown and has rows.
        /// OpenExtractedDataAsDocument adds copies instead.
        /// </summary>
        public void CurrentAsDocument()
        {
            if (this.IsMainTableVisible && mainTableDoc.RowCount > 0)
                DocumentContainerArea.Instance.Add(MainTableDoc, true);
        }

        /// <summary>
        /// The six Set* methods below only pick the AxisScalingType. The chart reads the range
        /// limits for the Fixed mode through its bindings.
        /// </summary>
        public void SetXAuto()
        {
            this.XAxisScalingType = AxisScalingType.Auto;
        }

        public void SetXNormalized()
        {
            this.XAxisScalingType = AxisScalingType.Normalized;
        }

        public void SetXFixed()
        {
            this.XAxisScalingType = AxisScalingType.Fixed;
        }

        public void SetYAxisScalingAuto()
        {
            this.YAxisScalingType = AxisScalingType.Auto;
        }

        public void SetYAxisScalingNormalized()
        {
            this.YAxisScalingType = AxisScalingType.Normalized;
        }

        public void SetYAxisScalingFixed()
        {
            this.YAxisScalingType = AxisScalingType.Fixed;
        }

        /// <summary>
        /// The four mode methods only set MeasurementMode. The view decides what the picker and
        /// caliper cursors do in each mode.
        /// </summary>
        public void NormalMode()
        {
            this.MeasurementMode = ChartMeasurementMode.Normal;
        }

        public void PickerMode()
        {
            this.MeasurementMode = ChartMeasurementMode.Picker;
        }

        public void CaliperXMode()
        {
            this.MeasurementMode = ChartMeasurementMode.CaliperX;
        }

        public void CaliperYMode()
        {
            this.MeasurementMode = ChartMeasurementMode.CaliperY;
        }

        /// <summary>
        /// Goes back to Normal mode first, so no picker or caliper stays active on tables the view
        /// is about to clear.
        /// </summary>
        public void ResetTable()
        {
            this.MeasurementMode = ChartMeasurementMode.Normal;
            OnPropertyChanged("ResetTables");
        }

        /// <summary>
        /// The view appends the row and supplies the cursor positions. FillAdditionalTable later
        /// recomputes the channel columns of such rows.
        /// </summary>
        public void AddToTable()
        {
            OnPropertyChanged("AppendRowToAdditionalTable");
        }



        /// <summary>
        /// Reads the Doubledata recieved by the ImageAnalyzer and fills the Charts with them.
        /// </summary>
        public void FillChartWithImagePixels()
        {
            // Return if no data available.
            if (imageDoubleArray == null || imageDoubleArray.GetLength(0) < 1)
                return;

            // Get Scaling from Document metadata and write to axis.
            double scaling = (Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.Value;

            // Initialize ChartableObject and set maximum value to 0.
            ChartableObject chartableObjectX = new ChartableObject();
            // Starts at 0, so negative intensities never lower it. At the end it sets the Y
            // scaling limit to twice its value: a peak of 1200 gives a MaxScalingMaximumY of 2400.
            double maxValue = 0;

            // Add Distanceditem seperately.
            SingleColorDataSeries seriesX = new SingleColorDataSeries();
            // Holds the distances and is added first, so in the multi-channel branch the channel
            // series sit at collection index seriesCount + 1.
            seriesX.Key = "Id";
            seriesX.Name = "Id";
            seriesX.Color = Brushes.Red;

            // If there is multi channel, we are going to plot each channel now.
            if (DisplaySetting.IsMultiChannel)
            {
                // Add distance values to DataColumn.
                for (int i = 0; i < (imageDoubleArray[0].GetUpperBound(0) - imageDoubleArray[0].GetLowerBound(0) + 1); i++)
                {
                    // Example: sample 3 with a pixel distance of 2 and an X scaling of 0.5 lies at
                    // 3 * 2 * 0.5 = 3.0 units.
                    seriesX.Values.Add(i * this.pixelDistance * scaling);
                }

                // Add DistanceSeries permanently to chart.
                chartableObjectX.AddDataSeries(seriesX);

                // counting
                int seriesCount = 0;
                // seriesName counts every display channel, including unselected ones, and selects
                // the imageDoubleArray row and the series key. seriesCount counts only the plotted
                // channels. Example: with channels A (selected), B (not selected) and C
                // (selected), C reads row 2, gets key "2" and lands at collection index 2.
                int seriesName = 0;

                // Add the datas.
                // Run through all channels.
                foreach (ChannelSetting channelSetting in DisplaySetting.Channels)
                {
                    // Unselected channels get no series, but the loop still advances seriesName so
                    // that later channels read their own rows.
                    if (channelSetting.IsSelected)
                    {
                        // Initializes the SeriesY and sets properties.
                        SingleColorDataSeries seriesY = new SingleColorDataSeries();
                        seriesY.Key = seriesName.ToString();
                        seriesY.Name = channelSetting.Name;
                        seriesY.UnitFormat = (Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.UnitText;

                        // Channels whose brush is not a plain colour, such as a palette, fall back
                        // to the helper, which returns white.
                        SolidColorBrush brush = channelSetting.ChannelColorBrush as SolidColorBrush;
                        if (brush != null)
                        {
                            seriesY.Color = brush;
                        }
                        else
                        {
                            seriesY.Color = GetSolidColorBrushFromBitmapSource();
                        }

                        if(seriesY.Color==null) seriesY.Color = Brushes.White;

                        // The length comes from row 0 for every channel, so all rows are expected
                        // to have the same number of samples.
                        int arraySizeY = imageDoubleArray[0].GetUpperBound(0) - imageDoubleArray[0].GetLowerBound(0) + 1;
                        if (arraySizeY > 0)
                        {
                            chartableObjectX.AddDataSeries(seriesY);

                            for (int i = 0; i < arraySizeY; i++)
                            {
                                // Get double value
                                double newValue = imageDoubleArray[seriesName][i];
                                // Add new Value to chart-value property of Y-Axis
                                chartableObjectX.DataSeriesCollection[seriesCount + 1].Values.Add(newValue);

                                // If new value is bigger than maximumValue, replace the last one.
                                maxValue = Math.Max(newValue, maxValue);
                            }
                        }

                        // Counted only after a series was actually added, so the index used for
                        // the next channel's values stays in step with the collection.
                        seriesCount++;
                    }

                    // Advances for every channel, selected or not, so the row index keeps matching
                    // the display channel index.
                    seriesName++;
                }
                // If there is NO multichannel, we are going to plot::
            }
            else
            {
                // Initializes the SeriesY and sets properties.
                SingleColorDataSeries seriesY = new SingleColorDataSeries();
                // Non-multi-channel images plot a single grey series, or grey plus R, G and B for
                // colour pixel types.
                seriesY.Key = "Gray";
                seriesY.Name = Localizer.Instance.GetString("Image2DProfileView_Grey", "Grey");
                seriesY.Color = Brushes.Gray;

                seriesY.UnitFormat = (Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.UnitText;

                // Pixel types not listed here add no series, so the chart object stays empty but
                // is still assigned and refreshed below.
                switch (this.CurrentImageAccessor.PixelType)
                {
                        // If image is not RGB, there is only one row (Intensity values of single channel). Add Column and fill the chart.
                    case PixelType.Gray8:
                    case PixelType.Gray16:
                    case PixelType.Gray32Float:
                    case PixelType.Gray64:
                        {
                            // A selection with no profile arrives as one empty row, so this is 0
                            // and neither series is added.
                            int arraySize = imageDoubleArray[0].GetUpperBound(0) - imageDoubleArray[0].GetLowerBound(0) + 1;

                            for (int i = 0; i < arraySize; i++)
                            {
                                seriesX.Values.Add(i * this.pixelDistance * scaling);

                                double newValue = imageDoubleArray[0][i];
                                seriesY.Values.Add(newValue);

                                // If new value is bigger than maximumValue, replace the last one.
                                maxValue = Math.Max(newValue, maxValue);
                            }

                            // The distance series is added only together with data, so an empty
                            // profile gives an empty chart.
                            if (arraySize > 0)
                            {
                                chartableObjectX.AddDataSeries(seriesX);
                                chartableObjectX.AddDataSeries(seriesY);
                            }

                            break;
                        }
                        // If image is RGB, there are four rows in imageDoubleArray. Add all four Columns and fill chart with all of them.
                    case PixelType.Bgr24:
                    case PixelType.Bgr48:
                    case PixelType.Bgr96Float:
                    case PixelType.Bgr192ComplexFloat:
                        {
                            // dont write any plot line if there is no active channel
                            if (this.profileChannelItems.Count != 0)
                            {
                                // Init other channel series
                                SingleColorDataSeries seriesR = new SingleColorDataSeries();
                                // Rows 0 to 3 of imageDoubleArray are grey, red, green and blue,
                                // and the series below are filled in that order.
                                seriesR.Key = "Red";
                                seriesR.Name = Localizer.Instance.GetString("Image2DProfileView_Red", "Red");
                                seriesR.Color = Brushes.Red;
                                seriesR.UnitFormat = (Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.UnitText;

                                SingleColorDataSeries seriesG = new SingleColorDataSeries();
                                seriesG.Key = "Green";
                                seriesG.Name = Localizer.Instance.GetString("Image2DProfileView_Green", "Green");
                                seriesG.Color = Brushes.Green;
                                seriesG.UnitFormat = (Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.UnitText;

                                SingleColorDataSeries seriesB = new SingleColorDataSeries();
                                seriesB.Key = "Blue";
                                seriesB.Name = Localizer.Instance.GetString("Image2DProfileView_Blue", "Blue");
                                seriesB.Color = Brushes.Blue;
                                seriesB.UnitFormat = (Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.UnitText;

                                // for each measured pixel add it to the table
                                int arraySize = imageDoubleArray[0].GetUpperBound(0) - imageDoubleArray[0].GetLowerBound(0) + 1;
                                // The maximum is taken over all four rows, even those whose series
                                // will not be shown, so the Y limit does not change when a channel
                                // is unchecked.
                                for (int i = 0; i < arraySize; i++)
                                {
                                    // add the distance values to the DataSeriesX
                                    seriesX.Values.Add(i * this.pixelDistance * scaling);

                                    // add the Graydata
                                    double newValue = imageDoubleArray[0][i];
                                    // If new value is bigger than maximumValue, replace the last one.
                                    maxValue = Math.Max(maxValue, newValue);
                                    seriesY.Values.Add(newValue);

                                    // add the Reddata
                                    newValue = imageDoubleArray[1][i];
                                    // If new value is bigger than maximumValue, replace the last one.
                                    maxValue = Math.Max(maxValue, newValue);
                                    seriesR.Values.Add(newValue);

                                    // add the Greendata
                                    newValue = imageDoubleArray[2][i];
                                    // If new value is bigger than maximumValue, replace the last one.
                                    maxValue = Math.Max(maxValue, newValue);
                                    seriesG.Values.Add(newValue);

                                    // add the Bluedata
                                    newValue = imageDoubleArray[3][i];
                                    // If new value is bigger than maximumValue, replace the last one.
                                    maxValue = Math.Max(maxValue, newValue);
                                    seriesB.Values.Add(newValue);
                                }

                                // if there are more than 0 data lines, add the corresponding series collection to the chart object
                                if (arraySize > 0)
                                {
                                    // The four IsSelected checks below index the items built by
                                    // BuildImageProfileChart for single-band colour images, in the
                                    // order grey, red, green, blue.
                                    chartableObjectX.AddDataSeries(seriesX);

                                    // dont write any plot line if its not selected in the channel item list
                                    if (profileChannelItems[0].IsSelected)
                                        chartableObjectX.AddDataSeries(seriesY);

                                    // dont write any plot line if its not selected in the channel item list
                                    if (profileChannelItems[1].IsSelected)
                                        chartableObjectX.AddDataSeries(seriesR);

                                    // dont write any plot line if its not selected in the channel item list
                                    if (profileChannelItems[2].IsSelected)
                                        chartableObjectX.AddDataSeries(seriesG);

                                    // dont write any plot line if its not selected in the channel item list
                                    if (profileChannelItems[3].IsSelected)
                                        chartableObjectX.AddDataSeries(seriesB);
                                }
                            }
                            break;
                        }
                }
            }

            // Assigned before the data-changed event is raised, so listeners of ImageChartData
            // already hold the new object when it fires.
            ImageChartData = chartableObjectX;

            // Set Maxima in ScalingY.
            MaxScalingMaximumY = (ulong)(maxValue * 2);

            // Fill chart with datas.
            chartableObjectX.RaiseDataChanged(new ChartableEventArgs(ChartableEventType.ValuesChanged));
        }

        /// <summary>
        /// Builds the channel items once per view model and then returns early because of
        /// profileViewValid. Single-band grey images get no items at all.
        /// </summary>
        public void BuildImageProfileChart()
        {
            if (profileViewValid == true)
            {
                return;
            }

            var document = (Data as ImageDocument);
            if (document == null) return;

            var image = this.CurrentImageAccessor;
            PixelType pixelType = document.PixelType;
            // SizeC is the number of channel bands. A value of 1 together with a colour pixel type
            // means one RGB band, which is split into four plotted lines.
            int bandCount = document.Bounds.SizeC;

            var chartItems = new ObservableCollection<ProfileChannelItem_New>();

            // The names built here must equal the localized strings that
            // ProfileChannelItem_PropertyChanged compares item names against, or the table columns
            // stop following the check boxes.
            if ((bandCount == 1) && PixelHelper.GetIsColor(pixelType))
            {
                string mess1 = Localizer.Instance.GetString("Image2DProfileView_Grey", "Grey");
                string mess2 = Localizer.Instance.GetString("Image2DProfileView_Red", "Red");
                string mess3 = Localizer.Instance.GetString("Image2DProfileView_Green", "Green");
                string mess4 = Localizer.Instance.GetString("Image2DProfileView_Blue", "Blue");

                string[] names = {mess1, mess2, mess3, mess4};

                Brush[] brushes = {
                                      Brushes.Gray,
                                      Brushes.Red,
                                      Brushes.Green,
                                      Brushes.Blue,
                                  };

                const int max = 4;

                for (int i = 0; i < max; i++)
                {
                    bool isSelected = true;

                    if (ChannelItems.Count == 3)
                    {
                        isSelected = ChannelItems[i].IsSelected;
                    }

                    var channelItem = new ProfileChannelItem_New(names[i % max], isSelected, brushes[i % max]);
                    // Each item reports its own IsSelected changes to the shared handler, which
                    // redraws the chart and toggles the matching table columns.
                    channelItem.PropertyChanged += ProfileChannelItem_PropertyChanged;
                    chartItems.Add(channelItem);
                }

            }
            else if (DisplaySetting.IsMultiChannel)
            {
                // One item per band, named and coloured after the display channel. Every item
                // starts selected.
                for (int i = 0; i < bandCount; i++)
                {
                    var name = DisplaySetting.Channels[i].Name;

                    Brush brush = new SolidColorBrush(DisplaySetting.Channels[i].Color);

                    const bool isSelected = true;
                    var channelItem = new ProfileChannelItem_New(name, isSelected, brush);
                    channelItem.PropertyChanged += ProfileChannelItem_PropertyChanged;
                    chartItems.Add(channelItem);
                }
            }

            // SetChannelItems also attaches the handler to the display channels and sets the RGB
            // check box visibility.
            SetChannelItems(chartItems);

            profileViewValid = true;
        }

        /// <summary>
        /// Asks for a CSV file name and uses its folder and name stem for one file per plane.
        /// Example: choosing profile.csv for an image with two time points and three planes writes
        /// profile_T0_Z0.csv to profile_T1_Z2.csv. Each plane gets fresh tables, but the additional
        /// rows are copied from the live additional table. Cancelling through the job manager stops
        /// between planes.
        /// </summary>
        public void ExtractAllData()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            CommonFileDialogFilterCollection filterList = new CommonFileDialogFilterCollection();
            filterList.Add(new CommonFileDialogFilter("Comma Separated File", "*.csv"));
            saveFileDialog.Filter = filterList.ToString();
            saveFileDialog.FilterIndex = 0;

            bool? dialogResult = saveFileDialog.ShowDialog(System.Windows.Application.Current.MainWindow, "DocumentPath");
            // Returns only when the dialog explicitly answered false. A null result goes on with
            // the export.
            if ((!dialogResult.GetValueOrDefault()) && dialogResult.HasValue)
            {
                return;
            }

            // Used only to reach the parent folder of the chosen file.
            DirectoryInfo directory = new DirectoryInfo(saveFileDialog.FileName);

            string path = directory.Parent.FullName;
            string tableName = saveFileDialog.SafeFileName;

            ImageDocument document = (ImageDocument)this.Data;
            if (document == null)
                return;
            
            // Strips the extension, so profile.csv gives the prefix profile.
            string imageName = tableName.Remove(tableName.LastIndexOf("."));
            // A clone, so narrowing T and Z below does not change the document's own bounds.
            SubsetBounds subsetBounds = document.Bounds.Clone();
            // The accessor is moved plane by plane, so its start position is saved here and put
            // back after the loop.
            int storedTPosition = this.CurrentImageAccessor.Bounds.StartT;
            int storedZPosition = this.CurrentImageAccessor.Bounds.StartZ;
            int counter = 1;
            // Stored as a double so the divisions below give fractions. With 5 time points and 4
            // planes this is 20, and after the k-th plane the job reports k/20 of 100 percent.
            double amountPictures = document.Bounds.SizeT * document.Bounds.SizeZ;
            double progress = counter / amountPictures;
            bool notCancelled = true;
            Exception error = null;
            // The job polls these lambdas: the first gives the percentage, the second any error,
            // and the third runs on cancel and clears notCancelled, which both loop conditions
            // check.
            ProgressJob progressJob = ProgressJob.Create(() => { return 100.0 * progress; },
                                                         () => error,
                                                         () => { notCancelled = false; });
            progressJob.Name = "2D Profile";
            progressJob.Message = "Saving...";

            ApplicationJobManager.Instance.Add(progressJob);
            try
            {
                for (int t = 0; notCancelled && t < document.Bounds.SizeT; t++)
                {
                    //Only analyze in one time part of the image.
                    subsetBounds.SizeT = 1;
                    // Narrows the clone to this single time point, which is what the ImageAnalyzer
                    // fallback reads.
                    subsetBounds.StartT = t;

                    // The profile measurers read CurrentImageAccessor rather than the bounds
                    // passed in, so the accessor itself must point at the plane being exported.
                    this.CurrentImageAccessor.Bounds.SetStart(ImageDimension.T, t);
                    for (int z = 0; notCancelled && z < document.Bounds.SizeZ; z++)
                    {
                        //Only analyze in one level part of the image.
                        subsetBounds.SizeZ = 1;
                        subsetBounds.StartZ = z;
                        // Same reason as for the time position: profile graphics are measured on
                        // the accessor's current plane.
                        this.CurrentImageAccessor.Bounds.SetStart(ImageDimension.Z, z);

                        double[][] profiles = null;
                        // Uses the selected graphic. With no selection it gives one empty row,
                        // which produces header-only tables.
                        AnalyzeImage(out profiles, subsetBounds);

                        // A plane without a result writes no file, but the progress still
                        // advances.
                        if (profiles != null)
                        {
                            TableDocument mainTable;
                            // Fresh local tables, so the live tables in the view are not changed
                            // by the export.
                            InitMainTable(out mainTable, 0);
                            TableDocument addTable;
                            InitAdditionalTable(out addTable);

                            FillMainDataTable(mainTable, addTable, profiles);
                            // Copies the rows of the live additional table into addTable and
                            // recomputes their channel values from this plane's main table.
                            this.FillAdditionalTable(mainTable, addTable);

                            // Adds the image name and the T/Z lines above the data before saving.
                            TableDocument destinationTable = JoinedTables(mainTable, addTable, true, t, z);
                            destinationTable.SaveCopy(path + @"\" + imageName + "_T" + t + "_Z" + z + ".csv");
                        }
                        // Post-increment: the first plane reports 1/amountPictures and the last
                        // reports 1.0.
                        progress = counter++ / amountPictures;
                    }
                }
                // Puts the accessor back on the plane the user was viewing. This runs only if no
                // exception occurred.
                this.CurrentImageAccessor.Bounds.SetStart(ImageDimension.Z, storedZPosition);
                this.CurrentImageAccessor.Bounds.SetStart(ImageDimension.T, storedTPosition);
                // A cancel is reported to the job through the error lambda. No exception is thrown
                // in that case.
                if (!notCancelled)
                {
                    error = new OperationCanceledException("Operation canceled by user.");
                }
            }
            catch (Exception ex)
            {
                // The job sees the failure through the error lambda before the exception travels
                // on. The finally block removes the job either way.
                error = ex;
                throw;
            }
            finally
            {
                ApplicationJobManager.Instance.Remove(progressJob);
            }
        }

        /// <summary>
        /// Opens the TableWindows Documents.
        /// </summary>
        public void OpenExtractedDataAsDocument()
        {
            // Raises the busy counter. The finally block lowers it again even if opening a
            // document throws.
            this.BusyMode(true);

            try
            {
                // Only non-empty tables are opened, and as copies, so later refills of the live
                // tables do not change the opened documents.
                if (mainTableDoc.RowCount > 0)
                {
          
                    // Example: a current document named cells.tif gives cells_ProfileData, or the
                    // localized form of that suffix.
                    string displayTableName = Path.GetFileNameWithoutExtension(DocumentContainerArea.Instance.CurrentDocument.Name) + "_" + Localizer.Instance.GetString("Image2DProfileView_ProfileProfileTableName", "ProfileData");

                    OpenSpecExtractedDataAsDocument(mainTableDoc.Copy(), displayTableName);
                }
                if (additionalTableDoc.RowCount > 0)
                {

                    string displayTableName = Path.GetFileNameWithoutExtension(DocumentContainerArea.Instance.CurrentDocument.Name) + "_" + Localizer.Instance.GetString("Image2DProfileView_ProfileMeasurementTableName", "ProfileMeasurement");

                    OpenSpecExtractedDataAsDocument(additionalTableDoc.Copy(), displayTableName);
                }
            }
            finally
            {
                this.BusyMode(false);
            }
        }

        /// <summary>
        /// The name is set before the table is added to the container. The table is marked modified
        /// only after it has been added.
        /// </summary>
        public void OpenSpecExtractedDataAsDocument(TableDocument table, string name)
        {
            table.Name = name;

            DocumentContainerArea.Instance.Add(table, true);
            table.IsModified = true;
        }

        /// <summary>
        /// Attaches or detaches the shared channel handler on both the channel items and the
        /// display channels, depending on IsActive. Unlike AttachToChannels it does not unsubscribe
        /// first, so each call while active adds one more subscription per item.
        /// </summary>
        public void HandleProfileChannelPropertyChangedRegisteredHandlers()
        {
            // if the viewmodel is not the active one, delete the registrated handlers
            if (!IsActive)
            {
                foreach (ProfileChannelItem_New item in this.profileChannelItems)
                {
                    item.PropertyChanged -= ProfileChannelItem_PropertyChanged;
                }
                foreach (ChannelSetting item in DisplaySetting.Channels)
                {
                    item.PropertyChanged -= ProfileChannelItem_PropertyChanged;
                }
            }
            // if the viecmodel gets active, register the corresponding handlers
            else
            {
                foreach (ProfileChannelItem_New item in this.profileChannelItems)
                {
                    item.PropertyChanged += ProfileChannelItem_PropertyChanged;
                }
                foreach (ChannelSetting item in DisplaySetting.Channels)
                {
                    item.PropertyChanged += ProfileChannelItem_PropertyChanged;
                }
            }
        }



        #region ChannelSetting IsSelected functions

        /// <summary>
        /// adds the propertyChanged Method to the ChannelSetting elements
        /// </summary>
        /// <param name="channelCollection"> the ChannelSettingCollection of the new activeImage </param>
        public void AttachToChannels(ChannelSettingCollection channelCollection)
        {
            // A null collection is ignored. For each channel the handler is removed and then added
            // again, so repeated calls leave exactly one subscription; removing a handler that is
            // not subscribed does nothing.
            if (channelCollection != null)
            {
                foreach (ChannelSetting channel in channelCollection)
                {
                    // A new delegate each time, but delegates for the same target and method
                    // compare equal, so the removal finds an earlier subscription.
                    PropertyChangedEventHandler myEventHandler = ProfileChannelItem_PropertyChanged;

                    channel.PropertyChanged -= myEventHandler;
                    channel.PropertyChanged += myEventHandler;
                }
            }
        }

        /// <summary>
        /// removes the propertyChanged Method to the ChannelSetting elements
        /// </summary>
        /// <param name="channelCollection"> the ChannelSettingCollection of the old activeImage </param>
        public void DetachFromChannels(ChannelSettingCollection channelCollection)
        {
            // A null collection is ignored. Called on deactivation so an inactive view model no
            // longer redraws when another view changes the channels.
            if (channelCollection != null)
            {
                foreach (ChannelSetting channel in channelCollection)
                {
                    PropertyChangedEventHandler myEventHandler = ProfileChannelItem_PropertyChanged;

                    channel.PropertyChanged -= myEventHandler;
                }
            }
        }

        #endregion



        /// <summary>
        /// Every notification, including the ones this class raises for the view, passes through
        /// here under a working cursor. Initialization and image changes rebuild and re-analyse.
        /// Graphic or step changes build the tables the first time and re-analyse after that. A new
        /// document gets a new analyzer.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Show that Mouse is processing.
            Cursor previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Zenlelio.Micro.Resources.Cursors.Working;

            // The base handling runs first, so bindings and other listeners see the change before
            // the profile is recomputed.
            base.OnPropertyChanged(e);

            if (e.PropertyName.Equals("Initialization") || e.PropertyName.Equals("CurrentImageAccessor"))
            {
                // Does nothing after its first successful run, because of profileViewValid.
                BuildImageProfileChart();

                // If the image changed, measure the selected profile graphic again.
                if (e.PropertyName.Equals("CurrentImageAccessor"))
                {
                    var polyProfileGraphic = this.selectedGraphicElement as ProfileGraphics;
                    if (polyProfileGraphic != null)
                    {
                        // Marking the profile invalid makes the measurer compute it again for the
                        // new image instead of keeping the old profile. Here the display settings
                        // are passed along with the accessor.
                        polyProfileGraphic.IsProfileValid = false;
                        IMeasure polyMeasureObject = FeatureMeasurer.GetSpecialMeasurer(polyProfileGraphic);
                        if (polyMeasureObject != null)
                        {
                            polyMeasureObject.Measure(CurrentImageAccessor, DisplaySetting);
                        }
                    }
                    var rectProfileGraphics = this.selectedGraphicElement as RectangleProfileGraphics;
                    if (rectProfileGraphics != null)
                    {
                        rectProfileGraphics.IsProfileValid = false;
                        IMeasure rectMeasureObject = FeatureMeasurer.GetSpecialMeasurer(rectProfileGraphics);
                        if (rectMeasureObject != null)
                        {
                            rectMeasureObject.Measure(CurrentImageAccessor, DisplaySetting);
                        }
                    }
                }
                // Re-measures through AnalyzeImage, refills the main table and redraws the chart
                // for the current plane.
                AnalyzeImage();

                // During playback an extra notification lets the view refresh the additional table
                // for each frame.
                if (Player.IsPlaying)
                    OnPropertyChanged("RefreshAdditionalTableOnPlay");
            }
            else if (e.PropertyName.Equals("SelectedGraphicElement") || e.PropertyName.Equals("PixelDistance"))
            {
                // The first time, only empty tables are built. No analysis runs in this branch
                // until the next such notification.
                if (!initializedMainTable)
                {
                    InitMainTable(0);
                    if (!initializedAdditionalTable)
                        InitAdditionalTable();
                }
                else
                {
                    // For a pixel-step change, the first selected overlay element gets the new
                    // step and is measured again, but only when its own step differs.
                    if (e.PropertyName.Equals("PixelDistance"))
                    {
                        // Reads the overlay's current selection rather than
                        // selectedGraphicElement, so the graphic that is updated is the one
                        // selected in the overlay.
                        GraphicElementCollection selectedElements = Overlay.SelectedElements;
                        if ((selectedElements != null) && (selectedElements.Count > 0))
                        {
                            var polyProfileGraphic = selectedElements[0] as ProfileGraphics;
                            if (polyProfileGraphic != null)
                            {
                                if (polyProfileGraphic.PixelDistance != PixelDistance)
                                {
                                    polyProfileGraphic.PixelDistance = PixelDistance;
                                    polyProfileGraphic.IsProfileValid = false;
                                    IMeasure polyMeasureObject = FeatureMeasurer.GetSpecialMeasurer(polyProfileGraphic);
                                    if (polyMeasureObject != null)
                                    {
                                        polyMeasureObject.Measure(CurrentImageAccessor);
                                    }
                                }
                            }
                            var rectProfileGraphics = selectedElements[0] as RectangleProfileGraphics;
                            if (rectProfileGraphics != null)
                            {
                                if (rectProfileGraphics.PixelDistance != PixelDistance)
                                {
                                    rectProfileGraphics.PixelDistance = PixelDistance;
                                    rectProfileGraphics.IsProfileValid = false;
                                    IMeasure rectMeasureObject = FeatureMeasurer.GetSpecialMeasurer(rectProfileGraphics);
                                    if (rectMeasureObject != null)
                                    {
                                        rectMeasureObject.Measure(CurrentImageAccessor);
                                    }
                                }
                            }
                        }
                    }
                    // Runs for both SelectedGraphicElement and PixelDistance once the tables
                    // exist.
                    AnalyzeImage();
                }
            }
            // When the Document (and therefore the properties) change.
            else if (e.PropertyName.Equals("Data"))
            {
                // For data that is not an image, the cursor is restored before the early return,
                // because the final restore is skipped.
                var doc = Data as ImageDocument;
                if (doc == null)
                {
                    Mouse.OverrideCursor = previousCursor;
                    return;
                }

                // Starts with null bounds. AnalyzeImage sets ImageAccessorBounds before every
                // analysis.
                imageAnalyzer = new ImageAnalyzer(null);
                imageAnalyzer.ImageDocument = Data as ImageDocument;
            }

            Mouse.OverrideCursor = previousCursor;
        }

        /// <summary>
        /// Detaches from the display channels so channel edits made elsewhere no longer reach this
        /// chart.
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            if (this.DisplaySetting != null)
            {
                DetachFromChannels(DisplaySetting.Channels);
            }
        }

        #region Private Methods

        /// <summary>
        /// this Method is identifying the right position of given index of the measurecursor in array values. 
        /// The right value is the next smaller value in array in comparism to the index of the measurecursor
        /// </summary>
        /// <param name="table">table whose first column holds the distances</param>
        /// <param name="valueToFind">position of the measure cursor</param>
        /// <returns>row index of the nearest distance, or -1 if the position lies beyond the last one</returns>
        static int FindClosestValue(TableDocument table, double valueToFind)
        {
            // Column 0 of the table must hold the distances in ascending order, as
            // FillMainDataTable writes them.
            DataTableAccessView tableAccessView = table.AccessDataView;

            int length = tableAccessView.RowCount;

            // Returns -1 if MeasureCursor Position is bigger than last Value in values.
            if (valueToFind > (double)tableAccessView.GetValue(length - 1, 0))
                return -1;

            // Counts the position
            int i = 1;
            // Stops at the first row whose distance is greater than the cursor position, so the
            // position lies between rows i - 1 and i.
            for (i = 1; i < length; i++)
            {
                // sets i when trigger value is between i-1, i
                if (valueToFind < (double)tableAccessView.GetValue(i, 0))
                    break;
            }

            // No later row exists, so the last row is the nearest one.
            if (i >= length)
                return length - 1;

            // Compare distance to value i-1, i and returns nearest value.
            double distToSmaller = valueToFind - (double)tableAccessView.GetValue(i - 1, 0);
            // Example: distances 0, 0.5 and 1.0 with a cursor at 0.7 stop at i = 2. The distances
            // are 0.2 to the row below and 0.3 to the row above, so row 1 is returned.
            double distToNext = (double)tableAccessView.GetValue(i, 0) - valueToFind;

            // On an exact tie, the later row i is returned.
            if (distToSmaller < distToNext )
                return i - 1;
            else
                return i;
        }

        /// <summary>
        /// called if one of the Properties of ProfileChannelItem_New are changed
        /// </summary>
        private void ProfileChannelItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // will call functions based on whether the changed property belongs to a usermade ProfileChannelItem_New,
            // based on channelsettings in the current documents displaysettings (sender=ProfileChannelItem_New)
            // or based upon new active images channelsettings
            // (sender=ChannelSetting)

            //figuring out, what object changed
            ProfileChannelItem_New cItem = null;
            // The type checks below compare exact types, so a sender of a derived type matches
            // neither and is ignored.
            ChannelSetting cSetting = null;
            int channelIndex = -1; //index of changed channel
            if (sender.GetType() == typeof(ProfileChannelItem_New))
            {
                cItem = sender as ProfileChannelItem_New;
            }
            else if (sender.GetType() == typeof(ChannelSetting))
            {
                cSetting = sender as ChannelSetting;
            }

            // Only IsSelected, Color and PaletteName changes are handled. All other property names
            // fall through.
            if (cSetting != null || cItem != null)
            {
                // if property changed by an active image, which has multiple channels
                // it will redefine the appearence of the graphic drawn,
                // based upon the elements of the channelsetting
                if (e.PropertyName == "IsSelected")
                {
                    // if document has multiple channels
                    if (DisplaySetting.IsMultiChannel)
                    {
                        //recalls the method to recreate the appearence of the graphic drawn
                        if (imageDoubleArray != null)
                        {
                            // Redraws from the stored arrays without measuring again. The series
                            // loop already skips the newly unselected channel.
                            FillChartWithImagePixels();
                        }

                        //finds the index of the ChannelSetting which was changed and triggered the current method
                        if (cSetting == null)
                            return;
                        channelIndex = -1;
                        // Finds the index of the sending display channel, which decides which
                        // table columns to toggle.
                        for (int i = 0; i < DisplaySetting.Channels.Count; i++)
                        {
                            if (DisplaySetting.Channels[i].Equals(cSetting))
                            {
                                channelIndex = i;
                                break;
                            }
                        }

                        //hide or show the columns in the main table and additional table regarding to the new value of IsSelected in the changed ChannelSetting
                        mainTableDoc.TableConfigView.Columns[channelIndex + 1].Visible = cSetting.IsSelected ? Visibility.Visible : Visibility.Hidden;
                        // The main table keeps the distance in column 0, so channel k is column k
                        // + 1. The additional table has five fixed columns (Nr, Tool, Position1,
                        // Position2, PositionDif), so channel k is column k + 5. Example: channel
                        // 2 toggles main column 3 and additional column 7.
                        additionalTableDoc.TableConfigView.Columns[channelIndex + 5].Visible = cSetting.IsSelected ? Visibility.Visible : Visibility.Hidden;
                        //let the tables know they have been changed
                        mainTableDoc.RaiseDataChanged();
                        additionalTableDoc.RaiseDataChanged();
                    }
                    // if the changed IsSelected Property belongs to a usermade ProfileChannelItem_New
                    // it will recreate the appearence of the plotted graphic as well as the appearence
                    // of the main table and additional table
                    else
                    {
                        // Returns while the handler itself is re-checking an item, and for
                        // display-channel senders, which carry no channel item here.
                        if (this.lockChannelEvent || cItem == null)
                            return;

                        // if a property was unchecked
                        if (cItem.IsSelected == false)
                        {
                            // The item that was just unchecked is already false, so finding any
                            // selected item means at least one other line stays plotted.
                            bool isOneTableChannelShown = false;
                            foreach (ProfileChannelItem_New channelItem in ChannelItems)
                            {
                                // if there is more than one table channel shown we set isOnetableChannelShown
                                if (channelItem.IsSelected)
                                {
                                    isOneTableChannelShown = true;
                                    break;
                                }
                            }

                            // if one more channel besides the changed one will stay checked, recall FillChartWithImagePixels
                            if (isOneTableChannelShown == true && imageDoubleArray != null)
                                FillChartWithImagePixels();
                            // if there would be no channel selected for plotting this will revert the last uncheck action of the user
                            else
                            {
                                // Refuses to leave the chart with no line by checking the item
                                // again. The lock makes the nested notification return at once,
                                // and the column code below then runs with IsSelected true, so the
                                // columns stay visible.
                                this.lockChannelEvent = true;
                                cItem.IsSelected = true;
                                this.lockChannelEvent = false;
                            }
                        }
                        else if (imageDoubleArray != null)
                        {
                            FillChartWithImagePixels();
                        }

                        // hide the main table columns which belong to the unchecked plot line (gray, red,...)
                        // and display those belonging to a new check
                        if (cItem.Name == Localizer.Instance.GetString("Image2DProfileView_Grey", "Grey"))
                        {
                            // Items are matched by their localized names, the same strings
                            // BuildImageProfileChart uses. Grey maps to main column 1 and
                            // additional column 5, and R, G and B map to main columns 2 to 4 and
                            // additional columns 6 to 8.
                            this.mainTableDoc.TableConfigView.Columns[1].Visible = cItem.IsSelected ? Visibility.Visible : Visibility.Hidden;
                            this.additionalTableDoc.TableConfigView.Columns[5].Visible = cItem.IsSelected ? Visibility.Visible : Visibility.Hidden;
                        }
                        else if (cItem.Name == Localizer.Instance.GetString("Image2DProfileView_Red", "Red"))
                        {
                            this.mainTableDoc.TableConfigView.Columns[2].Visible = cItem.IsSelected ? Visibility.Visible : Visibility.Hidden;
                            this.additionalTableDoc.TableConfigView.Columns[6].Visible = cItem.IsSelected ? Visibility.Visible : Visibility.Hidden;
                        }
                        else if (cItem.Name == Localizer.Instance.GetString("Image2DProfileView_Green", "Green"))
                        {
                            this.mainTableDoc.TableConfigView.Columns[3].Visible = cItem.IsSelected ? Visibility.Visible : Visibility.Hidden;
                            this.additionalTableDoc.TableConfigView.Columns[7].Visible = cItem.IsSelected ? Visibility.Visible : Visibility.Hidden;
                        }
                        else if (cItem.Name == Localizer.Instance.GetString("Image2DProfileView_Blue", "Blue"))
                        {
                            this.mainTableDoc.TableConfigView.Columns[4].Visible = cItem.IsSelected ? Visibility.Visible : Visibility.Hidden;
                            this.additionalTableDoc.TableConfigView.Columns[8].Visible = cItem.IsSelected ? Visibility.Visible : Visibility.Hidden;
                        }
                    }
                }
                // if the center bar color has been changed, the main tables columns and the profile graphic 
                // will be rerivaluated
                else if (e.PropertyName.Equals("Color") || e.PropertyName.Equals("PaletteName"))
                {
                    // if the active image has multiple channels
                    if (DisplaySetting.IsMultiChannel)
                    {
                        // Only multi-channel images react to colour or palette changes.
                        // Single-band images keep their fixed grey, red, green and blue colours.
                        if (imageDoubleArray != null)
                        {
                            // recall the creation method of the profile graphic
                            FillChartWithImagePixels();
                            // check which channel color has been changed
                            for (int i = 0; i < ChannelItems.Count; i++)
                            {
                                // Channel items and display channels are matched by name, so the
                                // main-table column at i + 1 takes the new channel colour.
                                // Non-solid brushes get white.
                                if (ChannelItems[i].Name.Equals(cSetting.Name))
                                {
                                    // change the color of the main tables column of the changed channel
                                    SolidColorBrush brush = cSetting.ChannelColorBrush as SolidColorBrush;
                                    if (brush != null)
                                    {
                                        mainTableDoc.TableConfigView.Columns[i + 1].ColumnColor = brush;
                                    }
                                    else
                                    {
                                        mainTableDoc.TableConfigView.Columns[i + 1].ColumnColor = GetSolidColorBrushFromBitmapSource();
                                    }
                                }
                            }
                        }
                    }
                }


            }
        }

        /// <summary>
        /// returns the maximum value of given array
        /// </summary>
        private ulong GetMaximumValue(ulong[] values)
        {
            // Starting at 0 means an empty array gives 0.
            ulong result = 0;

            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] > result)
                    result = values[i];
            }

            return result;
        }

        private void SelectTool(ImageHistogramViewModel.Tools2d tool)
        {
            if (tool == this.tool)
                return;

            this.tool = tool;
        }

        /// <summary>
        /// Stores the new table as the live main table, marks it built and lets the view re-bind
        /// through "FilledTables".
        /// </summary>
        private void InitMainTable(int rows)
        {
            TableDocument dataTable;

            InitMainTable(out dataTable, rows);

            this.mainTableDoc = dataTable;
            this.initializedMainTable = true;

            OnPropertyChanged("FilledTables");
        }

        /// <summary>
        /// Column 0 is the distance. Multi-channel images get one column per display channel, grey
        /// images get one intensity column, and colour images get grey, R, G and B columns. The
        /// distance unit comes from the X scaling.
        /// </summary>
        private void InitMainTable(out TableDocument table, int rows)
        {
            TableDocument newTable = new TableDocument();

            newTable.Columns.Add(new DataColumn("Distance", typeof(double)));
            newTable.Columns[0].Caption = Localizer.Instance.GetString("Image2DProfileView_Distance", "Distance");

            // The code is the final column count: 2 means distance plus intensity, and 5 means
            // distance plus grey, R, G and B. It stays -1 for other pixel types, which then get
            // only the distance column.
            int activePixelType = -1;
            int arraySize = -1;

            // If there is multi channel, we are going to plot each channel now.
            if (DisplaySetting.IsMultiChannel)
            {
                newTable.TableConfigView.Columns[0].ColumnColor = Brushes.White;

                int i = 1;
                // Starts at 1 because column 0 is the distance, so display channel k ends up in
                // column k + 1, which is the layout the channel handler relies on.
                foreach (ChannelSetting channelSetting in DisplaySetting.Channels)
                {
                    newTable.Columns.Add(new DataColumn("Channel_" + i.ToString(), typeof(double)));
                    newTable.Columns[i].Caption = channelSetting.Name;
                    newTable.TableConfigView.Columns[i++].ColumnColor = channelSetting.ChannelColorBrush as SolidColorBrush;
                }
            }
            // if there isnt a multi channel image
            else
            {
                // define type of pixel
                switch (CurrentImageAccessor.PixelType)
                {
                    case PixelType.Gray8:
                    case PixelType.Gray16:
                    case PixelType.Gray32Float:
                    case PixelType.Gray64:
                        {
                            activePixelType = 2;
                            break;
                        }
                    case PixelType.Bgr24:
                    case PixelType.Bgr48:
                    case PixelType.Bgr96Float:
                    case PixelType.Bgr192ComplexFloat:
                        {
                            activePixelType = 5;
                            break;
                        }
                }

                // if there is poly profile, arraysize is full imagebounds
                if (rows == 0)
                {
                    arraySize = 1;
                }
                // if there is rectangle profile, arraySize is rows 
                else
                {
                    // if PixelType is RGB, there are 4 columns for every row and i need to know, how many rows there are. Thuis i divide the returnvalue by 4
                    if (activePixelType == 5)
                        arraySize = arraySize / 4;
                }

                // Create Columns
                switch (activePixelType)
                {
                    case 2:
                    {
                        // If image is not RGB, there is only one row (Intensity values of single channel). Add Column
                        newTable.Columns.Add(new DataColumn("Intensity", typeof(double)));
                        newTable.Columns[1].Caption = Localizer.Instance.GetString("Image2DProfileView_Intensity", "Intensity");

                        // set font color of data columns in main table
                        newTable.TableConfigView.Columns[0].ColumnColor = Brushes.White;
                        newTable.TableConfigView.Columns[1].ColumnColor = Brushes.Gray;

                        break;
                    }
                    case 5:
                    {
                        // If image is RGB, there are four rows in imageDoubleArray. Add all four Columns.
                        newTable.Columns.Add(new DataColumn("Gray", typeof(double)));
                        newTable.Columns[1].Caption = Localizer.Instance.GetString("Image2DProfileView_Grey", "Grey");

                        newTable.Columns.Add(new DataColumn("R", typeof(double)));
                        newTable.Columns[2].Caption = "R";

                        newTable.Columns.Add(new DataColumn("G", typeof(double)));
                        newTable.Columns[3].Caption = "G";

                        newTable.Columns.Add(new DataColumn("B", typeof(double)));
                        newTable.Columns[4].Caption = "B";

                        // set font color of data columns in main table
                        newTable.TableConfigView.Columns[0].ColumnColor = Brushes.White;
                        newTable.TableConfigView.Columns[1].ColumnColor = Brushes.Gray;
                        newTable.TableConfigView.Columns[2].ColumnColor = Brushes.Red;
                        newTable.TableConfigView.Columns[3].ColumnColor = Brushes.Green;
                        newTable.TableConfigView.Columns[4].ColumnColor = Brushes.Blue;

                        break;
                    }
                }                
            }

            // set the unit of the measurement in distance column
            newTable.TableConfigView.Columns[0].ColumnUnit = (Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.UnitText;

            // Column captions are localized but the column names stay fixed, so code that reads
            // columns by name does not depend on the language.
            table = newTable;
        }

        /// <summary>
        /// Stores the result as the live additional table and notifies the view, which uses
        /// "InitializedAdditionalTable" to re-bind.
        /// </summary>
        private void InitAdditionalTable()
        {
            TableDocument mainTable;

            InitAdditionalTable(out mainTable);

            this.additionalTableDoc = mainTable;
            this.initializedAdditionalTable = true;

            OnPropertyChanged("InitializedAdditionalTable");
        }

        /// <summary>
        /// Five fixed columns (number, tool, two cursor positions and their difference, all three
        /// positions in the X unit) followed by one Δ column per channel item at index i + 5. The
        /// channel columns follow ChannelItems at build time, not the display channels.
        /// </summary>
        private void InitAdditionalTable(out TableDocument table)
        {
            TableDocument myTableDocument = new TableDocument();

            myTableDocument.Columns.Add(new DataColumn("Nr", typeof(int)));
            myTableDocument.Columns[0].Caption = Localizer.Instance.GetString("Image2DProfileView_Number", "Nr.");
            myTableDocument.Columns.Add(new DataColumn("Tool", typeof(string)));
            myTableDocument.Columns[1].Caption = Localizer.Instance.GetString("Image2DProfileView_Tool", "Tool");
            myTableDocument.Columns.Add(new DataColumn("Position1", typeof(double)));
            myTableDocument.Columns[2].Caption = Localizer.Instance.GetString("Image2DProfileView_Position1", "Position1");
            myTableDocument.Columns.Add(new DataColumn("Position2", typeof(double)));
            myTableDocument.Columns[3].Caption = Localizer.Instance.GetString("Image2DProfileView_Position2", "Position2");
            myTableDocument.Columns.Add(new DataColumn("PositionDif", typeof(double)));
            myTableDocument.Columns[4].Caption = Localizer.Instance.GetString("Image2DProfileView_PositionDif", "\u0394P2-P1");

            string unit = (Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.UnitText;

            // set the unit of measurement in position1 column
            myTableDocument.TableConfigView.Columns[2].ColumnUnit = unit;

            // set the unit of measurement in position2 column
            myTableDocument.TableConfigView.Columns[3].ColumnUnit = unit;

            // set the unit of measurement in position difference column
            myTableDocument.TableConfigView.Columns[4].ColumnUnit = unit;


            // Each channel column caption is Δ followed by the item name, for example ΔRed.
            int i;
            for (i = 0; i < ChannelItems.Count; i++)
            {
                myTableDocument.Columns.Add(new DataColumn("Channel_" + (i + 1).ToString(), typeof(double)));
                myTableDocument.Columns[i + 5].Caption = "\u0394" + ChannelItems[i].Name;
            }

            myTableDocument.TableConfigView.Columns[0].ColumnColor = Brushes.Wheat;
            myTableDocument.TableConfigView.Columns[1].ColumnColor = Brushes.Violet;
            myTableDocument.TableConfigView.Columns[2].ColumnColor = Brushes.Turquoise;
            myTableDocument.TableConfigView.Columns[3].ColumnColor = Brushes.Yellow;
            myTableDocument.TableConfigView.Columns[4].ColumnColor = Brushes.YellowGreen;
            for (int j = 0; j < ChannelItems.Count; j++)
            {
                // The cast works because BuildImageProfileChart creates every item brush as a
                // SolidColorBrush.
                myTableDocument.TableConfigView.Columns[j + 5].ColumnColor = (SolidColorBrush)ChannelItems[j].Brush;
            }
            table = myTableDocument;
        }

        /// <summary>
        /// supplies The Main Chart Table 
        /// </summary>
        private void FillMainDataTable()
        {
            // Refills the live main table from the last analysis and lets the view re-bind.
            FillMainDataTable(this.mainTableDoc, this.additionalTableDoc, this.imageDoubleArray);
            OnPropertyChanged("FilledTables");
        }

        /// <summary>
        /// Does nothing when a table or the data is missing. Otherwise it rebuilds every row from
        /// values and sets the column visibility and rounding. The caller's addTable is touched
        /// only to toggle the channel columns of multi-channel images.
        /// </summary>
        private void FillMainDataTable(TableDocument mainTable, TableDocument addTable, double[][] values)
        {
            if (mainTable == null ||
                addTable == null ||
                values == null ||
                values.GetLength(0) < 1)
                return;

            // Get Scaling from Document metadata and write to axis.
            double scaling = (Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.Value;

            int activePixelType = -1;
            // The number of samples in row 0. It is 0 for the empty row that AnalyzeImage gives
            // when nothing is selected, so the tables end up with no rows.
            int arraySize = values[0].GetUpperBound(0) - values[0].GetLowerBound(0) + 1;

            // If there is multi channel, we are going to plot each channel now.
            if (DisplaySetting.IsMultiChannel)
            {
                int channelCount = DisplaySetting.Channels.Count;

                if (arraySize != -1)
                {
                    // Cleared before refilling, so each analysis replaces the rows instead of
                    // adding to them.
                    mainTable.Rows.Clear();
                    for (int i = 0; i < arraySize; i++)
                    {
                        // Create Coulmns
                        var tableRow = new Object[channelCount + 1];
                        // get scaling
                        tableRow[0] = i * this.pixelDistance * scaling;
                        // The bound expression gives the number of rows in values, so each table
                        // row holds one value per analysed channel. Example: three channels at
                        // sample i give the row {distance, v0[i], v1[i], v2[i]}.
                        for (int j = 0; j < (values.GetUpperBound(0) - values[0].GetLowerBound(0) + 1); j++)
                        {
                            tableRow[j + 1] = values[j][i];
                        }
                        mainTable.AccessDataView.AddDataRow(tableRow);
                    }
                }
                else
                {
                    mainTable.Rows.Clear();
                }

                // Add only the channels, which user wants
                int seriesCount = 1;
                // The additional table's channel columns start after its five fixed columns. Both
                // counters advance for every channel, so column positions match the channel order
                // whether a channel is selected or not.
                int tableRowCount = 5;   // start at column 5
                // Add the datas.
                // Run trough all channels.
                foreach (ChannelSetting channelSetting in DisplaySetting.Channels)
                {
                    if (channelSetting.IsSelected)
                    {
                        mainTable.TableConfigView.Columns[seriesCount++].Visible = Visibility.Visible;
                        addTable.TableConfigView.Columns[tableRowCount++].Visible = Visibility.Visible;
                    }
                    else
                    {
                        mainTable.TableConfigView.Columns[seriesCount++].Visible = Visibility.Hidden;
                        addTable.TableConfigView.Columns[tableRowCount++].Visible = Visibility.Hidden;
                    }
                }
            // if there isnt a multi channel image
            }
            else
            {
                // define type of pixel
                switch (CurrentImageAccessor.PixelType)
                {
                    // Uses the same pixel-type grouping as InitMainTable, so the row width matches
                    // the columns built there.
                    case PixelType.Gray8:
                    case PixelType.Gray16:
                    case PixelType.Gray32Float:
                    case PixelType.Gray64:
                        {
                            activePixelType = 2;
                            break;
                        }
                    case PixelType.Bgr24:
                    case PixelType.Bgr48:
                    case PixelType.Bgr96Float:
                    case PixelType.Bgr192ComplexFloat:
                        {
                            activePixelType = 5;
                            break;
                        }
                }

                // polyline profile
                if (arraySize != -1)
                {
                    switch (activePixelType)
                    {
                        case 2:
                        {
                            // If image is not RGB, there is only one row (Intensity values of single channel). Add Column and fill the chart.
                            mainTable.Rows.Clear();
                            // Each row is {distance, intensity}. Example: with a scaling of 0.2
                            // and a step of 1, sample 4 goes into a row with distance 0.8.
                            for (int i = 0; i < arraySize; i++)
                            {
                                // get scaling
                                var tableRow = new object[2];
                                tableRow[0] = i * this.pixelDistance * scaling;
                                tableRow[1] = values[0][i];
                               
                                mainTable.AccessDataView.AddDataRow(tableRow);
                            }
                            
                            break;
                        }
                        case 5:
                        {
                            // If image is RGB, there are four rows in imageDoubleArray. Add all four Columns and fill chart with all of them.
                            mainTable.Rows.Clear();
                            for (int i = 0; i < arraySize; i++)
                            {
                                // get scaling
                                var tableRow = new object[5];
                                // Rows 0 to 3 of values go into the grey, R, G and B columns in
                                // that order.
                                tableRow[0] = i * this.pixelDistance * scaling;
                                tableRow[1] = values[0][i];
                                tableRow[2] = values[1][i];
                                tableRow[3] = values[2][i];
                                tableRow[4] = values[3][i];
                                
                                mainTable.AccessDataView.AddDataRow(tableRow);
                            }

                            break;
                        }
                    }
                }
                // rectangle profile
                else
                {
                    mainTable.Rows.Clear();
                }
            }

            // Round the data columns to the configured number of decimal places.
            {
                // Rounding applies only to the displayed data columns, from 1 up. The distance
                // column keeps its full precision.
                int dataRound = ApplicationOptions.TableDecimalPlaces;

                for (int i = 1; i < mainTable.AccessDataView.ColumnCount; i++)
                {
                    mainTable.TableConfigView.Columns[i].Round = dataRound;
                }
            }
        }

        /// <summary>
        /// For each row of the live additional table, appends a row to addTable, copies the five
        /// fixed columns and recomputes every channel column from mainTable. A Picker row takes the
        /// value at the distance nearest Position1, and a CaliperX row takes the value at
        /// Position2's row minus the value at Position1's row. Rows of other tools keep empty
        /// channel columns.
        /// </summary>
        private void FillAdditionalTable(TableDocument mainTable, TableDocument addTable)
        {
            if (mainTable == null ||
                addTable == null)
                return;

            // The source is always the live additional table, even when the export passes in fresh
            // tables, so the export writes the user's current measurement rows for every plane.
            for (int i = 0; i < additionalTableDoc.RowCount; i++)
            {
                addTable.AccessDataView.AddDataRow();

                for (int j = 0; j < additionalTableDoc.ColumnCount; j++)
                {
                    // The fixed columns come first in the loop, so the tool name in column 1 is
                    // already copied when the channel columns read it.
                    if (j < 5)
                    {
                        addTable.AccessDataView.SetValue2(i, j, additionalTableDoc.AccessDataView.GetValue(i, j));
                    }
                    // measured elements like pickers or caliperX
                    else
                    {
                        if (addTable.AccessDataView.GetValue(i, 1).ToString().Equals("Picker"))
                        {
                            object posCursor = addTable.AccessDataView.GetValue(i, 2);
                            if (posCursor != null)
                            {
                                // Channel column j of the additional table maps to main column j -
                                // 4. Example: additional column 5 (the first channel) reads main
                                // column 1.
                                int closestRow = FindClosestValue(mainTable, (double)posCursor);
                                object posClosestZero = closestRow < 0 ? null : mainTable.AccessDataView.GetValue(closestRow, j - 4);
                                if (posClosestZero != null)
                                {
                                    addTable.AccessDataView.SetValue2(i, j, posClosestZero);
                                }
                            }
                        }
                        else if (addTable.AccessDataView.GetValue(i, 1).ToString().Equals("CaliperX"))
                        {
                            object posCursorSmaller = addTable.AccessDataView.GetValue(i, 2);
                            object posCursorBigger = addTable.AccessDataView.GetValue(i, 3);
                            if (posCursorSmaller != null && posCursorBigger != null)
                            {
                                int closestRowSmaller = FindClosestValue(mainTable, (double)posCursorSmaller);
                                int closestRowBigger = FindClosestValue(mainTable, (double)posCursorBigger);
                                object posCursorClosestSmaller = closestRowSmaller < 0 ? null : mainTable.AccessDataView.GetValue(closestRowSmaller, j - 4);
                                object posCursorClosestBigger = closestRowBigger < 0 ? null : mainTable.AccessDataView.GetValue(closestRowBigger, j - 4);
                                if (posCursorClosestSmaller != null && posCursorClosestBigger != null)
                                {
                                    // Example: a channel value of 40 at the row nearest Position1
                                    // and 95 at the row nearest Position2 stores 55. The sign
                                    // follows the order of the two cursors.
                                    addTable.AccessDataView.SetValue2(i, j, ((double)posCursorClosestBigger - (double)posCursorClosestSmaller));
                                }
                            }
                        }
                    }
                }

            }

            // call AddDataRow in ImageHistram to prevent crash due to empty Table;
            OnPropertyChanged("InitializedAdditionalTable");
        }

        /// <summary>
        /// Builds a text grid for the CSV file. It optionally starts with the image name, a "T =
        /// …"/"Z = …" row and a blank row, then the additional table's captions and rows, a blank
        /// row, and the main table's captions and rows. Numbers are rounded and written as strings,
        /// and empty cells become empty strings.
        /// </summary>
        private TableDocument JoinedTables(TableDocument mainTable, TableDocument addTable, bool addExtraLines = false, int t = 0, int z = 0)
        {
            if (mainTable == null || addTable == null)
                return null;

            int digitsAfterComma = ApplicationOptions.TableDecimalPlaces;
            // Example: 3 decimal places give the format "0.000". With 0 places the format is
            // empty, and an empty format string makes double.ToString use the general format.
            string formatString = digitsAfterComma > 0 ? "0." : string.Empty;

            for (int i = 0; i < digitsAfterComma; i++)
                formatString += "0";

            TableDocument joinedDataTable = new TableDocument();

            string unit = (Data as ImageDocument).Metadata.Scaling["X"].FormattedValue.UnitText;

            // Columns are named 1, 2, 3 … with one per additional-table column. Only the cell
            // values carry the real captions.
            for (int i = 0; i < addTable.ColumnCount; i++)
            {
                joinedDataTable.Columns.Add(new DataColumn((i+1).ToString()));
                joinedDataTable.TableConfigView.Columns[i].Justification = HorizontalAlignment.Right;
            }

            Object[] tableRow;
            if (addExtraLines == true)
            {
                tableRow = new Object[this.additionalTableDoc.ColumnCount];
                tableRow[0] = Localizer.Instance.GetString("Image2DProfileView_ImageName", "Image name");
                tableRow[1] = (Data as ImageDocument).Name;
                joinedDataTable.AccessDataView.AddDataRow(tableRow);
                // The same array is reused: its first two cells are overwritten for the T/Z row,
                // and any other cells stay null.
                tableRow[0] = "T = " + t;
                tableRow[1] = "Z = " + z;
                joinedDataTable.AccessDataView.AddDataRow(tableRow);
                joinedDataTable.AccessDataView.AddDataRow();
            }

            tableRow = new Object[this.additionalTableDoc.ColumnCount];
            for (int i = 0; i < addTable.ColumnCount; i++)
            {
                // Columns 2 to 4 are the cursor positions and their difference, so their captions
                // get the X unit, for example Position1[µm].
                if (i >= 2 && i <= 4)
                {
                    tableRow[i] = addTable.Columns[i].Caption + "[" + unit + "]";
                }
                else
                {
                    tableRow[i] = addTable.Columns[i].Caption;
                }
            }
            joinedDataTable.AccessDataView.AddDataRow(tableRow);
            for (int i = 0; i < addTable.RowCount; i++)
            {
                tableRow = new Object[this.additionalTableDoc.ColumnCount];
                for (int j = 0; j < addTable.ColumnCount; j++)
                {
                    // Number and tool name are copied as they are, without numeric formatting.
                    if (j < 2)
                    {
                        tableRow[j] = addTable.AccessDataView.GetValue(i, j);
                    }
                    else
                    {
                        object value = addTable.AccessDataView.GetValue(i, j);
                        String formattedValue = String.Empty;
                        // DBNull cells, such as the channel values of rows with no tool match, are
                        // written as empty strings.
                        if (!value.GetType().Equals(typeof(System.DBNull)))
                        {
                            double doubleValue = Convert.ToDouble(value);
                            // Rounds away from zero before formatting. Example: 1.25 with one
                            // decimal place becomes 1.3 and is written as "1.3" with the format
                            // "0.0".
                            if (digitsAfterComma >= 0)
                                doubleValue = Math.Round(doubleValue, digitsAfterComma, MidpointRounding.AwayFromZero);
                            formattedValue = doubleValue.ToString(formatString);
                        }
                        tableRow[j] = formattedValue;
                    }
                }

                joinedDataTable.AccessDataView.AddDataRow(tableRow);
            }

            // A blank row separates the measurement block from the profile block.
            joinedDataTable.AccessDataView.AddDataRow();
            tableRow = new Object[this.additionalTableDoc.ColumnCount];
            for (int i = 0; i < mainTable.ColumnCount; i++)
            {
                if (i == 0)
                {
                    // Only the distance caption gets the unit. The channel captions are written as
                    // they are.
                    tableRow[i] = mainTable.Columns[i].Caption + "[" + unit + "]";
                }
                else
                {
                    tableRow[i] = mainTable.Columns[i].Caption;
                }
            }
            joinedDataTable.AccessDataView.AddDataRow(tableRow);
            for (int i = 0; i < mainTable.RowCount; i++)
            {
                tableRow = new Object[this.additionalTableDoc.ColumnCount];
                for (int j = 0; j < mainTable.ColumnCount; j++)
                {
                    object value = mainTable.AccessDataView.GetValue(i, j);
                    var formattedValue = String.Empty;
                    if (!value.GetType().Equals(typeof(System.DBNull)))
                    {
                        double doubleValue = Convert.ToDouble(value);
                        if (digitsAfterComma >= 0)
                            doubleValue = Math.Round(doubleValue, digitsAfterComma, MidpointRounding.AwayFromZero);
                        formattedValue = doubleValue.ToString(formatString);
                    }
                    tableRow[j] = formattedValue;
                }
                joinedDataTable.AccessDataView.AddDataRow(tableRow);
            }
            return joinedDataTable;
        }

        /// <summary>
        /// Runs the full refresh for the current plane: measure into imageDoubleArray, refill the
        /// main table, notify the view, then redraw the chart. The table is filled before the chart
        /// so both show the same analysis.
        /// </summary>
        private void AnalyzeImage()
        {
            AnalyzeImage(out this.imageDoubleArray, this.CurrentImageAccessor.Bounds.Clone());

            FillMainDataTable();

            OnPropertyChanged("InitializedAdditionalTable");
            FillChartWithImagePixels();
        }

        /// <summary>
        /// With nothing selected, returns one empty row so callers get zero samples instead of
        /// null. Line and rectangle profile graphics are measured on CurrentImageAccessor, and
        /// their Profiles are returned, with bounds unused. Any other graphic is analysed by the
        /// ImageAnalyzer with the given bounds and step.
        /// </summary>
        private void AnalyzeImage(out double[][] result, SubsetBounds bounds)
        {
            result = null;

            if (selectedGraphicElement == null)
            {
                var data2 = new double[1][];
                data2[0] = new double[0];
                result = data2;
                return;
            }

            // If Selected GraphicElement is PolyLineProfileGraphics, write ImageStatistic for choosen Profile depending on choose tool.
            var polyProfileGraphic = selectedGraphicElement as ProfileGraphics;
            if (polyProfileGraphic != null)
            {
                IMeasure myMeasureObject = FeatureMeasurer.GetSpecialMeasurer(polyProfileGraphic);
                if (myMeasureObject != null)
                {
                    myMeasureObject.Measure(CurrentImageAccessor);
                }
                // The measurer writes its result into the graphic, so Profiles is read after
                // Measure. If no measurer is found, the graphic's earlier profile is returned.
                result = polyProfileGraphic.Profiles;
                return;
            }

            // If Selected GraphicElement is RectangleProfileGraphics, write ImageStatistic for choosen Profile depending on choose tool.
            var rectProfileGraphics = selectedGraphicElement as RectangleProfileGraphics;
            if (rectProfileGraphics != null)
            {
                IMeasure rectMeasureObject = FeatureMeasurer.GetSpecialMeasurer(rectProfileGraphics);
                if (rectMeasureObject != null)
                {
                    rectMeasureObject.Measure(CurrentImageAccessor);
                }
                result = rectProfileGraphics.Profiles;
                return;
            }

            // If Selected GraphicElement is not PolyLineProfileGraphics, write ImageStatistic for BoundingBox.
            if (imageAnalyzer == null)
            {
                // Created here only if the Data branch of OnPropertyChanged has not yet set up an
                // analyzer for the document.
                imageAnalyzer = new ImageAnalyzer();
                imageAnalyzer.ImageDocument = Data as ImageDocument;
            }

            // Graphic, step and bounds are set on every call because the analyzer is shared
            // between the live view and the per-plane export.
            imageAnalyzer.ProfileGraphicElement = this.selectedGraphicElement;
            imageAnalyzer.PixelDistance = this.pixelDistance;
            imageAnalyzer.ImageAccessorBounds = bounds;
            imageAnalyzer.AnalyzeProfile();
            result = imageAnalyzer.Profiles;
        }

        #endregion

        #region Helper

        /// <summary>
        /// Always returns white. It is the fallback colour for channels whose brush is not a plain
        /// colour.
        /// </summary>
        static SolidColorBrush GetSolidColorBrushFromBitmapSource()
        {
            return Brushes.White;
        }

        /// <summary>
        /// Nested busy calls are counted: two calls with true followed by one with false leave the
        /// wait cursor showing. reset sets the counter to zero before the current call is counted.
        /// </summary>
        private void BusyMode(bool busy, bool reset = false)
        {
            if (reset)
            {
                busyModeCounter = 0;
            }

            if (busy)
            {
                busyModeCounter++;
            }
            else
            {
                busyModeCounter--;
            }

            if (busyModeCounter > 0)
            {
                // SetCursor changes the current cursor without touching Mouse.OverrideCursor,
                // which the other methods here save and restore on their own.
                Mouse.SetCursor(Cursors.Wait);
            }
            else
            {
                Mouse.SetCursor(Cursors.Arrow);
            }
        }

        /// <summary>
        /// Counts busy calls that have not yet been ended. Only BusyMode changes it.
        /// </summary>
        private int busyModeCounter = 0;
        #endregion
    }
}
