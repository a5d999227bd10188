/*
 * Describes a time series by its number of time points, interval and total duration, each with its
 * own time unit, persisted in a TimeSeriesSettings element. Units are written through
 * PropertyConverter as invariant strings and read back through its matching string-to-enum
 * conversion.
 */
using System;

namespace Zenlelio.Micro.Processing.Import
{
  public class TimeSeriesSettings : IXPersistable
  {
    #region Properties (5) 

    public int PointsInTime { get; set; }

    public double Intervall { get; set; }

    public TimeUnit IntervalTimeUnit { get; set; }

    public double Duration { get; set; }

    public TimeUnit DurationTimeUnit { get; set; }

    #endregion Properties 

    #region Methods (2) 

    public void LoadFromXml(IXStorage st)
    {
      // Missing elements give one time point with zero interval and duration, and nothing here
      // derives any of the three from the others. The element name Intervall is used on both sides
      // and must stay identical for stored settings to load.
      this.PointsInTime = st.GetElementValue(@"PointsInTime", 1);
      this.Intervall = st.GetElementValue(@"Intervall", 0.0);
      this.Duration = st.GetElementValue(@"Duration", 0.0);
      this.IntervalTimeUnit = Utilities.PropertyConverter.GetEnumFromString<TimeUnit>(st.GetElementValue(@"IntervalTimeUnit", String.Empty));
      this.DurationTimeUnit = Utilities.PropertyConverter.GetEnumFromString<TimeUnit>(st.GetElementValue(@"DurationTimeUnit", String.Empty));
    }

    public void SaveToXml(IXStorage st)
    {
      IXStorage tsStor = st.AddElement(@"TimeSeriesSettings");
      tsStor.AddElementValue(@"PointsInTime", this.PointsInTime);
      tsStor.AddElementValue(@"Intervall", this.Intervall);
      tsStor.AddElementValue(@"Duration", this.Duration);
      tsStor.AddElementValue(@"IntervalTimeUnit", Utilities.PropertyConverter.GetInvariantStringFromEnum<TimeUnit>(this.IntervalTimeUnit));
      tsStor.AddElementValue(@"DurationTimeUnit", Utilities.PropertyConverter.GetInvariantStringFromEnum<TimeUnit>(this.DurationTimeUnit));
    }

    #endregion Methods 
  }
}
