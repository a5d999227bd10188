/*
 * Holds the settings of one bar series together with its bars, each a BarItem carrying a
 * rectangle, an X and a Y value, a key and a settings ID. Most property setters raise a change
 * notification only when the value actually differs, and the three stroke-thickness list-item
 * setters also push the selected item's value into the matching thickness property.
 * GetBarsGeometry merges the rectangles of bars that have a Y value into one geometry, and
 * CreateValueFormatString derives a number format from the Y range. CopyCore and LoadFromXmlCore
 * run the base class first and then assign the bar-specific fields directly, so they raise no
 * notifications; SaveToXmlCore writes the same fields under a new PlotSettings element.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Data
{
    public class BarPlotSettings : PlotSettings
    {
        private bool drawHighBarInBack;
        /// <summary>
        /// Both source selections start at the enum's zero value here, but LoadFromXmlCore loads
        /// them as Fixed when the element is missing.
        /// </summary>
        private SourceForValuesType sourceForValuesStDev;
        private SourceForValuesType sourceForValuesErrBars;
        private MetadataListItem strokeThicknessListItem;
        private MetadataListItem stDevStrokeThicknessListItem;
        private MetadataListItem stErrStrokeThicknessListItem;
        /// <summary>
        /// Kept as a plain integer that is copied, saved, loaded (default 0) and set by name; no
        /// logic in this class reads it.
        /// </summary>
        private int errorBarsTabChanged;
        private double barOverlapFactor;
        double barGapFactor;
        private FillStyle barFillStyle;
        bool disposed = false;
        private LineDrawStyle borderStyle = LineDrawStyle.Solid;
        /// <summary>
        /// Both amounts start at 100, the same default LoadFromXmlCore uses when the element is
        /// missing.
        /// </summary>
        private double stDevValue = 100.0;
        private double errorBarsValue = 100.0;
        /// <summary>
        /// New instances draw these lines white, while LoadFromXmlCore passes yellow as the
        /// fallback when no color is stored, so a loaded series without these elements differs from
        /// a fresh one.
        /// </summary>
        private Brush stDevLineColor = Brushes.White;
        private Brush stErrLineColor = Brushes.White;
        private bool stDevBarsWithCaps = true;
        private bool stErrBarsWithCaps = true;
        /// <summary>
        /// These three collections exist from construction and are exposed through getters only;
        /// this class never adds entries to them.
        /// </summary>
        private MetadataListItemCollection strokeThicknessListItems = new MetadataListItemCollection() { };
        private MetadataListItemCollection stDevStrokeThicknessListItems = new MetadataListItemCollection() { };
        private MetadataListItemCollection stErrStrokeThicknessListItems = new MetadataListItemCollection() { };
        /// <summary>
        /// Thicknesses start at 1.0, matching the load defaults, and can be changed directly, by
        /// name, or by selecting a list item.
        /// </summary>
        private double strokeThickness = 1.0;
        private double stDevStrokeThickness = 1.0;
        private double stErrStrokeThickness = 1.0;
        /// <summary>
        /// Starts as an empty list, but the Items setter accepts any list including null;
        /// GetBarsGeometry and CreateValueFormatString return early on null.
        /// </summary>
        private List<BarItem> items = new List<BarItem>();

        public BarPlotSettings()
        {
            // Marks the category plot type as Bar; LoadFromXmlCore later sets PlotType from the
            // stored value, with Bar as the fallback.
            this.CatPlotType = CategoryPlotType.Bar;
        }
        public List<BarItem> Items
        {
            get { return items; }
            // Replaces the list reference without copying it or notifying, so the caller and this
            // object then share the same list.
            set { items = value; }
        }
        /// <summary>
        /// Saved and loaded under the name "BorderStyle", but SetPropertyCore reaches it through
        /// the name "LineStyle".
        /// </summary>
        public LineDrawStyle BorderStyle
        {
            get { return borderStyle; }
            set
            {
                // Notifies only on a real change, so re-assigning the current value is silent;
                // every plain property below uses the same guard.
                if (borderStyle != value)
                {
                    borderStyle = value;
                    OnPropertyChanged("BorderStyle");
                }
            }
        }
        public bool DrawHighBarInBack
        {
            get { return drawHighBarInBack; }
            set
            {
                if (drawHighBarInBack != value)
                {
                    drawHighBarInBack = value;
                    OnPropertyChanged("DrawHighBarInBack");
                }
            }
        }
        public SourceForValuesType SourceForValuesStDev
        {
            get { return sourceForValuesStDev; }
            set
            {
                if (sourceForValuesStDev != value)
                {
                    sourceForValuesStDev = value;
                    OnPropertyChanged("SourceForValuesStDev");
                }
            }
        }
    
        public SourceForValuesType SourceForValuesErrBars
        {
            get { return sourceForValuesErrBars; }
            set
            {
                if (sourceForValuesErrBars != value)
                {
                    sourceForValuesErrBars = value;
                    OnPropertyChanged("SourceForValuesErrBars");
                }
            }
        }

        public double StDevValue
        {
            get { return stDevValue; }
            set
            {
                // NaN compares unequal to itself, so assigning NaN notifies every time, even when
                // the value is already NaN.
                if (stDevValue != value)
                {
                    stDevValue = value;
                    OnPropertyChanged("StDevValue");
                }
            }
        }

        public double ErrorBarsValue
        {
            get { return errorBarsValue; }
            set
            {
                if (errorBarsValue != value)
                {
                    errorBarsValue = value;
                    OnPropertyChanged("ErrorBarsValue");
                }
            }
        }

        public Brush StDevLineColor
        {
            get { return stDevLineColor; }
            set
            {
                // Brushes are compared by reference, so a different brush object with the same
                // color still counts as a change and notifies.
                if (stDevLineColor != value)
                {
                    stDevLineColor = value;
                    OnPropertyChanged("StDevLineColor");
                }
            }
        }

        public Brush StErrLineColor
        {
            get { return stErrLineColor; }
            set
            {
                if (stErrLineColor != value)
                {
                    stErrLineColor = value;
                    OnPropertyChanged("StErrLineColor");
                }
            }
        }

        public bool StDevBarsWithCaps
        {
            get { return stDevBarsWithCaps; }
            set
            {
                if (stDevBarsWithCaps != value)
                {
                    stDevBarsWithCaps = value;
                    OnPropertyChanged("StDevBarsWithCaps");
                }
            }
        }
        public bool StErrBarsWithCaps
        {
            get { return stErrBarsWithCaps; }
            set
            {
                if (stErrBarsWithCaps != value)
                {
                    stErrBarsWithCaps = value;
                    OnPropertyChanged("StErrBarsWithCaps");
                }
            }
        }

        public int ErrorBarsTabChanged
        {
            get { return errorBarsTabChanged; }
            set
            {
                if (errorBarsTabChanged != value)
                {
                    errorBarsTabChanged = value;
                    OnPropertyChanged("ErrorBarsTabChanged");
                }
            }
        }
        public MetadataListItemCollection StrokeThicknessListItems
        {
            get { return strokeThicknessListItems; }
        }
        public MetadataListItem StrokeThicknessListItem
        {
            get { return strokeThicknessListItem; }
            set
            {
                // A null item is ignored: the current selection and thickness stay as they are and
                // nothing is notified.
                if (value != null)
                {
                    // Value must be a boxed double; a boxed int or any other type makes the
                    // unboxing cast throw InvalidCastException. An item whose Value is null is
                    // still selected but leaves the thickness unchanged.
                    if (value.Value != null){
                       // Goes through the property, so StrokeThickness notifies (if it changed)
                       // before the list-item notification below.
                       StrokeThickness = (double)value.Value;
                    }
                    strokeThicknessListItem = value;

                    // Unlike the plain properties, this notifies on every non-null assignment,
                    // even when the same item is set again.
                    OnPropertyChanged("StrokeThicknessListItem");
                }
            }
        }
        public MetadataListItemCollection StDevStrokeThicknessListItems
        {
            get { return stDevStrokeThicknessListItems; }
        }
        /// <summary>
        /// Same rules as StrokeThicknessListItem: null is ignored, Value must unbox to double, and
        /// any thickness notification comes before the list-item one.
        /// </summary>
        public MetadataListItem StDevStrokeThicknessListItem
        {
            get { return stDevStrokeThicknessListItem; }
            set
            {
                if (value != null)
                {
                    if (value.Value != null){
                       StDevStrokeThickness = (double)value.Value;
                    }
                    stDevStrokeThicknessListItem = value;

                    OnPropertyChanged("StDevStrokeThicknessListItem");
                }
            }
        }
        public MetadataListItemCollection StErrStrokeThicknessListItems
        {
            get { return stErrStrokeThicknessListItems; }
        }
        /// <summary>
        /// Same rules as StrokeThicknessListItem, applied to the standard-error thickness.
        /// </summary>
        public MetadataListItem StErrStrokeThicknessListItem
        {
            get { return stErrStrokeThicknessListItem; }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        StErrStrokeThickness = (double)value.Value;
                    }
                    stErrStrokeThicknessListItem = value;

                    OnPropertyChanged("StErrStrokeThicknessListItem");
                }
            }
        }

        /// <summary>
        /// Overlap and gap factors start at 0, are stored without any range check, and load with 0
        /// as the fallback.
        /// </summary>
        public double BarOverlapFactor
        {
            get { return barOverlapFactor; }
            set
            {
                if (barOverlapFactor != value)
                {
                    barOverlapFactor = value;
                    OnPropertyChanged("BarOverlapFactor");
                }
            }
        }
        public double BarGapFactor
        {
            get { return barGapFactor; }
            set
            {
                if (barGapFactor != value)
                {
                    barGapFactor = value;
                    OnPropertyChanged("BarGapFactor");
                }
            }
        }

        public FillStyle BarFillStyle
        {
            get { return barFillStyle; }
            set
            {
                if (barFillStyle != value)
                {
                    barFillStyle = value;
                    OnPropertyChanged("BarFillStyle");
                }
            }
        }        
        /// <summary>
        /// Saved as a number but loaded by parsing an invariant-culture string, with 1.0 as the
        /// fallback.
        /// </summary>
        public double StrokeThickness
        {
            get { return strokeThickness; }
            set
            {
                if (strokeThickness != value)
                {
                    strokeThickness = value;
                    OnPropertyChanged("StrokeThickness");
                }
            }
        }        
        public double StDevStrokeThickness
        {
            get { return stDevStrokeThickness; }
            set
            {
                if (stDevStrokeThickness != value)
                {
                    stDevStrokeThickness = value;
                    OnPropertyChanged("StDevStrokeThickness");
                }
            }
        }        
        public double StErrStrokeThickness
        {
            get { return stErrStrokeThickness; }
            set
            {
                if (stErrStrokeThickness != value)
                {
                    stErrStrokeThickness = value;
                    OnPropertyChanged("StErrStrokeThickness");
                }
            }
        }        
        /// <summary>
        /// Calculates the Bar Geometry
        /// </summary>
        /// <returns></returns>
        public Geometry GetBarsGeometry()
        {
            // Stays null when Items is null or no bar has a Y value, because the group below is
            // only created for the first bar kept; callers get null, not an empty group.
            Geometry geometry1 = null;
            if (Items == null) return geometry1;

            GeometryGroup geometry = null;

            for (int i = 0; i < Items.Count; i++)
            {
                // Bars whose Y is null or DBNull are skipped; a Y of 0 or NaN is still a value, so
                // its rectangle is included.
                if ((Items[i].ItemValueY != null) && !(Items[i].ItemValueY is DBNull))
                {
                    if (geometry == null)
                        geometry = new GeometryGroup();

                    // Nonzero fills every point covered by at least one rectangle, so overlapping
                    // bars render as one filled area instead of cancelling each other out.
                    geometry.FillRule = FillRule.Nonzero;
                    // ItemRect is used as stored, so bars created by CopyPropertiesFromLine
                    // contribute a zero-sized rectangle at the origin.
                    geometry.Children.Add(new RectangleGeometry(Items[i].ItemRect));
                }
            }

            geometry1 = geometry;
            return geometry1;
        }

        /// <summary>
        /// Turns a line series into this bar series: key, name, visibility, axis and color are
        /// copied, ChartType becomes CategoryBar, and one bar per line point is appended with the
        /// line's key as item key and index as settings ID.
        /// </summary>
        public void CopyPropertiesFromLine(LinePlotSettings linePlotSettings, int index)
        {
            Key = linePlotSettings.Key;
            Name = linePlotSettings.Name;
            Visible = linePlotSettings.Visible;           
            Axis = linePlotSettings.Axis;
            SeriesColor = linePlotSettings.SeriesColor;

            this.ChartType = ChartType.CategoryBar;

            // new Rect() lies at the origin with zero width and height; every bar added here
            // starts with it.
            Rect rectUndefined = new Rect();
            for (int i = 0; i < linePlotSettings.Items.Count; i++)
            {
                BarItem item = new BarItem(rectUndefined, linePlotSettings.Items[i].ItemValueX, 
                    linePlotSettings.Items[i].ItemValueY, linePlotSettings.Key, index);
                // Bars are appended to the existing Items, so calling this twice yields two bars
                // per line point.
                Items.Add(item);
            }
        }

        /// <summary>
        /// Builds FormatValuesDisplay as "0." followed by zero or more '#' or '0' characters, the
        /// count taken either from the Y range or from DecimalPlaces.
        /// </summary>
        public override void CreateValueFormatString()
        {
            // With no bars, the existing FormatValuesDisplay is left unchanged.
            if (Items == null || Items.Count == 0)
            {
                return;
            }
            double minVal = 0.0;
            double maxVal = 0.0;
            bool firstMinMaxSet = false;
            foreach (BarItem item in Items)
            {
                object yValue = item.ItemValueY;
                if (yValue != null && yValue.GetType() != typeof(DBNull))
                {
                    // The first value that converts to a number seeds both min and max; NaN values
                    // are skipped here and below, so they never widen the range. If no value
                    // qualifies, min and max stay 0.
                    if (!firstMinMaxSet)
                    {
                        double yVal = ChartValuesConverters.ObjectToDouble(yValue);
                        if (Double.IsNaN(yVal))
                        {
                            continue;
                        }
                        minVal = yVal;
                        maxVal = yVal;
                        firstMinMaxSet = true;
                    }
                    // Also runs right after seeding, which compares the first value with itself
                    // and changes nothing.
                    if (firstMinMaxSet)
                    {
                        double yVal = ChartValuesConverters.ObjectToDouble(yValue);

                        if (!Double.IsNaN(yVal))
                        {
                            if (yVal > maxVal)
                            {
                                maxVal = yVal;
                            }
                            if (yVal < minVal)
                            {
                                minVal = yVal;
                            }
                        }
                    }
                }
            }

            string formatVals = "0.";

            int decPlaces = 0;
            if (AutoFixDecimalPlaces)
            {
                // If all values are equal or only one is valid, diff is 0, so the magnitude of the
                // value itself is used instead; if that is also 0, no places are shown.
                double diff = Math.Abs(minVal - maxVal);
                if (diff == 0.0)
                {
                    diff = Math.Abs(maxVal);
                }

                // Example: Y from 2 to 12 gives diff 10, 10/5 = 2, Log10 = 0.30, truncated to 0,
                // so 1 place. Y from 0.1 to 0.35 gives 0.25/5 = 0.05, Log10 = -1.30, truncated
                // toward zero to -1, so 2 places. A diff of 5000 gives Log10(1000) = 3, so -2
                // places; the loop below then adds nothing and the format stays "0.".
                decPlaces = diff > 0.0 ? 1 - (int)Math.Log10(diff / 5.0) : 0;

            }
            else
            {
                // DecimalPlaces is used as is; a zero or negative count also leaves the format at
                // "0.".
                decPlaces = DecimalPlaces;
            }
            for (int i = 0; i < decPlaces; i++)
            {
                // '#' shows a digit only when it is significant, so trailing zeros are dropped;
                // '0' always prints a digit, padding with zeros.
                if (!ValuesWithZeros)
                {
                    formatVals = formatVals + "#";
                }
                else
                {
                    formatVals = formatVals + "0";
                }
            }
            FormatValuesDisplay = formatVals;
        }

        /// <summary>
        /// The disposed flag is set on the first call whatever disposing is, so the brushes are
        /// nulled only if that first call passes true; base.Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    stDevLineColor = null;
                    stErrLineColor = null;
                }
                disposed = true;
            }
            base.Dispose(disposing);
        }
        protected override void CopyCore(ref PlotSettings ps)
        {
            // ps is replaced before the base call so the base copy logic works on the new
            // BarPlotSettings; barPS refers to the same instance for the assignments below.
            ps = new BarPlotSettings();
            BarPlotSettings barPS = ps as BarPlotSettings;
            base.CopyCore(ref ps);
            // Fields are assigned directly rather than through the setters, so the copy raises no
            // change notifications.
            barPS.barFillStyle = this.barFillStyle;
         
            barPS.barGapFactor = this.barGapFactor;
            barPS.barOverlapFactor = this.barOverlapFactor;
            barPS.borderStyle = this.borderStyle;
            barPS.drawHighBarInBack = this.drawHighBarInBack;
            barPS.errorBarsTabChanged = this.errorBarsTabChanged;
            barPS.errorBarsValue = this.errorBarsValue;
            barPS.stDevValue = this.stDevValue;
            barPS.sourceForValuesErrBars = this.sourceForValuesErrBars;
            barPS.sourceForValuesStDev = this.sourceForValuesStDev;
            barPS.stErrBarsWithCaps = this.stErrBarsWithCaps;
            barPS.stDevBarsWithCaps = this.stDevBarsWithCaps;
            // Brushes are reference types, so the copy shares these brush objects with the source
            // rather than getting its own.
            barPS.stErrLineColor = this.stErrLineColor;
            barPS.stDevLineColor = this.stDevLineColor;
            barPS.stErrStrokeThickness = this.stErrStrokeThickness;
            barPS.stDevStrokeThickness = this.stDevStrokeThickness;
            barPS.strokeThickness = this.strokeThickness;

            // Each bar is rebuilt from its values, so the copy's list and bar objects are separate
            // from the source's.
            barPS.items = new List<BarItem>();
            foreach (BarItem item in items)
            {
                BarItem barItem = new BarItem(item.ItemRect, item.ItemValueX, item.ItemValueY, item.ItemKey, item.ItemSettingsID);               
                barPS.items.Add(barItem);
            }
        }       
        /// <summary>
        /// Returns null for every name, including the bar-specific names that SetPropertyCore
        /// handles.
        /// </summary>
        protected override object GetPropertyCore(string propertyname)
        {
            return null;
        }
        /// <summary>
        /// Routes a named value through the matching property setter, so change notifications and
        /// the list-item thickness update apply; unknown names reach default and are ignored.
        /// </summary>
        protected override void SetPropertyCore(string propertyName, object value)
        {
            // Each cast must match the boxed type exactly: a boxed int for BarGapFactor throws
            // InvalidCastException, and null for a bool, int or double property throws
            // NullReferenceException.
            switch(propertyName)
            {
                case "DrawHighBarInBack":
                    DrawHighBarInBack = (bool)value;
                    break;
                case "BarOverlapFactor":
                    BarOverlapFactor = (double)value;
                    break;
                case "BarGapFactor":
                    BarGapFactor = (double)value;
                    break;
                case "BarFillStyle":
                    BarFillStyle = (FillStyle)value;
                    break;
                case "LineStyle":
                    BorderStyle = (LineDrawStyle)value;
                    break;
                case "StrokeThickness":
                    StrokeThickness = (double)value;
                    break;
                case "StDevStrokeThickness":
                    StDevStrokeThickness = (double)value;
                    break;
                case "StErrStrokeThickness":
                    StErrStrokeThickness = (double)value;
                    break;
                case "SourceForValuesStDev":
                    SourceForValuesStDev = (SourceForValuesType)value;
                    break;
                case "SourceForValuesErrBars":
                    SourceForValuesErrBars = (SourceForValuesType)value;
                    break;
                case "StDevValue":
                    StDevValue = (double)value;
                    break;
                case "ErrorBarsValue":
                    ErrorBarsValue = (double)value;
                    break;
                case "StDevLineColor":
                    // A non-null brush is replaced by its CloneCurrentValue copy, so later changes
                    // to the caller's brush do not reach the stored one; null passes through and
                    // clears the color. The clone is always a new object, so the setter's
                    // reference check always sees a change.
                    Brush stDevBrush = (Brush)value;
                    if (stDevBrush != null)
                    {
                         stDevBrush = (Brush)value;
                         stDevBrush = stDevBrush.CloneCurrentValue();
                    }
                    StDevLineColor = stDevBrush;
                    break;
                case "StErrLineColor":
                    Brush stErrBrush = (Brush)value;
                    if (stErrBrush != null)
                    {
                        stErrBrush = (Brush)value;
                        stErrBrush = stErrBrush.CloneCurrentValue();
                    }
                    StErrLineColor = stErrBrush;
                    break;
                case "StDevBarsWithCaps":
                    StDevBarsWithCaps = (bool)value;
                    break;
                case "StErrBarsWithCaps":
                    StErrBarsWithCaps = (bool)value;
                    break;
                case "ErrorBarsTabChanged":
                    ErrorBarsTabChanged = (int)value;
                    break;
                case "StrokeThicknessListItem":
                    StrokeThicknessListItem = (MetadataListItem)value;
                    break;
                case "StDevStrokeThicknessListItem":
                    StDevStrokeThicknessListItem = (MetadataListItem)value;
                    break;
                case "StErrStrokeThicknessListItem":
                    StErrStrokeThicknessListItem = (MetadataListItem)value;
                    break;
                default:
                    break;
            }
        }
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Base fields are read first from the same storage; the bar fields below are assigned
            // directly, so loading raises no notifications.
            base.LoadFromXmlCore(st);

            // A missing element yields the string default shown, and the second argument is given
            // as the fallback, so a missing BarFillStyle loads as None.
            barFillStyle = PropertyConverter.GetEnumFromString<FillStyle>(
                st.GetElementValue("BarFillStyle", "None"), FillStyle.None);

            barGapFactor = PropertyConverter.GetDoubleFromInvariantString(
                st.GetElementValue("BarGapFactor", "0.0"), 0.0);

            barOverlapFactor = PropertyConverter.GetDoubleFromInvariantString(
                st.GetElementValue("BarOverlapFactor", "0.0"), 0.0);

            borderStyle = PropertyConverter.GetEnumFromString<LineDrawStyle>(
                st.GetElementValue("BorderStyle", "Solid"), LineDrawStyle.Solid);

            drawHighBarInBack = st.GetElementValue("DrawHighBarInBack", false);
            errorBarsTabChanged = st.GetElementValue("ErrorBarsTabChanged", 0);
            errorBarsValue = st.GetElementValue("ErrorBarsValue", 100.0);
            stDevValue = st.GetElementValue("StDevValue", 100.0);

            sourceForValuesErrBars = PropertyConverter.GetEnumFromString<SourceForValuesType>(
                st.GetElementValue("SourceForValuesErrBars", "Fixed"), SourceForValuesType.Fixed);

            sourceForValuesStDev = PropertyConverter.GetEnumFromString<SourceForValuesType>(
                st.GetElementValue("SourceForValuesStDev", "Fixed"), SourceForValuesType.Fixed);

            stErrBarsWithCaps = st.GetElementValue("StErrBarsWithCaps", true);
            stDevBarsWithCaps = st.GetElementValue("StDevBarsWithCaps", true);
            stErrLineColor = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue("StErrLineColor", string.Empty), Brushes.Yellow);
            stDevLineColor = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue("StDevLineColor",string.Empty), Brushes.Yellow);

            stErrStrokeThickness = st.GetElementValue("StErrStrokeThickness", 1.0);
            stDevStrokeThickness = st.GetElementValue("StDevStrokeThickness", 1.0);
            strokeThickness = PropertyConverter.GetDoubleFromInvariantString(
                st.GetElementValue("StrokeThickness", "1.0"), 1.0);

            // A missing PlotType loads as Bar.
            PlotType = PropertyConverter.GetEnumFromString<CategoryPlotType>(
                st.GetElementValue("PlotType", "Bar"), CategoryPlotType.Bar);

            IXStorage itemsStorage = st.GetElement("Items");
            // Without an Items element the current bars are kept; with one, they are cleared and
            // rebuilt, so an empty Items element leaves no bars.
            if (itemsStorage != null)
            {
                IXStorage[] itemStorages = itemsStorage.GetElements("Item");
                items.Clear();
                for (int i = 0; i < itemStorages.Length; i++)
                {
                    IXStorage itemStorage = itemStorages[i];
                    string itemKey = itemStorage.GetAttributeValue("Key", string.Empty);

                    // Each Item is read as containing an ItemRect element; its four values each
                    // fall back to 0.
                    IXStorage rectStorage = itemStorage.GetElement("ItemRect");

                    double left = PropertyConverter.GetDoubleFromInvariantString(
                        rectStorage.GetElementValue("Left", "0.0"), 0.0);
                    double top = PropertyConverter.GetDoubleFromInvariantString(
                        rectStorage.GetElementValue("Top", "0.0"), 0.0);
                    double width = PropertyConverter.GetDoubleFromInvariantString(
                        rectStorage.GetElementValue("Width", "0.0"), 0.0);
                    double height = PropertyConverter.GetDoubleFromInvariantString(
                        rectStorage.GetElementValue("Height", "0.0"), 0.0);

                    Rect rect = new Rect(left, top, width, height);
                    double itemValueX = PropertyConverter.GetDoubleFromInvariantString(
                        itemStorage.GetElementValue("ValueX", "0.0"), 0.0);

                    // Y is loaded as a double when a value is stored; a bar saved with no value
                    // comes back with a null Y and is left out by GetBarsGeometry.
                    string valueYText = itemStorage.GetElementValue("ValueY", string.Empty);
                    object itemValueY = null;
                    if (!string.IsNullOrEmpty(valueYText))
                    {
                        itemValueY = PropertyConverter.GetDoubleFromInvariantString(valueYText, 0.0);
                    }

                    // SettingsID falls back to 0 when missing.
                    int itemSettingsID = PropertyConverter.GetInt32FromString(
                        itemStorage.GetElementValue("SettingsID", "0"), 0);

                    BarItem item = new BarItem(rect, itemValueX, itemValueY, itemKey, itemSettingsID);

                    items.Add(item);
                }
            }
        }
        /// <summary>
        /// Writes into a new PlotSettings child of st, and the base class writes its shared fields
        /// into that same child; LoadFromXmlCore reads directly from the storage it receives.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            IXStorage plotSettingsStorage = st.AddElement("PlotSettings");
            base.SaveToXmlCore(plotSettingsStorage);

            plotSettingsStorage.SetElementValue("BarFillStyle", barFillStyle);
            plotSettingsStorage.SetElementValue("BarGapFactor", barGapFactor);
            plotSettingsStorage.SetElementValue("BarOverlapFactor", barOverlapFactor);
            plotSettingsStorage.SetElementValue("BorderStyle", borderStyle);
            plotSettingsStorage.SetElementValue("DrawHighBarInBack", drawHighBarInBack);
            plotSettingsStorage.SetElementValue("ErrorBarsTabChanged", errorBarsTabChanged);
            plotSettingsStorage.SetElementValue("ErrorBarsValue", errorBarsValue);
            plotSettingsStorage.SetElementValue("StDevValue", stDevValue);
            plotSettingsStorage.SetElementValue("SourceForValuesErrBars", sourceForValuesErrBars);
            plotSettingsStorage.SetElementValue("SourceForValuesStDev", sourceForValuesStDev);
            plotSettingsStorage.SetElementValue("StErrBarsWithCaps", stErrBarsWithCaps);
            plotSettingsStorage.SetElementValue("StDevBarsWithCaps", stDevBarsWithCaps);
            plotSettingsStorage.SetElementValue("StErrLineColor", stErrLineColor);
            plotSettingsStorage.SetElementValue("StDevLineColor", stDevLineColor);
            plotSettingsStorage.SetElementValue("StErrStrokeThickness", stErrStrokeThickness);
            plotSettingsStorage.SetElementValue("StDevStrokeThickness", stDevStrokeThickness);
            plotSettingsStorage.SetElementValue("StrokeThickness", strokeThickness);
            plotSettingsStorage.SetElementValue("PlotType", PlotType);

            IXStorage itemsStorage = plotSettingsStorage.AddElement("Items");
            foreach (BarItem item in items)
            {
                IXStorage itemStorage = itemsStorage.AddElement("Item");

                // Type and Key are written as attributes; the rectangle, values and settings ID go
                // into child elements.
                itemStorage.SetAttributeValue("Type", "Bar");
                itemStorage.SetAttributeValue("Key", item.ItemKey); 

                IXStorage rectStorage = itemStorage.AddElement("ItemRect");
                rectStorage.SetElementValue("Left", item.ItemRect.Left);
                rectStorage.SetElementValue("Top", item.ItemRect.Top);
                rectStorage.SetElementValue("Width", item.ItemRect.Width);
                rectStorage.SetElementValue("Height", item.ItemRect.Height);

                itemStorage.SetElementValue("ValueX", item.ItemValueX);
                // LoadFromXmlCore turns an empty or missing ValueY back into null and parses any
                // other text as a double with 0.0 given as the fallback.
                itemStorage.SetElementValue("ValueY", item.ItemValueY);
                itemStorage.SetElementValue("SettingsID", item.ItemSettingsID);
            }
        }
    }
}
