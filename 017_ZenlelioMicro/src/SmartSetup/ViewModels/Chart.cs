/*
 * Data types for simple bar charts. Bar and BarDrawing keep their visual settings in WPF
 * dependency properties. Each change runs a static callback that bumps a private counter and
 * raises PropertyChanged twice, first for ModificationId and then for the property itself, so a
 * listener can watch either. MultiBar groups bars, and BarChart holds either a flat list of bars
 * or a list of groups, plus shared sample charts built once in its static constructor. Placement
 * and Scale do the arithmetic for laying bars side by side and for the value axis, and
 * BarDrawingCollection is a named observable list of drawings.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
	/// <summary>
	/// One bar of a chart. Its counter lets a consumer detect that any of the seven settings
	/// changed by comparing one integer instead of each property.
	/// </summary>
	public class Bar : DependencyObject, System.ComponentModel.INotifyPropertyChanged
	{
    #region Dependency properties
    /// <summary>
    /// All seven properties are registered with AffectsRender and a change callback. The defaults
    /// are a gold brush, no pen, BarMode.Default, zero for the three values and a stretch of 1.
    /// </summary>
    public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(Bar), new FrameworkPropertyMetadata(Brushes.Gold, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnBrushChanged)));
		public static readonly DependencyProperty PenProperty = DependencyProperty.Register("Pen", typeof(Pen), typeof(Bar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnPenChanged)));
    public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(BarMode), typeof(Bar), new FrameworkPropertyMetadata(BarMode.Default, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnModeChanged)));
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(Bar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnValueChanged)));
    public static readonly DependencyProperty ExcitationValueProperty = DependencyProperty.Register("ExcitationValue", typeof(double), typeof(Bar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnExcitationValueChanged)));
    public static readonly DependencyProperty EmissionValueProperty = DependencyProperty.Register("EmissionValue", typeof(double), typeof(Bar), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnEmissionValueChanged)));
    public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(double), typeof(Bar), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnStretchChanged)));
    #endregion
    #region Data members
    /// <summary>
    /// Counts changes since construction. Only SetModified raises it, and it is readable only
    /// through ModificationId.
    /// </summary>
    private int modificationId;
		#endregion
		#region Events
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		#endregion
		#region Construction and Initalization
		/// <summary>
		/// Constructor arguments go through SetValue like any later change. So new Bar(0.8,
		/// Brushes.Blue) already ends with ModificationId 2: one for Value moving from 0 to 0.8 and
		/// one for Brush moving from gold to blue.
		/// </summary>
		public Bar(double value)
			: base()
		{
			this.Value = value;
		}
		public Bar(double value, Brush brush)
			: base()
		{
			this.Value = value;
			this.Brush = brush;
		}
		public Bar(double value, Brush brush, Pen pen)
			: base()
		{
			this.Value = value;
			this.Brush = brush;
      this.Pen = pen;
    }
    #endregion
    #region Public properties
    public int ModificationId
		{
			get
			{
				return modificationId;
			}
		}
		// Brush is a dependency property
		public Brush Brush
		{
			get
			{
				return (Brush)this.GetValue(BrushProperty);
			}
			set
			{
				this.SetValue(BrushProperty, value);
			}
		}
    public Pen Pen
    {
      get
      {
        return (Pen)this.GetValue(PenProperty);
      }
      set
      {
        this.SetValue(PenProperty, value);
      }
    }
    public BarMode Mode
    {
      get
      {
        return (BarMode)this.GetValue(ModeProperty);
      }
      set
      {
        this.SetValue(ModeProperty, value);
      }
    }
    // Value is a dependency property
    public double Value
		{
			get
			{
				return (double)this.GetValue(ValueProperty);
			}
			set
			{
				this.SetValue(ValueProperty, value);
			}
		}
    public double ExcitationValue
    {
      get
      {
        return (double)this.GetValue(ExcitationValueProperty);
      }
      set
      {
        this.SetValue(ExcitationValueProperty, value);
      }
    }
    public double EmissionValue
    {
      get
      {
        return (double)this.GetValue(EmissionValueProperty);
      }
      set
      {
        this.SetValue(EmissionValueProperty, value);
      }
    }
    public double Stretch
    {
      get
      {
        return (double)this.GetValue(StretchProperty);
      }
      set
      {
        this.SetValue(StretchProperty, value);
      }
    }
    #endregion
    #region Public methods
    /// <summary>
    /// Public so that callers can flag a change the properties do not capture. Every property
    /// callback calls it before raising its own property name.
    /// </summary>
    public void SetModified()
		{
			this.modificationId++;
			this.OnPropertyChanged("ModificationId");
		}
    #endregion
    #region Dependency property callbacks
    /// <summary>
    /// The as test makes the callback do nothing for an object that is not a Bar. All seven
    /// callbacks follow the same order: counter first, then property name.
    /// </summary>
    protected static void OnBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Bar bar;
			
			bar = o as Bar;
			if (bar != null)
			{
				bar.SetModified();
				bar.OnPropertyChanged("Brush");
			}
		}
		protected static void OnPenChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Bar bar;
			
			bar = o as Bar;
			if (bar != null)
			{
				bar.SetModified();
				bar.OnPropertyChanged("Pen");
			}
		}
    protected static void OnModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      Bar bar;

      bar = o as Bar;
      if (bar != null)
      {
        bar.SetModified();
        bar.OnPropertyChanged("Mode");
      }
    }
    protected static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			Bar bar;
			
			bar = o as Bar;
			if (bar != null)
			{
				bar.SetModified();
				bar.OnPropertyChanged("Value");
			}
		}
    protected static void OnExcitationValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      Bar bar;

      bar = o as Bar;
      if (bar != null)
      {
        bar.SetModified();
        bar.OnPropertyChanged("ExcitationValue");
      }
    }
    protected static void OnEmissionValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      Bar bar;

      bar = o as Bar;
      if (bar != null)
      {
        bar.SetModified();
        bar.OnPropertyChanged("EmissionValue");
      }
    }
    protected static void OnStretchChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      Bar bar;

      bar = o as Bar;
      if (bar != null)
      {
        bar.SetModified();
        bar.OnPropertyChanged("Stretch");
      }
    }
    #endregion
    #region Event Handler
    /// <summary>
    /// Does nothing when no handler is attached. Changes made before anyone subscribes, such as in
    /// the constructors, still raise the counter but notify no one.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
    #endregion
  }

  /// <summary>
  /// A group of bars drawn together. The list passed in is kept as the same object, so later
  /// changes to that list show up in the group.
  /// </summary>
  public class MultiBar
  {
    private List<Bar> bars;

    #region Construction and Initalization
    public MultiBar()
    {
      bars = new List<Bar>();
    }
    public MultiBar(List<Bar> bars)
    {
      this.bars = bars;
    }
    #endregion

    #region Public properties
    public List<Bar> Bars
    {
      get
      {
        return bars;
      }
      set
      {
        bars = value;
      }
    }
    #endregion
  }

  /// <summary>
  /// A chart holds single bars or groups of bars. Each constructor fills one list and gives the
  /// other a new empty list, so neither is null unless null is passed in or assigned.
  /// </summary>
  public class BarChart : DependencyObject
	{
		#region Data members
    /// <summary>
    /// Shared sample charts. Being static, one instance of each serves every caller, so editing a
    /// bar of TestChart changes it wherever that chart is used.
    /// </summary>
    private static BarChart emptyChart;
    private static BarChart testChart;
    private static BarChart testSignalChart;
    private static BarChart testCrosstalkChart;
    private static BarChart testSpeedChart;
    private List<Bar> bars;
    private List<MultiBar> multiBars;
    #endregion
    #region Construction and Initalization
    /// <summary>
    /// Runs once, before the first use of BarChart. TestCrosstalkChart is built by the grouped
    /// version, which gives three groups of two, one and zero bars.
    /// </summary>
    static BarChart()
    {
      emptyChart = new BarChart();
      testChart = CreateTestChart();
      testSignalChart = CreateTestSignalChart();
      testCrosstalkChart = CreateTestCrosstalkMultiChart();
      testSpeedChart = CreateTestSpeedChart();
    }
    public BarChart()
    {
      bars = new List<Bar>();
      multiBars = new List<MultiBar>();
    }
    public BarChart(List<Bar> bars)
    {
      this.bars = bars;
      multiBars = new List<MultiBar>();
    }
    public BarChart(List<MultiBar> multiBars)
    {
      this.bars = new List<Bar>();
      this.multiBars = multiBars;
    }
    #endregion
    #region Public properties
    public static BarChart EmptyChart
    {
      get
      {
        return emptyChart;
      }
      private set
      {
        emptyChart = value;
      }
    }
    public static BarChart TestChart
    {
      get
      {
        return testChart;
      }
      private set
      {
        testChart = value;
      }
    }
    public static BarChart TestSignalChart
    {
      get
      {
        return testSignalChart;
      }
      private set
      {
        testSignalChart = value;
      }
    }
    public static BarChart TestCrosstalkChart
    {
      get
      {
        return testCrosstalkChart;
      }
      private set
      {
        testCrosstalkChart = value;
      }
    }
    public static BarChart TestSpeedChart
    {
      get
      {
        return testSpeedChart;
      }
      private set
      {
        testSpeedChart = value;
      }
    }
    public List<Bar> Bars
    {
      get
      {
        return bars;
      }
      set
      {
        bars = value;
      }
    }
    public List<MultiBar> MultiBars
    {
      get
      {
        return multiBars;
      }
      set
      {
        multiBars = value;
      }
    }
    #endregion
    #region Private methods
    /// <summary>
    /// Four bars falling from 0.8 to 0.2 in steps of 0.2, all inside the 0 to 1 range of the
    /// default Scale.
    /// </summary>
    private static BarChart CreateTestChart()
    {
      BarChart barChart;

      barChart = new BarChart(new List<Bar>()
      {
        new Bar(0.8, Brushes.Blue),
        new Bar(0.6, Brushes.Green),
        new Bar(0.4, Brushes.Red),
        new Bar(0.2, Brushes.White),
      });
      return barChart;
    }
    private static BarChart CreateTestSignalChart()
    {
      BarChart barChart;

      barChart = new BarChart(new List<Bar>()
      {
        new Bar(0.8, Brushes.Blue),
        new Bar(0.6, Brushes.Green),
        new Bar(0.4, Brushes.Red),
      });
      return barChart;
    }
    /// <summary>
    /// Flat three-bar form with values 0.2, 0.1 and 0.0. The last bar keeps the default gold brush.
    /// </summary>
    private static BarChart CreateTestCrosstalkChart()
    {
      BarChart barChart;

      barChart = new BarChart(new List<Bar>()
      {
        new Bar(0.2, Brushes.Green),
        new Bar(0.1, Brushes.Red),
        new Bar(0.0),
      });
      return barChart;
    }
    /// <summary>
    /// Each group gets its own new list. Reusing one list would make all groups share the same
    /// bars, since MultiBar keeps the list it is given. The last group is left empty.
    /// </summary>
    private static BarChart CreateTestCrosstalkMultiChart()
    {
      List<MultiBar> multiBars;
      List<Bar> bars;
      BarChart barChart;

      multiBars = new List<MultiBar>();

      bars = new List<Bar>();
      bars.Add(new Bar(0.3, Brushes.Green));
      bars.Add(new Bar(0.1, Brushes.Red));
      multiBars.Add(new MultiBar(bars));

      bars = new List<Bar>();
      bars.Add(new Bar(0.2, Brushes.Blue));
      multiBars.Add(new MultiBar(bars));

      bars = new List<Bar>();
      multiBars.Add(new MultiBar(bars));

      barChart = new BarChart(multiBars);
      return barChart;
    }
    /// <summary>
    /// A single gray bar at half height.
    /// </summary>
    private static BarChart CreateTestSpeedChart()
    {
      BarChart barChart;

      barChart = new BarChart(new List<Bar>()
      {
        new Bar(0.5, Brushes.Gray),
      });
      return barChart;
    }
    #endregion

    #region Public types
    /// <summary>
    /// Horizontal layout numbers. Every bar has the same width, neighbours are separated by the
    /// spacing, and the margin is added at both ends. Values are fixed after construction because
    /// the setters are private.
    /// </summary>
    public class Placement
    {
      private double barWidth;
      private double barSpacing;
      private double barMargin;

      public Placement()
      {
        barWidth = 1;
        barSpacing = 1;
        barMargin = 1;
      }
      public Placement(double barWidth, double barSpacing, double barMargin)
      {
        this.barWidth = barWidth;
        this.barSpacing = barSpacing;
        this.barMargin = barMargin;
      }

      #region Public properties
      public double BarWidth
      {
        get
        {
          return barWidth;
        }
        private set
        {
          barWidth = value;
        }
      }
      public double BarSpacing
      {
        get
        {
          return barSpacing;
        }
        private set
        {
          barSpacing = value;
        }
      }
      public double BarMargin
      {
        get
        {
          return barMargin;
        }
        private set
        {
          barMargin = value;
        }
      }
      #endregion

      #region Calculations
      /// <summary>
      /// The width of n bars is n widths, n - 1 gaps and two margins. With the defaults of 1, four
      /// bars give 4 + 3 + 2 = 9. Zero bars give two margins less one spacing, which is 1 with the
      /// defaults.
      /// </summary>
      public double CalculateTotalWidth(int barCount)
      {
        double width;

        width = barCount * barWidth + (barCount - 1) * barSpacing + 2 * barMargin;
        return width;
      }
      #endregion
    }
    /// <summary>
    /// Value range of the axis and the values where marks are drawn. The marks come from one of
    /// three sources: the two ends only, steps of the interval, or a list passed in.
    /// </summary>
    public class Scale
    {
      private double scaleMin;
      private double scaleMax;
      private double scaleInterval;
      private List<double> scaleMarks;

      /// <summary>
      /// Default range is 0 to 1 with interval 0.1, but the marks are only 0 and 1. The interval is
      /// not used to add more.
      /// </summary>
      public Scale()
      {
        scaleMin = 0;
        scaleMax = 1;
        scaleInterval = 0.1;

        scaleMarks = new List<double>();
        scaleMarks.Add(scaleMin);
        scaleMarks.Add(scaleMax);
      }
      public Scale(double scaleMin, double scaleMax, double scaleInterval)
      {
        this.scaleMin = scaleMin;
        this.scaleMax = scaleMax;
        this.scaleInterval = scaleInterval;

        // The marks step up from min to max by the interval; see CalculateScaleMarks.
        scaleMarks = CalculateScaleMarks();
      }
      /// <summary>
      /// The caller's list is kept as is and is not checked against min and max.
      /// </summary>
      public Scale(double scaleMin, double scaleMax, List<double> scaleMarks)
      {
        this.scaleMin = scaleMin;
        this.scaleMax = scaleMax;
        this.scaleInterval = 0.0; // not used in this case
        this.scaleMarks = scaleMarks;
      }

      #region Public properties
      public double ScaleMin
      {
        get
        {
          return scaleMin;
        }
        private set
        {
          scaleMin = value;
        }
      }
      public double ScaleMax
      {
        get
        {
          return scaleMax;
        }
        private set
        {
          scaleMax = value;
        }
      }
      public double ScaleInterval
      {
        get
        {
          return scaleInterval;
        }
        private set
        {
          scaleInterval = value;
        }
      }
      public List<double> ScaleMarks
      {
        get
        {
          return scaleMarks;
        }
        private set
        {
          scaleMarks = value;
        }
      }
      #endregion

      #region Calculations
      /// <summary>
      /// Height in value units: 1 for the default 0 to 1 scale. A min greater than max gives a
      /// negative height.
      /// </summary>
      public double CalculateTotalHeight()
      {
        double height;

        height = (scaleMax - scaleMin);
        return height;
      }
      /// <summary>
      /// Steps up from min while not past max by more than a billionth of the interval (so
      /// rounding does not drop max), and the interval must be positive for the loop to end. For
      /// 0, 1 and 0.25 the marks are 0, 0.25, 0.5, 0.75 and 1. A max not reached by a
      /// whole number of steps is left out: 0, 0.9 and 0.25 stop at 0.75.
      /// </summary>
      private List<double> CalculateScaleMarks()
      {
        List<double> scaleMarks;

        scaleMarks = new List<double>();

        for (int step = 0; scaleMin + step * scaleInterval <= scaleMax + scaleInterval * 1e-9; step++)
        {
          scaleMarks.Add(scaleMin + step * scaleInterval);
        }

        return scaleMarks;
      }
      #endregion
    }
    public enum Mode
    {
      SingleBars = 0,
      MultiBars,
    }
    public enum Orientation
    {
      Upwards = 0,
      Downwards,
    }
    #endregion
  }

  /// <summary>
  /// Smaller form of Bar with only brush, pen and value. It uses the same counter and double
  /// notification, with a red default brush.
  /// </summary>
  public class BarDrawing : DependencyObject, System.ComponentModel.INotifyPropertyChanged
  {
    #region Dependency properties
    public static readonly DependencyProperty BrushProperty = DependencyProperty.Register("Brush", typeof(Brush), typeof(BarDrawing), new FrameworkPropertyMetadata(Brushes.Red, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnBrushChanged)));
    public static readonly DependencyProperty PenProperty = DependencyProperty.Register("Pen", typeof(Pen), typeof(BarDrawing), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnPenChanged)));
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(BarDrawing), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnValueChanged)));
    #endregion
    #region Data members
    private int modificationId;
    #endregion
    #region Events
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    #endregion
    #region Construction and Initalization
    /// <summary>
    /// Sets Brush, Pen and Value in that order, each through SetValue. The change callbacks
    /// therefore run during construction, before any handler can be attached.
    /// </summary>
    public BarDrawing(Brush brush, Pen pen, double value)
      : base()
    {
      this.Brush = brush;
      this.Pen = pen;
      this.Value = value;
    }
    #endregion
    #region Public properties
    public int ModificationId
    {
      get
      {
        return modificationId;
      }
    }
    // Brush is a dependency property
    public Brush Brush
    {
      get
      {
        return (Brush)this.GetValue(BrushProperty);
      }
      set
      {
        this.SetValue(BrushProperty, value);
      }
    }
    public Pen Pen
    {
      get
      {
        return (Pen)this.GetValue(PenProperty);
      }
      set
      {
        this.SetValue(PenProperty, value);
      }
    }
    // Value is a dependency property
    public double Value
    {
      get
      {
        return (double)this.GetValue(ValueProperty);
      }
      set
      {
        this.SetValue(ValueProperty, value);
      }
    }
    #endregion
    #region Public methods
    public void SetModified()
    {
      this.modificationId++;
      this.OnPropertyChanged("ModificationId");
    }
    #endregion
    #region Dependency property callbacks
    protected static void OnBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      BarDrawing bar;

      bar = o as BarDrawing;
      if (bar != null)
      {
        bar.SetModified();
        bar.OnPropertyChanged("Brush");
      }
    }
    protected static void OnPenChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      BarDrawing bar;

      bar = o as BarDrawing;
      if (bar != null)
      {
        bar.SetModified();
        bar.OnPropertyChanged("Pen");
      }
    }
    protected static void OnValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      BarDrawing bar;

      bar = o as BarDrawing;
      if (bar != null)
      {
        bar.SetModified();
        bar.OnPropertyChanged("Value");
      }
    }
    #endregion
    #region Event Handler
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
  }

  /// <summary>
  /// Observable list of BarDrawing items with a name. Adding and removing items raise the usual
  /// collection events.
  /// </summary>
  public class BarDrawingCollection : System.Collections.ObjectModel.ObservableCollection<BarDrawing>
  {
    #region Construction and Initalization
    public BarDrawingCollection()
    {
    }
    #endregion

    #region Public properties
    /// <summary>
    /// Raises PropertyChanged through the collection's own notification on every set, even when the
    /// name does not change.
    /// </summary>
    public string Name
    {
      get
      {
        return name;
      }
      set
      {
        name = value;
        OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Name"));
      }
    }
    #endregion

    #region Private variables
    /// <summary>
    /// Starts empty, not null.
    /// </summary>
    private string name = string.Empty;
    #endregion
  }
}
