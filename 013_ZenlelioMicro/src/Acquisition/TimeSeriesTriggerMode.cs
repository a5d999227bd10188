/*
 * Start mode that waits for a trigger on a named digital input; the name is the only setting it
 * clones and stores.
 */
namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Represents all data of the time series mode that starts on a trigger at a digital input.
  /// </summary>
  public class TimeSeriesTriggerMode : TimeSeriesMode
  {
    /// <summary>
    /// Gets or sets the name of the digital input.
    /// </summary>
    /// <value>
    /// The name of the digital input.
    /// </value>
    public string DigitalIn
    {
      get
      {
        return this.digitalIn;
      }
      set
      {
        // Null or empty names are ignored, so once the input is named it cannot be cleared here.
        if (this.digitalIn != value && !string.IsNullOrEmpty(value))
        {
          this.digitalIn = value;
          this.OnRoutedPropertyChanged("DigitalIn", this);
        }
      }
    }

    /// <summary>
    /// Name of the digital input.
    /// </summary>
    private string digitalIn;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesTriggerMode"/> class.
    /// </summary>
    public TimeSeriesTriggerMode()
    {
      this.DisplayName = Localizer.Instance.GetString("TimeSeriesControl_OnTriggerMode", "On trigger");
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns>A copy of this instance.</returns>
    public override object Clone()
    {
      // A source with no input name yet produces a copy with none, since the setter skips null.
      return new TimeSeriesTriggerMode
      {
        DigitalIn = this.digitalIn
      };
    }

    /// <summary>
    /// Loads from XML.
    /// </summary>
    /// <param name="st">The <see cref="IXStorage">storage</see>.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      // A missing element yields an empty string, which the setter ignores, so the current name is
      // kept.
      this.DigitalIn = st.GetElementValue("DigitalIn", string.Empty);
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="st">The <see cref="IXStorage">storage</see>.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      // Written under the element name that LoadFromXmlCore reads.
      st.AddElementValue("DigitalIn", this.digitalIn);
    }
  }
}
