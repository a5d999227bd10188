/*
 * The image that a physiology measurement was taken from. Measurement records carry its name in
 * their "Source" tag, and the measurement storages are chosen by it.
 */
namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    public enum PhysiologyMeasurementSource
    {
        TimeSeriesScan,
        Experiment,
        ReferenceImage,
        BackgroundImage,
        RatioReferenceImage,
        ReferenceRatio,
        ImageTimeSeries,
        CrossSectionImage,
        Subset,
    }
}
