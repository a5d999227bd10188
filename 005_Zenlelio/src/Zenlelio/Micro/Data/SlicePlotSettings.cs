/*
 * Keeps the display settings for a pie or donut plot, such as start angle, explosion, radius,
 * fill, opacity and label options, together with the list of PieSlice items to draw. Each public
 * setter stores a new value only when it differs and then calls OnPropertyChanged with the
 * property name. CreateValueFormatString scans the slice values to build the numeric format placed
 * in FormatValuesDisplay. SetPropertyCore sets a property by name, CopyCore builds a copy with
 * cloned slices, and the XML overrides write the settings and slices under a PlotSettings element
 * and read them back.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Utilities;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// This class keeps plot information of slice. The plot infomation includes angle, radius, color,
    /// opacity, explosion distance.
    /// </summary>
    public class SlicePlotSettings : PlotSettings
    {
        #region Private Members
        private Brush color;
        /// <summary>
        /// The defaults of 0.5 opacity, Center text position and radius 100 match the fallbacks
        /// LoadFromXmlCore uses when an element is missing.
        /// </summary>
        private double areaAppearanceOpacity = 0.5;
        private bool showSeriesName;
        private bool showValues;
        private bool showSeriesPercentage;
        private FillStyle sliceFillStyle;
        private PieValuesTextPosition selectedPieValuesTextDirection = PieValuesTextPosition.Center;

        private double pieStartAngle;
        private double pieExplosion;
        private List<PieSlice> items = new List<PieSlice>();
        private double pieRadius = 100;

        #endregion

        public SlicePlotSettings()
        {

        }

        #region Public Properties

        /// <summary>
        /// Items raises no change notification; replacing the list or editing it does not call
        /// OnPropertyChanged.
        /// </summary>
        public List<PieSlice> Items
        {
            get
            {
                return items;
            }
            set { items = value; }
        }

        /// <summary>
        /// Start angle of a pie graph
        /// </summary>
        public double PieStartAngle
        {
            get
            {
                return this.pieStartAngle;
            }
            set
            {
                // Comparing first means listeners are not notified when a value is set to what it
                // already holds; every notifying setter below follows the same pattern.
                if (this.pieStartAngle != value)
                {
                    this.pieStartAngle = value;
                    OnPropertyChanged("PieStartAngle");
                }
            }
        }
        /// <summary>
        /// Distance between slice and circle center
        /// </summary>
        public double PieExplosion
        {
            get
            {
                return this.pieExplosion;
            }
            set
            {
                if (this.pieExplosion != value)
                {
                    this.pieExplosion = value;
                    OnPropertyChanged("PieExplosion");
                }
            }
        }

        public double PieRadius
        {
            get { return this.pieRadius; }
            set {

                if (this.pieRadius != value)
                {
                    this.pieRadius = value;
                    OnPropertyChanged("PieRadius");
                }
                 
            }
        }

        /// <summary>
        /// Fill color of the slice
        /// </summary>
        public Brush SliceColor
        {
            get
            {
                return this.color;
            }
            set
            {
                if (this.color != value)
                {
                    this.color = value;
                    OnPropertyChanged("SliceColor");
                }
            }
        }

        public bool ShowSeriesName
        {
            get
            {
                return showSeriesName;
            }
            set
            {
                if (showSeriesName != value)
                {
                    showSeriesName = value;
                    OnPropertyChanged("ShowSeriesName");
                }
            }
        }

        public bool ShowValues
        {
            get
            {
                return showValues;
            }
            set
            {
                if (showValues != value)
                {
                    showValues = value;
                    OnPropertyChanged("ShowValues");
                }
            }
        }

        public bool ShowSeriesPercentage
        {
            get
            {
                return showSeriesPercentage;
            }
            set
            {
                if (showSeriesPercentage != value)
                {
                    showSeriesPercentage = value;
                    OnPropertyChanged("ShowSeriesPercentage");
                }
            }
        }

        public double AreaAppearanceOpacity
        {
            get
            {
                return areaAppearanceOpacity;
            }
            set
            {
                if (areaAppearanceOpacity != value)
                {
                    areaAppearanceOpacity = value;
                    OnPropertyChanged("AreaAppearanceOpacity");
                }
            }
        }

        public FillStyle SliceFillStyle
        {
            get { return sliceFillStyle; }
            set { 
                if( sliceFillStyle != value )
                {
                    sliceFillStyle = value; 
                    OnPropertyChanged("SliceFillStyle");
                }
            }
        }

        public PieValuesTextPosition SelectedPieValuesTextDirection
        {
            get { return this.selectedPieValuesTextDirection; }
            set
            {
                if (value != this.selectedPieValuesTextDirection)
                {
                    this.selectedPieValuesTextDirection = value;
                    OnPropertyChanged("SelectedPieValuesTextDirection");
                }
            }
        }

        #endregion

        #region PlotSettings Overrides

        /// <summary>
        /// Returns without touching FormatValuesDisplay when there are no slices. Otherwise it
        /// finds the minimum and maximum of the slice values, skipping null, DBNull and NaN, and
        /// derives the number of decimal places from their range.
        /// </summary>
        public override void CreateValueFormatString()
        {
            if (items == null || items.Count == 0)
                return;

            double minValue = 0;
            double maxValue = 0;
            bool init = false;
            // calculate min and max value
            for (int i = 0; i < items.Count; i++)
            {
                PieSlice slice = items[i];
                object val = slice.SliceValue;
                // Null and DBNull values are skipped before conversion, so empty cells never widen
                // the range.
                if (val == null || val.GetType() == typeof(System.DBNull))
                    continue;
                
                // The first usable value seeds both minimum and maximum. It then also passes
                // through the comparison block below, which leaves them unchanged. If no value is
                // usable, both stay 0.
                if (!init)
                {
                    double t = val.ObjectToDouble();
                    if (double.IsNaN(t) )
                        continue;

                    minValue = t;
                    maxValue = t;
                    init = true;

                }

                if (init)
                {
                    double t = val.ObjectToDouble();
                    if (!double.IsNaN(t))
                    {

                        if (t > maxValue)
                        {
                            maxValue = t;
                        }

                        if (t < minValue)
                        {
                            minValue = t;
                        }
                    }
                }

            }

            // The format always starts with 0 and a decimal point. Each decimal place then adds #
            // when ValuesWithZeros is false, which drops trailing zeros, or 0 when it is true,
            // which keeps them. For two places that gives 0.## or 0.00.
            string s = "0.";
            int decimalPlaces = 0;

            if (AutoFixDecimalPlaces)
            {
                // Worked example: values 3, 12 and 47 give a range of 44; 44 / 5 = 8.8, Log10 is
                // about 0.94, and the cast truncates it to 0, so there is one decimal place. A
                // range of 0.44 gives Log10(0.088), about -1.06, truncated to -1, so there are two
                // places. A range of 500 gives Log10(100) = 2, so the result is -1 places and the
                // loop below adds nothing.
                double temp = Math.Abs(maxValue - minValue);
                // A zero range has no magnitude, so the set DecimalPlaces is used instead.
                decimalPlaces = temp > 0 ? 1 - (int)Math.Log10(temp / 5) : DecimalPlaces;
                
            }
            else
            {
                decimalPlaces = DecimalPlaces;
            }

            for (int i = 0; i < decimalPlaces; i++)
            {
                if (!ValuesWithZeros)
                {
                    s += "#";
                }
                else
                {
                    s += "0";
                }
            }

            FormatValuesDisplay = s;
        }

        /// <summary>
        /// A new SlicePlotSettings is created and passed by reference to base.CopyCore before the
        /// slice fields are copied. The fields are assigned directly, so no notifications fire,
        /// except for ShowValues, which goes through its setter. The slice list is rebuilt from
        /// PieSlice.Clone, so editing the copy's slices leaves these ones unchanged, although each
        /// cloned slice keeps the same Geometry objects.
        /// </summary>
        protected override void CopyCore( ref PlotSettings ps )
        {
            ps = new SlicePlotSettings();
            SlicePlotSettings sps = ps as SlicePlotSettings;
            base.CopyCore(ref ps);

            sps.color = color;
            sps.areaAppearanceOpacity = areaAppearanceOpacity;
            sps.showSeriesName = showSeriesName;
            sps.ShowValues = ShowValues;
            sps.showSeriesPercentage = showSeriesPercentage;
            sps.sliceFillStyle = sliceFillStyle;
            sps.selectedPieValuesTextDirection = selectedPieValuesTextDirection;
            sps.pieStartAngle = pieStartAngle;
            sps.pieExplosion = pieExplosion;
            sps.pieRadius = pieRadius;

            sps.items = new List<PieSlice>();
            foreach (PieSlice slice in items)
            {
                PieSlice clone = slice.Clone() as PieSlice;
                sps.items.Add(clone);
            }
        }

        /// <summary>
        /// No property is read by name here; every name returns null.
        /// </summary>
        protected override object GetPropertyCore(string propertyname)
        {
            return null;
        }

        /// <summary>
        /// Property names are routed to the setters, so each change still raises its notification.
        /// The names BarFillStyle and ShowPercent set SliceFillStyle and ShowSeriesPercentage. For
        /// the double and bool cases, value must be a boxed value of exactly that type: a boxed int
        /// passed for PieStartAngle throws InvalidCastException. Unknown names are ignored.
        /// </summary>
        protected override void SetPropertyCore(string propertyName, object value)
        {
            switch (propertyName)
            {

                case "PieStartAngle":
                    this.PieStartAngle = (double)value;
                    break;
                case "PieExplosion":
                    this.PieExplosion = (double)value;
                    break;
                case "BarFillStyle":
                    this.SliceFillStyle = (FillStyle)value;
                    break;
                case "ShowPercent":
                    this.ShowSeriesPercentage = (bool)value;
                    break;
                case "ShowValues":
                    this.ShowValues = (bool)value;
                    break;
                case "SelectedPieValuesTextDirection":
                    this.SelectedPieValuesTextDirection = (PieValuesTextPosition)value;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Values are read from st itself, while SaveToXmlCore writes them into a child
        /// PlotSettings element, so the storage passed here must be that child. Each value goes
        /// through its property setter, so loading raises a notification for every value that
        /// changes. PlotType falls back to Bar when it is absent.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // PieSliceFillStyle
            this.SliceFillStyle = PropertyConverter.GetEnumFromString<FillStyle>(st.GetElementValue<string>("SliceFillStyle", FillStyle.None.ToString()), FillStyle.None);
            this.AreaAppearanceOpacity = st.GetElementValue<double>("AreaAppearanceOpacity", 0.5);
            this.ShowValues = st.GetElementValue<bool>("ShowValues", false);
            this.ShowSeriesPercentage = st.GetElementValue<bool>("ShowSeriesPercentage", false);
            this.ShowSeriesName = st.GetElementValue<bool>("ShowSeriesName", false);
            this.SelectedPieValuesTextDirection = PropertyConverter.GetEnumFromString<PieValuesTextPosition>(st.GetElementValue<string>("SelectedPieValuesTextDirection",
                PieValuesTextPosition.Center.ToString()), PieValuesTextPosition.Center);
            // A missing SliceColor passes null to the converter, with Brushes.Transparent as the
            // fallback argument.
            this.SliceColor = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue<string>("SliceColor", null), Brushes.Transparent);
            this.PieStartAngle = st.GetElementValue<double>("PieStartAngle", 0);
            this.PieExplosion = st.GetElementValue<double>("PieExplosion", 0);
            this.PieRadius = st.GetElementValue<double>("PieRadius", 100);
            this.PlotType = PropertyConverter.GetEnumFromString<CategoryPlotType>(st.GetElementValue<string>("PlotType", CategoryPlotType.Bar.ToString()), CategoryPlotType.Bar);

            // The slice list is cleared only when a Slices element exists; without one, the
            // current items are kept. Slices are added through Items in document order.
            IXStorage slicesSt = st.GetElement("Slices");
            if (slicesSt != null)
            {
                IXStorage[] sliceSts = slicesSt.GetElements("Slice");
                items.Clear();
                for( int i = 0; i < sliceSts.Length;i++)
                {
                    IXStorage iSt = sliceSts[i];
                    PieSlice slice = new PieSlice();
                    slice.LoadFromXml(iSt);
                    this.Items.Add(slice);
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // All the settings, including the base ones and the slices, go into a new PlotSettings
            // child element of st rather than into st itself.
            IXStorage plotSettingSt = st.AddElement("PlotSettings");
            base.SaveToXmlCore(plotSettingSt  );
            plotSettingSt.AddElementValue("SliceFillStyle", SliceFillStyle);
            plotSettingSt.AddElementValue("ShowSeriesPercentage", ShowSeriesPercentage);
            plotSettingSt.AddElementValue("ShowSeriesName", ShowSeriesName);
            plotSettingSt.AddElementValue("SelectedPieValuesTextDirection", SelectedPieValuesTextDirection);
            plotSettingSt.AddElementValue("SliceColor", SliceColor);
            plotSettingSt.AddElementValue("AreaAppearanceOpacity", AreaAppearanceOpacity);
            plotSettingSt.AddElementValue("ShowValues", ShowValues);
            plotSettingSt.AddElementValue("PieStartAngle", PieStartAngle);
            plotSettingSt.AddElementValue("PieExplosion", PieExplosion);
            plotSettingSt.AddElementValue("PieRadius", PieRadius);
            plotSettingSt.AddElementValue("PlotType", PlotType);

            // Each slice is written as its own Slice element, which is the shape LoadFromXmlCore
            // expects when it rebuilds the list.
            IXStorage slicesSt = plotSettingSt.AddElement("Slices");
            foreach ( PieSlice slice in Items)
            {
                IXStorage sliceSt = slicesSt.AddElement("Slice");
                slice.SaveToXml( sliceSt );
            }
        }
        #endregion

    }
}
