namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Represents collection of time series switch.
  /// </summary>
  public sealed class TimeSeriesSwitchCollection : BindableObjectCollection<TimeSeriesSwitch>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesSwitchCollection"/> class.
    /// </summary>
    public TimeSeriesSwitchCollection()
    {
    }
  }
}
