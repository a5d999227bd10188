/*
 * Switch action that describes an output pulse: which digital output, in which port mode and for
 * how long. Setters raise notifications only on real changes, and Clone and the XML hooks copy the
 * same three values.
 */
namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Represents a trigger action for a specific time series switch.
  /// </summary>
  public class TimeSeriesTriggerAction : TimeSeriesSwitchAction
  {
    /// <summary>
    /// Stays null until a non-empty name is assigned.
    /// </summary>
    private string digitalOut;

    private Devices.MtbRt.IOCard.PortMode portMode;

    private double pulseDuration;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesTriggerAction" /> class.
    /// </summary>
    public TimeSeriesTriggerAction()
    {
      this.DisplayName = Localizer.Instance.GetString("TimeSeriesControl_TriggerAction", "Trigger");
    }

    /// <summary>
    /// Gets or sets the name of the digital output.
    /// </summary>
    /// <value>The name of the digital output.</value>
    public string DigitalOut
    {
      get
      {
        return this.digitalOut;
      }

      set
      {
        // Null and empty names are ignored, so once the output name is set it cannot be cleared
        // through this property.
        if (this.digitalOut != value && !string.IsNullOrEmpty(value))
        {
          this.digitalOut = value;
          this.OnRoutedPropertyChanged("DigitalOut", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the port mode.
    /// </summary>
    /// <value>The port mode.</value>
    public Devices.MtbRt.IOCard.PortMode PortMode
    {
      get
      {
        return this.portMode;
      }

      set
      {
        if (this.portMode != value)
        {
          this.portMode = value;
          this.OnRoutedPropertyChanged("PortMode", this);
        }
      }
    }

    /// <summary>
    /// Gets or sets the duration of the pulse.
    /// </summary>
    /// <value>The duration of the pulse.</value>
    public double PulseDuration
    {
      get
      {
        return this.pulseDuration;
      }

      set
      {
        // Any value is accepted, negative ones included; only an exactly equal value skips the
        // notification.
        if (this.pulseDuration != value)
        {
          this.pulseDuration = value;
          this.OnRoutedPropertyChanged("PulseDuration", this);
        }
      }
    }

    #region Implementation of ICloneable

    /// <summary>
    /// Copies this instance.
    /// </summary>
    /// <returns>A copy of this instance.</returns>
    public override object Clone()
    {
      // If the source has no output name yet, the setter ignores the null and the copy has no name
      // either.
      return new TimeSeriesTriggerAction
      {
        DigitalOut = this.digitalOut,
        PortMode = this.portMode,
        PulseDuration = this.pulseDuration
      };
    }

    #endregion

    /// <summary>
    /// Loads from XML.
    /// </summary>
    /// <param name="st">The <see cref="IXStorage">storage</see>.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // An absent DigitalOut element yields an empty string, which the setter ignores, so the
      // current name is kept; PortMode and PulseDuration fall back to their current values.
      this.DigitalOut = st.GetElementValue("DigitalOut", string.Empty);
      this.PortMode = st.GetConvertedElementValue<Devices.MtbRt.IOCard.PortMode>("PortMode", this.portMode);
      this.PulseDuration = st.GetElementValue("PulseDuration", this.pulseDuration);
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="st">The <see cref="IXStorage">storage</see>.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      // Names match those LoadFromXmlCore reads, so the values survive a save and load.
      st.AddElementValue("DigitalOut", this.digitalOut);
      st.SetConvertedElementValue<Devices.MtbRt.IOCard.PortMode>("PortMode", this.portMode);
      st.AddElementValue("PulseDuration", this.pulseDuration);
    }
  }
}
