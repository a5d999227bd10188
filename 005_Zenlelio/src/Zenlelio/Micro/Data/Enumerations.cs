using System;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Specifies the mode of image creation.
    /// </summary>
    public enum ImageCreationMode
    {
        /// <summary>
        /// Stands for image of the complete datsource considering scaling, width/height, logscale and legend.
        /// </summary>
        CurrentView,

        /// <summary>
        /// Stands for the chart only with an transparent backgound.
        /// </summary>
        OnlyChart,

        /// <summary>
        /// Stands please note!!! workaround for huge original input for the antigrain... chart rendering
        /// which must be implemented not here ... to big size input problems!
        /// </summary>
        OnlyChartTransparent,
        // Names that callers of another version use
        ChartAlone = 3,
        DataDisplayWithChart = 4,
    }

    /// <summary>
    /// Defines text direction of the datalabels.
    /// </summary>
    public enum LabelsOrientation
    {
        Horizontal,
        Vertical,
        Diagonal
    }

    /// <summary>
    /// Defines the orientation of the legend.
    /// </summary>
    public enum LegendOrientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Defines the position of the legend.
    /// </summary>
    public enum LegendPosition
    {
        Left,
        Top,
        Right,
        Bottom,
        CustomMove,
        // Names that callers of another version use
        ChartArea = 5,
        Custom = 6,
    }

    /// <summary>
    /// Defines whether to display pie values inside or outside the pie
    /// </summary>
    public enum PieValuesTextPosition
    {
        Inside,
        Outside,
        Center
    }

    /// <summary>
    /// Marker shapes for data points in a chart series.
    /// </summary>
    public enum PointType
    {
        Square,
        Circle,
        XCross,
        Cross,
        Diamond
    }

    /// <summary>
    /// Defines the type of the section chart
    /// </summary>
    public enum SectionChartType
    {
        HorizontalSectionChart, //rotate classic
        VerticalSectionChart, //rotate classic
        ClassicSectionChart, //normal
        SquareSectionChart, //in future version issue
        // Names that callers of another version use
        None = 4,
        NotSectioned = 5,
        Multi = 6,
    }

    /// <summary>
    /// Defines whether to display bar values inside or outside the line.
    /// </summary>
    public enum SeriesValuesTextPosition
    {
        InsideHorizontal,
        InsideVertical,
        OutsideLeftCenter,
        OutsideRightCenter
    }

    /// <summary>
    /// Off is the first member and so the default value of a fresh field.
    /// </summary>
    public enum ShowLegendType
    {
        Off,
        On
    };

    /// <summary>
    /// https://docentric.com/antgrain-net-documentation/Samples/App_ChartSamples_Cs9.htm?rhsyns=%20
    /// Mode  
    /// //Allowed_1_5_10 all integer values
    /// //Allowed_1_2_5_10 all integer values
    /// //Allowed_PowerOf2 Exp(2,i)
    /// //Logarithmic all double values
    /// </summary>
    public enum SmartAxisLabelMode
    {
        /// <summary>
        /// These members name axis label stepping rules: steps of 1, 5 and 10; steps of 1, 2, 5 and
        /// 10; powers of two; or a logarithmic scale.
        /// </summary>
        Allowed_1_5_10,
        Allowed_1_2_5_10,
        Allowed_PowerOf2,
        Logarithmic
    }

    /// <summary>
    /// Defines the state of the sort toggle button.
    /// </summary>
    public enum SortToggleButtonState
    {
        Asc,
        Desc
    }

    public enum SortingOrder
    {
        None,
        Ascending,
        Descending
    }

    public enum SourceForValuesType
    {
        Fixed,
        FromColumns,
    }

    /// <summary>
    /// None is the default; OneSided and TwoSided choose whether standard deviation bars extend one
    /// way or both ways.
    /// </summary>
    public enum StDevErrorBarsType
    {
        None,
        OneSided,
        TwoSided,
    }

    /// <summary>
    /// Defines text box input validation mask.<para/>
    /// Any - no input validation<para/>
    /// Integer - regular expression "[+-]?\d+"<para/>
    /// Decimal - regular expression "[+-]?\d+[.,]?\d*"
    /// </summary>
    public enum TextBoxMaskType
    {
        Any,
        Integer,
        Decimal
    }

    public enum TickDrawType
    {
        /// <summary>
        /// The td prefix is kept on the members, so renaming them changes their string form and any
        /// text that stores it.
        /// </summary>
        tdNone,
        tdInside,
        tdOutside,
        tdCross,
        // Names that callers of another version use
        AfterScale = 4,
        InsideXScaleStroke = 5,
        // Missing in this version (the TIRF calibration chart asks for it); consumers act through their default branches
        Markup = 6,
    }

    public enum TickSettingType
    {
        Auto,
        Fixed
    }

    public enum ValuesTextPosition
    {
        AboveHorizontal,
        AboveVertical,
        InsideVertical,
        Stacked
    }

    /// <summary>
    /// Defines whether to display data as polyline or as scatter plot.
    /// </summary>
    public enum XYPlotType
    {
        Scatter,
        Line
    }
}
