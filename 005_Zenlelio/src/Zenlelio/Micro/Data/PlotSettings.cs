/*
 * Holds the display settings of one plotted series and keeps them observable, copyable and
 * storable. Most public setters store a value only when it differs and then raise PropertyChanged
 * with the property name. SeriesColor and AreaAppearanceOpacity work together so that the stored
 * brush is frozen and carries the current opacity. GetValue and SetProperty give access by
 * property name: for Pie and Donut plots they route a few names to SlicePlotSettings members, and
 * they hand names they do not know to the overridable GetPropertyCore and SetPropertyCore. Clone,
 * Copy, LoadFromXml and SaveToXml each delegate to a protected virtual Core method that subclasses
 * extend.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data {
    /// <summary>
    /// Implements INotifyPropertyChanged for bindings, ICloneable through CopyCore, IXPersistable
    /// through the Core load and save methods, and IDisposable with a dispose pattern that only
    /// records a flag.
    /// </summary>
    public abstract class PlotSettings : INotifyPropertyChanged, IXPersistable, ICloneable, IDisposable {
        #region Privatefields

        private ChartType chartType;
        /// <summary>
        /// Key and Name start empty rather than null because their setters call Equals on the
        /// current value.
        /// </summary>
        private string key = string.Empty;
        private string name = string.Empty;
        private bool visible = true;
        private bool selected;
        private AxisLinePosition axis;

        /// <summary>
        /// Initial text positions; when an element is missing, LoadFromXmlCore falls back to
        /// AboveHorizontal and InsideHorizontal instead.
        /// </summary>
        private ValuesTextPosition selectedTextDirection = ValuesTextPosition.AboveVertical;
        private SeriesValuesTextPosition selectedSeriesTextDirection = SeriesValuesTextPosition.InsideVertical;
        /// <summary>
        /// Decimals are fixed automatically with 3 places by default; LoadFromXmlCore uses the same
        /// fallbacks.
        /// </summary>
        private bool autoFixDecimalPlaces = true;
        private int decimalPlaces = 3;
        private string formatValuesDisplay = string.Empty;                    //Value format string, i.e. 10.1 mg/ml      
        private bool showValues;
        private bool showPercent;
        private bool valuesWithZeros;

        /// <summary>
        /// Null until set; the SeriesColor setter freezes every brush it stores, so any later
        /// change has to be made on a clone.
        /// </summary>
        private Brush seriesColor;
        /// <summary>
        /// Opacity that the AreaAppearanceOpacity setter applies to SeriesColor and that
        /// SetProperty("SeriesColor") applies to incoming brushes.
        /// </summary>
        private double areaAppearanceOpacity = 0.5;
        private string unitFormat = string.Empty;
        private bool showStDevAndErr;
        /// <summary>
        /// errorBars and stDev share an enum type but are separate settings, each with its own
        /// element name in XML.
        /// </summary>
        private StDevErrorBarsType errorBars;
        private StDevErrorBarsType stDev;

        #endregion Privatefields

        /// <summary>
        /// Every instance starts as a bar plot; CatPlotType is not read from or written to XML
        /// here, so loaded settings keep the value set by the constructor or a subclass.
        /// </summary>
        protected PlotSettings () {
            CatPlotType = CategoryPlotType.Bar;
        }

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This setter, like most in the class, stores and notifies only on a real change, so
        /// assigning the current value raises no PropertyChanged.
        /// </summary>
        public ChartType ChartType {
            get { return chartType; }
            set
            {
                if (chartType != value) {
                    chartType = value;
                    OnPropertyChanged("ChartType");
                }
            }
        }

        /// <summary>
        /// string.Equals compares ordinally and is case-sensitive, so changing only the letter case
        /// counts as a change and raises PropertyChanged.
        /// </summary>
        public string Key {
            get { return key; }
            set
            {
                if (!key.Equals(value)) {
                    key = value;
                    OnPropertyChanged("Key");
                }
            }
        }

        public string Name {
            get { return name; }
            set
            {
                if (!name.Equals(value)) {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Reads and writes the protected CatPlotType, so a subclass that assigns CatPlotType
        /// directly changes PlotType without raising PropertyChanged.
        /// </summary>
        public CategoryPlotType PlotType {
            get { return CatPlotType; }
            set
            {
                if (CatPlotType != value) {
                    CatPlotType = value;
                    OnPropertyChanged("PlotType");
                }
            }
        }

        public bool Visible {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value) {
                    visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        public bool Selected {
            get
            {
                return selected;
            }
            set
            {
                if (selected != value) {
                    selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }

        public AxisLinePosition Axis {
            get { return axis; }
            set
            {
                if (axis != value) {
                    axis = value;
                    OnPropertyChanged("Axis");
                }
            }
        }

        public bool ShowValues {
            get
            {
                return showValues;
            }
            set
            {
                if (showValues != value) {
                    showValues = value;
                    OnPropertyChanged("ShowValues");
                }
            }
        }

        public bool ShowStDevAndErr {
            get
            {
                return showStDevAndErr;
            }
            set
            {
                if (showStDevAndErr != value) {
                    showStDevAndErr = value;
                    OnPropertyChanged("ShowStDevAndErr");
                }
            }
        }


        public StDevErrorBarsType ErrorBars {
            get
            {
                return errorBars;
            }
            set
            {
                if (errorBars != value) {
                    errorBars = value;
                    OnPropertyChanged("ErrorBars");
                }
            }
        }

        public StDevErrorBarsType StDev {
            get
            {
                return stDev;
            }
            set
            {
                if (stDev != value) {
                    stDev = value;
                    OnPropertyChanged("StDev");
                }
            }
        }

        public string UnitFormat {
            get
            {
                return unitFormat;
            }
            set
            {
                // A null assignment is ignored, so this setter never stores null in unitFormat.
                if (value != null) {
                    if (unitFormat != value) {
                        unitFormat = value;
                        OnPropertyChanged("UnitFormat");
                    }
                }
            }
        }

        public bool ShowPercent {
            get
            {
                return showPercent;
            }
            set
            {
                if (showPercent != value) {
                    showPercent = value;
                    OnPropertyChanged("ShowPercent");
                }
            }
        }

        /// <summary>
        /// Contains a default color/style for the series.
        /// </summary>
        public Brush SeriesColor {
            get
            {
                return seriesColor;
            }
            set
            {
                // Null is ignored, but PropertyChanged is still raised; a non-null value is stored
                // and announced even when it is the same brush.
                if (value != null) {
                    seriesColor = value;

                    // A frozen WPF brush is read-only and can be shared across threads, which is
                    // why AreaAppearanceOpacity and SetProperty clone the brush before changing
                    // its opacity.
                    if (seriesColor.CanFreeze) {
                        seriesColor.Freeze();
                    }
                }

                OnPropertyChanged("SeriesColor");
            }
        }

        public double AreaAppearanceOpacity {
            get
            {
                return areaAppearanceOpacity;
            }
            set
            {
                // Unlike most setters, this one stores the value and raises PropertyChanged even
                // when nothing changed; when a brush exists, SeriesColor's event is raised first.
                areaAppearanceOpacity = value;

                if (SeriesColor != null) {
                    // Setting Opacity on the frozen stored brush would throw, so a clone is
                    // changed instead. Example: with a red brush and value 0.3, SeriesColor
                    // becomes a new frozen red brush at Opacity 0.3, and the old brush object is
                    // left as it was.
                    Brush newBrush = SeriesColor.CloneCurrentValue();
                    newBrush.Opacity = value;

                    SeriesColor = newBrush.CloneCurrentValue();
                }

                OnPropertyChanged("AreaAppearanceOpacity");
            }
        }

        public bool AutoFixDecimalPlaces {
            get
            {
                return autoFixDecimalPlaces;
            }
            set
            {
                if (autoFixDecimalPlaces != value) {
                    autoFixDecimalPlaces = value;
                    OnPropertyChanged("AutoFixDecimalPlaces");
                }
            }
        }

        /// <summary>
        /// No range check: negative or very large values are stored as given.
        /// </summary>
        public int DecimalPlaces {
            get
            {
                return decimalPlaces;
            }
            set
            {
                if (decimalPlaces != value) {
                    decimalPlaces = value;
                    OnPropertyChanged("DecimalPlaces");
                }
            }
        }

        public bool ValuesWithZeros {
            get
            {
                return valuesWithZeros;
            }
            set
            {
                if (valuesWithZeros != value) {
                    valuesWithZeros = value;
                    OnPropertyChanged("ValuesWithZeros");
                }
            }
        }

        public ValuesTextPosition SelectedTextDirection {
            get
            {
                return selectedTextDirection;
            }
            set
            {
                if (selectedTextDirection != value) {
                    selectedTextDirection = value;
                    OnPropertyChanged("SelectedTextDirection");
                }
            }
        }

        public SeriesValuesTextPosition SelectedSeriesTextDirection {
            get
            {
                return selectedSeriesTextDirection;
            }
            set
            {
                if (selectedSeriesTextDirection != value) {
                    selectedSeriesTextDirection = value;
                    OnPropertyChanged("SelectedSeriesTextDirection");
                }
            }
        }


        /// <summary>
        /// Specific string format options for this series. Can be set by the caller and will be
        /// used to create the label values, e.g. {0:0.000 mg/ml}
        /// </summary>
        public string FormatValuesDisplay {
            get
            {
                return formatValuesDisplay;
            }
            set
            {
                if (formatValuesDisplay != value) {
                    formatValuesDisplay = value;
                    OnPropertyChanged("FormatValuesDisplay");
                }
            }
        }

        /// <summary>
        /// Backing store for PlotType; the constructor sets it to Bar.
        /// </summary>
        protected CategoryPlotType CatPlotType {
            get;
            set;
        }

        #endregion Properties

        #region PublicFunctions

        #region IXPersistableImplemenation

        /// <summary>
        /// The explicit interface members forward to the public methods, which call the virtual
        /// Core methods, so overriding a Core method changes both entry points.
        /// </summary>
        void IXPersistable.LoadFromXml (IXStorage st) {
            this.LoadFromXml(st);
        }

        void IXPersistable.SaveToXml (IXStorage st) {
            this.SaveToXml(st);
        }

        #endregion IXPersistableImplemenation

        /// <param name="propertyname">Propertyname</param>
        /// <returns>The property as an object.</returns>
        public object GetValue (string propertyname) {
            object newResult = null;

            // Matching is case-sensitive. Names without a case here, such as ChartType, Selected,
            // UnitFormat or FormatValuesDisplay, go to GetPropertyCore, which returns null in this
            // class unless a subclass overrides it.
            switch (propertyname) {
                case "Key":
                    newResult = this.Key;
                    break;

                case "Name":
                    newResult = this.Name;
                    break;

                case "Axis":
                    newResult = this.Axis;
                    break;

                case "Visible":
                    newResult = this.Visible;
                    break;

                case "PlotType":
                    newResult = this.PlotType;
                    break;

                case "ShowValues":
                    // For Pie and Donut plots, ShowValues is read through the SlicePlotSettings
                    // type, so these branches expect the object to be a SlicePlotSettings whenever
                    // PlotType is one of those.
                    if (this.PlotType == CategoryPlotType.Pie ||
                        this.PlotType == CategoryPlotType.Donut) {
                        newResult = (this as SlicePlotSettings).ShowValues;
                    }
                    else {
                        newResult = this.ShowValues;
                    }
                    break;
                case "ErrorBars":
                    newResult = this.ErrorBars;
                    break;
                case "StDev":
                    newResult = this.StDev;
                    break;
                case "ShowStDevAndErr":
                    newResult = this.ShowStDevAndErr;
                    break;

                case "ShowPercent":
                    newResult = this.ShowPercent;
                    break;


                case "SelectedTextDirection":
                    newResult = this.SelectedTextDirection;
                    break;

                case "SelectedSeriesTextDirection":
                    newResult = this.SelectedSeriesTextDirection;
                    break;

                case "AutoFixDecimalPlaces":
                    newResult = this.AutoFixDecimalPlaces;
                    break;

                case "DecimalPlaces":
                    newResult = this.DecimalPlaces;
                    break;

                case "ValuesWithZeros":
                    newResult = this.ValuesWithZeros;
                    break;

                case "SeriesColor":
                    newResult = this.SeriesColor;
                    break;

                case "AreaAppearanceOpacity":
                    newResult = this.AreaAppearanceOpacity;
                    break;

                default:
                    newResult = GetPropertyCore(propertyname);
                    break;
            }

            return newResult;
        }

        /// <param name="propertyname">Propertyname</param>
        /// <param name="value">The new value for that property.</param>        
        public void SetProperty (string propertyname, object value) {
            // Each value is cast to the property's type, so a boxed value of another type, or null
            // for a bool, int, double or enum property, throws instead of being converted. Names
            // not listed go to SetPropertyCore, which does nothing in this class.
            switch (propertyname) {
                case "Key":
                    this.Key = (string) value;
                    break;

                case "Name":
                    Name = (string) value;
                    break;

                case "Axis":
                    Axis = (AxisLinePosition) value;
                    break;

                case "Visible":
                    Visible = (bool) value;
                    break;

                case "PlotType":

                    PlotType = (CategoryPlotType) value;
                    break;

                case "ShowValues":
                    if (this.PlotType == CategoryPlotType.Pie ||
                        this.PlotType == CategoryPlotType.Donut) {
                        (this as SlicePlotSettings).ShowValues = (bool) value;
                    }
                    else {
                        ShowValues = (bool) value;
                    }
                    break;
                case "ShowStDevAndErr":
                    this.ShowStDevAndErr = (bool) value;
                    break;
                case "ErrorBars":
                    this.ErrorBars = (StDevErrorBarsType) value;
                    break;
                case "StDev":
                    this.StDev = (StDevErrorBarsType) value;
                    break;
                case "ShowPercent":
                    // For slice plots the flag is written to ShowSeriesPercentage on
                    // SlicePlotSettings, not to this class's showPercent.
                    if (PlotType == CategoryPlotType.Pie ||
                       PlotType == CategoryPlotType.Donut) {
                        (this as SlicePlotSettings).ShowSeriesPercentage = (bool) value;
                    }
                    else {
                        ShowPercent = (bool) value;
                    }
                    break;


                case "SelectedTextDirection":
                    this.SelectedTextDirection = (ValuesTextPosition) value;
                    break;

                case "SelectedSeriesTextDirection":
                    this.SelectedSeriesTextDirection = (SeriesValuesTextPosition) value;
                    break;

                case "AutoFixDecimalPlaces":
                    this.AutoFixDecimalPlaces = (bool) value;
                    break;

                case "DecimalPlaces":
                    this.DecimalPlaces = (int) value;
                    break;

                case "ValuesWithZeros":
                    this.ValuesWithZeros = (bool) value;
                    break;

                case "SeriesColor":
                    // The incoming brush is cloned and given the current areaAppearanceOpacity, so
                    // the caller's brush is not modified even if it is frozen. Example: with
                    // areaAppearanceOpacity 0.5 and an opaque brush, the stored copy has Opacity
                    // 0.5. A null brush skips the cloning.
                    Brush newBrush = (Brush) value;
                    if (newBrush != null) {
                        newBrush = (Brush) value;
                        newBrush = newBrush.CloneCurrentValue();
                        newBrush.Opacity = areaAppearanceOpacity;
                    }
                    // Slice plots store the brush in SliceColor and freeze it here, while other
                    // plots go through the SeriesColor setter, which also freezes it.
                    if (PlotType == CategoryPlotType.Pie ||
                        PlotType == CategoryPlotType.Donut) {
                        (this as SlicePlotSettings).SliceColor = newBrush;
                        if ((this as SlicePlotSettings).SliceColor.CanFreeze) {
                            (this as SlicePlotSettings).SliceColor.Freeze();
                        }
                    }
                    else {
                        SeriesColor = newBrush;
                    }
                    break;
                // This name has no counterpart in this class and is written to SlicePlotSettings
                // whatever the PlotType is.
                case "ShowSeriesName":
                    (this as SlicePlotSettings).ShowSeriesName = (bool) value;
                    break;
                // For slice plots the opacity goes to SlicePlotSettings.AreaAppearanceOpacity;
                // otherwise this class's setter stores it and also applies it to SeriesColor.
                case "AreaAppearanceOpacity":
                    if (PlotType == CategoryPlotType.Pie ||
                        PlotType == CategoryPlotType.Donut) {
                        (this as SlicePlotSettings).AreaAppearanceOpacity = (double) value;
                    }
                    else {
                        AreaAppearanceOpacity = (double) value;
                    }
                    break;

                default:
                    SetPropertyCore(propertyname, value);
                    break;
            }
        }

        /// <summary>
        /// Empty virtual hook; subclasses supply any behaviour.
        /// </summary>
        public virtual void CreateValueFormatString () {
        }

        #region ICloneable Member

        /// <summary>
        /// CopyCore takes ps by ref, so an override can create the concrete instance and hand it
        /// back through the reference.
        /// </summary>
        public object Clone () {
            PlotSettings newCopy = null;
            CopyCore(ref newCopy);
            return newCopy;
        }
        #endregion

        /// <summary>
        /// Copies this object's settings into an existing target; a null target is left untouched.
        /// </summary>
        public void Copy (ref PlotSettings ps) {
            this.CopyCore(ref ps);
        }

        public void LoadFromXml (IXStorage st) {
            this.LoadFromXmlCore(st);
        }

        public void SaveToXml (IXStorage st) {
            this.SaveToXmlCore(st);
        }

        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern: the virtual overload does the work, and SuppressFinalize tells
        /// the runtime not to run a finalizer for this object.
        /// </summary>
        public void Dispose () {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        #endregion PublicFunctions

        #region ProtectedFunctions

        /// <summary>
        /// In this class only the disposed flag is set, and calls after the first change nothing;
        /// the disposing argument is not consulted.
        /// </summary>
        protected virtual void Dispose (bool disposing) {
            if (!this.disposed) {
                disposed = true;
            }
        }

        protected virtual void CopyCore (ref PlotSettings ps) {
            //If no plot-settings were specified, we will 
            //return immediately.
            if (ps == null) { return; }

            //Copy all values...
            ps.chartType = this.chartType;
            // Fields are assigned directly, so the target raises no PropertyChanged for them.
            // ShowValues is the exception: it goes through its setter and notifies when the value
            // changes. The brush reference is shared by both objects, not cloned.
            ps.key = this.key;
            ps.name = this.name;
            ps.visible = this.visible;
            ps.selected = this.selected;
            ps.axis = this.axis;
            ps.ShowValues = this.ShowValues;
            ps.showPercent = this.showPercent;

            ps.selectedTextDirection = this.selectedTextDirection;
            ps.selectedSeriesTextDirection = this.selectedSeriesTextDirection;
            ps.autoFixDecimalPlaces = this.autoFixDecimalPlaces;
            ps.decimalPlaces = this.decimalPlaces;
            ps.valuesWithZeros = this.valuesWithZeros;
            ps.formatValuesDisplay = this.formatValuesDisplay;
            ps.seriesColor = this.seriesColor;
            ps.areaAppearanceOpacity = this.areaAppearanceOpacity;
            ps.unitFormat = this.unitFormat;
            ps.showStDevAndErr = this.showStDevAndErr;
            ps.errorBars = this.errorBars;
            ps.stDev = this.stDev;

        }

        protected virtual object GetPropertyCore (string propertyname) {
            return null;
        }

        protected virtual void SetPropertyCore (string propertyname, object value) {
        }

        /// <summary>
        /// Checks for subscribers first, because invoking an event with no handlers attached would
        /// throw.
        /// </summary>
        protected void OnPropertyChanged (string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void LoadFromXmlCore (IXStorage st) {
            // Each read passes a fallback value, for example 3 for DecimalPlaces and Left for
            // Axis. Most fields are assigned directly without events; SeriesColor,
            // AreaAppearanceOpacity, ShowStDevAndErr, StDev, ErrorBars and ShowValues go through
            // their setters and may raise PropertyChanged.
            this.chartType = PropertyConverter.GetEnumFromString<ChartType>(st.GetElementValue("ChartType", "CategoryBar"), ChartType.CategoryBar);
            this.key = st.GetElementValue("Key", string.Empty);
            this.name = st.GetElementValue("Name", string.Empty);
            this.visible = st.GetElementValue("Visible", true);
            this.selected = st.GetElementValue("Selected", false);
            this.axis = PropertyConverter.GetEnumFromString<AxisLinePosition>(st.GetElementValue("Axis", null), AxisLinePosition.Left);
            this.showPercent = st.GetElementValue("ShowPercent", false);
            this.selectedTextDirection = PropertyConverter.GetEnumFromString<ValuesTextPosition>(st.GetElementValue("SelectedTextDirection", null), ValuesTextPosition.AboveHorizontal);
            this.selectedSeriesTextDirection = PropertyConverter.GetEnumFromString<SeriesValuesTextPosition>(st.GetElementValue("SelectedSeriesTextDirection", null), SeriesValuesTextPosition.InsideHorizontal);
            this.autoFixDecimalPlaces = st.GetElementValue("AutoFixDecimalPlaces", true);
            this.decimalPlaces = st.GetElementValue("DecimalPlaces", 3);
            // The element is named ValuesWithZeroes in both load and save; the two names must
            // change together, or saved values stop being read back.
            this.valuesWithZeros = st.GetElementValue("ValuesWithZeroes", false);
            this.formatValuesDisplay = st.GetElementValue("FormatValuesDisplay", string.Empty);
            // Set through the property so the loaded brush is frozen. It has to come before
            // AreaAppearanceOpacity, whose setter clones this brush to apply the opacity.
            this.SeriesColor = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue("SeriesColor", string.Empty), null);
            // When the element is absent, the opacity becomes 0.5, the field's initial value.
            // Because the setter applies it to the brush, a loaded SeriesColor gets that opacity.
            this.AreaAppearanceOpacity = st.GetElementValue("AreaAppearanceOpacity", 0.5);
            this.unitFormat = st.GetElementValue("UnitFormat", string.Empty);
            this.ShowStDevAndErr = st.GetElementValue("ShowStDevAndErr", false);
            this.StDev = PropertyConverter.GetEnumFromString<StDevErrorBarsType>(st.GetElementValue("StDev", "None"), StDevErrorBarsType.None);
            this.ErrorBars = PropertyConverter.GetEnumFromString<StDevErrorBarsType>(st.GetElementValue("ErrorBars", "None"), StDevErrorBarsType.None);
            this.ShowValues = st.GetElementValue("ShowValues", false);
        }

        /// <summary>
        /// Writes the element names that LoadFromXmlCore reads back; enum and brush values are
        /// passed as objects, leaving their text form to the storage.
        /// </summary>
        protected virtual void SaveToXmlCore (IXStorage st) {
            st.SetElementValue("ChartType", this.chartType);
            st.SetElementValue("Key", this.key);
            st.SetElementValue("Name", this.name);
            st.SetElementValue("Visible", this.visible);
            st.SetElementValue("Selected", this.selected);
            st.SetElementValue("Axis", this.axis);
            st.SetElementValue("ShowValues", this.ShowValues);
            st.SetElementValue("ShowPercent", this.showPercent);
            st.SetElementValue("SelectedTextDirection", this.selectedTextDirection);
            st.SetElementValue("SelectedSeriesTextDirection", this.selectedSeriesTextDirection);
            st.SetElementValue("AutoFixDecimalPlaces", this.autoFixDecimalPlaces);
            st.SetElementValue("DecimalPlaces", this.decimalPlaces);
            st.SetElementValue("ValuesWithZeroes", this.valuesWithZeros);
            st.SetElementValue("FormatValuesDisplay", this.formatValuesDisplay);
            st.SetElementValue("SeriesColor", this.SeriesColor);
            st.SetElementValue("AreaAppearanceOpacity", this.AreaAppearanceOpacity);
            st.SetElementValue("UnitFormat", this.unitFormat);
            st.SetElementValue("ShowStDevAndErr",this.ShowStDevAndErr);
            st.SetElementValue("ErrorBars", this.ErrorBars);
            st.SetElementValue("StDev", this.StDev);
        }

        #endregion ProtectedFunctions

        #region Fields

        /// <summary>
        /// Read and set only by Dispose(bool).
        /// </summary>
        private bool disposed = false;

        #endregion Fields
    }
}
