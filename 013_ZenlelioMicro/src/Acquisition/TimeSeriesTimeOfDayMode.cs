/*
 * Start mode that fires at a wall-clock time given as hours, minutes and seconds, each kept within
 * its clock range by its setter. Clone and the XML hooks copy and store the three values, with the
 * XML grouping them under one DateTime element.
 */
namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Time series mode at time of day 
  /// </summary>
  public class TimeSeriesTimeOfDayMode : TimeSeriesMode
  {
    #region Fields (3) 

    /// <summary>
    /// All three fields start at zero, so a new mode means 00:00:00.
    /// </summary>
    private int seconds = 0;
    private int minutes = 0;
    private int hours = 0;
    #endregion Fields 

    #region Constructors (1) 

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesTimeOfDayMode"/> class.
    /// </summary>
    public TimeSeriesTimeOfDayMode()
    {
      this.DisplayName = Localizer.Instance.GetString("TimeSeriesControl_AtTimeOfDayMode", "At time of day");
    }

    #endregion Constructors 

    #region Properties (3) 
    /// <summary>
    /// Gets or sets the seconds.
    /// </summary>
    /// <value>
    /// The seconds.
    /// </value>
    public int Seconds
    {
      get
      {
        return this.seconds;
      }
      set
      {
        // Values out of range or equal to the current one are ignored silently, with no
        // notification; setting 60 leaves the old seconds in place.
        if (this.seconds != value && value >= 0 && value <= 59)
        {
          this.seconds = value;
          this.OnRoutedPropertyChanged("Seconds", this);
        }
      }
    }
    /// <summary>
    /// Gets or sets the minutes.
    /// </summary>
    /// <value>
    /// The minutes.
    /// </value>
    public int Minutes
    {
      get
      {
        return this.minutes;
      }
      set
      {
        // Minutes share the 0 to 59 range, so 60 is dropped the same way.
        if (this.minutes != value && value >= 0 && value <= 59)
        {
          this.minutes = value;
          this.OnRoutedPropertyChanged("Minutes", this);
        }
      }
    }
    /// <summary>
    /// Gets or sets the hours.
    /// </summary>
    /// <value>
    /// The hours.
    /// </value>
    public int Hours
    {
      get
      {
        return this.hours;
      }
      set
      {
        // Hours run from 0 to 23, so 24 is dropped the same way.
        if (this.hours != value && value >= 0 && value <= 23)
        {
          this.hours = value;
          this.OnRoutedPropertyChanged("Hours", this);
        }
      }
    }
    #endregion Properties 

    #region Implementation of ICloneable

    /// <summary>
    /// Copies this instance.
    /// </summary>
    /// <returns>A copy of this instance.</returns>
    public override object Clone()
    {
      // Zero values raise no notification on the copy because they equal the new object's
      // defaults.
      return new TimeSeriesTimeOfDayMode
      {
        Seconds = this.seconds,
        Minutes = this.minutes,
        Hours = this.hours
      };
    }

    #endregion
    #region Methods (2)
    /// <summary>
    /// Loads from XML.
    /// </summary>
    /// <param name="st">The <see cref="IXStorage">storage</see>.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // A missing DateTime element leaves all three values as they are. Each child defaults to the
      // current value, and stored values outside the ranges are dropped by the setters.
      IXStorage element = st.GetElement("DateTime");

      if (element != null)
      {
        this.Seconds = element.GetElementValue("Seconds", this.seconds);
        this.Minutes = element.GetElementValue("Minutes", this.minutes);
        this.Hours = element.GetElementValue("Hours", this.hours);
      }
    }
    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="st">The <see cref="IXStorage">storage</see>.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      // Writes the same element and child names that LoadFromXmlCore reads.
      IXStorage elementDateTime = st.AddElement("DateTime");

      elementDateTime.AddElementValue("Seconds", this.seconds);
      elementDateTime.AddElementValue("Minutes", this.minutes);
      elementDateTime.AddElementValue("Hours", this.hours);
    }
    #endregion Methods 
  }
}
