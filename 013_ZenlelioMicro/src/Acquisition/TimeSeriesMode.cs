/*
 * Defines the time-series modes (manual start and start after a delay) and switch actions (none,
 * hardware setting, set interval), each a bindable object that can be cloned and persisted to XML.
 * The abstract base exposes a display name that only subclasses set, from a localized string in
 * their constructors, and routes the explicit IXPersistable calls to overridable Core methods.
 * Delay and interval values are held as a number plus a TimeUnit and persisted as a single
 * TimeSpan child element. Loading converts that span back into a number in the unit recorded with
 * it.
 */
namespace Zenlelio.Micro.Acquisition
{
  #region Using Directives

  using System;
  using Zenlelio.Micro.LM;
  

  #endregion

  /// <summary>
  /// Time series mode.
  /// </summary>
  public abstract class TimeSeriesMode : BindableObject, IXPersistable, ICloneable
  {
    /// <summary>
    /// Display name property.
    /// </summary>
    private string displayName;

    /// <summary>
    /// Gets or sets the display name.
    /// </summary>
    /// <value>The display name.</value>
    public string DisplayName
    {
      get
      {
        return this.displayName;
      }

      // Only derived classes can set the name, and it raises no property change; every class here
      // sets it once in its constructor.
      protected set
      {
        this.displayName = value;
      }
    }

    #region ICloneable

    /// <inheritdoc />
    public virtual object Clone()
    {
      // The base returns null, so a derived class that does not override Clone yields null rather
      // than a copy; every concrete class in this file overrides it.
      return null;
    }

    #endregion

    #region Serializable

    /// <inheritdoc />
    void IXPersistable.LoadFromXml(IXStorage st)
    {
      // The interface members are explicit, so callers reach them only through an IXPersistable
      // reference; they always forward to the virtual Core methods, which derived classes
      // override.
      this.LoadFromXmlCore(st);
    }

    /// <inheritdoc />
    void IXPersistable.SaveToXml(IXStorage st)
    {
      this.SaveToXmlCore(st);
    }

    /// <inheritdoc />
    protected virtual void LoadFromXmlCore(IXStorage st)
    {
    }

    /// <inheritdoc />
    protected virtual void SaveToXmlCore(IXStorage st)
    {
    }

    #endregion
  }

  /// <summary>
  /// After delay.
  /// </summary>
  public class TimeSeriesDelayMode : TimeSeriesMode
  {
    /// <summary>
    /// Delay value.
    /// </summary>
    private double delay;

    /// <summary>
    /// Unit property.
    /// </summary>
    private TimeUnit unit;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesDelayMode"/> class.
    /// </summary>
    public TimeSeriesDelayMode()
    {
      this.DisplayName = Localizer.Instance.GetString("TimeSeriesControl_AfterDelayMode", "After delay");
    }

    /// <summary>
    /// Gets or sets the delay.
    /// </summary>
    /// <value>The delay.</value>
    public double Delay
    {
      get
      {
        return this.delay;
      }

      set
      {
        // An equal delay or unit raises no notification, unlike the switch actions below, whose
        // setters notify on every assignment.
        if (value != this.delay)
        {
          this.delay = value;
          this.OnRoutedPropertyChanged("Delay", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the unit.
    /// </summary>
    /// <value>The unit.</value>
    public TimeUnit Unit
    {
      get
      {
        return this.unit;
      }

      set
      {
        if (value != this.unit)
        {
          this.unit = value;
          this.OnRoutedPropertyChanged("Unit", this);
        }
      }
    }

    /// <inheritdoc />
    public override object Clone()
    {
      // Delay and Unit are copied through the setters, so each one that differs from the new
      // instance's defaults raises a notification on the clone.
      var mode = new TimeSeriesDelayMode();
      mode.Delay = this.Delay;
      mode.Unit = this.Unit;

      return mode;
    }

    /// <inheritdoc />
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // A null storage, or one without child elements, leaves Delay and Unit unchanged.
      if (st != null && st.HasElements)
      {
        IXStorage[] sts = st.GetElements(null);
        for (int i = 0; i < sts.Length; ++i)
        {
          // The children returned by GetElements(null) are scanned in order, and only those named
          // exactly TimeSpan (ordinal, case-sensitive) are used; with several, the last recognized
          // one wins.
          if (sts[i].Name.Equals("TimeSpan", StringComparison.Ordinal))
          {
            // The zero TimeSpan is only the starting value; LoadElementData then fills the item
            // from the stored element.
            var item = new TimeSpanUnitItem(new TimeSpan());
            sts[i].LoadElementData(item);
            // The unit is chosen by comparing the stored unit format with the TimeUnit names, and
            // Delay becomes the span's total in that unit; e.g. a 90-second span stored with
            // format Minute gives Unit Minute and Delay 1.5. A format matching none of the five
            // names changes nothing.
            if (item.DefaultUnitFormat == TimeUnit.ms.ToString())
            {
              // Unit is assigned before Delay, so a handler of the Delay change already sees the
              // matching unit.
              this.Unit = TimeUnit.ms;
              this.Delay = item.TotalMilliseconds;
            }
            else if (item.DefaultUnitFormat == TimeUnit.s.ToString())
            {
              this.Unit = TimeUnit.s;
              this.Delay = item.TotalSeconds;
            }
            else if (item.DefaultUnitFormat == TimeUnit.min.ToString())
            {
              this.Unit = TimeUnit.min;
              this.Delay = item.TotalMinutes;
            }
            else if (item.DefaultUnitFormat == TimeUnit.h.ToString())
            {
              this.Unit = TimeUnit.h;
              this.Delay = item.TotalHours;
            }
            else if (item.DefaultUnitFormat == TimeUnit.days.ToString())
            {
              this.Unit = TimeUnit.days;
              this.Delay = item.TotalDays;
            }
          }
        }
      }
    }

    /// <inheritdoc />
    protected override void SaveToXmlCore(IXStorage st)
    {
      // TimeSeriesSetup.GetTimeSpanUnitItem turns the number and unit into one item; when it
      // returns null nothing is written, and a later load then keeps the current values.
      TimeSpanUnitItem item = TimeSeriesSetup.GetTimeSpanUnitItem(this.delay, this.unit);
      if (item != null)
      {
        st.SaveAddElementData("TimeSpan", item);
      }
    }
  }

  /// <summary>
  /// Perform a hardware setting.
  /// </summary>
  public class TimeSeriesHardwareSettingAction : TimeSeriesSwitchAction
  {
    /// <summary>
    /// Hardware setting name.
    /// </summary>
    private string hardwareSettingName;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesHardwareSettingAction"/> class.
    /// </summary>
    public TimeSeriesHardwareSettingAction()
    {
      this.DisplayName = Localizer.Instance.GetString("TimeSeriesControl_HardwareSettingAction", "HardwareSetting");
    }

    /// <summary>
    /// Gets or sets the name of hardware setting.
    /// </summary>
    /// <value>The name of hardware setting.</value>
    public string HardwareSettingName
    {
      get
      {
        return this.hardwareSettingName;
      }

      set
      {
        // There is no comparison with the old name, so assigning the same name still raises a
        // notification.
        this.hardwareSettingName = value;
        this.OnRoutedPropertyChanged("HardwareSettingName", this);
      }
    }

    /// <inheritdoc />
    public override object Clone()
    {
      var mode = new TimeSeriesHardwareSettingAction();
      // The name is a string reference, so the clone shares the same immutable string.
      mode.HardwareSettingName = this.hardwareSettingName;

      return mode;
    }

    /// <inheritdoc />
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // A missing element loads the given default rather than leaving the previous name in place.
      this.HardwareSettingName = st.GetElementValue("HardwareSettingName", string.Empty);
    }

    /// <inheritdoc />
    protected override void SaveToXmlCore(IXStorage st)
    {
      // Saved with AddElementValue under the same name that LoadFromXmlCore reads.
      st.AddElementValue("HardwareSettingName", this.hardwareSettingName);
    }
  }

  /// <summary>
  /// Manual mode.
  /// </summary>
  public class TimeSeriesManualMode : TimeSeriesMode
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesManualMode"/> class.
    /// </summary>
    public TimeSeriesManualMode()
    {
      this.DisplayName = Localizer.Instance.GetString("TimeSeriesControl_ManualMode", "Manual");
    }

    /// <inheritdoc />
    public override object Clone()
    {
      // Manual mode has no state beyond its display name, so a fresh instance is a complete copy,
      // and its Load and Save persist nothing.
      var mode = new TimeSeriesManualMode();

      return mode;
    }

    /// <inheritdoc />
    protected override void LoadFromXmlCore(IXStorage st)
    {
    }

    /// <inheritdoc />
    protected override void SaveToXmlCore(IXStorage st)
    {
    }
  }

  /// <summary>
  /// None action.
  /// </summary>
  public class TimeSeriesNoneAction : TimeSeriesSwitchAction
  {
    /// <summary>
    /// Text property.
    /// </summary>
    private string text;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesNoneAction"/> class.
    /// </summary>
    public TimeSeriesNoneAction()
    {
      this.DisplayName = Localizer.Instance.GetString("TimeSeriesControl_NoneAction", "None");
    }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    /// <value>The text.</value>
    public string Text
    {
      get
      {
        return this.text;
      }

      set
      {
        // As with HardwareSettingName, every assignment raises a notification, even of an
        // unchanged value.
        this.text = value;
        this.OnRoutedPropertyChanged("Text", this);
      }
    }

    /// <inheritdoc />
    public override object Clone()
    {
      var mode = new TimeSeriesNoneAction();
      mode.Text = this.text;

      return mode;
    }

    /// <inheritdoc />
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // Text is read back under the same element name that SaveToXmlCore writes.
      this.Text = st.GetElementValue("Text", string.Empty);
    }

    /// <inheritdoc />
    protected override void SaveToXmlCore(IXStorage st)
    {
      st.AddElementValue("Text", this.text);
    }
  }

  /// <summary>
  /// Set an interval.
  /// </summary>
  public class TimeSeriesSetIntervalAction : TimeSeriesSwitchAction
  {
    /// <summary>
    /// Interval value.
    /// </summary>
    private double interval;

    /// <summary>
    /// Unit property.
    /// </summary>
    private TimeUnit unit;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesSetIntervalAction"/> class.
    /// </summary>
    public TimeSeriesSetIntervalAction()
    {
      this.DisplayName = Localizer.Instance.GetString("TimeSeriesControl_SetIntervalAction", "Set Interval");
    }

    /// <summary>
    /// Gets or sets the interval.
    /// </summary>
    /// <value>The interval.</value>
    public double Interval
    {
      get
      {
        return this.interval;
      }

      set
      {
        // There is no equality check here, unlike TimeSeriesDelayMode.Delay.
        this.interval = value;
        this.OnRoutedPropertyChanged("Interval", this);
      }
    }

    /// <summary>
    /// Gets or sets the unit.
    /// </summary>
    /// <value>The unit.</value>
    public TimeUnit Unit
    {
      get
      {
        return this.unit;
      }

      set
      {
        this.unit = value;
        this.OnRoutedPropertyChanged("Unit", this);
      }
    }

    /// <inheritdoc />
    public override object Clone()
    {
      // Copied through the setters, so building the clone raises one Interval and one Unit
      // notification.
      var mode = new TimeSeriesSetIntervalAction();
      mode.Interval = this.Interval;
      mode.Unit = this.Unit;

      return mode;
    }

    /// <inheritdoc />
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // Same TimeSpan parsing as in TimeSeriesDelayMode, writing to Interval instead of Delay;
      // e.g. a 2-hour span stored with format Hour gives Unit Hour and Interval 2.
      if (st != null && st.HasElements)
      {
        IXStorage[] sts = st.GetElements(null);
        for (int i = 0; i < sts.Length; ++i)
        {
          if (sts[i].Name.Equals("TimeSpan", StringComparison.Ordinal))
          {
            var item = new TimeSpanUnitItem(new TimeSpan());
            sts[i].LoadElementData(item);
            if (item.DefaultUnitFormat == TimeUnit.ms.ToString())
            {
              this.Unit = TimeUnit.ms;
              this.Interval = item.TotalMilliseconds;
            }
            else if (item.DefaultUnitFormat == TimeUnit.s.ToString())
            {
              this.Unit = TimeUnit.s;
              this.Interval = item.TotalSeconds;
            }
            else if (item.DefaultUnitFormat == TimeUnit.min.ToString())
            {
              this.Unit = TimeUnit.min;
              this.Interval = item.TotalMinutes;
            }
            else if (item.DefaultUnitFormat == TimeUnit.h.ToString())
            {
              this.Unit = TimeUnit.h;
              this.Interval = item.TotalHours;
            }
            else if (item.DefaultUnitFormat == TimeUnit.days.ToString())
            {
              this.Unit = TimeUnit.days;
              this.Interval = item.TotalDays;
            }
          }
        }
      }
    }

    /// <inheritdoc />
    protected override void SaveToXmlCore(IXStorage st)
    {
      // Same conversion as in TimeSeriesDelayMode: nothing is written when the helper returns
      // null.
      TimeSpanUnitItem item = TimeSeriesSetup.GetTimeSpanUnitItem(this.interval, this.unit);
      if (item != null)
      {
        st.SaveAddElementData("TimeSpan", item);
      }
    }
  }
}
