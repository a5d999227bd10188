namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Ids of the timing sections of the analysis library (the id a <see cref="TimingSection"/> writes).
    /// </summary>
    public enum TimingSectionIndexesMicroBox
    {
        Measurement_MakeMeasurement = 1,
        Measurement_MakeMeasurementWithoutElementChange = 2,
        Measurement_MakeMeasurementWithoutRecordsChange = 3
    }
}
