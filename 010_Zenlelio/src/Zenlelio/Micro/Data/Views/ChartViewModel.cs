/*
 * Holds every display setting of a chart and table view (chart type, plotting arrangement, table
 * and chart layout, axes, legend, colours, background image, zoom and series plot settings) and
 * passes each change to every attached Chart. Most setters do this at once through
 * charts.SetProperty, and AttachChart applies the whole state to a new chart through UpdateChart.
 * Four AxisViewModel instances and one LegendViewModel are created and listened to here;
 * Axis_PropertyChanged and Legend_PropertyChanged turn their changes into per-chart calls. When a
 * ChartSetting is made active, ApplyChartSettingsToChartViewModel reads its stored values back
 * into this view model. From then on every notification passing through the OnPropertyChanged
 * override writes the whole state back into that setting and marks it modified. Charts must be
 * added with AttachChart and removed with the Remove methods so their change handlers are hooked
 * and unhooked in pairs, and DisposeViewModel detaches all listeners at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data.Views
{
	/// <summary>
	/// The attribute tags the class with the key "ChartViewModel"; the initial visibility flag goes
	/// straight to the ViewerBase constructor.
	/// </summary>
	[DataContextEntry("ChartViewModel")]
	public class ChartViewModel : ViewerBase
	{
		/// <summary>
		/// Builds every option list the settings UI offers, with localized labels, and picks a
		/// default item in each. It then creates and subscribes to the four axis view models and
		/// the legend view model, loads the user's colour schemes from disk and ends with
		/// UpdateBrushes. Defaults are mostly written to backing fields, not through the public
		/// setters, so the setters' side effects (pushing to charts, recording, write-back) do not
		/// run for them.
		/// </summary>
		public ChartViewModel(bool initiallyVisible)
			: base(initiallyVisible)
		{
			///////////////////////////////////////////////////////////////////////////////
			// PlotTypeItems
			plotTypeItems = new MetadataListItemCollection();
			// Plot type values are stored as the enum itself, so PlotTypeItem's setter can cast
			// Value straight back to CategoryPlotType.
			plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Bar, Localizer.Instance.GetString("CategoryPlotType_Bar", "Bar")));
			plotTypeItems.Add(new MetadataListItem(CategoryPlotType.Line, Localizer.Instance.GetString("CategoryPlotType_Line", "Line")));
			///////////////////////////////////////////////////////////////////////////////
			// AxisItems
			axisItems = new MetadataListItemCollection();
			// Only the two vertical positions are offered here; the horizontal positions are used
			// only by the X axis view models created further down.
			axisItems.Add(new MetadataListItem(AxisLinePosition.LeftVertical, Localizer.Instance.GetString("AxisLinePosition_Left", "Left")));
			axisItems.Add(new MetadataListItem(AxisLinePosition.RigthVertical, Localizer.Instance.GetString("AxisLinePosition_Right", "Right")));
			///////////////////////////////////////////////////////////////////////////////
			// VisibleItems
			visibleItems = new MetadataListItemCollection();
			// The item values are boxed true and false, which VisibleItem unboxes with a bool
			// cast.
			visibleItems.Add(new MetadataListItem(true, Localizer.Instance.GetString("ChartSeriesVisible_Yes", "Yes")));
			visibleItems.Add(new MetadataListItem(false, Localizer.Instance.GetString("ChartSeriesVisible_No", "No")));
			///////////////////////////////////////////////////////////////////////////////
			// PlottingArrangementItems
			plottingArrangementItems = new MetadataListItemCollection();
			// Arrangement values are stored as boxed int, not as the enum, because
			// PlottingArrangementItem compares Value with Equals against int casts, and a boxed
			// enum never equals a boxed int. This starting list matches the one
			// RefreshChartOrganizationLists builds for bar charts.
			plottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitInterleaved, Localizer.Instance.GetString("ChartArrangement_NoSplitInterleaved", "No Split, Interleaved")));
			plottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitSeparated, Localizer.Instance.GetString("ChartArrangement_NoSplitSeparated", "No Split, Separated")));
			plottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedHorizontal, Localizer.Instance.GetString("ChartArrangement_SplitSeparatedHorizontal", "Split, Separated Horizontal")));
			plottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedVertical, Localizer.Instance.GetString("ChartArrangement_SplitSeparatedVertical", "Split, Separated Vertical")));
			plottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedSquare, Localizer.Instance.GetString("ChartArrangement_SplitSeparatedSquare", "Split, Separated Square")));
			// No Split, Interleaved is the default. The two fields below are set directly to the
			// grouping and section layout that PlottingArrangementItem's setter derives for that
			// entry, Separate and NotSectioned.
			plottingArrangementItem = plottingArrangementItems[0];
			this.selectedDataGrouping = ChartDataGrouping.Separate;
			this.sectionChartOrganization = SectionChartType.NotSectioned;
			// Raised while no chart setting is active yet, so the override only forwards the
			// notifications and writes nothing back.
			OnPropertyChanged("PlottingArrangementItem");
			OnPropertyChanged("PlottingArrangementItems");
			///////////////////////////////////////////////////////////////////////////////
			// ValueFontSizeItems
			valueFontSizeItems = new MetadataListItemCollection();
			// Font sizes are plain ints paired with their own text; the first one, 8, becomes the
			// default.
			valueFontSizeItems.Add(new MetadataListItem(8, "8"));
			valueFontSizeItems.Add(new MetadataListItem(9, "9"));
			valueFontSizeItems.Add(new MetadataListItem(10, "10"));
			valueFontSizeItems.Add(new MetadataListItem(11, "11"));
			valueFontSizeItems.Add(new MetadataListItem(12, "12"));
			valueFontSizeItem = valueFontSizeItems[0];
			///////////////////////////////////////////////////////////////////////////////
			// DataGroupingItems
			dataGroupingItems = new MetadataListItemCollection();
			// Grouping values are boxed ints, which DataGroupingItem casts back to
			// ChartDataGrouping.
			dataGroupingItems.Add(new MetadataListItem((int)ChartDataGrouping.Together, Localizer.Instance.GetString("ChartGroupingMode_Together", "Together")));
			dataGroupingItems.Add(new MetadataListItem((int)ChartDataGrouping.Separate, Localizer.Instance.GetString("ChartGroupingMode_Separate", "Separate")));
			// Index 1 is Separate, the same grouping the default arrangement sets above.
			dataGroupingItem = dataGroupingItems[1];
			selectedDataGrouping = (ChartDataGrouping)(dataGroupingItem.Value);
			///////////////////////////////////////////////////////////////////////////////
			// DisplayOptionsItems
			displayOptionsItems = new MetadataListItemCollection();
			// Display option values are the enum itself. The default at index 0 is table only,
			// which matches the Hidden starting value of visibleChartControl.
			displayOptionsItems.Add(new MetadataListItem(ChartAndTableDisplayOptions.TableOnly, Localizer.Instance.GetString("ChartAndTableDisplayOptions_Table", "Table")));
			displayOptionsItems.Add(new MetadataListItem(ChartAndTableDisplayOptions.ChartOnly, Localizer.Instance.GetString("ChartAndTableDisplayOptions_Chart", "Chart")));
			displayOptionsItems.Add(new MetadataListItem(ChartAndTableDisplayOptions.TableAndChartVerticalSplit, Localizer.Instance.GetString("ChartAndTableDisplayOptions_VerticalSplit", "Vertical Split")));
			displayOptionsItems.Add(new MetadataListItem(ChartAndTableDisplayOptions.TableAndChartHorizontalSplit, Localizer.Instance.GetString("ChartAndTableDisplayOptions_HorizontalSplit", "Horizontal Split")));
			displayOptionsItem = displayOptionsItems[0];
			displayOptions = (ChartAndTableDisplayOptions)(displayOptionsItem.Value);
			///////////////////////////////////////////////////////////////////////////////
			// LineStyleListItems
			lineStyleListItems = new MetadataListItemCollection();
			// Each line style item also carries the Dashes of the shared dash style for that
			// style; None is added without a dash array.
			lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.Solid, "Solid", "ChartLineDrawStyle_Solid", SharedResources.GetDashStyle(LineDrawStyle.Solid).Dashes));
			lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dash, "Dash", "ChartLineDrawStyle_Dash", SharedResources.GetDashStyle(LineDrawStyle.Dash).Dashes));
			lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.Dotted, "Dotted", "ChartLineDrawStyle_Dotted", SharedResources.GetDashStyle(LineDrawStyle.Dotted).Dashes));
			lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.DashDot, "DashDot", "ChartLineDrawStyle_DashDot", SharedResources.GetDashStyle(LineDrawStyle.DashDot).Dashes));
			lineStyleListItems.Add(new MetadataListItem(LineDrawStyle.None, "None", "ChartLineDrawStyle_None"));
			lineStyleListItem = lineStyleListItems[0];
			///////////////////////////////////////////////////////////////////////////////
			// SortingOrderListItems
			sortingOrderListItems = new MetadataListItemCollection();
			// Sorting starts at None, index 0.
			sortingOrderListItems.Add(new MetadataListItem(SortingOrder.None, Localizer.Instance.GetString("ChartSortingOrder_None", "None")));
			sortingOrderListItems.Add(new MetadataListItem(SortingOrder.Ascending, Localizer.Instance.GetString("ChartSortingOrder_Ascending", "Ascending")));
			sortingOrderListItems.Add(new MetadataListItem(SortingOrder.Descending, Localizer.Instance.GetString("ChartSortingOrder_Descending", "Descending")));
            sortingOrderListItem = sortingOrderListItems[0];
			///////////////////////////////////////////////////////////////////////////////
			// SortingOrderColumnListItems
			sortingOrderColumnListItems = new MetadataListItemCollection();
			///////////////////////////////////////////////////////////////////////////////
			// ValuesTextDirectionListItems
            valuesTextDirectionListItems = new MetadataListItemCollection();
			// The default is index 1, Above Vertical.
			valuesTextDirectionListItems.Add(new MetadataListItem(ValuesTextPosition.AboveHorizontal, Localizer.Instance.GetString("ChartValueTextDirection_AboveHorizontal", "Above Horizontal")));
			valuesTextDirectionListItems.Add(new MetadataListItem(ValuesTextPosition.AboveVertical, Localizer.Instance.GetString("ChartValueTextDirection_AboveVertical", "Above Vertical")));
			valuesTextDirectionListItems.Add(new MetadataListItem(ValuesTextPosition.InsideVertical, Localizer.Instance.GetString("ChartValueTextDirection_InsideVertical", "Inside Vertical")));
			valuesTextDirectionListItems.Add(new MetadataListItem(ValuesTextPosition.Stacked, Localizer.Instance.GetString("ChartValueTextDirection_Stacked", "Stacked")));
			valuesTextDirectionListItem = valuesTextDirectionListItems[1];
			///////////////////////////////////////////////////////////////////////////////
			// SeriesValuesTextDirectionListItems
			seriesValuesTextDirectionListItems = new MetadataListItemCollection();
			// Series value text starts at Inside Horizontal, index 0.
			seriesValuesTextDirectionListItems.Add(new MetadataListItem(SeriesValuesTextPosition.InsideHorizontal, Localizer.Instance.GetString("SeriesValueTextDirection_InsideHorizontal", "Inside Horizontal")));
			seriesValuesTextDirectionListItems.Add(new MetadataListItem(SeriesValuesTextPosition.InsideVertical, Localizer.Instance.GetString("SeriesValueTextDirection_InsideVertical", "Inside Vertical")));
			seriesValuesTextDirectionListItems.Add(new MetadataListItem(SeriesValuesTextPosition.OutsideLeftCenter, Localizer.Instance.GetString("SeriesValueTextDirection_OutsideLeftCenter", "Outside Left Center")));
			seriesValuesTextDirectionListItems.Add(new MetadataListItem(SeriesValuesTextPosition.OutsideRightCenter, Localizer.Instance.GetString("SeriesValueTextDirection_OutsideRightCenter", "Outside Right Center")));
			seriesValuesTextDirectionListItem = seriesValuesTextDirectionListItems[0];
			///////////////////////////////////////////////////////////////////////////////
			// PieValuesTextDirectionListItems
			pieValuesTextDirectionListItems = new MetadataListItemCollection();
			// Pie value text defaults to index 1, Center.
			pieValuesTextDirectionListItems.Add(new MetadataListItem(PieValuesTextPosition.Outside, Localizer.Instance.GetString("PieValueTextPosition_Outside", "Outside")));
			pieValuesTextDirectionListItems.Add(new MetadataListItem(PieValuesTextPosition.Center, Localizer.Instance.GetString("PieValueTextPosition_Center", "Center")));
			pieValuesTextDirectionListItems.Add(new MetadataListItem(PieValuesTextPosition.Inside, Localizer.Instance.GetString("PieValueTextPosition_Inside", "Inside")));
			pieValuesTextDirectionListItem = pieValuesTextDirectionListItems[1];
			///////////////////////////////////////////////////////////////////////////////
			// FillStyleListItems
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.UpwardsDiagonal, Localizer.Instance.GetString("FillStyle_UpwardsDiagonal", "Upwards Diagonal")));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.Cross, Localizer.Instance.GetString("FillStyle_Cross", "Cross")));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, Localizer.Instance.GetString("FillStyle_DiagonalCross", "Diagonal Cross")));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.DownwardsDiagonal, Localizer.Instance.GetString("FillStyle_DownwardsDiagonal", "Downwards Diagonal")));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.HorizontalLine, Localizer.Instance.GetString("FillStyle_HorizontalLine", "Horizontal Line")));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.VerticalLine, Localizer.Instance.GetString("FillStyle_VerticalLine", "Vertical Line")));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.Solid, Localizer.Instance.GetString("FillStyle_Solid", "Solid")));
            this.lineFillStyleListItems.Add(new MetadataListItem(FillStyle.None, Localizer.Instance.GetString("FillStyle_None", "None")));
            // Line and bar fill lists hold the same eight styles in the same order. Index 7 is
            // None, so line plots default to no fill.
            this.lineFillStyleListItem = lineFillStyleListItems[7];
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.UpwardsDiagonal, Localizer.Instance.GetString("FillStyle_UpwardsDiagonal", "Upwards Diagonal")));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.Cross, Localizer.Instance.GetString("FillStyle_Cross", "Cross")));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, Localizer.Instance.GetString("FillStyle_DiagonalCross", "Diagonal Cross")));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.DownwardsDiagonal, Localizer.Instance.GetString("FillStyle_DownwardsDiagonal", "Downwards Diagonal")));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.HorizontalLine, Localizer.Instance.GetString("FillStyle_HorizontalLine", "Horizontal Line")));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.VerticalLine, Localizer.Instance.GetString("FillStyle_VerticalLine", "Vertical Line")));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.Solid, Localizer.Instance.GetString("FillStyle_Solid", "Solid")));
            this.barFillStyleListItems.Add(new MetadataListItem(FillStyle.None, Localizer.Instance.GetString("FillStyle_None", "None")));
            // Index 6 is Solid, so bar plots default to a solid fill.
            this.barFillStyleListItem = barFillStyleListItems[6];
            // Chart area fill items also carry a preview brush built from the chartAreaColor field
            // and dark gray. The field is still unassigned here; the ChartAreaColor setter
            // rebuilds this list with the chosen colour.
            this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.UpwardsDiagonal, "Upwards Diagonal", "FillStyle_UpwardsDiagonal",
                    FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.UpwardsDiagonal)));
            this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.Cross, "Cross", "FillStyle_Cross",
                    FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.Cross)));
            this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, "Diagonal Cross", "FillStyle_DiagonalCross",
                    FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.DiagonalCross)));
            this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.DownwardsDiagonal, "Downwards Diagonal", "FillStyle_DownwardsDiagonal",
                    FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.DownwardsDiagonal)));
            this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.HorizontalLine, "Horizontal Line", "FillStyle_HorizontalLine",
                    FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.HorizontalLine)));
            this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.VerticalLine, "Vertical Line", "FillStyle_VerticalLine",
                    FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.VerticalLine)));
            this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.Solid, "Solid", "FillStyle_Solid",
                    FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.Solid)));
            this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.None, "None", "FillStyle_None",
                    FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.None)));
            // Index 6 is Solid. It is stored in the field only, so ChartAreaFillStyle keeps its
            // default value until an item is chosen through the property.
            this.chartAreaFillStyleListItem = chartAreaFillStyleListItems[6];
            ///////////////////////////////////////////////////////////////////////////////
            // StrokeThicknessListItems
            strokeThicknessListItems = new MetadataListItemCollection();
            // Steps of 0.25 from 0.25 up to 10 give 40 entries. 0.25 is exact in binary, so the
            // repeated addition reaches exactly 10 and that last value is included. The text uses
            // the current culture, so 0.25 can appear as "0,25 px".
            for (double val = 0.25; val <= 10; val += 0.25)
            {
                strokeThicknessListItems.Add(new MetadataListItem(val, val.ToString() + " px"));
            }
            // The thinnest stroke, 0.25, is the default.
            strokeThicknessListItem = strokeThicknessListItems[0];
			///////////////////////////////////////////////////////////////////////////////
			// BottomXAxis
			xAxisBottomViewModel = new AxisViewModel(Localizer.Instance.GetString("ChartDefaultLabel_XAxis", "X Axis"), AxisType.Abscissa, AxisLinePosition.BottomHorizontal);
			// Every axis view model is wired to Axis_PropertyChanged, which forwards its changes
			// to all charts; DisposeViewModel removes these handlers again.
			xAxisBottomViewModel.PropertyChanged += Axis_PropertyChanged;
			///////////////////////////////////////////////////////////////////////////////
			// TopXAxis
			xAxisTopViewModel = new AxisViewModel(Localizer.Instance.GetString("ChartDefaultLabel_XAxis", "X Axis"), AxisType.Abscissa, AxisLinePosition.TopHorizontal);
            // The top X axis and the right Y axis start with DrawAxis off; only the bottom and
            // left axes start with it on.
            xAxisTopViewModel.DrawAxis = false;
			xAxisTopViewModel.PropertyChanged += Axis_PropertyChanged;
			///////////////////////////////////////////////////////////////////////////////
			// LeftYAxis
			yAxisLeftViewModel = new AxisViewModel(Localizer.Instance.GetString("ChartDefaultLabel_YAxis", "Y Axis"), AxisType.Ordinate, AxisLinePosition.LeftVertical);
			yAxisLeftViewModel.PropertyChanged += Axis_PropertyChanged;
			///////////////////////////////////////////////////////////////////////////////
			// RightYAxis
			yAxisRightViewModel = new AxisViewModel(Localizer.Instance.GetString("ChartDefaultLabel_YAxis", "Y Axis"), AxisType.Ordinate, AxisLinePosition.RigthVertical);
            yAxisRightViewModel.DrawAxis = false;
			yAxisRightViewModel.PropertyChanged += Axis_PropertyChanged;
			///////////////////////////////////////////////////////////////////////////////
			// LegendViewModel
			legendViewModel = new LegendViewModel();
			// Legend changes reach the charts through Legend_PropertyChanged.
			legendViewModel.PropertyChanged += Legend_PropertyChanged;
			///////////////////////////////////////////////////////////////////////////////
			// ColorSchemes
			this.ActiveColorScheme = new ColorScheme();
			// If the application has a colour scheme category, its current item is pointed at this
			// view model's active scheme instance.
			ColorSchemeCollection colorScheme = ApplicationDocumentManager.Instance.Categories["ColorScheme"] as ColorSchemeCollection;
			if(colorScheme != null)
			{
				// Only the reference is shared, so schemes copied into activeColorScheme later are
				// seen through this category as well.
				colorScheme.CurrentItem = activeColorScheme;
			}
			// The selectable list holds one ColorScheme per file with the czcols extension found
			// in the top level of the colour scheme subfolder of the current user's data folder,
			// in the order returned.
			colorSchemes = new ColorSchemeCollection();
            DocumentInfoCollection docInfos = ApplicationEnvironment.Instance.FindFiles(ColorSchemeCollection.SubFolder, new SpecialFolder[] { SpecialFolder.CurrentUserData }, "*", new string[] { "czcols" }, FindFileModes.TopDirectoryOnly);
			ColorScheme cs;
			foreach(DocumentInfo di in docInfos)
			{
				cs = new ColorScheme();
				// An exception thrown by Open is not caught here.
				cs.Open(di.FileInfo.FullName);
				colorSchemes.Add(cs);
			}
            ///////////////////////////////////////////////////////////////////////////////
            // CreateImageFromChartModeListItems
            createImageFromChartModeListItems = new MetadataListItemCollection();
            // The two export modes; the CreateImageFromChartModeListItems getter rebuilds this
            // list on every read to match the display option.
            createImageFromChartModeListItems.Add(new MetadataListItem(ImageCreationMode.CurrentView, Localizer.Instance.GetString("ChartExportMode_CurrentView", "Current View")));
            createImageFromChartModeListItems.Add(new MetadataListItem(ImageCreationMode.OnlyChart, Localizer.Instance.GetString("ChartExportMode_OnlyChart", "Only Chart")));
            createImageFromChartModeListItem = createImageFromChartModeListItems[0];

			///////////////////////////////////////////////////////////////////////////////
			UpdateBrushes();
		}

		/// <summary>
		/// The charts currently attached. SetProperty on this collection is how most setters push
		/// one value to all of them at once.
		/// </summary>
		private ChartsCollection charts = new ChartsCollection();
		public ChartsCollection Charts
		{
			get
			{
				return this.charts;
			}
		}

        /// <summary>
        /// Raised by OnNestedPropertyChanged with a group and a property name, unless events are
        /// frozen.
        /// </summary>
        public event NestedPropertyChangedEventHandler NestedPropertyChanged;
        /// <summary>
        /// Donut hole size passed to charts by DonutHoleSize and saved under "DonutHoleSize"; the
        /// default is 10.
        /// </summary>
        private int donutHoleSize = 10;

        /// <summary>
        /// Each option list below pairs a collection of items with the item currently chosen; most
        /// of them are filled and defaulted only in the constructor.
        /// </summary>
        private MetadataListItem strokeThicknessListItem;
        private MetadataListItemCollection strokeThicknessListItems;
        private MetadataListItem valueFontSizeItem;
        private MetadataListItemCollection valueFontSizeItems;
        private MetadataListItem lineStyleListItem;
        private MetadataListItemCollection lineStyleListItems;
        private MetadataListItem valuesTextDirectionListItem;
        private MetadataListItemCollection valuesTextDirectionListItems;
        private MetadataListItem seriesValuesTextDirectionListItem;
        private MetadataListItemCollection seriesValuesTextDirectionListItems;
        private MetadataListItem pieValuesTextDirectionListItem;
        private MetadataListItemCollection pieValuesTextDirectionListItems;
        private MetadataListItem lineFillStyleListItem;
        private MetadataListItemCollection lineFillStyleListItems = new MetadataListItemCollection();
        private MetadataListItem barFillStyleListItem;
        private MetadataListItemCollection barFillStyleListItems = new MetadataListItemCollection();

        /// <summary>
        /// Gets the color setting.
        /// </summary>
        /// <value>The color setting.</value>
        private ChannelSetting colorSetting = new ChannelSetting();
        public ChannelSetting ColorSetting
        {
            get
            {
                return this.colorSetting;
            }
        }

		/// <summary>
		/// One PlotViewModel per series key. AddToPlotViewModels fills it, and UpdateCategoryChart
		/// compares it with each category chart's series to decide bar or line.
		/// </summary>
		PlotViewModelsCollection plotViewModelsCollection = new PlotViewModelsCollection();
		public PlotViewModelsCollection PlotViewModelsCollection
		{
			get
			{
				// Recreated on demand if the field was ever null, so callers always get a
				// collection.
				if(this.plotViewModelsCollection == null)
				{
					this.plotViewModelsCollection = new PlotViewModelsCollection();
				}
				return this.plotViewModelsCollection;
			}
		}

        /// <summary>
        /// Series settings read from a chart setting. ApplyPlotSettingsCollection hands this same
        /// collection to every chart.
        /// </summary>
        private PlotSettingsCollection activePlotSettingsCollection = new PlotSettingsCollection();
        public PlotSettingsCollection ActivePlotSettingsCollection
        {
            get
            {
                return this.activePlotSettingsCollection;
            }
            set
            {
                // Before the swap, Freeze is called on the SeriesColor of each entry in the
                // outgoing collection. This happens even when the same collection is assigned
                // again.
                if(this.activePlotSettingsCollection != null)
                {
                    for(int i = 0; i < this.activePlotSettingsCollection.Count; i++)
                    {
                        this.activePlotSettingsCollection[i].SeriesColor.Freeze();
                    }
                }
                
                if(this.activePlotSettingsCollection != value)
                {
                    this.activePlotSettingsCollection = value;
                    OnPropertyChanged("ActivePlotSettingsCollection");
                }
            }
        }

		/// <summary>
		/// Bar or line plot kind, kept in step with PlotTypeItem.
		/// </summary>
		private CategoryPlotType plotType = CategoryPlotType.Bar;
		public CategoryPlotType PlotType
		{
			get
			{
				return plotType;
			}
			set
			{
				if(this.plotType != value)
				{
					plotType = value;
                    OnPropertyChanged("PlotType");
				}
			}
		}
		MetadataListItem plotTypeItem;
		/// <summary>
		/// Changing the item also sets PlotType to the enum stored in its Value, which raises its
		/// own notification after this one.
		/// </summary>
		public MetadataListItem PlotTypeItem
		{
			get
			{
				return plotTypeItem;
			}
			set
			{
				if(!object.Equals(this.plotTypeItem, value))
				{
					this.plotTypeItem = value;
                    OnPropertyChanged("PlotTypeItem");
                    PlotType = (CategoryPlotType)this.plotTypeItem.Value;
				}
			}
		}

		private MetadataListItemCollection plotTypeItems;
		public MetadataListItemCollection PlotTypeItems
		{
			get
			{
				return plotTypeItems;
			}
		}

		/// <summary>
		/// Axis position chosen through AxisItem; it is only stored and announced here.
		/// </summary>
		private AxisLinePosition axis;
		public AxisLinePosition Axis
		{
			get
			{
				return axis;
			}
			set
			{
				if(this.axis != value)
				{
					this.axis = value;
                    OnPropertyChanged("Axis");
				}
			}
		}

		private MetadataListItem axisItem;
		public MetadataListItem AxisItem
		{
			get
			{
				return axisItem;
			}
			set
			{
				// object.Equals treats two nulls as equal and otherwise uses the item's own
				// Equals, so re-selecting an equal item does nothing.
				if(!object.Equals(this.axisItem, value))
				{
					this.axisItem = value;
					OnPropertyChanged("AxisItem");
                    Axis = (AxisLinePosition)this.axisItem.Value;
				}
			}
		}

		private MetadataListItemCollection axisItems;
		public MetadataListItemCollection AxisItems
		{
			get
			{
				return axisItems;
			}
		}

		/// <summary>
		/// Visibility flag chosen through VisibleItem.
		/// </summary>
		private bool visible = false;
		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				if(this.visible != value)
				{
					this.visible = value;
                    OnPropertyChanged("Visible");
				}
			}
		}

		private MetadataListItem visibleItem;
		/// <summary>
		/// Visible is updated before the item notification, so listeners of VisibleItem already see
		/// the new Visible value.
		/// </summary>
		public MetadataListItem VisibleItem
		{
			get
			{
				return visibleItem;
			}
			set
			{
				if(!object.Equals(this.visibleItem, value))
				{
					this.visibleItem = value;
                    Visible = (bool)this.visibleItem.Value;
					OnPropertyChanged("VisibleItem");
				}
			}
		}

		private MetadataListItemCollection visibleItems;
		public MetadataListItemCollection VisibleItems
		{
			get
			{
				return visibleItems;
			}
		}

		private PlotViewModel activePlotViewModel;
		/// <summary>
		/// Raises its notification on every assignment, even when the value is the same.
		/// </summary>
		public PlotViewModel ActivePlotViewModel
		{
			get
			{
				return activePlotViewModel;
			}
			set
			{
				activePlotViewModel = value;
				OnPropertyChanged("ActivePlotViewModel");
			}
		}

		/// <summary>
		/// Series name list and the chosen entry; both are only stored and announced here.
		/// </summary>
		private MetadataListItemCollection seriesNamesListItems = new MetadataListItemCollection();
		public MetadataListItemCollection SeriesNamesListItems
		{
			get
			{
				return seriesNamesListItems;
			}
		}

		private MetadataListItem seriesNamesListItem = new MetadataListItem();
		public MetadataListItem SeriesNamesListItem
		{
			get
			{
				return seriesNamesListItem;
			}
			set
			{
				// Null assignments are ignored, so the previous item stays selected.
				if(value != null)
				{
					seriesNamesListItem = value;
					OnPropertyChanged("SeriesNamesListItem");
				}
			}
		}

		private string selectedSeriaName = string.Empty;
		/// <summary>
		/// Plain storage without a notification.
		/// </summary>
		public string SelectedSeriaName
		{
			get
			{
				return selectedSeriaName;
			}
			set
			{
				selectedSeriaName = value;
			}
		}

		/// <summary>
		/// Category bar charts are the starting chart type.
		/// </summary>
		private ChartType selectedChartType = ChartType.SectionedBarChart;
		public ChartType SelectedChartType
		{
			get
			{
				return selectedChartType;
			}
			set
			{
				// On a real change the new type is pushed to all charts and the arrangement list
				// is rebuilt for it, which also resets the arrangement to its first entry. Then
				// the type is announced and, while a recording runs, recorded. Unlike
				// DisplayOptions, this does not check the recorder's IsLocked flag.
				if(this.selectedChartType != value)
				{
					selectedChartType = value;
					this.charts.SetProperty("SelectedChartType", value);
					RefreshChartOrganizationLists();
					OnPropertyChanged("SelectedChartType");

					if(Zenlelio.Micro.Utilities.Recorder.Instance.IsRecording)
					{
						Micro.Utilities.Recorder.Instance.TryRecordAction(new RecordedAction("SelectedChartType", RecordedActionType.PropertyChanged, this.selectedChartType));
					}
				}
			}
		}

		private MetadataListItem plottingArrangementItem;
		/// <summary>
		/// Turns the chosen arrangement into a data grouping and a section layout. For every type
		/// other than pie and donut both are set. For pie and donut only the section layout
		/// changes: the first four values, labelled Classic View, Horizontal, Vertical and Square
		/// by RefreshChartOrganizationLists, give NotSectioned, Horizontal, Vertical and Square.
		/// Null is ignored, and this property's notification follows the dependent changes.
		/// </summary>
		public MetadataListItem PlottingArrangementItem
		{
			get
			{
				return plottingArrangementItem;
			}
			set
			{
				if(value != null)
				{
					plottingArrangementItem = value;

					if(SelectedChartType != ChartType.Pie && SelectedChartType != ChartType.Donut)
					{
						// Worked case: Split, Separated Vertical sets grouping Together and
						// section Vertical; No Split, Interleaved sets Separate and NotSectioned.
						// A value that matches no branch leaves both unchanged.
						if(value.Value.Equals((int)ChartPlottingArrangement.NoSplitInterleaved))
						{
							SelectedDataGrouping = ChartDataGrouping.Separate;
							SectionChartOrganization = SectionChartType.NotSectioned;
						}
						else if(value.Value.Equals((int)ChartPlottingArrangement.NoSplitSeparated))
						{
							SelectedDataGrouping = ChartDataGrouping.Together;
							SectionChartOrganization = SectionChartType.NotSectioned;
						}
						else if(value.Value.Equals((int)ChartPlottingArrangement.SplitSeparatedHorizontal))
						{
							SelectedDataGrouping = ChartDataGrouping.Together;
							SectionChartOrganization = SectionChartType.HorizontalSectionChart;
						}
						else if(value.Value.Equals((int)ChartPlottingArrangement.SplitSeparatedVertical))
						{
							SelectedDataGrouping = ChartDataGrouping.Together;
							SectionChartOrganization = SectionChartType.VerticalSectionChart;
						}
						else if(value.Value.Equals((int)ChartPlottingArrangement.SplitSeparatedSquare))
						{
							SelectedDataGrouping = ChartDataGrouping.Together;
							SectionChartOrganization = SectionChartType.SquareSectionChart;
						}
						else if(value.Value.Equals((int)ChartPlottingArrangement.SplitInterleavedVertical))
						{
							SelectedDataGrouping = ChartDataGrouping.Separate;
							SectionChartOrganization = SectionChartType.HorizontalSectionChart;
						}
						else if(value.Value.Equals((int)ChartPlottingArrangement.SplitInterleavedHorizontal))
						{
							SelectedDataGrouping = ChartDataGrouping.Separate;
							SectionChartOrganization = SectionChartType.VerticalSectionChart;
						}
						else if(value.Value.Equals((int)ChartPlottingArrangement.SplitInterleavedSquare))
						{
							SelectedDataGrouping = ChartDataGrouping.Separate;
							SectionChartOrganization = SectionChartType.SquareSectionChart;
						}
					}
					else
					{
						// The pie entry labelled Horizontal holds the NoSplitSeparated value, so
						// selecting it gives the Horizontal layout. Values beyond the first four
						// leave the layout as it was.
						if(value.Value.Equals((int)ChartPlottingArrangement.NoSplitInterleaved))
						{
							SectionChartOrganization = SectionChartType.NotSectioned;
						}
						else if(value.Value.Equals((int)ChartPlottingArrangement.NoSplitSeparated))
						{
							SectionChartOrganization = SectionChartType.HorizontalSectionChart;
						}
						else if(value.Value.Equals((int)ChartPlottingArrangement.SplitSeparatedHorizontal))
						{
							SectionChartOrganization = SectionChartType.VerticalSectionChart;
						}
						else if(value.Value.Equals((int)ChartPlottingArrangement.SplitSeparatedVertical))
						{
							SectionChartOrganization = SectionChartType.SquareSectionChart;
						}
					}
					OnPropertyChanged("PlottingArrangementItem");
				}
			}
		}

		private MetadataListItemCollection plottingArrangementItems;
		public MetadataListItemCollection PlottingArrangementItems
		{
			get
			{
				return plottingArrangementItems;
			}
		}

        private SortingOrder sortingOrder;
        /// <summary>
        /// Pushed to every chart and saved under "SortingOrder"; loading restores it only for bar
        /// and stacked charts.
        /// </summary>
        public SortingOrder SortingOrder
        {
            get
            {
                return sortingOrder;
            }
            set
            {
                if (this.sortingOrder != value)
                {
                    sortingOrder = value;
                    this.charts.SetProperty("SortingOrder", value);
                    OnPropertyChanged("SortingOrder");
                }
            }
        }

        private MetadataListItemCollection sortingOrderListItems;
        public MetadataListItemCollection SortingOrderListItems
        {
            get
            {
                return sortingOrderListItems;
            }
        }

        private MetadataListItem sortingOrderListItem;
        public MetadataListItem SortingOrderListItem
        {
            get
            {
                return sortingOrderListItem;
            }
            set
            {
                // An item whose Value is null is still stored and announced but leaves
                // SortingOrder unchanged. SortingOrder is set before the item is stored, so the
                // charts already have the new order when this notification goes out.
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.SortingOrder = (SortingOrder)value.Value;
                    }
                    sortingOrderListItem = value;
                    OnPropertyChanged("SortingOrderListItem");
                }
            }
        }

        private string sortingOrderColumnKey = null;
        /// <summary>
        /// There is no equality check: every assignment is pushed to the charts and announced.
        /// </summary>
        public string SortingOrderColumnKey
        {
            get
            {
                return sortingOrderColumnKey;
            }
            set
            {
                sortingOrderColumnKey = value;
                this.Charts.SetProperty("SortingOrderColumnKey", value);
                OnPropertyChanged("SortingOrderColumnKey");
            }
        }

        private MetadataListItemCollection sortingOrderColumnListItems;
        public MetadataListItemCollection SortingOrderColumnListItems
        {
            get
            {
                return sortingOrderColumnListItems;
            }
        }

        private MetadataListItem sortingOrderColumnListItem;
        public MetadataListItem SortingOrderColumnListItem
        {
            get
            {
                return sortingOrderColumnListItem;
            }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        // Value is the series key string that InitSortingOrderColumn puts into
                        // each item; the cast fails for any other type.
                        this.SortingOrderColumnKey = (string)(value.Value);
                    }
                    sortingOrderColumnListItem = value;
                    OnPropertyChanged("SortingOrderColumnListItem");
                }
            }
        }

		/// <summary>
		/// The default font uses the application's font family at size 10 in black. The setter
		/// pushes the font to the charts but raises no notification, and the font is not part of
		/// the saved chart setting; UpdateCommonChartProperties hands it to each newly attached
		/// chart.
		/// </summary>
		private TypefaceFont chartTypefaceFont = new TypefaceFont(new Typeface(Micro.Application.ApplicationOptions.FontFamily), 10.0, Brushes.Black);
		public TypefaceFont ChartTypefaceFont
		{
			get
			{
				return chartTypefaceFont;
			}
			set
			{
				this.chartTypefaceFont = value;

                if (this.charts != null)
                {
                    this.charts.SetProperty("ChartTypefaceFont", value);
                }		
			}
		}

        private ChartDataGrouping selectedDataGrouping = ChartDataGrouping.Separate;
        /// <summary>
        /// There is no equality check, so grouping is pushed and announced on every assignment,
        /// including when PlottingArrangementItem applies the same grouping again.
        /// </summary>
        public ChartDataGrouping SelectedDataGrouping
        {
            get
            {
                return selectedDataGrouping;
            }
            set
            {
                selectedDataGrouping = value;
                this.charts.SetProperty("SelectedDataGrouping", value);
                this.OnPropertyChanged("SelectedDataGrouping");
            }
        }
	
		private MetadataListItem dataGroupingItem;
		public MetadataListItem DataGroupingItem
		{
			get
			{
                return dataGroupingItem;
			}
			set
			{
                // A null item fails when its Value is read.
                dataGroupingItem = value;
                SelectedDataGrouping = (ChartDataGrouping)(dataGroupingItem.Value);
                OnPropertyChanged("DataGroupingItem");
			}
		}

		private MetadataListItemCollection dataGroupingItems;
		public MetadataListItemCollection DataGroupingItems
		{
			get
			{
				return dataGroupingItems;
			}
		}

		private double barOverlapFactor = 0;
		/// <summary>
		/// Saved under "OverlapFactor". It is also copied into the new bar settings when
		/// UpdateCategoryChart turns a line series into bars.
		/// </summary>
		public double BarOverlapFactor
		{
			get
			{
				return barOverlapFactor;
			}
			set
			{
				this.barOverlapFactor = value;
				if(this.charts != null)
				{
					this.charts.SetProperty("BarOverlapFactor", value);
				}
                OnPropertyChanged("BarOverlapFactor");
			}
		}

		private double barGapFactor = 0;
		/// <summary>
		/// Saved under "GapFactor" and, like the overlap factor, copied into bar settings created
		/// during a line-to-bar conversion.
		/// </summary>
		public double BarGapFactor
		{
			get
			{
				return barGapFactor;
			}
			set
			{
				this.barGapFactor = value;
				if(this.charts != null)
				{
					this.charts.SetProperty("BarGapFactor", value);
				}
                OnPropertyChanged("BarGapFactor");
			}
		}

		private double pieExplosion = 0;
        /// <summary>
        /// Saved always, but restored on load only when the chart type is pie or donut.
        /// </summary>
        public double PieExplosion
		{
			get
			{
				return pieExplosion;
			}
			set
			{
				this.pieExplosion = value;

				if(this.charts != null)
				{
					this.charts.SetProperty("PieExplosion", value);
				}
                OnPropertyChanged("PieExplosion");
			}
		}

		private double pieStartAngle;
		/// <summary>
		/// Saved always and restored only for pie and donut, like PieExplosion.
		/// </summary>
		public double PieStartAngle
		{
			get
			{
				return pieStartAngle;
			}
			set
			{
				this.pieStartAngle = value;

				if(this.charts != null)
				{
					this.charts.SetProperty("PieStartAngle", value);
				}
                OnPropertyChanged("PieStartAngle");
			}
		}

        private double pieRadius = 100.0d;
        /// <summary>
        /// The default radius is 100. It is not saved in the chart setting; UpdatePieChart gives it
        /// to each attached pie chart.
        /// </summary>
        public double PieRadius
        {
            get
            {
                return pieRadius;
            }
            set
            {
                this.pieRadius = value;

                if (this.charts != null)
                {
                    this.charts.SetProperty("PieRadius", value);
                }
                OnPropertyChanged("PieRadius");
            }
        }

        /// <summary>
        /// Restored on load only when the chart type is Donut.
        /// </summary>
        public int DonutHoleSize
        {
            get
            {
                return donutHoleSize;
            }
            set
            {
                this.donutHoleSize = value;

                if (this.charts != null)
                {
                    this.charts.SetProperty("DonutHoleSize", value);
                }
                OnPropertyChanged("DonutHoleSize");
            }
        }

        private ChartAndTableDisplayOptions displayOptions;
        public ChartAndTableDisplayOptions DisplayOptions
        {
            get
            {
                return displayOptions;
            }
            set
            {
                // The old value is kept only to decide whether the change is recorded.
                ChartAndTableDisplayOptions initialOption = this.displayOptions;
                this.displayOptions = value;
                // CreateImageFromChartModeListItems is announced as well, because its getter
                // rebuilds the export modes for the new display option.
                OnPropertyChanged("DisplayOptions");
                OnPropertyChanged("CreateImageFromChartModeListItems");

                // Recording needs a running, unlocked recorder and a real change.
                // ApplyChartSettingsToChartViewModel locks the recorder while loading, so loaded
                // values are not recorded; the notifications above go out even for the same value.
                if (Zenlelio.Micro.Utilities.Recorder.Instance.IsRecording && !Zenlelio.Micro.Utilities.Recorder.Instance.IsLocked)
                {
                    if (initialOption != value)
                        Micro.Utilities.Recorder.Instance.TryRecordAction(new RecordedAction("ChartDisplayOptions", RecordedActionType.PropertyChanged, this.displayOptions));
                }

            }
        }

        private MetadataListItem displayOptionsItem;
		public MetadataListItem DisplayOptionsItem
		{
			get
			{
				return displayOptionsItem;
			}
			set
			{
                // Only DisplayOptions follows the item; grid positions and visibilities are set by
                // the layout methods such as TableOnly or VerticalSplit.
                displayOptionsItem = value;
                DisplayOptions = (ChartAndTableDisplayOptions)(displayOptionsItem.Value);
				OnPropertyChanged("DisplayOptionsItem");
			}
		}

		private MetadataListItemCollection displayOptionsItems;
		public MetadataListItemCollection DisplayOptionsItems
		{
			get
			{
				return displayOptionsItems;
			}
		}

		private bool drawHighBarInBack;
		/// <summary>
		/// Saved always and restored on load only for category bar charts.
		/// </summary>
		public bool DrawHighBarInBack
		{
			get
			{
				return drawHighBarInBack;
			}
			set
			{
				this.drawHighBarInBack = value;
				this.charts.SetProperty("DrawHighBarInBack", value);
                OnPropertyChanged("DrawHighBarInBack");
			}
		}

        private string xAxisValueFrom = string.Empty;
        public string XAxisValueFrom
        {
            get
            {
                return this.xAxisValueFrom;
            }
            set
            {
                // Pushed to every chart and handed to category, XY and stacked charts on attach.
                this.xAxisValueFrom = value;

                if (this.charts != null)
                {
                    this.charts.SetProperty("XAxisValueFrom", value);
                }		
			    OnPropertyChanged("XAxisValueFrom");
                // Re-raising ShowSeriesName on the active axis lets Axis_PropertyChanged rewrite
                // that axis caption from the new value, as long as the active axis is one of the
                // four subscribed in the constructor.
                if(this.ActiveAxisViewModel != null)
                {
                    this.ActiveAxisViewModel.RaisePropertyChanged("ShowSeriesName");
                }
            }
        }
		
		private ChartOperationModes operationMode = ChartOperationModes.SelectionMode;
		/// <summary>
		/// Mouse mode for the charts, set by SetModeSelect, SetModeZoomRectangle and
		/// SetModePanning; there is no equality check, so every assignment is pushed and announced.
		/// </summary>
		public ChartOperationModes OperationMode
		{
			get
			{
				return operationMode;
			}
			set
			{
				this.operationMode = value;
				if(this.charts != null)
				{
					this.charts.SetProperty("OperationMode", value);
				}
                OnPropertyChanged("OperationMode");
			}
		}

        private bool canZoomRectangle = true;
		/// <summary>
		/// Pushed to the charts on every assignment.
		/// </summary>
		public bool CanZoomRectangle
		{
			get
			{
				return canZoomRectangle;
			}
			set
			{
				canZoomRectangle = value;
				if(this.charts != null)
				{
					this.charts.SetProperty("CanZoomRectangle", value);
				}
                OnPropertyChanged("CanZoomRectangle");
			}
		}

		/// <summary>
		/// Row heights of the bar and line, pie, and donut setting sections.
		/// RefreshChartOrganizationLists sets them for the pie and donut types.
		/// </summary>
		private GridLength rowBarLineHeight = GridLength.Auto;
		public GridLength RowBarLineHeight
		{
			get
			{
				return rowBarLineHeight;
			}
			set
			{
				this.rowBarLineHeight = value;

                OnPropertyChanged("RowBarLineHeight");
			}
		}

		private GridLength rowPieHeight = new GridLength(0, GridUnitType.Pixel);
		public GridLength RowPieHeight
		{
			get
			{
				return rowPieHeight;
			}
			set
			{
				this.rowPieHeight = value;
                OnPropertyChanged("RowPieHeight");
			}
		}

        private GridLength rowDonutHeight = new GridLength(0, GridUnitType.Pixel);
        public GridLength RowDonutHeight
        {
            get
            {
                return rowDonutHeight;
            }
            set
            {
                this.rowDonutHeight = value;
                OnPropertyChanged("RowDonutHeight");
            }
        }

		private bool sectionMode = false;
		/// <summary>
		/// Turning section mode on selects the Horizontal layout. Turning it off returns to
		/// NotSectioned and sets VisibleSwitchAxis.
		/// </summary>
		public bool SectionMode
		{
			get
			{
				return sectionMode;
			}
			set
			{
				this.sectionMode = value;

				if(sectionMode)
				{
					SectionChartOrganization = SectionChartType.HorizontalSectionChart;
				}
				else
				{
					SectionChartOrganization = SectionChartType.NotSectioned;
					VisibleSwitchAxis = true;
				}
                
                OnPropertyChanged("SectionMode");            
			}
		}

		private SectionChartType sectionChartOrganization = SectionChartType.NotSectioned;
		/// <summary>
		/// Only stored and announced here. A chart receives it in UpdateCommonChartProperties, and
		/// only when that chart's legend is in Custom position.
		/// </summary>
		public SectionChartType SectionChartOrganization
		{
			get
			{
				return sectionChartOrganization;
			}
			set
			{
				sectionChartOrganization = value;

				OnPropertyChanged("SectionChartOrganization");          
			}	
		}

        private string chartAreaSource = string.Empty;
        public string ChartAreaSource
        {
            get
            {
                return chartAreaSource;
            }
            set
            {
                // Setting a path loads the image right away through GetImageSource, which also
                // sets VisibleImage. An empty path gives a null ImageSource and hides the image;
                // no notification is raised for the path itself.
                chartAreaSource = value;
                this.ImageSource = GetImageSource(this.ChartAreaSource);
            }
        }

        private BitmapSource imageSource;
        public BitmapSource ImageSource
        {
            get
            {
                return imageSource;
            }
            set
            {
                // A change is pushed to the charts and announced; the same bitmap again does
                // nothing.
                if(this.imageSource != value)
                {
                    imageSource = value;
				    this.charts.SetProperty("ImageSource", value);
                    OnPropertyChanged("ImageSource");
                }
            }
        }
		
		/// <summary>
		/// The default opacity is 0.5. It is announced only inside the null check and is not part
		/// of the saved chart setting.
		/// </summary>
		private double areaAppearanceOpacity = 0.5d;
		public double AreaAppearanceOpacity
		{
			get
			{
				return areaAppearanceOpacity;
			}
			set
			{
				this.areaAppearanceOpacity = value;
                if (this.charts != null)
                {
                    this.charts.SetProperty("AreaAppearanceOpacity", value);
                    OnPropertyChanged("AreaAppearanceOpacity");
                }
			}
		}

		/// <summary>
		/// Saved as "BackgroundImageVisible". GetImageSource also sets it whenever an image path is
		/// applied.
		/// </summary>
		private bool visibleImage;
		public bool VisibleImage
		{
			get
			{
				return visibleImage;
			}
			set
			{
				if(this.visibleImage != value)
				{
					visibleImage = value;
					this.charts.SetProperty("VisibleImage", value);
                    OnPropertyChanged("VisibleImage");
				}
			}
		}

		/// <summary>
		/// Chart and table are placed in a three-by-three grid, and a span of 3 covers the whole
		/// grid. The layout methods TableOnly, ChartOnly and the split methods set these position
		/// and span values together.
		/// </summary>
		private int chartColumnSpan = 3;
		public int ChartColumnSpan
		{
			get
			{
				return chartColumnSpan;
			}
			set
			{
				chartColumnSpan = value;
				OnPropertyChanged("ChartColumnSpan");
			}
		}

		private int chartRowSpan = 3;
		public int ChartRowSpan
		{
			get
			{
				return chartRowSpan;
			}
			set
			{
				chartRowSpan = value;
				OnPropertyChanged("ChartRowSpan");
			}
		}

		private int tableColumnSpan = 3;
		public int TableColumnSpan
		{
			get
			{
				return tableColumnSpan;
			}
			set
			{
				tableColumnSpan = value;
				OnPropertyChanged("TableColumnSpan");
			}
		}

		private int tableRowSpan = 3;
		public int TableRowSpan
		{
			get
			{
				return tableRowSpan;
			}
			set
			{
				tableRowSpan = value;
				OnPropertyChanged("TableRowSpan");
			}
		}

		private int tableColumnPosition;
		public int TableColumnPosition
		{
			get
			{
				return tableColumnPosition;
			}
			set
			{
				tableColumnPosition = value;
				OnPropertyChanged("TableColumnPosition");
			}
		}

		private int chartColumnPosition;
		public int ChartColumnPosition
		{
			get
			{
				return chartColumnPosition;
			}
			set
			{
				chartColumnPosition = value;
				OnPropertyChanged("ChartColumnPosition");
			}
		}

		private int chartRowPosition;
		public int ChartRowPosition
		{
			get
			{
				return chartRowPosition;
			}
			set
			{
				chartRowPosition = value;
				OnPropertyChanged("ChartRowPosition");
			}
		}

		private int tableRowPosition;
		public int TableRowPosition
		{
			get
			{
				return tableRowPosition;
			}
			set
			{
				tableRowPosition = value;
				OnPropertyChanged("TableRowPosition");
			}
		}

		/// <summary>
		/// Hidden only by ChartOnly and Visible in every other layout. VisibleChartControl is the
		/// counterpart, Hidden only by TableOnly.
		/// </summary>
		private Visibility visibleHidden;
		public Visibility VisibleHidden
		{
			get
			{
				return visibleHidden;
			}
			set
			{
				visibleHidden = value;
				OnPropertyChanged("VisibleHidden");
			}
		}

		private Visibility visibleChartControl = Visibility.Hidden;
		public Visibility VisibleChartControl
		{
			get
			{
				return visibleChartControl;
			}
			set
			{
				visibleChartControl = value;
				OnPropertyChanged("VisibleChartControl");
			}
		}

		/// <summary>
		/// Set back to true whenever section mode is turned off.
		/// </summary>
		private bool visibleSwitchAxis = true;
		public bool VisibleSwitchAxis
		{
			get
			{
				return visibleSwitchAxis;
			}
			set
			{
				visibleSwitchAxis = value;
				OnPropertyChanged("VisibleSwitchAxis");
			}
		}

		/// <summary>
		/// True only for the side-by-side layouts, VerticalSplit and TableChartVerticalSplit.
		/// </summary>
		private bool visibilityVerticalSeparatorLines;
		public bool VisibilityVerticalSeparatorLines
		{
			get
			{
				return visibilityVerticalSeparatorLines;
			}
			set
			{
				visibilityVerticalSeparatorLines = value;
				OnPropertyChanged("VisibilityVerticalSeparatorLines");
			}
		}

		private bool enabledSectionMode = true;
		public bool EnabledSectionMode
		{
			get
			{
				return enabledSectionMode;
			}
			set
			{
				// Only a real change is pushed to the charts; Switch turns this on when grouping
				// becomes Together.
				if(enabledSectionMode != value)
				{
					enabledSectionMode = value;
					this.charts.SetProperty("EnabledSectionMode", value);
					OnPropertyChanged("EnabledSectionMode");
				}
			}
		}
		
        private FillStyle chartAreaFillStyle;
        public FillStyle ChartAreaFillStyle
        {
            get
            {
                return chartAreaFillStyle;
            }
            set
            {
                // Only a real change is pushed and announced, so reselecting the same style after
                // a colour change does nothing here.
                if (this.chartAreaFillStyle != value)
                {
                    chartAreaFillStyle = value;
                    this.charts.SetProperty("ChartAreaFillStyle", value);
                    OnPropertyChanged("ChartAreaFillStyle");
                }
            }
        }

        private MetadataListItemCollection chartAreaFillStyleListItems = new MetadataListItemCollection();
        public MetadataListItemCollection ChartAreaFillStyleListItems
        {
            get
            {
                return chartAreaFillStyleListItems;
            }
        }

        private MetadataListItem chartAreaFillStyleListItem;
        public MetadataListItem ChartAreaFillStyleListItem
        {
            get
            {
                return chartAreaFillStyleListItem;
            }
            set
            {
                // An item with a null Value is stored and announced but leaves ChartAreaFillStyle
                // unchanged.
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        ChartAreaFillStyle = (FillStyle)value.Value;
                    }
                    chartAreaFillStyleListItem = value;
                    OnPropertyChanged("ChartAreaFillStyleListItem");
                }
            }
        }

		/// <summary>
		/// Null means no explicit colour. The getter then returns a resource brush, while
		/// charts.SetProperty and the saved setting receive the null field itself.
		/// </summary>
		private Brush chartAreaColor;
        public Brush ChartAreaColor
		{
			get
			{
				if(chartAreaColor == null)
				{
					// FindResource throws if the key is missing from the application's resources.
					return System.Windows.Application.Current.FindResource("Chart_Layer3") as Brush;
				}
				return chartAreaColor;
			}
			set
			{
				if(this.chartAreaColor != value)
				{
                    // Clearing the image path first runs GetImageSource on an empty path, which
                    // nulls ImageSource and clears VisibleImage, so picking a new colour always
                    // drops the background image.
                    this.ChartAreaSource = String.Empty;
					this.chartAreaColor = value;
					this.charts.SetProperty("ChartAreaColor", value);
					OnPropertyChanged("ChartAreaColor");

                    // The fill-style previews are drawn with the colour, so the list is rebuilt
                    // with the new brush and the item at the same position is reselected. For
                    // example, with Solid chosen at index 6 the new Solid item at index 6 becomes
                    // current; ChartAreaFillStyle does not change, so it is not pushed again.
                    int indexFillStyle = chartAreaFillStyleListItems.IndexOf(chartAreaFillStyleListItem);
                    chartAreaFillStyleListItems.Clear();
                    this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.UpwardsDiagonal, "Upwards Diagonal", "FillStyle_UpwardsDiagonal",
                            FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.UpwardsDiagonal)));
                    this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.Cross, "Cross", "FillStyle_Cross",
                            FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.Cross)));
                    this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.DiagonalCross, "Diagonal Cross", "FillStyle_DiagonalCross",
                            FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.DiagonalCross)));
                    this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.DownwardsDiagonal, "Downwards Diagonal", "FillStyle_DownwardsDiagonal",
                            FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.DownwardsDiagonal)));
                    this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.HorizontalLine, "Horizontal Line", "FillStyle_HorizontalLine",
                            FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.HorizontalLine)));
                    this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.VerticalLine, "Vertical Line", "FillStyle_VerticalLine",
                            FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.VerticalLine)));
                    this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.Solid, "Solid", "FillStyle_Solid",
                            FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.Solid)));
                    this.chartAreaFillStyleListItems.Add(new MetadataListItem(FillStyle.None, "None", "FillStyle_None",
                            FillBrush.Create(this.chartAreaColor, Brushes.DarkGray, FillStyle.None)));
                    this.ChartAreaFillStyleListItem = chartAreaFillStyleListItems[indexFillStyle];
				}
			}
		}

        private Brush barItemBorderBrush;
        public Brush BarItemBorderBrush
        {
            get
            {
                // A null brush falls back to the Chart_ScaleText resource in the getter.
                if (barItemBorderBrush == null)
                {
                    return System.Windows.Application.Current.FindResource("Chart_ScaleText") as Brush;
                }
                return barItemBorderBrush;
            }
            set
            {
                // The new brush is pushed to the charts without a notification; UpdateBrushes
                // raises BarItemBorderBrush for bindings.
                if (this.barItemBorderBrush != value)
                {
                    barItemBorderBrush = value;

                    this.charts.SetProperty("BarItemBorderBrush", value);
                }
            }
        }

		/// <summary>
		/// Plot area rectangle, copied from a chart when its legend is moved or repositioned. It is
		/// stored without notification, handed to charts on attach, saved under ChartAreaRect as an
		/// invariant string, and used by GetImageSource to scale background images.
		/// </summary>
		private Rect chartRectPosition = new Rect();
        public Rect ChartRectPosition
        {
            get
            {
                return this.chartRectPosition;
            }
            set
            {
                if (this.chartRectPosition != value)
                {
                    this.chartRectPosition = value;
                }
            }
        }

        /// <summary>
        /// Whole chart rectangle, taken from a chart's BoundingRect when a custom legend moves and
        /// handed to charts on attach; it is not saved.
        /// </summary>
        private Rect completeRectArea = new Rect();
        public Rect CompleteRectArea
        {
            get
            {
                return this.completeRectArea;
            }
            set
            {
                if (this.completeRectArea != value)
                {
                    this.completeRectArea = value;
                }
            }
        }

        /// <summary>
        /// Passed to charts with a custom legend as LoadFromSettingsFile. Chart_PropertyChanged
        /// clears it once a chart reports a custom legend change that no longer comes from a
        /// settings file.
        /// </summary>
        private bool loadChartSettings = false;
        public bool LoadChartSettings
        {
            get
            {
                return this.loadChartSettings;
            }
            set
            {
                this.loadChartSettings = value;
            }
        }

		/// <summary>
		/// Replacing an axis view model through these setters does not move the PropertyChanged
		/// subscription made in the constructor.
		/// </summary>
		private AxisViewModel xAxisBottomViewModel;
		public AxisViewModel XAxisBottomViewModel
		{
			get
			{
				return xAxisBottomViewModel;
			}
			set
			{
				this.xAxisBottomViewModel = value;
                OnPropertyChanged("XAxisBottomViewModel");
			}
		}

		private AxisViewModel xAxisTopViewModel;
		public AxisViewModel XAxisTopViewModel
		{
			get
			{
				return xAxisTopViewModel;
			}
			set
			{
				this.xAxisTopViewModel = value;
                OnPropertyChanged("XAxisTopViewModel");
			}
		}

		private AxisViewModel yAxisLeftViewModel; 
		public AxisViewModel YAxisLeftViewModel
		{
			get
			{
				return yAxisLeftViewModel;
			}
			set
			{
				this.yAxisLeftViewModel = value;
                OnPropertyChanged("YAxisLeftViewModel");
			}
		}

		private AxisViewModel yAxisRightViewModel;
		public AxisViewModel YAxisRightViewModel
		{
			get
			{
				return yAxisRightViewModel;
			}
			set
			{
				this.yAxisRightViewModel = value;
				OnPropertyChanged("YAxisRightViewModel");
			}
		}

		/// <summary>
		/// The axis currently being edited. Its notification is excluded from the write-back in
		/// OnPropertyChanged, and Axis_PropertyChanged raises it after pushing an axis change to
		/// the charts.
		/// </summary>
		private AxisViewModel activeAxisViewModel;
		public AxisViewModel ActiveAxisViewModel
		{
			get
			{
				return activeAxisViewModel;
			}
			set
			{
				activeAxisViewModel = value;
                OnPropertyChanged("ActiveAxisViewModel");
			}
		}

        /// <summary>
        /// Stored and announced only.
        /// </summary>
        private AbscissaAxisType abscissaAxisType;
		public AbscissaAxisType AbscissaAxisType
		{
			get
			{
				return abscissaAxisType;
			}
			set
			{
				abscissaAxisType = value;
				OnPropertyChanged("AbscissaAxisType");
			}
		}

		/// <summary>
		/// Replacing the legend view model through this setter does not move the
		/// Legend_PropertyChanged subscription.
		/// </summary>
		private LegendViewModel legendViewModel;
		public LegendViewModel LegendViewModel
		{
			get
			{
				return legendViewModel;
			}
			set
			{
				legendViewModel = value;
				OnPropertyChanged("LegendViewModel");
			}
		}

        /// <summary>
        /// Set by the zoom methods, and copied back from a chart when that chart reports a ZoomMode
        /// change.
        /// </summary>
        private ChartZoomMode zoomMode = ChartZoomMode.FitToView;
        public ChartZoomMode ZoomMode
        {
            get
            {
                return zoomMode;
            }
            set
            {
                zoomMode = value;
                OnPropertyChanged("ZoomMode");
            }
        }

        private bool enableSettings;
        public bool EnableSettings
        {
            get
            {
                return enableSettings;
            }
            set
            {
                enableSettings = value;
                OnPropertyChanged("EnableSettings");
            }
        }

        private bool enableSeriesSettings;
        public bool EnableSeriesSettings
        {
            get
            {
                return enableSeriesSettings;
            }
            set
            {
                enableSeriesSettings = value;
                OnPropertyChanged("EnableSeriesSettings");
            }
        }

        /// <summary>
        /// Copied from each chart as it is attached and then handed back to that chart, so the
        /// chart's own value decides.
        /// </summary>
        private bool canCustom = false;
        public bool CanCustom
        {
            get
            {
                return canCustom;
            }
            set
            {
                if (canCustom != value)
                {
                    canCustom = value;
                    OnPropertyChanged("CanCustom");
                }
            }
        }

        /// <summary>
        /// Pushed to the charts and saved as "IsCustom". Global and Custom switch it, and building
        /// the arrangement list for pie, donut or stacked charts turns it off.
        /// </summary>
        private bool isCustom = false;
        public bool IsCustom
        {
            get
            {
                return isCustom;
            }
            set
            {
                if (isCustom != value)
                {
                    isCustom = value;
					this.charts.SetProperty("IsCustom", value);
					OnPropertyChanged("IsCustom");
                }
            }
        }

		/// <summary>
		/// Schemes found on disk by the constructor, plus any custom scheme added by
		/// AddCustomColorScheme.
		/// </summary>
		private ColorSchemeCollection colorSchemes;
		public ColorSchemeCollection ColorSchemes
		{
			get
			{
				return colorSchemes;
			}
		}

		private ColorScheme activeColorScheme;
		public ColorScheme ActiveColorScheme
		{
			get
			{
				return activeColorScheme;
			}
			set
			{
                // The first non-null value becomes the active instance. Later values are copied
                // into that same instance with CloneFrom, so references handed out earlier, such
                // as the document manager's current item, still point at the active scheme.
                if(!lockColorSchemesUpdate)
                {
				    if(value != null)
				    {
					    if(this.activeColorScheme != null)
					    {
						    this.activeColorScheme.CloneFrom(value);
					    }
					    else
					    {
						    this.activeColorScheme = value;
					    }
					
					    // If the new scheme's file lies directly in the user's colour scheme
					    // folder, the active instance is removed from the selectable list.
					    if(Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.CurrentUserData), ColorSchemeCollection.SubFolder).Equals(Path.GetDirectoryName(value.FileName)))
					    {
						    this.colorSchemes.Remove(activeColorScheme);
					    }
				    }
                }
				// Both notifications are raised even when nothing was stored because the value was
				// null or the update lock was set.
				OnPropertyChanged("ActiveColorScheme");	
				OnPropertyChanged("ActiveColorSchemeIndex");
			}
		}

		/// <summary>
		/// Position of the first scheme whose name equals the active scheme's name. With no match
		/// the loop runs to the end and returns the list count, for example 3 for a list of three
		/// schemes.
		/// </summary>
		public int ActiveColorSchemeIndex
		{
			get
			{
				int i = 0;
				foreach(ColorScheme cs in this.colorSchemes)
				{
					if(cs.ColorSchemeName.Equals(this.activeColorScheme.ColorSchemeName))
					{
						break;
					}
					i++;
				}
				return i;
			}
			set
			{
				// Negative indices are ignored, and the notification is raised either way.
				if(value >= 0 && value < this.colorSchemes.Count)
				{
					this.ActiveColorScheme = this.colorSchemes[value];
				}
				OnPropertyChanged("ActiveColorSchemeIndex");
			}
		}
		
		/// <summary>
		/// Read from the document manager's ChartSetting category on every access; the result is
		/// null if that category is missing or of another type.
		/// </summary>
		public ChartSettingCollection ChartSettings
		{
			get
			{
				return ApplicationDocumentManager.Instance.Categories["ChartSetting"] as ChartSettingCollection;
			}
		}

		/// <summary>
		/// While true, OnPropertyChanged does not write this view model back into the active chart
		/// setting.
		/// </summary>
		private bool chartSettingsEventFrozen = false;
		public bool ChartSettingsEventFrozen
		{
			get
			{
				return chartSettingsEventFrozen;
			}
			set
			{
				chartSettingsEventFrozen = value;
			}
		}

		private ChartSetting activeChartSetting;
		public ChartSetting ActiveChartSetting
		{
			get
			{
				return activeChartSetting;
			}
			set
			{
				// The old setting is unhooked first, so only the current setting's changes are
				// forwarded.
				if(this.activeChartSetting != value)
				{
					if(activeChartSetting != null)
					{
						this.activeChartSetting.PropertyChanged -= ActiveChartSetting_PropertyChanged;
					}
					activeChartSetting = value;
					if(activeChartSetting != null)
					{
						// Write-back is paused during the load. Otherwise the first notification
						// from a setter would call ApplyChartViewModelToChartSettings, which
						// clears and refills the setting's PropertyCollection from the half-loaded
						// view model, and later reads would get current values instead of the
						// saved ones.
						ChartSettingsEventFrozen = true;
						this.ApplyChartSettingsToChartViewModel();
						ChartSettingsEventFrozen = false;
						// Subscribed only after the load, so nothing the setting raises while it
						// is being read is forwarded.
						activeChartSetting.PropertyChanged += ActiveChartSetting_PropertyChanged;
					}
					OnPropertyChanged("ActiveChartSetting");
				}
			}
		}

        private MetadataListItem createImageFromChartModeListItem;
        public MetadataListItem CreateImageFromChartModeListItem
        {
            get
            {
                return createImageFromChartModeListItem;
            }
            set
            {
                if(value != null)
                {
                    // An item with a null Value is stored and announced but leaves
                    // CreateImageFromChartMode unchanged.
                    if (value.Value != null)
                    {
                        CreateImageFromChartMode = (ImageCreationMode)value.Value;
                    }
                	createImageFromChartModeListItem = value;
                    OnPropertyChanged("CreateImageFromChartModeListItem");
                }
            }
        }

        /// <summary>
        /// Export mode chosen through CreateImageFromChartModeListItem; it is only stored here.
        /// </summary>
        private ImageCreationMode createImageFromChartMode;
        public ImageCreationMode CreateImageFromChartMode
        {
            get
            {
                return createImageFromChartMode;
            }
            set
            {
                createImageFromChartMode = value;
            }
        }

        private MetadataListItemCollection createImageFromChartModeListItems;
        public MetadataListItemCollection CreateImageFromChartModeListItems
        {
            get
            {
                // The list is rebuilt on every read: Current View always, and Only Chart only when
                // the display shows a chart. The previous selection is restored by position. With
                // table only, selection falls back to Current View, so Only Chart at index 1
                // becomes Current View at index 0.
                int indexSelected = createImageFromChartModeListItems.IndexOf(createImageFromChartModeListItem);
                createImageFromChartModeListItems.Clear();
                createImageFromChartModeListItems.Add(new MetadataListItem(ImageCreationMode.CurrentView, Localizer.Instance.GetString("ChartExportMode_CurrentView", "Current View")));
                if (!this.DisplayOptions.Equals(ChartAndTableDisplayOptions.TableOnly))
                {
                    createImageFromChartModeListItems.Add(new MetadataListItem(ImageCreationMode.OnlyChart, Localizer.Instance.GetString("ChartExportMode_OnlyChart", "Only Chart")));
                    this.CreateImageFromChartModeListItem = createImageFromChartModeListItems[indexSelected];
                }
                else
                {
                    this.CreateImageFromChartModeListItem = createImageFromChartModeListItems[0];
                }
                return createImageFromChartModeListItems;
            }
        }

		/// <summary>
		/// False for category bar, category line and stacked charts, true for every other type,
		/// including pie, donut and XY.
		/// </summary>
		public bool IsNotCategoryChart
		{
			get
			{
				if(this.selectedChartType.Equals(ChartType.SectionedBarChart) || this.selectedChartType.Equals(ChartType.SectionedLineChart) || this.selectedChartType.Equals(ChartType.ZStackChart))
				{
					return false;
				}
				return true;
			}
		}

        /// <summary>
        /// Pushed to the charts and announced only when the value changes.
        /// </summary>
        private int errorBarsTabChanged;
        public int ErrorBarsTabChanged
        {
            get
            {
                return errorBarsTabChanged;
            }
            set
            {
                if (errorBarsTabChanged != value)
                {
                    errorBarsTabChanged = value;
                    this.charts.SetProperty("ErrorBarsTabChanged", value);
                    OnPropertyChanged("ErrorBarsTabChanged");
                }
            }
        }

		/// <summary>
		/// Only table documents are supported; any other document, or null, gives false.
		/// </summary>
		public static bool SupportsDocument(DocumentBase d)
		{
			TableDocument td = d as TableDocument;
			if(td == null)
				return false;

			return true;
		}

        /// <summary>
        /// Pushes the raw chartAreaColor field, which may be null, to the charts. It then raises
        /// the brush and font-colour notifications of this view model, the legend and every axis,
        /// so bindings re-read their values, including the resource fallbacks in the ChartAreaColor
        /// and BarItemBorderBrush getters.
        /// </summary>
        public void UpdateBrushes()
        {
			this.charts.SetProperty("ChartAreaColor", this.chartAreaColor);
                       	OnPropertyChanged("ChartAreaColor");
			OnPropertyChanged("BarItemBorderBrush");
            if (this.legendViewModel != null)
            {
				this.legendViewModel.LegendTypefaceFontViewModel.RaisePropertyChanged("FontColor");				
			}
			if(this.xAxisBottomViewModel != null)
			{
				this.xAxisBottomViewModel.AxisCaptionTypefaceFontViewModel.RaisePropertyChanged("FontColor");
				this.xAxisBottomViewModel.AxisLabelsTypefaceFontViewModel.RaisePropertyChanged("FontColor");
				this.xAxisBottomViewModel.RaisePropertyChanged("AxisMajorGridColor");
				this.xAxisBottomViewModel.RaisePropertyChanged("SelectedAxisColor");
			}
			if(this.xAxisTopViewModel != null)
			{
				this.xAxisTopViewModel.AxisCaptionTypefaceFontViewModel.RaisePropertyChanged("FontColor");
				this.xAxisTopViewModel.AxisLabelsTypefaceFontViewModel.RaisePropertyChanged("FontColor");
				this.xAxisTopViewModel.RaisePropertyChanged("AxisMajorGridColor");
				this.xAxisTopViewModel.RaisePropertyChanged("SelectedAxisColor");
			}
			if(this.yAxisLeftViewModel != null)
			{
				this.yAxisLeftViewModel.AxisCaptionTypefaceFontViewModel.RaisePropertyChanged("FontColor");
				this.yAxisLeftViewModel.AxisLabelsTypefaceFontViewModel.RaisePropertyChanged("FontColor");
				this.yAxisLeftViewModel.RaisePropertyChanged("AxisMajorGridColor");
				this.yAxisLeftViewModel.RaisePropertyChanged("SelectedAxisColor");
			}
			if(this.yAxisRightViewModel != null)
			{
				this.yAxisRightViewModel.AxisCaptionTypefaceFontViewModel.RaisePropertyChanged("FontColor");
				this.yAxisRightViewModel.AxisLabelsTypefaceFontViewModel.RaisePropertyChanged("FontColor");
				this.yAxisRightViewModel.RaisePropertyChanged("AxisMajorGridColor");
				this.yAxisRightViewModel.RaisePropertyChanged("SelectedAxisColor");
			}
        }


		/// <summary>
		/// Loads the active chart setting into this view model and from there into the charts.
		/// Nothing happens without an active setting or with an empty PropertyCollection. The
		/// colour scheme is always applied; everything else only when SaveGeneralChartSetting is
		/// true. Values are read by fixed key and cast to the type
		/// ApplyChartViewModelToChartSettings wrote, so a value of another type makes its cast
		/// throw.
		/// </summary>
		public void ApplyChartSettingsToChartViewModel()
		{
			if(this.activeChartSetting == null || this.activeChartSetting.PropertyCollection.Count == 0)
			{
				return;
			}
            // A custom scheme is put into the selectable list so that ActiveColorSchemeIndex can
            // find it.
            this.ActiveColorScheme = this.activeChartSetting.PropertyCollection["ColorScheme"] as ColorScheme;
            if (this.activeColorScheme.IsCustom)
            {
                this.AddCustomColorScheme();
            }

            if (Zenlelio.Micro.Utilities.Recorder.Instance.IsRecording)
            {
                // Locking keeps the DisplayOptions setter from recording the loaded value as a
                // user action.
                Zenlelio.Micro.Utilities.Recorder.Instance.IsLocked = true;
            }
            if(this.activeChartSetting.SaveGeneralChartSetting)
            {
				// Unknown text falls back to table only. The layout method chosen below sets
				// DisplayOptions again, together with the matching grid positions and
				// visibilities.
				this.DisplayOptions = PropertyConverter.GetEnumFromString<ChartAndTableDisplayOptions>(this.activeChartSetting.PropertyCollection["DisplayOptions"].ToString(), ChartAndTableDisplayOptions.TableOnly);
				switch(this.DisplayOptions)
				{
					case ChartAndTableDisplayOptions.ChartOnly:
						this.ChartOnly();
						break;
					case ChartAndTableDisplayOptions.TableOnly:
						this.TableOnly();
						break;
                    case ChartAndTableDisplayOptions.TableAndChartHorizontalSplit:
                        this.HorizontalSplit();
						break;
                    case ChartAndTableDisplayOptions.TableAndChartVerticalSplit:
                        this.VerticalSplit();
						break;
                    case ChartAndTableDisplayOptions.TableAndChartVerticalSplit_ChartFirst:
                        this.TableChartHorizontalSplit();
						break;
                    case ChartAndTableDisplayOptions.TableAndChartHorizontalSplit_ChartFirst:
                        this.TableChartVerticalSplit();
						break;
					default:
						this.TableOnly();
						break;
				}
				// The chart type must come before the arrangement. Changing the type rebuilds
				// PlottingArrangementItems and selects the first entry, and the saved value is
				// then looked up in that rebuilt list.
				this.SelectedChartType = PropertyConverter.GetEnumFromString<ChartType>(this.activeChartSetting.PropertyCollection["ChartType"].ToString(), ChartType.SectionedBarChart);
				this.PlottingArrangementItem = this.PlottingArrangementItems.GetAtValue(this.activeChartSetting.PropertyCollection["PlottingArrangement"]);
                // Each saved legend value is applied through the legend view model, so its own
                // notifications reach the charts through Legend_PropertyChanged.
                this.IsCustom = (bool)this.activeChartSetting.PropertyCollection["IsCustom"];
                this.LegendViewModel.SelectedShowLegend = (bool)this.activeChartSetting.PropertyCollection["ShowLegend"];
				this.LegendViewModel.LegendTypefaceFontViewModel.TypefaceFont = (TypefaceFont)this.activeChartSetting.PropertyCollection["LegendTypefaceFont"];
				this.LegendViewModel.LegendPositionItem = this.LegendViewModel.LegendPositionItems.GetAtValue(this.activeChartSetting.PropertyCollection["LegendPosition"]);
                this.LegendViewModel.LegendVerticalAlignmentItem = this.LegendViewModel.LegendVerticalAlignmentItems.GetAtValue(this.activeChartSetting.PropertyCollection["LegendVerticalAlignment"]);
                this.LegendViewModel.LegendHorizontalAlignmentItem = this.LegendViewModel.LegendHorizontalAlignmentItems.GetAtValue(this.activeChartSetting.PropertyCollection["LegendHorizontalAlignment"]);
                this.LegendViewModel.IsFixedLegendAreaSize = (bool)this.activeChartSetting.PropertyCollection["IsFixedLegendAreaSize"];
				this.LegendViewModel.LegendAreaSizePercent = (int)this.activeChartSetting.PropertyCollection["LegendAreaSizePercent"];
                // Rectangles were saved as invariant-culture strings; text that cannot be parsed
                // gives Rect.Empty.
                string rectLegend = this.activeChartSetting.PropertyCollection["LegendCustomRectanglePosition"].ToString();
				this.LegendViewModel.LegendCustomRectPosition = PropertyConverter.GetRectFromString(rectLegend, Rect.Empty);

                this.LegendViewModel.LegendCustomMoved = (bool)this.activeChartSetting.PropertyCollection["LegendCustomMoved"];

                string rectChart = this.activeChartSetting.PropertyCollection["ChartAreaRect"].ToString();
				// Assigned to the field, so no notification is raised. Charts receive it in
				// UpdateCommonChartProperties, and GetImageSource uses it when scaling a
				// background image.
				this.chartRectPosition = PropertyConverter.GetRectFromString(rectChart, Rect.Empty);
                if (this.activeChartSetting.PropertyCollection["ChartAreaColor"] != null && !String.IsNullOrEmpty(this.activeChartSetting.PropertyCollection["ChartAreaColor"].ToString()))
                {
                    // A missing or empty saved colour leads to null in the branch below, so the
                    // getter then falls back to its resource brush.
                    this.ChartAreaColor = PropertyConverter.GetBrushFromInvariantString(this.activeChartSetting.PropertyCollection["ChartAreaColor"].ToString(), this.chartAreaColor);
                }
                else
                {
                    this.ChartAreaColor = null; //this chart was saved with an older MVHDV version and should get no background color
                }
                // Applied after the colour because the ChartAreaColor setter rebuilds the
                // fill-style list, and the lookup must find an item in the new list. Text that
                // cannot be parsed falls back to Solid.
                this.ChartAreaFillStyleListItem = chartAreaFillStyleListItems.GetAtValue(PropertyConverter.GetFillStyleFromInvariantString(this.activeChartSetting.PropertyCollection["ChartAreaFillStyle"].ToString(), FillStyle.Solid));
				// Also after the colour, since changing ChartAreaColor clears ChartAreaSource. The
				// path loads the image at once, and VisibleImage is then taken from the stored
				// flag.
				this.ChartAreaSource = (string)this.activeChartSetting.PropertyCollection["BackgroundImageSource"];
				this.VisibleImage = (bool)this.activeChartSetting.PropertyCollection["BackgroundImageVisible"];
				// Bar values are read only for category bar charts, although saving always writes
				// them.
				if(SelectedChartType == ChartType.SectionedBarChart)
				{
					this.DrawHighBarInBack = (bool)this.activeChartSetting.PropertyCollection["DrawHighBarInBack"];
					this.BarOverlapFactor = (double)this.activeChartSetting.PropertyCollection["OverlapFactor"];
					this.BarGapFactor = (double)this.activeChartSetting.PropertyCollection["GapFactor"];
				}
                // Sorting and the bar border brush apply to bar and stacked charts; an empty saved
                // sorting column leaves the current column key as it is.
                if((SelectedChartType == ChartType.SectionedBarChart) || (SelectedChartType == ChartType.ZStackChart))
                {
                    this.SortingOrder = PropertyConverter.GetEnumFromString<SortingOrder>(this.activeChartSetting.PropertyCollection["SortingOrder"].ToString(), SortingOrder.None);
                    if (this.activeChartSetting.PropertyCollection["BarItemBorderBrush"] != null && !String.IsNullOrEmpty(this.activeChartSetting.PropertyCollection["BarItemBorderBrush"].ToString()))
                    {
                        this.BarItemBorderBrush = PropertyConverter.GetBrushFromInvariantString(this.activeChartSetting.PropertyCollection["BarItemBorderBrush"].ToString(), this.barItemBorderBrush);
                    }
                    else
                    {
                        this.BarItemBorderBrush = null; //this chart was saved with an older MVHDV version and should get no bar borders
                    }

                    string sortingOrderColumn = (string) this.activeChartSetting.PropertyCollection["SortingOrderColumn"];
                    if (!String.IsNullOrEmpty(sortingOrderColumn))
                    {
                        this.SortingOrderColumnKey = sortingOrderColumn;
                    }
                }
                if (SelectedChartType == ChartType.Pie || SelectedChartType == ChartType.Donut)
                {
                    this.PieExplosion = (double)this.activeChartSetting.PropertyCollection["PieExplosion"];
                    this.PieStartAngle = (double)this.activeChartSetting.PropertyCollection["PieStartAngle"];
                }
                if (SelectedChartType == ChartType.Donut)
                {
                    this.DonutHoleSize = (int)this.activeChartSetting.PropertyCollection["DonutHoleSize"];
                }

				try
				{
					// Series settings are read from GeneralChartSettingStorage rather than
					// PropertyCollection. Each PlotSettings element names a chart type, which
					// picks the settings class: bar for bar and stacked, line for line and XY
					// types, donut, pie or stacked area. The element's data is loaded into a new
					// instance, and an instance whose key is already present is dropped, so the
					// first element for a key wins.
					IXStorage generalChartSettingsStorage = this.activeChartSetting.GeneralChartSettingStorage;
					if(generalChartSettingsStorage != null)
					{
						IXStorage plotSettingsStorage = generalChartSettingsStorage.GetElement("PlotSettingsCollection");
						if(plotSettingsStorage != null)
						{
							IXStorage[] psStorages = plotSettingsStorage.GetElements("PlotSettings");
							// Cleared before the loop, so a failure part way leaves only the
							// series read up to that point.
							this.activePlotSettingsCollection.Clear();
							foreach(IXStorage psStorage in psStorages)
							{
                                ChartType chartType = PropertyConverter.GetEnumFromString<ChartType>(psStorage.GetElement("ChartType").Value, ChartType.SectionedBarChart);
                                CategoryPlotType plotType = CategoryPlotType.Bar;
                                switch (chartType)
                                {
                                    case ChartType.SectionedBarChart:
                                    case ChartType.ZStackChart: 
                                        plotType = CategoryPlotType.Bar;
                                        break;
                                    case ChartType.SectionedLineChart:
                                    case ChartType.XYPlot:
                                    case ChartType.XYTimeChart:
                                    case ChartType.XYLogChart:
                                        plotType = CategoryPlotType.Line;
                                        break;
                                    case ChartType.Donut:
                                        plotType = CategoryPlotType.Donut;
                                        break;
                                    case ChartType.Pie:
                                        plotType = CategoryPlotType.Pie;
                                        break;
                                    case ChartType.StackedArea:
                                        plotType = CategoryPlotType.StackedArea;
                                        break;
                                    default:
                                        plotType = CategoryPlotType.Bar;
                                        break;
                                }
								PlotSettings plotSettingsChart = PlotSettingsFactory.CreatePlotSettings(plotType);
								psStorage.LoadElementData(plotSettingsChart);
                                if(!this.activePlotSettingsCollection.Contains(plotSettingsChart.Key))
                                {
                                    this.activePlotSettingsCollection.Add(plotSettingsChart);
                                }
							}
							// The loaded series go to every chart, and the brush notifications
							// then refresh the bindings.
							ApplyPlotSettingsCollection();		
                            UpdateBrushes();
						}
					}
				}
				catch
				{}				
			}
			// Any exception while reading series settings is swallowed above; the recorder
			// lock is released here in both cases.
			if(Zenlelio.Micro.Utilities.Recorder.Instance.IsRecording)
            {
                Zenlelio.Micro.Utilities.Recorder.Instance.IsLocked = false;
            }
		}

		/// <summary>
		/// Hands the same activePlotSettingsCollection instance to every attached chart, with false
		/// as the second argument for all of them.
		/// </summary>
		public void ApplyPlotSettingsCollection()
		{
			if(this.charts != null)
			{
				foreach(Chart c in this.charts)
				{
                    c.InitFromPlotSettingsCollection(this.activePlotSettingsCollection, false);
				}
			}	
		}

        /// <summary>
        /// Saves into the active setting; the OnPropertyChanged override calls this after each
        /// notification.
        /// </summary>
        public void ApplyChartViewModelToChartSettings()
        {
            ApplyChartViewModelToChartSettings(this.activeChartSetting);
        }

        /// <summary>
        /// Rebuilds the setting's PropertyCollection from scratch: it is cleared first, then filled
        /// with one entry per saved property under the keys ApplyChartSettingsToChartViewModel
        /// reads. Rectangles are stored as invariant-culture strings so they parse the same way on
        /// load whatever the user's locale. The colour scheme and the axis view models are stored
        /// as the objects themselves.
        /// </summary>
        public void ApplyChartViewModelToChartSettings(ChartSetting setting)
        {
			setting.PropertyCollection.Clear();
            if(this.activeColorScheme != null)
			{
                setting.PropertyCollection.Add("ColorScheme", this.activeColorScheme);
			}
			setting.PropertyCollection.Add("DisplayOptions", this.displayOptions);
			setting.PropertyCollection.Add("ChartType", this.selectedChartType);
			// Stored as the boxed int the arrangement items hold, matching the GetAtValue lookup
			// on load.
			setting.PropertyCollection.Add("PlottingArrangement", this.plottingArrangementItem.Value);
            setting.PropertyCollection.Add("IsCustom", this.isCustom);
            setting.PropertyCollection.Add("SortingOrder", this.sortingOrderListItem.Value);
            // The sorting column entry is left out when no column has been chosen.
            if (this.sortingOrderColumnListItem != null)
            {
                setting.PropertyCollection.Add("SortingOrderColumn", this.sortingOrderColumnListItem.Value);
            }
			setting.PropertyCollection.Add("ShowLegend", this.legendViewModel.SelectedShowLegend);
			setting.PropertyCollection.Add("LegendTypefaceFont", this.legendViewModel.LegendTypefaceFontViewModel.TypefaceFont);
			setting.PropertyCollection.Add("LegendPosition", this.legendViewModel.LegendPositionItem.Value);
            setting.PropertyCollection.Add("LegendVerticalAlignment", this.legendViewModel.LegendVerticalAlignmentItem.Value);
            setting.PropertyCollection.Add("LegendHorizontalAlignment", this.legendViewModel.LegendHorizontalAlignmentItem.Value);
            setting.PropertyCollection.Add("IsFixedLegendAreaSize", this.legendViewModel.IsFixedLegendAreaSize);
			setting.PropertyCollection.Add("LegendAreaSizePercent", this.legendViewModel.LegendAreaSizePercent);
            setting.PropertyCollection.Add("LegendCustomMoved", this.legendViewModel.LegendCustomMoved);
			setting.PropertyCollection.Add("LegendCustomRectanglePosition", this.legendViewModel.LegendCustomRectPosition.ToString(CultureInfo.InvariantCulture));
			setting.PropertyCollection.Add("ChartAreaRect", this.chartRectPosition.ToString(CultureInfo.InvariantCulture));
			setting.PropertyCollection.Add("ChartAreaColor", this.chartAreaColor);
            setting.PropertyCollection.Add("ChartAreaFillStyle", this.chartAreaFillStyle);
			setting.PropertyCollection.Add("BackgroundImageSource", this.chartAreaSource);
			setting.PropertyCollection.Add("BackgroundImageVisible", this.visibleImage);
			setting.PropertyCollection.Add("DrawHighBarInBack", this.drawHighBarInBack);
			setting.PropertyCollection.Add("OverlapFactor", this.barOverlapFactor);
			setting.PropertyCollection.Add("GapFactor", this.barGapFactor);
            setting.PropertyCollection.Add("BarItemBorderBrush", this.barItemBorderBrush);
			setting.PropertyCollection.Add("PieExplosion", this.pieExplosion);
			setting.PropertyCollection.Add("PieStartAngle", this.pieStartAngle);
            setting.PropertyCollection.Add("DonutHoleSize", this.donutHoleSize);
			setting.PropertyCollection.Add("BottomXAxis", this.xAxisBottomViewModel);
			setting.PropertyCollection.Add("TopXAxis", this.xAxisTopViewModel);
			setting.PropertyCollection.Add("LeftYAxis", this.yAxisLeftViewModel);
			setting.PropertyCollection.Add("RightYAxis", this.yAxisRightViewModel);

			// The plot settings of every attached chart are gathered into one flat list, chart by
			// chart, which replaces the setting's PlotSettingsCollection.
			ObservableCollection<object> plotSettingsCollection = new ObservableCollection<object>();
			if(this.charts != null)
			{
				foreach(Chart c in this.charts)
				{
					PlotSettingsCollection psc =  c.GetPlotSettingsCollection();
					foreach(PlotSettings ps in psc)
					{
						plotSettingsCollection.Add(ps);
					}
				}
			}
			setting.PlotSettingsCollection = plotSettingsCollection;
        }

		/// <summary>
		/// Applies the full view model state to one chart: the shared properties first, then the
		/// part for its chart type. Types without their own case, such as XY, time, log and stacked
		/// area, go to UpdateXYChart, which does nothing unless the chart is an XYChart.
		/// </summary>
		private void UpdateChart(Chart c)
		{
            UpdateCommonChartProperties(c);
			switch(c.SelectedChartType)
			{
				case ChartType.SectionedLineChart:
				case ChartType.SectionedBarChart:
					UpdateCategoryChart(c);
					break;
                case ChartType.Donut:
                    UpdateDonutChart(c);
                    break;
				case ChartType.Pie:
					UpdatePieChart(c);
					break;
				case ChartType.ZStackChart:
					UpdateStackedBarChart(c);
					break;
				default:
					UpdateXYChart(c);
					break;
			}
		}

		/// <summary>
		/// Copies legend layout, chart rectangles, chart type, font, brushes, fill style and
		/// background image into the chart.
		/// </summary>
		private void UpdateCommonChartProperties(Chart c)
		{
            c.LegendContainer.LegendTypefaceFont = this.LegendViewModel.LegendTypefaceFontViewModel.TypefaceFont;
            c.LegendContainer.VerticalContentAlignment = this.LegendViewModel.LegendVerticalAlignment;
            c.LegendContainer.HorizontalContentAlignment = this.LegendViewModel.LegendHorizontalAlignment;
			
            c.LegendContainer.LegendContainerArea = this.LegendViewModel.LegendCustomRectPosition;
            // The legend area is taken from the container after its area has been set, so both
            // hold the same rectangle.
            c.LegendArea = c.LegendContainer.LegendContainerArea;
            c.CustomLegendMoved = this.LegendViewModel.LegendCustomMoved;

            c.ChartArea = ChartRectPosition;
            c.CompleteChartArea = CompleteRectArea;
			
            c.LegendPosition = this.LegendViewModel.LegendPosition;
			c.ShowLegend = this.LegendViewModel.ShowLegend;
			
            // Custom legend placement also needs the saved layout state: whether settings come
            // from a file, the section layout and whether legend items were rearranged.
            if (c.LegendPosition == LegendPosition.Custom)
            {
				c.InitialCustomLegendMode = true;
                c.LoadFromSettingsFile = LoadChartSettings; 
                c.ChartOrganization = SectionChartOrganization;
                c.LegendItemsRearranged = this.LegendViewModel.LegendItemsRearranged;
                c.LegendContainer.LegendCustomMoveItemRearranged = this.LegendViewModel.LegendItemsRearranged;
            }
            c.LegendContainer.LegendPosition = this.LegendViewModel.LegendPosition;
            c.LegendAreaSizePercent = this.LegendViewModel.LegendAreaSizePercent;
            c.IsFixedLegendAreaSize = this.LegendViewModel.IsFixedLegendAreaSize;

			c.SelectedChartType = this.SelectedChartType;
			c.ChartTypefaceFont = this.ChartTypefaceFont;
            c.ChartAreaColor = this.ChartAreaColor;
            c.BarItemBorderBrush = this.BarItemBorderBrush;
            c.ChartAreaFillStyle = this.ChartAreaFillStyle;
            c.ImageSource = this.ImageSource;
            c.VisibleImage = this.VisibleImage; 
            // CanCustom is first read from the chart and then written back to it, so the chart's
            // value decides; IsCustom goes from the view model to the chart.
            this.CanCustom = c.CanCustom;
            c.IsCustom = this.IsCustom;
            c.CanCustom = this.CanCustom;
			this.OperationMode = this.OperationMode;
		}

		/// <summary>
		/// Gives a category chart the grouping, bar geometry and all four axes, then makes each
		/// series' bar or line kind match its PlotViewModel. A mismatched series is replaced at the
		/// same index by a new settings object of the other kind. The new object keeps key, name,
		/// colour, visibility, axis and each item's X and Y value, and item positions start empty.
		/// The axes values are initialised last.
		/// </summary>
		private void UpdateCategoryChart(Chart c)
		{
			CategoryChart cc = c as CategoryChart;
			if(cc == null)
				return;

            cc.XAxisValueFrom = this.XAxisValueFrom;
			cc.SelectedGrouping = this.SelectedDataGrouping;
			cc.BarGapFactor = this.BarGapFactor;
            cc.BarOverlapFactor = this.BarOverlapFactor;
            cc.DrawHighBarInBack = this.DrawHighBarInBack;
			this.XAxisBottomViewModel.UpdateAxis(cc.XAxisBottom);
			this.XAxisTopViewModel.UpdateAxis(cc.XAxisTop);
			this.YAxisLeftViewModel.UpdateAxis(cc.YAxisLeft);
			this.YAxisRightViewModel.UpdateAxis(cc.YAxisRight);

            // Matching by position needs equal counts and equal keys in order. For example, view
            // models A (Line) and B (Bar) against chart settings A (BarPlotSettings) and B
            // (BarPlotSettings): A is rebuilt as LinePlotSettings at index 0 and B is kept.
            if (this.PlotViewModelsCollection.Count == cc.ChartPlotSettingsCollection.Count)
            {
                bool isEqual = true;
                for(int i = 0; i < cc.ChartPlotSettingsCollection.Count; i++)
                {
                    if(this.PlotViewModelsCollection[i].Key != cc.ChartPlotSettingsCollection[i].Key)
                    {
                        isEqual = false;
                    }
                }
                if(isEqual)
                {
                    for(int i = 0; i < this.PlotViewModelsCollection.Count; i++)
                    {
                        PlotViewModel plotViewModel = this.PlotViewModelsCollection[i];
                        PlotSettings psChart = cc.ChartPlotSettingsCollection[i];
                        if(psChart.PlotType != plotViewModel.PlotType)
                        {
                            // A conversion to bars also takes the view model's current gap and
                            // overlap factors; each new bar item gets the series key and its index
                            // j.
                            if(plotViewModel.PlotType == CategoryPlotType.Bar)
                            {
                                LinePlotSettings oldLPS = psChart as LinePlotSettings;
                                BarPlotSettings newBPS = new BarPlotSettings();
                                newBPS.Key = oldLPS.Key;
                                newBPS.Name = oldLPS.Name;
                                newBPS.SeriesColor = oldLPS.SeriesColor;
                                newBPS.Visible = oldLPS.Visible;
                                newBPS.BarGapFactor = this.BarGapFactor;
                                newBPS.BarOverlapFactor = this.BarOverlapFactor;
                                newBPS.Axis = oldLPS.Axis;
                                newBPS.SeriesColor = oldLPS.SeriesColor;
                                for(int j = 0; j < oldLPS.Items.Count; j++)
                                {
                                    BarItem item = new BarItem(new Rect(), oldLPS.Items[j].ItemValueX, oldLPS.Items[j].ItemValueY, oldLPS.Key, j); 
                                    newBPS.Items.Add(item);
                                }
                                newBPS.Axis = oldLPS.Axis;
                                cc.ChartPlotSettingsCollection.RemoveAt(i);
                                cc.ChartPlotSettingsCollection.Insert(i, newBPS);          
                            }
                            else
                            {
                                // Any plot kind other than Bar in the view model is treated as
                                // line here.
                                BarPlotSettings oldBPS = psChart as BarPlotSettings;
                                LinePlotSettings newLPS = new LinePlotSettings();
                                newLPS.Key = oldBPS.Key;
                                newLPS.Name = oldBPS.Name;
                                newLPS.SeriesColor = oldBPS.SeriesColor;
                                newLPS.Visible = oldBPS.Visible;
                                newLPS.Axis = oldBPS.Axis;
                                newLPS.SeriesColor = oldBPS.SeriesColor;
                                for(int j = 0; j < oldBPS.Items.Count; j++)
                                {
                                    LineItem item = new LineItem(new Point(), oldBPS.Items[j].ItemValueX, oldBPS.Items[j].ItemValueY);
                                    newLPS.Items.Add(item);
                                }
                                cc.ChartPlotSettingsCollection.RemoveAt(i);
                                cc.ChartPlotSettingsCollection.Insert(i, newLPS);
                            }
                        }
                    }
                }
            }
            else if(cc.ChartPlotSettingsCollection.Count == 1 && this.PlotViewModelsCollection.Count >= 1)
            {
                // A chart with a single series is matched by key rather than by position, because
                // the view model list may hold more series.
                string seriesKey = cc.ChartPlotSettingsCollection[0].Key;
                if(this.PlotViewModelsCollection.Contains(seriesKey))
                {
                    PlotViewModel plotViewModel = this.PlotViewModelsCollection[seriesKey];
                    PlotSettings psChart = cc.ChartPlotSettingsCollection[0];
                    if(psChart.PlotType != plotViewModel.PlotType)
                    {
                        if(plotViewModel.PlotType == CategoryPlotType.Bar)
                        {
                            LinePlotSettings oldLPS = psChart as LinePlotSettings;
                            BarPlotSettings newBPS = new BarPlotSettings();
                            newBPS.Key = oldLPS.Key;
                            newBPS.Name = oldLPS.Name;
                            newBPS.SeriesColor = oldLPS.SeriesColor;
                            newBPS.Visible = oldLPS.Visible;
                            newBPS.Axis = oldLPS.Axis;
                            newBPS.SeriesColor = oldLPS.SeriesColor;
                            for(int j = 0; j < oldLPS.Items.Count; j++)
                            {
                                BarItem item = new BarItem(new Rect(), oldLPS.Items[j].ItemValueX, oldLPS.Items[j].ItemValueY, oldLPS.Key, j); 
                                newBPS.Items.Add(item);
                            }
                            cc.ChartPlotSettingsCollection.RemoveAt(0);
                            cc.ChartPlotSettingsCollection.Insert(0, newBPS);          
                        }
                        else
                        {
                            BarPlotSettings oldBPS = psChart as BarPlotSettings;
                            LinePlotSettings newLPS = new LinePlotSettings();
                            newLPS.Key = oldBPS.Key;
                            newLPS.Name = oldBPS.Name;
                            newLPS.SeriesColor = oldBPS.SeriesColor;
                            newLPS.Visible = oldBPS.Visible;
                            newLPS.Axis = oldBPS.Axis;
                            newLPS.SeriesColor = oldBPS.SeriesColor;
                            for(int j = 0; j < oldBPS.Items.Count; j++)
                            {
                                LineItem item = new LineItem(new Point(), oldBPS.Items[j].ItemValueX, oldBPS.Items[j].ItemValueY);
                                newLPS.Items.Add(item);
                            }
                            cc.ChartPlotSettingsCollection.RemoveAt(0);
                            cc.ChartPlotSettingsCollection.Insert(0, newLPS);
                        }
                    }
                }
            }
			// Runs in every case, whether or not any series was converted.
			cc.InitAxesValues();		
		}

		/// <summary>
		/// The same axis and grouping transfer as for category charts, without the bar settings or
		/// the series conversion.
		/// </summary>
		private void UpdateXYChart(Chart c)
		{
			XYChart xyc = c as XYChart;
			if(xyc == null)
				return;

            xyc.XAxisValueFrom = this.XAxisValueFrom;
			xyc.SelectedGrouping = this.SelectedDataGrouping;
			this.XAxisBottomViewModel.UpdateAxis(xyc.XAxisBottom);
			this.XAxisTopViewModel.UpdateAxis(xyc.XAxisTop);
			this.YAxisLeftViewModel.UpdateAxis(xyc.YAxisLeft);
			this.YAxisRightViewModel.UpdateAxis(xyc.YAxisRight);
            xyc.InitAxesValues();
		}

		/// <summary>
		/// Pie charts get start angle, explosion and radius. Donut charts take their own case in
		/// UpdateChart and receive only the hole size there.
		/// </summary>
		private void UpdatePieChart(Chart c)
		{
			PieChart pc = c as PieChart;
			if(pc == null)
				return;

			pc.PieStartAngle = this.PieStartAngle;
            pc.PieExplosion = this.PieExplosion;
            pc.PieRadius = this.PieRadius;
        }

        private void UpdateDonutChart(Chart c)
        {
            DonutChart dc = c as DonutChart;
            if (dc == null)
                return;

            dc.DonutHoleSize = this.DonutHoleSize;
        }

		/// <summary>
		/// A stacked bar chart has one X and one Y axis, fed from the bottom X and left Y view
		/// models; top and right axis settings do not reach it.
		/// </summary>
		private void UpdateStackedBarChart(Chart c)
		{
			StackedBarChart sbc = c as StackedBarChart;
			if(sbc == null)
				return;

            sbc.XAxisValueFrom = this.XAxisValueFrom;
            sbc.SelectedGrouping = this.SelectedDataGrouping;
			this.XAxisBottomViewModel.UpdateAxis(sbc.XAxis);
			this.YAxisLeftViewModel.UpdateAxis(sbc.YAxis);
            sbc.InitAxesValues();
		}

		/// <summary>
		/// Shows the working cursor while listeners handle the CreateNewImage notification. The
		/// finally block puts the previous cursor back even if a handler throws.
		/// </summary>
		public void New()
		{
            Cursor oldCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Micro.Resources.Cursors.Working;
            try
            {
                OnPropertyChanged("CreateNewImage");
            }
            finally
            {
                Mouse.OverrideCursor = oldCursor;
			}
		}

		/// <summary>
		/// The chart is brought up to date before it joins the collection, and its change handler
		/// is added last; RemoveChart, RemoveChartAt and RemoveAllCharts take the subscription away
		/// again.
		/// </summary>
		public void AttachChart(Chart c)
		{
			UpdateChart(c);
			this.charts.Add(c);
            c.PropertyChanged += Chart_PropertyChanged;
		}

		public void RemoveChart(Chart c)
		{
            c.PropertyChanged -= Chart_PropertyChanged;
            this.charts.Remove(c);
		}

		/// <summary>
		/// An index outside the collection throws from the indexer before anything is changed.
		/// </summary>
		public void RemoveChartAt(int index)
		{
			this.charts[index].PropertyChanged -= Chart_PropertyChanged;
			this.charts.RemoveAt(index);
		}

		/// <summary>
		/// Every handler is removed before the collection is cleared, so no detached chart keeps
		/// calling back.
		/// </summary>
		public void RemoveAllCharts()
		{
			for(int i = 0; i < charts.Count; i++)
			{
				this.charts[i].PropertyChanged -= Chart_PropertyChanged;
			}
			this.charts.Clear();
		}
		
        /// <summary>
        /// Each zoom method records the mode here and then applies the same action to every
        /// attached chart.
        /// </summary>
        public void SetZoom100()
        {
            this.ZoomMode = ChartZoomMode.Zoom100;
            foreach(Chart c in this.charts)
            {
                c.SetZoom100();
            }
        }

        public void FitToView()
        {
            this.ZoomMode = ChartZoomMode.FitToView;
            foreach (Chart c in this.charts)
            {
                c.FitToView();
            }
        }

        public void IncreaseZoom()
        {
            this.ZoomMode = ChartZoomMode.IncreaseZoom;
            foreach (Chart c in this.charts)
            {
                // Zoom changes by a step of 0.1 per call on each chart.
                c.IncreaseZoom(0.1);
            }
        }

        public void DecreaseZoom()
        {
            this.ZoomMode = ChartZoomMode.CustomZoom;
            foreach (Chart c in this.charts)
            {
                c.DecreaseZoom(0.1);
            }
        }

		public void SetModeSelect()
		{
			this.OperationMode = ChartOperationModes.SelectionMode;
		}

        public void SetModeZoomRectangle()
        {
            this.OperationMode = ChartOperationModes.SetZoomRectangle;
        }

        public void SetModePanning()
        {
            this.OperationMode = ChartOperationModes.PanningMode;
        }

        /// <summary>
        /// Turns off per-series customisation and raises SelectedChartType again, so bindings that
        /// depend on the chart type refresh.
        /// </summary>
        public void Global()
        {
            this.IsCustom = false;
            OnPropertyChanged("SelectedChartType");
        }

        public void Custom()
        {
            this.IsCustom = true;
        }

		/// <summary>
		/// Table only: the table covers all three columns and rows, the chart is hidden and
		/// separator lines are off.
		/// </summary>
		public void TableOnly()
		{
			this.DisplayOptions = ChartAndTableDisplayOptions.TableOnly;
			this.VisibilityVerticalSeparatorLines = false;
			this.VisibleHidden = Visibility.Visible;
			this.TableColumnPosition = 0;
			this.TableRowPosition = 0;
			this.TableColumnSpan = 3;
			this.TableRowSpan = 3;
			this.VisibleChartControl = Visibility.Hidden;
		}

		/// <summary>
		/// Chart only: the chart covers the whole grid and the other area is hidden.
		/// </summary>
		public void ChartOnly()
		{
			this.DisplayOptions = ChartAndTableDisplayOptions.ChartOnly;
			this.VisibilityVerticalSeparatorLines = false;
			this.VisibleHidden = Visibility.Hidden;
			this.ChartColumnPosition = 0;
			this.ChartRowPosition = 0;
			this.ChartColumnSpan = 3;
			this.ChartRowSpan = 3;
			this.VisibleChartControl = Visibility.Visible;
		}

		/// <summary>
		/// Side by side: chart in column 0 and table in column 2, one column each over all three
		/// rows, with column 1 between them; separator lines are shown.
		/// </summary>
		public void VerticalSplit()
		{
			this.DisplayOptions = ChartAndTableDisplayOptions.TableAndChartVerticalSplit;
			this.VisibilityVerticalSeparatorLines = true;
			this.ChartColumnPosition = 0;
			this.ChartRowPosition = 0;
			this.ChartColumnSpan = 1;
			this.ChartRowSpan = 3;
			this.TableColumnPosition = 2;
			this.TableRowPosition = 0;
			this.TableColumnSpan = 1;
			this.TableRowSpan = 3;
			this.VisibleHidden = Visibility.Visible;
			this.VisibleChartControl = Visibility.Visible;
		}

		/// <summary>
		/// The same layout as VerticalSplit with the two swapped: table in column 0 and chart in
		/// column 2.
		/// </summary>
		public void TableChartVerticalSplit()
		{
			this.DisplayOptions = ChartAndTableDisplayOptions.TableAndChartHorizontalSplit_ChartFirst;
			this.VisibilityVerticalSeparatorLines = true;
			this.ChartColumnPosition = 2;
			this.ChartRowPosition = 0;
			this.ChartColumnSpan = 1;
			this.ChartRowSpan = 3;
			this.TableColumnPosition = 0;
			this.TableRowPosition = 0;
			this.TableColumnSpan = 1;
			this.TableRowSpan = 3;
			this.VisibleHidden = Visibility.Visible;
			this.VisibleChartControl = Visibility.Visible;
		}

		/// <summary>
		/// Stacked: table in row 0 and chart in row 2, each across all three columns and one row
		/// high.
		/// </summary>
		public void TableChartHorizontalSplit()
		{
			this.DisplayOptions = ChartAndTableDisplayOptions.TableAndChartVerticalSplit_ChartFirst;
			this.VisibilityVerticalSeparatorLines = false;
			this.TableRowPosition = 0;
			this.TableColumnPosition = 0;
			this.TableColumnSpan = 3;
			this.TableRowSpan = 1;
			this.ChartRowPosition = 2;
			this.ChartColumnPosition = 0;
			this.ChartColumnSpan = 3;
			this.ChartRowSpan = 1;
			this.VisibleHidden = Visibility.Visible;
			this.VisibleChartControl = Visibility.Visible;
		}

		/// <summary>
		/// Stacked with the chart on top: chart in row 0 and table in row 2.
		/// </summary>
		public void HorizontalSplit()
		{
			this.DisplayOptions = ChartAndTableDisplayOptions.TableAndChartHorizontalSplit;
			this.VisibilityVerticalSeparatorLines = false;
			this.ChartColumnPosition = 0;
			this.ChartRowPosition = 0;
			this.ChartColumnSpan = 3;
			this.ChartRowSpan = 1;
			this.TableRowPosition = 2;
			this.TableColumnPosition = 0;
			this.TableColumnSpan = 3;
			this.TableRowSpan = 1;
			this.VisibleHidden = Visibility.Visible;
			this.VisibleChartControl = Visibility.Visible;
		}

		public void DrawSelected()
		{
			OnPropertyChanged("ShowSelectedValue");
		}

		/// <summary>
		/// Toggles between Separate and Together grouping. Section mode is enabled only when
		/// switching to Together and is left as it is when switching back.
		/// </summary>
		public void Switch()
		{
			if(this.SelectedDataGrouping == Zenlelio.Micro.Data.ChartDataGrouping.Separate)
			{
				this.SelectedDataGrouping = Zenlelio.Micro.Data.ChartDataGrouping.Together;
				this.EnabledSectionMode = true;
			}
			else
			{
				this.SelectedDataGrouping = Zenlelio.Micro.Data.ChartDataGrouping.Separate;
			}
		}

		/// <summary>
		/// Each chart type method goes through SelectedChartType, so charts, the arrangement list
		/// and recording are updated in the usual way.
		/// </summary>
		public void TypeChartColumns()
		{
			this.SelectedChartType = ChartType.SectionedBarChart;	
		}

		public void TypeChartLine()
		{
			this.SelectedChartType = ChartType.SectionedLineChart;	
		}

		public void TypeChartPie()
		{
			this.SelectedChartType = ChartType.Pie;	
		}

        public void TypeChartDonut()
        {
            this.SelectedChartType = ChartType.Donut;
        }

		public void TypeChartStackedBar()
		{
			this.SelectedChartType = ChartType.ZStackChart;	
		}

		public void TypeChartScatter()
		{
			this.SelectedChartType = ChartType.XYPlot;	
		}

		/// <summary>
		/// Lets the user pick an image file for the chart background; if the dialog is cancelled,
		/// FileName stays empty and nothing changes. Otherwise the chart area colour is set to the
		/// Application_Layer3 resource first, because changing ChartAreaColor clears
		/// ChartAreaSource. The path is assigned afterwards, which loads the image, and
		/// VisibleImage is turned on.
		/// </summary>
		public void Browse()
		{
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.InitialDirectory = "C:";
            ofd.Title = "Insert an Image";
            ofd.Filter = "JPEG Images|*.jpg|GIF Images|*.gif|ZVI Images|*.zvi|CZI Images|*.czi";
            ofd.ShowDialog();
            string filename = ofd.FileName;
            if(!String.IsNullOrEmpty(filename))
            {
                ChartAreaColor = System.Windows.Application.Current.TryFindResource("Application_Layer3") as Brush;
                ChartAreaSource = filename;
                VisibleImage = true;
            }
		}


		/// <summary>
		/// While true, the OnPropertyChanged override and OnNestedPropertyChanged raise nothing,
		/// which also stops the write-back into the active chart setting. Setters still store
		/// values and push them to the charts.
		/// </summary>
		bool eventsFrozen = false;
		public void FreezeEvents(bool freeze)
		{
			eventsFrozen = freeze;
		}

        /// <summary>
        /// While set, the ActiveColorScheme setter stores nothing and only raises its
        /// notifications.
        /// </summary>
        bool lockColorSchemesUpdate = false;
		/// <summary>
		/// Adds the active scheme to the selectable list if the list does not hold it yet. The
		/// update lock is held during the Add, so a selection change raised by the list cannot copy
		/// another scheme over the active one; the index is announced afterwards.
		/// </summary>
		public void AddCustomColorScheme()
		{
			if(!this.colorSchemes.Contains(activeColorScheme))
			{
                this.lockColorSchemesUpdate = true;
				this.colorSchemes.Add(activeColorScheme);			
                this.lockColorSchemesUpdate = false;
				OnPropertyChanged("ActiveColorSchemeIndex");
			}
		}

        /// <summary>
        /// Empties the plot view model list and removes this class's handler from each entry first;
        /// a null list is replaced by a new empty one.
        /// </summary>
        public void ClearAndInitPlotViewModels()
        {
            if (this.plotViewModelsCollection != null)
            {
                for (int i = 0; i < this.plotViewModelsCollection.Count; i++)
                {
                    this.plotViewModelsCollection[i].PropertyChanged -= PlotViewModel_PropertyChanged;
                }
                this.plotViewModelsCollection.Clear();
            }
            else
            {
                this.plotViewModelsCollection = new PlotViewModelsCollection();
            }
        }


        /// <summary>
        /// Adds one PlotViewModel per series of a chart of a supported type; other types and charts
        /// without series add nothing.
        /// </summary>
        public void AddToPlotViewModels(Data.Chart c)
        {
			if(c.SelectedChartType != ChartType.SectionedBarChart && c.SelectedChartType != ChartType.SectionedLineChart && c.SelectedChartType != ChartType.XYPlot
				&& c.SelectedChartType != ChartType.ZStackChart && c.SelectedChartType != ChartType.StackedArea && c.SelectedChartType != ChartType.Pie
				&& c.SelectedChartType != ChartType.Donut)
			{
				return;
			}

			PlotSettingsCollection psc = null;
			psc = c.GetPlotSettingsCollection();

			if(psc == null || psc.Count == 0)
			{
				return;
			}

			foreach(PlotSettings ps in psc)
			{
                 PlotViewModel plotViewModel = new PlotViewModel();
                 plotViewModel.AttachPlot(ps);
                 plotViewModel.PropertyChanged += PlotViewModel_PropertyChanged;
                 // A view model whose key is already present is not added, so the series from the
                 // first chart that had that key stays.
                 if(!plotViewModelsCollection.Contains(plotViewModel.Key))
                 {
                     this.PlotViewModelsCollection.Add(plotViewModel);  
                 }
			}
        }

        /// <summary>
        /// Brings the sorting column choices in line with the data series. A different count
        /// rebuilds the list. An equal count updates only the entries whose key differs, in place,
        /// so the item objects stay the same. Example: list keys a, x, c with series a, b, c
        /// updates entry 1 to b; a two-entry list with three series is cleared and rebuilt.
        /// </summary>
        public void InitSortingOrderColumn(DataSeriesCollection dsc)
        {
            if (dsc == null)
            {
                return;
            }
            int newCount = dsc.Count;
            if (newCount != this.SortingOrderColumnListItems.Count)
            {
                sortingOrderColumnListItems.Clear();
                for (int i = 0; i < newCount; i++)
                {
                    sortingOrderColumnListItems.Add(new MetadataListItem(dsc[i].Key, dsc[i].Name));
                }
            }
            else
            {
                for (int i = 0; i < newCount; i++)
                {
                    if (!sortingOrderColumnListItems[i].Value.ToString().Equals(dsc[i].Key))
                    {
                        sortingOrderColumnListItems[i].Value = dsc[i].Key;
                        sortingOrderColumnListItems[i].Text = dsc[i].Name;
                    }
                }
            }
            // The sorting order selection field goes back to None without a notification and
            // without changing SortingOrder.
            sortingOrderListItem = sortingOrderListItems[0];
        }

        /// <summary>
        /// Clears the selected area in every attached chart.
        /// </summary>
        public void ResetSelection()
        {
            foreach (Chart c in this.charts)
            {
                c.SelectedSensitiveArea = ChartSensitiveArea.None;
            }
        }


        /// <summary>
        /// Suppressed while events are frozen, like the OnPropertyChanged override.
        /// </summary>
        public void OnNestedPropertyChanged(string propertyGroup, string propertyName)
        {
            if (!eventsFrozen)
            {
                if (NestedPropertyChanged != null)
                {
                    this.NestedPropertyChanged(this, new NestedPropertyChangedEventArgs(propertyGroup, propertyName));
                }
            }
        }

        /// <summary>
        /// Removes every handler this class added: on the axes, the legend, the active chart
        /// setting, the charts (which are also removed) and the plot view models. The child view
        /// models' own DisposeViewModel is called as well.
        /// </summary>
        public void DisposeViewModel()
		{
			if(this.xAxisBottomViewModel != null)
			{
				this.xAxisBottomViewModel.PropertyChanged -= Axis_PropertyChanged;
				this.xAxisBottomViewModel.DisposeViewModel();
			}
			if(this.xAxisTopViewModel != null)
			{
				this.xAxisTopViewModel.PropertyChanged -= Axis_PropertyChanged;
				this.xAxisTopViewModel.DisposeViewModel();
			}
			if(this.yAxisLeftViewModel != null)
			{
				this.yAxisLeftViewModel.PropertyChanged -= Axis_PropertyChanged;
				this.yAxisLeftViewModel.DisposeViewModel();
			}
			if(this.yAxisRightViewModel != null)
			{
				this.yAxisRightViewModel.PropertyChanged -= Axis_PropertyChanged;
				this.yAxisRightViewModel.DisposeViewModel();
			}
			if(this.legendViewModel != null)
			{
				this.legendViewModel.PropertyChanged -= Legend_PropertyChanged;
				this.legendViewModel.DisposeViewModel();
			}

            if (this.activeChartSetting != null)
            {
                this.activeChartSetting.PropertyChanged -= ActiveChartSetting_PropertyChanged;
            }

            this.RemoveAllCharts();
			
			// The plot view models stay in the collection; only their handlers are removed.
			foreach(PlotViewModel dataSeries in this.plotViewModelsCollection)
			{
				dataSeries.PropertyChanged -= PlotViewModel_PropertyChanged;
			}
		}

		/// <summary>
		/// Nothing is raised while events are frozen, including the write-back below.
		/// </summary>
		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			if(eventsFrozen)
				return;	
			
            base.OnPropertyChanged(e);
			// Every notification except ActiveChartSetting and ActiveAxisViewModel rewrites the
			// whole active setting and marks it modified, so one property change saves all
			// properties again.
			if(this.activeChartSetting != null && !chartSettingsEventFrozen && !e.PropertyName.Equals("ActiveChartSetting") && !e.PropertyName.Equals("ActiveAxisViewModel"))
			{	
				this.ApplyChartViewModelToChartSettings();
				this.activeChartSetting.IsModified = true;
			}
		}

		protected override void OnDocumentClosed()
		{
			// Clearing the active setting unhooks its change handler before the base class handles
			// the close.
			this.ActiveChartSetting = null;
			base.OnDocumentClosed();
		}

		/// <summary>
		/// Rebuilds the arrangement choices for the current chart type and selects the first one.
		/// Bar and line charts offer no-split and split-separated entries, XY charts
		/// split-interleaved entries, and stacked charts both. Pie and donut reuse the first four
		/// values with their own labels. Types without a case keep the previous list.
		/// </summary>
		private void RefreshChartOrganizationLists()
		{
            string NSI = Localizer.Instance.GetString("ChartArrangement_NoSplitInterleaved", "No Split, Interleaved");
            string NSS = Localizer.Instance.GetString("ChartArrangement_NoSplitSeparated", "No Split, Separated");
            string SSH = Localizer.Instance.GetString("ChartArrangement_SplitSeparatedHorizontal", "Split, separated horizontal");
            string SSV = Localizer.Instance.GetString("ChartArrangement_SplitSeparatedVertical", "Split, separated vertical");
            string SSS = Localizer.Instance.GetString("ChartArrangement_SplitSeparatedSquare", "Split, separated square");
            string SIV = Localizer.Instance.GetString("ChartArrangement_SplitInterleavedVertical", "Split, interleaved horizontal");
            string SIH = Localizer.Instance.GetString("ChartArrangement_SplitInterleavedHorizontal", "Split, interleaved vertical");
            string SIS = Localizer.Instance.GetString("ChartArrangement_SplitInterleavedSquare", "Split, interleaved square");

            string CV = Localizer.Instance.GetString("ChartArrangement_PieClassicView", "Classic View");
            string PH = Localizer.Instance.GetString("ChartArrangement_PieHorizontal", "Horizontal");
            string PV = Localizer.Instance.GetString("ChartArrangement_PieVertical", "Vertical");
            string PS = Localizer.Instance.GetString("ChartArrangement_PieSquare", "Square");

            this.RowBarLineHeight = GridLength.Auto;
            this.RowPieHeight = new GridLength(0, GridUnitType.Pixel);
            this.RowDonutHeight = new GridLength(0, GridUnitType.Pixel);

			switch(this.SelectedChartType)
			{
				case ChartType.SectionedBarChart:
					this.PlottingArrangementItems.Clear();
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitInterleaved, NSI));
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitSeparated, NSS));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedHorizontal, SSH));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedVertical, SSV));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedSquare, SSS));
					break;
				case ChartType.SectionedLineChart:
					this.PlottingArrangementItems.Clear();
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitInterleaved, NSI));
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitSeparated, NSS));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedHorizontal, SSH));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedVertical, SSV));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedSquare, SSS));
					this.plottingArrangementItem = this.PlottingArrangementItems[0];
					break;
                case ChartType.XYPlot:
					this.PlottingArrangementItems.Clear();
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitInterleaved, NSI));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitInterleavedVertical, SIV));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitInterleavedHorizontal, SIH));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitInterleavedSquare, SIS));
					break;
                case ChartType.ZStackChart:
                    // Stacked, donut and pie charts turn off per-series customisation as their
                    // list is built.
                    this.IsCustom = false;
					this.PlottingArrangementItems.Clear();
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitInterleaved, NSI));
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitSeparated, NSS));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedHorizontal, SSH));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedVertical, SSV));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedSquare, SSS));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitInterleavedVertical, SIV));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitInterleavedHorizontal, SIH));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitInterleavedSquare, SIS));
					break;
                case ChartType.Donut:
                    this.IsCustom = false;
					// Pie and donut collapse the bar and line settings row and auto-size the pie
					// row; donut also auto-sizes the donut row, while pie collapses it.
					this.RowBarLineHeight = new GridLength(0, GridUnitType.Pixel);
					this.RowPieHeight = GridLength.Auto;
                    this.RowDonutHeight = new GridLength(0, GridUnitType.Pixel);
                    this.RowDonutHeight = GridLength.Auto;
					this.PlottingArrangementItems.Clear();
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitInterleaved, CV));
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitSeparated, PH));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedHorizontal, PV));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedVertical, PS));
					break;
				case ChartType.Pie:
                    this.IsCustom = false;
					this.RowBarLineHeight = new GridLength(0, GridUnitType.Pixel);
					this.RowPieHeight = GridLength.Auto;
					this.RowDonutHeight = new GridLength(0, GridUnitType.Pixel);
					this.PlottingArrangementItems.Clear();
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitInterleaved, CV));
                    this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.NoSplitSeparated, PH));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedHorizontal, PV));
					this.PlottingArrangementItems.Add(new MetadataListItem((int)ChartPlottingArrangement.SplitSeparatedVertical, PS));
					break;
			}
			OnPropertyChanged("PlottingArrangementItems");
			
			// The selection is reset with events frozen. The setter still derives grouping and
			// section layout, and grouping still reaches the charts, but the intermediate
			// notifications and write-backs are dropped and a single PlottingArrangementItem
			// notification follows.
			this.FreezeEvents(true);
			this.PlottingArrangementItem = this.PlottingArrangementItems[0];
			this.FreezeEvents(false);
			OnPropertyChanged("PlottingArrangementItem");
		}

		private void PlotViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{

		} 

		private void Chart_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{	
			// A custom legend move copies the legend rectangle, plot area, moved flag and whole
			// chart rectangle from the chart into this view model.
			if(e.PropertyName.Equals("CustomLegendPosition"))
            {
                this.LegendViewModel.LegendCustomRectPosition = (sender as Chart).LegendAreaBoundingRect;
                this.chartRectPosition = (sender as Chart).ChartAreaBoundingRect;
                this.LegendViewModel.LegendCustomMoved = (sender as Chart).CustomLegendMoved;
                this.CompleteRectArea = (sender as Chart).BoundingRect;
                // LoadChartSettings stays set until a chart reports a custom legend change that
                // does not come from loading a settings file.
                if(LoadChartSettings && !(sender as Chart).LoadFromSettingsFile)
                {
                    LoadChartSettings = false;
                }
                this.legendViewModel.LegendItemsRearranged = (sender as Chart).LegendItemsRearranged;
			}
			else if(e.PropertyName.Equals("LegendPosition"))
			{
				// A legend position change can resize the plot area, so its rectangle is copied
				// back without a notification.
				this.chartRectPosition = (sender as Chart).ChartAreaBoundingRect;
			}
            else if (e.PropertyName.Equals("ZoomMode"))
            {
                this.ZoomMode = (sender as Chart).ZoomMode;		
			}
		}

		/// <summary>
		/// Turns one axis view model change into a payload for every chart. The payload is an
		/// object array of five slots: slot 0 holds the new value and the next slots hold values
		/// the chart needs with it. Turning the automatic range off, for example, sends false, Min,
		/// Max, StartPoint and null. Names not listed send an all-null array.
		/// </summary>
		private void Axis_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			AxisViewModel axisViewModel = sender as AxisViewModel;
			if(axisViewModel == null)
				return;

			object[] changedProperty = new object[5];
			if(e.PropertyName.Equals("DrawAxis"))
			{
				changedProperty[0] = axisViewModel.DrawAxis;	
			}
			else if(e.PropertyName.Equals("SelectedAxisLineStyle"))
			{
				changedProperty[0] = axisViewModel.SelectedAxisLineStyle;
			}
            else if(e.PropertyName.Equals("ShowSeriesName") && (axisViewModel.AxisType == AxisType.Abscissa || axisViewModel.AxisType == AxisType.TimeAxis))
            {
                // Showing series names sets the caption to XAxisValueFrom when that is not empty;
                // otherwise the caption becomes the default X axis text. No payload value is set
                // for this name.
                if (axisViewModel.ShowSeriesName)
                {
                    if (this.XAxisValueFrom != string.Empty)
                    {
                        axisViewModel.AxisCaptionText = this.XAxisValueFrom;
                    }
                    else
                    {
                        axisViewModel.AxisCaptionText = "X Axis";
                    }
                }
                else
                {
                    axisViewModel.AxisCaptionText = "X Axis";
                }
            }
			else if(e.PropertyName.Equals("SelectedAxisColor"))
			{
				changedProperty[0] = axisViewModel.SelectedAxisColor;
			}
			else if(e.PropertyName.Equals("AxisCaptionVisible"))
			{
				changedProperty[0] = axisViewModel.AxisCaption;
			}
			else if(e.PropertyName.Equals("AxisCaptionText"))
			{
				changedProperty[0] = axisViewModel.AxisCaptionText;
			}
			else if(e.PropertyName.Equals("AxisCaptionTypefaceFont"))
			{
				changedProperty[0] = axisViewModel.AxisCaptionTypefaceFontViewModel.TypefaceFont;
			}
			else if(e.PropertyName.Equals("ShowAxisLabels"))
			{
				changedProperty[0] = axisViewModel.ShowAxisLabels;
			}
			else if(e.PropertyName.Equals("AxisLabelsOrientation"))
			{
				changedProperty[0] = axisViewModel.AxisLabelsOrientation;
			}
			else if(e.PropertyName.Equals("AxisLabelsTypefaceFont"))
			{
				changedProperty[0] = axisViewModel.AxisLabelsTypefaceFontViewModel.TypefaceFont;
			}
			else if(e.PropertyName.Equals("AxisShowMajorTicks"))
			{
				changedProperty[0] = axisViewModel.AxisShowMajorTicks;
			}
			else if(e.PropertyName.Equals("MajorTickMarkType"))
			{
				changedProperty[0] = axisViewModel.MajorTickMarkType;
			}
			else if(e.PropertyName.Equals("AxisShowMinorTicks"))
			{
				changedProperty[0] = axisViewModel.AxisShowMinorTicks;
			}
			else if(e.PropertyName.Equals("MinorTickMarkType"))
			{
				changedProperty[0] = axisViewModel.MinorTickMarkType;
			}
			else if(e.PropertyName.Equals("AxisAutoFixPlottingRange"))
			{
				changedProperty[0] = axisViewModel.AxisAutoFixPlottingRange;
				// With the automatic range off, the chart also needs the current minimum, maximum
				// and start point.
				if(!axisViewModel.AxisAutoFixPlottingRange)
				{
					changedProperty[1] = axisViewModel.MinValue;
					changedProperty[2] = axisViewModel.MaxValue;
					changedProperty[3] = axisViewModel.AxisStartPoint;
				}
			}
			else if(e.PropertyName.Equals("MinValue"))
			{
				changedProperty[0] = axisViewModel.MinValue;
				changedProperty[1] = axisViewModel.AxisStartPoint;
			}
			else if(e.PropertyName.Equals("MaxValue"))
			{
				changedProperty[0] = axisViewModel.MaxValue;
			}
			else if(e.PropertyName.Equals("MajorTick"))
			{
				changedProperty[0] = axisViewModel.MajorTick;
			}
			else if(e.PropertyName.Equals("MinorTick"))
			{
				changedProperty[0] = axisViewModel.MinorTick;
			}
			else if(e.PropertyName.Equals("AxisAutoFixDecimalPlaces"))
			{
				changedProperty[0] = axisViewModel.AxisAutoFixDecimalPlaces;
			}
			else if(e.PropertyName.Equals("AxisCaptionAutoFix"))
			{
				// Turning the automatic caption off resets the caption text: X and time axes take
				// XAxisValueFrom when series names are shown and it is not empty, otherwise X
				// Axis; every other axis gets Y Axis. Turning it on changes nothing here.
				if(!axisViewModel.AxisCaptionAutoFix)
				{
					if(axisViewModel.AxisType == AxisType.Abscissa || axisViewModel.AxisType == AxisType.TimeAxis)
					{
                        if (axisViewModel.ShowSeriesName && this.xAxisValueFrom != string.Empty)
                        {
                            axisViewModel.AxisCaptionText = this.xAxisValueFrom;
                        }
                        else
                        {
                            axisViewModel.AxisCaptionText = "X Axis";
                        }
					}
					else
					{
						axisViewModel.AxisCaptionText = "Y Axis";
					}
				}
			}
			else if(e.PropertyName.Equals("AxisDecimalPlaces"))
			{
				changedProperty[0] = axisViewModel.AxisDecimalPlaces;
			}
			else if(e.PropertyName.Equals("AxisValuesWithZeros"))
			{
				changedProperty[0] = axisViewModel.AxisValuesWithZeros;
			}
			else if(e.PropertyName.Equals("AutoFixStartPoint"))
			{
				changedProperty[0] = axisViewModel.AutoFixStartPoint;
				changedProperty[1] = axisViewModel.AxisStartPoint;
			}
			else if(e.PropertyName.Equals("AxisStartPoint"))
			{
				changedProperty[0] = axisViewModel.AxisStartPoint;
			}
			else if(e.PropertyName.Equals("AxisAutoFixTickSettings"))
			{
				changedProperty[0] = axisViewModel.AxisAutoFixTickSettings;
				// Manual tick settings also carry the current minor tick, major tick and start
				// point.
				if((bool)changedProperty[0] == false)
				{
					changedProperty[1] = axisViewModel.MinorTick;
					changedProperty[2] = axisViewModel.MajorTick;
					changedProperty[3] = axisViewModel.AxisStartPoint;
				}
			}
			else if(e.PropertyName.Equals("CategoryType"))
			{
				changedProperty[0] = axisViewModel.MajorTick;
				changedProperty[1] = axisViewModel.CategoryType;
			}
			else if(e.PropertyName.Equals("ScaleType"))
			{
				changedProperty[0] = axisViewModel.ScaleType;
			}
			else if(e.PropertyName.Equals("LogarithmBase"))
			{
				changedProperty[0] = axisViewModel.LogarithmBase;
			}
			else if(e.PropertyName.Equals("AxisShowMajorGrid"))
			{
				changedProperty[0] = axisViewModel.AxisShowMajorGrid;
			}
			else if(e.PropertyName.Equals("AxisShowMinorGrid"))
			{
				changedProperty[0] = axisViewModel.AxisShowMinorGrid;
			}
			else if(e.PropertyName.Equals("AxisMajorGridStrokeThickness"))
			{
				changedProperty[0] = axisViewModel.AxisMajorGridStrokeThickness;
			}
			else if(e.PropertyName.Equals("AxisMajorGridStyle"))
			{
				changedProperty[0] = axisViewModel.AxisMajorGridStyle;
			}
			else if(e.PropertyName.Equals("AxisMajorGridColor"))
			{
                changedProperty[0] = axisViewModel.AxisMajorGridColor;
			}
			else if(e.PropertyName.Equals("AxisAutoFixUnitFormat"))
			{
				changedProperty[0] = axisViewModel.AxisAutoFixUnitFormat; 
				changedProperty[1] = axisViewModel.AxisUnitFormat;
			}
			else if(e.PropertyName.Equals("AxisUnitFormat"))
			{
				changedProperty[0] = axisViewModel.AxisUnitFormat;
			}
			else if(e.PropertyName.Equals("DateTimeType"))
			{
				changedProperty[0] = axisViewModel.DateTimeType;
			}
			else if(e.PropertyName.Equals("DateTimeMajorTicksInterval"))
			{
				changedProperty[0] = axisViewModel.DateTimeMajorTicksInterval;
			}
			else if(e.PropertyName.Equals("DateTimeMajorTick"))
			{
				changedProperty[0] = axisViewModel.DateTimeMajorTick;
			}				
			else if(axisViewModel.AxisType == AxisType.Abscissa)
			{
				// For X and time axes only the caption's horizontal alignment is read. Because
				// these branches end the chain, caption vertical alignment and orientation are
				// read only for other axis types.
				if(e.PropertyName.Equals("AxisCaptionHorizontalAlignment"))
				{
					changedProperty[0] = axisViewModel.AxisCaptionHorizontalAlignment;
				}
			}
			else if(axisViewModel.AxisType == AxisType.TimeAxis)
			{
				if(e.PropertyName.Equals("AxisCaptionHorizontalAlignment"))
				{
					changedProperty[0] = axisViewModel.AxisCaptionHorizontalAlignment;
				}
			}
			else if(e.PropertyName.Equals("AxisCaptionVerticalAlignment"))
			{
				changedProperty[0] = axisViewModel.AxisCaptionVerticalAlignment;
			}
			else if(e.PropertyName.Equals("AxisCaptionOrientation"))
			{
				changedProperty[0] = axisViewModel.AxisCaptionOrientation;
			}
		
			if(this.charts != null)
			{
				foreach(Chart c in this.charts)
				{
					// The axis type and line position let each chart pick the matching axis for
					// the change.
					c.SetAxisProperty(axisViewModel.AxisType, axisViewModel.AxisLinePosition, e.PropertyName, changedProperty);
				}
				// The ActiveAxisViewModel name is excluded from the write-back by the
				// OnPropertyChanged override. Caption text changes are raised again through the
				// base class, which skips the override altogether.
				if(!e.PropertyName.Equals("AxisCaptionText"))
				{
					OnPropertyChanged("ActiveAxisViewModel"); //to refresh the axis lines	
				}
				else
				{
					base.OnPropertyChanged(e);
				}
			}
			
		}	
		
		/// <summary>
		/// Applies a legend change to every chart, then raises the same event arguments through the
		/// base class, which skips this class's override and its write-back.
		/// </summary>
		private void Legend_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
            if (this.charts != null)
            {
                foreach (Chart c in this.charts)
                {
                    SetLegendProperty(c, e.PropertyName);
                }

                base.OnPropertyChanged(e);
            }
		}

        /// <summary>
        /// Copies one legend property from the legend view model to a chart by name.
        /// </summary>
        private void SetLegendProperty(Chart c, string propertyName)
        {
            LegendViewModel legend = this.LegendViewModel;
            if(legend == null)
                return;

            if(propertyName.Equals("ShowLegend"))
            {
                // Showing or hiding a legend that sits in a custom position is flagged to the
                // chart before ShowLegend changes.
                if (c.ShowLegend && c.LegendPosition == LegendPosition.Custom)
                {
                    c.LegendCustomModeVisibilityChanged = true;
                }
                c.ShowLegend = legend.ShowLegend;
            }
            else if(propertyName.Equals("LegendPosition"))
            {
                c.LegendPosition = legend.LegendPosition;
                c.LegendContainer.LegendPosition = legend.LegendPosition;
                // After a position change the chart's legend rectangle is copied back into the
                // legend view model, so the saved custom rectangle follows the new placement.
                legend.LegendCustomRectPosition = c.LegendAreaBoundingRect;
            }
            else if(propertyName.Equals("IsFixedLegendAreaSize"))
            {
                c.IsFixedLegendAreaSize = legend.IsFixedLegendAreaSize;
            }
            else if(propertyName.Equals("LegendAreaSizePercent"))
            {
                c.LegendAreaSizePercent = legend.LegendAreaSizePercent;
            }
			else if(propertyName.Equals("LegendVerticalAlignment"))
			{
                c.LegendContainer.VerticalContentAlignment = legend.LegendVerticalAlignment;
			}
			else if(propertyName.Equals("LegendHorizontalAlignment"))
			{
                c.LegendContainer.HorizontalContentAlignment = legend.LegendHorizontalAlignment;
			}
			else if(propertyName.Equals("LegendTypefaceFont"))
			{
                c.LegendContainer.LegendTypefaceFont = legend.LegendTypefaceFontViewModel.TypefaceFont;
			}
            else if(propertyName.Equals("CustomMove"))
            {
                c.LegendContainer.LegendContainerArea = c.LegendAreaBoundingRect;
            }

			// The chart always gets a notification for the property name, including names not
			// handled above.
			c.OnPropertyChanged(propertyName);
		}

		private void ActiveChartSetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Passes on the setting's changes except bookkeeping names (modification, saving and
			// progress state) and the empty name. It uses the base class, so no write-back into
			// the setting is triggered.
			if(this.charts != null && !e.PropertyName.Equals("ModificationId") && !e.PropertyName.Equals("IsModified") && !e.PropertyName.Equals("IsDataModified") && !e.PropertyName.Equals("IsMetadataModified") && !e.PropertyName.Equals("IsSaving") && !e.PropertyName.Equals("ProgressPercentage") && !e.PropertyName.Equals("ProgressMessage") && !e.PropertyName.Equals(String.Empty))
			{
				base.OnPropertyChanged(e);
			}
		}

        /// <summary>
        /// Loads the image at the given path and scales it to the chart area. An empty path or a
        /// missing file clears VisibleImage and gives null; an existing file sets VisibleImage.
        /// </summary>
        private BitmapSource GetImageSource(string fileName)
        {
			ImageDocument bi = new ImageDocument();
            if(!fileName.Equals(String.Empty) && File.Exists(fileName))
            {
                bi.Open(fileName);
                VisibleImage = true;
                ImageAccessor ia = null;
                ia = bi.CreateAccessor().GetCenterImageAccessor();
                double ratio = 0.0d;
                if(ia != null)
                {
                    int imageWidth = ia.Bounds.SizeX;
                    int imageHeight = ia.Bounds.SizeY;     

                    // The image width is scaled to the chart area width, capped so the scaled
                    // height is at most three times that width. Example: with a chart width of 300
                    // and an image of 600 by 2000, ratio 0.5 gives height 1000, above 900, so the
                    // ratio becomes 900 / 2000 = 0.45. Without a centre image accessor the ratio
                    // stays 0.
                    ratio = this.ChartRectPosition.Width / imageWidth;
                    double maxHeight = 3 * this.ChartRectPosition.Width;
                    if (ratio * imageHeight > maxHeight)
                    {
                        ratio = maxHeight / imageHeight;
                    }
                }

                return bi.CreateAccessor().GetBitmapSource(bi.Bounds, bi.Metadata.DisplaySetting, ratio);
            }
            VisibleImage = false;
            return null;
        }
		
        /// <summary>
        /// File extension used for saved chart configurations.
        /// </summary>
        public static readonly string Extension = ".ChartConfiguration";
    }
}
